/*
 * Chooses border, background and foreground brushes for one coverage span from the selection type
 * and the theme's styles and colours. Every brush starts as transparent. After the switch, any
 * background that was set is copied into a solid border brush of the same colour.
 */
using System;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Margins;
using GarreTor.Interfaces.Explorer;
using GarreTor.Interfaces;
using GarreTor.Explorer.Controls.TextEditor;
using System.Windows;

namespace GarreTor.Explorer.Controls.SourceCodeViewer
{
    public class CoverageSpanIndicator
    {
        readonly private Brush _borderColor = Brushes.Transparent;
        readonly private Brush _backgroundColor = Brushes.Transparent;
        readonly private Brush _foregroundColor = Brushes.Transparent;
        public CoverageSpanIndicator(string layerKey, ITheme theme, CoverageSelectionType selectionType)
        {
            switch (selectionType)
            {
                case CoverageSelectionType.Custom:
                    // Custom spans take the excluded-code colour as their background when that
                    // style is Background, and as their foreground otherwise.
                    if (theme.HighlightExcludedCodeStyle == HighlightVisitedCodeStyle.Background)
                    {
                        _backgroundColor = theme.HighlightExcludedCodeColor;
                        break;
                    }
                    _foregroundColor = theme.HighlightExcludedCodeColor;
                    break;
                case CoverageSelectionType.Visited:
                    // Visited spans use the theme's visited colour only when unvisited code is
                    // styled as a background; otherwise they get the plain window brush.
                    if (theme.HighlightUnvisitedCodeStyle == HighlightUnvisitedCodeStyle.Background)
                    {
                        _backgroundColor = theme.HighlightVisitedCodeColor;
                        break;
                    }
                    _backgroundColor = SystemColors.WindowBrush;
                    break;
                case CoverageSelectionType.Selected:
                    _foregroundColor = SystemColors.HighlightTextBrush;
                    _backgroundColor = SystemColors.HighlightBrush;
                    break;
                // All other selection types need a background style for unvisited code, and throw
                // otherwise.
                default:
                    if (theme.HighlightUnvisitedCodeStyle == HighlightUnvisitedCodeStyle.Background)
                    {
                        _backgroundColor = theme.HighlightUnvisitedCodeColor;
                        break;
                    }
                    throw new InvalidOperationException("Should not get here as use WaveLineSpanIndicator instead");
            }
            // This is a reference comparison, so it only holds when no branch replaced the initial
            // transparent brush.
            if (_backgroundColor != Brushes.Transparent)
            {
                BrushConverter bc = new BrushConverter();
                // Round-trips the brush through its string form to get a Color. This expects a
                // solid colour brush, whose string is a colour value such as "#FFFFC0CB".
                Color background = (Color)ColorConverter.ConvertFromString(bc.ConvertToString(_backgroundColor));
                _borderColor = new SolidColorBrush(Color.FromArgb(background.A, background.R, background.G, background.B));
            }
        }
    }
}
