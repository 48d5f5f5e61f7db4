/*
 * Drives per-language buttons from the current UILanguage, so the button for the language already
 * in use is hidden; ConvertBack is not supported.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace MotorTuning
{
    // UILanguage to Visibility(Collapsed or Visible)
    // if value == parameter, return Collapsed ELSE Visible

    public class UILanguageButtonVisibilityConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is UILanguage value_mode)
            {
                if (parameter is UILanguage para_mode)
                {
                    if (value_mode == para_mode)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
         
            }
            // Reached when value or parameter is not a UILanguage, such as null or a plain string
            // parameter, so the binding throws instead of getting a visibility.
            throw new Exception("Unknown language");

            
        }




        public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
