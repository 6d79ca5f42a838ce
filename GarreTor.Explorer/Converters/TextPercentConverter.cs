/*
 * Shows a numeric value as a percentage with two decimals and parses edited text back into a
 * double after removing one trailing percent sign.
 */
using System;


using System.Globalization;



using System.Windows.Data;



namespace GarreTor.Explorer.Converters

{
    public class TextPercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && !string.Empty.Equals(value))
            {
                try
                {
                    // It's important that this is a conversion to a double, so that
                    // the value is always formatted as a floating point value.
                    var double_value = System.Convert.ToDouble(value);
                    return string.Format("{0:N2}%", double_value);
                }
                catch (System.FormatException)
                {
                    ;
                }
                catch (System.OverflowException)
                {
                    ;
                }
            }
            // Reached for null or empty values and for text that fails as a number
            // (FormatException) or is out of range (OverflowException); these are shown as their
            // own text, and null becomes an empty string.
            return string.Format("{0}", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            // Only one trailing "%" is removed, so "12.50%" parses to 12.5.
            if (!string.IsNullOrEmpty(text) && text!.EndsWith("%"))
                text = text.Substring(0, text.Length - 1);

            return double.Parse(text!);
        }
    }
}
