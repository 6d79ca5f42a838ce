/*
 * Builds the two built-in themes and fills a theme with the built-in colours, fonts and highlight
 * styles. The dark values are chosen only when the theme's name is exactly "Dark"; every other
 * name gets the light values. LoadDefaultThemes creates one theme per built-in name and has each
 * restore its defaults before returning them. Colours are given as #AARRGGBB text and turned into
 * a new solid brush on each call.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GarreTor.Explorer.Framework.Utilities;
using GarreTor.Interfaces.Explorer;

namespace GarreTor.Explorer.Framework.Configuration
{
    /// <summary>
    /// The built-in themes: "Default" (light) and "Dark".
    /// </summary>
    public static class ThemeFactory
    {
        public const string DefaultThemeName = "Default";
        public const string DarkThemeName = "Dark";

        public static ICollection<Theme> LoadDefaultThemes()
        {
            // The list always holds exactly two themes, Default first, then Dark.
            var themes = new List<Theme> { new Theme(DefaultThemeName), new Theme(DarkThemeName) };
            themes.ForEach(t => t.RestoreDefaults());
            return themes;
        }

        /// <summary>
        /// Gives the theme the values of the built-in theme of its name; any other name gets the
        /// default theme's values.
        /// </summary>
        internal static void ApplyDefaults(Theme theme)
        {
            // The comparison is ordinal and case-sensitive, so "dark" gets the light values.
            bool dark = theme.Name == DarkThemeName;
            theme.SourceCodeBackgroundColor = Brush(dark ? "#FF1E1E1E" : "#FFFFFFFF");
            theme.CoverageTreeBackgroundColor = Brush(dark ? "#FF252526" : "#FFFFFFFF");
            theme.HighlightVisitedCodeColor = Brush(dark ? "#FF2E5E2E" : "#FFCCFFCC");
            theme.HighlightUnvisitedCodeColor = Brush(dark ? "#FF6E2E2E" : "#FFFFCCCC");
            theme.HighlightExcludedCodeColor = Brush(dark ? "#FF505050" : "#FFE0E0E0");
            // The excluded-node foreground is the same in both themes.
            theme.TreeNodeExcludedCoverageColor = Brush("#FF808080");
            // Each tree-node back colour takes the value just set for the tree background, so that
            // assignment must stay ahead of these.
            theme.TreeNodeExcludedCoverageBackColor = theme.CoverageTreeBackgroundColor;
            theme.TreeNodePartiallyVisitedColor = Brush(dark ? "#FFFFA040" : "#FFC06000");
            theme.TreeNodePartiallyVisitedBackColor = theme.CoverageTreeBackgroundColor;
            theme.TreeNodeSatisfactoryCoverageColor = Brush(dark ? "#FF80C0FF" : "#FF0040A0");
            theme.TreeNodeSatisfactoryCoverageBackColor = theme.CoverageTreeBackgroundColor;
            theme.TreeNodeFullCoverageColor = Brush(dark ? "#FF80E080" : "#FF008000");
            theme.TreeNodeFullCoverageBackColor = theme.CoverageTreeBackgroundColor;
            theme.TreeNodeUnvisitedColor = Brush(dark ? "#FFFF8080" : "#FFC00000");
            theme.TreeNodeUnvisitedBackColor = theme.CoverageTreeBackgroundColor;
            // Both themes use the same fonts. Size 12 is in WPF units of 1/96 inch, not points.
            theme.SourceCodeFont = new WPFFont(new FontFamily("Courier New"), 12, FontStyles.Normal, FontWeights.Normal);
            theme.CoverageTreeFont = new WPFFont(new FontFamily("Segoe UI"), 12, FontStyles.Normal, FontWeights.Normal);
            theme.HighlightVisitedCodeStyle = HighlightVisitedCodeStyle.Background;
            theme.HighlightUnvisitedCodeStyle = HighlightUnvisitedCodeStyle.Background;
            theme.HighlightExcludedCodeStyle = HighlightVisitedCodeStyle.Background;
        }

        private static Brush Brush(string color)
        {
            // ColorConverter parses the hex text and returns a boxed Color, hence the cast. Text
            // it cannot parse throws.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }
    }
}
