using System.Collections.Generic;
using System.Windows.Media;

namespace GarreTor.Explorer.Controls
{
    /// <summary>
    /// One series of StatsLineChart. With an acceptable value the line is green where it reaches
    /// it and red below; without one it is drawn in LineColor.
    /// </summary>
    public class TrendGraphLine
    {
        public static readonly Brush GREEN_BRUSH = Brushes.Green;
        public static readonly Brush RED_BRUSH = Brushes.Red;

        public TrendGraphLine()
        {
            AcceptableValue = double.NaN;
        }

        public string Name { get; set; }
        public IEnumerable<float> Values { get; set; }
        public double LineThickness { get; set; }
        public Color LineColor { get; set; }

        /// <summary>NaN while the line has no acceptable value.</summary>
        public double AcceptableValue { get; set; }

        public bool IsAcceptableLine
        {
            get { return !double.IsNaN(AcceptableValue); }
        }

        /// <summary>
        /// The colour a value is drawn in, as shown in the legend.
        /// </summary>
        public Brush GetLineColor(float value)
        {
            if (IsAcceptableLine)
            {
                return value >= AcceptableValue ? GREEN_BRUSH : RED_BRUSH;
            }
            return new SolidColorBrush(LineColor);
        }
    }
}
