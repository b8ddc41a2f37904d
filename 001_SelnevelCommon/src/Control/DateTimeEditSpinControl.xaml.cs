/*
 * Turns five two-digit text boxes (month, day, hour, minute, second) into one spin-edited
 * date-time entry. Every change path ends in FormatTimeToString or FormatDateToString, whether it
 * comes from the spin buttons, the Up/Down keys, Enter or leaving a field. Those two methods wrap
 * out-of-range numbers and pad to two digits, and a month change also clamps the day text to that
 * month's length. TimePreviewKeyDown filters key input so only digits and editing keys reach a
 * box. The only state besides the boxes' text is the hour-minute flag set by OnlyHourMinute, which
 * SetFocus reads to pick a default field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// DateTimeEditSpinControl.xaml の相互作用ロジック
    /// </summary>
    public partial class DateTimeEditSpinControl : UserControl
    {
        //==========================================================================
        //
        //      定数
        //
        //==========================================================================
        #region 定数
        private const string DATE_TIME_FORMAT = "{0}/{1} {2}:{3}:{4}";

        private const int SPIN_UP = -1;
        private const int SPIN_DOWN = 1;
        private const int SPIN_RESET = 0;

        /// <summary>
        /// Month and day limits are inclusive (1–12, up to 31, 30 or 29 days), while the hour and
        /// minute/second limits are exclusive, so hours run 0–23 and minutes and seconds 0–59.
        /// </summary>
        private const int MAX_MONTH = 12;
        private const int MAX_DAY_31 = 31;
        private const int MAX_DAY_30 = 30;
        /// <summary>
        /// February always allows 29 days; the control holds no year to check against.
        /// </summary>
        private const int MAX_DAY_FEBRUARY = 29;
        private const int MAX_HOUR = 24;
        private const int MAX_MINSEC = 60;
        private const int ZERO = 0;
        private const int ONE = 1;

        /// <summary>
        /// Reset text for the hour, minute and second fields when their content is not numeric.
        /// </summary>
        private const string IDS_MINVAL = "00";
        /// <summary>
        /// Reset text for month and day, whose lowest valid value is 1 rather than 0.
        /// </summary>
        private const string IDS_DATE_MINVAL = "01";
        #endregion
        //==========================================================================
        //
        //      public メソッド
        //
        //==========================================================================
        #region public メソッド
        public string Month
        {
            // The raw box text is returned and assigned as is; padding and range checks only run
            // from the spin, key and focus handlers, so a value set here stays unformatted until
            // the user edits the field.
            get
            {
                return Control_TextBox_Month.Text;
            }
            set
            {
                Control_TextBox_Month.Text = value;
            }
        }

        public string Day
        {
            get
            {
                return Control_TextBox_Day.Text;
            }
            // Setting the day does not check it against the month; the day is only clamped when
            // the month value is stepped or normalized.
            set
            {
                Control_TextBox_Day.Text = value;
            }
        }

        public string Hour
        {
            get
            {
                return Control_TextBox_Hour.Text;
            }
            set
            {
                Control_TextBox_Hour.Text = value;
            }
        }

        public string Minute
        {
            get
            {
                return Control_TextBox_Minute.Text;
            }
            set
            {
                Control_TextBox_Minute.Text = value;
            }
        }

        public string Seconds
        {
            get
            {
                return Control_TextBox_Seconds.Text;
            }
            set
            {
                Control_TextBox_Seconds.Text = value;
            }
        }

        public string Text
        {
            get
            {
                // Joins the five fields as month/day hour:minute:second, e.g. "03/15 08:05:09"; in
                // hour-minute mode the hidden fields still appear in this string.
                return string.Format(DATE_TIME_FORMAT, Control_TextBox_Month.Text, Control_TextBox_Day.Text, Control_TextBox_Hour.Text,
                                                    Control_TextBox_Minute.Text, Control_TextBox_Seconds.Text);
            }
        }

        /// <summary>
        /// Raised for every text change in any of the five boxes, with this control as sender and
        /// the inner box's event args. A month step that also clamps the day raises it twice, once
        /// for the day box and once for the month box.
        /// </summary>
        public event TextChangedEventHandler TextChanged;
        #endregion
        //==========================================================================
        //
        //      コンストラクタ
        //
        //==========================================================================
        #region コンストラクタ
        public DateTimeEditSpinControl()
        {
            // The named boxes and buttons exist only after InitializeComponent, so every property
            // and handler depends on it having run.
            InitializeComponent();
        }
        #endregion
        //==========================================================================
        //
        //      private フィールド
        //
        //==========================================================================
        #region private フィールド
        private bool isOnlyHourMinute = false;
        #endregion
        //==========================================================================
        //
        //      private メソッド
        //
        //==========================================================================
        #region private メソッド
        public void OnlyHourMinute()
        {
            // Recorded so SetFocus falls back to the hour box instead of the collapsed month box.
            isOnlyHourMinute = true;

            Control_TextBox_Month.Visibility = Visibility.Collapsed;
            Control_TextBox_Slash.Visibility = Visibility.Collapsed;
            Control_TextBox_Day.Visibility = Visibility.Collapsed;
            Control_TextBox_Colon2.Visibility = Visibility.Collapsed;
            Control_TextBox_Seconds.Visibility = Visibility.Collapsed;

            // 44 is the hour box's left margin in the XAML, so subtracting it shifts the visible
            // fields left: hour 44→0, first colon 58→14, minute 64→20.
            double widthOffset = 44;

            Control_Grid_DateTimeEditGroup.Width = widthOffset;

            // Thickness is a struct, so each margin is rebuilt and reassigned as a whole; only
            // Left changes.
            Thickness hourMargin = new Thickness();
            hourMargin.Left = Control_TextBox_Hour.Margin.Left - widthOffset;
            hourMargin.Top = Control_TextBox_Hour.Margin.Top;
            hourMargin.Right = Control_TextBox_Hour.Margin.Right;
            hourMargin.Bottom = Control_TextBox_Hour.Margin.Bottom;
            Control_TextBox_Hour.Margin = hourMargin;

            Thickness colon1Margin = new Thickness();
            colon1Margin.Left = Control_TextBox_Colon1.Margin.Left - widthOffset;
            colon1Margin.Top = Control_TextBox_Colon1.Margin.Top;
            colon1Margin.Right = Control_TextBox_Colon1.Margin.Right;
            colon1Margin.Bottom = Control_TextBox_Colon1.Margin.Bottom;
            Control_TextBox_Colon1.Margin = colon1Margin;

            Thickness minMargin = new Thickness();
            minMargin.Left = Control_TextBox_Minute.Margin.Left - widthOffset;
            minMargin.Top = Control_TextBox_Minute.Margin.Top;
            minMargin.Right = Control_TextBox_Minute.Margin.Right;
            minMargin.Bottom = Control_TextBox_Minute.Margin.Bottom;
            Control_TextBox_Minute.Margin = minMargin;

            // The spin buttons move from x=100 to x=44, beside the narrowed edit group.
            Thickness spinMargin = new Thickness();
            spinMargin.Left = widthOffset;
            spinMargin.Top = Control_Grid_SpinGroup.Margin.Top;
            spinMargin.Right = Control_Grid_SpinGroup.Margin.Right;
            spinMargin.Bottom = Control_Grid_SpinGroup.Margin.Bottom;
            Control_Grid_SpinGroup.Margin = spinMargin;
        }

        /// <summary>
        /// Relays inner box changes to subscribers of this control's TextChanged; the null check
        /// skips the call when nobody has subscribed.
        /// </summary>
        private void Control_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged(this, e);
            }
        }

        /// <summary>
        /// Spin-up handler. The RepeatButtons are not focusable, so clicking them leaves keyboard
        /// focus in the box that had it, and that box's value is stepped up with wrap-around, e.g.
        /// minute "59" → 60 → "00" and month "12" → 13 → "01".
        /// </summary>
        private void Control_RepeatButton_Up_Click(object sender, RoutedEventArgs e)
        {
            // Ensures some box has focus, so the chain below always has a target.
            this.SetFocus();
            // Every field must hold digits only, including fields collapsed in hour-minute mode.
            // If any fails, the focused field is reset instead of stepped.
            if (CheckValues() == true)
            {
                int value = 0;
                // Fields are tested from seconds down to day. When none of those has focus, the
                // month branch runs, which is the box SetFocus chooses outside hour-minute mode.
                if (Control_TextBox_Seconds.IsFocused == true)
                {
                    if (int.TryParse(Control_TextBox_Seconds.Text, out value) == true)
                    {
                        // Digit text that int.TryParse rejects leaves the field unchanged; it is
                        // only reselected.
                        Control_TextBox_Seconds.Text = FormatTimeToString(++value, false);
                    }
                    // Reselecting keeps the whole value highlighted so the next typed digits
                    // replace it.
                    Control_TextBox_Seconds.SelectAll();
                }
                else if (Control_TextBox_Minute.IsFocused == true)
                {
                    if (int.TryParse(Control_TextBox_Minute.Text, out value) == true)
                    {
                        Control_TextBox_Minute.Text = FormatTimeToString(++value, false);
                    }
                    Control_TextBox_Minute.SelectAll();
                }
                else if (Control_TextBox_Hour.IsFocused == true)
                {
                    if (int.TryParse(Control_TextBox_Hour.Text, out value) == true)
                    {
                        Control_TextBox_Hour.Text = FormatTimeToString(++value, true);
                    }
                    Control_TextBox_Hour.SelectAll();
                }
                else if (Control_TextBox_Day.IsFocused == true)
                {
                    if (int.TryParse(Control_TextBox_Day.Text, out value) == true)
                    {
                        Control_TextBox_Day.Text = FormatDateToString(++value, false);
                    }
                    Control_TextBox_Day.SelectAll();
                }
                else
                {
                    if (int.TryParse(Control_TextBox_Month.Text, out value) == true)
                    {
                        Control_TextBox_Month.Text = FormatDateToString(++value, true);
                    }
                    Control_TextBox_Month.SelectAll();
                }
            }
            else
            {
                // Reset branch: only the focused field is reset, and any other invalid fields keep
                // their text.
                if (Control_TextBox_Seconds.IsFocused == true)
                {
                    Control_TextBox_Seconds.Text = IDS_MINVAL;
                }

                else if (Control_TextBox_Minute.IsFocused == true)
                {
                    Control_TextBox_Minute.Text = IDS_MINVAL;
                }

                else if (Control_TextBox_Hour.IsFocused == true)
                {
                    Control_TextBox_Hour.Text = IDS_MINVAL;
                }

                else if (Control_TextBox_Day.IsFocused == true)
                {
                    Control_TextBox_Day.Text = IDS_DATE_MINVAL;
                }

                else
                {
                    Control_TextBox_Month.Text = IDS_DATE_MINVAL ;
                }
            }
        }

        /// <summary>
        /// Mirror of the up handler that steps by −1, e.g. hour "00" → −1 → "23", and day "01" with
        /// month "04" → 0 → "30".
        /// </summary>
        private void Control_RepeatButton_Down_Click(object sender, RoutedEventArgs e)
        {
            this.SetFocus();
            if (CheckValues() == true)
            {
                int value = 0;
                if (Control_TextBox_Seconds.IsFocused == true)
                {
                    if (int.TryParse(Control_TextBox_Seconds.Text, out value) == true)
                    {
                        Control_TextBox_Seconds.Text = FormatTimeToString(--value, false);
                    }
                    Control_TextBox_Seconds.SelectAll();
                }
                else if (Control_TextBox_Minute.IsFocused == true)
                {
                    if (int.TryParse(Control_TextBox_Minute.Text, out value) == true)
                    {
                        Control_TextBox_Minute.Text = FormatTimeToString(--value, false);
                    }
                    Control_TextBox_Minute.SelectAll();
                }
                else if (Control_TextBox_Hour.IsFocused == true)
                {
                    if (int.TryParse(Control_TextBox_Hour.Text, out value) == true)
                    {
                        Control_TextBox_Hour.Text = FormatTimeToString(--value, true);
                    }
                    Control_TextBox_Hour.SelectAll();
                }
                else if (Control_TextBox_Day.IsFocused == true)
                {
                    if (int.TryParse(Control_TextBox_Day.Text, out value) == true)
                    {
                        Control_TextBox_Day.Text = FormatDateToString(--value, false);
                    }
                    Control_TextBox_Day.SelectAll();
                }
                else
                {
                    if (int.TryParse(Control_TextBox_Month.Text, out value) == true)
                    {
                        Control_TextBox_Month.Text = FormatDateToString(--value, true);
                    }
                    Control_TextBox_Month.SelectAll();
                }
            }
            else
            {
                if (Control_TextBox_Seconds.IsFocused == true)
                {
                    Control_TextBox_Seconds.Text = IDS_MINVAL;
                }

                else if (Control_TextBox_Minute.IsFocused == true)
                {
                    Control_TextBox_Minute.Text = IDS_MINVAL;
                }

                else if (Control_TextBox_Hour.IsFocused == true)
                {
                    Control_TextBox_Hour.Text = IDS_MINVAL;
                }

                else if (Control_TextBox_Day.IsFocused == true)
                {
                    Control_TextBox_Day.Text = IDS_DATE_MINVAL;
                }

                else
                {
                    Control_TextBox_Month.Text = IDS_DATE_MINVAL;
                }
            }
        }

        /// <summary>
        /// True only when all five boxes hold non-empty text made only of numeric characters.
        /// </summary>
        private bool CheckValues()
        {
            if ((IsNumber(Control_TextBox_Month.Text) == true) &&
                (IsNumber(Control_TextBox_Day.Text) == true) &&
                (IsNumber(Control_TextBox_Hour.Text) == true) &&
                (IsNumber(Control_TextBox_Minute.Text) == true) &&
                (IsNumber(Control_TextBox_Seconds.Text) == true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives focus to a default field when none of the five boxes has it, so the spin handlers
        /// always act on a box: the hour in hour-minute mode, the month otherwise.
        /// </summary>
        private void SetFocus()
        {
            if ((Control_TextBox_Month.IsFocused == false) &&
                (Control_TextBox_Day.IsFocused == false) &&
                (Control_TextBox_Hour.IsFocused == false) &&
                (Control_TextBox_Minute.IsFocused == false) &&
                (Control_TextBox_Seconds.IsFocused == false))
            {
                if (isOnlyHourMinute == true)
                {
                    Control_TextBox_Hour.Focus();
                }
                else
                {
                    Control_TextBox_Month.Focus();
                }
                
            }
        }

        /// <summary>
        /// Wraps an hour or a minute/second value into range and pads it to two digits. Hours: 24 →
        /// 0 and −1 → 23; minutes and seconds: 60 → 0 and −1 → 59. Any value at or above the limit
        /// becomes 0, so a typed 75 minutes also ends up as "00".
        /// </summary>
        private string FormatTimeToString(int value, bool isHour)
        {
            if (isHour == true)
            {
                if (MAX_HOUR <= value)
                {
                    value = ZERO;
                }

                if (value < ZERO)
                {
                    value = MAX_HOUR - ONE;
                }
            }

            else
            {
                if (MAX_MINSEC <= value)
                {
                    value = ZERO;
                }

                if (value < ZERO)
                {
                    value = MAX_MINSEC - ONE;
                }
            }

            // Single-digit values get a leading zero, e.g. 7 → "07".
            if (value < 10)
            {
                return ZERO.ToString() + value.ToString();
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Wraps a month or day into range and pads it. For a month, the day box is also clamped to
        /// the new month's length. For a day, the limit comes from the month box's current text.
        /// </summary>
        private string FormatDateToString(int value, bool isMonth)
        {
            if (isMonth == true)
            {
                // Month 13 wraps to 1 and month 0 wraps to 12.
                if (MAX_MONTH < value)
                {
                    value = ONE;
                }

                if (value < ONE)
                {
                    value = MAX_MONTH;
                }

                int day = 0;
                // Day text that does not parse is replaced with "01", so month and day stay a
                // valid pair.
                if (int.TryParse(Control_TextBox_Day.Text, out day) == true)
                {
                    // The clamp values 29, 30 and 31 are already two digits and need no padding,
                    // e.g. day "31" becomes "30" when the month moves to 4.
                    if (value == 2)
                    {
                        if (MAX_DAY_FEBRUARY < day)
                        {
                            Control_TextBox_Day.Text = MAX_DAY_FEBRUARY.ToString();
                        }
                    }
                    else if ((value == 4) || (value == 6) || (value == 9) || (value == 11))
                    {
                        if (MAX_DAY_30 < day)
                        {
                            Control_TextBox_Day.Text = MAX_DAY_30.ToString();
                        }
                    }
                    else
                    {
                        if (MAX_DAY_31 < day)
                        {
                            Control_TextBox_Day.Text = MAX_DAY_31.ToString();
                        }
                    }
                }
                else
                {
                    Control_TextBox_Day.Text = IDS_DATE_MINVAL;
                }
            }
            else
            {
                int day = 0;

                // Compares the month box's text exactly, so only padded forms such as "02" or "04"
                // select the shorter lengths; any other text, including an empty box, allows 31
                // days.
                if (Control_TextBox_Month.Text == "02")
                {
                    day = MAX_DAY_FEBRUARY;
                }
                else if ((Control_TextBox_Month.Text == "04") || (Control_TextBox_Month.Text == "06") || (Control_TextBox_Month.Text == "09") || (Control_TextBox_Month.Text == "11"))
                {
                    day = MAX_DAY_30;
                }
                else
                {
                    day = MAX_DAY_31;
                }

                // A day past the month's last day wraps to 1, and a day below 1 wraps to the last
                // day, e.g. day 30 with month "02" (limit 29) → "01".
                if (day < value)
                {
                    value = ONE;
                }

                if (value < ONE)
                {
                    value = day;
                }
            }

            // Same two-digit padding as FormatTimeToString.
            if (value < 10)
            {
                return ZERO.ToString() + value.ToString();
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Selecting everything on focus lets typing overwrite both characters, given the boxes'
        /// MaxLength of 2.
        /// </summary>
        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.SelectAll();
            }
        }

        /// <summary>
        /// Filters keys before a box sees them. Editing and navigation keys pass through unhandled,
        /// while Enter and Up/Down are handled here. Any other key is swallowed unless it is a
        /// digit key pressed without Shift.
        /// </summary>
        private void TimePreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            // While an IME is active, the real key arrives as ImeProcessedKey, so that key is used
            // for the checks below.
            if (e.Key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }

            switch (key)
            {
                // BackSpace
                case Key.Back:
                // Tab
                case Key.Tab:
                // Escape
                case Key.Escape:
                // Cursor, Insert, Delete, Shift
                case Key.End:
                case Key.Home:
                case Key.Left:
                case Key.Right:
                case Key.Insert:
                case Key.Delete:
                case Key.LeftShift:
                case Key.RightShift:
                    break;
                // Enter
                case Key.Return:
                    {
                        TextBox textBox = sender as TextBox;
                        if (textBox != null)
                        {
                            // Raising LostFocusEvent runs TimeLostFocus while the box keeps focus,
                            // so Enter normalizes the field without moving away. Setting Handled
                            // stops the key from going further.
                            textBox.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
                            textBox.SelectAll();
                            e.Handled = true;
                        }
                    }
                    break;
                // Up, Down
                case Key.Up:
                case Key.Down:
                    {
                        // The value is stepped first; the LostFocus raised just below then passes
                        // the new text through the formatter a second time.
                        OnUpDownKeyPressed(sender, key);

                        TextBox textBox = sender as TextBox;
                        if (textBox != null)
                        {
                            textBox.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
                            textBox.SelectAll();
                            e.Handled = true;
                        }
                    }
                    break;

                default:
                    {
                        // A digit key pressed with either Shift key held is rejected, so only
                        // unshifted digit keys reach the box.
                        bool isShiftDown = (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
                        if (IsNumberKey(key) == false || (isShiftDown && IsNumberKey(key)))
                        {
                            e.Handled = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Steps the given box by one through the same formatters as the spin buttons, but it
        /// checks only this box rather than all five. Non-numeric text becomes "01" for month
        /// and day and "00" for the time fields, as TimeLostFocus resets it.
        /// </summary>
        private void OnUpDownKeyPressed(object sender, Key key)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                if (IsNumber(textBox.Text) == true)
                {
                    int val = 0;
                    // IsNumber already held, so the result is ignored; a failed parse leaves val
                    // at 0.
                    int.TryParse(textBox.Text, out val);

                    // Up
                    if (key == Key.Up)
                    {
                        if (textBox.Equals(Control_TextBox_Month) == true)
                        {
                            textBox.Text = FormatDateToString(++val, true);
                        }
                        else if (textBox.Equals(Control_TextBox_Day) == true)
                        {
                            textBox.Text = FormatDateToString(++val, false);
                        }
                        else if (textBox.Equals(Control_TextBox_Hour) == true)
                        {
                            textBox.Text = FormatTimeToString(++val, true);
                        }
                        else
                        {
                            // Any box other than month, day and hour is treated as a minute/second
                            // field.
                            textBox.Text = FormatTimeToString(++val, false);
                        }
                    }
                    // Down
                    else if (key == Key.Down)
                    {
                        if (textBox.Equals(Control_TextBox_Month) == true)
                        {
                            textBox.Text = FormatDateToString(--val, true);
                        }
                        else if (textBox.Equals(Control_TextBox_Day) == true)
                        {
                            textBox.Text = FormatDateToString(--val, false);
                        }
                        else if (textBox.Equals(Control_TextBox_Hour) == true)
                        {
                            textBox.Text = FormatTimeToString(--val, true);
                        }
                        else
                        {
                            textBox.Text = FormatTimeToString(--val, false);
                        }
                    }
                }
                else
                {
                    textBox.Text = (textBox.Equals(Control_TextBox_Month) == true || textBox.Equals(Control_TextBox_Day) == true) ? IDS_DATE_MINVAL : IDS_MINVAL;
                }
            }
        }

        /// <summary>
        /// Normalizes a box when it loses focus, or when Enter or Up/Down raise this event. Numeric
        /// text is wrapped and padded, e.g. "5" → "05" and hour "24" → "00". Empty or non-numeric
        /// text resets to "01" for month and day and to "00" for the time fields.
        /// </summary>
        private void TimeLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                if (IsNumber(textBox.Text) == true)
                {
                    int val = 0;
                    int.TryParse(textBox.Text, out val);

                    // Unlike the spin handlers, the value is not stepped here; it is only brought
                    // into range and padded.
                    if (textBox.Equals(Control_TextBox_Month) == true)
                    {
                        textBox.Text = FormatDateToString(val, true);
                    }
                    else if (textBox.Equals(Control_TextBox_Day) == true)
                    {
                        textBox.Text = FormatDateToString(val, false);
                    }
                    else if (textBox.Equals(Control_TextBox_Hour) == true)
                    {
                        textBox.Text = FormatTimeToString(val, true);
                    }
                    else
                    {
                        textBox.Text = FormatTimeToString(val, false);
                    }
                }
                else
                {
                    if (textBox.Equals(Control_TextBox_Month) == true || textBox.Equals(Control_TextBox_Day) == true)
                    {
                        textBox.Text = IDS_DATE_MINVAL;
                    }
                    else
                    {
                        textBox.Text = IDS_MINVAL;
                    }
                }
            }
        }

        /// <summary>
        /// 数字キーのキー押下チェック
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsNumberKey(Key key)
        {
            // Compares positions in the Key enum: D0 through D9 and Sleep through NumPad9 are
            // accepted. Anything below D0, strictly between D9 and Sleep, or above NumPad9 is
            // rejected.
            int k = (int)key;

            // 押下されたキーが数字以外の場合
            if ((k < (int)Key.D0) || ((int)Key.D9 < k && k < (int)Key.Sleep) || ((int)Key.NumPad9 < k))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 数字チェック
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public static bool IsNumber(string strNum)
        {
            // Null or empty input returns false, so an empty box counts as invalid.
            if (string.IsNullOrEmpty(strNum) == false)
            {
                for (int i = 0; i < strNum.Length; i++)
                {
                    // Only ASCII 0–9, the digits int.TryParse reads; full-width digits typed
                    // through an IME count as invalid.
                    if (strNum[i] < '0' || strNum[i] > '9')
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        #endregion

    }
}
