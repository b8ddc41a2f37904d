/*
 * Backs the fixed camera's tour settings panel, which has only a pause time: a fixed camera's tour
 * stop has no speeds. The slider holds the pause in whole seconds within TourMember.PauseTimeFix's
 * range of 1 to 120, with no rounding to multiples of five, and its numeric text box, bound to the
 * slider's Value, is clamped to that range when it loses focus.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace Selnevel.AdminTool.Preset {
    /// <summary>
    /// 固定カメラツアー設定コントロール
    /// </summary>
    public partial class FixTourSettingControl : UserControl
    {
        #region Public Properties

        /// <summary>
        ///  停止時間プロパティ
        /// </summary>
        public int PauseTime {
            get { return (int)this.Control_Slider_PauseTime.Value; }
            set { this.Control_Slider_PauseTime.Value = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FixTourSettingControl() {
            InitializeComponent();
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
            // Unparsable text becomes the Minimum; the binding then hands the text to the slider.
            int.TryParse(this.Control_Commoncontrol_PauseTimeNumericTextBox.Text, out val);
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
            // 少数第一位以降切り捨て; the second pass of this handler finds a whole number.
            this.Control_Slider_PauseTime.Value = (int)this.Control_Slider_PauseTime.Value;
        }

        #endregion
    }
}
