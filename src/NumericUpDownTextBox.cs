/*
 * Provides WPF binding helpers: a text box that steps its decimal text by Increment, a converter
 * that colours text by comparing two strings, and a converter between byte arrays and hex text.
 * The stepping handlers each parse the current text, write the new text, then call UpdateSource,
 * so the bound property gets the value at once whatever the binding's update trigger.
 */
using System.Windows.Input;
using System.Windows.Data;

namespace MotorTuning
{
    /// <summary>
    /// Monitoring Binding property changed event in WPF
    /// https://stackoverflow.com/questions/371328/monitoring-binding-property-changed-event-in-wpf
    /// 
    /// 怎能动态设置绑定源中的属性
    /// how-can-i-set-the-property-in-binding-source-dynamically
    /// Any way to set binding property dynamically?
    /// </summary>
    public class NumericUpDownTextBox : System.Windows.Controls.TextBox
    {
        /// <summary>
        /// Step size for each key press or wheel event. Decimal keeps fractional steps exact, so
        /// 1.2 plus 0.1 gives 1.3 with no binary rounding.
        /// </summary>
        public decimal Increment { get; set; } = decimal.One;

        public NumericUpDownTextBox()
        {
            // PreviewKeyDown tunnels, so the handler sees Up, Down and Return before the TextBox's
            // own key handling; the event is not marked handled.
            PreviewKeyDown += new KeyEventHandler(NumericUpDownTextBox_PreviewKeyDown);
            MouseWheel += NumericUpDownTextBox_MouseWheel;
        }

        private void NumericUpDownTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Only the sign of Delta counts: one wheel event moves by exactly one Increment
                // however large the notch, and a zero Delta changes nothing.
                if (e.Delta > 0)
                {
                    // decimal.Parse uses the current culture; empty or non-numeric text throws
                    // into the catch before Text is touched.
                    decimal val = decimal.Parse(Text) + Increment;
                    this.Text = val.ToString();
                    GetBindingExpression(TextProperty).UpdateSource();
                }
                else if (e.Delta < 0)
                {
                    decimal val = decimal.Parse(Text) - Increment;
                    this.Text = val.ToString();
                    this.GetBindingExpression(TextProperty).UpdateSource();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at Info level and not rethrown, so a bad entry does not escape
                // the input handler.
                App.Logger.Info(ex, "Error in NumericUpDownTextBox");
            }
        }

        void NumericUpDownTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Up)
                {
                    decimal val = decimal.Parse(this.Text) + Increment;
                    this.Text = val.ToString();
                    GetBindingExpression(TextProperty).UpdateSource();
                }
                else if (e.Key == Key.Down)
                {
                    // With Increment 0.5, text "2" becomes 1.5. Nothing clamps the value, so
                    // repeated presses go negative.
                    decimal val = decimal.Parse(this.Text);
                    val = val - Increment;
                    this.Text = val.ToString();
                    this.GetBindingExpression(TextProperty).UpdateSource();
                }
                else if (e.Key == Key.Return)
                {
                    // Return steps nothing; it only pushes whatever was typed to the binding
                    // source.
                    this.GetBindingExpression(TextProperty).UpdateSource();
                }
            }
            catch (Exception ex)
            {
                App.Logger.Info(ex, "Error in NumericUpDownTextBox");
            }
        }
    }

    /// <summary>
    /// https://stackoverflow.com/questions/2409699/multibinding-with-ivalueconverter
    /// </summary>
    public class ChipRegisterColorConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Non-string values become null under "as", so two non-strings compare equal and give
        /// black. "1A" and "1A" give black; "1A" and "1B" give red. A new brush is created on each
        /// call.
        /// </summary>
        public object? Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((values[0] as string) == (values[1] as string))
            {
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            else
            {
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
        }

        public object[]? ConvertBack(object? value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// https://stackoverflow.com/questions/30358415/wpf-bind-textbox-values-to-array-item
    /// </summary>
    public class ByteArrayConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each byte becomes two uppercase hex digits and a space, so { 0x0A, 0xFF } shows "0A
            // FF " with a trailing space; anything that is not a byte array shows as empty text.
            if (value is byte[] v)
            {
                var sb = new System.Text.StringBuilder();
                foreach (var b in v)
                {
                    sb.Append($"{b:X2} ");
                }
                return sb.ToString();
            }
            return string.Empty;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Split() with no arguments splits on whitespace, so the trailing space from Convert
            // yields an empty token, which TryParse rejects and skips.
            var s = (value as string)?.Split();
            List<byte> bytes = new List<byte>();
            if (s != null && s.Length > 0)
            {
                foreach (var x in s)
                {
                    byte b = 0x00;
                    // Tokens that are not a single hex byte are dropped, not reported: "0A zz 100
                    // FF" converts back to { 0x0A, 0xFF }, since "100" overflows a byte.
                    if (byte.TryParse(x, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out b))
                        bytes.Add(b);
                }
                return bytes.ToArray();
            }
            else
            {
                // Reached only when the value is not a string, because Split always returns at
                // least one element.
                return new byte[0];
            }
        }
    }
}
