/*
 * Stores the chosen display language as the string value LangMode through the shared registry
 * helper. Reading it back returns empty when the value is missing or is not a string.
 */
using System;
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    public class LanguageModeOnRegistry
    {
        private const string REGISTRY_KEY_LANGUAGE = "LangMode";

        public static string GetLanguageData()
        {
            object data = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LANGUAGE);
            if (data != null && data is string)
            {
                return (string)data;
            }
            else
            {
                return string.Empty;
            }
        }

        public static void SetLanguageData(string language)
        {
            // A null or empty language is ignored rather than written, so removing the setting
            // needs ClearLanguageData.
            if (!String.IsNullOrEmpty(language))
            {
                RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_KEY_LANGUAGE, language, RegistryValueKind.String);
            }
        }
        public static void ClearLanguageData()
        {
            RegistryControlForVBAdminTools.DeleteRegistryValue(REGISTRY_KEY_LANGUAGE);
        }
    }
}
