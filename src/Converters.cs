/*
 * Provides WPF value converters for bindings. The duty converter maps a stored duty value to its
 * UI form and back through the speed profile view model held by App, and yields 0 when that model
 * is absent. The two visibility converters check whether an enum value's name appears in a comma-
 * or space-separated list passed as the converter parameter, ignoring case. One hides matching
 * values and the other shows only them.
 */
using MotorTuning;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MotorTuning
{
    public class UIDutyConverter : IValueConverter
    {
        /// <summary>
        /// Read from App on every access, so the converter follows whichever view model App holds
        /// at the time of each conversion.
        /// </summary>
        private SpeedProfileViewModel vm_speed => App.SpeedProfileViewModel;
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (vm_speed == null) return 0;
            // Only a boxed double is converted; null or any other type falls through to 0.
            if (value is double db_duty)
            {
                return vm_speed.ToUIDuty(db_duty);
            }
            return 0;

        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // ConvertBack expects the edited text as a string; empty or non-numeric input is
            // rejected and leaves the source unchanged.
            if (!double.TryParse(value as string, out double ui_duty)) return DependencyProperty.UnsetValue;
            // Parsing runs before this check, so unparseable text gives UnsetValue even when no
            // view model exists.
            if(vm_speed == null) return 0;

            return vm_speed.ToDBDuty(ui_duty);
        }
    }


    public class ExclusiveStringVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string str_targets)
            {
                if (value is Enum ek)
                {
                    // For example, the parameter "Off, Idle" splits into Off and Idle, so an enum
                    // value named Idle, in any casing, matches.
                    string[] targets = str_targets.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    string selected_value = ek.ToString();

                    // 현재 선택된 ComboBox 값이 targets에 포함되어 있는지 체크하여 Visibility 반환
                    if (targets.Contains(selected_value, StringComparer.OrdinalIgnoreCase))
                    {
                        return Visibility.Collapsed; 
                    }
                }
            }
            // Without a string parameter or an enum value, the element stays visible.
            return Visibility.Visible; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because writing back throws.
            throw new NotImplementedException();
        }
    }


    public class InclusiveStringVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string str_targets)
            {
                if (value is Enum ek)
                {
                    // str_targets 문자열을 콤마(,)와 공백으로 분리
                    string[] targets = str_targets.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    string selected_value = ek.ToString();

                    // 현재 선택된 ComboBox 값이 targets에 포함되어 있는지 체크하여 Visibility 반환
                    if (targets.Contains(selected_value, StringComparer.OrdinalIgnoreCase))
                    {
                        return Visibility.Visible;
                    }
                }
            }
            // Without a string parameter or an enum value, the element is collapsed, which is the
            // opposite default from the exclusive converter.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
