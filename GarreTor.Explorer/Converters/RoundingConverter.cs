/*
 * Passes values to the view unchanged and, on the way back, rounds the entered number to the count
 * of decimal places given as the converter parameter.
 */
using System;


using System.Globalization;


using System.Windows.Data;

using System.Windows;



namespace GarreTor.Explorer.Converters

{
    public class RoundingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value == null) || (value == DependencyProperty.UnsetValue))
                return DependencyProperty.UnsetValue;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dec = System.Convert.ToDecimal(value);
            var digits = System.Convert.ToInt32(parameter);
            // decimal.Round rounds half to even by default, so 2.345 with parameter 2 gives 2.34.
            return decimal.Round(dec, digits);
        }
    }
}
