/*
 * Edits one slot at a time out of a list of camera presets plus one home position, and hands the
 * result to a parent through delegates. The slot list comes in through SetPresetList, and the
 * combo box index picks either a preset or, at the last index, the home position. The selected
 * slot's values are copied into the info object owned by the visible child control, which is the
 * fixed or the PTZ one depending on the camera type. Every edit re-runs the change and validity
 * checks that enable the save and preview buttons. Registering or saving first runs the
 * duplicate-name and range checks, which may show a dialog.
 */
using System.Windows;
using System.Windows.Controls;

using Selnevel.AdminTool.Preset.Tools;

using Selnevel.Common.Control;
using Selnevel.Common.Tools;
using static Selnevel.Common.NetWork.ConnectionData;
using Selnevel.AdminTool.Preset;

namespace Selnevel.AdminTool.Preset
{
    public partial class SettingControl : UserControl
    {
        #region 定義

        #region 定数

        /// <summary> Homeポジション パン初期値 </summary>
        private const int DEF_HOME_PAN = 0;
        /// <summary> Homeポジション チルト初期値 </summary>
        private const int DEF_HOME_TILT = -4500;
        #endregion 定数

        #region 公開変数

        /// <summary> プリセットのパラメータ設定に保存を依頼する際に使用するデリゲート </summary>
        public SavePresetSettingDelegate SavePresetSetting;
        /// <summary> プレビュー時に使用するデリゲート </summary>
        public SettingMasterControl.PreviewCameraDelegate DoPreview;
        /// <summary> タブの選択状態を変更する際に使用するデリゲート </summary>
        public SettingMasterControl.SetSelectedSettingTabDelegate SetSelectedSettingTab;
        /// <summary> 保存ボタンの操作有効状態を変更する際に使用するデリゲート </summary>
        public SettingMasterControl.SetEnableSaveButtonDelegate SetEnableSaveButton;

        #endregion 公開変数

        #region プロパティ
        /// <summary>
        /// プレビュー時に投影範囲外枠設定を行う際に使用するイベント
        /// </summary>
        public event SettingMasterControl.SetPreviewFramePositionDelegate SetPreviewFramePosition;

        /// <summary>
        /// 固定カメラならtrue
        /// </summary>
        private bool IsFixCamera
        {
            get
            {
                // Any camera type without the PTZ flag counts as fixed, and this includes the
                // default value left when no Application object exists.
                return ((cameraType & CameraType.SupportPTZ) == CameraType.SupportPTZ) ? false : true;
            }
        }

        /// <summary>
        /// プリセット情報
        /// </summary>
        public PresetPTZInfo[] PresetInfos
        {
            get
            {
                return presetInfos;
            }
        }

        /// <summary>
        /// 現在選択されているプリセット番号のインデックス
        /// </summary>
        public int CurrentSelectedPresetIndex
        {
            get
            {
                // The combo box holds one item per preset followed by the home item, so the index
                // equal to the preset count means home. With 8 presets, index 8 returns -1 and
                // indices 0 to 7 are returned as they are.
                if (presetInfos != null && currentPresetComboboxIndex == presetInfos.Length)
                {
                    return -1;
                }
                return currentPresetComboboxIndex;
            }
        }

        /// <summary>
        /// 現在選択されているプリセット情報
        /// </summary>
        private PresetPTZInfo CurrentPresetPTZInfo
        {
            get
            {
                // The info object belongs to whichever child control is shown, so reads and writes
                // always reach that control's copy.
                return (IsFixCamera) ? Control_UserControl_FixSetting.CurrentPresetPTZInfo : Control_UserControl_PTZSetting.CurrentPresetPTZInfo;
            }
            set
            {
                if (IsFixCamera)
                {
                    Control_UserControl_FixSetting.CurrentPresetPTZInfo = value;
                }
                else
                {
                    Control_UserControl_PTZSetting.CurrentPresetPTZInfo = value;
                }
            }
        }

