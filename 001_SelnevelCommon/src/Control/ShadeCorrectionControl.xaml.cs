/*
 * Keeps the camera's shade-correction mode and strength in step with the UI in both directions.
 * CameraInformationCompleted reads the last values of four camera keys into fields, then redraws
 * through SetControlStatus on the UI thread. The click handlers read the radio buttons, update the
 * same fields and send only changed settings through ControlCamera. Because both paths write the
 * same fields, a click that matches the stored value sends nothing, and a later camera report
 * overrides what the user picked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Selnevel.Common.NetWork.WVHttp;
using AdminControl = Selnevel.Common.WVAdmin.Control;
using ControlCameraParameter = Selnevel.Common.NetWork.WVHttp.ControlCameraParameter;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// ShadeCorrectionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ShadeCorrectionControl : AdminControlBase
    {
        /// <summary>
        /// CameraInformation要求パラメータ
        /// </summary>
        private enum CameraInfoParameter : int
        {
            /// <summary>
            /// Each member's numeric value is an index into cameraInfoParameters,
            /// cameraInfoParametersType and the returned values array, so all three must keep the
            /// same order.
            /// </summary>
            ControlRight,
            Shade,
            ShadeParam,
            Exp
        }

        /// <summary>
        /// Called when the user changes mode or strength; while it is null, clicks only change the
        /// UI and the stored current values stay as they were.
        /// </summary>
        public AdminControl.ControlCameraDelegate ControlCamera;

        /// <summary>
        /// Starts as none, which keeps the root panel disabled until a shade value arrives;
        /// afterwards it holds the last mode reported by the camera or sent by a click.
        /// </summary>
        private Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode currentShadeCorrectionMode = Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode.none;
        /// <summary>
        /// int.MinValue marks a strength not yet known; it matches no button Uid, so no strength
        /// button is checked until a value arrives.
        /// </summary>
        private int currentShadeParam = int.MinValue;

        /// <summary>
        /// Index 2 is requested as int and the others as string; CameraInformationCompleted casts
        /// each value to exactly that type.
        /// </summary>
        private string[] cameraInfoParameters = { "s.control", "c.1.shade", "c.1.shade.param", "c.1.exp" };
        private Type[] cameraInfoParametersType = { typeof(string), typeof(string), typeof(int), typeof(string) };

        private bool isControlRight;
        private bool isExposureModeManual;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ShadeCorrectionControl()
        {
            InitializeComponent();

            Control_ToggleButton_Title.Content = (string)FindResource("CMN_Content_ShadeCorrectionControlToggleButton_DetailSettingSSC");
            Control_ToggleButton_Title.Click += Control_ToggleButton_DetailSetting_Click;

            // With mode none and no control right yet, the root panel starts disabled whether or
            // not IsCheckedControlRight is set.
            SetControlStatus();
        }

        /// <summary>
        /// 受信したデバイス情報と制御項目の現在値を元に、制御項目(ボタン)の有効/無効を切替えます。
        /// [別スレッドからの呼出]
        /// </summary>
        /// <param name="cameraInfo">受信したデバイス情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] operators;
            // Entries come back null for keys with no value and are skipped, so a partial report
            // updates only what it carries.
            object[] values = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out operators);

            bool changedFlag = false;
            for (int index = 0; index < values.Length; index++)
            {
                if (values[index] != null)
                {
                    switch ((CameraInfoParameter)index)
                    {
                        case CameraInfoParameter.ControlRight:
                            // Control right counts as held whenever the s.control text contains
                            // enabled anywhere.
                            this.isControlRight = ((string)values[index]).Contains("enabled");
                            changedFlag = true;
                            break;
                        case CameraInfoParameter.Shade:
                            try
                            {
                                // Parsing ignores case. Text that names no ShadeCorrectionMode
                                // member throws and falls back to off, which still enables the
                                // panel because only none disables it.
                                this.currentShadeCorrectionMode = (Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode)Enum.Parse(typeof(Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode), (string)values[index], true);
                            }
                            catch
                            {
                                this.currentShadeCorrectionMode = Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode.off;
                            }
                            changedFlag = true;
                            break;
                        case CameraInfoParameter.ShadeParam:
                            this.currentShadeParam = (int)values[index];
                            changedFlag = true;
                            break;
                        // Reached only for index 3, the exposure mode: manual exposure sets the
                        // flag, and unparsable text leaves it false.
                        default:
                            try
                            {
                                this.isExposureModeManual = (Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ExposureMode)Enum.Parse(typeof(Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ExposureMode), (string)values[index], true)
                                    == Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ExposureMode.manual;
                            }
                            catch
                            {
                                this.isExposureModeManual = false;
                            }
                            changedFlag = true;
                            break;
                    }
                }
            }

            // WPF controls may only be touched on the dispatcher thread, so the redraw is
            // marshalled there, once per report rather than once per value.
            if (changedFlag)
                this.Dispatcher.Invoke(() => { SetControlStatus(); });
        }

        /// <summary>
        /// 各制御項目画面の表示反映
        /// </summary>
        protected override void SetControlStatus()
        {
            // The conditional operator binds last. With IsCheckedControlRight set, the panel
            // follows isControlRight alone; otherwise it needs IsEnabledControl and a mode other
            // than none. The result is assigned to the panel and tested in one step, so a disabled
            // panel keeps its old checked states.
            if (this.Control_StackPanel_Root.IsEnabled = IsCheckedControlRight ? this.isControlRight : IsEnabledControl && !(this.currentShadeCorrectionMode == Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode.none))
            {
                // Auto is not offered while exposure is manual, but an auto mode reported by the
                // camera is still shown checked below.
                this.Control_RadioButton_ShadeAuto.IsEnabled = !this.isExposureModeManual;

                // Only on enables the strength buttons; any other mode, including none, shows Off
                // checked.
                switch (this.currentShadeCorrectionMode)
                {
                    case Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode.auto:
                        this.Control_RadioButton_ShadeAuto.IsChecked = true;
                        this.Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = false;
                        break;
                    case Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode.on:
                        this.Control_RadioButton_ShadeOn.IsChecked = true;
                        this.Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = true;
                        break;
                    default:
                        this.Control_RadioButton_ShadeOff.IsChecked = true;
                        this.Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = false;
                        break;
                }

                // Compares the stored strength with each button's Uid text, so strength 3 checks
                // the button whose Uid is 3; the first match ends the loop.
                foreach (UIElement tempElement in this.Control_StackPanel_ShadeCorrectionParameterButtons.Children)
                {
                    if (tempElement is RadioButton && tempElement.Uid == this.currentShadeParam.ToString())
                    {
                        ((RadioButton)tempElement).IsChecked = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// [Control UI UI Event]
        /// 
        /// 影補正モードRadioButtonのClickイベントリスナー
        /// 
        /// </summary>
        /// <param name="sender">RadioButtonオブジェクト</param>
        /// <param name="e">引数</param>
        private void Control_RadioButton_ShadeMode_Click(object sender, RoutedEventArgs e)
        {
            Selnevel.Common.NetWork.WVHttp.ControlCameraParameter controlCameraParam = new Selnevel.Common.NetWork.WVHttp.ControlCameraParameter();

            // When Click fires, the radio group has already moved, so the checked button is the
            // user's new choice.
            if (this.Control_RadioButton_ShadeAuto.IsChecked == true)
            {
                this.Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = false;
                controlCameraParam.Shade = Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode.auto;
            }
            else if (this.Control_RadioButton_ShadeOn.IsChecked == true)
            {
                this.Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = true;
                controlCameraParam.Shade = Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode.on;
            }
            else
            {
                this.Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = false;
                controlCameraParam.Shade = Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode.off;
            }

            // The stored mode is updated before sending, so clicking the already selected mode
            // again sends nothing.
            if (this.ControlCamera != null && this.currentShadeCorrectionMode != controlCameraParam.Shade)
            {
                this.currentShadeCorrectionMode = controlCameraParam.Shade;
                ControlCamera(false, controlCameraParam);
            }
        }

        /// <summary>
        /// [Control UI UI Event]
        /// 
        /// 影保持量ボタンのClickイベントリスナー
        /// 
        /// </summary>
        /// <param name="sender">Buttonオブジェクト</param>
        /// <param name="e">引数</param>
        private void Control_RadioButton_ShadeCorrectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton && this.ControlCamera != null)
            {
                Selnevel.Common.NetWork.WVHttp.ControlCameraParameter controlCameraParam = new Selnevel.Common.NetWork.WVHttp.ControlCameraParameter();
                // The strength comes from the button's Uid; a Uid that is not an integer makes
                // int.Parse throw.
                controlCameraParam.ShadeParam = int.Parse(((RadioButton)sender).Uid);

                // Same rule as the mode buttons: an unchanged strength is not resent.
                if (this.currentShadeParam != controlCameraParam.ShadeParam)
                {
                    this.currentShadeParam = controlCameraParam.ShadeParam;
                    ControlCamera(false, controlCameraParam);
                }
            }
        }

        /// <summary>
        /// [Control UI UI Event]
        /// 
        /// 詳細設定ボタンのClickイベントリスナー
        /// 
        /// </summary>
        /// <param name="sender">ToggleButtonオブジェクト</param>
        /// <param name="e">引数</param>
        private void Control_ToggleButton_DetailSetting_Click(object sender, RoutedEventArgs e)
        {
            this.IsOpenControl = !IsOpenControl;
        }
    }
}
