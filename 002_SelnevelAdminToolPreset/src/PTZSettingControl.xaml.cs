/*
 * Edits one preset's pan, tilt and zoom, plus its backlight, focus, shade and white balance, and
 * keeps CurrentPresetPTZInfo in step with the text boxes, combo boxes and sliders. Pan, tilt and
 * zoom are held as integers in hundredths, and int.MinValue means not set. Camera readings arrive
 * through CameraInformationCompleted, which fills currentCameraParameter and movableAreaInfo;
 * after each movement-limit value it runs the chained SetMovableAreaInfoCompleted delegates on the
 * dispatcher to refresh the range labels, the preview frame and the button state.
 * SetCameraSettingToPreset copies those readings into the preset with clamping, and
 * SetStatusByCurrentPresetInfo pushes the preset into the controls, whose change handlers write
 * values back and call SetButtonStatus. The owner reads results through IsInputEffectiveValue,
 * IsInputPTZOK, IsInputPTZOKEasy, IsEqualValue, the view-limit check and the two
 * GetCurrentPresetInfo methods, which all parse the pan, tilt and zoom text when called.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Selnevel.AdminTool.Preset.Tools;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using static Selnevel.Common.NetWork.ConnectionData;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// PTZ設定コントロールクラス
    /// </summary>
    public partial class PTZSettingControl : UserControl
    {
        #region 定数

        /// <summary>
        /// シェードの最大値（デフォルト値）
        /// </summary>
        private const int SHADE_CORRECTION_MAXIMUM = 7;

        #endregion

        #region デリゲート

        /// <summary>
        /// Parameterless so it can be passed straight to Dispatcher.Invoke; the constructor chains
        /// SetPTZRangeLabel and then SetSaveButtonAndPreviewButtonStatus onto one instance of it.
        /// </summary>
        private delegate void SetMovableAreaInfoCompletedDelegate();

        /// <summary>
        /// 設定プレビューの表示場所変更通知
        /// </summary>
        public event SettingMasterControl.SetPreviewFramePositionDelegate SetPreviewFramePosition;

        #endregion

        #region Control パブリックプロパティ

        /// <summary>
        /// プリセットのPTZ情報
        /// </summary>
        public PresetPTZInfo CurrentPresetPTZInfo { get; set; }

        /// <summary>
        /// PTZ移動範囲を設定する通知
        /// </summary>
        private SetMovableAreaInfoCompletedDelegate SetMovableAreaInfoCompleted;

        /// <summary>
        /// PTZの可動領域
        /// </summary>
        public MovableAreaInfo MovableAreaInfo
        {
            get
            {
                // Returns the same instance that CameraInformationCompleted fills key by key, so a
                // reader can see a partly filled object until every limit value of a reply has
                // arrived.
                return movableAreaInfo;
            }
        }

        /// <summary>
        /// ビュー制限範囲情報
        /// </summary>
        public VisibleAreaInfo VisibleAreaInfo { private get; set; }

        /// <summary>
        /// プリセット現在情報を設定する通知
        /// </summary>
        public SettingControl.SetCurrentPresetInfoDelegate SetCurrentPresetInfo;

        /// <summary>
        /// ボタンの状態を設定する委譲です。
        /// </summary>
        public SettingControl.SetButtonStatusDelegate SetButtonStatus;

        /// <summary>
        /// PTZ設定情報が入力されているかどうか（全項目空白）
        /// </summary>
        public bool IsPTZTextBoxAllEmpty
        {
            get
            {
                // True only when all three PTZ boxes are null or empty; a mix of filled and empty
                // boxes makes both this and IsPTZTextBoxAllSetting false, which
                // IsInputEffectiveValue treats as invalid.
                return string.IsNullOrEmpty(Control_Commoncontrol_PanNumericTextBox.Text)
                    && string.IsNullOrEmpty(Control_Commoncontrol_TiltNumericTextBox.Text)
                    && string.IsNullOrEmpty(Control_Commoncontrol_ZoomNumericTextBox.Text);
            }
        }

        /// <summary>
        /// PTZ設定情報が入力されているかどうか（全項目入力）
        /// </summary>
        public bool IsPTZTextBoxAllSetting
        {
            get
            {
                // True only when none of the three boxes is empty; it checks presence only, not
                // whether the text parses as a number.
                return !(string.IsNullOrEmpty(Control_Commoncontrol_PanNumericTextBox.Text)
                    || string.IsNullOrEmpty(Control_Commoncontrol_TiltNumericTextBox.Text)
                    || string.IsNullOrEmpty(Control_Commoncontrol_ZoomNumericTextBox.Text));
            }
        }

        #endregion

        #region メンバ変数

        /// <summary>
        /// カメラ情報コレクションの各要素の順番
        /// </summary>
        private enum CameraInfoParameter
        {
            /// <summary>
            /// Each member's value is an index into cameraInfoParameters and
            /// cameraInfoParametersType, so the enum, the key array and the type array must keep
            /// the same length and order; for example, Tilt is 17 and pairs with "c.1.tilt" and
            /// typeof(string). The order also matters at run time: Tilt comes after TiltLimitMin
            /// and TiltLimitMax, so tilt rounding sees limits from the same reply, and Shade comes
            /// after Brightness, so an Auto shade can zero the brightness just stored.
            /// </summary>
            Exp = 0, Brightness, WhiteBalance, WhiteBalanceValue, Shade, ShadeParam,
            Focus, FocusValue, Zoom, ZoomDigitalBoundary, ZoomLimitMin, ZoomLimitMax,
            Pan, PanLimitMin, PanLimitMax, TiltLimitMin, TiltLimitMax, Tilt
        };

        /// <summary>
        /// カメラ情報
        /// </summary>
        private string[] cameraInfoParameters = { "c.1.exp", "c.1.ae.brightness", "c.1.wb", "c.1.wb.value"
                                                , "c.1.shade", "c.1.shade.param", "c.1.focus", "c.1.focus.value"
                                                , "c.1.zoom", "c.1.zoom.d", "c.1.zoom.limit.min", "c.1.zoom.limit.max"
                                                , "c.1.pan", "c.1.pan.limit.min", "c.1.pan.limit.max"
                                                , "c.1.tilt.limit.min", "c.1.tilt.limit.max", "c.1.tilt" };

        /// <summary>
        /// カメラ情報のタイプ
        /// </summary>
        private Type[] cameraInfoParametersType = { typeof(string), typeof(int), typeof(string), typeof(string)
                                                  , typeof(string), typeof(int), typeof(string), typeof(int)
                                                  , typeof(string), typeof(int)
                                                  , typeof(int), typeof(int), typeof(string), typeof(int)
                                                  , typeof(int), typeof(int), typeof(int), typeof(string) };

        /// <summary>
        /// 可動領域情報
        /// </summary>
        private MovableAreaInfo movableAreaInfo = new MovableAreaInfo();

        /// <summary>
        /// 設定状態（　true：通常設定モード　／　false：詳細設定モード　）
        /// </summary>
        private bool isNomalPresetSetting = true;

        /// <summary>
        /// カメラのパラメータ保持用
        /// </summary>
        private ControlCameraParameter currentCameraParameter = new ControlCameraParameter();

        /// <summary>
        /// 逆光補正ComboBoxのアイテムの列挙型。
        /// </summary>
        private enum BacklightRevisionComboboxItemOrder
        {
            /// <summary>
            /// Matches the order in which the constructor adds the backlight items; the handler
            /// maps index 1 to Brightness 2 and every other index to 0.
            /// </summary>
            Off = 0, On
        }

        /// <summary>
        /// フォーカスComboBoxのアイテムの列挙型。
        /// </summary>
        private enum FocusComboboxItemOrder
        {
            /// <summary>
            /// Matches the focus items added in the constructor; the focus handler casts
            /// SelectedIndex to this enum, so reordering the items changes the mapping.
            /// </summary>
            Auto = 0, Manual, Infinity
        }

        /// <summary>
        /// シェードComboBoxのアイテムの列挙型。
        /// </summary>
        private enum ShadeComboboxItemOrder
        {
            /// <summary>
            /// Off is at 0, LV1 to LV7 are at 1 to 7 from the SHADE_CORRECTION_MAXIMUM loop, and
            /// Auto is at 8; the shade handler and SetStatusByCurrentPresetInfo cast between
            /// SelectedIndex and PTZInfo.ShadeCorrectionMode directly, so this order must match
            /// that enum's values.
            /// </summary>
            Off = 0, LV1, LV2, LV3, LV4, LV5, LV6, LV7, Auto
        }

        /// <summary>
        /// ホワイトバランスComboBoxのアイテムの列挙型。
        /// </summary>
        private enum WhiteBalanceComboboxItemOrder
        {
            /// <summary>
            /// Matches the order in which the constructor adds the white-balance items, not the
            /// order of the switch cases; an item can move only if its member here moves with it.
            /// </summary>
            Auto = 0, Manual, FluorescentH, FluorescentL, FluorescentW, Mercury, Sodium, Halogen
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// 初期化処理を実行します。
        /// </summary>
        public PTZSettingControl()
        {
            // Must run first so that the named controls exist before the code below touches them.
            InitializeComponent();

            // 初期化
            this.CurrentPresetPTZInfo = new PresetPTZInfo();

            // PTZ移動範囲を設定する通知（委譲の設定）
            this.SetMovableAreaInfoCompleted += this.SetPTZRangeLabel;
            // Multicast order: the range labels and the preview frame are updated before the owner
            // is asked to refresh button state.
            this.SetMovableAreaInfoCompleted += this.SetSaveButtonAndPreviewButtonStatus;

            #region ComboBoxのSelectedIndex = -1

            // Selections are cleared before any items are added, so every combo starts with
            // nothing selected until SetStatusByCurrentPresetInfo chooses an index.
            this.Control_ComboBox_BacklightRevision.SelectedIndex = -1;
            // Tests the Focus bit of the application's camera-type flags; the same test below
            // decides whether focus items are added, so a camera without the bit gets a hidden
            // focus combo with no items.
            if ((((App)Application.Current).CameraType & CameraType.SupportFocus) == CameraType.SupportFocus)
            {
                this.Control_ComboBox_Focus.SelectedIndex = -1;
            }
            else
            {
                this.Control_StackPanel_FocusGroup.Visibility = Visibility.Collapsed;
            }
            this.Control_ComboBox_ShadeCorrection.SelectedIndex = -1;
            this.Control_ComboBox_WhiteBalance.SelectedIndex = -1;

            #endregion

            #region ComboBoxのアイテムの追加

            // One variable is reused, but every item is a new ComboBoxItem, so no item ends up in
            // two combos.
            ComboBoxItem item;

            // 逆光補正

            // オフ
            item = new ComboBoxItem();
            // Item text comes from resources through FindResource, which throws when the key is
            // missing; the as cast leaves Content null if the resource is not a string.
            item.Name = "Control_ComboBoxItem_BacklightRevisionOff";
            item.Content = this.FindResource("Other_BacklightRevisionOff") as string;
            this.Control_ComboBox_BacklightRevision.Items.Add(item);

            // オン
            item = new ComboBoxItem();
            item.Name = "Control_ComboBoxItem_BacklightRevisionOn";
            item.Content = this.FindResource("Other_BacklightRevisionOn") as string;
            this.Control_ComboBox_BacklightRevision.Items.Add(item);

            // フォーカス
            // カメラが対応しているフォーカス機能の場合のみ追加
            if ((((App)Application.Current).CameraType & CameraType.SupportFocus) == CameraType.SupportFocus)
            {
                // オート
                item = new ComboBoxItem();
                item.Name = "Control_ComboBoxItem_FocusAuto";
                item.Content = this.FindResource("Other_FocusAuto") as string;
                this.Control_ComboBox_Focus.Items.Add(item);

                // マニュアル
                item = new ComboBoxItem();
                item.Name = "Control_ComboBoxItem_FocusManual";
                item.Content = this.FindResource("Other_FocusManual") as string;
                this.Control_ComboBox_Focus.Items.Add(item);

                // インフィニティ
                item = new ComboBoxItem();
                item.Name = "Control_ComboBoxItem_FocusInfinity";
                item.Content = this.FindResource("Other_FocusInfinity") as string;
                this.Control_ComboBox_Focus.Items.Add(item);
            }

            // シェードコレクション

            // オフ
            item = new ComboBoxItem();
            item.Name = "Control_ComboBoxItem_ShadeCorrectionOff";
            item.Content = this.FindResource("Other_ShadeCorrectionOff") as string;
            this.Control_ComboBox_ShadeCorrection.Items.Add(item);

            // レベル1～7
            for (int i = 1; i <= SHADE_CORRECTION_MAXIMUM; i++)
            {
                // Builds LV1 to LV7 at indices 1 to 7, forming each resource key and item name by
                // appending the level number; for example, i = 3 gives "Other_ShadeCorrection3".
                item = new ComboBoxItem();
                item.Name = "Control_ComboBoxItem_ShadeCorrection" + i;
                item.Content = this.FindResource("Other_ShadeCorrection" + i) as string;
                this.Control_ComboBox_ShadeCorrection.Items.Add(item);
            }

            // オート
            item = new ComboBoxItem();
            // Added after the loop so that Auto lands at index 8, matching
            // ShadeComboboxItemOrder.Auto.
            item.Name = "Control_ComboBoxItem_ShadeCorrectionAuto";
            item.Content = this.FindResource("Other_ShadeCorrectionAuto") as string;
            this.Control_ComboBox_ShadeCorrection.Items.Add(item);

            // ホワイトバランス

            // オート
            item = new ComboBoxItem();
            // Items go in as Auto, Manual, FluorescentH, FluorescentL, FluorescentW, Mercury,
            // Sodium, Halogen to match WhiteBalanceComboboxItemOrder.
            item.Name = "Control_ComboBoxItem_WBAuto";
            item.Content = this.FindResource("Other_WhiteBalanceAuto") as string;
            this.Control_ComboBox_WhiteBalance.Items.Add(item);

            // マニュアル
            item = new ComboBoxItem();
            item.Name = "Control_ComboBoxItem_WBManual";
            item.Content = this.FindResource("Other_WhiteBalanceManual") as string;
            this.Control_ComboBox_WhiteBalance.Items.Add(item);

            // 蛍光灯（高温域）
            item = new ComboBoxItem();
            item.Name = "Control_ComboBoxItem_WBFluorescentH";
            item.Content = this.FindResource("Other_WhiteBalanceFluorescentH") as string;
            this.Control_ComboBox_WhiteBalance.Items.Add(item);

            // 蛍光灯（低温域）
            item = new ComboBoxItem();
            item.Name = "Control_ComboBoxItem_WBFluorescentL";
            item.Content = this.FindResource("Other_WhiteBalanceFluorescentL") as string;
            this.Control_ComboBox_WhiteBalance.Items.Add(item);

            // 蛍光灯（白色）
            item = new ComboBoxItem();
            item.Name = "Control_ComboBoxItem_WBFluorescentW";
            item.Content = this.FindResource("Other_WhiteBalanceFluorescentW") as string;
            this.Control_ComboBox_WhiteBalance.Items.Add(item);

            // 水銀灯
            item = new ComboBoxItem();
            item.Name = "Control_ComboBoxItem_WBMercury";
            item.Content = this.FindResource("Other_WhiteBalanceMercury") as string;
            this.Control_ComboBox_WhiteBalance.Items.Add(item);

            // ナトリウム
            item = new ComboBoxItem();
            item.Name = "Control_ComboBoxItem_WBSodium";
            item.Content = this.FindResource("Other_WhiteBalanceSodium") as string;
            this.Control_ComboBox_WhiteBalance.Items.Add(item);

            // ハロゲン
            item = new ComboBoxItem();
            item.Name = "Other_WBHalogen";
            item.Content = this.FindResource("Other_WhiteBalanceHalogen") as string;
            this.Control_ComboBox_WhiteBalance.Items.Add(item);

            #endregion
        }

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// カメラ情報設定を実行します。
        /// </summary>
        /// <remarks>※WVHttpからのコールバック</remarks>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // GetLastCameraInformationArray returns one object per requested key, converted to the
            // matching entry of cameraInfoParametersType; null entries are skipped below, so the
            // previously stored value for that key is kept.
            CameraInformation.CameraOperator[] cameraOperators;
            Object[] value = cameraInfo.GetLastCameraInformationArray(this.cameraInfoParameters, this.cameraInfoParametersType, out cameraOperators);
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != null)
                {
                    // Works only because the enum values equal the array positions.
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.Exp:
                            // 露出値
                            try
                            {
                                // Parses the camera text case-sensitively against the ExposureMode
                                // names; on any failure the mode becomes -1 cast to ExposureMode,
                                // which SetCameraSettingToPreset compares only against Manual.
                                this.currentCameraParameter.Exposure =
                                    (ControlCameraParameter.ExposureMode)Enum.Parse(typeof(ControlCameraParameter.ExposureMode), (string)value[i]);
                            }
                            catch
                            {
                                this.currentCameraParameter.Exposure = (ControlCameraParameter.ExposureMode)(-1);
                            }
                            break;
                        case CameraInfoParameter.Brightness:
                            // 明るさ
                            this.currentCameraParameter.AEBrightness = (int)value[i];
                            break;
                        case CameraInfoParameter.WhiteBalance:
                            // ホワイトバランス・モード
                            switch ((string)value[i])
                            {
                                // Maps the camera's lowercase mode text to a
                                // ControlCameraParameter.WhiteBalanceMode; any other text, "auto"
                                // included, falls to Auto.
                                case "manual":
                                    this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.manual;
                                    break;
                                case "fluorescent_l":
                                    this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.fluorescent_l;
                                    break;
                                case "fluorescent_h":
                                    this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.fluorescent_h;
                                    break;
                                case "fluorescent_w":
                                    this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.fluorescent_w;
                                    break;
                                case "sodium":
                                    this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.sodium;
                                    break;
                                case "halogen":
                                    this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.halogen;
                                    break;
                                case "mercury":
                                    this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.mercury;
                                    break;
                                default:
                                    // auto 以外が返る（念のため）
                                    this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.auto;
                                    break;
                            }
                            break;
                        case CameraInfoParameter.WhiteBalanceValue:
                            // ホワイトバランス・値
                            string[] gain = ((string)value[i]).Split('-');
                            this.currentCameraParameter.WhiteBlanceRGain = 0;
                            this.currentCameraParameter.WhiteBlanceBGain = 0;
                            if (gain.Length == 2)
                            {
                                int rGain = 0;
                                int bGain = 0;
                                int.TryParse(gain[0], out rGain);
                                int.TryParse(gain[1], out bGain);
                                this.currentCameraParameter.WhiteBlanceRGain = rGain;
                                this.currentCameraParameter.WhiteBlanceBGain = bGain;
                            }
                            break;
                        case CameraInfoParameter.Shade:
                            // シェードコレクション・モード
                            try
                            {
                                // Parsed against the ShadeCorrectionMode names while ignoring
                                // case; an unknown word falls back to Off.
                                this.currentCameraParameter.Shade =
                                    (ControlCameraParameter.ShadeCorrectionMode)Enum.Parse(typeof(ControlCameraParameter.ShadeCorrectionMode), (string)value[i], true);
                                if (this.currentCameraParameter.Shade == ControlCameraParameter.ShadeCorrectionMode.auto)
                                {
                                    // An Auto shade forces the stored AE brightness to 0, so
                                    // SetCameraSettingToPreset derives no backlight; this works
                                    // because Brightness is handled earlier in the same loop.
                                    this.currentCameraParameter.AEBrightness = 0;
                                }
                            }
                            catch
                            {
                                // The brightness reset happens only when the parse succeeds; the
                                // Off fallback keeps whatever brightness was stored.
                                this.currentCameraParameter.Shade = ControlCameraParameter.ShadeCorrectionMode.off;
                            }
                            break;
                        case CameraInfoParameter.ShadeParam:
                            // シェードコレクション・レベル
                            this.currentCameraParameter.ShadeParam = (int)value[i];
                            break;
                        case CameraInfoParameter.Focus:
                            // フォーカス・モード
                            switch ((string)value[i])
                            {
                                // Unknown focus text leaves the previous Focus value in place,
                                // while white balance falls back to Auto.
                                case "auto":
                                    this.currentCameraParameter.Focus = ControlCameraParameter.FocusMode.auto;
                                    break;
                                case "infinity":
                                    this.currentCameraParameter.Focus = ControlCameraParameter.FocusMode.infinity;
                                    break;
                                case "manual":
                                    this.currentCameraParameter.Focus = ControlCameraParameter.FocusMode.manual;
                                    break;
                            }
                            break;
                        case CameraInfoParameter.FocusValue:
                            // フォーカス・値
                            this.currentCameraParameter.FocusValue = (int)value[i];
                            break;
                        case CameraInfoParameter.Zoom:
                            // ズーム
                            this.currentCameraParameter.Zoom = (string)value[i];
                            break;
                        case CameraInfoParameter.ZoomDigitalBoundary:
                            // 光学ズームの可動領域_最低倍率
                            this.movableAreaInfo.OpticalZoomMin = (int)value[i];
                            // Dispatcher.Invoke blocks until the chained delegates have run on the
                            // control's dispatcher, so the labels reflect this value before the
                            // loop continues. SetPTZRangeLabel does nothing until IsFillPTZ is
                            // true, so early limit values in a reply only refresh button state.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                            break;
                        case CameraInfoParameter.ZoomLimitMin:
                            // ズームの可動領域_最小値
                            this.movableAreaInfo.ZoomMin = (int)value[i];
                            // Each of the seven limit keys, when present, triggers the same
                            // refresh once per reply.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                            break;
                        case CameraInfoParameter.ZoomLimitMax:
                            // ズームの可動領域_最大値
                            this.movableAreaInfo.ZoomMax = (int)value[i];
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                            break;
                        case CameraInfoParameter.Pan:
                            // パン
                            int panValue = 0;
                            // Numeric pan text is passed through RoundPTValue.RoundPan and stored
                            // back as text.
                            if (int.TryParse((string)value[i], out panValue))
                            {
                                panValue = RoundPTValue.RoundPan(panValue);
                                this.currentCameraParameter.Pan = panValue.ToString();
                            }
                            else
                            {
                                // Keeping the raw text lets SetCameraSettingToPreset see the parse
                                // failure and store int.MinValue.
                                this.currentCameraParameter.Pan = (string)value[i];
                            }
                            break;
                        case CameraInfoParameter.PanLimitMin:
                            // パンの可動領域_最小値
                            this.movableAreaInfo.PanMin = (int)value[i];
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                            break;
                        case CameraInfoParameter.PanLimitMax:
                            // パンの可動領域_最大値
                            this.movableAreaInfo.PanMax = (int)value[i];
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                            break;
                        case CameraInfoParameter.Tilt:
                            // チルト
                            int tiltValue = 0;
                            if (int.TryParse((string)value[i], out tiltValue))
                            {
                                // The second argument is true when the size of TiltMin is smaller
                                // than that of TiltMax; for example, TiltMin -3000 and TiltMax
                                // 9000 give 30 < 90, so true. Both limits come from this reply
                                // because Tilt is the last key.
                                tiltValue = RoundPTValue.RoundTilt(tiltValue, (Math.Abs(this.movableAreaInfo.TiltMin / 100d) < Math.Abs(this.movableAreaInfo.TiltMax / 100d)));
                                this.currentCameraParameter.Tilt = tiltValue.ToString();
                            }
                            else
                            {
                                // Non-numeric tilt text is kept as is, and later becomes
                                // int.MinValue in SetCameraSettingToPreset.
                                this.currentCameraParameter.Tilt = (string)value[i];
                            }
                            break;
                        case CameraInfoParameter.TiltLimitMin:
                            // チルトの可動領域_最小値
                            this.movableAreaInfo.TiltMin = (int)value[i];
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                            break;
                        case CameraInfoParameter.TiltLimitMax:
                            // チルトの可動領域_最大値
                            this.movableAreaInfo.TiltMax = (int)value[i];
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 通常設定モード⇔詳細設定モードを切り替えを行います。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_Button_SettingType_Click(object sender, RoutedEventArgs e)
        {
            // 設定状態の反転（　true～false　／　false～true　）
            this.isNomalPresetSetting = !this.isNomalPresetSetting;

            // 設定状態による表示切替
            if (this.isNomalPresetSetting)
            {
                // 通常設定モードの詳細項目は非表示
                this.Control_StackPanel_DetailGroup.Visibility = Visibility.Collapsed;
            }
            else
            {
                // 再度リソースを読み込まないと変更通知が実施されない為、一旦空の状態へ変更し、その後リソースで読み込み直す
                this.Control_Commoncontrol_PanNumericTextBox.Style = new Style();
                this.Control_Commoncontrol_TiltNumericTextBox.Style = new Style();
                this.Control_Commoncontrol_ZoomNumericTextBox.Style = new Style();
                this.Control_Commoncontrol_WhiteBalanceRGainNumericTextBox.Style = new Style();
                this.Control_Commoncontrol_WhiteBalanceBGainNumericTextBox.Style = new Style();
                // The "TextBox" style is looked up through this control's resource chain and is
                // applied only when switching into detail mode; leaving detail mode just collapses
                // the group.
                this.Control_Commoncontrol_PanNumericTextBox.Style = this.FindResource("TextBox") as Style;
                this.Control_Commoncontrol_TiltNumericTextBox.Style = this.FindResource("TextBox") as Style;
                this.Control_Commoncontrol_ZoomNumericTextBox.Style = this.FindResource("TextBox") as Style;
                this.Control_Commoncontrol_WhiteBalanceRGainNumericTextBox.Style = this.FindResource("TextBox") as Style;
                this.Control_Commoncontrol_WhiteBalanceBGainNumericTextBox.Style = this.FindResource("TextBox") as Style;
                // 詳細設定モードの詳細項目は表示時と入力必須になる
                this.Control_StackPanel_DetailGroup.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// この プリセット情報を使用するに変更されたときに、要素は通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_CheckBox_UsesViewer_Checked(object sender, RoutedEventArgs e)
        {
            // Handles both Checked and Unchecked. IsChecked.Value requires the box never to be in
            // the indeterminate state. SetStatusByCurrentPresetInfo also lands here when it
            // changes IsChecked, writing the same IsApply back.
            this.CurrentPresetPTZInfo.IsApply = this.Control_CheckBox_UsesViewer.IsChecked.Value;
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// ＰＴＺ値のPanが変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_Commoncontrol_PanNumericTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is not parsed or stored here; pan, tilt and zoom are read from the boxes
            // only when a check or getter runs.
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// ＰＴＺ値のTiltが変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_Commoncontrol_TiltNumericTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// ＰＴＺ値のZoomが変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_Commoncontrol_ZoomNumericTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// 逆光補正の選択項目が変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_ComboBox_BacklightRevision_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 (On) stores 2, and anything else, -1 included, stores 0.
            // SetStatusByCurrentPresetInfo maps back with Brightness > 0, so a camera-derived
            // Brightness of 1 shows On, and changing the combo then stores 2.
            this.CurrentPresetPTZInfo.Brightness = this.Control_ComboBox_BacklightRevision.SelectedIndex == (int)BacklightRevisionComboboxItemOrder.On ? 2 : 0;
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// フォーカスの選択項目が変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_ComboBox_Focus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // カメラのコンボボックスを選択値に対応させる
            // 自動 → 0
            // マニュアル → 3
            // インフィニティ → 1

            switch ((FocusComboboxItemOrder)this.Control_ComboBox_Focus.SelectedIndex)
            {
                // SelectedIndex -1 falls to default and stores Auto; that covers nothing being
                // selected, and cameras without the Focus flag whose combo has no items.
                case FocusComboboxItemOrder.Manual:
                    this.CurrentPresetPTZInfo.Focus = PTZInfo.FocusMode.Manual;
                    break;
                case FocusComboboxItemOrder.Infinity:
                    this.CurrentPresetPTZInfo.Focus = PTZInfo.FocusMode.Infinity;
                    break;
                default:
                    this.CurrentPresetPTZInfo.Focus = PTZInfo.FocusMode.Auto;
                    break;
            }

            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// シェードコレクションの選択項目が変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_ComboBox_ShadeCorrection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 設定値
            this.CurrentPresetPTZInfo.ShadeCorrection = (this.Control_ComboBox_ShadeCorrection.SelectedIndex == -1) ? PTZInfo.ShadeCorrectionMode.Off : (PTZInfo.ShadeCorrectionMode)this.Control_ComboBox_ShadeCorrection.SelectedIndex;

            // 連動項目のステータス
            if (this.CurrentPresetPTZInfo.ShadeCorrection == PTZInfo.ShadeCorrectionMode.Auto)
            {
                // An Auto shade locks backlight to Off; if the index actually changes, setting it
                // to 0 raises the backlight handler, which stores Brightness 0.
                this.Control_ComboBox_BacklightRevision.IsEnabled = false;
                this.Control_ComboBox_BacklightRevision.SelectedIndex = (int)BacklightRevisionComboboxItemOrder.Off;
            }
            else
            {
                // Leaving Auto re-enables the combo but keeps it at Off; the earlier backlight
                // choice is not restored.
                this.Control_ComboBox_BacklightRevision.IsEnabled = true;
            }

            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// ホワイトバランスの選択項目が変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_ComboBox_WhiteBalance_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // カメラのコンボボックスを選択値に対応させる
            // 自動 → 0
            // マニュアル → 2
            // 蛍光灯（低温域） → 3
            // 蛍光灯（高温域） → 4
            // 蛍光灯（白色） → 5
            // 水銀灯 → 8
            // ナトリウム → 6
            // ハロゲン → 7

            bool isEnabled = false;

            // SelectedIndex -1 also reaches default and stores Auto.
            switch ((WhiteBalanceComboboxItemOrder)this.Control_ComboBox_WhiteBalance.SelectedIndex)
            {
                case (WhiteBalanceComboboxItemOrder.Manual):
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Manual;
                    // Only Manual enables the gain rows. Other modes disable them but keep the
                    // stored gains; SetCameraSettingToPreset resets the gains to
                    // DEFAULT_GAIN_LEVEL only when reloading from the camera.
                    isEnabled = true;
                    break;
                case (WhiteBalanceComboboxItemOrder.FluorescentL):
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentL;
                    break;
                case (WhiteBalanceComboboxItemOrder.FluorescentH):
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentH;
                    break;
                case (WhiteBalanceComboboxItemOrder.FluorescentW):
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentW;
                    break;
                case (WhiteBalanceComboboxItemOrder.Sodium):
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Sodium;
                    break;
                case (WhiteBalanceComboboxItemOrder.Halogen):
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Halogen;
                    break;
                case (WhiteBalanceComboboxItemOrder.Mercury):
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Mercury;
                    break;
                default:
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Auto;
                    break;
            }

            this.Control_StackPanel_WhiteBalanceRGainGroup.IsEnabled = isEnabled;
            this.Control_StackPanel_WhiteBalanceBGainGroup.IsEnabled = isEnabled;

            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// ホワイトバランスのRGainが変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_Commoncontrol_WhiteBalanceRGainNumericTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // フォーカス消失直前の入力値を反映
            int value = 0;
            // Unparsable text leaves value at 0, and the value is then clamped into the slider's
            // range; for example, "abc" with a Minimum of 10 becomes "10", and "9999" with a
            // Maximum of 255 becomes "255". The text box is bound to the slider's Value in the
            // markup.
            int.TryParse(this.Control_Commoncontrol_WhiteBalanceRGainNumericTextBox.Text, out value);
            value = Math.Max(value, (int)this.Control_Slider_WhiteBalanceRGain.Minimum);
            value = Math.Min(value, (int)this.Control_Slider_WhiteBalanceRGain.Maximum);
            this.Control_Commoncontrol_WhiteBalanceRGainNumericTextBox.Text = value.ToString();
        }

        /// <summary>
        /// ホワイトバランスのRGainのValueが変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_Slider_WhiteBalanceRGain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // 少数第一位以降切り捨て
            this.Control_Slider_WhiteBalanceRGain.Value = (int)this.Control_Slider_WhiteBalanceRGain.Value;

            // Value was truncated on the line above. Assigning Value inside its own ValueChanged
            // raises the event once more, and that second pass finds a whole number and changes
            // nothing; for example, 12.7 becomes 12 and then stays 12.
            this.CurrentPresetPTZInfo.WhiteBalanceRGain = (int)this.Control_Slider_WhiteBalanceRGain.Value;
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// ホワイトバランスのBGainが変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_Commoncontrol_WhiteBalanceBGainNumericTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // フォーカス消失直前の入力値を反映
            int value = 0;
            // Same parse and clamp as the R gain, against the B slider's Minimum and Maximum.
            int.TryParse(this.Control_Commoncontrol_WhiteBalanceBGainNumericTextBox.Text, out value);
            value = Math.Max(value, (int)this.Control_Slider_WhiteBalanceBGain.Minimum);
            value = Math.Min(value, (int)this.Control_Slider_WhiteBalanceBGain.Maximum);
            this.Control_Commoncontrol_WhiteBalanceBGainNumericTextBox.Text = value.ToString();
        }

        /// <summary>
        /// ホワイトバランスのBGainのValueが変更されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時の状態</param>
        private void Control_Slider_WhiteBalanceBGain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // 少数第一位以降切り捨て
            this.Control_Slider_WhiteBalanceBGain.Value = (int)this.Control_Slider_WhiteBalanceBGain.Value;

            // Same truncation and store as the R gain, into WhiteBalanceBGain.
            this.CurrentPresetPTZInfo.WhiteBalanceBGain = (int)this.Control_Slider_WhiteBalanceBGain.Value;
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// カメラのパラメータを取得し、表示するボタンが押されたときに通知を受け取ります。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生元の状態</param>
        private void Control_Button_GetCameraParameter_Click(object sender, RoutedEventArgs e)
        {
            // カメラの設定を反映
            this.SetCameraSettingToPreset(true);
            // 項目反映
            this.SetCurrentPresetInfo(false);
            // SetCurrentPresetInfo is called above without a null check, so the owner must assign
            // it before this button is used; the button refresh here then sees the freshly loaded
            // values.
            this.SetSaveButtonAndPreviewButtonStatus();

            // 光学ズーム範囲以下の数値を取得したとき
            int cameraZoom = 0;
            // Shows a notice when clamping raised the zoom, that is, when the preset zoom is
            // exactly OpticalZoomMin and the camera's own zoom parses below it; for example,
            // camera zoom 300, preset zoom 500 and OpticalZoomMin 500.
            if (this.CurrentPresetPTZInfo.Zoom == this.movableAreaInfo.OpticalZoomMin
             && int.TryParse(this.currentCameraParameter.Zoom, out cameraZoom)
             && cameraZoom < this.CurrentPresetPTZInfo.Zoom)
            {
                PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx
                    , PresetMessageBox.MessageCode.Information_SetToMaxOpticalTele);
            }
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// PTZの移動可能範囲ラベルを設定します。
        /// </summary>
        private void SetPTZRangeLabel()
        {
            // IsFillPTZ keeps partly received limits from being formatted; once it holds, the
            // labels are rebuilt on every limit value.
            if (this.movableAreaInfo.IsFillPTZ)
            {
                string rangeFormat = this.FindResource("Other_PTZRangeFormat") as string;
                // Limits are stored in hundredths and shown divided by 100; for example, PanMin
                // -17000 becomes -170 before ConvertString formats it. The zoom range starts at
                // PresetZoomMin, not at ZoomMin or OpticalZoomMin.
                this.Control_Label_PanRange.Content = string.Format(rangeFormat, DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.PanMin / 100d, true), DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.PanMax / 100d, true));
                this.Control_Label_TiltRange.Content = string.Format(rangeFormat, DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.TiltMin / 100d, true), DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.TiltMax / 100d, true));
                this.Control_Label_ZoomRange.Content = string.Format(rangeFormat, DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.PresetZoomMin / 100d, true), DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.ZoomMax / 100d, true));

                // The preview frame is repositioned from the current preset each time the ranges
                // are refreshed, but only if a handler is attached.
                if (null != this.SetPreviewFramePosition)
                {
                    this.SetPreviewFramePosition(this.CurrentPresetPTZInfo, true);
                }
            }

        }

        /// <summary>
        /// カメラの設定をプリセットに反映します。
        /// </summary>
        /// <param name="isSetToMaxOpticalTele">プリセットのズーム値を画面最大まで望遠にするか（光範囲値の設定）</param>
        public void SetCameraSettingToPreset(bool isSetToMaxOpticalTele)
        {
            // ＰＴＺ値
            int pan = 0;
            int tilt = 0;
            int zoom = 0;
            // Pan is clamped into PanMin..PanMax; for example, 20000 with limits -17000..17000
            // gives 17000. If the camera text is not numeric or IsFillPTZ is false, int.MinValue
            // marks the value as unset and SetPTZValue shows an empty box.
            if (int.TryParse(this.currentCameraParameter.Pan, out pan) && this.movableAreaInfo.IsFillPTZ)
            {
                this.CurrentPresetPTZInfo.Pan = Math.Min(Math.Max(pan, this.movableAreaInfo.PanMin), this.movableAreaInfo.PanMax);
            }
            else
            {
                this.CurrentPresetPTZInfo.Pan = int.MinValue;
            }
            if (int.TryParse(this.currentCameraParameter.Tilt, out tilt) && this.movableAreaInfo.IsFillPTZ)
            {
                this.CurrentPresetPTZInfo.Tilt = Math.Min(Math.Max(tilt, this.movableAreaInfo.TiltMin), this.movableAreaInfo.TiltMax);
            }
            else
            {
                this.CurrentPresetPTZInfo.Tilt = int.MinValue;
            }
            // With true, the zoom floor is PresetZoomMin, otherwise ZoomMin; both cases cap at
            // ZoomMax. The Get camera parameter button passes true.
            if (isSetToMaxOpticalTele)
            {
                if (int.TryParse(this.currentCameraParameter.Zoom, out zoom) && this.movableAreaInfo.IsFillPTZ)
                {
                    this.CurrentPresetPTZInfo.Zoom = Math.Min(Math.Max(zoom, this.movableAreaInfo.PresetZoomMin), this.movableAreaInfo.ZoomMax);
                }
                else
                {
                    this.CurrentPresetPTZInfo.Zoom = int.MinValue;
                }
            }
            else
            {
                if (int.TryParse(this.currentCameraParameter.Zoom, out zoom) && this.movableAreaInfo.IsFillPTZ)
                {
                    this.CurrentPresetPTZInfo.Zoom = Math.Min(Math.Max(zoom, this.movableAreaInfo.ZoomMin), this.movableAreaInfo.ZoomMax);
                }
                else
                {
                    this.CurrentPresetPTZInfo.Zoom = int.MinValue;
                }
            }

            // 明るさ／逆光補正
            if (this.currentCameraParameter.Exposure != ControlCameraParameter.ExposureMode.manual)
            {
                // Integer division halves the AE brightness, so 5 gives 2 and 1 gives 0; manual
                // exposure always gives 0. The combo shows On for any result above 0.
                this.CurrentPresetPTZInfo.Brightness = this.currentCameraParameter.AEBrightness / 2;
            }
            else
            {
                this.CurrentPresetPTZInfo.Brightness = 0;
            }

            // シェードコレクション
            switch (this.currentCameraParameter.Shade)
            {
                case ControlCameraParameter.ShadeCorrectionMode.auto:
                    this.CurrentPresetPTZInfo.ShadeCorrection = PTZInfo.ShadeCorrectionMode.Auto;
                    break;
                case ControlCameraParameter.ShadeCorrectionMode.off:
                    this.CurrentPresetPTZInfo.ShadeCorrection = PTZInfo.ShadeCorrectionMode.Off;
                    break;
                case ControlCameraParameter.ShadeCorrectionMode.on:
                default:
                    // Manual and any other mode map to level ShadeParam + 1, so ShadeParam 0
                    // becomes 1 (LV1 in the combo) and 6 becomes 7 (LV7); the combo has level
                    // items only for 1 to 7.
                    this.CurrentPresetPTZInfo.ShadeCorrection = (PTZInfo.ShadeCorrectionMode)(this.currentCameraParameter.ShadeParam + 1);
                    break;
            }

            //フォーカス
            this.CurrentPresetPTZInfo.FocusValue = 0;
            switch (this.currentCameraParameter.Focus)
            {
                // FocusValue is reset to 0 just above and is taken from the camera only in Manual
                // mode.
                case ControlCameraParameter.FocusMode.manual:
                    this.CurrentPresetPTZInfo.Focus = PTZInfo.FocusMode.Manual;
                    this.CurrentPresetPTZInfo.FocusValue = this.currentCameraParameter.FocusValue;
                    break;
                case ControlCameraParameter.FocusMode.infinity:
                    this.CurrentPresetPTZInfo.Focus = PTZInfo.FocusMode.Infinity;
                    break;
                default:
                    this.CurrentPresetPTZInfo.Focus = PTZInfo.FocusMode.Auto;
                    break;
            }
            // Gains start at DEFAULT_GAIN_LEVEL and only Manual white balance copies the camera's
            // parsed gains, so other modes never carry earlier gains into the preset.
            this.CurrentPresetPTZInfo.WhiteBalanceRGain = PTZInfo.DEFAULT_GAIN_LEVEL;
            this.CurrentPresetPTZInfo.WhiteBalanceBGain = PTZInfo.DEFAULT_GAIN_LEVEL;

            //ホワイトバランス
            switch (this.currentCameraParameter.WhiteBlance)
            {
                case ControlCameraParameter.WhiteBalanceMode.manual:
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Manual;
                    this.CurrentPresetPTZInfo.WhiteBalanceRGain = this.currentCameraParameter.WhiteBlanceRGain;
                    this.CurrentPresetPTZInfo.WhiteBalanceBGain = this.currentCameraParameter.WhiteBlanceBGain;
                    break;
                case ControlCameraParameter.WhiteBalanceMode.fluorescent_l:
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentL;
                    break;
                case ControlCameraParameter.WhiteBalanceMode.fluorescent_h:
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentH;
                    break;
                case ControlCameraParameter.WhiteBalanceMode.fluorescent_w:
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentW;
                    break;
                case ControlCameraParameter.WhiteBalanceMode.sodium:
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Sodium;
                    break;
                case ControlCameraParameter.WhiteBalanceMode.halogen:
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Halogen;
                    break;
                case ControlCameraParameter.WhiteBalanceMode.mercury:
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Mercury;
                    break;
                default:
                    this.CurrentPresetPTZInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Auto;
                    break;
            }
        }

        /// <summary>
        /// プリセット一覧からの選択状態に応じて各コントロールの表示状態を切り替えます。
        /// </summary>
        /// <param name="isSelectedPreset">プリセット一覧から選択されているかどうか</param>
        public void SetStatusByCurrentPresetInfo(bool isSelectedPreset)
        {
            // When the checked state changes, setting IsChecked raises the Checked or Unchecked
            // handler, which writes IsApply back and refreshes the buttons.
            this.Control_CheckBox_UsesViewer.IsChecked = this.CurrentPresetPTZInfo.IsApply;

            // The checkbox can be toggled only for a preset chosen from the list.
            if (isSelectedPreset)
            {
                this.Control_CheckBox_UsesViewer.IsEnabled = true;
            }
            else
            {
                this.Control_CheckBox_UsesViewer.IsEnabled = false;
            }

            // The PTZ, backlight, focus, shade and white-balance groups are enabled here whatever
            // isSelectedPreset is.
            this.Control_StackPanel_PanGroup.IsEnabled = true;
            this.Control_StackPanel_TiltGroup.IsEnabled = true;
            this.Control_StackPanel_ZoomGroup.IsEnabled = true;
            // Fills the text boxes first; their TextChanged handlers only refresh buttons, so this
            // step stores nothing in the preset.
            this.SetPTZValue(this.CurrentPresetPTZInfo);

            this.Control_StackPanel_BacklightRevisionGroup.IsEnabled = true;
            // Setting SelectedIndex raises the combo handlers, which write the value back into
            // CurrentPresetPTZInfo; for example, Brightness 1 selects On and, if the index
            // changes, the handler rewrites Brightness as 2.
            this.Control_ComboBox_BacklightRevision.SelectedIndex = this.CurrentPresetPTZInfo.Brightness > 0 ? (int)BacklightRevisionComboboxItemOrder.On : (int)BacklightRevisionComboboxItemOrder.Off;

            this.Control_StackPanel_FocusGroup.IsEnabled = true;
            // Unknown focus values select Auto; on a camera without the Focus flag the combo has
            // no items.
            switch (this.CurrentPresetPTZInfo.Focus)
            {
                case PTZInfo.FocusMode.Manual:
                    this.Control_ComboBox_Focus.SelectedIndex = (int)FocusComboboxItemOrder.Manual;
                    break;
                case PTZInfo.FocusMode.Infinity:
                    this.Control_ComboBox_Focus.SelectedIndex = (int)FocusComboboxItemOrder.Infinity;
                    break;
                case PTZInfo.FocusMode.Auto:
                default:
                    this.Control_ComboBox_Focus.SelectedIndex = (int)FocusComboboxItemOrder.Auto;
                    break;
            }

            this.Control_StackPanel_ShadeCorrectionGroup.IsEnabled = true;
            // Because this follows the backlight line, an Auto shade makes the shade handler
            // disable backlight and force it to Off, overriding the choice made above; the direct
            // cast relies on enum values equalling item indices.
            this.Control_ComboBox_ShadeCorrection.SelectedIndex = (int)this.CurrentPresetPTZInfo.ShadeCorrection;

            this.Control_StackPanel_WhiteBalanceGroup.IsEnabled = true;
            switch (this.CurrentPresetPTZInfo.WhiteBalance)
            {
                case PTZInfo.WhiteBalanceMode.Manual:
                    this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)WhiteBalanceComboboxItemOrder.Manual;
                    break;
                case PTZInfo.WhiteBalanceMode.FluorescentL:
                    this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)WhiteBalanceComboboxItemOrder.FluorescentL;
                    break;
                case PTZInfo.WhiteBalanceMode.FluorescentH:
                    this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)WhiteBalanceComboboxItemOrder.FluorescentH;
                    break;
                case PTZInfo.WhiteBalanceMode.FluorescentW:
                    this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)WhiteBalanceComboboxItemOrder.FluorescentW;
                    break;
                case PTZInfo.WhiteBalanceMode.Sodium:
                    this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)WhiteBalanceComboboxItemOrder.Sodium;
                    break;
                case PTZInfo.WhiteBalanceMode.Halogen:
                    this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)WhiteBalanceComboboxItemOrder.Halogen;
                    break;
                case PTZInfo.WhiteBalanceMode.Mercury:
                    this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)WhiteBalanceComboboxItemOrder.Mercury;
                    break;
                case PTZInfo.WhiteBalanceMode.Auto:
                default:
                    this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)WhiteBalanceComboboxItemOrder.Auto;
                    break;
            }
            // Sliders are set last; their ValueChanged handlers truncate to whole numbers and
            // store the gains back, and the bound gain text boxes follow the slider Value.
            this.Control_Slider_WhiteBalanceRGain.Value = this.CurrentPresetPTZInfo.WhiteBalanceRGain;
            this.Control_Slider_WhiteBalanceBGain.Value = this.CurrentPresetPTZInfo.WhiteBalanceBGain;
        }

        /// <summary>
        /// ＰＴＺ情報から画面に表示するＰＴＺ情報を設定します。
        /// </summary>
        /// <param name="info">ＰＴＺ情報</param>
        public void SetPTZValue(PresetPTZInfo info)
        {
            if (null != info)
            {
                // int.MinValue shows as an empty box; other values are hundredths divided by 100,
                // so 4500 becomes 45 before ConvertString formats it. A null info leaves the boxes
                // untouched.
                this.Control_Commoncontrol_PanNumericTextBox.Text = int.MinValue == info.Pan ? string.Empty : DoubleForVBAdminTools.ConvertString(info.Pan / 100d, true);
                this.Control_Commoncontrol_TiltNumericTextBox.Text = int.MinValue == info.Tilt ? string.Empty : DoubleForVBAdminTools.ConvertString(info.Tilt / 100d, true);
                this.Control_Commoncontrol_ZoomNumericTextBox.Text = int.MinValue == info.Zoom ? string.Empty : DoubleForVBAdminTools.ConvertString(info.Zoom / 100d, true);
            }
        }

        /// <summary>
        /// 入力項目をチェックします。
        /// </summary>
        /// <param name="isSelectedPreset">プリセットがプリセット一覧から選択されているか</param>
        /// <returns>true：OK／false：NG</returns>
        public bool IsInputEffectiveValue(bool isSelectedPreset)
        {
            // Returns true in two cases: all three PTZ boxes empty with every other setting at its
            // default, or all three filled. A partial entry, or changed settings without any PTZ,
            // gives false. The text is not parsed here.
            bool isEffective = false;

            // ＰＴＺが入力されていない場合は「PTZ」項目以外が「値（パン：0.00　チルト：0.00　ズーム：1x　他：0）」であることをチェックします。
            // ＰＴＺが入力されている場合は入力ＯＫです。

            if (this.IsPTZTextBoxAllEmpty)
            {
                // With no PTZ entered, an unselected preset passes on defaults alone, while a
                // selected one must also have IsApply false; the last clause reduces to
                // !isSelectedPreset || !IsApply.
                if (this.CurrentPresetPTZInfo.Brightness == 0
                    && this.CurrentPresetPTZInfo.Focus == PTZInfo.FocusMode.Auto
                    && this.CurrentPresetPTZInfo.FocusValue == 0
                    && this.CurrentPresetPTZInfo.ShadeCorrection == PTZInfo.ShadeCorrectionMode.Off
                    && this.CurrentPresetPTZInfo.WhiteBalance == PTZInfo.WhiteBalanceMode.Auto
                    && this.CurrentPresetPTZInfo.WhiteBalanceRGain == PTZInfo.DEFAULT_GAIN_LEVEL
                    && this.CurrentPresetPTZInfo.WhiteBalanceBGain == PTZInfo.DEFAULT_GAIN_LEVEL
                    && ((isSelectedPreset && !this.CurrentPresetPTZInfo.IsApply) || !isSelectedPreset))
                {
                    isEffective = true;
                }
            }
            else if (this.IsPTZTextBoxAllSetting)
            {
                isEffective = true;
            }

            return isEffective;
        }

        /// <summary>
        /// 編集前の値と編集後の値が同じかどうか
        /// </summary>
        /// <param name="baseInfo">編集前の値</param>
        /// <returns>編集前の値と編集後の値が同じかどうか</returns>
        public bool IsEqualValue(PTZInfo baseInfo)
        {
            // A null base value counts as different.
            if (null == baseInfo)
            {
                return false;
            }

            ////////////////////////////////////////////////////////////
            // 小数第一位までの値で比較する必要がある為、比較の直前で値を計算
            ////////////////////////////////////////////////////////////

            // ＰＴＺ
            int pan = int.MinValue;
            int tilt = int.MinValue;
            int zoom = int.MinValue;
            // An empty box keeps int.MinValue, the same unset marker that SetCameraSettingToPreset
            // and GetCurrentPresetInfoForSave use, so an empty box matches an unset base value.
            if (!string.IsNullOrEmpty(this.Control_Commoncontrol_PanNumericTextBox.Text))
            {
                // NumericTextboxのvalidateを通ってますが一応数値変換失敗したら終了
                double wkPan = double.NaN;
                // Any box that fails to parse makes the whole comparison false.
                if (!DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_PanNumericTextBox.Text, out wkPan))
                {
                    return false;
                }
                // The value is reformatted with ConvertString and its point removed to rebuild the
                // integer form the preset stores; for example, if it formats as "12.30" the result
                // is 1230. This matches only when ConvertString gives the number of decimals that
                // the /100 scaling expects.
                pan = int.Parse(DoubleForVBAdminTools.ConvertString(wkPan, true).Replace(".", string.Empty));
            }
            if (!string.IsNullOrEmpty(this.Control_Commoncontrol_TiltNumericTextBox.Text))
            {
                double wkTilt = double.NaN;
                if (!DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_TiltNumericTextBox.Text, out wkTilt))
                {
                    return false;
                }
                tilt = int.Parse(DoubleForVBAdminTools.ConvertString(wkTilt, true).Replace(".", string.Empty));
            }
            if (!string.IsNullOrEmpty(this.Control_Commoncontrol_ZoomNumericTextBox.Text))
            {
                double wkZoom = double.NaN;
                if (!DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_ZoomNumericTextBox.Text, out wkZoom))
                {
                    return false;
                }
                // Zoom is rebuilt the same way as pan and tilt. The remaining fields compare
                // CurrentPresetPTZInfo, which the handlers keep in step with the controls.
                zoom = int.Parse(DoubleForVBAdminTools.ConvertString(wkZoom, true).Replace(".", string.Empty));
            }

            // 編集前後の値を比較
            return baseInfo.Pan == pan
                && baseInfo.Tilt == tilt
                && baseInfo.Zoom == zoom
                && this.CurrentPresetPTZInfo.Brightness == baseInfo.Brightness
                && this.CurrentPresetPTZInfo.Focus == baseInfo.Focus
                && this.CurrentPresetPTZInfo.FocusValue == baseInfo.FocusValue
                && this.CurrentPresetPTZInfo.ShadeCorrection == baseInfo.ShadeCorrection
                && this.CurrentPresetPTZInfo.WhiteBalance == baseInfo.WhiteBalance
                && this.CurrentPresetPTZInfo.WhiteBalanceRGain == baseInfo.WhiteBalanceRGain
                && this.CurrentPresetPTZInfo.WhiteBalanceBGain == baseInfo.WhiteBalanceBGain;
        }

        /// <summary>
        /// 入力項目をチェックします。
        /// </summary>
        /// <param name="statusMessage">ステータスメッセージ（要素参照渡し）</param>
        /// <returns>true：OK／false：NG</returns>
        public bool IsInputPTZOK(ref string statusMessage)
        {
            // Checks all three boxes whenever any one is filled, so an empty box among filled ones
            // gets a no-input message. Each problem appends a line to statusMessage, which must be
            // non-null because its Length is read. All boxes empty passes.
            bool isOK = true;

            // ＰＴＺが入力されている場合は「PTZが数値（形式が正しい）か」「PTZが移動可能な範囲に収まっている」の２つの条件をチェックします。
            // ＰＴＺが入力されていない場合は入力OKとします。

            if (!this.IsPTZTextBoxAllEmpty)
            {
                // パン
                double panValue = double.NaN;
                // A parse failure covers empty text too, so an empty box in a partial entry lands
                // in the else branch.
                if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_PanNumericTextBox.Text, out panValue))
                {
                    // Round-trips through ConvertString so that the range test uses the value as
                    // displayed; the value times 100 is then compared with the hundredths limits.
                    // For example, 180.5 gives 18050, which fails against a PanMax of 17000.
                    panValue = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(panValue, true));
                    if (panValue * 100d > movableAreaInfo.PanMax || panValue * 100d < movableAreaInfo.PanMin)
                    {
                        isOK = false;
                        if (statusMessage.Length != 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format(Application.Current.FindResource("Other_OverRengeStatusMessage") as string, Application.Current.FindResource("Other_Pan") as string);
                    }
                    else
                    {
                        // A value within range is written back in its formatted form, so
                        // GetCurrentPresetInfoForSave later reads normalised text.
                        this.Control_Commoncontrol_PanNumericTextBox.Text = DoubleForVBAdminTools.ConvertString(panValue, true);
                    }
                }
                else
                {
                    isOK = false;
                    if (statusMessage.Length != 0)
                    {
                        statusMessage += "\n";
                    }
                    // Non-empty text that fails to parse gets the format message; empty text gets
                    // the no-input message.
                    statusMessage += string.Format(Application.Current.FindResource(this.Control_Commoncontrol_PanNumericTextBox.Text.Length > 0 ? "Other_PTZFormatErrorStatusMessage" : "Other_PTZNoInputErrorStatusMessage") as string, Application.Current.FindResource("Other_Pan") as string);
                }

                // チルト
                double tiltValue = double.NaN;
                if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_TiltNumericTextBox.Text, out tiltValue))
                {
                    tiltValue = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(tiltValue, true));
                    // Tilt uses the same round-trip, checked against TiltMin..TiltMax.
                    if (tiltValue * 100d > movableAreaInfo.TiltMax || tiltValue * 100d < movableAreaInfo.TiltMin)
                    {
                        isOK = false;
                        if (statusMessage.Length != 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format(Application.Current.FindResource("Other_OverRengeStatusMessage") as string, Application.Current.FindResource("Other_Tilt") as string);
                    }
                    else
                    {
                        this.Control_Commoncontrol_TiltNumericTextBox.Text = DoubleForVBAdminTools.ConvertString(tiltValue, true);
                    }
                }
                else
                {
                    isOK = false;
                    if (statusMessage.Length != 0)
                    {
                        statusMessage += "\n";
                    }
                    statusMessage += string.Format(Application.Current.FindResource(this.Control_Commoncontrol_TiltNumericTextBox.Text.Length > 0 ? "Other_PTZFormatErrorStatusMessage" : "Other_PTZNoInputErrorStatusMessage") as string, Application.Current.FindResource("Other_Tilt") as string);
                }

                // ズーム
                double zoomValue = double.NaN;
                if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_ZoomNumericTextBox.Text, out zoomValue))
                {
                    zoomValue = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(zoomValue, true));
                    // Zoom's lower bound here is OpticalZoomMin, while the range label shows
                    // PresetZoomMin and SetCameraSettingToPreset clamps to PresetZoomMin or
                    // ZoomMin.
                    if (zoomValue * 100d > movableAreaInfo.ZoomMax || zoomValue * 100d < movableAreaInfo.OpticalZoomMin)
                    {
                        isOK = false;
                        if (statusMessage.Length != 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format(Application.Current.FindResource("Other_OverRengeStatusMessage") as string, Application.Current.FindResource("Other_Zoom") as string);
                    }
                    else
                    {
                        this.Control_Commoncontrol_ZoomNumericTextBox.Text = DoubleForVBAdminTools.ConvertString(zoomValue, true);
                    }
                }
                else
                {
                    isOK = false;
                    if (statusMessage.Length != 0)
                    {
                        statusMessage += "\n";
                    }
                    statusMessage += string.Format(Application.Current.FindResource(this.Control_Commoncontrol_ZoomNumericTextBox.Text.Length > 0 ? "Other_PTZFormatErrorStatusMessage" : "Other_PTZNoInputErrorStatusMessage") as string, Application.Current.FindResource("Other_Zoom") as string);
                }
            }
            else
            {
                isOK = true;
            }

            return isOK;
        }

        /// <summary>
        /// 入力項目をチェックします。※自動補正込み
        /// </summary>
        /// <returns>プリセット移動に使用可能か？</returns>
        /// <remarks>数値変換可能か（カンマ、ピリオド、マイナス記号の完全な一致のみ OK）</remarks>
        public bool IsInputPTZOKEasy()
        {
            // Parses like IsInputPTZOK but with no range checks and no messages, so only parse
            // success decides the result.
            bool isOK = true;

            // ＰＴＺが入力されている場合は「PTZが数値（形式が正しい）か」をチェックします。
            // ＰＴＺが入力されていない場合は入力NGとします。

            if (!this.IsPTZTextBoxAllEmpty)
            {
                // パン
                double panValue = double.NaN;
                if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_PanNumericTextBox.Text, out panValue))
                {
                    panValue = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(panValue, true));
                }
                else
                {
                    isOK = false;
                }

                // チルト
                double tiltValue = double.NaN;
                if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_TiltNumericTextBox.Text, out tiltValue))
                {
                    tiltValue = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(tiltValue, true));
                }
                else
                {
                    isOK = false;
                }

                // ズーム
                double zoomValue = double.NaN;
                if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_ZoomNumericTextBox.Text, out zoomValue))
                {
                    zoomValue = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(zoomValue, true));
                }
                else
                {
                    isOK = false;
                }
            }
            else
            {
                // Unlike IsInputPTZOK, an all-empty entry fails here, matching the remark that the
                // result tells whether the entry can be used to move to the preset.
                isOK = false;
            }

            return isOK;
        }

        /// <summary>
        /// 保存ボタンとプレビューボタンの表示状態が変更された時の実行処理です。
        /// </summary>
        /// <remarks>
        /// プレビューが表示状の場合のみプレビュー表示を更新する。
        /// </remarks>
        private void SetSaveButtonAndPreviewButtonStatus()
        {
            // SetButtonStatus is optional; without it the handlers only update
            // CurrentPresetPTZInfo.
            if (null != this.SetButtonStatus)
            {
                this.SetButtonStatus();
            }
        }

        /// <summary>
        /// プレビュー表示用のプリセットＰＴＺ情報を返す
        /// </summary>
        /// <returns>プレビューで表示するときのみ使用している情報（メモリ情報のため、ファイルには保存しないように注意が必要です。）</returns>
        /// <remarks>「カメラ値を取得し設定」された値を初期値、画面に入力された値を実際のＰＴＺ値として入出力値とする*</remarks>
        public PresetPTZInfo GetCurrentPresetInfoForPreview()
        {
            // Returns a separate PresetPTZInfo, passed through Copy with the current preset, whose
            // Pan, Tilt and Zoom are then set from the boxes; this method assigns PTZ only on the
            // new object. A box that is empty or fails to parse yields int.MinValue.
            PresetPTZInfo info = null;
            double pan = double.NaN;
            double tilt = double.NaN;
            double zoom = double.NaN;

            // 初期値
            info = new PresetPTZInfo();
            info.Copy(this.CurrentPresetPTZInfo);

            // ＰＴＺ
            if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_PanNumericTextBox.Text, out pan))
            {
                // Same ConvertString and point-stripping as IsEqualValue; for example, if the
                // value formats as "45.00" it becomes 4500.
                info.Pan = int.Parse(DoubleForVBAdminTools.ConvertString(pan, true).Replace(".", string.Empty));
            }
            else
            {
                info.Pan = int.MinValue;
            }
            if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_TiltNumericTextBox.Text, out tilt))
            {
                info.Tilt = int.Parse(DoubleForVBAdminTools.ConvertString(tilt, true).Replace(".", string.Empty));
            }
            else
            {
                info.Tilt = int.MinValue;
            }
            if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_ZoomNumericTextBox.Text, out zoom))
            {
                info.Zoom = int.Parse(DoubleForVBAdminTools.ConvertString(zoom, true).Replace(".", string.Empty));
            }
            else
            {
                info.Zoom = int.MinValue;
            }

            return info;
        }

        /// <summary>
        /// 保存用のプリセットＰＴＺ情報を返す
        /// </summary>
        /// <returns>ＰＴＺ情報</returns>
        /// <remarks>「カメラ値を取得し設定」された値を初期値、画面に入力された値を実際のＰＴＺ値として入出力値とする*</remarks>
        public PresetPTZInfo GetCurrentPresetInfoForSave()
        {
            // ＰＴＺ
            this.CurrentPresetPTZInfo.Pan = int.MinValue;
            // Unlike the preview getter, this writes into and returns CurrentPresetPTZInfo itself;
            // empty boxes become int.MinValue.
            this.CurrentPresetPTZInfo.Tilt = int.MinValue;
            this.CurrentPresetPTZInfo.Zoom = int.MinValue;
            if (!string.IsNullOrEmpty(this.Control_Commoncontrol_PanNumericTextBox.Text))
            {
                // 保存する場合はIntとして出るはず・・・・
                this.CurrentPresetPTZInfo.Pan = int.Parse(this.Control_Commoncontrol_PanNumericTextBox.Text.Replace(".", string.Empty));
            }
            if (!string.IsNullOrEmpty(this.Control_Commoncontrol_TiltNumericTextBox.Text))
            {
                // 保存する場合はIntとして出るはず・・・・
                this.CurrentPresetPTZInfo.Tilt = int.Parse(this.Control_Commoncontrol_TiltNumericTextBox.Text.Replace(".", string.Empty));
            }
            if (!string.IsNullOrEmpty(this.Control_Commoncontrol_ZoomNumericTextBox.Text))
            {
                // 保存する場合はIntとして出るはず・・・・
                this.CurrentPresetPTZInfo.Zoom = int.Parse(this.Control_Commoncontrol_ZoomNumericTextBox.Text.Replace(".", string.Empty));
            }

            // ボタンに表示する情報は「０→初期値表示」にしたい。XCAPIに渡す場合はそのままの情報を渡さないエラーになる場合がある為
            if (this.CurrentPresetPTZInfo.FocusValue < 0)
            {
                this.CurrentPresetPTZInfo.FocusValue = 0;
            }

            // The same object the control edits is returned, so the caller and this control share
            // it from then on.
            return this.CurrentPresetPTZInfo;
        }

        /// <summary>
        /// プリセットPTZ位置と視野角設定ツールで設定している領域を算出する。視野角取得が失敗した場合、または正常値が設定されていない場合はtrue固定
        /// </summary>
        /// <param name="statusMessage">メッセージ(PTZの目標が制限範囲内を超えていた場合)</param>
        /// <returns>true:制限範囲内,false:制限範囲外</returns>
        public bool IsPresetAndHomeInViewRestrictRange(out string statusMessage)
        {
            // Returns true when no PTZ is entered, when VisibleAreaInfo is null or its IsApply is
            // false, or when no limit is crossed. Unparsable text or any exception returns false.
            // Each crossed limit adds one formatted line to statusMessage, and the result is true
            // only if none was added.
            statusMessage = string.Empty;

            try
            {
                // 入力されていない場合はOK
                if (IsPTZTextBoxAllEmpty)
                {
                    // An empty PTZ entry cannot cross any limit.
                    return true;
                }

                if (null == VisibleAreaInfo || !VisibleAreaInfo.IsApply)
                {
                    return true;
                }

                double wkPan = double.NaN;
                double wkTilt = double.NaN;
                double wkZoom = double.NaN;
                // All three boxes must parse; a partial entry returns false with an empty message.
                if (!DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_PanNumericTextBox.Text, out wkPan)
                 || !DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_TiltNumericTextBox.Text, out wkTilt)
                 || !DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_ZoomNumericTextBox.Text, out wkZoom))
                {
                    // 入力が不正な場合はNGとする
                    return false;
                }
                // Converted to the integer hundredths form that is compared with VisibleAreaInfo;
                // for example, tilt 10 and zoom 40 become 1000 and 4000 if ConvertString gives two
                // decimals.
                int pan = int.Parse(DoubleForVBAdminTools.ConvertString(wkPan, true).Replace(".", string.Empty));
                int tilt = int.Parse(DoubleForVBAdminTools.ConvertString(wkTilt, true).Replace(".", string.Empty));
                int zoom = int.Parse(DoubleForVBAdminTools.ConvertString(wkZoom, true).Replace(".", string.Empty));

                // int.MinValue in a limit means that side is not checked.
                if (int.MinValue != VisibleAreaInfo.Top)
                {
                    int viewTop = int.MinValue;
                    // カメラ値を算出するカメラの判定
                    if (null != Application.Current && ((App)Application.Current).VideoSeries == ImageSizeForVBAdminTools.VideoSeriesType.H264)
                    {
                        // (zoom * 3 + 7) / 8 is zoom * 3 / 8 rounded up for non-negative zoom; for
                        // example, tilt 1000 and zoom 4000 give 1000 + 12007 / 8 = 1000 + 1500 =
                        // 2500. A null Application.Current takes the other branch.
                        viewTop = tilt + (zoom * 3 + 7) / 8;
                    }
                    else
                    {
                        // MPEG基準の為、画角の計算は「９／３２」（切り上げ）
                        viewTop = tilt + (zoom * 9 + 31) / 32;
                    }
                    // On the other branch, (zoom * 9 + 31) / 32 rounds zoom * 9 / 32 up, so zoom
                    // 4000 gives 1125. Top must be at least viewTop, so a Top of 2000 fails against
                    // 2500, and the message shows tilt, zoom and viewTop divided back by 100.
                    if (this.VisibleAreaInfo.Top < viewTop)
                    {
                        if (statusMessage.Length != 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format(Application.Current.FindResource("Other_TiltTopErrorStatusMessage") as string, DoubleForVBAdminTools.ConvertString(tilt / 100d, true), DoubleForVBAdminTools.ConvertString(zoom / 100d, true), DoubleForVBAdminTools.ConvertString(viewTop / 100d, true));
                    }
                }

                if (int.MinValue != VisibleAreaInfo.Bottom)
                {
                    int viewBottom = int.MinValue;
                    // カメラ値を算出するカメラの判定
                    if (null != Application.Current && ((App)Application.Current).VideoSeries == ImageSizeForVBAdminTools.VideoSeriesType.H264)
                    {
                        // The lower edge subtracts the same rounded-up amount; for example, tilt
                        // 1000 and zoom 4000 give 1000 - 1500 = -500 on the H264 branch.
                        viewBottom = tilt - (zoom * 3 + 7) / 8;
                    }
                    else
                    {
                        // MPEG基準の為、画角の計算は「９／３２」（切り上げ）
                        viewBottom = tilt - (zoom * 9 + 31) / 32;
                    }
                    // Bottom must not exceed that edge, so a Bottom of 0 fails against viewBottom -500.
                    if (this.VisibleAreaInfo.Bottom > viewBottom)
                    {
                        if (statusMessage.Length != 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format(Application.Current.FindResource("Other_TiltBottomErrorStatusMessage") as string, DoubleForVBAdminTools.ConvertString(tilt / 100d, true), DoubleForVBAdminTools.ConvertString(zoom / 100d, true), DoubleForVBAdminTools.ConvertString(viewBottom / 100d, true));
                    }
                }

                if (int.MinValue != VisibleAreaInfo.Left)
                {
                    // 横方向の画角はズーム値の１／２（切り上げ）
                    int viewLeft = pan - (zoom + 1) / 2;
                    // (zoom + 1) / 2 is half of zoom rounded up; for example, pan 0 and zoom 4001
                    // give viewLeft -2001, which fails against a Left of -1500.
                    if (this.VisibleAreaInfo.Left > viewLeft)
                    {
                        if (statusMessage.Length != 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format(Application.Current.FindResource("Other_PanLeftErrorStatusMessage") as string, DoubleForVBAdminTools.ConvertString(pan / 100d, true), DoubleForVBAdminTools.ConvertString(zoom / 100d, true), DoubleForVBAdminTools.ConvertString(viewLeft / 100d, true));
                    }
                }

                if (int.MinValue != VisibleAreaInfo.Right)
                {
                    // 横方向の画角はズーム値の１／２（切り上げ）
                    int viewRight = pan + (zoom + 1) / 2;
                    // The right edge adds the same amount to pan and must not pass Right.
                    if (this.VisibleAreaInfo.Right < viewRight)
                    {
                        if (statusMessage.Length != 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format(Application.Current.FindResource("Other_PanRightErrorStatusMessage") as string, DoubleForVBAdminTools.ConvertString(pan / 100d, true), DoubleForVBAdminTools.ConvertString(zoom / 100d, true), DoubleForVBAdminTools.ConvertString(viewRight / 100d, true));
                    }
                }

                // Zoom limits compare the zoom alone, and Tele greater than zoom fails; for
                // example, with Tele 1000 a zoom of 800 is rejected.
                if (int.MinValue != VisibleAreaInfo.Tele && this.VisibleAreaInfo.Tele > zoom)
                {
                    if (statusMessage.Length != 0)
                    {
                        statusMessage += "\n";
                    }
                    statusMessage += string.Format(Application.Current.FindResource("Other_ZoomTeleErrorStatusMessage") as string, DoubleForVBAdminTools.ConvertString(zoom / 100d, true));
                }

                // Wide smaller than zoom fails; for example, Wide 3000 rejects zoom 4000.
                if (int.MinValue != VisibleAreaInfo.Wide && this.VisibleAreaInfo.Wide < zoom)
                {
                    if (statusMessage.Length != 0)
                    {
                        statusMessage += "\n";
                    }
                    statusMessage += string.Format(Application.Current.FindResource("Other_ZoomWideErrorStatusMessage") as string, DoubleForVBAdminTools.ConvertString(zoom / 100d, true));
                }
            }
            catch
            {
                // Any exception, such as a failing int.Parse or a FindResource lookup that throws,
                // is turned into false, and statusMessage may then hold only part of the messages.
                return false;
            }

            return (string.IsNullOrEmpty(statusMessage));
        }

        #endregion
    }
}
