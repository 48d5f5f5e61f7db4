/*
 * Converts speed values for binding. In the mechanical view with a positive pole-pair count it
 * shows raw × 60 / PolePairs, and ConvertBack applies the inverse so edits go back in raw units;
 * otherwise the value passes through as a double.
 */
using System.Globalization;
using System.Windows.Data;

namespace MotorTuning
{   
    public class MechanicalSpeedConverterRaw: IValueConverter
    {
        public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            var basicSettings = App.TuningContext.DBAll.BasicSettings;
            double rawValue = System.Convert.ToDouble(value);
         
            if ((basicSettings.SpeedViewType == SpeedViewType.Mechanical) && (basicSettings.PolePairs > 0))
            {
                // With 4 pole pairs, a raw 100 shows as 1500 and ConvertBack turns 1500 back into
                // 100; the PolePairs > 0 check keeps this from dividing by zero.
                return rawValue * 60.0 / basicSettings.PolePairs;
            }
            else
            {
                return rawValue;
            }
        }

        public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            var shownValue = System.Convert.ToDouble(value);
            var basicSettings = App.TuningContext.DBAll.BasicSettings;

            if ((basicSettings.SpeedViewType == SpeedViewType.Mechanical) && (basicSettings.PolePairs > 0))
            {
                return shownValue * basicSettings.PolePairs / 60.0;
            }
            else
            {
                return shownValue;
            }
        }
    }
}
