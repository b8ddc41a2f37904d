/*
 * Holds the language codes used by the views and static checks for which codes count as
 * global-model or China-model languages. Each check compares with
 * StringComparison.CurrentCultureIgnoreCase, so case is ignored, and calls Equals on the argument,
 * so a null language throws NullReferenceException. IsGlobalModel and IsChinaModel use zh-Hans for
 * Chinese; the other checks use zh.
 */
namespace Selnevel.Common.Tools
{
    using System;

    /// <summary>
    /// View各言語の省略語を管理するクラス
    /// </summary>
    public class ViewLanguage
    {
        /// <summary>
        /// 日本語
        /// </summary>
        public static readonly string JA = "ja";

        /// <summary>
        /// 英語
        /// </summary>
        public static readonly string EN = "en";

        /// <summary>
        /// フランス語
        /// </summary>
        public static readonly string FR = "fr";

        /// <summary>
        /// イタリア語
        /// </summary>
        public static readonly string IT = "it";

        /// <summary>
        /// ドイツ語
        /// </summary>
        public static readonly string DE = "de";

        /// <summary>
        /// スペイン語
        /// </summary>
        public static readonly string ES = "es";

        /// <summary>
        /// 中国語
        /// </summary>
        public static readonly string ZH = "zh";

        /// <summary>
        /// 中国語(簡体字)
        /// </summary>
        public static readonly string ZH_HANS = "zh-Hans";

        /// <summary>
        /// 海外モデルの言語に当てはまるかを判定する(省略形が「-」含むもの)
        /// </summary>
        /// <param name="language">判定を行いたい言語</param>
        /// <returns>判定結果</returns>
        public static bool IsGlobalModel(string language)
        {
            // Accepts seven codes with zh-Hans for Chinese; "zh" alone is false here, while
            // "ZH-HANS" is true because case is ignored.
            return language.Equals(JA, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(EN, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(FR, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(IT, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(DE, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ES, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ZH_HANS, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// 海外モデルの言語に当てはまるかを判定する(省略形が2文字のもの)
        /// </summary>
        /// <param name="language">判定を行いたい言語</param>
        /// <returns>判定結果</returns>
        public static bool IsGlobalModelTwoLetter(string language)
        {
            // Same set with zh in place of zh-Hans, so "zh-Hans" is false here.
            return language.Equals(JA, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(EN, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(FR, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(IT, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(DE, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ES, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ZH, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// 英語を除く海外モデルの言語に当てはまるかを判定する(省略形が2文字のもの)
        /// </summary>
        /// <param name="language">判定を行いたい言語</param>
        /// <returns>判定結果</returns>
        public static bool IsGlobalModelExceptEN(string language)
        {
            // The two-letter set without en; for example "en" is false and "De" is true.
            return language.Equals(JA, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(FR, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(IT, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(DE, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ES, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ZH, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// 英語を除く海外モデルの言語に当てはまるかを判定する(省略形が2文字のもの)
        /// </summary>
        /// <param name="language">判定を行いたい言語</param>
        /// <returns>判定結果</returns>
        public static bool IsGlobalModelTwoLetterExceptEN(string language)
        {
            // Gives the same result as IsGlobalModelExceptEN for every input.
            return ViewLanguage.IsGlobalModelExceptEN(language);
        }

        /// <summary>
        /// 中国モデルの言語(中国語または英語)に当てはまるかを判定する(省略形が「-」含むもの)
        /// </summary>
        /// <param name="language">判定を行いたい言語</param>
        /// <returns>判定結果</returns>
        public static bool IsChinaModel(string language)
        {
            // True only for zh-Hans or en, in any case.
            return language.Equals(ZH_HANS, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(EN, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// 中国モデルの言語(中国語または英語)に当てはまるかを判定する(省略形が2文字のもの)
        /// </summary>
        /// <param name="language">判定を行いたい言語</param>
        /// <returns>判定結果</returns>
        public static bool IsChinaModelTwoLetter(string language)
        {
            // True only for zh or en; "zh-Hans" is false.
            return language.Equals(ZH, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(EN, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
