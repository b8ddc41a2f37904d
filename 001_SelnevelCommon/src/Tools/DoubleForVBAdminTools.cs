/*
 * Converts between double and text with en-US number formatting, so reading numbers does not
 * depend on the machine's culture, and writes doubles with a "." separator whatever the current
 * culture is. Parse and TryParse read text. The two ConvertString overloads write it, and the
 * one-argument form passes false, so no padding is applied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selnevel.Common.Tools
{
    public class DoubleForVBAdminTools
    {
        // 日本以外で使用しているXMLパーサーが英語の場合「,」と「.」が逆になるためカルチャ指定で読み込む
        private const string CUILTURE_STRING = "en-US";

        /// <summary>
        /// 文字列から浮動小数点数へ変換
        /// </summary>
        /// <param name="s">変換文字列</param>
        /// <returns>浮動小数点数</returns>
        public static double Parse(string s)
        {
            // Double.Parse with only a format provider uses the default style, which accepts an
            // en-US thousands separator, so "1,234.5" gives 1234.5. Null throws
            // ArgumentNullException and unreadable text throws FormatException.
            return Double.Parse(s, new CultureInfo(CUILTURE_STRING).NumberFormat);
        }
        
        /// <summary>
        /// 文字列から浮動小数点数へ変換
        /// </summary>
        /// <param name="s">変換文字列</param>
        /// <param name="result">浮動小数点数</param>
        /// <returns>変換に成功したかどうか</returns>
        public static bool TryParse(string s, out double result)
        {
            // Unlike Parse, this passes NumberStyles.Float, which allows no thousands separator,
            // so "1,234.5" returns false here and sets result to 0.
            return Double.TryParse(s, System.Globalization.NumberStyles.Float, new CultureInfo(CUILTURE_STRING).NumberFormat, out result);
        }

        /// <summary>
        /// String型に変換
        /// </summary>
        /// <param name="d">double型</param>
        /// <returns>変換後の文字列</returns>
        public static string ConvertString(double d)
        {
            return ConvertString(d, false);
        }

        /// <summary>
        /// String型に変換
        /// </summary>
        /// <param name="d">double型</param>
        /// <param name="isUseFormat">小数点以下は2位に調整するかどうか。</param>
        /// <returns>変換後の文字列</returns>
        public static string ConvertString(double d, bool isUseFormat)
        {
            // The decimal constructor throws OverflowException for NaN, infinity or values outside
            // the decimal range. decimal's default ToString prints no group separators, so any
            // comma is a culture's decimal separator and Replace turns it into "."; for example
            // "1,5" under de-DE becomes "1.5".
            string value = new decimal(d).ToString().Replace(",", ".");
            if (isUseFormat)
            {
                // 右に0を入れて小数点2位(0.00)になるように調整
                string[] decimals = value.Split('.');
                // A whole number such as 3 has no "." and gets ".00". "1.5" becomes "1.50". Longer
                // fractions are cut rather than rounded, so "2.345" becomes "2.34" and "-2.349"
                // becomes "-2.34".
                if (decimals.Length == 2)
                {
                    switch (decimals[1].Length)
                    {
                        case 2:
                            break;
                        case 1:
                            value += "0";
                            break;
                        default:
                            value = decimals[0] + "." + decimals[1].Remove(2);
                            break;
                    }
                }
                else
                {
                    value += ".00";
                }
            }
            return value;
        }
    }
}
