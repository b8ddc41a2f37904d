/*
 * Keeps a vertical slider in step with a camera's zoom and turns slider moves into zoom requests.
 * Polling results arrive through CameraInformationCompleted, which stores the limits, the digital
 * boundary, the current zoom and the control right in currentCameraInformation. On the UI thread
 * it then rebuilds the pixel-to-zoom factors (SetControlMinMaxValue) and places the thumb
 * (SetControlValue). Mouse release and arrow-key release call ControlCameraZoom at once, and wheel
 * scrolling reaches it through a 400 ms timer; it maps the thumb back to a zoom string for the
 * ControlZoom delegate. The factors must exist before any value is mapped, and the control stays
 * disabled until all four zoom values are known.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// ズーム操作
    /// </summary>
    public partial class ZoomControl : UserControl
    {
        /// <summary>
        /// カメラ情報表示パラメータ
        /// </summary>
        private enum CameraInfoParameter
        {
            /// <summary>
            /// 操作権限あり
            /// </summary>
            ControlRight,
            /// <summary>
            /// 移動制限ズームロング端
            /// </summary>
            ZoomMovableLimitMin,
            /// <summary>
            /// 移動制限ズームショート端
            /// </summary>
            ZoomMovableLimitMax,
            /// <summary>
            /// デジタルズーム境界値
            /// </summary>
            ZoomDigitalBoundary,
            /// <summary>
            /// ズーム位置
            /// </summary>
            Zoom
        }

        /// <summary>
        /// 保持するカメラ情報
        /// </summary>
        private class CurrentCameraInformation
        {
            /// <summary>
            /// このページで操作可能か
            /// </summary>
            public bool IsControlRight { get; set; }
            /// <summary>
            /// Min値
            /// </summary>
            public int ZoomMovableLimitMin { get; set; }
            /// <summary>
            /// Max値
            /// </summary>
            public int ZoomMovableLimitMax { get; set; }
            /// <summary>
            /// デジタルズーム境界
            /// </summary>
            public int ZoomDigitalBoundary { get; set; }
            /// <summary>
            /// ズーム値
            /// </summary>
            public int Zoom { get; set; }
            /// <summary>
            /// 未初期化データがあるかどうか
            /// </summary>
            public bool IsFillZoom
            {
                // Int32.MinValue marks a value that has not arrived yet, so this is true only
                // after the limits, the boundary and the zoom have each been received at least
                // once. IsControlRight is not part of the check. A camera that reported
                // Int32.MinValue itself would be treated as missing.
                get { return ZoomMovableLimitMin != Int32.MinValue && ZoomMovableLimitMax != Int32.MinValue && ZoomDigitalBoundary != Int32.MinValue && Zoom != Int32.MinValue; }
            }

            /// <summary>
            /// 各値を初期化するコンストラクタ
            /// </summary>
            public CurrentCameraInformation()
            {
                // Every zoom field starts at the Int32.MinValue sentinel, so IsFillZoom is false
                // and SetControlEnable disables the control until polling fills them.
                IsControlRight = false;
                ZoomMovableLimitMin = Int32.MinValue;
                ZoomMovableLimitMax = Int32.MinValue;
                ZoomDigitalBoundary = Int32.MinValue;
                Zoom = Int32.MinValue;
            }
        }

        /// <summary>
        /// カメラに保存されているズーム値
        /// </summary>
        private CurrentCameraInformation currentCameraInformation = new CurrentCameraInformation();
        /// <summary>
        /// ズーム操作の送信間隔時間を保持するDispacherTimer
        /// </summary>
        private DispatcherTimer checkZoomTimer = new DispatcherTimer();
        // カメラ情報取得コールバックで取得する情報の配列
        private string[] cameraInfoParameters = { "s.control", "c.1.zoom.limit.min", "c.1.zoom.limit.max", "c.1.zoom.d", "c.1.zoom" };
        /// <summary>
        /// Both arrays are parallel to each other and to the CameraInfoParameter order.
        /// CameraInformationCompleted casts the array index straight to that enum, so adding,
        /// removing or reordering an entry in one of the three breaks the mapping.
        /// </summary>
        private Type[] cameraInfoParametersType = { typeof(string), typeof(int), typeof(int), typeof(int), typeof(int) };

        /// <summary>
        /// Receives the zoom request built by ControlCameraZoom. When no handler is set, no request
        /// is built.
        /// </summary>
        public delegate void ControlZoomDelegate(ControlCameraParameter controlCameraParam);
        /// <summary>
        /// スライダー操作時に呼ばれるデリゲート
        /// </summary>
        public ControlZoomDelegate ControlZoom;

        /// <summary>
        /// スクロールバー座標とDigital Zoomの係数
        /// </summary>
        private double scrollBarValueToDigitalZoomValueUnit;
        /// <summary>
        /// スクロールバー座標とOptical Zoomの係数
        /// </summary>
        private double scrollBarValueToOpticalZoomValueUnit;
        /// <summary>
        /// Digital Zoomとスクロールバー座標の係数
        /// </summary>
        private double digitalZoomValueToScrollBarValueUnit;
        /// <summary>
        /// Optical Zoomとスクロールバー座標の係数
        /// </summary>
        private double opticalZoomValueToScrollBarValueUnit;
        /// <summary>
        /// ズームボタンのDigital Zoom On時の表示
        /// </summary>
        private DataTemplate digitalZoomOnIcon;
        /// <summary>
        /// ズームボタンのDigital Zoom Off時の表示
        /// </summary>
        private DataTemplate digitalZoomOffIcon;
        /// <summary>
        /// 現在のデジタルズームができない場合の境界値
        /// </summary>
        private double digitalZoomBoundaryPosition
        {
            get
            {
                // With the boundary marker hidden, the optical range starts at 5.5, which is the
                // slider Minimum set in SetControlMinMaxValue. The whole track is then one linear
                // optical scale.
                if (Control_ContentControl_DigitalZoomBoundary.Visibility != Visibility.Visible) return 5.5;
                else return Control_ContentControl_DigitalZoomBoundary.Margin.Top + 13.0;
            }
        }

        /// <summary>
        /// ズーム操作に操作権限が必要であるかどうかを示すプロパティ
        /// </summary>
        public Boolean IsCheckedControlRight
        {
            // Any change re-runs SetControlEnable through OnIsCheckedControlRightChanged. When
            // true, enabling follows the camera's control right, and IsEnabledControl is ignored.
            get { return (Boolean)GetValue(IsCheckedControlRightProperty); }
            set { SetValue(IsCheckedControlRightProperty, value); }
        }
        public static readonly DependencyProperty IsCheckedControlRightProperty =
            DependencyProperty.Register("IsCheckedControlRight", typeof(Boolean), typeof(ZoomControl), new PropertyMetadata(OnIsCheckedControlRightChanged));
        private static void OnIsCheckedControlRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomControl controlZoom = d as ZoomControl;
            if (controlZoom != null) controlZoom.SetControlEnable();
        }
        /// <summary>
        /// ズーム操作を受け付けるかどうかを示すプロパティ
        /// </summary>
        public Boolean IsEnabledControl
        {
            // Used by SetControlEnable only while IsCheckedControlRight is false.
            get { return (Boolean)GetValue(IsEnabledControlProperty); }
            set { SetValue(IsEnabledControlProperty, value); }
        }
        public static readonly DependencyProperty IsEnabledControlProperty =
            DependencyProperty.Register("IsEnabledControl", typeof(Boolean), typeof(ZoomControl), new PropertyMetadata(OnIsEnabledControlChanged));
        private static void OnIsEnabledControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomControl controlZoom = d as ZoomControl;
            if (controlZoom != null) controlZoom.SetControlEnable();
        }

        /// <summary>
        /// ズーム値の取得のみ可能なプロパティ
        /// </summary>
        public double Value { get { return this.currentCameraInformation.Zoom; } }

        /// <summary>
        /// ズーム操作コントロールを初期化する
        /// </summary>
        public ZoomControl()
        {
            // The icon templates are looked up by key right after the XAML is loaded. FindResource
            // throws if a key cannot be found.
            this.InitializeComponent();

            this.digitalZoomOnIcon = (DataTemplate) this.FindResource("Icon_DegitalZoomIn");
            this.digitalZoomOffIcon = (DataTemplate) this.FindResource("Icon_ZoomIn");

            // ズーム操作のWebAPI送信を必要最小限にするため、ズーム操作終了から0.4秒待って送信するタイマー
            this.checkZoomTimer.Interval = TimeSpan.FromMilliseconds(400);
            // ControlCameraZoom stops the timer first thing, so each Start leads to at most one
            // request.
            this.checkZoomTimer.Tick += this.ControlCameraZoom;

            // 初期値の決定
            this.IsCheckedControlRight = true;
            // Both properties default to false, so these sets fire the change callbacks.
            // SetControlEnable then runs and leaves the control disabled, because no zoom data has
            // arrived yet.
            this.IsEnabledControl = true;
        }

        /// <summary>
        /// カメラ情報取得時に呼ばれるデリゲート
        /// イベントスレッドoperationBussy内で、平行して実行される
        /// 定期取得の場合、取得完了から次回の定期取得開始までは、ActiveではなくBusyである
        /// </summary>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // 今回取得した値を取得し、最終的な値を格納
            CameraInformation.CameraOperator[] cameraOperators;
            // values and cameraOperators are indexed like cameraInfoParameters. A null entry means
            // that parameter was not in this result.
            object[] values = cameraInfo.GetLastCameraInformationArray(this.cameraInfoParameters, this.cameraInfoParametersType, out cameraOperators);
            bool isRefreshZoomValue = false, isRefreshAllValue = false;

            // プロパティをそれぞれ更新
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] == null) continue; // 値を取得できていないもの

                // Index i maps to CameraInfoParameter. Only the last entry, Zoom, falls to the
                // default branch.
                switch ((CameraInfoParameter)i)
                {
                    // ChengeUIスレッドで更新
                    case CameraInfoParameter.ControlRight:
                        // Invoke blocks until the lambda has run, so the captured loop variable i
                        // still points at the control-right entry when values[i] is read.
                        this.Dispatcher.Invoke(() =>
                        {
                            this.currentCameraInformation.IsControlRight = ((String)values[i]).Contains("enabled");
                            this.SetControlEnable();
                        });
                        break;
                    case CameraInfoParameter.ZoomMovableLimitMin:
                        // The limit and boundary fields are written on the calling thread. The
                        // slider is rebuilt from them only once, after the loop, on the UI thread.
                        currentCameraInformation.ZoomMovableLimitMin = (int)values[i];
                        isRefreshAllValue = true;
                        break;
                    case CameraInfoParameter.ZoomMovableLimitMax:
                        currentCameraInformation.ZoomMovableLimitMax = (int)values[i];
                        isRefreshAllValue = true;
                        break;
                    case CameraInfoParameter.ZoomDigitalBoundary:
                        currentCameraInformation.ZoomDigitalBoundary = (int)values[i];
                        isRefreshAllValue = true;
                        break;
                    default:
                        // 操作権限者が自分でない場合のみ、スライダーの位置を反映
                        if (cameraOperators[i] != CameraInformation.CameraOperator.Me)
                        {
                            currentCameraInformation.Zoom = (int)values[i];
                            isRefreshZoomValue = true;
                        }
                        break;
                }
            }

            // カメラとの最初の通信後でないと一部情報が通信できていないため反映できない場合があるので
            if (isRefreshAllValue) this.Dispatcher.Invoke(() => { this.SetControlMinMaxValue(); });
            // カメラ情報受信時
            if (isRefreshZoomValue) this.Dispatcher.Invoke(() => { this.SetControlValue(); });
        }

        /// <summary>
        /// カメラズーム制御時に呼ばれるデリゲート
        /// イベントスレッドのConfireAsyncの中で、1連の処理で平行して呼ばれない
        /// よってChengeUIスレッド内では常に最新のズーム情報がフィールドに格納されている
        /// </summary>
        public void ControlCameraCompleted(ControlCameraParameter controlCameraParameter)
        {
            // ResultZoom equal to Int32.MinValue means the request returned no zoom. The stored
            // zoom and the thumb are then left as they were.
            if (controlCameraParameter != null && controlCameraParameter.ResultZoom != Int32.MinValue)
            {
                // 送信したズーム値を設定
                this.currentCameraInformation.Zoom = controlCameraParameter.ResultZoom;

                // 取得した情報でスライダー情報を更新
                this.Dispatcher.Invoke(() => { this.SetControlValue(); });
            }
        }

        /// <summary>
        /// 現在状態で操作可能かどうかをコントロールに設定する
        /// </summary>
        private void SetControlEnable()
        {
            // 基本情報が通信できていない。または無効時は操作不可
            // 操作権限者がいないまたは操作権限があって、ON.またはOFF
            // Minが等しい→広域状態で固定
            this.IsEnabled =
                this.currentCameraInformation.IsFillZoom &&
                currentCameraInformation.ZoomMovableLimitMin != currentCameraInformation.ZoomMovableLimitMax &&
                (IsCheckedControlRight ? currentCameraInformation.IsControlRight : IsEnabledControl);
        }

        /// <summary>
        /// カメラ情報表示情報をコントロールに反映する
        /// </summary>
        private void SetControlMinMaxValue()
        {
            // 基本情報が通信できている場合
            if (this.currentCameraInformation.IsFillZoom)
            {
                // The track runs from 5.5 to Height - 5.5, so its span is Height - 11. For
                // example, Height 211 gives 5.5 to 205.5, a span of 200.
                this.Control_Slider_Zoom.Maximum = this.Height - 5.5;

                // ロング端とショート端が等しい場合
                if (currentCameraInformation.ZoomMovableLimitMin == currentCameraInformation.ZoomMovableLimitMax)
                {
                    // A fixed zoom collapses the slider to one point. Zeroing every factor keeps
                    // stale scales from being used, and SetControlValue and ControlCameraZoom
                    // handle this case without them.
                    this.Control_Slider_Zoom.Minimum = this.Control_Slider_Zoom.Maximum;

                    this.SetZoomIcon(false);
                    this.scrollBarValueToDigitalZoomValueUnit = 0;
                    this.scrollBarValueToOpticalZoomValueUnit = 0;
                    this.digitalZoomValueToScrollBarValueUnit = 0;
                    this.opticalZoomValueToScrollBarValueUnit = 0;
                }
                // ロング端とショート端が等しくない場合
                else
                {
                    this.Control_Slider_Zoom.Minimum = 5.5;

                    // ロング端からデジタルズーム境界までと、デジタルズーム境界からショート端までのピクセル数が等しくない場合
                    if (currentCameraInformation.ZoomMovableLimitMin < currentCameraInformation.ZoomDigitalBoundary && currentCameraInformation.ZoomMovableLimitMax > currentCameraInformation.ZoomDigitalBoundary)
                    {
                        // The boundary lies strictly inside the limits, so the track splits at
                        // digitalZoomBoundaryPosition into two linear scales. Zoom from Min to
                        // Boundary maps between Minimum and the marker, and zoom from Boundary to
                        // Max maps between the marker and Maximum.
                        this.SetZoomIcon(true);
                        // Example: Min 0, Boundary 400, Max 1000, marker at 105.5 and track 5.5 to
                        // 205.5. The lower scale is 100 / 400 = 0.25 px per unit, and the upper
                        // scale is 100 / 600, about 0.167 px per unit.
                        this.digitalZoomValueToScrollBarValueUnit = (this.digitalZoomBoundaryPosition - this.Control_Slider_Zoom.Minimum) / (currentCameraInformation.ZoomDigitalBoundary - currentCameraInformation.ZoomMovableLimitMin);
                        this.opticalZoomValueToScrollBarValueUnit = (this.Control_Slider_Zoom.Maximum - this.digitalZoomBoundaryPosition) / (currentCameraInformation.ZoomMovableLimitMax - currentCameraInformation.ZoomDigitalBoundary);
                        // These are the reciprocals used by ControlCameraZoom: 400 / 100 = 4 units
                        // per px below the marker, and 600 / 100 = 6 above it.
                        this.scrollBarValueToDigitalZoomValueUnit = (currentCameraInformation.ZoomDigitalBoundary - currentCameraInformation.ZoomMovableLimitMin) / (this.digitalZoomBoundaryPosition - this.Control_Slider_Zoom.Minimum);
                        this.scrollBarValueToOpticalZoomValueUnit = (currentCameraInformation.ZoomMovableLimitMax - currentCameraInformation.ZoomDigitalBoundary) / (this.Control_Slider_Zoom.Maximum - this.digitalZoomBoundaryPosition);
                    }
                    // ロング端からデジタルズーム境界までと、デジタルズーム境界からショート端までのピクセル数が等しい場合
                    else
                    {
                        this.SetZoomIcon(false);
                        this.digitalZoomValueToScrollBarValueUnit = 0;
                        // One linear scale over the whole span Height - 11. Example: limits 0 to
                        // 1000 on a span of 200 give 0.2 px per unit, or 5 units per px in the
                        // reverse direction.
                        this.opticalZoomValueToScrollBarValueUnit = (this.Height - 11.0) / (currentCameraInformation.ZoomMovableLimitMax - currentCameraInformation.ZoomMovableLimitMin);
                        this.scrollBarValueToDigitalZoomValueUnit = 0;
                        this.scrollBarValueToOpticalZoomValueUnit = (currentCameraInformation.ZoomMovableLimitMax - currentCameraInformation.ZoomMovableLimitMin) / (this.Height - 11.0);
                    }
                }

                // キーボード操作時の1操作あたりの移動距離
                double diff = Math.Abs(this.Control_Slider_Zoom.Maximum - this.Control_Slider_Zoom.Minimum);
                // One tenth of the track per step, so ten key presses cross the whole range. A
                // span of 200 gives steps of 20.
                this.Control_Slider_Zoom.LargeChange = diff / 10;
                this.Control_Slider_Zoom.SmallChange = diff / 10;
            }
            // 基本情報が通信できていない場合
            else
            {
                // Without full data the boundary marker is hidden. Because the other methods read
                // the marker's visibility as the digital-zoom flag, this also takes them out of
                // digital mode.
                this.SetZoomIcon(false);
            }

            // カメラ情報取得時は必要
            this.SetControlValue();
            // 操作権限、ズーム入力の有無によってControllの有効化を行う
            this.SetControlEnable();
        }

        /// <summary>
        /// フィールドに保持したズーム情報をコントロールに反映する
        /// </summary>
        private void SetControlValue()
        {
            // Without full data the thumb is left where it is.
            if (this.currentCameraInformation.IsFillZoom)
            {
                // Max,Minが等しい場合
                if (currentCameraInformation.ZoomMovableLimitMin == currentCameraInformation.ZoomMovableLimitMax)
                {
                    // The only possible position when Min equals Max.
                    this.Control_Slider_Zoom.Value = this.Control_Slider_Zoom.Maximum;
                }
                // Max,Minが等しくない場合
                else
                {
                    // デジタルズームON状態
                    if (this.Control_ContentControl_DigitalZoomBoundary.Visibility == Visibility.Visible && currentCameraInformation.ZoomDigitalBoundary > currentCameraInformation.Zoom)
                    {
                        // Below the boundary the lower scale applies. With the example numbers,
                        // zoom 200 gives 5.5 + 200 × 0.25 = 55.5.
                        this.Control_Slider_Zoom.Value = this.Control_Slider_Zoom.Minimum + (currentCameraInformation.Zoom - currentCameraInformation.ZoomMovableLimitMin) * this.digitalZoomValueToScrollBarValueUnit;
                    }
                    // デジタルズームOFF状態
                    else
                    {
                        // The offset is measured from the boundary when the marker is shown, and
                        // from Min otherwise. digitalZoomBoundaryPosition returns 5.5 in the
                        // second case. Example with the marker shown: zoom 700 gives 105.5 + 300 ×
                        // 0.167 = 155.5. Example with it hidden, at 0.2 px per unit: zoom 500
                        // gives 5.5 + 500 × 0.2 = 105.5.
                        double zoomBorderValue = this.Control_ContentControl_DigitalZoomBoundary.Visibility == Visibility.Visible ? currentCameraInformation.ZoomDigitalBoundary : currentCameraInformation.ZoomMovableLimitMin;
                        this.Control_Slider_Zoom.Value = this.digitalZoomBoundaryPosition + (currentCameraInformation.Zoom - zoomBorderValue) * this.opticalZoomValueToScrollBarValueUnit;
                    }
                }
            }
        }
        /// <summary>
        /// スライダーのつまみ上下にあるズーム際限を示すアイコンの表示非表示，及び表示内容
        /// </summary>
        /// <param name="isDigitalZoomOn"></param>
        private void SetZoomIcon(Boolean isDigitalZoomOn)
        {
            // The marker's visibility works as the stored digital-zoom flag: SetControlValue,
            // ControlCameraZoom and digitalZoomBoundaryPosition all branch on it. Hidden keeps its
            // layout space, unlike Collapsed.
            if (isDigitalZoomOn)
            {
                this.Control_ContentControl_DigitalZoomBoundary.Visibility = Visibility.Visible;
                this.Control_ContentControl_ZoomIn.ContentTemplate = this.digitalZoomOnIcon;
            }
            else
            {
                this.Control_ContentControl_DigitalZoomBoundary.Visibility = Visibility.Hidden;
                this.Control_ContentControl_ZoomIn.ContentTemplate = this.digitalZoomOffIcon;
            }
        }

        /// <summary>
        /// ドラッグに操作に追従しないための処理
        /// </summary>
        private void Control_Slider_Zoom_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // ドラッグ操作を離したらズームをカメラに送るため、コマンドを発行する
            this.ControlCameraZoom(null, null);
        }
        /// <summary>
        /// キー操作に追従しないための処理
        /// Tabキー操作はそのまま通す
        /// </summary>
        private void Control_Slider_Zoom_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key except Tab is marked handled, so the slider's built-in key handling never
            // runs. Only Up and Down move the thumb, one SmallChange each. Up lowers Value and
            // Down raises it.
            if (e.Key != Key.Tab)
            {
                if (e.Key == Key.Up)
                {
                    this.Control_Slider_Zoom.Value -= this.Control_Slider_Zoom.SmallChange;
                }
                else if (e.Key == Key.Down)
                {
                    this.Control_Slider_Zoom.Value += this.Control_Slider_Zoom.SmallChange;
                }

                e.Handled = true;
            }
        }
        /// <summary>
        /// 方向キー操作後は新たにズーム操作を送信する
        /// </summary>
        private void Control_Slider_Zoom_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // 方向キーを離したらズームをカメラに送るため、コマンドを発行する
            if (e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Down || e.Key == Key.Right)
            {
                // Left and Right do not move the thumb in PreviewKeyDown, but releasing them still
                // sends the current position.
                this.ControlCameraZoom(null, null);
            }
        }
        /// <summary>
        /// マウスホイールで調整値の変更
        /// </summary>
        public void Control_Slider_Zoom_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.IsEnabled)
            {
                if (this.currentCameraInformation.IsFillZoom && currentCameraInformation.ZoomMovableLimitMin != currentCameraInformation.ZoomMovableLimitMax)
                {
                    // A standard wheel notch reports Delta 120, so each notch moves the thumb by
                    // 1% of the track. With a span of 200, one notch forward lowers Value by 2.
                    double value = Control_Slider_Zoom.Value - (((double)e.Delta / 120) * (this.Control_Slider_Zoom.Maximum - this.Control_Slider_Zoom.Minimum)) / 100.0;
                    Control_Slider_Zoom.Value = Math.Max(this.Control_Slider_Zoom.Minimum, value);
                    Control_Slider_Zoom.Value = Math.Min(this.Control_Slider_Zoom.Maximum, value);
                }

                // タイマーを開始(マウスホイールで変更するたびに何回も送る必要はない)
                this.checkZoomTimer.Stop();
                // Stopping and restarting resets the 400 ms countdown, so a burst of wheel notches
                // produces one request, 0.4 s after the last notch. The timer restarts even when
                // the thumb was not moved.
                this.checkZoomTimer.Start();
            }
        }
        /// <summary>
        /// ズームをカメラに送るメソッド
        /// </summary>
        private void ControlCameraZoom(object sender, EventArgs e)
        {
            // Stopping here also cancels a pending wheel send when a mouse or key release sends
            // first.
            this.checkZoomTimer.Stop();

            // Sending depends on the camera-reported control right, whatever IsCheckedControlRight
            // says, and on full zoom data.
            if (this.ControlZoom != null && this.currentCameraInformation.IsControlRight && this.currentCameraInformation.IsFillZoom)
            {
                ControlCameraParameter controlParam = new ControlCameraParameter();

                // Max,Minが等しい場合
                if (currentCameraInformation.ZoomMovableLimitMin == currentCameraInformation.ZoomMovableLimitMax)
                {
                    // With a fixed zoom the only value sent is the shared limit.
                    controlParam.Zoom = currentCameraInformation.ZoomMovableLimitMax.ToString();
                }
                // Max,Minが等しくない場合
                else
                {
                    // デジタルズームON状態
                    if (this.Control_ContentControl_DigitalZoomBoundary.Visibility == Visibility.Visible && this.digitalZoomBoundaryPosition > this.Control_Slider_Zoom.Value)
                    {
                        // Below the marker the thumb maps back through the lower scale. Example:
                        // Value 55.5 gives 0 + (55.5 - 5.5) × 4 = 200.
                        controlParam.Zoom = (Int32)Math.Round(currentCameraInformation.ZoomMovableLimitMin + (this.Control_Slider_Zoom.Value - this.Control_Slider_Zoom.Minimum) * this.scrollBarValueToDigitalZoomValueUnit) + "";
                    }
                    // スライダーの値が最大値の場合
                    else if (this.Control_Slider_Zoom.Value == this.Control_Slider_Zoom.Maximum)
                    {
                        // A thumb exactly at Maximum sends Max itself, so rounding cannot fall
                        // short of the end.
                        controlParam.Zoom = currentCameraInformation.ZoomMovableLimitMax.ToString();
                    }
                    // デジタルズームOFF状態
                    else
                    {
                        double zoomBorderValue = this.Control_ContentControl_DigitalZoomBoundary.Visibility == Visibility.Visible ? currentCameraInformation.ZoomDigitalBoundary : currentCameraInformation.ZoomMovableLimitMin;
                        // The optical mapping mirrors SetControlValue. Example with the marker
                        // shown: Value 155.5 gives 400 + 50 × 6 = 700. Math.Min caps the result at
                        // Max.
                        controlParam.Zoom = Math.Min(currentCameraInformation.ZoomMovableLimitMax, (Int32)Math.Round(zoomBorderValue + (this.Control_Slider_Zoom.Value - this.digitalZoomBoundaryPosition) * this.scrollBarValueToOpticalZoomValueUnit)) + "";
                    }
                }

                // The camera's reply should arrive through ControlCameraCompleted, which moves the
                // thumb to the accepted zoom.
                this.ControlZoom(controlParam);
            }
        }
    }
}
