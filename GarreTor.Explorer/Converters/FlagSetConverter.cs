using System;
using System.Globalization;
using System.Windows.Data;

namespace GarreTor.Explorer.Converters
{
    /// <summary>
    /// True when every bit of the flag given as the parameter is set in the [Flags] value, so a
    /// flag check box shows the state its Click handler toggles. A zero parameter is set only
    /// when the value is zero, so a radio button per enum value shows the value chosen.
    /// </summary>
    public class FlagSetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;
            long flag = System.Convert.ToInt64(parameter, culture);
            long bits = System.Convert.ToInt64(value, culture);
            return flag == 0 ? bits == 0 : (bits & flag) == flag;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