        /// <summary>
        /// プリセットもしくはホームポジション設定のタブが選択されているかどうか
        /// </summary>
        public bool IsSelectedPresetOrHomePosition
        {
            get
            {
                return IsSelectedPreset || IsSelectedHomePosition;
            }
        }

        /// <summary>
        /// プリセット設定のタブが選択されているかどうか
        /// </summary>
        private bool IsSelectedPreset
        {
            get
            {
                // A preset slot is selected when an index is set, the child holds an info object
                // and the index is not the home index.
                return (currentPresetComboboxIndex != -1 && CurrentPresetPTZInfo != null && CurrentSelectedPresetIndex != -1);
            }
        }

        /// <summary>
        /// ホームポジション設定のタブが選択されているかどうか
        /// </summary>
        private bool IsSelectedHomePosition
        {
            get
            {
                return (currentPresetComboboxIndex != -1 && CurrentPresetPTZInfo != null && CurrentSelectedPresetIndex == -1);
            }
        }

        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// PTZ値を設定する
        /// </summary>
        /// <param name="info">設定するPTZ情報</param>
        public void SetPTZValue(PresetPTZInfo info)
        {
            // For a fixed camera, pan, tilt and zoom are also written into the shared info object
            // before the child refreshes its display. The PTZ child handles the whole update
            // itself.
            if (IsFixCamera)
            {
                CurrentPresetPTZInfo.Pan = info.Pan;
                CurrentPresetPTZInfo.Tilt = info.Tilt;
                CurrentPresetPTZInfo.Zoom = info.Zoom;
                Control_UserControl_FixSetting.SetPTZValue(info);
            }
            else
            {
                Control_UserControl_PTZSetting.SetPTZValue(info);
            }
        }
        #endregion 公開メソッド

        #region デリゲート
        /// <summary>
        /// A value of true is passed from the register button to ask the parent to save.
        /// </summary>
        public delegate void SavePresetSettingDelegate(bool? saveType);
        public delegate void SetPTZValueDelegate(PresetPTZInfo ptzInfo);
        /// <summary>
        /// SetStatusByCurrentPresetInfo and SetSaveButtonAndPreviewButtonStatus match these two
        /// signatures and are handed to the child controls in the constructor.
        /// </summary>
        public delegate void SetCurrentPresetInfoDelegate(bool isSetPresetName);
        public delegate void SetButtonStatusDelegate();
        #endregion デリゲート

        /// <summary>
        /// Both titles are loaded from resources at the end of the constructor. The preset title is
        /// used as a format string that takes the 1-based slot number.
        /// </summary>
        private string presetTitle = string.Empty;
        private string homePositionTitle = string.Empty;

        /// <summary>
        /// The slot data stays null until the first SetPresetList call, and that first call also
        /// builds the combo box items.
        /// </summary>
        private PresetPTZInfo[] presetInfos;
        private PresetHomeInfo homeInfo;
        /// <summary>
        /// A value of -1 means nothing is selected yet. Values 0 to Length-1 are preset slots and
        /// Length is the home position.
        /// </summary>
        private int currentPresetComboboxIndex = -1;

        private CameraType cameraType;

        #endregion 定義

