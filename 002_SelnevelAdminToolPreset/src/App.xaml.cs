/*
 * The application object. It holds what the screens read from Application.Current in their
 * constructors: the connected camera's type, the message box every dialog goes through and the
 * camera's video series. At startup it reads the connection record kept in the registry; when there
 * is none, or the camera refuses the sign-in, Common's LoginControl asks for it in a window of its
 * own and the answer is stored into the record. It then reads the camera's settings, sets the
 * camera type (from the record) and the video series (from the camera) and shows the main screen,
 * whose closing ends the application.
 */
using System;
using System.Net;
using System.Windows;
using Selnevel.AdminTool.Preset.Tools;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using static Selnevel.Common.NetWork.ConnectionData;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 接続カメラの機種（固定／ＰＴＺ、フォーカス対応）
        /// </summary>
        public CameraType CameraType { get; set; }

        /// <summary>
        /// メッセージボックス
        /// </summary>
        public MessageBoxEx MsgBoxEx { get; } = new MessageBoxEx();

        /// <summary>
        /// 接続カメラの映像の種類（画角の計算に使用）
        /// </summary>
        public ImageSizeForVBAdminTools.VideoSeriesType VideoSeries { get; set; }

        /// <summary> 接続情報（レジストリの記録） </summary>
        private ConnectionData connectionData;
        /// <summary> カメラ設定の読み込み </summary>
        private CameraInformation cameraInformation;
        /// <summary> 要求設定（認証方式を学習して保持する） </summary>
        private RequestSettings requestSettings;
        /// <summary> ログイン画面 </summary>
        private Window loginWindow;
        private LoginControl loginControl;
        /// <summary> ログイン画面でOKが押されたかどうか </summary>
        private bool isLoginOK;

        /// <summary>
        /// 起動処理
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The sign-in window, the first window, would otherwise end the application when it
            // closes; ShowSettingMaster hands the end over to the main screen.
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            this.MsgBoxEx.Caption = (string)this.FindResource("Other_Title");

            this.connectionData = new ConnectionData();
            if (this.connectionData.IsConnectionData())
            {
                this.ReadCameraInformation();
            }
            else
            {
                this.ShowLogin(null);
            }
        }

        /// <summary>
        /// ログイン画面を表示する
        /// </summary>
        /// <param name="isFailedAuth">true：認証失敗後（ホスト名とポートは記録のまま）／null：記録なし</param>
        private void ShowLogin(bool? isFailedAuth)
        {
            this.isLoginOK = false;
            this.loginControl = new LoginControl();
            this.loginControl.Closed += this.LoginControl_Closed;
            this.loginWindow = new Window();
            this.loginWindow.Title = (string)this.FindResource("Other_Title");
            this.loginWindow.Content = this.loginControl;
            this.loginWindow.SizeToContent = SizeToContent.WidthAndHeight;
            this.loginWindow.ResizeMode = ResizeMode.NoResize;
            this.loginWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.loginWindow.Closed += this.LoginWindow_Closed;
            this.loginWindow.Show();
            this.loginControl.Open(isFailedAuth);
        }

        /// <summary>
        /// ログインのOK／キャンセル時の処理
        /// </summary>
        private void LoginControl_Closed(bool isOK, EventArgs e)
        {
            if (isOK)
            {
                // The sign-in sets neither the camera type nor the destination; the record keeps them.
                this.connectionData.HostName = this.loginControl.HostName + ":" + this.loginControl.PortNumber;
                this.connectionData.UserName = this.loginControl.UserName;
                this.connectionData.Password = this.loginControl.Password;
                this.connectionData.ConnectType = this.loginControl.IsUseSSL ? ConnectionType.SSL : ConnectionType.Nomal;
                this.connectionData.ProxyUserName = this.loginControl.ProxyUserName;
                this.connectionData.ProxyPassword = this.loginControl.ProxyPassword;
                this.connectionData.SetConnectionData();
                this.isLoginOK = true;
            }
            this.loginWindow.Close();
        }

        /// <summary>
        /// ログイン画面を閉じた時の処理（キャンセルや閉じるボタンでは終了）
        /// </summary>
        private void LoginWindow_Closed(object sender, EventArgs e)
        {
            if (this.isLoginOK)
            {
                this.ReadCameraInformation();
            }
            else
            {
                this.Shutdown();
            }
        }

        /// <summary>
        /// カメラ設定を読み込む（サインインの確認を兼ねる）
        /// </summary>
        private void ReadCameraInformation()
        {
            // The sign-in scheme is learned from the camera's challenge and kept in the settings,
            // which the main screen goes on using.
            this.requestSettings = new RequestSettings();
            this.requestSettings.AuthenticMethodForCamera = RequestSettings.AuthenticMethodType.Unknown;
            this.requestSettings.AuthenticMethodForProxy = RequestSettings.AuthenticMethodType.Unknown;
            this.cameraInformation = new CameraInformation(this.connectionData);
            this.cameraInformation.CameraInformationCompleted = this.CameraInformationCompleted;
            this.cameraInformation.Except = this.CameraInformationExcept;
            this.cameraInformation.StartCameraInformation(null, null, CameraInformation.CameraInformationType.None, -1, this.requestSettings);
        }

        /// <summary>
        /// カメラ設定の読み込み完了時の処理
        /// </summary>
        private void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            this.Dispatcher.Invoke(new Action(() => this.ShowSettingMaster(cameraInfo)));
        }

        /// <summary>
        /// カメラ設定の読み込み失敗時の処理
        /// </summary>
        private void CameraInformationExcept(Exception exception)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // A refused sign-in asks again for the user and password of the recorded camera.
                HttpWebResponse response = (exception is WebException) ? ((WebException)exception).Response as HttpWebResponse : null;
                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    this.ShowLogin(true);
                }
                else
                {
                    this.MsgBoxEx.ShowTopMost(exception.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Shutdown();
                }
            }));
        }

        /// <summary>
        /// メイン画面を表示する
        /// </summary>
        private void ShowSettingMaster(CameraInformation cameraInfo)
        {
            // The screens read both in their constructors.
            this.CameraType = this.connectionData.CamType;
            this.VideoSeries = PresetSettingKeys.GetVideoSeries(cameraInfo);

            SettingMasterControl settingMaster = new SettingMasterControl(this.connectionData, this.requestSettings);
            settingMaster.SetCameraInformation(cameraInfo);
            this.MainWindow = settingMaster;
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
            settingMaster.Show();
        }
    }
}
