/*
 * The screen that owns SettingControl and TourSettingControl. For now it only declares the
 * delegate types through which those controls ask their owner to preview, move or show the
 * preview frame, select the setting tab and enable the save button.
 */
using System.Windows;
using Selnevel.AdminTool.Preset.Tools;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// プリセット設定画面
    /// </summary>
    public partial class SettingMasterControl : Window
    {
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
    }
}
