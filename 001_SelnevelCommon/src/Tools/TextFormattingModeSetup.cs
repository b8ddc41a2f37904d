/*
 * Sets a text box to draw its text in Display formatting mode, which keeps small text sharp.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Selnevel.Common.Tools
{
    public static class TextFormattingModeSetup
    {
        public static void SetTextFormattingMode(TextBox textBox)
        {
            TextOptions.SetTextFormattingMode(textBox, TextFormattingMode.Display);
        }
    }
}