        #region 初期化処理
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingControl()
        {
            // This must run first because every later step reads named controls from the XAML.
            this.InitializeComponent();

            // 接続カメラの情報を取得
            if (System.Windows.Application.Current != null)
            {
                this.cameraType = ((App)System.Windows.Application.Current).CameraType;
            }

            // 固定カメラとPTZカメラで表示するコントロールを切り替える
            if (IsFixCamera)
            {
                // Only the visible child gets these callbacks, so edits made inside it refresh the
                // name fields, the preview frame and the buttons here.
                Control_UserControl_FixSetting.SetCurrentPresetInfo = SetStatusByCurrentPresetInfo;
                Control_UserControl_FixSetting.SetButtonStatus = SetSaveButtonAndPreviewButtonStatus;
                Control_UserControl_FixSetting.Visibility = Visibility.Visible;
                Control_UserControl_PTZSetting.Visibility = Visibility.Collapsed;
            }
            else
            {
                Control_UserControl_PTZSetting.SetCurrentPresetInfo = SetStatusByCurrentPresetInfo;
                Control_UserControl_PTZSetting.SetButtonStatus = SetSaveButtonAndPreviewButtonStatus;
                Control_UserControl_PTZSetting.Visibility = Visibility.Visible;
                Control_UserControl_FixSetting.Visibility = Visibility.Collapsed;
            }

            // English is the fallback. The empty catch keeps it if the UI culture cannot be read.
            string lang = ViewLanguage.EN;
            try
            {
                lang = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            }
            catch
            { }

            // The multilingual name row is shown only for the global destination with a language
            // that IsGlobalModelTwoLetterExceptEN accepts. It is collapsed in every other case.
            if (new Selnevel.Common.NetWork.ConnectionData().ModelDestination == Destination.Global)
            {
                // 表示言語に応じて、入力項目の表示を切り替える
                if (!ViewLanguage.IsGlobalModelTwoLetterExceptEN(lang))
                {
                    Control_StackPanel_PresetNameMLGroup.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                Control_StackPanel_PresetNameMLGroup.Visibility = Visibility.Collapsed;
            }

            // プリセットNo.とホームポジションのコンボボックスの表示文言を設定する
            presetTitle = (string)FindResource("Other_Preset");
            homePositionTitle = (string)FindResource("Other_HomePosition");
        }
        #endregion 初期化処理

        #region 画面操作
        /// <summary>
        /// プリセットとホームポジションのコンボボックス選択時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ComboBox_Preset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This also stops the nested event that is raised when a cancelled change puts the old
            // index back, because that index already matches.
            if (Control_ComboBox_Preset.SelectedIndex == currentPresetComboboxIndex)
            {
                return;
            }

            if (IsSelectedPresetOrHomePosition)
            {
                // The stored data for the slot being left is compared with what is on screen.
                PTZInfo info = (IsSelectedPreset) ? presetInfos[currentPresetComboboxIndex] : (PTZInfo)homeInfo;
                if (!IsEqualValue(info))
                {
                    // If the operator cancels, the previous selection is restored and the edited
                    // values stay on screen.
                    if (PresetMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Information_PresetSettingChanged, Control_ComboBox_Preset.Text) == MessageBoxResult.Cancel)
                    {
                        Control_ComboBox_Preset.SelectedIndex = currentPresetComboboxIndex;
                        return;
                    }
                }
            }

            // The new index must be stored before the copy, because IsSelectedPreset and
            // CurrentSelectedPresetIndex read it.
            currentPresetComboboxIndex = Control_ComboBox_Preset.SelectedIndex;

            // Any index at or above the preset count loads the home position. Copy fills the
            // child's existing object in place instead of swapping it.
            CurrentPresetPTZInfo.Copy((currentPresetComboboxIndex >= presetInfos.Length) ? (PTZInfo)homeInfo : presetInfos[currentPresetComboboxIndex]);

            //PresetNameは通常のPresetが変更された場合のみ更新
            SetStatusByCurrentPresetInfo(true);

            SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// 登録ボタン押下時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Regist_Click(object sender, RoutedEventArgs e)
        {
            // Without a save delegate the button does nothing.
            if (SavePresetSetting != null)
            {
                // プリセットの場合
                if (IsSelectedPreset)
                {
                    // プリセット名が未入力ならデフォルトのプリセット番号を使用する
                    if (string.IsNullOrEmpty(Control_CommonControl_PresetNameTextBox.Text))
                    {
                        // The default name is the 1-based slot number, increased until no other
                        // slot uses it. Editing slot index 2 gives "3". If index 3 is named "3"
                        // and index 4 is named "4", the name moves to "4", then to "5", and "5" is
                        // used.
                        string tmpPresetName = (currentPresetComboboxIndex + 1).ToString();
                        int i = 0;
                        // The scan stops at the first null entry, so slots after it are not
                        // compared.
                        while (i < presetInfos.Length && presetInfos[i] != null)
                        {
                            // 現在編集中のプリセットを除外し、プリセットと登録したいプリセット名が同一ならココを通過する。
                            if ((i != currentPresetComboboxIndex) && (tmpPresetName == presetInfos[i].PresetName))
                            {
                                //　登録したいプリセット番号が連続して存在していたら、番号を１つ増やして、再度判定を行う。
                                tmpPresetName = (int.Parse(tmpPresetName) + 1).ToString();
                                // The scan restarts at 0 because the new candidate may match a
                                // slot that was already passed.
                                i = 0;
                            }
                            else
                            {
                                i++;
                            }
                        }
                        Control_CommonControl_PresetNameTextBox.Text = tmpPresetName;
                       
                    }
                    // Only presets are flagged as applied here. The camera's current values are
                    // then pulled in, the checks run, and the save delegate is called only if they
                    // pass. On failure the checks have already shown their own warning.
                    CurrentPresetPTZInfo.IsApply = true;
                }

                // サムネイルに保存する現在の設定を取得する
                SetCameraSettingToPreset();

                // 入力チェック完了
                if (IsInputOK())
                {
                    // 保存確認ダイアログを表示する
                    SavePresetSetting(true);
                }
            }
        }

        /// <summary>
        /// プリセット名テキストボックスに対する入力された場合のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_CommonControl_PresetNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The buttons are re-evaluated on every keystroke, since a name alone can count as a
            // change.
            SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// プリセット名_多言語テキストボックスに対する入力された場合のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_TextBox_PresetNameML_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// プレビューボタン押下時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Preview_Click(object sender, RoutedEventArgs e)
        {
            // Preview runs only when a preset or the home position is selected, and the parent
            // supplies the preview action.
            if (DoPreview != null && IsSelectedPresetOrHomePosition)
            {
                this.DoPreview();
            }
        }

        /// <summary>
        /// プリセットを削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_DeletePresetSetting_Click(object sender, RoutedEventArgs e)
        {
            // プリセット情報を初期化
            CurrentPresetPTZInfo = new PresetPTZInfo();

            // ホームポジションに対して削除を行った場合
            if (IsSelectedHomePosition)
            {
                // プリセット名が項目名のデフォルト値になる
                CurrentPresetPTZInfo.IsApply = true;
            }

            // 現在設定値を表示する
            SetStatusByCurrentPresetInfo(true);

            // A fresh info object replaces the child's copy. Home stays selected because that test
            // only needs the index and a non-null object. When home is cleared it is marked
            // applied, and the blank values are then shown with the names cleared.
            SetSaveButtonAndPreviewButtonStatus();
        }
        #endregion 画面操作

