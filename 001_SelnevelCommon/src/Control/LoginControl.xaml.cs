/*
 * Drives a sign-in panel with two modes. In the default proxy mode the user enters host, port, an
 * SSL choice, credentials and proxy credentials. When IsAudioControl is set, or the control runs
 * with a browser source URI, Open hides the host, port and proxy rows, and HostName and PortNumber
 * come from that URI, when there is one, instead. Callers set IsAudioControl, call Open and wait for Closed: true
 * means OK stored the inputs in the public properties, false means Cancel put the boxes back to
 * the last stored values.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Selnevel.Common.NetWork;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// LoginControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LoginControl : UserControl
    {
        private System.Text.Encoding encoding = Encoding.GetEncoding("UTF-8");

        /// <summary>
        /// Last committed host. It is already bracketed when it contains a colon. OK writes it, and
        /// so does Cancel when the host box is locked; Cancel also reads it back into the box.
        /// </summary>
        private string hostName = string.Empty;

        /// <summary>
        /// Starts as "80" to match the port box's initial text, so a Cancel before any OK restores
        /// 80.
        /// </summary>
        private string portNumber = "80";

        /// <summary>
        /// The SSL choice stored by OK, which Cancel puts back into the box.
        /// </summary>
        private bool isUseSSL;

        private string proxyUserNamer = string.Empty;

        private string proxyPassword = string.Empty;

        public LoginControl()
        {
            InitializeComponent();

            // Proxy mode is the default. Only Open switches it off, and nothing in this class
            // switches it back on, so once off it stays off for the control's lifetime.
            this.IsProxyAuthVersion = true;
        }

        public bool IsProxyAuthVersion { get; private set; }

        public void Open()
        {
            // A null flag leaves the password boxes and the prefill logic untouched.
            this.Open(null);
        }

        /// <summary>
        /// Any non-null flag clears both password boxes. A true flag also prefills host, port and
        /// SSL from ConnectionData and locks them, unless the audio or browser mode applies, which
        /// is checked first.
        /// </summary>
        public void Open(bool? isFailedAuthAdminTool)
        {
            ConnectionData CD = new ConnectionData();
            // 中国専用機(エコ)は暗号化ボタン非表示
            if (CD.ModelDestination == ConnectionData.Destination.China)
            {
                this.Control_CheckBox_IsUseSSL.Visibility = Visibility.Collapsed;
            }

            if (isFailedAuthAdminTool != null)
            {
                this.Control_PasswordBox_Password.Password = string.Empty;
                this.Control_PasswordBox_ProxyPassword.Password = string.Empty;
            }

            // Because && binds tighter than ||, the BrowserInteropHelper checks only matter when
            // isAudioControl is false; either condition alone selects the reduced mode.
            if (this.isAudioControl || BrowserInteropHelper.Source != null && !string.IsNullOrEmpty(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority)))
            {
                // 音声機能制御 ／ IC3 環境下
                this.IsProxyAuthVersion = false;

                Control_TextBlock_Title.Visibility = Visibility.Visible;
                Control_TextBlock_ProxyTitle.Visibility = Visibility.Collapsed;

                this.Control_Grid_ConnectionDestination.Visibility = Visibility.Collapsed;
                this.Control_StackPanel_ProxyAuth.Visibility = Visibility.Collapsed;

                // 中国専用機(エコ)は暗号化領域自体が無い
                if (this.Control_CheckBox_IsUseSSL.Visibility != Visibility.Collapsed && BrowserInteropHelper.Source != null)
                {
                    // The SSL box mirrors the page's scheme, when there is a page. A change of IsChecked also runs the
                    // SSL handler, which rewrites the hidden port box.
                    this.Control_CheckBox_IsUseSSL.IsChecked = BrowserInteropHelper.Source.Scheme == "https" ? true : false;
                }
            }
            else if (isFailedAuthAdminTool != null && isFailedAuthAdminTool.Value && CD != null)
            {
                // Cookie 認証失敗時は、入力欄を SST の登録値で埋める
                string[] addressElements = CD.HostName.Split(new char[] { ':' });
                if (addressElements != null)
                {
                    // IPv6 リテラルの場合
                    if (addressElements[0].StartsWith("[") && addressElements[addressElements.Length - 1].EndsWith("]"))
                    {
                        // Reached for a bracketed value with no port, e.g. "[fe80::1]", whose last
                        // part is "1]"; the result is "fe80::1".
                        this.Control_TextBox_HostName.Text = CD.HostName.TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' });
                    }
                    else
                    {
                        // IPv6 以外の場合
                        int index = CD.HostName.LastIndexOf(':');
                        if (index >= 0)
                        {
                            this.Control_TextBox_HostName.Text = CD.HostName.Remove(index).TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' });
                        }
                        else
                        {
                            this.Control_TextBox_HostName.Text = CD.HostName;
                        }
                    }

                    if (!string.IsNullOrEmpty(this.Control_TextBox_HostName.Text))
                    {
                        // The flag is true here, so a prefilled host is locked. An empty host
                        // stays editable and, in proxy mode, gets focus at the end of Open.
                        this.Control_TextBox_HostName.IsEnabled = !(bool)isFailedAuthAdminTool;
                    }

                    // Normal gives "80" and any other connection type "443". The same value is
                    // kept for the comparison below.
                    string formerPortNumber = this.Control_CommonControl_PortNumber.Text = CD.ConnectType == ConnectionData.ConnectionType.Nomal ? "80" : "443";
                    // An explicit port replaces the default only when it differs. For
                    // "[fe80::1]:8080" there are 4 parts, "1]" closes the bracket and "8080"
                    // differs from "80", so the box gets 8080.
                    if (((addressElements.Length >= 4 && addressElements.Length <= 9 // IPv6
                          && addressElements[0].StartsWith("[")
                          && addressElements[addressElements.Length - 2].EndsWith("]")
                          && addressElements[addressElements.Length - 1].CompareTo(formerPortNumber) != 0)
                       || (addressElements.Length == 2 // IPv6 以外
                           && addressElements[1].CompareTo(formerPortNumber) != 0)))
                    {
                        this.Control_CommonControl_PortNumber.Text = addressElements[addressElements.Length - 1];
                    }
                }

                this.Control_CommonControl_PortNumber.IsEnabled = !(bool)isFailedAuthAdminTool;

                // 中国専用機(エコ)は暗号化領域自体が無い
                if (this.Control_CheckBox_IsUseSSL.Visibility != Visibility.Collapsed)
                {
                    // Setting IsChecked raises Checked or Unchecked when the value changes, and
                    // that handler replaces the port box text with 443 or 80, so the port filled
                    // above is put back.
                    string filledPortNumber = this.Control_CommonControl_PortNumber.Text;
                    this.Control_CheckBox_IsUseSSL.IsChecked = CD.ConnectType == ConnectionData.ConnectionType.SSL;
                    this.Control_CommonControl_PortNumber.Text = filledPortNumber;
                    this.Control_CheckBox_IsUseSSL.IsEnabled = !(bool)isFailedAuthAdminTool;
                }
            }

            this.Visibility = Visibility.Visible;

            // In the reduced mode the host box is hidden, so focus starts at the user name.
            if (this.IsProxyAuthVersion && this.Control_TextBox_HostName.IsEnabled)
            {
                this.Control_TextBox_HostName.Focus();
                this.Control_TextBox_HostName.SelectAll();
            }
            else
            {
                this.Control_TextBox_UserName.Focus();
                this.Control_TextBox_UserName.SelectAll();
            }
        }

        public void Close()
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Proxy mode returns the host stored by OK (an IPv6 literal in brackets); otherwise it
        /// returns the host part of the browser source URI, whatever the box holds, or the stored host
        /// when there is no URI.
        /// </summary>
        public string HostName
        {
            get
            {
                if (this.IsProxyAuthVersion || BrowserInteropHelper.Source == null)
                {
                    return this.hostName;
                }
                else
                {
                    return BrowserInteropHelper.Source.Host;
                }
            }

            private set
            {
                this.hostName = value;
            }
        }

        /// <summary>
        /// A hidden SSL box reads as false; otherwise its check state decides.
        /// </summary>
        public bool IsUseSSL
        {
            get
            {
                if (Control_CheckBox_IsUseSSL.Visibility == Visibility.Collapsed)
                {
                    return false;
                }
                else
                {
                    return (bool)this.Control_CheckBox_IsUseSSL.IsChecked;
                }
            }
        }

        /// <summary>
        /// Outside proxy mode the port comes from the URI, which reports the scheme's default port,
        /// e.g. 443 for https, when none is written; with no URI the stored port is returned.
        /// </summary>
        public string PortNumber
        {
            get
            {
                if (this.IsProxyAuthVersion || BrowserInteropHelper.Source == null)
                {
                    return this.portNumber;
                }
                else
                {
                    return BrowserInteropHelper.Source.Port.ToString();
                }
            }

            private set
            {
                this.portNumber = value;
            }
        }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// Outside proxy mode the proxy credentials read as empty, even if the hidden boxes hold
        /// text.
        /// </summary>
        public string ProxyUserName
        {
            get
            {
                if (this.IsProxyAuthVersion)
                {
                    return this.proxyUserNamer;
                }
                else
                {
                    return string.Empty;
                }
            }

            private set
            {
                this.proxyUserNamer = value;
            }
        }

        public string ProxyPassword
        {
            get
            {
                if (this.IsProxyAuthVersion)
                {
                    return this.proxyPassword;
                }
                else
                {
                    return string.Empty;
                }
            }

            private set
            {
                this.proxyPassword = value;
            }
        }

        /// <summary>
        /// Enter skips the port box when Open locked it. Marking the event handled keeps the Enter
        /// from being processed further by the host box.
        /// </summary>
        private void Control_TextBox_HostName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (this.Control_CommonControl_PortNumber.IsEnabled)
                {
                    this.Control_CommonControl_PortNumber.Focus();
                    this.Control_CommonControl_PortNumber.SelectAll();
                }
                else
                {
                    this.Control_TextBox_UserName.Focus();
                    this.Control_TextBox_UserName.SelectAll();
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Checked and Unchecked both land here. Checked gives "443"; unchecked or indeterminate
        /// gives "80", replacing any typed port.
        /// </summary>
        private void Control_CheckBox_IsUseSSL_Checked(object sender, RoutedEventArgs e)
        {
            this.Control_CommonControl_PortNumber.Text = this.Control_CheckBox_IsUseSSL.IsChecked.GetValueOrDefault() && this.Control_CheckBox_IsUseSSL.IsChecked.HasValue ? "443" : "80";
        }

        private void Control_CommonControl_PortNumber_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Control_TextBox_UserName.Focus();
                this.Control_TextBox_UserName.SelectAll();
                e.Handled = true;
            }
        }

        private void Control_TextBox_UserName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Control_PasswordBox_Password.Focus();
                this.Control_PasswordBox_Password.SelectAll();
                e.Handled = true;
            }
        }

        /// <summary>
        /// In the reduced mode the proxy rows are hidden, so Enter here submits directly; the OK
        /// handler uses neither of the null arguments.
        /// </summary>
        private void Control_PasswordBox_Password_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (this.IsProxyAuthVersion)
                {
                    this.Control_TextBox_ProxyUserName.Focus();
                    this.Control_TextBox_ProxyUserName.SelectAll();
                }
                else
                {
                    this.Control_Button_OK_Click(null, null);
                }

                e.Handled = true;
            }
        }

        private void Control_TextBox_ProxyUserName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Control_PasswordBox_ProxyPassword.Focus();
                this.Control_PasswordBox_ProxyPassword.SelectAll();
                e.Handled = true;
            }
        }

        private void Control_PasswordBox_ProxyPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Control_Button_OK_Click(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Commits only when the user name and password are non-empty and, in proxy mode, the host
        /// and port are too. Otherwise focus moves to the first empty field in on-screen order.
        /// </summary>
        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsProxyAuthVersion || (this.IsProxyAuthVersion && (!string.IsNullOrEmpty(this.Control_TextBox_HostName.Text) && !string.IsNullOrEmpty(this.Control_CommonControl_PortNumber.Text))))
            {
                if ((!string.IsNullOrEmpty(this.Control_TextBox_UserName.Text) && !string.IsNullOrEmpty(this.Control_PasswordBox_Password.Password)))
                {
                    string hostName = this.Control_TextBox_HostName.Text;
                    // A colon marks an IPv6 literal, which gets brackets so it can later be joined
                    // with a port: "fe80::1" is stored as "[fe80::1]".
                    if (hostName.IndexOf(":") != -1)
                    {
                        hostName = "[" + hostName + "]";
                    }

                    this.HostName = hostName;
                    this.PortNumber = this.Control_CommonControl_PortNumber.Text;
                    this.isUseSSL = this.IsUseSSL;
                    this.UserName = this.Control_TextBox_UserName.Text;
                    this.Password = this.Control_PasswordBox_Password.Password;
                    this.ProxyUserName = this.Control_TextBox_ProxyUserName.Text;
                    this.ProxyPassword = this.Control_PasswordBox_ProxyPassword.Password;

                    // The control is collapsed before Closed is raised with true, and the
                    // subscriber then reads the committed properties.
                    this.Close();

                    if (this.Closed != null)
                    {
                        this.Closed(true, new EventArgs());
                    }

                    return;
                }
            }

            // Host and port are focused only in proxy mode, because they are hidden otherwise.
            if (this.IsProxyAuthVersion && string.IsNullOrEmpty(this.Control_TextBox_HostName.Text))
            {
                this.Control_TextBox_HostName.Focus();
                this.Control_TextBox_HostName.SelectAll();
            }
            else if (this.IsProxyAuthVersion && string.IsNullOrEmpty(this.Control_CommonControl_PortNumber.Text))
            {
                this.Control_CommonControl_PortNumber.Focus();
                this.Control_CommonControl_PortNumber.SelectAll();
            }
            else
            {
                if (string.IsNullOrEmpty(this.Control_TextBox_UserName.Text))
                {
                    this.Control_TextBox_UserName.Focus();
                    this.Control_TextBox_UserName.SelectAll();
                }
                else
                {
                    if (string.IsNullOrEmpty(this.Control_PasswordBox_Password.Password))
                    {
                        this.Control_PasswordBox_Password.Focus();
                        this.Control_PasswordBox_Password.SelectAll();
                    }
                }
            }
        }

        /// <summary>
        /// Locked host and port boxes hold the values prefilled after a failed sign-in, so those
        /// are committed into the fields first and survive the revert below.
        /// </summary>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (!this.Control_TextBox_HostName.IsEnabled)
            {
                string hostName = this.Control_TextBox_HostName.Text;
                if (hostName.IndexOf(":") != -1)
                {
                    hostName = "[" + hostName + "]";
                }

                this.hostName = hostName;
            }

            if (!this.Control_CommonControl_PortNumber.IsEnabled)
            {
                this.portNumber = this.Control_CommonControl_PortNumber.Text;
            }

            this.Control_TextBox_HostName.Text = this.HostName;

            if (this.Control_CheckBox_IsUseSSL.Visibility != Visibility.Collapsed)
            {
                this.Control_CheckBox_IsUseSSL.IsChecked = this.isUseSSL;
            }

            // The port is restored after the SSL line, so any port rewrite by the SSL handler is
            // replaced by the committed value.
            this.Control_CommonControl_PortNumber.Text = this.PortNumber;
            this.Control_TextBox_UserName.Text = this.UserName;
            this.Control_PasswordBox_Password.Password = this.Password;
            this.Control_TextBox_ProxyUserName.Text = this.ProxyUserName;
            this.Control_PasswordBox_ProxyPassword.Password = this.ProxyPassword;
            this.Close();

            if (this.Closed != null)
            {
                this.Closed(false, new EventArgs());
            }
        }

        /// <summary>
        /// isOK is true after OK committed the inputs and false after Cancel.
        /// </summary>
        public delegate void ClosedDelegate(bool isOK, EventArgs e);

        public event ClosedDelegate Closed;

        private bool isAudioControl = false;

        /// <summary>
        /// Only Open reads this flag, so it must be set before Open to choose the reduced mode.
        /// </summary>
        public bool IsAudioControl
        {
            get
            {
                return this.isAudioControl;
            }
            set
            {
                this.isAudioControl = value;
            }
        }
    }
}
