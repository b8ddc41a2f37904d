/*
 * Shows the H.264 decoder license text in a modal window and turns the user's answer into Yes or
 * No. Show loads the text resource, falls back to the English resource when none is found, and
 * decodes it as GB18030 under a Chinese UI culture or UTF-8 otherwise. It then blocks in
 * ShowDialog until one of the two buttons sets DialogResult.
 */
namespace Selnevel.Common.Tools 
{
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Threading;
    using System;
    using System.Windows.Threading;
    using System.Windows.Media;
    using System.Windows.Media.Animation;


    /// <summary>
    /// EULA全文を表示する窓
    /// Yes/Noを選択した結果を、返す
    /// </summary>
    public partial class H264EULAWindow : Window
    {
        /// <summary>
        /// EULA文全文のファイル名
        /// </summary>
        public const string H264_EULA_FILENAME = "H264EULA.txt"; 

        /// <summary>
        /// コンストラクタ 
        /// </summary>
        public H264EULAWindow()
        {
            this.InitializeComponent();


            // TextBoxの描画設定
            TextFormattingModeSetup.SetTextFormattingMode(this.Control_TextBox_EULA);
        }

        /// <summary>
        /// H264デコーダライセンス用
        /// </summary>
        /// <param name="caption">キャプション</param>
        /// <returns>結果</returns>
        public MessageBoxResult Show(string caption)
        {
            MessageBoxResult result = MessageBoxResult.None;
            this.Title = caption;
            this.Topmost = true;  // 不要かもしれないが念の為

            System.Text.Encoding encode;
            // Only the two-letter culture name is compared, so any Chinese culture selects
            // GB18030; the choice applies to whichever resource ends up loaded, the English
            // fallback included.
            if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.Equals(ViewLanguage.ZH,
                StringComparison.CurrentCultureIgnoreCase))
            {
                encode = Encoding.GetEncoding("GB18030");
            }
            else
            {
                encode = Encoding.UTF8;
            }
            object readData = ResourceLoader.LoadResource(H264EULAWindow.H264_EULA_FILENAME,
                                                            string.Empty,
                                                            true,
                                                            false);
            // NULLなら英語で読み込む
            if (readData == null || ((byte[])readData).Length == 0)
            {
                readData = ResourceLoader.LoadResource(ViewLanguage.EN,
                                                        H264EULAWindow.H264_EULA_FILENAME,
                                                        string.Empty,
                                                        true,
                                                        false);
            }

            // If the English load also yields nothing, the text box stays empty and the dialog
            // still opens.
            if (readData != null)
            {
                this.Control_TextBox_EULA.Text = encode.GetString((byte[])readData);
            }

            this.Background = SystemColors.ControlBrush;
            this.FontSize = SystemFonts.MessageFontSize;
            this.FontStyle = SystemFonts.MessageFontStyle;
            this.FontWeight = SystemFonts.MessageFontWeight;
            this.FontFamily = SystemFonts.MessageFontFamily;

            // The main window is disabled only if it was enabled, and re-enabled after the dialog
            // closes, so a window that was already disabled stays that way.
            if (Application.Current != null &&
                Application.Current.MainWindow != null &&
                Application.Current.MainWindow.IsEnabled)
            {
                // 呼び出し元かならず ShowDialog() するようになっており disable との相性が悪かったので無効にする 
                Application.Current.MainWindow.IsEnabled = false;
                this.ShowDialog();
                Application.Current.MainWindow.IsEnabled = true;
            }
            else
            {
                this.ShowDialog();
            }

            // Closing through the title bar leaves DialogResult null, which counts as No.
            if (this.DialogResult != null && this.DialogResult.Value)
            {
                result = MessageBoxResult.Yes;
            }
            else
            {
                result = MessageBoxResult.No;
            }
            
            return result;
        }

        /// <summary>
        /// 「Yes」ボタン
        /// </summary>
        /// <param name="sender">送信元 未使用</param>
        /// <param name="e">イベント 未使用</param>
        private void Control_Button_Yes_Click_1(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and ends the wait
            // in Show.
            this.DialogResult = true;
        }

        /// <summary>
        /// 「No」ボタン
        /// </summary>
        /// <param name="sender">送信元 未使用</param>
        /// <param name="e">イベント 未使用</param>
        private void Control_Button_No_Click_1(object sender, RoutedEventArgs e)
        {
            // Closes the dialog the same way, reported as No.
            this.DialogResult = false;
        }
    }
}
