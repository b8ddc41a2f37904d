/*
 * The main screen: a tab with SettingControl (presets and home position), a tab with
 * TourSettingControl (preset tour) and a Save button. SetCameraInformation hands both controls
 * the camera's settings from a finished info.cgi reply (keys of PresetSettingKeys), and a live
 * information stream feeds the PTZ, fixed and tour child controls. A session opened at start holds
 * the control right, through which a control's preview moves the camera to the last values that
 * control reported (a preset tab's preview, what that tab shows). Save writes what the shown tab
 * returns through admin/-set- and reloads from the camera only what it wrote. The window also
 * declares the delegate types through which the controls ask it to preview, move or show the
 * preview frame, select the setting tab and enable the save button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.AdminTool.Preset.Tools;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// プリセット設定画面
    /// </summary>
    public partial class SettingMasterControl : Window
    {
        #region デリゲート

        /// <summary>
        /// プレビュー枠の表示位置変更
        /// </summary>
        /// <param name="presetInfo">枠の位置を決めるPTZ情報</param>
        /// <param name="isUseZoom">Zoom値も使用するかどうか</param>
        public delegate void SetPreviewFramePositionDelegate(PresetPTZInfo presetInfo, bool isUseZoom);

        /// <summary>
        /// プレビュー実行
        /// </summary>
        public delegate void PreviewCameraDelegate();

        /// <summary>
        /// 設定タブの選択（true：親Windowをアクティブにする）
        /// </summary>
        public delegate void SetSelectedSettingTabDelegate(bool isActivate);

        /// <summary>
        /// 保存ボタンの操作有効状態の変更
        /// </summary>
        /// <param name="isChangePreviewButton">プレビューボタンも変更するか（false：プレビューボタンの変更なし）</param>
        /// <param name="isEnabled">保存ボタンを有効にするかどうか</param>
        public delegate void SetEnableSaveButtonDelegate(bool isChangePreviewButton, bool isEnabled);

        /// <summary>
        /// プレビュー枠の表示の有無
        /// </summary>
        public delegate void SetPreviewFrameStatusDelegate(bool isVisible);

        #endregion デリゲート

        #region メンバ変数

        /// <summary> 接続情報 </summary>
        private ConnectionData connectionData;
        /// <summary> 要求設定（認証方式は起動時に学習済み） </summary>
        private RequestSettings requestSettings;
        /// <summary> カメラ設定の読み込み（保存後の再読み込み） </summary>
        private CameraInformation cameraInformation;
        /// <summary> カメラ情報のストリーム </summary>
        private CameraInformation cameraInformationStream;
        private ControlSession controlSession;
        private ControlRight controlRight;
        private ControlCamera controlCamera;
        private ControlDiagnose controlDiagnose;
        private AdminSet adminSet;
        /// <summary> セッションID（開くまでは空） </summary>
        private string sessionID = string.Empty;

        /// <summary>
        /// The last values each control reported through SetPreviewFramePosition, with the tour
        /// control's isUseZoom flag; its preview moves the camera there.
        /// </summary>
        private PresetPTZInfo presetSettingPreviewInfo;
        private PresetPTZInfo tourSettingPreviewInfo;
        private bool isTourSettingPreviewUseZoom;

        /// <summary>
        /// Each control's last save button state; Save follows the one of the shown tab. The preset
        /// tab's state also tells whether its values are an unsaved change.
        /// </summary>
        private bool isEnabledSavePresetSetting;
        private bool isEnabledSaveTourSetting;

        /// <summary> What the last save wrote: null before any (both tabs are loaded), true for the preset tab, false for the tour </summary>
        private bool? isPresetSettingSaved;
        /// <summary> 耐久性チェック済みかどうか（GetCurrentPresetTourInfoに渡す） </summary>
        private bool isCheckDurabilityAlready;
        /// <summary> 画面を閉じたかどうか </summary>
        private bool isClosed;

        #endregion メンバ変数

        #region プロパティ

        /// <summary>
        /// プリセット・ホームポジションのタブが選択されているかどうか
        /// </summary>
        private bool IsSelectedPresetSettingTab
        {
            get { return this.Control_TabControl_Setting.SelectedItem == this.Control_TabItem_PresetSetting; }
        }

        /// <summary>
        /// メッセージボックス
        /// </summary>
        private MessageBoxEx MsgBoxEx
        {
            get { return ((App)Application.Current).MsgBoxEx; }
        }

        #endregion プロパティ

        #region 初期化処理

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">接続情報</param>
        /// <param name="requestSettings">要求設定</param>
        public SettingMasterControl(ConnectionData connectionData, RequestSettings requestSettings)
        {
            InitializeComponent();

            this.connectionData = connectionData;
            this.requestSettings = requestSettings;

            // 設定コントロールからの通知
            this.Control_UserControl_Setting.SavePresetSetting = this.SavePresetSetting;
            this.Control_UserControl_Setting.DoPreview = this.PreviewPresetSetting;
            this.Control_UserControl_Setting.SetSelectedSettingTab = this.SetSelectedSettingTab;
            this.Control_UserControl_Setting.SetEnableSaveButton = this.SetEnableSaveButtonPresetSetting;
            this.Control_UserControl_Setting.SetPreviewFramePosition += this.SetPreviewFramePositionPresetSetting;
            this.Control_UserControl_TourSetting.DoPreview = this.PreviewTourSetting;
            this.Control_UserControl_TourSetting.SetEnableSaveButton = this.SetEnableSaveButtonTourSetting;
            this.Control_UserControl_TourSetting.SetPreviewFramePosition += this.SetPreviewFramePositionTourSetting;

            // カメラとの通信
            this.cameraInformation = new CameraInformation(connectionData);
            this.cameraInformation.CameraInformationCompleted = this.CameraInformationCompleted;
            this.cameraInformation.Except = this.CommunicationExcept;
            this.cameraInformationStream = new CameraInformation(connectionData);
            this.cameraInformationStream.CameraInformationCompleted = this.CameraInformationStreamCompleted;
            this.controlSession = new ControlSession(connectionData);
            this.controlSession.OpenCompleted2 = this.OpenCompleted;
            this.controlSession.Except = this.CommunicationExcept;
            this.controlRight = new ControlRight(connectionData);
            this.controlCamera = new ControlCamera(connectionData);
            this.controlCamera.Except = this.CommunicationExcept;
            this.controlDiagnose = new ControlDiagnose(connectionData);
            this.controlDiagnose.ControlDiagnoseCompleted = this.ControlDiagnoseCompleted;
            this.controlDiagnose.Except = this.CommunicationExcept;
            this.adminSet = new AdminSet(connectionData);
            this.adminSet.AdminSetCompleted = this.AdminSetCompleted;
            this.adminSet.Except = this.CommunicationExcept;

            // The stream and the control right follow once the session is open.
            this.controlSession.StartOpenCameraServer(new ControlSessionParameter(), this.requestSettings);
        }

        #endregion 初期化処理

        #region 公開メソッド

        /// <summary>
        /// カメラから読み込んだ設定を各コントロールに渡す
        /// </summary>
        /// <param name="cameraInfo">読み込みを終えたカメラ情報</param>
        public void SetCameraInformation(CameraInformation cameraInfo)
        {
            ConnectionData.Destination modelDestination = this.connectionData.ModelDestination;
            PresetPTZInfo[] presetInfos = new PresetPTZInfo[PresetSettingKeys.GetPresetCount(cameraInfo)];
            for (int i = 0; i < presetInfos.Length; i++)
            {
                presetInfos[i] = PresetPTZInfo.Parse(PresetSettingKeys.GetPresetStrings(cameraInfo, i + 1, modelDestination), modelDestination);
            }
            // After a save only what it wrote is reloaded, so the other tab keeps its unsaved edits.
            if (this.isPresetSettingSaved != false)
            {
                this.Control_UserControl_Setting.SetPresetList(presetInfos, PresetHomeInfo.Parse(PresetSettingKeys.GetHomeStrings(cameraInfo)), PresetSettingKeys.GetVisibleAreaInfo(cameraInfo));
                this.Control_UserControl_TourSetting.SetPresetList(presetInfos);
            }
            if (this.isPresetSettingSaved != true)
            {
                this.Control_UserControl_TourSetting.SetPresetTourInfo(TourInfo.Parse(PresetSettingKeys.GetTourStrings(cameraInfo)));
            }
        }

        #endregion 公開メソッド

        #region 画面操作

        /// <summary>
        /// タブ切り替え時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_TabControl_Setting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo boxes in the tabs raise the same routed event. TourSettingControl needs the
            // preset list before its TabChanged runs.
            if (e.OriginalSource != this.Control_TabControl_Setting || this.Control_UserControl_Setting.PresetInfos == null)
            {
                return;
            }

            // SettingControl reports its shown values through SetPreviewFramePosition; while its
            // save button is enabled they are an unsaved edit of the selected preset, which the
            // tour control uses in place of the camera's values for that preset. Otherwise it gets
            // no index, and the camera's values are used.
            this.Control_UserControl_Setting.TabChanged();
            this.Control_UserControl_TourSetting.TabChanged(this.isEnabledSavePresetSetting ? this.Control_UserControl_Setting.CurrentSelectedPresetIndex : -1, this.isEnabledSavePresetSetting ? this.presetSettingPreviewInfo : null);

            this.Control_Button_Save.IsEnabled = this.IsSelectedPresetSettingTab ? this.isEnabledSavePresetSetting : this.isEnabledSaveTourSetting;
        }

        /// <summary>
        /// 保存ボタン押下時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Save_Click(object sender, RoutedEventArgs e)
        {
            this.Save();
        }

        /// <summary>
        /// 画面を閉じた時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Window_SettingMaster_Closed(object sender, EventArgs e)
        {
            this.isClosed = true;
            this.cameraInformationStream.Cancel();
            // Closing the session also ends the control right if the yield has not reached the camera yet.
            this.controlRight.StartYield(this.sessionID, this.requestSettings);
            this.controlSession.CloseCameraServer(this.sessionID, this.requestSettings);
        }

        #endregion 画面操作

        #region 設定コントロールからの通知

        /// <summary>
        /// 登録の確認をして保存する
        /// </summary>
        /// <param name="saveType">登録ボタンからはtrue</param>
        private void SavePresetSetting(bool? saveType)
        {
            if (this.MsgBoxEx.Show((string)this.FindResource("Other_SaveConfirmation"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                this.Save();
            }
        }

        /// <summary>
        /// プリセット・ホームポジションのタブを選択する
        /// </summary>
        /// <param name="isActivate">画面をアクティブにするかどうか</param>
        private void SetSelectedSettingTab(bool isActivate)
        {
            this.Control_TabControl_Setting.SelectedItem = this.Control_TabItem_PresetSetting;
            if (isActivate)
            {
                this.Activate();
            }
        }

        private void SetEnableSaveButtonPresetSetting(bool isChangePreviewButton, bool isEnabled)
        {
            this.isEnabledSavePresetSetting = isEnabled;
            if (this.IsSelectedPresetSettingTab)
            {
                this.Control_Button_Save.IsEnabled = isEnabled;
            }
        }

        private void SetEnableSaveButtonTourSetting(bool isChangePreviewButton, bool isEnabled)
        {
            this.isEnabledSaveTourSetting = isEnabled;
            if (!this.IsSelectedPresetSettingTab)
            {
                this.Control_Button_Save.IsEnabled = isEnabled;
            }
        }

        private void SetPreviewFramePositionPresetSetting(PresetPTZInfo presetInfo, bool isUseZoom)
        {
            this.presetSettingPreviewInfo = presetInfo;
        }

        private void SetPreviewFramePositionTourSetting(PresetPTZInfo presetInfo, bool isUseZoom)
        {
            this.tourSettingPreviewInfo = presetInfo;
            this.isTourSettingPreviewUseZoom = isUseZoom;
        }

        private void PreviewPresetSetting()
        {
            // TabChanged reports what the screen shows: the PTZ boxes, or a fixed camera's shown info.
            this.Control_UserControl_Setting.TabChanged();
            this.PreviewCamera(this.presetSettingPreviewInfo, true);
        }

        private void PreviewTourSetting()
        {
            this.PreviewCamera(this.tourSettingPreviewInfo, this.isTourSettingPreviewUseZoom);
        }

        #endregion 設定コントロールからの通知

        #region 非公開メソッド

        /// <summary>
        /// カメラをプレビュー位置に動かす
        /// </summary>
        /// <param name="presetInfo">PTZ情報（1/100度）</param>
        /// <param name="isUseZoom">Zoom値も使用するかどうか</param>
        private void PreviewCamera(PresetPTZInfo presetInfo, bool isUseZoom)
        {
            if (presetInfo == null)
            {
                return;
            }
            // Unset values are left out, so the camera keeps its own for them.
            ControlCameraParameter param = new ControlCameraParameter();
            param.SessionID = this.sessionID;
            if (presetInfo.Pan != int.MinValue)
            {
                param.Pan = presetInfo.Pan.ToString();
            }
            if (presetInfo.Tilt != int.MinValue)
            {
                param.Tilt = presetInfo.Tilt.ToString();
            }
            if (isUseZoom && presetInfo.Zoom != int.MinValue)
            {
                param.Zoom = presetInfo.Zoom.ToString();
            }
            this.controlCamera.StartControlCamera(param, this.requestSettings);
        }

        /// <summary>
        /// 表示しているタブの設定を保存する
        /// </summary>
        private void Save()
        {
            if (this.IsSelectedPresetSettingTab)
            {
                // Null means the checks failed or the operator cancelled.
                PresetPTZInfo presetInfo = this.Control_UserControl_Setting.GetCurrentPresetInfoForSave();
                if (presetInfo != null)
                {
                    int index = this.Control_UserControl_Setting.CurrentSelectedPresetIndex;
                    this.isPresetSettingSaved = true;
                    ConnectionData.Destination modelDestination = this.connectionData.ModelDestination;
                    this.WriteSettings((index == -1)
                        ? PresetSettingKeys.GetHomeSettings(HomeInfo.Format(presetInfo))
                        : PresetSettingKeys.GetPresetSettings(index + 1, PresetInfo.Format(presetInfo, modelDestination), modelDestination));
                }
            }
            else
            {
                // The tour is taken once the camera has reported its drive counts.
                this.controlDiagnose.StartControlDiagnose(this.requestSettings);
            }
        }

        /// <summary>
        /// カメラに設定を書き込む
        /// </summary>
        /// <param name="settings">書き込み項目（name=value）</param>
        private void WriteSettings(string[] settings)
        {
            // A second Save while the first is written starts nothing.
            this.adminSet.StartAdminSet(new AdminSetParameter() { Settings = settings }, this.requestSettings);
        }

        /// <summary>
        /// 駆動回数取得完了時の処理（プリセットツアーの保存）
        /// </summary>
        private void ControlDiagnoseCompleted(ControlDiagnoseParameter controlDiagnoseParameter)
        {
            // Null means equal start and stop times, already reported by the control.
            TourInfo tourInfo = this.Control_UserControl_TourSetting.GetCurrentPresetTourInfo(controlDiagnoseParameter.PanCount, controlDiagnoseParameter.TiltCount, ref this.isCheckDurabilityAlready);
            if (tourInfo != null)
            {
                this.isPresetSettingSaved = false;
                this.WriteSettings(PresetSettingKeys.GetTourSettings(tourInfo.Format()));
            }
        }

        /// <summary>
        /// 書き込み完了時の処理
        /// </summary>
        private void AdminSetCompleted(AdminSetParameter param, string outputString)
        {
            // What was written is read again, so the controls compare later edits with what the camera holds.
            this.cameraInformation.StartCameraInformation(null, null, CameraInformation.CameraInformationType.None, -1, this.requestSettings);
        }

        /// <summary>
        /// 設定の読み込み完了時の処理
        /// </summary>
        private void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            this.Dispatcher.Invoke(new Action(() => this.SetCameraInformation(cameraInfo)));
        }

        /// <summary>
        /// セッション開始完了時の処理
        /// </summary>
        private void OpenCompleted(SessionInformation sessionInfo)
        {
            if (sessionInfo == null || this.isClosed)
            {
                return;
            }
            this.sessionID = sessionInfo.SessionID;
            this.controlRight.StartClaim(this.sessionID, this.requestSettings);
            this.StartInformationStream();
        }

        /// <summary>
        /// カメラ情報のストリームを開始する（実行中は何もしない）
        /// </summary>
        private void StartInformationStream()
        {
            // Settings of its own: the stream sets their read timeout to infinite.
            RequestSettings streamRequestSettings = new RequestSettings();
            streamRequestSettings.AuthenticMethodForCamera = this.requestSettings.AuthenticMethodForCamera;
            streamRequestSettings.AuthenticMethodForProxy = this.requestSettings.AuthenticMethodForProxy;
            this.cameraInformationStream.StartCameraInformation(this.sessionID, new string[] { "c.1" }, CameraInformation.CameraInformationType.Stream, -1, streamRequestSettings);
        }

        /// <summary>
        /// カメラ情報のストリーム受信時の処理
        /// </summary>
        private void CameraInformationStreamCompleted(CameraInformation cameraInfo)
        {
            // Each part arrives on the worker thread, which waits here until the child controls have
            // taken it on the UI thread. The last call comes after the worker has ended (the camera
            // ends a stream after its time limit), and starts the stream again.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Control_UserControl_Setting.Control_UserControl_PTZSetting.CameraInformationCompleted(cameraInfo);
                this.Control_UserControl_Setting.Control_UserControl_FixSetting.CameraInformationCompleted(cameraInfo);
                this.Control_UserControl_TourSetting.Control_UserControl_PTZTourSetting.CameraInformationCompleted(cameraInfo);
                if (!this.isClosed)
                {
                    this.StartInformationStream();
                }
            }));
        }

        /// <summary>
        /// 通信エラー時の処理
        /// </summary>
        private void CommunicationExcept(Exception exception)
        {
            this.Dispatcher.Invoke(new Action(() => this.MsgBoxEx.Show(exception.Message, MessageBoxButton.OK, MessageBoxImage.Warning)));
        }

        #endregion 非公開メソッド
    }
}
