/*
 * Builds, in code, a test page that lists message templates and status templates and shows the
 * chosen one through a ShowMessage delegate supplied by the caller. The constructor fills both
 * lists and flags which messages take a status text. Selecting a message enables the status list
 * only for flagged messages. The button formats the chosen status template and passes on the
 * 1-based message number. Nothing is shown unless ShowMessage is assigned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MessageBoxEx = Selnevel.Common.Tools.MessageBoxEx;
using Selnevel.Common.Tools;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// MessageDebugPage.xaml の相互作用ロジック
    /// </summary>
    public class MessageDebugPage : Page
    {
        /// <summary>
        /// Receives the message box given to the constructor, the 1-based message number and a
        /// formatted status text, which is empty when none applies.
        /// </summary>
        public delegate MessageBoxResult ShowMessageDelegate(MessageBoxEx msgBoxEx, int msgCode, string statusMessage);

        public ShowMessageDelegate ShowMessage;
        private MessageBoxEx msgBoxEx;
        /// <summary>
        /// One flag per message, true when its text contains "{1}". It stays null when no messages
        /// were given, and then both handlers do nothing.
        /// </summary>
        private bool[] isWithStatusMessage;

        #region UI 定義
        private StackPanel Control_StackPanel_MessageDebug;
        private StackPanel Control_StackPanel_Message;
        private Label Control_Label_Message;
        private ListBox Control_ListBox_Message;
        private StackPanel Control_StackPanel_StatusMessage;
        private Label Control_Label_StatusMessage;
        private ListBox Control_ListBox_StatusMessage;
        private Button Control_Button_ShowMessage;
        #endregion

        /// <summary>
        /// The order of messageList sets the message numbers. The status entries must be strings,
        /// since the button casts the selected item back to string.
        /// </summary>
        public MessageDebugPage(MessageBoxEx messageBoxEx, string[] messageList, string[] statusMessageList)
        {
            #region ページイベント登録
            Initialized += new EventHandler(MessageDebugPage_Initialized);
            #endregion

            #region インスタンス化
            Control_StackPanel_MessageDebug     = new StackPanel();
            Control_StackPanel_Message          = new StackPanel();
            Control_Label_Message               = new Label()    { Content = "message :"  };
            Control_ListBox_Message             = new ListBox()  { HorizontalAlignment = HorizontalAlignment.Stretch, Height = 300 };
            Control_StackPanel_StatusMessage    = new StackPanel() { Margin = new Thickness(0, 20, 0, 0) };
            Control_Label_StatusMessage         = new Label()    { Content = "status message :" };
            Control_ListBox_StatusMessage       = new ListBox()  { HorizontalAlignment = HorizontalAlignment.Stretch, Height = 300  };
            Control_Button_ShowMessage          = new Button()   { Content = "show message",
                                                                   Margin = new Thickness(0, 20, 0, 0),
                                                                   HorizontalAlignment = HorizontalAlignment.Left,
                                                                   Width = 150, IsDefault = true };
            #endregion

            #region コントロールイベント登録
            Control_ListBox_Message.SelectionChanged += new SelectionChangedEventHandler(Control_ListBox_Message_SelectionChanged);
            Control_Button_ShowMessage.Click += new RoutedEventHandler(Control_Button_ShowMessage_Click);
            #endregion

            #region レイアウト追加
            Control_StackPanel_Message.Children.Add(Control_Label_Message);
            Control_StackPanel_Message.Children.Add(Control_ListBox_Message);
            Control_StackPanel_StatusMessage.Children.Add(Control_Label_StatusMessage);
            Control_StackPanel_StatusMessage.Children.Add(Control_ListBox_StatusMessage);
            Control_StackPanel_MessageDebug.Children.Add(Control_StackPanel_Message);
            Control_StackPanel_MessageDebug.Children.Add(Control_StackPanel_StatusMessage);
            Control_StackPanel_MessageDebug.Children.Add(Control_Button_ShowMessage);
            #endregion

            #region MessageBox 登録
            this.Content    = Control_StackPanel_MessageDebug;
            this.msgBoxEx   = messageBoxEx;
            #endregion

            #region メッセージ追加
            if ((messageList != null) && (messageList.Length > 0))
            {
                this.isWithStatusMessage = new bool[messageList.Length];

                for (int messageCounter = 0; messageCounter < messageList.Length; messageCounter++)
                {
                    Control_ListBox_Message.Items.Add(messageList[messageCounter]);
                    // For example "Failed: {0} ({1})" gets true, while a message with only "{0}"
                    // keeps the status list disabled.
                    this.isWithStatusMessage[messageCounter] = messageList[messageCounter].IndexOf("{1}") > -1;
                }

                if ((statusMessageList != null) && (statusMessageList.Length > 0))
                {
                    foreach (object statusMessage in statusMessageList)
                    {
                        Control_ListBox_StatusMessage.Items.Add(statusMessage);
                    }

                    // The status list is given a selection first, so a status template is ready as
                    // soon as the first message is selected.
                    Control_ListBox_StatusMessage.SelectedIndex = 0;
                }

                // Setting this raises SelectionChanged, which sets the status list's enabled state
                // for the first message.
                Control_ListBox_Message.SelectedIndex = 0;
            }
            #endregion
        }

        private void MessageDebugPage_Initialized(object sender, EventArgs e)
        {
            LoadCRuntimeDLL.LoadDLL();
        }

        private void Control_ListBox_Message_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // ステータスメッセージ付きならすべて有効
            if ((Control_ListBox_Message.SelectedIndex > -1) && (this.isWithStatusMessage != null))
            {
                Control_ListBox_StatusMessage.IsEnabled = this.isWithStatusMessage[Control_ListBox_Message.SelectedIndex];
            }
        }

        private void Control_Button_ShowMessage_Click(object sender, RoutedEventArgs e)
        {
            if ((Control_ListBox_Message.SelectedIndex > -1) && (this.isWithStatusMessage != null))
            {
                string statusMessage = string.Empty;

                // A status text is built only for a flagged message with a selected status
                // template. Placeholders {0} to {4} are filled with the digits 0 to 4, so "code
                // {0}, step {2}" becomes "code 0, step 2".
                if (this.isWithStatusMessage[Control_ListBox_Message.SelectedIndex] && (Control_ListBox_StatusMessage.SelectedIndex > -1))
                {
                    // ステータスメッセージ付きならステータスメッセージを抜き出す
                    statusMessage = string.Format((string)Control_ListBox_StatusMessage.SelectedItem, 0, 1, 2, 3, 4);
                }
                if (this.ShowMessage != null)
                {
                    // The list index is 0-based, so the first message is passed as 1.
                    this.ShowMessage(this.msgBoxEx, Control_ListBox_Message.SelectedIndex + 1, statusMessage);
                }
            }


        }
    }
}
