using System.Windows;
using System.Windows.Media;
using GarreTor.Interfaces.Explorer;

namespace GarreTor.Explorer.Framework.Utilities
{
    /// <summary>
    /// WPF colours and fonts from the System.Drawing ones of the WinForms colour and font dialogs,
    /// and back.
    /// </summary>
    public static class LegacyConverter
    {
        public static Brush GetColor(System.Drawing.Color color)
        {
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        /// WPF sizes are in 1/96 inch, System.Drawing font sizes in points (1/72 inch).
        /// </summary>
        public static System.Drawing.Font GetLegacyFont(IWPFFont font)
        {
            var style = System.Drawing.FontStyle.Regular;
            if (font.Style != FontStyles.Normal)
            {
                style |= System.Drawing.FontStyle.Italic;
            }
            if (font.Weight.ToOpenTypeWeight() >= FontWeights.Bold.ToOpenTypeWeight())
            {
                style |= System.Drawing.FontStyle.Bold;
            }
            return new System.Drawing.Font(font.Family.Source, (float)(font.Size * 72.0 / 96.0), style);
        }

        public static IWPFFont GetFont(System.Drawing.Font font)
        {
            return new WPFFont(new FontFamily(font.FontFamily.Name), font.SizeInPoints * 96.0 / 72.0,
                font.Italic ? FontStyles.Italic : FontStyles.Normal,
                font.Bold ? FontWeights.Bold : FontWeights.Normal);
        }
    }

    public static class ConversionHelper
    {
        /// <summary>
        /// The colour of a solid brush; any other brush gives black.
        /// </summary>
        public static System.Drawing.Color GetLegacyColor(Brush brush)
        {
            var solid = brush as SolidColorBrush;
            Color color = solid == null ? Colors.Black : solid.Color;
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
