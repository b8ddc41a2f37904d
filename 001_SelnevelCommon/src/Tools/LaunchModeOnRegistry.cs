/*
 * Reads the launch mode from a registry value through RegistryControlForVBAdminTools, falling back
 * to Normal when the value is missing, not an int, or not a defined LaunchMode.
 */
namespace Selnevel.Common.Tools
{
    using System;

    /// <summary>
    /// 起動モードをレジストリに記録する
    /// </summary>
    public class LaunchModeOnRegistry
    {
        /// <summary>
        /// 起動モードのキー
        /// </summary>
        private const string REGISTRY_KEY_LAUNCHMODE = "LaunchMode";

        /// <summary>
        /// 起動モード列挙型
        /// フォーマッタのバグにより、メンバーで改行すると、"public"が消える
        /// </summary>
        public enum LaunchMode
        { VersionDisplay = 0, MessageDebug = 1, Normal = 2 };

        /// <summary>
        /// 起動モードを取得する
        /// </summary>
        /// <returns>起動モード</returns>
        public static LaunchModeOnRegistry.LaunchMode GetLaunchMode()
        {
            // デフォルトはノーマルモード
            LaunchModeOnRegistry.LaunchMode mode = LaunchMode.Normal;

            // レジストリを読み込み
            object launchMode = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LAUNCHMODE);

            // あやしいパラメータがなかった
            if (launchMode != null && launchMode is int)
            {
                // Any int casts into the enum; Enum.GetName returns null for undefined values, so
                // for example 7 falls back to Normal while 1 gives MessageDebug.
                mode = (LaunchMode)launchMode;

                // 未定義な値が入っていた
                if (Enum.GetName(typeof(LaunchMode), mode) == null)
                {
                    mode = LaunchMode.Normal;
                }
            }

            return mode;
        }
    }
}
