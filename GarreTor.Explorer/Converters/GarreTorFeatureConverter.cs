/*
 * Turns attribute text into a GarreTorFeature value by case-insensitive enum parsing; any source
 * type other than string is left to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Explorer.Converters
{
    /// <summary>
    /// Lets XAML name a feature in the ForFeature attached property, as in ForFeature="Symbols".
    /// </summary>
    public class GarreTorFeatureConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text != null)
            {
                // Trimming and ignoring case lets " symbols " parse the same as "Symbols"; an
                // unknown name makes Enum.Parse throw ArgumentException.
                return (GarreTorFeature)Enum.Parse(typeof(GarreTorFeature), text.Trim(), true);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
