/*
 * Displays a message in a non-blocking topmost window that imitates a standard message box, with
 * text, an optional icon and the button set of a MessageBoxButton value. The caller gets no
 * result, because any button simply closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Interaction logic for ModelessMessageBox.xaml
    /// </summary>
    public partial class ModelessMessageBox : Window
    {
        public ModelessMessageBox()
        {
            InitializeComponent();
        }

        public void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Show(messageBoxText, caption, button, icon, false);
        }
        /// <summary>
        /// Sets up every part before calling Window.Show at the end, so the window appears already
        /// laid out. Show returns at once, so the caller continues while the box stays open.
        /// </summary>
        public void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, bool isTextWrap)
        {
            // With wrapping, the text breaks at 600 units wide. Without it, MaxWidth is unbounded
            // and SizeToContent widens the window to the longest line.
            if(isTextWrap)
            {
                this.Control_TextBlock_Message.TextWrapping = TextWrapping.Wrap;
                this.Control_TextBlock_Message.MaxWidth = 600;
            }
            else
            {
                this.Control_TextBlock_Message.TextWrapping = TextWrapping.NoWrap;
                this.Control_TextBlock_Message.MaxWidth = Double.PositiveInfinity;
            }

            this.Title = caption;
            this.Control_TextBlock_Message.Text = messageBoxText;
            this.Topmost = true;

            // Only the buttons of the chosen set become visible; the others stay collapsed as the
            // markup leaves them. Yes or OK is the default button, so Enter closes the box.
            switch (button)
            {
                case MessageBoxButton.OK:
                    this.Control_Button_OK.Visibility = Visibility.Visible;
                    this.Control_Button_OK.IsDefault = true;
                    break;
                case MessageBoxButton.OKCancel:
                    this.Control_Button_OK.Visibility = Visibility.Visible;
                    this.Control_Button_OK.IsDefault = true;

                    this.Control_Button_Cancel.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    this.Control_Button_Yes.Visibility = Visibility.Visible;
                    this.Control_Button_Yes.IsDefault = true;
                    this.Control_Button_No.Visibility = Visibility.Visible;

                    this.Control_Button_Cancel.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    this.Control_Button_Yes.Visibility = Visibility.Visible;
                    this.Control_Button_Yes.IsDefault = true;
                    this.Control_Button_No.Visibility = Visibility.Visible;
                    break;
            }

            // Converts the matching System.Drawing system icon into a WPF bitmap. Question and
            // other icons have no case, so the image gets no source but its 32 by 32 space
            // remains.
            switch (icon)
            {
                case MessageBoxImage.Exclamation:
                    this.Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    System.Drawing.SystemIcons.Warning.Handle,
                    System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Hand:
                    this.Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    System.Drawing.SystemIcons.Error.Handle,
                    System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Asterisk:
                    this.Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    System.Drawing.SystemIcons.Information.Handle,
                    System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
            }

            // System colours and the message font make the window look like a native message box.
            this.Background = SystemColors.ControlBrush;
            this.FontSize = SystemFonts.MessageFontSize;
            this.FontStyle = SystemFonts.MessageFontStyle;
            this.FontWeight = SystemFonts.MessageFontWeight;
            this.FontFamily = SystemFonts.MessageFontFamily;

            this.Show();
        }

        /// <summary>
        /// Shared by all four buttons, and which one was pressed is not recorded.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
