/*
 * Collapses an element when the bound value is true and shows it when false; ConvertBack is not
 * supported.
 */
using System.Windows.Data;
using System.Windows;


namespace MotorTuning
{
    public class TrueFalseReverseVisibilityConverter:IValueConverter
    { 
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws NullReferenceException for null and InvalidCastException for a
            // non-bool value.
            bool expected = (bool)value;
            if (expected) { return Visibility.Collapsed; }
            else { return Visibility.Visible; }
        }
        public object? ConvertBack(object? value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
     }
}
