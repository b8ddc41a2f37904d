/*
 * Edits the automatic preset tour for one camera and keeps the owning window informed through the
 * public delegates and the event. The owner calls SetPresetList to fill the preset drop-down and
 * SetPresetTourInfo to load the camera's stored tour into the tour list. It later calls TabChanged
 * to pass in a preset that is being edited elsewhere but not yet saved. Whether the camera has the
 * PTZ flag decides which detail panel is shown and which list callback runs. Every preset lookup
 * prefers that unsaved edit when the drop-down shows its index and otherwise falls back to the
 * camera array; button states and the save button are recomputed after each change, and
 * GetCurrentPresetTourInfo builds the tour to write back.
 */
using Selnevel.AdminTool.Preset.Tools;
using static Selnevel.Common.NetWork.ConnectionData;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// TourSettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TourSettingControl : UserControl
    {
        /// <summary>
        /// 最大登録数
        /// </summary>
        private const int MAXIMUM_PRESET_TOUR_ITEMS_COUNT = 20;
        /// <summary>
        /// プレビュー実行の通知。
        /// </summary>
        public SettingMasterControl.PreviewCameraDelegate DoPreview;
        /// <summary>
        /// プレビュー枠表示位置変更通知。
        /// </summary>
        public event SettingMasterControl.SetPreviewFramePositionDelegate SetPreviewFramePosition;
        /// <summary>
        /// 保存ボタンの有効化を設定するデリゲート
        /// </summary>
        public SettingMasterControl.SetEnableSaveButtonDelegate SetEnableSaveButton;
        /// <summary>
        /// プレビュー枠の表示の有無制御
        /// </summary>
        public SettingMasterControl.SetPreviewFrameStatusDelegate SetPreviewFrameStatus;

        /// <summary>
        /// 表示切替後か
        /// </summary>
        private bool isFirstVisibled;
        /// <summary>
        /// プリセット情報配列
        /// </summary>
        private PresetPTZInfo[] presetInfos;
        /// <summary>
        /// 編集プリセットツアー情報
        /// </summary>
        private TourInfo presetTourInfo;
        /// <summary>
        /// 編集中プリセット情報
        /// </summary>
        private PresetPTZInfo currentPresetInfo;
        /// <summary>
        /// 編集中プリセット情報のインデックス
        /// </summary>
        private int currentPresetSettingIndex = -1; 

        /// <summary>
        /// カメラ機種（固定／ＰＴＺ）
        /// </summary>
        private Selnevel.Common.NetWork.ConnectionData.CameraType cameraType;
        /// <summary>
        /// Any camera type whose PTZ bit is not set counts as fixed. The result decides the panel
        /// choice in the constructor and every fixed or PTZ branch below.
        /// </summary>
        private bool IsFixCamera
        {
            get { return (cameraType & Selnevel.Common.NetWork.ConnectionData.CameraType.SupportPTZ) != Selnevel.Common.NetWork.ConnectionData.CameraType.SupportPTZ; }
        }

        /// <summary>
        /// プリセットの文字列
        /// </summary>
        private string presetTitle = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TourSettingControl()
        {
            InitializeComponent();
            // Application.Current is null when no WPF application object exists, and cameraType
            // then keeps the enum's default value.
            if (Application.Current != null)
            {
                // カメラ種別を保持
                this.cameraType = ((App)Application.Current).CameraType;
            }
             // Only one detail panel is visible at a time. The tour list is also told which
             // handler to call when its selection changes, so a chosen row is loaded back into the
             // matching panel.
             if (IsFixCamera)
            {
                this.Control_UserControl_FixTourSetting.Visibility = Visibility.Visible;
                this.Control_UserControl_PTZTourSetting.Visibility = Visibility.Collapsed;
                this.Control_UserControl_TourSettingList.ChangedTourSettingList = this.ChangedFixTourSettingList;
            }
            else
            {
                this.Control_UserControl_PTZTourSetting.Visibility = Visibility.Visible;
                this.Control_UserControl_FixTourSetting.Visibility = Visibility.Collapsed;
                this.Control_UserControl_TourSettingList.ChangedTourSettingList = this.ChangedPTZTourSettingList;
            }
            // The list control gets this method as its SetButtonsStatus callback, so the up, down,
            // remove, add and edit buttons can follow its selection and item count.
            this.Control_UserControl_TourSettingList.SetButtonsStatus = this.SetPresetTourListButtonsStatus;
            // This is a format string whose {0} SetPresetList replaces with the 1-based preset
            // number.
            presetTitle = (string)this.FindResource("Other_Preset");
            // The order of these items matters, because an item's index is the AutoTour value.
            // Index 0 is the not-used choice, which disables the main panel, and SetPresetTourInfo
            // and GetCurrentPresetTourInfo map AutoTour straight to this index.
            System.Windows.Controls.ComboBoxItem noUseItem = new System.Windows.Controls.ComboBoxItem();
            noUseItem.Name = "Control_ComboBoxItem_AutoPresetTourNoUse";
            noUseItem.Content = (string)this.FindResource("Other_AutoPresetTourNoUse");
            this.Control_ComboBox_AutoPresetTour.Items.Add(noUseItem);
            System.Windows.Controls.ComboBoxItem connectedViewerItem = new System.Windows.Controls.ComboBoxItem();
            connectedViewerItem.Name = "Control_ComboBoxItem_AutoPresetTourConnectedViewer";
            connectedViewerItem.Content = (string)this.FindResource("Other_AutoPresetTourConnectedViewer");
            this.Control_ComboBox_AutoPresetTour.Items.Add(connectedViewerItem);
            System.Windows.Controls.ComboBoxItem everyTimeItem = new System.Windows.Controls.ComboBoxItem();
            everyTimeItem.Name = "Control_ComboBoxItem_AutoPresetTourEveryTime";
            everyTimeItem.Content = (string)this.FindResource("Other_AutoPresetTourEveryTime");
            this.Control_ComboBox_AutoPresetTour.Items.Add(everyTimeItem);
            // 自動プリセットツアーの「使用しない」を選択状態にする(項目の追加後: 空のリストでは選択されない)
            this.Control_ComboBox_AutoPresetTour.SelectedIndex = 0;
            // 時刻設定を時分入力にしておく
            this.Control_DateTimeEditSpinControl_StartTime.OnlyHourMinute();
            // Both time fields accept hours and minutes only, and their Hour and Minute strings
            // are later parsed as integers.
            this.Control_DateTimeEditSpinControl_StopTime.OnlyHourMinute();
        }

        /// <summary>
        /// カメラから取得したPresetリストをこのｺﾝﾄﾛｰﾙに割り当てる
        /// </summary>
        /// <param name="presetList"></param>
        public void SetPresetList(PresetPTZInfo[] presetList)
        {
            // A null list is ignored, leaving both the drop-down and the stored array as they
            // were.
            if (presetList == null)
            {
                return;
            }
            // The first call only builds the drop-down. Later calls keep the existing items and
            // just swap the array, so the new array needs the same length: ChangePresetComboBoxColor
            // colors item i from entry i.
            if (this.presetInfos == null)
            {
                // プリセット情報配列が未設定の場合はメンバ変数へのセットとドロップダウンの追加のみ処理
                this.presetInfos = presetList;
                // Numbering starts at 1, so item i-1 shows preset i. With three presets, the items
                // are named Control_ComboBoxItem_Preset_1 to _3 and titled from presetTitle with
                // 1, 2 and 3.
                for (int i = 1; i <= presetList.Length; i++)
                {
                    System.Windows.Controls.ComboBoxItem presetItem = new System.Windows.Controls.ComboBoxItem();
                    presetItem.Name = string.Format("Control_ComboBoxItem_Preset_{0}", i);
                    presetItem.Content = string.Format(presetTitle, i);
                    this.Control_ComboBox_Preset.Items.Add(presetItem);
                }
                // Selecting the first preset raises the selection handler, which sets the buttons
                // and, for fixed cameras, the preview frame.
                this.Control_ComboBox_Preset.SelectedIndex = 0;
                return;
            }
            // New camera data discards any edited preset. With index -1 and a null info, every
            // later lookup falls back to the array.
            this.presetInfos = presetList;
            // 状態初期化
            this.currentPresetSettingIndex = -1;
            this.currentPresetInfo = null;
            // リストボックスコントロールの背景色書き換え
            this.ChangePresetComboBoxColor();
            // プレビューの状態を切り替える
            if (IsFixCamera)
            {
                // The preview frame and button are refreshed because the selected index may now
                // point to different camera data.
                this.SetPreviewStatusFix();
            }
            else
            {
                this.SetPreviewStatusPTZ();
            }
            this.ChangePreviewStatus();
        }

        /// <summary>
        /// プレビュー用：ＰＴＺ機種
        /// </summary>
        private void SetPreviewStatusPTZ()
        {
            // The frame position is reported even with no selection. In that case a new
            // PresetPTZInfo with nothing copied into it is passed.
            PresetPTZInfo info = new PresetPTZInfo();
            if (this.Control_ComboBox_Preset.SelectedIndex > -1)
            {
                // 選択されているプリセットが編集中のプリセットの場合は編集情報を設定する
                if (this.Control_ComboBox_Preset.SelectedIndex == this.currentPresetSettingIndex && this.currentPresetInfo != null)
                {
                    info.Copy(this.currentPresetInfo);
                }
                else if (this.presetInfos != null && this.presetInfos.Length > this.Control_ComboBox_Preset.SelectedIndex && this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex] != null)
                {
                    info.Copy(this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex]);
                }
            }
            // SetPreviewFramePosition is an event and may have no subscribers, in which case only
            // the preview button is updated.
            if (this.SetPreviewFramePosition != null)
            {
                this.SetPreviewFramePosition(info, true    /* ＰＴＺ機種の場合Zoom値も使用 */);
            }
            // The preview button is enabled only when pan, tilt and zoom are all set. This is the
            // same test that colors the drop-down and gates the add and edit buttons.
            Control_Button_Preview.IsEnabled = IsFillPTZ(info);
        }

        /// <summary>
        /// プレビュー用：固定機種
        /// </summary>
        private void SetPreviewStatusFix()
        {
            // This follows the same steps as the PTZ version, including passing true for zoom.
            PresetPTZInfo info = new PresetPTZInfo();
            if (this.Control_ComboBox_Preset.SelectedIndex > -1)
            {
                // 選択されているプリセットが編集中のプリセットの場合は編集情報を設定する
                if (this.Control_ComboBox_Preset.SelectedIndex == this.currentPresetSettingIndex && this.currentPresetInfo != null)
                {
                    info.Copy(this.currentPresetInfo);
                }
                else if (this.presetInfos != null && this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex] != null)
                {
                    info.Copy(this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex]);
                }
            }
            if (this.SetPreviewFramePosition != null)
            {
                this.SetPreviewFramePosition(info, true);
            }
            Control_Button_Preview.IsEnabled = IsFillPTZ(info);
        }
        
        /// <summary>
        /// プリセット番号を切り替えた際の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ComboBox_Preset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ツアーリスト選択に応じたボタンの状態設定
            this.SetPresetTourListButtonsStatus();

            // プレビューの状態を切り替える
            if (IsFixCamera)
            {
                this.SetPreviewStatusFix();
                this.ChangePreviewStatus();
            }
            else
            {
                this.SetPreviewStatusPTZ();
                // For PTZ cameras, frame visibility is pushed only after TabChanged has run once,
                // so selections made while the drop-down is first filled leave the frame alone.
                // Fixed cameras push it on every change.
                if (isFirstVisibled)
                {
                    this.ChangePreviewStatus();
                }
            }
        }

        /// <summary>
        /// 一時的な値を含むツアー情報のリストボックスを色分けして表示
        /// </summary>
        private void ChangePresetComboBoxColor()
        {
            // Recolors the preset drop-down items: a preset without pan, tilt and zoom turns gray.
            // For the edited index, the unsaved edit decides instead of the camera value. Example:
            // entry 2 has Zoom int.MinValue, so item 2 is gray unless currentPresetSettingIndex is
            // 2 and the edited info is complete.
            for (int i = 0; i < presetInfos.Length; i++)
            {
                Brush foreColor = Brushes.Black;
                if (!this.IsFillPTZ(this.currentPresetSettingIndex == i ? this.currentPresetInfo : this.presetInfos[i]))
                {
                    foreColor = Brushes.Gray;
                }
                System.Windows.Controls.ComboBoxItem presetItem = (System.Windows.Controls.ComboBoxItem)this.Control_ComboBox_Preset.Items[i];
                presetItem.Foreground = foreColor;
            }
        }

        /// <summary>
        /// フレームと赤枠を表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Preview_Click(object sender, RoutedEventArgs e)
        {
            // The owning window performs the preview. This control only raises the request, and
            // only when a handler is attached.
            if (this.DoPreview != null)
            {
                this.DoPreview();
            }
        }

        /// <summary>
        /// カメラから取得したTourInfoをコントロールに割り当てる
        /// </summary>
        /// <param name="tourInfo"></param>
        public void SetPresetTourInfo(TourInfo tourInfo)
        {
            // A null tour leaves the panel unchanged and does not set presetTourInfo, so the save
            // button keeps reporting no change.
            if (tourInfo == null)
            {
                return;
            }
            // An out-of-range AutoTour falls back to not used. With three items, AutoTour 2
            // selects index 2 and AutoTour 5 selects index 0.
            this.Control_ComboBox_AutoPresetTour.SelectedIndex = this.Control_ComboBox_AutoPresetTour.Items.Count > tourInfo.AutoTour ? tourInfo.AutoTour : 0;
            this.Control_CheckBox_SetupTimes.IsChecked = tourInfo.IsSetupTourTimes;
            // Values are shown with two digits, for example 7 becomes 07.
            // IsInputEffectiveValueAndModificationSetting parses them back to compare.
            this.Control_DateTimeEditSpinControl_StartTime.Hour = string.Format("{0:00}", tourInfo.StartHour);
            this.Control_DateTimeEditSpinControl_StartTime.Minute = string.Format("{0:00}", tourInfo.StartMinute);
            this.Control_DateTimeEditSpinControl_StopTime.Hour = string.Format("{0:00}", tourInfo.StopHour);
            this.Control_DateTimeEditSpinControl_StopTime.Minute = string.Format("{0:00}", tourInfo.StopMinute);
            System.Collections.Generic.List<TourMember> tourInfoList = new System.Collections.Generic.List<TourMember>();
            if (tourInfo.TourSchedule != null)
            {
                for (int i = 0; i < tourInfo.TourSchedule.Length; i++)
                {
                    if (tourInfo.TourSchedule[i] != null)
                    {
                        // リストボックスのインデックスにプリセット番号が入っているのでここでリストボックスのインデックスの ID に変換するために -1
                        int comboBoxIndex = tourInfo.TourSchedule[i].PresetNumber - 1;
                        // An entry is kept only when an item exists for its number and that item
                        // has a non-empty title. With 20 items, preset number 25 gives index 24
                        // and is dropped.
                        if (this.Control_ComboBox_Preset.Items.Count > comboBoxIndex &&
                            this.Control_ComboBox_Preset.Items[comboBoxIndex] != null &&
                            ((ComboBoxItem)this.Control_ComboBox_Preset.Items[comboBoxIndex]).Content.ToString().Length > 0)
                        {
                            // The entry's name is taken from the drop-down title, not from the
                            // camera data, so the list shows the same text as the drop-down.
                            if (IsFixCamera)
                            {
                                // 固定カメラはパン・チルト・ズームスピードの設定はないのでスピードまわりはセットしない
                                TourMember member = new TourMember()
                                {
                                    PresetNumber = tourInfo.TourSchedule[i].PresetNumber,
                                    PresetName = ((ComboBoxItem)this.Control_ComboBox_Preset.Items[comboBoxIndex]).Content.ToString(),
                                    PauseTimeFix = tourInfo.TourSchedule[i].PauseTimeFix,
                                };
                                tourInfoList.Add(member);
                            }
                            else
                            {
                                int panTiltSpeedValue = tourInfo.TourSchedule[i].PanTiltSpeed;                   // パン・チルトスピード値
                                int zoomSpeedValue = tourInfo.TourSchedule[i].ZoomSpeed;                         // ズームスピード値
                                // A PTZ entry is kept only when both speeds pass the detail
                                // panel's validation. The speed strings shown in the list come
                                // from that same panel.
                                if (this.Control_UserControl_PTZTourSetting.IsValidPanTiltSpeed(panTiltSpeedValue) && this.Control_UserControl_PTZTourSetting.IsValidZoomSpeed(zoomSpeedValue))
                                {
                                    // 有効なスピード値でない時は無視する
                                    TourMember member = new TourMember()
                                    {
                                        PresetNumber = tourInfo.TourSchedule[i].PresetNumber,
                                        PresetName = ((ComboBoxItem)this.Control_ComboBox_Preset.Items[comboBoxIndex]).Content.ToString(),
                                        PanTiltSpeed = tourInfo.TourSchedule[i].PanTiltSpeed,
                                        PanTiltSpeedString = this.Control_UserControl_PTZTourSetting.GetPanTiltSpeedString(panTiltSpeedValue),
                                        ZoomSpeed = tourInfo.TourSchedule[i].ZoomSpeed,
                                        ZoomSpeedString = this.Control_UserControl_PTZTourSetting.GetZoomSpeedString(zoomSpeedValue),
                                        PauseTimePTZ = tourInfo.TourSchedule[i].PauseTimePTZ,
                                    };
                                    tourInfoList.Add(member);
                                }
                            }
                        }
                    }
                }
            }
            // ツアー情報リストボックスの設定
            this.Control_UserControl_TourSettingList.SetTourInfo(tourInfoList);
            // This is stored only after the list is rebuilt, and becomes the baseline that
            // IsInputEffectiveValueAndModificationSetting compares the screen against.
            this.presetTourInfo = tourInfo;
            // ツアーリスト選択に応じたボタンの状態設定
            this.SetPresetTourListButtonsStatus();
        }

        /// <summary>
        /// プリセットリストのボタンの状態を設定する
        /// </summary>
        private void SetPresetTourListButtonsStatus()
        {
            // 上下ボタンの状態
            this.Control_Button_Up.IsEnabled = this.Control_UserControl_TourSettingList.SelectedIndex > 0;
            // Up just needs a row above, so index 0 and -1 disable it. Down needs a selection that
            // is not the last row: with three rows, row 2 disables it and row 1 enables it.
            this.Control_Button_Down.IsEnabled = this.Control_UserControl_TourSettingList.SelectedIndex > -1 && (this.Control_UserControl_TourSettingList.SelectedIndex != this.Control_UserControl_TourSettingList.ItemsCount - 1);
            // 削除ボタンの状態
            this.Control_Button_Remove.IsEnabled = this.Control_UserControl_TourSettingList.ItemsCount > 0 && this.Control_UserControl_TourSettingList.SelectedIndex > -1;
            // 追加ボタンの状態
            this.SetAddButtonStatus();
            // 変更ボタンの状態
            this.SetEditButtonStatus();
            // 保存ボタンの状態
            this.SetSaveButtonStatus();
        }

        /// <summary>
        /// プリセットリストの上へボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Up_Click(object sender, RoutedEventArgs e)
        {
            // Moving, removing, adding and editing all act on the list control itself. This
            // control only forwards the clicks.
            this.Control_UserControl_TourSettingList.ClickButtonUp();
        }

        /// <summary>
        /// プリセットリストの下へボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Down_Click(object sender, RoutedEventArgs e)
        {
            this.Control_UserControl_TourSettingList.ClickButtonDown();
        }
                
        /// <summary>
        /// プリセットリストの削除ボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Remove_Click(object sender, RoutedEventArgs e)
        {
            this.Control_UserControl_TourSettingList.ClickButtonRemove();
        }

        /// <summary>
        /// 追加ボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Add_Click(object sender, RoutedEventArgs e)
        {
            // 追加直前の最新状態を取得
            TourMember member = this.GetCurrentPresetTourMemberSetting();
            // A null member means the selection or a detail value is missing, and nothing is
            // added. This handler does not check the 20-item limit; SetAddButtonStatus enforces it
            // by disabling the button.
            if (member != null)
            {
                this.Control_UserControl_TourSettingList.ClickButtonAdd(member);
            }
        }

        /// <summary>
        /// 変更ボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Edit_Click(object sender, RoutedEventArgs e)
        {
            // Edit replaces the selected list row with the values currently in the editor, and
            // does nothing when no row is selected.
            if (this.Control_UserControl_TourSettingList.SelectedIndex > -1)
            {
                TourMember member = this.GetCurrentPresetTourMemberSetting();
                if (member != null)
                {
                    this.Control_UserControl_TourSettingList.ClickButtonEdit(member);
                }
            }
        }

        /// <summary>
        /// 現在のPresetTourMember情報取得
        /// </summary>
        /// <returns></returns>
        private TourMember GetCurrentPresetTourMemberSetting()
        {
            // A detail panel value of -1 marks a field with no usable value, and any such field
            // makes the method return null. PresetNumber is the drop-down index plus one, so the
            // third item gives preset 3, and PresetName is the drop-down's visible text.
            if (IsFixCamera)
            {
                // 固定機種の場合PTZではなく一時停止時間フィールドだけチェック
                if (this.Control_ComboBox_Preset.SelectedIndex > -1 &&
                    this.Control_UserControl_FixTourSetting.PauseTime > -1)
                {
                    return new TourMember()
                    {
                        PresetName = this.Control_ComboBox_Preset.Text,
                        PresetNumber = this.Control_ComboBox_Preset.SelectedIndex + 1,
                        PauseTimeFix = this.Control_UserControl_FixTourSetting.PauseTime,
                    };
                }
            }
            else if (this.Control_ComboBox_Preset.SelectedIndex > -1 &&
                this.Control_UserControl_PTZTourSetting.PanTiltSpeed > -1 &&
                this.Control_UserControl_PTZTourSetting.ZoomSpeed > -1 &&
                this.Control_UserControl_PTZTourSetting.PauseTime > -1)
            {
                //ComboBoxを見てTourSchedule設定をする
                return new TourMember()
                {
                    PresetName = this.Control_ComboBox_Preset.Text,
                    PresetNumber = this.Control_ComboBox_Preset.SelectedIndex + 1,
                    PanTiltSpeedString = this.Control_UserControl_PTZTourSetting.PanTiltSpeedString,
                    PanTiltSpeed = this.Control_UserControl_PTZTourSetting.PanTiltSpeed,
                    ZoomSpeedString = this.Control_UserControl_PTZTourSetting.ZoomSpeedString,
                    ZoomSpeed = this.Control_UserControl_PTZTourSetting.ZoomSpeed,
                    PauseTimePTZ = this.Control_UserControl_PTZTourSetting.PauseTime,
                };
            }
            return null;
        }        

        /// <summary>
        /// 自動プリセットツアー選択変更時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ComboBox_AutoPresetTour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 自動プリセットツアーの選択に応じた他の設定項目の有効・無効
            this.Control_StackPanel_PresetSettingMain.IsEnabled = this.Control_ComboBox_AutoPresetTour.SelectedIndex != 0;
            // ツアーリスト選択に応じたボタンの状態設定
            this.SetPresetTourListButtonsStatus();
        }

        /// <summary>
        /// 時間設定チェックボックスの変更時に保存ボタンの状態を変更する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_CheckBox_SetupTimes_Checked(object sender, RoutedEventArgs e)
        {
            // 保存ボタンの状態
            this.SetSaveButtonStatus();
        }

        /// <summary>
        /// 時間設定時刻の変更時に保存ボタンの状態を変更する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_DateTimeEditSpinControl_StartStopTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 保存ボタンの状態
            this.SetSaveButtonStatus();
        }

        /// <summary>
        /// プレビュー用の Pan 値 Tilt 値 Zoom 値を返す
        /// </summary>
        /// <returns>プレビュー用の Pan 値 Tilt 値 Zoom 値</returns>
        public PresetPTZInfo GetCurrentPresetInfo()
        {
            // Returns the edited preset when the selected index is the edited one, even if that
            // info is null. Otherwise it returns the camera entry, and it returns null with no
            // selection or an index past the array.
            if (this.Control_ComboBox_Preset.SelectedIndex > -1)
            {
                if (this.Control_ComboBox_Preset.SelectedIndex == this.currentPresetSettingIndex)
                {
                    return this.currentPresetInfo;
                }
                if (this.presetInfos != null && this.presetInfos.Length > this.Control_ComboBox_Preset.SelectedIndex)
                {
                    return this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// 追加ボタンの状態
        /// </summary>
        private void SetAddButtonStatus()
        {
            // Adding stops at 20 entries. Below that, Add is enabled only when the selected
            // preset, edited or from the camera, has pan, tilt and zoom. With no selection and no
            // edited preset both indexes are -1, so the null edited info is tested and Add stays
            // disabled.
            if (this.Control_UserControl_TourSettingList.ItemsCount < MAXIMUM_PRESET_TOUR_ITEMS_COUNT)
            {
                this.Control_Button_Add.IsEnabled = IsFillPTZ((this.Control_ComboBox_Preset.SelectedIndex == currentPresetSettingIndex) ? currentPresetInfo : presetInfos[this.Control_ComboBox_Preset.SelectedIndex]);
            }
            else
            {
                this.Control_Button_Add.IsEnabled = false;
            }
        }

        /// <summary>
        /// 変更ボタンの状態
        /// </summary>
        private void SetEditButtonStatus()
        {
            // Edit also needs a selected row in the tour list, and then applies the same
            // completeness test as Add.
            if (this.Control_UserControl_TourSettingList.SelectedIndex > -1)
            {
                this.Control_Button_Edit.IsEnabled = IsFillPTZ((this.Control_ComboBox_Preset.SelectedIndex == currentPresetSettingIndex) ? currentPresetInfo : presetInfos[this.Control_ComboBox_Preset.SelectedIndex]);
            }
            else
            {
                this.Control_Button_Edit.IsEnabled = false;
            }
        }

        /// <summary>
        /// 保存ボタンの状態
        /// </summary>
        private void SetSaveButtonStatus()
        {
            // Without an attached handler the computed state is not reported anywhere.
            if (this.SetEnableSaveButton != null)
            {
                this.SetEnableSaveButton(
                    false,                                                                                // プレビューボタンの変更なし
                    this.IsInputEffectiveValueAndModificationSetting()                                          // 保存ボタンはツアー情報の変更有無
                    );
            }
        }

        /// <summary>
        /// このウィンドウに入力されているプリセットツアー情報が保存値からの修正をしているかのチェック
        /// </summary>
        /// <returns>修正している場合は true</returns>
        private bool IsInputEffectiveValueAndModificationSetting()
        {
            // Before SetPresetTourInfo has stored a baseline, nothing counts as modified, so the
            // save button stays disabled.
            if (this.presetTourInfo != null)
            {
                if (this.presetTourInfo.AutoTour != this.Control_ComboBox_AutoPresetTour.SelectedIndex)
                {
                    return true;
                }
                if (this.Control_CheckBox_SetupTimes.IsChecked != this.presetTourInfo.IsSetupTourTimes)
                {
                    return true;
                }
                int timeValue = 0;
                // TryParse sets the value to 0 when the text is not a number. An empty hour field
                // therefore matches a stored hour of 0 and is not seen as a change.
                int.TryParse(this.Control_DateTimeEditSpinControl_StartTime.Hour, out timeValue);
                if (this.presetTourInfo.StartHour != timeValue)
                {
                    return true;
                }
                int.TryParse(this.Control_DateTimeEditSpinControl_StartTime.Minute, out timeValue);
                if (this.presetTourInfo.StartMinute != timeValue)
                {
                    return true;
                }
                int.TryParse(this.Control_DateTimeEditSpinControl_StopTime.Hour, out timeValue);
                if (this.presetTourInfo.StopHour != timeValue)
                {
                    return true;
                }
                int.TryParse(this.Control_DateTimeEditSpinControl_StopTime.Minute, out timeValue);
                if (this.presetTourInfo.StopMinute != timeValue)
                {
                    return true;
                }
                // A null stored schedule counts the same as an empty list. A different count is a
                // change, and only equal counts go on to the row-by-row comparison in the list
                // control.
                if (this.presetTourInfo.TourSchedule == null)
                {
                    if (this.Control_UserControl_TourSettingList.ItemsCount > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (presetTourInfo.TourSchedule.Length != this.Control_UserControl_TourSettingList.ItemsCount)
                    {
                        return true;
                    }
                    return this.Control_UserControl_TourSettingList.IsModificationSetting(this.presetTourInfo);
                }
            }
            return false;
        }

        /// <summary>
        /// カメラ設定用現在情報
        /// </summary>
        /// <param name="panDriveCount">パン駆動回数</param>
        /// <param name="tiltDriveCount">チルト駆動回数</param>
        /// <param name="isCheckDurabilityAlready">耐久性チェック済みかどうか</param>
        /// <returns>時刻設定の開始時刻と終了時刻が同じ場合は null</returns>
        public TourInfo GetCurrentPresetTourInfo(int panDriveCount, int tiltDriveCount, ref bool isCheckDurabilityAlready)
        {
            TourInfo tourInfo = new TourInfo();

            // プリセットツアー
            tourInfo.AutoTour = this.Control_ComboBox_AutoPresetTour.SelectedIndex;                                                 // 自動プリセットツアー
            // IsChecked.Value and int.Parse need a two-state check box and numeric hour and minute
            // text. Otherwise these lines throw instead of returning null.
            tourInfo.IsSetupTourTimes = this.Control_CheckBox_SetupTimes.IsChecked.Value;                                           // 時刻
            tourInfo.StartHour = int.Parse(this.Control_DateTimeEditSpinControl_StartTime.Hour);                                    // 開始時刻（時）
            tourInfo.StartMinute = int.Parse(this.Control_DateTimeEditSpinControl_StartTime.Minute);                                // 開始時刻（分）
            tourInfo.StopHour = int.Parse(this.Control_DateTimeEditSpinControl_StopTime.Hour);                                      // 終了時刻（時）
            tourInfo.StopMinute = int.Parse(this.Control_DateTimeEditSpinControl_StopTime.Minute);                                  // 終了時刻（分）
            // プリセット情報を取得して TourInfoScheduleを更新
            tourInfo.TourSchedule = this.Control_UserControl_TourSettingList.GetCurrentPresetTourInfo();                            // プリセットツアー情報
            // With times enabled, equal start and stop such as 09:30 to 09:30 show a warning and
            // return null, so the caller gets no tour. With times disabled, equal values are
            // accepted.
            if (tourInfo.IsSetupTourTimes && tourInfo.StartHour == tourInfo.StopHour && tourInfo.StartMinute == tourInfo.StopMinute)
            {
                PresetMessageBox.ShowMessage(
                    ((App)Application.Current).MsgBoxEx,
                    PresetMessageBox.MessageCode.Warning_InvalidPresetSettings,
                    (string)Application.Current.FindResource("Other_SameTourTimeStatusMessage")
                );
                return null;
            }
            return tourInfo;
        }

        /// <summary>
        /// プリセット設定タブの選択項目変更
        /// </summary>
        /// <param name="presetSettingIndex">選択したタブ</param>
        /// <param name="presetInfo">選択前に使用していたプリセット情報</param>
        public void TabChanged(int presetSettingIndex, PresetPTZInfo presetInfo)
        {
            // Marks that a tab switch has happened. From then on, PTZ preset selection changes
            // also update the frame visibility.
            isFirstVisibled = true;
            // プリセットコンボボックスリストの中でタブと選択中リスト項目のインデックスも含めてプリセット情報クラスを差し替える
            this.currentPresetSettingIndex = presetSettingIndex;                                                                    // 現在のリストの何番目にいたか
            this.currentPresetInfo = presetInfo;                                                                                    // 現在リストが持っている情報

            // リストボックスコントロールの背景色書き換え
            this.ChangePresetComboBoxColor();
            // プリセットツアーリスト選択に応じたボタンの状態設定
            this.SetPresetTourListButtonsStatus();
            // フレームサイズ反映
            if (IsFixCamera)
            {
                this.SetPreviewStatusFix();
            }
            else
            {
                this.SetPreviewStatusPTZ();
            }
            this.ChangePreviewStatus();
        }

        /// <summary>
        /// プレビュー枠の表示切替
        /// </summary>
        private void ChangePreviewStatus()
        {
            bool isVisible = false;
            // The frame is shown only when the selected preset, or its unsaved edit, has pan, tilt
            // and zoom. The result is passed to the owning window, which draws the frame.
            if (this.IsFillPTZ((this.currentPresetSettingIndex == this.Control_ComboBox_Preset.SelectedIndex) ? this.currentPresetInfo : this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex]))
            {
                isVisible = true;
            }
            if (this.SetPreviewFrameStatus != null)
            {
                this.SetPreviewFrameStatus(isVisible);
            }
        }

        /// <summary>
        /// リスト項目選択変更（ＰＴＺ）
        /// </summary>
        private void ChangedPTZTourSettingList()
        {
            // Loads the selected list row back into the editor. When the drop-down index actually
            // changes, its selection handler runs at once, so buttons and preview are refreshed
            // before the speed and pause values are copied.
            if (this.Control_UserControl_TourSettingList.SelectedIndex != -1)
            {
                this.Control_ComboBox_Preset.SelectedIndex = this.Control_UserControl_TourSettingList.PresetIndex;
                this.Control_UserControl_PTZTourSetting.PanTiltSpeed = this.Control_UserControl_TourSettingList.PanTiltSpeed;
                this.Control_UserControl_PTZTourSetting.ZoomSpeed = this.Control_UserControl_TourSettingList.ZoomSpeed;
                this.Control_UserControl_PTZTourSetting.PauseTime = this.Control_UserControl_TourSettingList.PauseTime;
            }
            // プレビュー枠の表示切替
            this.ChangePreviewStatus();
        }

        /// <summary>
        /// リスト項目選択変更（固定）
        /// </summary>
        private void ChangedFixTourSettingList()
        {
            // Fixed cameras copy only the pause time, because their detail panel has no speeds.
            if (this.Control_UserControl_TourSettingList.SelectedIndex != -1)
            {
                this.Control_ComboBox_Preset.SelectedIndex = this.Control_UserControl_TourSettingList.PresetIndex;
                this.Control_UserControl_FixTourSetting.PauseTime = this.Control_UserControl_TourSettingList.PauseTime;
            }
            // プレビュー枠の表示切替
            this.ChangePreviewStatus();
        }

        /// <summary>
        /// PresetPTZInfo に TourMember クラスに要求している値がセットされているかどうか
        /// </summary>
        /// <param name="info">情報</param>
        /// <returns>要求値が設定されている場合 true</returns>
        private bool IsFillPTZ(PresetPTZInfo info)
        {
            // int.MinValue marks an unset coordinate, and a null info or any unset one of pan,
            // tilt or zoom makes the preset incomplete. Example: Pan 100, Tilt 50 and Zoom
            // int.MinValue give false.
            return info != null && info.Pan != int.MinValue && info.Tilt != int.MinValue && info.Zoom != int.MinValue;
        }
    }
}
