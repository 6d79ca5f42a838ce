/*
 * Joins a string array into one delimited string for display and splits edited text back into an
 * array. The trimmed converter parameter sets the delimiter, and a semicolon is used when it is
 * missing or empty.
 */
using System;


using System.Globalization;

using System.Linq;

using System.Windows.Data;

using System.Windows;



namespace GarreTor.Explorer.Converters
{
    public class StringArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var delimiter = string.IsNullOrEmpty(parameter as string) ? ";" : (parameter as string)!.Trim();
            var items = value as string[];
                
            // Null, non-array or zero-length input yields null rather than an empty string.
            if (items == null || items.Length == 0) 
                return null;

            return string.Join(delimiter, items);
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var delimiter = string.IsNullOrEmpty(parameter as string) ? ";" : (parameter as string)!.Trim();
            var text = value as string;
            if (string.IsNullOrEmpty(text))
                return null;

            // Empty pieces are dropped, so "a;;b;" splits into two items, and text made only of
            // delimiters ends up as null.
            var split = text!.Split(new[] {delimiter},
                                          StringSplitOptions.RemoveEmptyEntries);

            if (split == null || split.Length == 0)
                return null;

            return split;
        }
    }
}
