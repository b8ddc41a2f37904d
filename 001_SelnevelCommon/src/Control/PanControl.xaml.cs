/*
 * Keeps a pan slider in step with a network camera and turns slider moves into pan requests.
 * CameraInformationCompleted reads the last control-right, pan-limit and pan values, and applies
 * each one on the UI thread through Dispatcher.Invoke. Enablement is recomputed from two
 * dependency properties plus the camera's control-right flag whenever any of them changes. A mouse
 * release or a Left/Right key release hands a pan request to ControlPan, but only when a handler
 * is attached and control right is held. ControlCameraCompleted writes the camera's reported pan
 * back to the slider.
 */
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// PanControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PanControl : UserControl
    {
        #region --- delegate ---
        /// <summary>
        /// Signature a host supplies to carry out a pan request built from the slider.
        /// </summary>
        public delegate void ControlPanDelegate(ControlCameraParameter controlCameraParam);
        #endregion

        #region --- field ---
        /// <summary>
        /// Called from the input handlers on the UI thread; when null, slider moves send nothing.
        /// </summary>
        public ControlPanDelegate ControlPan;
        /// <summary>
        /// Order must match cameraInfoParametersType and CameraInfoParameter, because
        /// CameraInformationCompleted casts each result index straight to that enum.
        /// </summary>
        private readonly string[] cameraInfoParameters = { "s.control",
                                                           "c.1.pan.limit.min",
                                                           "c.1.pan.limit.max",
                                                           "c.1.pan" };
        /// <summary>
        /// Control right arrives as a string and the three pan values as ints, and each is cast to
        /// that type when applied.
        /// </summary>
        private readonly System.Type[] cameraInfoParametersType = { typeof(string), typeof(int), typeof(int), typeof(int) };
        /// <summary>
        /// Stays false until a control-right value arrives, so while IsCheckedControlRight is true
        /// the control remains disabled.
        /// </summary>
        private bool isControlRight;
        #endregion

        #region --- dependencyproperty ---

        #region IsCheckedControlRight
        /// <summary>
        /// When true, enablement follows the camera's control right; when false, it follows
        /// IsEnabledControl.
        /// </summary>
        public static readonly DependencyProperty IsCheckedControlRightProperty =
            DependencyProperty.Register("IsCheckedControlRight", typeof(bool), typeof(PanControl), new PropertyMetadata(OnIsCheckedControlRightChanged));

        public bool IsCheckedControlRight
        {
            get { return (bool)GetValue(IsCheckedControlRightProperty); }
            set { SetValue(IsCheckedControlRightProperty, value); }
        }

        private static void OnIsCheckedControlRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userControl = d as PanControl;
            if (userControl != null)
            {
                userControl.SetControlEnable();
            }
        }

        #endregion
        #region IsEnabledControl
        /// <summary>
        /// Used for enablement only while IsCheckedControlRight is false.
        /// </summary>
        public static readonly DependencyProperty IsEnabledControlProperty =
            DependencyProperty.Register("IsEnabledControl", typeof(bool), typeof(PanControl), new PropertyMetadata(OnIsEnabledControlChanged));

        public bool IsEnabledControl
        {
            get { return (bool)GetValue(IsEnabledControlProperty); }
            set { SetValue(IsEnabledControlProperty, value); }
        }

        private static void OnIsEnabledControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userControl = d as PanControl;
            if (userControl != null)
            {
                userControl.SetControlEnable();
            }
        }
        #endregion

        #region Value
        public double Value
        {
            get { return Control_Slider_PanControl.Value; }
        }
        #endregion

        #endregion

        private enum CameraInfoParameter
        {
            ControlRight = 0,
            PanMovableLimitMin,
            PanMovableLimitMax,
            Pan
        }

        #region --- constructor ---
        /// <summary>
        /// Setting both properties to true from their false defaults fires their callbacks, so
        /// IsEnabled ends up false until the camera reports control right.
        /// </summary>
        public PanControl()
        {
            this.InitializeComponent();

            IsCheckedControlRight = true;
            IsEnabledControl = true;
        }
        #endregion

        #region --- function ---

        #region public
        /// <summary>
        /// Null entries are skipped, so the slider keeps its earlier range and value.
        /// Dispatcher.Invoke runs synchronously, so each lambda reads the current i before the loop
        /// advances it.
        /// </summary>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] operators;
            var values = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out operators);

            for (var i = 0; i < values.Length; i++)
            {
                if (values[i] == null)
                {
                    continue;
                }
                switch ((CameraInfoParameter)i)
                {
                    case CameraInfoParameter.ControlRight:
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Any string containing "enabled" counts as holding control right.
                            isControlRight = ((string)values[i]).Contains("enabled");
                            SetControlEnable();
                        }));
                        break;
                    case CameraInfoParameter.PanMovableLimitMin:
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Maximum is raised first so Minimum never lands above it. With limits
                            // -17000 and 17000, distance is 34000, LargeChange is 3400 and each
                            // arrow key moves 1000.
                            if (((int) values[i]) > Control_Slider_PanControl.Maximum)
                            {
                                Control_Slider_PanControl.Maximum = ((int)values[i]);
                            }
                            Control_Slider_PanControl.Minimum = ((int)values[i]);
                            var distance = System.Math.Abs((Control_Slider_PanControl.Maximum) - (Control_Slider_PanControl.Minimum));
                            Control_Slider_PanControl.LargeChange = distance / 10;
                            Control_Slider_PanControl.SmallChange = 1000;
                        }));
                        break;
                    case CameraInfoParameter.PanMovableLimitMax:
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Mirrors the minimum case: Minimum is lowered first so the range
                            // never inverts.
                            if (((int)values[i]) < Control_Slider_PanControl.Minimum)
                            {
                                Control_Slider_PanControl.Minimum = ((int)values[i]);
                            }
                            Control_Slider_PanControl.Maximum = ((int)values[i]);
                            var distance = System.Math.Abs((Control_Slider_PanControl.Maximum) - (Control_Slider_PanControl.Minimum));
                            Control_Slider_PanControl.LargeChange = distance / 10;
                            Control_Slider_PanControl.SmallChange = 1000;
                        }));
                        break;
                    // Only the Pan index reaches this case.
                    default:
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            Control_Slider_PanControl.Value = ((int)values[i]);
                        }));
                        break;
                }
            }
        }

        /// <summary>
        /// A null parameter or a ResultPan of int.MinValue leaves the slider untouched.
        /// </summary>
        public void ControlCameraCompleted(ControlCameraParameter controlCameraParameter)
        {
            if (controlCameraParameter == null || controlCameraParameter.ResultPan == int.MinValue)
            {
                return;
            }
            Dispatcher.Invoke(new System.Action(() =>
            {
                Control_Slider_PanControl.Value = RoundPTValue.RoundPan(controlCameraParameter.ResultPan);
            }));
        }
        #endregion

        #region private
        private void SetControlEnable()
        {
            // Example: with IsCheckedControlRight false and IsEnabledControl true, the control is
            // enabled whatever the camera reports.
            IsEnabled = IsCheckedControlRight ? isControlRight : IsEnabledControl;
        }

        private void Control_Slider_PanControl_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Rounds first so the slider shows the same whole number that is sent.
            Control_Slider_PanControl.Value = (int)System.Math.Round(Control_Slider_PanControl.Value);
            ControlCameraPan();
        }

        private void Control_Slider_PanControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Every key except Left, Right and Tab is marked handled, so keys such as Up, PageUp
            // or Home never move the slider. Tab still moves focus.
            if (e.Key != System.Windows.Input.Key.Left
                && e.Key != System.Windows.Input.Key.Right
                && e.Key != System.Windows.Input.Key.Tab)
            {
                e.Handled = true;
            }
        }

        private void Control_Slider_PanControl_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The request is sent once on release, not on each auto-repeated keydown, so holding a
            // key moves the slider and pans only once.
            if (e.Key == System.Windows.Input.Key.Left
                || e.Key == System.Windows.Input.Key.Right)
            {
                ControlCameraPan();
            }
        }

        /// <summary>
        /// カメラパン操作
        /// </summary>
        private void ControlCameraPan()
        {
            // Nothing is sent without a handler or without control right.
            if (ControlPan == null || !isControlRight)
            {
                return;
            }

            // Only Pan is set, as the slider value truncated to an integer and formatted as a
            // string.
            var controlCameraParam = new ControlCameraParameter { Pan = ((int)Control_Slider_PanControl.Value).ToString() };
            ControlPan(controlCameraParam);
        }
        #endregion
        #endregion
    }
}
