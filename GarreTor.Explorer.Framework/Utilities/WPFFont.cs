/*
 * Holds the family, size, style and weight given to the constructor. The setters are private and
 * nothing else in the class assigns them, so the values stay fixed.
 */
using System.Windows;
using System.Windows.Media;
using GarreTor.Interfaces.Explorer;

namespace GarreTor.Explorer.Framework.Utilities
{
    public class WPFFont : IWPFFont
    {
        public WPFFont(FontFamily family, double size, FontStyle style, FontWeight weight)
        {
            Family = family;
            Size = size;
            Style = style;
            Weight = weight;
        }

        public FontFamily Family { get; private set; }
        public double Size { get; private set; }
        public FontStyle Style { get; private set; }
        public FontWeight Weight { get; private set; }
    }
}
