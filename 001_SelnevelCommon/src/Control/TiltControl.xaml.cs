/*
 * A tilt slider whose range, position and enabled state follow camera reports, and whose user
 * changes go out through ControlTilt. CameraInformationCompleted applies the tilt limits and
 * current tilt on the UI thread, and ControlCameraCompleted applies the tilt that a control
 * request returned. The user moves the slider by clicking, dragging or pressing Up and Down. The
 * value is sent on mouse or key release, and only while the camera reports control right.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// TiltControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TiltControl : UserControl
    {
        /// <summary>
        /// Member values index the parallel cameraInfoParameters and cameraInfoParametersType
        /// arrays, so all three must keep one order.
        /// </summary>
        private enum CameraInfoParameter : int
        {
            ControlRight,
            TiltMovableLimitMin,
            TiltMovableLimitMax,
            Tilt
        }

        public delegate void ControlTiltDelegate(ControlCameraParameter controlCameraParam);

        public ControlTiltDelegate ControlTilt;

        /// <summary>
        /// Both dependency properties re-evaluate the enabled state when they change; together with
        /// isControlRight they decide it in SetControlEnable.
        /// </summary>
        public static readonly DependencyProperty IsCheckedControlRightProperty
            = DependencyProperty.Register("IsCheckedControlRight", typeof(bool), typeof(TiltControl),
            new PropertyMetadata(OnIsCheckedControlRightChanged));

        public bool IsCheckedControlRight
        {
            get { return (bool)GetValue(IsCheckedControlRightProperty); }
            set { SetValue(IsCheckedControlRightProperty, value); }
        }

        private static void OnIsCheckedControlRightChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TiltControl control = sender as TiltControl;
            if (control != null)
                control.SetControlEnable();
        }

        public static readonly DependencyProperty IsEnabledControlProperty =
            DependencyProperty.Register("IsEnabledControl", typeof(bool), typeof(TiltControl),
            new PropertyMetadata(OnIsEnabledControlChanged));

        public bool IsEnabledControl
        {
            get { return (bool)GetValue(IsEnabledControlProperty); }
            set { SetValue(IsEnabledControlProperty, value); }
        }

        private static void OnIsEnabledControlChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TiltControl control = sender as TiltControl;
            if (control != null)
                control.SetControlEnable();
        }

        /// <summary>
        /// Reads the slider position, which can differ from the last value sent.
        /// </summary>
        public double Value
        {
            get { return this.Control_Slider_TiltControl.Value; }
        }

        private string[] cameraInfoParameters = { "s.control", "c.1.tilt.limit.min", "c.1.tilt.limit.max",
            "c.1.tilt" };
        private Type[] cameraInfoParametersType = { typeof(string), typeof(int), typeof(int), typeof(int) };

        private bool isControlRight;

        public TiltControl()
        {
            InitializeComponent();

            // Each assignment triggers SetControlEnable; with isControlRight still false, the
            // control stays disabled until a report shows control right.
            IsCheckedControlRight = true;
            IsEnabledControl = true;
        }

        /// <summary>
        /// 受信したデバイス情報と制御項目の現在値を元に、制御項目(ボタン)の有効/無効を切替えます。
        /// [別スレッドからの呼出]
        /// </summary>
        /// <param name="cameraInfo">受信したデバイス情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] operators;
            // Null entries are keys with no value and are skipped.
            object[] values = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out operators);

            for (int index = 0; index < values.Length; index++)
            {
                if (values[index] != null)
                {
                    switch ((CameraInfoParameter)index)
                    {
                        case CameraInfoParameter.ControlRight:
                            // Dispatcher.Invoke is synchronous, so the captured loop variable
                            // index still holds this iteration's value when the lambda runs.
                            this.Dispatcher.Invoke(() =>
                            {
                                this.isControlRight = ((string)values[index]).Contains("enabled");
                                SetControlEnable();
                            });
                            break;
                        case CameraInfoParameter.TiltMovableLimitMin:
                            this.Dispatcher.Invoke(() =>
                            {
                                // If the new minimum lies above the current maximum, the maximum
                                // is raised to it first so the range never inverts. LargeChange is
                                // then an eighth of the range: limits -2468 and 2686 give 5154 / 8
                                // ≈ 644.25. SmallChange stays 850 whatever the range.
                                if ((int)values[index] > this.Control_Slider_TiltControl.Maximum)
                                {
                                    this.Control_Slider_TiltControl.Maximum = (int)values[index];
                                }
                                this.Control_Slider_TiltControl.Minimum = (int)values[index];
                                double distance = Math.Abs(this.Control_Slider_TiltControl.Maximum - this.Control_Slider_TiltControl.Minimum);
                                this.Control_Slider_TiltControl.LargeChange = distance / 8;
                                this.Control_Slider_TiltControl.SmallChange = 850;
                            });
                            break;
                        case CameraInfoParameter.TiltMovableLimitMax:
                            this.Dispatcher.Invoke(() =>
                            {
                                // Mirror of the minimum case: a maximum below the current minimum
                                // first lowers the minimum to it.
                                if ((int)values[index] < this.Control_Slider_TiltControl.Minimum)
                                {
                                    this.Control_Slider_TiltControl.Minimum = (int)values[index];
                                }
                                this.Control_Slider_TiltControl.Maximum = (int)values[index];
                                double distance = Math.Abs(this.Control_Slider_TiltControl.Maximum - this.Control_Slider_TiltControl.Minimum);
                                this.Control_Slider_TiltControl.LargeChange = distance / 8;
                                this.Control_Slider_TiltControl.SmallChange = 850;
                            });
                            break;
                        default:
                            this.Dispatcher.Invoke(() =>
                            {
                                // Index 3 is the current tilt; this moves the slider without
                                // sending anything, since only the input handlers send.
                                this.Control_Slider_TiltControl.Value = (int)values[index];
                            });
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 受信したカメラ制御設定デバイスから、制御項目の現在値を更新
        /// [別スレッドからの呼出]
        /// </summary>
        /// <param name="controlCameraParameter">カメラ制御設定一式</param>
        public void ControlCameraCompleted(ControlCameraParameter controlCameraParameter)
        {
            //Tilt
            if (controlCameraParameter != null && controlCameraParameter.ResultTilt != Int32.MinValue)
            {
                // A ResultTilt of Int32.MinValue means there is no tilt result, and the slider is
                // left alone. The flag passed says whether the minimum's magnitude is smaller than
                // the maximum's.
                this.Dispatcher.Invoke(() =>
                {
                    this.Control_Slider_TiltControl.Value = RoundPTValue.RoundTilt(controlCameraParameter.ResultTilt,
                        Math.Abs(this.Control_Slider_TiltControl.Minimum) < Math.Abs(this.Control_Slider_TiltControl.Maximum));
                });
            }
        }

        private void SetControlEnable()
        {
            // With IsCheckedControlRight set, the camera's control right decides; otherwise
            // IsEnabledControl decides, regardless of control right.
            this.IsEnabled = IsCheckedControlRight ? this.isControlRight : IsEnabledControl;
        }

        private void Control_Slider_TiltControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //値を四捨五入
            Control_Slider_TiltControl.Value = (int)Math.Round(this.Control_Slider_TiltControl.Value);

            // The Slider class handler runs before this instance handler, so Value already holds
            // the clicked or dragged spot, and the rounded value is what gets sent, e.g. 100.6 is
            // sent as 101.
            ControlCameraTilt();
        }

        private void Control_Slider_TiltControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key except Tab is marked handled, so only Up and Down move the slider, by
            // SmallChange, and Tab still moves focus; the slider keeps Value inside its range.
            if (e.Key != Key.Tab)
            {
                if (e.Key == Key.Up)
                {
                    this.Control_Slider_TiltControl.Value += this.Control_Slider_TiltControl.SmallChange;
                }
                else if (e.Key == Key.Down)
                {
                    this.Control_Slider_TiltControl.Value -= this.Control_Slider_TiltControl.SmallChange;
                }

                e.Handled = true;
            }
        }

        private void Control_Slider_TiltControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // Sending on release means a held key repeats KeyDown and moves the slider several
                // steps but sends only one request.
                ControlCameraTilt();
            }
        }

        private void ControlCameraTilt()
        {
            // Requires control right even when IsCheckedControlRight is off; the value is
            // truncated to an integer string.
            if (this.ControlTilt != null && this.isControlRight)
            {
                ControlCameraParameter controlCameraParameter = new ControlCameraParameter
                {
                    Tilt = ((int)(this.Control_Slider_TiltControl.Value)).ToString(),
                };
                ControlTilt(controlCameraParameter);
            }
        }
    }
}
