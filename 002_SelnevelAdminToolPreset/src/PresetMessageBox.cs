/*
 * Shows the preset screens' messages through the application's MessageBoxEx. Each message text is
 * the application resource "Message_" plus the code's name; {0} takes the message number and {1}
 * the status text. The buttons and the icon follow the code, so the two questions offer Cancel.
 * The int overload has the shape of Common's MessageDebugPage.ShowMessageDelegate.
 */
using System.Windows;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// プリセット設定のメッセージ表示
    /// </summary>
    public static class PresetMessageBox
    {
        /// <summary>
        /// メッセージ番号（1から）
        /// </summary>
        public enum MessageCode
        {
            Information_PresetSettingChanged = 1,
            Information_ApplySettingsWithOutsidePresetAndHome,
            Warning_InvalidPresetSettings,
            Information_SetToMaxOpticalTele,
        }

        /// <summary>
        /// メッセージを表示する
        /// </summary>
        /// <param name="msgBoxEx">表示に使うメッセージボックス</param>
        /// <param name="msgCode">メッセージ番号</param>
        /// <param name="statusMessage">ステータスメッセージ（{1}に入る）</param>
        /// <returns>押されたボタン</returns>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode, string statusMessage = "")
        {
            return ShowMessage(msgBoxEx, (int)msgCode, statusMessage);
        }

        /// <summary>
        /// メッセージを表示する
        /// </summary>
        /// <param name="msgBoxEx">表示に使うメッセージボックス</param>
        /// <param name="msgCode">メッセージ番号（1から）</param>
        /// <param name="statusMessage">ステータスメッセージ（{1}に入る）</param>
        /// <returns>押されたボタン</returns>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, string statusMessage)
        {
            MessageCode code = (MessageCode)msgCode;
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Information;
            switch (code)
            {
                // The callers of these two go on only unless the result is Cancel.
                case MessageCode.Information_PresetSettingChanged:
                case MessageCode.Information_ApplySettingsWithOutsidePresetAndHome:
                    button = MessageBoxButton.OKCancel;
                    break;
                case MessageCode.Warning_InvalidPresetSettings:
                    icon = MessageBoxImage.Warning;
                    break;
            }
            string text = string.Format((string)Application.Current.FindResource("Message_" + code), msgCode, statusMessage);
            return msgBoxEx.Show(text, button, icon);
        }
    }
}
