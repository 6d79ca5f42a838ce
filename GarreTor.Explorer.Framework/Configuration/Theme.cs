/*
 * Holds a theme's brushes, fonts and highlight styles, raising PropertyChanged on every
 * assignment. Persistence works by reflection: SavedProperties picks every writable public
 * property except Name. ToXml writes each one as a child element named after the property. FromXml
 * first applies the built-in values, then overwrites whatever the element holds. A new writable
 * property is therefore saved automatically. On reading, anything that is not a Brush or IWPFFont
 * goes to Enum.Parse. The colour-picker list is built from the same brush properties.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using GarreTor.Explorer.Framework.Utilities;
using GarreTor.Interfaces.Explorer;

namespace GarreTor.Explorer.Framework.Configuration
{
    /// <summary>
    /// A named set of colours, fonts and highlight styles for the coverage tree and the source view.
    /// </summary>
    public class Theme : ITheme, INotifyPropertyChanged
    {
        private string _name;
        private Brush _sourceCodeBackgroundColor, _coverageTreeBackgroundColor;
        private Brush _highlightVisitedCodeColor, _highlightUnvisitedCodeColor, _highlightExcludedCodeColor;
        private Brush _treeNodeExcludedCoverageColor, _treeNodeExcludedCoverageBackColor;
        private Brush _treeNodePartiallyVisitedColor, _treeNodePartiallyVisitedBackColor;
        private Brush _treeNodeSatisfactoryCoverageColor, _treeNodeSatisfactoryCoverageBackColor;
        private Brush _treeNodeFullCoverageColor, _treeNodeFullCoverageBackColor;
        private Brush _treeNodeUnvisitedColor, _treeNodeUnvisitedBackColor;
        private IWPFFont _sourceCodeFont, _coverageTreeFont;
        private HighlightVisitedCodeStyle _highlightVisitedCodeStyle, _highlightExcludedCodeStyle;
        private HighlightUnvisitedCodeStyle _highlightUnvisitedCodeStyle;

        /// <summary>
        /// Only the name is set here. Every brush, font and style stays at its default until
        /// RestoreDefaults or a setter assigns it.
        /// </summary>
        public Theme(string name)
        {
            _name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ApplicationSettings finds the current theme by this name, so renaming a theme changes
        /// which theme a saved name resolves to.
        /// </summary>
        public string Name { get { return _name; } set { Set(ref _name, value); } }

        public Brush SourceCodeBackgroundColor { get { return _sourceCodeBackgroundColor; } set { Set(ref _sourceCodeBackgroundColor, value); } }
        public Brush CoverageTreeBackgroundColor { get { return _coverageTreeBackgroundColor; } set { Set(ref _coverageTreeBackgroundColor, value); } }
        public Brush HighlightVisitedCodeColor { get { return _highlightVisitedCodeColor; } set { Set(ref _highlightVisitedCodeColor, value); } }
        public Brush HighlightUnvisitedCodeColor { get { return _highlightUnvisitedCodeColor; } set { Set(ref _highlightUnvisitedCodeColor, value); } }
        public Brush HighlightExcludedCodeColor { get { return _highlightExcludedCodeColor; } set { Set(ref _highlightExcludedCodeColor, value); } }
        public Brush TreeNodeExcludedCoverageColor { get { return _treeNodeExcludedCoverageColor; } set { Set(ref _treeNodeExcludedCoverageColor, value); } }
        public Brush TreeNodeExcludedCoverageBackColor { get { return _treeNodeExcludedCoverageBackColor; } set { Set(ref _treeNodeExcludedCoverageBackColor, value); } }
        public Brush TreeNodePartiallyVisitedColor { get { return _treeNodePartiallyVisitedColor; } set { Set(ref _treeNodePartiallyVisitedColor, value); } }
        public Brush TreeNodePartiallyVisitedBackColor { get { return _treeNodePartiallyVisitedBackColor; } set { Set(ref _treeNodePartiallyVisitedBackColor, value); } }
        public Brush TreeNodeSatisfactoryCoverageColor { get { return _treeNodeSatisfactoryCoverageColor; } set { Set(ref _treeNodeSatisfactoryCoverageColor, value); } }
        public Brush TreeNodeSatisfactoryCoverageBackColor { get { return _treeNodeSatisfactoryCoverageBackColor; } set { Set(ref _treeNodeSatisfactoryCoverageBackColor, value); } }
        public Brush TreeNodeFullCoverageColor { get { return _treeNodeFullCoverageColor; } set { Set(ref _treeNodeFullCoverageColor, value); } }
        public Brush TreeNodeFullCoverageBackColor { get { return _treeNodeFullCoverageBackColor; } set { Set(ref _treeNodeFullCoverageBackColor, value); } }
        public Brush TreeNodeUnvisitedColor { get { return _treeNodeUnvisitedColor; } set { Set(ref _treeNodeUnvisitedColor, value); } }
        public Brush TreeNodeUnvisitedBackColor { get { return _treeNodeUnvisitedBackColor; } set { Set(ref _treeNodeUnvisitedBackColor, value); } }
        public IWPFFont SourceCodeFont { get { return _sourceCodeFont; } set { Set(ref _sourceCodeFont, value); } }
        public IWPFFont CoverageTreeFont { get { return _coverageTreeFont; } set { Set(ref _coverageTreeFont, value); } }
        public HighlightVisitedCodeStyle HighlightVisitedCodeStyle { get { return _highlightVisitedCodeStyle; } set { Set(ref _highlightVisitedCodeStyle, value); } }
        public HighlightUnvisitedCodeStyle HighlightUnvisitedCodeStyle { get { return _highlightUnvisitedCodeStyle; } set { Set(ref _highlightUnvisitedCodeStyle, value); } }
        public HighlightVisitedCodeStyle HighlightExcludedCodeStyle { get { return _highlightExcludedCodeStyle; } set { Set(ref _highlightExcludedCodeStyle, value); } }

        /// <summary>
        /// The theme's highlight and tree colours, as BGR values for the colour picker.
        /// </summary>
        public int[] GetDefaultCustomColorsForPicker()
        {
            // Each brush becomes a System.Drawing colour, then a Win32 value packed as blue,
            // green, red. Opaque red (255,0,0) becomes 0x0000FF. Distinct drops repeated colours,
            // and Take keeps at most 16.
            return BrushProperties()
                .Select(p => ConversionHelper.GetLegacyColor((Brush)p.GetValue(this, null)))
                .Select(System.Drawing.ColorTranslator.ToWin32)
                .Distinct().Take(16).ToArray();
        }

        /// <summary>
        /// Gives the theme the colours, fonts and styles of the built-in theme of its name, or of
        /// the default theme; the name stays.
        /// </summary>
        public void RestoreDefaults()
        {
            // ThemeFactory chooses the source theme by this theme's name.
            ThemeFactory.ApplyDefaults(this);
        }

        /// <summary>
        /// Writes each colour, font and style as a child element: brushes as #AARRGGBB, fonts as
        /// family|size|style|weight.
        /// </summary>
        internal XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = document.CreateElement("Theme");
            element.SetAttribute("Name", Name);
            foreach (var property in SavedProperties())
            {
                object value = property.GetValue(this, null);
                var font = value as IWPFFont;
                // A font becomes, for example, "Consolas|10.5|Normal|Normal". The size uses the
                // invariant culture so the decimal point survives any locale. A brush becomes its
                // ARGB value in eight hex digits, so opaque red is "FFFF0000". An enum becomes its
                // member name.
                string text = font != null
                    ? string.Join("|", font.Family.Source, font.Size.ToString(CultureInfo.InvariantCulture), font.Style, font.Weight)
                    : value is Brush ? ConversionHelper.GetLegacyColor((Brush)value).ToArgb().ToString("X8") : Convert.ToString(value);
                // AppendChild returns the appended node, so InnerText is set on the new child.
                element.AppendChild(document.CreateElement(property.Name)).InnerText = text;
            }
            return element;
        }

        /// <summary>
        /// A theme read back from ToXml; what the element lacks keeps the built-in values.
        /// </summary>
        internal static Theme FromXml(XmlElement element)
        {
            // GetAttribute returns an empty string when the attribute is absent, so a nameless
            // element yields a theme named "".
            var theme = new Theme(element.GetAttribute("Name"));
            // This must run before the loop; running it afterwards would overwrite the values just
            // read.
            theme.RestoreDefaults();
            foreach (var property in SavedProperties())
            {
                // The indexer returns the first child element with that name, or null.
                var child = element[property.Name];
                if (child == null)
                {
                    continue;
                }
                string text = child.InnerText;
                object value;
                if (property.PropertyType == typeof(Brush))
                {
                    // Hex parsing to int accepts all eight digits as a two's-complement value.
                    // "FFFF0000" parses to -65536, matching what ToArgb produced on write.
                    value = LegacyConverter.GetColor(System.Drawing.Color.FromArgb(int.Parse(text, NumberStyles.HexNumber)));
                }
                else if (property.PropertyType == typeof(IWPFFont))
                {
                    // The text needs four '|'-separated parts in ToXml's order. Fewer parts throw
                    // an IndexOutOfRangeException.
                    string[] parts = text.Split('|');
                    value = new WPFFont(new FontFamily(parts[0]), double.Parse(parts[1], CultureInfo.InvariantCulture),
                        (FontStyle)new FontStyleConverter().ConvertFromInvariantString(parts[2]),
                        (FontWeight)new FontWeightConverter().ConvertFromInvariantString(parts[3]));
                }
                else
                {
                    // Enum.Parse is case-sensitive here and throws on an unknown name. One bad
                    // child stops the whole theme from loading.
                    value = Enum.Parse(property.PropertyType, text);
                }
                property.SetValue(theme, value, null);
            }
            return theme;
        }

        private static PropertyInfo[] SavedProperties()
        {
            // Name is left out because ToXml stores it as an attribute, not a child element.
            return typeof(Theme).GetProperties().Where(p => p.CanWrite && p.Name != "Name").ToArray();
        }

        private static PropertyInfo[] BrushProperties()
        {
            // Only brush properties feed the colour-picker list.
            return SavedProperties().Where(p => p.PropertyType == typeof(Brush)).ToArray();
        }

        /// <summary>
        /// Assigns and notifies even when the value is unchanged.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