        #region 公開メソッド
        /// <summary>
        /// カメラから受け取ったPTZ値とプリセット名を画面に表示する
        /// </summary>
        /// <param name="presetList">プリセットリスト</param>
        /// <param name="homePos">ホームポジション座標</param>
        /// <param name="visibleArea">映像範囲枠情報</param>
        public void SetPresetList(PresetPTZInfo[] presetList, PresetHomeInfo homePos, VisibleAreaInfo visibleArea)
        {
            // The update is ignored unless both the preset list and the home data are present.
            if (presetList == null || homePos == null)
            {
                return;
            }

            // Only the first call builds the combo box, so the slot count is fixed by the first
            // list. Later calls replace the data and reload the selected slot.
            if (presetInfos == null && homeInfo == null)
            {
                presetInfos = presetList;
                homeInfo = homePos;
                if (!IsFixCamera && visibleArea != null)
                {
                    Control_UserControl_PTZSetting.VisibleAreaInfo = visibleArea;
                }

                // The counter starts at 1, so item names and captions show slot numbers 1 to N.
                for (int i = 1; i <= presetList.Length; i++)
                {
                    ComboBoxItem presetItem = new ComboBoxItem();

                    presetItem.Name = string.Format("Control_ComboBoxItem_Preset_{0}", i);
                    presetItem.Content = string.Format(presetTitle, i);

                    Control_ComboBox_Preset.Items.Add(presetItem);
                }
                // The home item is added last, so its index equals presetList.Length, which
                // matches the index convention used everywhere else.
                ComboBoxItem homePositionItem = new ComboBoxItem();

                homePositionItem.Name = "Control_ComboBoxItem_HomePosition";
                homePositionItem.Content = homePositionTitle;

                Control_ComboBox_Preset.Items.Add(homePositionItem);

                // This raises SelectionChanged. Since the stored index is still -1 at that point,
                // no unsaved-change prompt appears and slot 0 is loaded.
                Control_ComboBox_Preset.SelectedIndex = 0;
            }
            else
            {
                presetInfos = presetList;
                homeInfo = homePos;

                // New data from the camera overwrites whatever was being edited on the selected
                // slot.
                CurrentPresetPTZInfo.Copy((currentPresetComboboxIndex >= presetInfos.Length) ? (PTZInfo)homeInfo : presetInfos[currentPresetComboboxIndex]);

                SetStatusByCurrentPresetInfo(true);
            }

            SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// 保存ボタン、プレビューボタンの操作有効状態を決める
        /// </summary>
        public void SetSaveButtonAndPreviewButtonStatus()
        {
            if (SetEnableSaveButton != null)
            {
                // The first argument is always true. The second reports whether valid values
                // differ from the stored slot.
                SetEnableSaveButton(true, IsModificationSetting());
            }

            if (IsFixCamera)
            {
                // Preview uses each child's quick check rather than the full validation used for
                // saving.
                Control_Button_Preview.IsEnabled = Control_UserControl_FixSetting.IsSettingPTZOKEasy();
            }
            else
            {
                Control_Button_Preview.IsEnabled = Control_UserControl_PTZSetting.IsInputPTZOKEasy();
            }
        }

        /// <summary>
        /// 現在選択されているプリセット情報に沿った表示の更新する
        /// </summary>
        /// <param name="isSetPresetName">プリセット名の更新や削除も行う場合True</param>
        private void SetStatusByCurrentPresetInfo(bool isSetPresetName)
        {
            // Names can be edited only for presets. Home shows empty, disabled name fields.
            if (IsSelectedPreset)
            {
                Control_StackPanel_PresetNameGroup.IsEnabled = true;
                Control_StackPanel_PresetNameMLGroup.IsEnabled = true;
                // Passing false keeps the names already typed, as after pulling the camera's
                // values in.
                if (isSetPresetName)
                {
                    Control_CommonControl_PresetNameTextBox.Text = CurrentPresetPTZInfo.PresetName;
                    Control_TextBox_PresetNameML.Text = CurrentPresetPTZInfo.PresetNameML;
                }
            }
            else
            {
                Control_StackPanel_PresetNameGroup.IsEnabled = false;
                Control_StackPanel_PresetNameMLGroup.IsEnabled = false;

                Control_CommonControl_PresetNameTextBox.Text = string.Empty;
                Control_TextBox_PresetNameML.Text = string.Empty;
            }

            if (IsFixCamera)
            {
                // The child is told whether a preset (true) or the home position is shown.
                Control_UserControl_FixSetting.SetStatusByCurrentPresetInfo(IsSelectedPreset);
            }
            else
            {
                Control_UserControl_PTZSetting.SetStatusByCurrentPresetInfo(IsSelectedPreset);
            }

            if (this.SetPreviewFramePosition != null)
            {
                // The preview frame follows the current info, and true is passed here. TabChanged
                // passes false.
                this.SetPreviewFramePosition(CurrentPresetPTZInfo, true);
            }
        }

        /// <summary>
        /// プリセット名が入力OKかどうか
        /// </summary>
        /// <returns>true:入力チェックOK</returns>
        private bool IsInputPresetNameOK(ref string statusMessage)
        {
            // For home no name is checked, so the result depends only on text the caller already
            // put in statusMessage.
            if (IsSelectedPreset)
            {
                //プリセット名のチェック
                for (int loop = 0; loop < presetInfos.Length; loop++)
                {
                    // A clash is counted only against other slots and only for non-empty names, so
                    // several slots may have blank names. The message shows the clashing slot's
                    // 1-based number.
                    if ((loop != currentPresetComboboxIndex)
                        && (presetInfos[loop].PresetName == Control_CommonControl_PresetNameTextBox.Text)
                        && !string.IsNullOrEmpty(presetInfos[loop].PresetName))
                    {
                        statusMessage += string.Format((string)System.Windows.Application.Current.FindResource("Other_PresetNameRepetitionErrorStatusMessage"), (string)System.Windows.Application.Current.FindResource("Other_PresetName"), loop + 1);
                    }
                }

                //プリセット名_多言語のチェック
                for (int loop = 0; loop < presetInfos.Length; loop++)
                {
                    if ((loop != currentPresetComboboxIndex)
                        && (presetInfos[loop].PresetNameML == Control_TextBox_PresetNameML.Text)
                        && !string.IsNullOrEmpty(presetInfos[loop].PresetNameML))
                    {
                        // A newline separates the multilingual-name messages from any text already
                        // collected.
                        if (statusMessage.Length != 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format((string)System.Windows.Application.Current.FindResource("Other_PresetNameRepetitionErrorStatusMessage"), (string)System.Windows.Application.Current.FindResource("Other_PresetNameML"), loop + 1);
                    }
                }
            }
            // Any text in the message counts as failure, including text added before this call.
            return (string.IsNullOrEmpty(statusMessage));
        }

        /// <summary>
        /// 表示されている値がプリセット情報から変更されているかどうか
        /// </summary>
        /// <returns></returns>
        private bool IsModificationSetting()
        {
            bool result = false;
            // A difference counts as a change only when the inputs also pass the validity check.
            // Incomplete values therefore keep save disabled.
            if (IsInputEffectiveValue())
            {
                if (IsSelectedPreset)
                {
                    if (!IsEqualValue(presetInfos[currentPresetComboboxIndex]))
                    {
                        result = true;
                    }
                }
                else if (IsSelectedHomePosition)
                {
                    if (!IsEqualValue(homeInfo))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 有効な値が入力されているかどうかを判定する
        /// </summary>
        /// <returns>有効な値が入力されている場合:true / 他:false</returns>
        private bool IsInputEffectiveValue()
        {
            bool result = false;
            // For both camera types the child must first accept the values. All-empty values then
            // count only when both name fields are empty, which is clearing a slot. Fully set
            // values count when the slot is unapplied, is home, or has a name. Partly filled
            // values never count.
            if (IsFixCamera && Control_UserControl_FixSetting.IsInputEffectiveValue(IsSelectedPreset))
            {
                if (Control_UserControl_FixSetting.IsCameraValueAllEmpty)
                {
                    //プレビューの値がすべて空である場合、プリセット名欄が空であれば真
                    if (string.IsNullOrEmpty(Control_CommonControl_PresetNameTextBox.Text)
                        && string.IsNullOrEmpty(Control_TextBox_PresetNameML.Text))
                    {
                        result = true;
                    }
                }
                else if (Control_UserControl_FixSetting.IsCameraValueAllSetting)
                {
                    // 全て設定でき場合、適用対象であり、プリセット名欄が空でない。もしくは適合対象でない
                    if (CurrentPresetPTZInfo.IsApply && !string.IsNullOrEmpty(Control_CommonControl_PresetNameTextBox.Text)
                        || !CurrentPresetPTZInfo.IsApply
                        || IsSelectedHomePosition)
                    {
                        result = true;
                    }
                }
            }
            else if (!IsFixCamera && Control_UserControl_PTZSetting.IsInputEffectiveValue(IsSelectedPreset))
            {
                // For the PTZ camera, the all-empty rule that needs empty names applies only to
                // presets.
                if (IsSelectedPreset && Control_UserControl_PTZSetting.IsPTZTextBoxAllEmpty)
                {
                    //プレビューの値がすべて空である場合、プリセット名欄が空であれば真
                    if (string.IsNullOrEmpty(Control_CommonControl_PresetNameTextBox.Text)
                        && string.IsNullOrEmpty(Control_TextBox_PresetNameML.Text))
                    {
                        result = true;
                    }
                }
                else if (Control_UserControl_PTZSetting.IsPTZTextBoxAllSetting)
                {
                    // 全て設定でき場合、プレビュー対象であり、プリセット名欄が空でない。もしくはプレビュー対象でない
                    if (CurrentPresetPTZInfo.IsApply && !string.IsNullOrEmpty(Control_CommonControl_PresetNameTextBox.Text)
                        || !CurrentPresetPTZInfo.IsApply
                        || IsSelectedHomePosition)
                    {
                        result = true;
                    }
                }
                else if (IsSelectedHomePosition && Control_UserControl_PTZSetting.IsPTZTextBoxAllEmpty)
                {
                    // The home position with every PTZ field empty is accepted outright.
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// タブが切り替えられた際の処理
        /// </summary>
        public void TabChanged()
        {
            if (SetPreviewFramePosition != null)
            {
                // A fresh object is sent so the receiver does not keep the live info. The PTZ
                // child provides its own preview form of the values.
                PresetPTZInfo tmpInfo = new PresetPTZInfo();
                if (IsFixCamera)
                {
                    tmpInfo.Copy(CurrentPresetPTZInfo);
                }
                else
                {
                    tmpInfo.Copy(Control_UserControl_PTZSetting.GetCurrentPresetInfoForPreview());
                }

                this.SetPreviewFramePosition(tmpInfo, false);
            }
        }

        /// <summary>
        /// 保存するために現在設定されている情報を取得する
        /// </summary>
        /// <returns>プリセットの設定を保存する場合 : PresetPTZInfo / ホームポジションの設定を保存する場合 : PresetPTZInfo / 何もしない場合 : null</returns>
        public PresetPTZInfo GetCurrentPresetInfoForSave()
        {
            // Saving needs the tab delegate, a selected slot and passing checks. IsInputOK may
            // already have shown a warning.
            if (SetSelectedSettingTab != null && IsSelectedPresetOrHomePosition && IsInputOK())
            {
                //固定カメラの場合は、テキストを直接表示しているため、値取得処理が不要
                if (IsFixCamera)
                {
                    // For a fixed camera the typed names are written in for presets, and the live
                    // info object itself is returned.
                    if (IsSelectedPreset)
                    {
                        this.CurrentPresetPTZInfo.PresetName = Control_CommonControl_PresetNameTextBox.Text;
                        this.CurrentPresetPTZInfo.PresetNameML = Control_TextBox_PresetNameML.Text;
                    }
                    return this.CurrentPresetPTZInfo;
                }

                //PTZの場合は、ステップ表示時の処理があるため、値取得メソッドを呼ぶ
                string nonEntryStatus = string.Empty;
                // Values outside the allowed view range still save if the operator confirms.
                // Cancelling returns null.
                if (!Control_UserControl_PTZSetting.IsPresetAndHomeInViewRestrictRange(out nonEntryStatus))
                {
                    //メッセージボックスの前面に表示したいため、親Windowをアクティブにする
                    SetSelectedSettingTab(true);
                    if (PresetMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Information_ApplySettingsWithOutsidePresetAndHome, nonEntryStatus) == MessageBoxResult.Cancel)
                    {
                        return null;
                    }
                }
                if (IsSelectedPreset)
                {
                    // The names are written into the shared info before the PTZ child builds the
                    // object that is returned.
                    this.CurrentPresetPTZInfo.PresetName = Control_CommonControl_PresetNameTextBox.Text;
                    this.CurrentPresetPTZInfo.PresetNameML = Control_TextBox_PresetNameML.Text;
                }
                return Control_UserControl_PTZSetting.GetCurrentPresetInfoForSave();
            }
            // A null result means nothing should be saved.
            return null;
        }

        /// <summary>
        /// 入力した設定が保存、およびプレビューするためのチェックに通過しているかどうか
        /// </summary>
        /// <returns></returns>
        private bool IsInputOK()
        {
            string statusMessage = string.Empty;
            // Name clashes are collected first, and the PTZ range check appends its own text to
            // the same message.
            bool isInputOK = IsInputPresetNameOK(ref statusMessage);

            if (IsFixCamera)
            {
                // The fixed child adds no text, so a failure there with no name clash returns
                // false without a dialog.
                if (!Control_UserControl_FixSetting.IsCurrentSettingOK())
                {
                    isInputOK = false;
                }
            }
            else if (!Control_UserControl_PTZSetting.IsInputPTZOK(ref statusMessage))
            {
                isInputOK = false;
            }

            // The tab is activated and the buttons are refreshed before the warning, so the dialog
            // shows on top.
            if (!string.IsNullOrEmpty(statusMessage))
            {
                //メッセージボックスの前面に表示したいため、親Windowをアクティブにする
                SetSelectedSettingTab(true);
                //エラーステータスの設定
                SetSaveButtonAndPreviewButtonStatus();
                PresetMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Warning_InvalidPresetSettings, statusMessage);
            }

            return isInputOK;
        }

        /// <summary>
        /// 現在の状態のPTZと差異がないかどうかを調査する
        /// </summary>
        /// <param name="baseInfo">調査するもの</param>
        /// <returns></returns>
        private bool IsEqualValue(PTZInfo baseInfo)
        {
            // Because && binds tighter than ||, a preset must match the applied flag and both
            // names, while any HomeInfo skips the name comparison. The pan, tilt and zoom
            // comparison is then left to the visible child.
            if ((baseInfo is PresetPTZInfo)
                && (CurrentPresetPTZInfo.IsApply == ((PresetPTZInfo)baseInfo).IsApply)
                && (Control_CommonControl_PresetNameTextBox.Text == ((PresetPTZInfo)baseInfo).PresetName)
                && (Control_TextBox_PresetNameML.Text == ((PresetPTZInfo)baseInfo).PresetNameML)
                || (baseInfo is HomeInfo))
            {
                if (IsFixCamera)
                {
                    return Control_UserControl_FixSetting.IsEqualValue(baseInfo);
                }
                return Control_UserControl_PTZSetting.IsEqualValue(baseInfo);
            }
            // Any other info type counts as changed.
            return false;
        }

        /// <summary>
        /// 現在の設定値をプリセットに適用する
        /// </summary>
        private void SetCameraSettingToPreset()
        {
            // The child pulls the camera's current values into the info. The PTZ child is passed
            // false.
            if (IsFixCamera)
            {
                Control_UserControl_FixSetting.SetCameraSettingToPreset();
            }
            else
            {
                Control_UserControl_PTZSetting.SetCameraSettingToPreset(false);
            }

            // Passing false keeps the names the operator typed while the rest of the display
            // refreshes.
            SetStatusByCurrentPresetInfo(false);

            SetSaveButtonAndPreviewButtonStatus();
        }
        #endregion 公開メソッド
    }
}
