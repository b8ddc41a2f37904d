/*
 * Shows the preset tour as a list of rows, one TourMember per stop in tour order, and carries out
 * the owner's up, down, remove, add and edit buttons on it. Each of those calls SetButtonsStatus,
 * and every change of the selection calls ChangedTourSettingList and then SetButtonsStatus, so the
 * owner can reload the editor and recompute its buttons and save state.
 * The selected row's values are read through PresetIndex, PanTiltSpeed, ZoomSpeed and PauseTime,
 * which expect a selected row.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Selnevel.AdminTool.Preset.Tools;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// プリセットツアーリストコントロール
    /// </summary>
    public partial class TourSettingListControl : UserControl
    {
        #region デリゲート

        /// <summary>
        /// リスト項目選択変更の通知
        /// </summary>
        public delegate void ChangedTourSettingListDelegate();

        /// <summary>
        /// ボタン状態設定の通知
        /// </summary>
        public delegate void SetButtonsStatusDelegate();

        /// <summary>
        /// リスト項目選択変更の通知
        /// </summary>
        public ChangedTourSettingListDelegate ChangedTourSettingList;

        /// <summary>
        /// ボタン状態設定の通知
        /// </summary>
        public SetButtonsStatusDelegate SetButtonsStatus;

        #endregion

        /// <summary>
        /// ツアー情報（リストの行）
        /// </summary>
        private ObservableCollection<TourMember> tourMembers = new ObservableCollection<TourMember>();

        #region プロパティ

        /// <summary>
        /// 選択行のインデックス（未選択は -1）
        /// </summary>
        public int SelectedIndex
        {
            get { return this.Control_ListBox_TourSettingList.SelectedIndex; }
        }

        /// <summary>
        /// 行数
        /// </summary>
        public int ItemsCount
        {
            get { return this.tourMembers.Count; }
        }

        /// <summary>
        /// 選択行のプリセットのコンボボックスインデックス
        /// </summary>
        public int PresetIndex
        {
            // The owner selects this index in its preset drop-down, whose item i is preset i + 1,
            // so the row's preset number 3 gives 2.
            get { return this.SelectedMember.PresetNumber - 1; }
        }

        /// <summary>
        /// 選択行のパン・チルトスピード
        /// </summary>
        public int PanTiltSpeed
        {
            get { return this.SelectedMember.PanTiltSpeed; }
        }

        /// <summary>
        /// 選択行のズームスピード
        /// </summary>
        public int ZoomSpeed
        {
            get { return this.SelectedMember.ZoomSpeed; }
        }

        /// <summary>
        /// 選択行の停止時間
        /// </summary>
        public int PauseTime
        {
            // PauseTimePTZ and PauseTimeFix read the same field.
            get { return this.SelectedMember.PauseTimePTZ; }
        }

        /// <summary>
        /// 選択行
        /// </summary>
        private TourMember SelectedMember
        {
            get { return (TourMember)this.Control_ListBox_TourSettingList.SelectedItem; }
        }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TourSettingListControl()
        {
            InitializeComponent();

            this.Control_ListBox_TourSettingList.ItemsSource = this.tourMembers;
        }

        #region 公開メソッド

        /// <summary>
        /// ツアー情報をリストに設定する
        /// </summary>
        /// <param name="tourInfoList">ツアー情報</param>
        public void SetTourInfo(List<TourMember> tourInfoList)
        {
            this.tourMembers.Clear();
            foreach (TourMember member in tourInfoList)
            {
                this.tourMembers.Add(member);
            }
        }

        /// <summary>
        /// 選択行を上へ移動する
        /// </summary>
        public void ClickButtonUp()
        {
            this.MoveSelectedMember(-1);
        }

        /// <summary>
        /// 選択行を下へ移動する
        /// </summary>
        public void ClickButtonDown()
        {
            this.MoveSelectedMember(1);
        }

        /// <summary>
        /// 選択行を削除する
        /// </summary>
        public void ClickButtonRemove()
        {
            // Removing the selected row clears the selection, which notifies the owner.
            if (this.SelectedIndex > -1)
            {
                this.tourMembers.RemoveAt(this.SelectedIndex);
                this.NotifyButtonsStatus();
            }
        }

        /// <summary>
        /// 行を末尾に追加する
        /// </summary>
        /// <param name="member">追加するツアー情報</param>
        public void ClickButtonAdd(TourMember member)
        {
            this.tourMembers.Add(member);
            this.NotifyButtonsStatus();
        }

        /// <summary>
        /// 選択行を置き換える
        /// </summary>
        /// <param name="member">置き換えるツアー情報</param>
        public void ClickButtonEdit(TourMember member)
        {
            int index = this.SelectedIndex;
            if (index > -1)
            {
                // Replacing the row drops it from the selection, so the new row is selected again.
                this.tourMembers[index] = member;
                this.Control_ListBox_TourSettingList.SelectedIndex = index;
                this.NotifyButtonsStatus();
            }
        }

        /// <summary>
        /// リストのツアー情報が保存値から変更されているか
        /// </summary>
        /// <param name="tourInfo">保存値</param>
        /// <returns>変更されている場合は true</returns>
        public bool IsModificationSetting(TourInfo tourInfo)
        {
            // Rows are compared in order. A fixed camera's rows and stops both keep the speeds at
            // 0, and both pause properties read one field, so one comparison serves both types.
            TourMember[] schedule = tourInfo.TourSchedule;
            if (schedule == null || schedule.Length != this.tourMembers.Count)
            {
                return true;
            }
            for (int i = 0; i < schedule.Length; i++)
            {
                TourMember member = this.tourMembers[i];
                if (schedule[i] == null
                    || schedule[i].PresetNumber != member.PresetNumber
                    || schedule[i].PanTiltSpeed != member.PanTiltSpeed
                    || schedule[i].ZoomSpeed != member.ZoomSpeed
                    || schedule[i].PauseTimePTZ != member.PauseTimePTZ)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// リストのツアー情報を取得する
        /// </summary>
        /// <returns>ツアー順のツアー情報</returns>
        public TourMember[] GetCurrentPresetTourInfo()
        {
            return this.tourMembers.ToArray();
        }

        #endregion

        #region 画面操作

        /// <summary>
        /// リスト項目選択変更時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ListBox_TourSettingList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ChangedTourSettingList != null)
            {
                this.ChangedTourSettingList();
            }
            this.NotifyButtonsStatus();
        }

        #endregion

        #region 非公開メソッド

        /// <summary>
        /// Moves the selected row by offset rows and keeps it selected; a move past either end
        /// does nothing.
        /// </summary>
        private void MoveSelectedMember(int offset)
        {
            int index = this.SelectedIndex;
            int newIndex = index + offset;
            if (index > -1 && newIndex > -1 && newIndex < this.tourMembers.Count)
            {
                this.tourMembers.Move(index, newIndex);
                this.Control_ListBox_TourSettingList.SelectedIndex = newIndex;
                this.NotifyButtonsStatus();
            }
        }

        /// <summary>
        /// ボタン状態設定を通知する
        /// </summary>
        private void NotifyButtonsStatus()
        {
            if (this.SetButtonsStatus != null)
            {
                this.SetButtonsStatus();
            }
        }

        #endregion
    }
}
