/*
 * Reads, writes and deletes the admin tools' settings as values under one key of their own,
 * HKEY_CURRENT_USER\Software\Selnevel\VBAdminTools. A missing key or value reads as null.
 */
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 管理ツール用レジストリ操作
    /// </summary>
    public static class RegistryControlForVBAdminTools
    {
        private const string REGISTRY_KEY_PATH = @"Software\Selnevel\VBAdminTools";

        public static object ReadRegistryValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY_PATH))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        public static void WriteRegistryValue(string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY_PATH))
            {
                key.SetValue(name, value, kind);
            }
        }

        public static void DeleteRegistryValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY_PATH, true))
            {
                if (key != null)
                {
                    key.DeleteValue(name, false);
                }
            }
        }
    }
}
