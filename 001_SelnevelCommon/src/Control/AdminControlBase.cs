/*
 * The base of the camera setting controls whose details fold open under a title toggle button.
 * The derived control's XAML content becomes the detail area, shown while IsOpenControl is true,
 * under Control_ToggleButton_Title. IsCheckedControlRight and IsEnabledControl work as in
 * PanControl: each change re-runs SetControlStatus, which the derived control overrides.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// カメラ設定コントロールの基底クラス
    /// </summary>
    public class AdminControlBase : UserControl
    {
        /// <summary>
        /// When true, enablement follows the camera's control right; when false, it follows
        /// IsEnabledControl.
        /// </summary>
        public static readonly DependencyProperty IsCheckedControlRightProperty =
            DependencyProperty.Register("IsCheckedControlRight", typeof(bool), typeof(AdminControlBase), new PropertyMetadata(OnControlStatusChanged));

        /// <summary>
        /// Used for enablement only while IsCheckedControlRight is false.
        /// </summary>
        public static readonly DependencyProperty IsEnabledControlProperty =
            DependencyProperty.Register("IsEnabledControl", typeof(bool), typeof(AdminControlBase), new PropertyMetadata(OnControlStatusChanged));

        /// <summary>
        /// 詳細設定の開閉ボタン
        /// </summary>
        protected readonly ToggleButton Control_ToggleButton_Title = new ToggleButton();

        private readonly ContentControl detailArea = new ContentControl();

        public bool IsCheckedControlRight
        {
            get { return (bool)GetValue(IsCheckedControlRightProperty); }
            set { SetValue(IsCheckedControlRightProperty, value); }
        }

        public bool IsEnabledControl
        {
            get { return (bool)GetValue(IsEnabledControlProperty); }
            set { SetValue(IsEnabledControlProperty, value); }
        }

        /// <summary>
        /// 詳細設定を開いているか
        /// </summary>
        public bool IsOpenControl
        {
            get
            {
                return this.detailArea.Visibility == Visibility.Visible;
            }

            set
            {
                this.detailArea.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.Control_ToggleButton_Title.IsChecked = value;
            }
        }

        public AdminControlBase()
        {
            this.IsOpenControl = false;
        }

        /// <summary>
        /// 各制御項目画面の表示反映
        /// </summary>
        protected virtual void SetControlStatus()
        {
        }

        /// <summary>
        /// Moves the content that the derived XAML set under the title button once it is loaded.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            object detail = this.Content;
            this.Content = null;
            this.detailArea.Content = detail;

            StackPanel root = new StackPanel();
            root.Children.Add(this.Control_ToggleButton_Title);
            root.Children.Add(this.detailArea);
            this.Content = root;

            base.OnInitialized(e);
        }

        private static void OnControlStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AdminControlBase)d).SetControlStatus();
        }
    }
}
