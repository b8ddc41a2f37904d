/*
 * A WPF dialog that shows a message, a caption, an optional standard icon and optional detail
 * text, styled with system colours and fonts. Show fills in the controls and then blocks in
 * ShowDialog. The details toggle reveals the detail text box, and OK closes the window, which
 * returns control to the caller of Show.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// ExceptionMessageBox.xaml の相互作用ロジック
    /// </summary>
    public partial class ExceptionMessageBox : Window
    {
        public ExceptionMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// メッセージを表示する。
        /// </summary>
        /// <param name="messageBoxText">表示メッセージ</param>
        /// <param name="caption">キャプション</param>
        /// <param name="icon">表示アイコン</param>
        /// <param name="errorInfo">エラー情報</param>
        public void Show(string messageBoxText, string caption, MessageBoxImage icon, string errorInfo)
        {
            // キャプション
            this.Title = caption;

            // テキスト
            this.Control_TextBlock_Message.Text = messageBoxText;

            // アイコン
            switch (icon)
            {
                // The icons are Win32 system icons converted to a WPF BitmapSource.
                // MessageBoxImage aliases share values: Hand and Stop equal Error, Exclamation
                // equals Warning, and Asterisk equals Information, so they match these cases.
                // Question and None leave the image source unchanged.
                case MessageBoxImage.Warning:
                    this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle,
                        Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Error:
                    this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle,
                        Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Information:
                    this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle,
                        Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
            }

            // With detail text the toggle stays available. With null or empty text the toggle is
            // collapsed and the OK button is centred, because there would be nothing to reveal.
            if (!string.IsNullOrEmpty(errorInfo))
            {
                // エラー情報
                this.Control_TextBox_Exception.Text = errorInfo;
            }
            else
            {
                // 詳細ボタンを表示しない
                Control_ToggleButton_ShowException.Visibility = Visibility.Collapsed;

                // メッセージボックスの中央に配置
                Control_Button_OK.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            }

            // Topmost keeps the dialog above other windows. Styling is applied before ShowDialog
            // so the window first appears already styled. WPF cannot show a window again once it
            // has closed, so each instance supports a single Show call.
            this.Topmost = true;
            this.Background = SystemColors.ControlBrush;
            // Set font for system text
            this.FontSize = SystemFonts.MessageFontSize;
            // Font properties set on the Window are inherited by its text controls, unless those
            // controls set their own.
            this.FontStyle = SystemFonts.MessageFontStyle;
            this.FontWeight = SystemFonts.MessageFontWeight;
            this.FontFamily = SystemFonts.MessageFontFamily;

            // メッセージボックス表示
            this.ShowDialog();
        }

        // 詳細表示ボタンを押下
        private void Control_ToggleButton_ShowException_Click(object sender, RoutedEventArgs e)
        {
            // 例外情報の表示
            Control_TextBox_Exception.Visibility = Visibility.Visible;
            // 詳細表示ボタンをdisabledにする
            Control_ToggleButton_ShowException.IsEnabled = false;
        }

        // OKボタンを押下
        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // メッセージボックスを閉じる
            this.Close();
        }

    }
}
