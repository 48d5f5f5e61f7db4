/*
 * Shows an element when the bound value is true and collapses it when false; ConvertBack is not
 * supported.
 */
using System;
using System.Windows.Data;
using System.Windows;


namespace MotorTuning
{
    public class TrueFalseVisibilityConverter:IValueConverter
    { 
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws NullReferenceException for null and InvalidCastException for a
            // non-bool value.
            bool expected = (bool)value;
            if (expected) { return Visibility.Visible; }
            else { return Visibility.Collapsed; }
        }
        public object? ConvertBack(object? value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
     }
}
