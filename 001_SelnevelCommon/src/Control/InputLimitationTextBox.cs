/*
 * A text box that keeps out every character matched by InvalidPattern, a regular expression of
 * the characters that are not allowed (e.g. "[^0-9-.]"). Typed, pasted and assigned text all pass
 * through OnTextChanged, which drops the matches and keeps the caret where it was. An empty
 * pattern allows everything.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// 入力文字を制限するテキストボックス
    /// </summary>
    public class InputLimitationTextBox : TextBox
    {
        /// <summary>
        /// 入力を許可しない文字のパターン
        /// </summary>
        public string InvalidPattern
        {
            get;
            set;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.InvalidPattern) && Regex.IsMatch(this.Text, this.InvalidPattern))
            {
                // Assigning Text raises this handler again; the second pass finds nothing to drop.
                int caret = this.CaretIndex - Regex.Matches(this.Text.Substring(0, this.CaretIndex), this.InvalidPattern).Count;
                this.Text = Regex.Replace(this.Text, this.InvalidPattern, string.Empty);
                this.CaretIndex = System.Math.Max(0, caret);
                return;
            }

            base.OnTextChanged(e);
        }
    }
}
