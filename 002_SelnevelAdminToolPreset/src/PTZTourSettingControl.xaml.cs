/*
 * Backs a tour settings panel whose constructor fills the pan/tilt speed list with three entries
 * and the zoom speed list with two; the list indices are what PanTiltSpeed and ZoomSpeed read and
 * write. The pause time lives in a slider that snaps every change down to a multiple of five,
 * while its numeric text box is clamped to the slider's range when it loses focus.
 * CameraInformationCompleted copies the camera's pan and tilt limits into a stored area object,
 * matching each value to a field by its position in the key list. The validity checks and string
 * getters let callers test a speed index before turning it into its label.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.AdminTool.Preset.Tools;

#endregion

namespace Selnevel.AdminTool.Preset {
    /// <summary>
    /// PTZツアー設定コントロール
    /// </summary>
    public partial class PTZTourSettingControl : UserControl
    {
        #region Private Members

        /// <summary>
        /// 可動域設定情報
        /// </summary>
        private MovableAreaInfo movableAreaInfo = new MovableAreaInfo();

        /// <summary>
        /// Keys requested from the camera; their order must match cameraInfoParametersType and the
        /// CameraInfoParameter enum, since CameraInformationCompleted maps results by index.
        /// </summary>
        private string[] cameraInfoParameters = new string[] { 
            "c.1.pan.limit.min",    // パン可動域下限
            "c.1.pan.limit.max",    // パン可動域上限
            "c.1.tilt.limit.min",    // チルト可動域下限
            "c.1.tilt.limit.max"     // チルト可動域上限
        };

        /// <summary>
        /// One type per key, in the same order; every entry is int because the handler casts each
        /// returned value straight to int.
        /// </summary>
        private Type[] cameraInfoParametersType = new Type[] { 
            typeof(int), 
            typeof(int), 
            typeof(int), 
            typeof(int) };

        /// <summary>
        /// Positions into the arrays above, PanLimitMin = 0 through TiltLimitMax = 3; reordering
        /// either side would store a value under the wrong limit.
        /// </summary>
        private enum CameraInfoParameter {
            PanLimitMin,
            PanLimitMax,
            TiltLimitMin,
            TiltLimitMax
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///  パンチルト速度文字列プロパティ
        /// </summary>
        public string PanTiltSpeedString {
            // Text of the selected item, so it reflects the resource strings loaded in the
            // constructor rather than the index.
            get { return this.Control_ComboBox_PanTiltSpeed.Text; }
        }
        /// <summary>
        ///  パンチルト速度指標プロパティ
        /// </summary>
        public int PanTiltSpeed {
            get { return this.Control_ComboBox_PanTiltSpeed.SelectedIndex; }
            set { this.Control_ComboBox_PanTiltSpeed.SelectedIndex = value; }
        }
        /// <summary>
        ///  ズーム速度文字列プロパティ
        /// </summary>
        public string ZoomSpeedString {
            get { return this.Control_ComboBox_ZoomSpeed.Text; }
        }
        /// <summary>
        ///  ズーム速度指標プロパティ
        /// </summary>
        public int ZoomSpeed {
            get { return this.Control_ComboBox_ZoomSpeed.SelectedIndex; }
            set { this.Control_ComboBox_ZoomSpeed.SelectedIndex = value; }
        }
        /// <summary>
        ///  停止時間プロパティ
        /// </summary>
        public int PauseTime {
            // The slider holds a double, so the cast truncates any fraction.
            get { return (int)this.Control_Slider_PauseTime.Value; }
            set { this.Control_Slider_PauseTime.Value = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PTZTourSettingControl() {
            InitializeComponent();

            // Pan/tilt entries are added in the order Slow, Normal, Fast, which fixes the meaning
            // of PanTiltSpeed values 0, 1 and 2.
            ComboBoxItem ptSpeedSlowItem = new ComboBoxItem();
            ptSpeedSlowItem.Name = "Control_ComboBoxItem_PTSpeedSlow";
            ptSpeedSlowItem.Content = (string)this.FindResource("Other_PTSpeedSlow");
            this.Control_ComboBox_PanTiltSpeed.Items.Add(ptSpeedSlowItem);

            ComboBoxItem ptSpeedNormalItem = new ComboBoxItem();
            ptSpeedNormalItem.Name = "Control_ComboBoxItem_PTSpeedNormal";
            ptSpeedNormalItem.Content = (string)this.FindResource("Other_PTSpeedNormal");
            this.Control_ComboBox_PanTiltSpeed.Items.Add(ptSpeedNormalItem);

            ComboBoxItem ptSpeedFastItem = new ComboBoxItem();
            ptSpeedFastItem.Name = "Control_ComboBoxItem_PTSpeedFast";
            ptSpeedFastItem.Content = (string)this.FindResource("Other_PTSpeedFast");
            this.Control_ComboBox_PanTiltSpeed.Items.Add(ptSpeedFastItem);
            // Selected once the entries are there; an index set on the empty list is dropped.
            this.Control_ComboBox_PanTiltSpeed.SelectedIndex = 0;

            // Zoom has only two entries, Slow at 0 and Fast at 1, so 2 is not a valid zoom speed.
            ComboBoxItem zSpeedSlowItem = new ComboBoxItem();
            zSpeedSlowItem.Name = "Control_ComboBoxItem_ZSpeedSlow";
            zSpeedSlowItem.Content = (string)this.FindResource("Other_ZSpeedSlow");
            this.Control_ComboBox_ZoomSpeed.Items.Add(zSpeedSlowItem);

            ComboBoxItem zSpeedFastItem = new ComboBoxItem();
            zSpeedFastItem.Name = "Control_ComboBoxItem_ZSpeedFast";
            zSpeedFastItem.Content = (string)this.FindResource("Other_ZSpeedFast");
            this.Control_ComboBox_ZoomSpeed.Items.Add(zSpeedFastItem);
            this.Control_ComboBox_ZoomSpeed.SelectedIndex = 0;
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///  カメラ情報取得完了時の処理
        /// </summary>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo) {
            CameraInformation.CameraOperator[] cameraOperators;
            // Returns one entry per requested key, in request order, typed as listed in
            // cameraInfoParametersType.
            object[] values = cameraInfo.GetLastCameraInformationArray(this.cameraInfoParameters, this.cameraInfoParametersType, out cameraOperators);
            for (int i = 0; i < values.Length; i++) {
                // A null entry leaves the limit already stored in movableAreaInfo unchanged, so a
                // partial reply updates only the keys it carried.
                if (values[i] != null) {
                    switch (i) {
                        case (int)CameraInfoParameter.PanLimitMin:
                            this.movableAreaInfo.PanMin = (int)values[i];
                            break;
                        case (int)CameraInfoParameter.PanLimitMax:
                            this.movableAreaInfo.PanMax = (int)values[i];
                            break;
                        case (int)CameraInfoParameter.TiltLimitMin:
                            this.movableAreaInfo.TiltMin = (int)values[i];
                            break;
                        case (int)CameraInfoParameter.TiltLimitMax:
                            this.movableAreaInfo.TiltMax = (int)values[i];
                            break;
                    }
                }
            }
        }

        #endregion

        #region Events handler

        /// <summary>
        /// 停止時間フォーカスアウト時のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント情報</param>
        private void Control_Commoncontrol_PauseTimeNumericTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            int val = 0;
            // If parsing fails, val stays 0 and is then raised to the slider minimum; for example
            // "abc" or an empty box becomes the Minimum.
            int.TryParse(this.Control_Commoncontrol_PauseTimeNumericTextBox.Text, out val);
            // For a range of 0 to 120, 145 becomes 120 and -3 becomes 0; only the text box is
            // rewritten, and its binding carries the value to the slider.
            val = Math.Max(val, (int)this.Control_Slider_PauseTime.Minimum);
            val = Math.Min(val, (int)this.Control_Slider_PauseTime.Maximum);
            this.Control_Commoncontrol_PauseTimeNumericTextBox.Text = val.ToString();
        }

        /// <summary>
        /// 停止時間スライダー値変更時のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント情報</param>
        private void Control_Slider_PauseTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Integer division truncates: 17.8 becomes 17, then 17 / 5 * 5 = 15. Assigning Value
            // re-enters this handler, but the second pass yields the same multiple of five, so the
            // value settles. Negative values truncate toward zero, so -7 becomes -5.
            this.Control_Slider_PauseTime.Value = (int)this.Control_Slider_PauseTime.Value / 5 * 5;
        }

        #endregion

        /// <summary>
        ///  パンチルト速度インデックスが正当か
        /// </summary>
        /// <param name="ptSpeedIndex"></param>
        /// <returns>true   : 正当
        ///          false  : 不当</returns>
        public bool IsValidPanTiltSpeed(int ptSpeedIndex) {
            // The conditions short-circuit in order, so the item is read only once the count check
            // passes; only the upper bound is checked, so the index is expected to be
            // non-negative. An entry with empty text counts as invalid.
            if (this.Control_ComboBox_PanTiltSpeed.Items.Count > ptSpeedIndex
                && this.Control_ComboBox_PanTiltSpeed.Items[ptSpeedIndex] != null
                && ((ComboBoxItem)this.Control_ComboBox_PanTiltSpeed.Items[ptSpeedIndex]).Content.ToString().Length > 0) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        ///  ズーム速度インデックスが正当か
        /// </summary>
        /// <param name="zSpeedIndex"></param>
        /// <returns>true   : 正当
        ///          false  : 不当</returns>
        public bool IsValidZoomSpeed(int zSpeedIndex) {
            // Same checks as IsValidPanTiltSpeed against the two-entry zoom list, so 0 and 1 pass
            // and 2 fails.
            if (this.Control_ComboBox_ZoomSpeed.Items.Count > zSpeedIndex
                && this.Control_ComboBox_ZoomSpeed.Items[zSpeedIndex] != null
                && ((ComboBoxItem)this.Control_ComboBox_ZoomSpeed.Items[zSpeedIndex]).Content.ToString().Length > 0) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        ///  パンチルト速度文字列取得
        /// </summary>
        /// <param name="ptSpeedIndex">パンチルト速度インデックス</param>
        /// <returns>パンチルト速度文字列</returns>
        public string GetPanTiltSpeedString(int ptSpeedIndex) {
            // No bounds check is made here; call IsValidPanTiltSpeed first, as an index past the
            // list throws.
            return ((ComboBoxItem)this.Control_ComboBox_PanTiltSpeed.Items[ptSpeedIndex]).Content.ToString();
        }

        /// <summary>
        ///  ズーム速度文字列取得
        /// </summary>
        /// <param name="zSpeedIndex">ズーム速度インデックス</param>
        /// <returns>ズーム速度文字列</returns>
        public string GetZoomSpeedString(int zSpeedIndex) {
            // No bounds check is made here; call IsValidZoomSpeed first, as an index past the
            // two-entry list throws.
            return ((ComboBoxItem)this.Control_ComboBox_ZoomSpeed.Items[zSpeedIndex]).Content.ToString();
        }
    }
}
