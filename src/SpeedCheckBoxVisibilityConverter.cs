/*
 * Shows a speed check box, named by a letter in the converter parameter, according to
 * SpeedProfileMode. Linear shows letters A to F and TwoDirection only A and F; any other mode,
 * letter or value collapses it, and ConvertBack is not supported.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace MotorTuning
{
    public class SpeedCheckBoxVisibilityConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not SpeedProfileMode mode) return Visibility.Collapsed;

            var letter = parameter as string ?? "";
            if (string.IsNullOrEmpty(letter)) return Visibility.Collapsed;

            // 定义要显示的场景
            if (
                (mode == SpeedProfileMode.Linear && letter.Length == 1 && "ABCDEF".Contains(letter)) ||
                (mode == SpeedProfileMode.TwoDirection && (letter == "A" || letter == "F"))
            )
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
