using System.Windows.Media;

namespace GarreTor.Interfaces.Explorer
{
    /// <summary>
    /// The colours, fonts and highlight styles of the coverage tree and the source code view.
    /// </summary>
    public interface ITheme
    {
        Brush SourceCodeBackgroundColor { get; set; }
        Brush CoverageTreeBackgroundColor { get; set; }
        Brush HighlightVisitedCodeColor { get; }
        Brush HighlightUnvisitedCodeColor { get; }
        Brush HighlightExcludedCodeColor { get; }
        IWPFFont SourceCodeFont { get; set; }
        IWPFFont CoverageTreeFont { get; set; }
        HighlightVisitedCodeStyle HighlightVisitedCodeStyle { get; set; }
        HighlightUnvisitedCodeStyle HighlightUnvisitedCodeStyle { get; set; }
        HighlightVisitedCodeStyle HighlightExcludedCodeStyle { get; set; }

        /// <summary>
        /// The custom colours of the colour picker, as BGR values.
        /// </summary>
        int[] GetDefaultCustomColorsForPicker();
    }

    /// <summary>
    /// A font as WPF takes it.
    /// </summary>
    public interface IWPFFont
    {
        FontFamily Family { get; }
        double Size { get; }
        System.Windows.FontStyle Style { get; }
        System.Windows.FontWeight Weight { get; }
    }

    /// <summary>
    /// Whether visited (or excluded) code is shown by its background or its text colour.
    /// </summary>
    public enum HighlightVisitedCodeStyle
    {
        Background,
        Foreground
    }

    /// <summary>
    /// Whether unvisited code is shown by its background or by a wave line under it.
    /// </summary>
    public enum HighlightUnvisitedCodeStyle
    {
        Background,
        WaveLine
    }
}
