/*
 * Formats int, long, float and double values as percentage text and parses such text back.
 * Unsupported inputs return DependencyProperty.UnsetValue, so the binding skips the update instead
 * of throwing.
 */
using System;


using System.Globalization;

using System.Linq;

using System.Windows.Data;

using System.Windows;



namespace GarreTor.Explorer.Converters

{
    public class PercentageConverter : IValueConverter
    {
        private static Type[] permittedTypes = { typeof(int), typeof(long), typeof(float), typeof(double) };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(string))
                return DependencyProperty.UnsetValue;

            if (value == null)
                return DependencyProperty.UnsetValue;

            var type = value.GetType();
            if (!permittedTypes.Any(ty => ty == type))
                return DependencyProperty.UnsetValue;

            // Entries 0 and 1 are int and long, which keep all their digits, e.g. 42 becomes
            // "42%".
            if (type == PercentageConverter.permittedTypes[0]
                || type == PercentageConverter.permittedTypes[1])
                return value.ToString() + "%";

            // float and double are rounded to whole numbers in the current culture, e.g. 1234.6
            // gives "1,235%".
            var dbl = System.Convert.ToDouble(value);

            return string.Format("{0:N0}%", dbl);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value == null) || (value == DependencyProperty.UnsetValue))
                return DependencyProperty.UnsetValue;

            // Removes every "%" so "12.5%" parses to 12.5, which ChangeType then turns into the
            // binding's target type.
            if (!double.TryParse(value.ToString()!.Replace("%", string.Empty), out var number))
                return DependencyProperty.UnsetValue;
            return System.Convert.ChangeType(number, targetType);
        }
    }
}
