/*
 * Limits a text box to numbers by building InvalidPattern, a character class of the characters
 * that are not allowed, from two flags. The constructor and each setter rebuild it, so the flags
 * can be set in any order.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// 数値のみ入力可能なテキストボックス
    /// </summary>
    public class NumericTextBox : InputLimitationTextBox
    {
        public NumericTextBox()
        {
            this.SetInvalidPattern();
        }

        /// <summary>
        /// 整数の入力のみ受け付けるかどうか。
        /// </summary>
        private bool isOnlyInteger;

        /// <summary>
        /// 整数の入力のみ受け付けるかどうか。
        /// </summary>
        public bool IsOnlyInteger
        {
            get
            {
                return this.isOnlyInteger;
            }

            set
            {
                this.isOnlyInteger = value;

                this.SetInvalidPattern();
            }
        }

        /// <summary>
        /// 負数の入力を受け付けるかどうか。
        /// </summary>
        private bool isOnlyPlus;

        /// <summary>
        /// 負数の入力を受け付けるかどうか。
        /// </summary>
        public bool IsOnlyPlus
        {
            get
            {
                return this.isOnlyPlus;
            }

            set
            {
                // True removes '-' from the accepted characters.
                this.isOnlyPlus = value;

                this.SetInvalidPattern();
            }
        }

        /// <summary>
        /// プロパティ設定に応じた UI に表示を正しくするためのパターンマッチング文字列を設定する。
        /// </summary>
        private void SetInvalidPattern()
        {
            // With both flags false the result is "[^0-9-.]", which excludes everything except
            // digits, '-' and '.'. With both flags true it is "[^0-9]".
            InvalidPattern = "[^0-9";

            // 負数を許可する場合
            if (!this.IsOnlyPlus)
            {
                InvalidPattern += "-";
            }

            if (!this.IsOnlyInteger)
            {
                InvalidPattern += ".";
            }

            // 最後は必ず "]"
            InvalidPattern += "]";
        }
    }
}
