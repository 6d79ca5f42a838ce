/*
 * An editor margin that draws each visible line's minimum visit count, read from the coverage
 * document and right-aligned. The constructor subscribes to the view's layout and
 * margins-destroyed events, and OnApplyTemplate hooks drawing onto the template's presenter
 * element. On each text-area layout, the presenter's MinWidth is resized and the presenter is
 * invalidated so it redraws. When the margins are destroyed, both view handlers are removed.
 * Document can be reassigned later by the factory.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Margins;
using ActiproSoftware.Windows.Media.Animation;
using System;
using System.Collections.Generic;
using GarreTor.Interfaces.View;
using GarreTor.Explorer.Controls.TextEditor;

namespace GarreTor.Explorer.Controls.SourceCodeViewer
{
    /// <summary>
    /// The control template must supply a CustomDrawElement named PART_Presenter; without it
    /// OnApplyTemplate hooks nothing and no counts are drawn.
    /// </summary>
    [TemplatePart(Name = PresenterPartName, Type = typeof(CustomDrawElement))]
    public class CustomMargin : Control, IEditorViewMargin
    {
        private const string PresenterPartName = "PART_Presenter";
        private CustomDrawElement customDrawElement;
        public CustomMargin(IEditorView view, ICoverageViewDocument document)
        {
            this.view = view;
            this.Document = document;
            Background = Brushes.White;
            view.MarginsDestroyed += new RoutedEventHandler(OnViewMarginsDestroyed);
            view.TextAreaLayout += new RoutedEventHandler(OnViewTextAreaLayout);
        }

        public ICoverageViewDocument Document
        {
            get;
            set;
        }

        /// <summary>
        /// The key other margins can use to refer to this one, as this margin does with the keys
        /// listed in After.
        /// </summary>
        string IKeyedObject.Key
        {
            get
            {
                return "Custom";
            }
        }

        /// <summary>
        /// Keeps the margin out of tab order and focus, and keys its default style to this type so
        /// a style defined for CustomMargin supplies the template.
        /// </summary>
        static CustomMargin()
        {
            Control.IsTabStopProperty.OverrideMetadata(typeof(CustomMargin), new FrameworkPropertyMetadata(false));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomMargin), new FrameworkPropertyMetadata(typeof(CustomMargin)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(CustomMargin), new FrameworkPropertyMetadata(false));
        }

        private void OnCustomDraw(object sender, CustomDrawElementCustomDrawEventArgs e)
        {
            Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            double fontSize = FontSize;
            // Each draw pins the width to 50 and leaves MinWidth to the layout handler, so a wider
            // MinWidth set there is kept instead of being reset on every draw.
            e.Element.Width = 50;


            IEditorViewLineCollection visibleViewLines = view.VisibleViewLines;
            foreach (IEditorViewLine editorViewLine in visibleViewLines)
            {
                Rect rect = view.TransformFromTextArea(editorViewLine.Bounds);
                // Line bounds come in text-area coordinates; they are mapped to the view and then
                // into the draw element so y matches the drawing surface.
                rect = view.VisualElement.TransformToDescendant(customDrawElement).TransformBounds(rect);

                string text = string.Empty;

                int presentLine = editorViewLine.PositionRange.StartPosition.Line;
                ICoverageViewCodeLine codeLine = null;
                if (Document != null)
                {
                    // Map from 0-based to 1-based
                    codeLine = Document.CodeLineForLine(presentLine+1);
                    if (codeLine != null)
                    {
                        // Lines without a code line, or with zero minimum visits, are left blank.
                        if (codeLine.MinimumVisits > 0)
                        {
                            text = codeLine.MinimumVisits.ToString();
                        }
                    }
                }
                if (text != null && text.Length > 0)
                {
                    Brush foreground = Brushes.Black;
                    FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, foreground);
                    // Right-aligns the count against the 50-unit width; a count 14 units wide
                    // starts at x = 36.
                    double x = e.Element.Width - formattedText.WidthIncludingTrailingWhitespace;
                    // Shifts the text so its baseline sits on the editor line's baseline.
                    double y = rect.Top + editorViewLine.Baseline - formattedText.Baseline;
                    e.DrawingContext.DrawText(formattedText, new Point(x, y));
                }
            }
        }

        private void OnViewMarginsDestroyed(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same target and method compares equal, so these lines remove
            // the handlers added in the constructor.
            view.MarginsDestroyed -= new RoutedEventHandler(OnViewMarginsDestroyed);
            view.TextAreaLayout -= new RoutedEventHandler(OnViewTextAreaLayout);
        }

        private void OnViewTextAreaLayout(object sender, RoutedEventArgs e)
        {
            if (customDrawElement != null && Visibility == Visibility.Visible)
            {
                // Uses the digit count of the snapshot's character length, not its line count. For
                // 12345 characters, "00000 chars" is measured and rounded up.
                int digitCount = view.CurrentSnapshot.Length.ToString(CultureInfo.CurrentCulture).Length;
                Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
                double fontSize = FontSize;
                FormattedText formattedText = new FormattedText(new string('0', digitCount) + " chars", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Foreground);
                double width = Math.Ceiling(formattedText.WidthIncludingTrailingWhitespace);
                // MinWidth is written only when it differs, so an unchanged width does not trigger
                // another layout.
                if (customDrawElement.MinWidth != width)
                {
                    customDrawElement.MinWidth = width;
                }
                customDrawElement.InvalidateVisual();
            }
        }

        /// <summary>
        /// Orders this margin after the margins with these keys.
        /// </summary>
        public IEnumerable<string> After
        {
            get
            {
                return new string[] { "Indicator", "Line Number", "Selection" };
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // When the template is reapplied, the handler is detached from the previous element so
            // that element no longer draws through this margin.
            if (customDrawElement != null)
            {
                customDrawElement.CustomDraw -= new EventHandler<CustomDrawElementCustomDrawEventArgs>(OnCustomDraw);
            }
            customDrawElement = base.GetTemplateChild(PresenterPartName) as CustomDrawElement;
            if (customDrawElement != null)
            {
                customDrawElement.CustomDraw += new EventHandler<CustomDrawElementCustomDrawEventArgs>(OnCustomDraw);
            }
        }
     
        public EditorViewMarginPlacement Placement
        {
            get
            {
                return EditorViewMarginPlacement.Near;
            }
        }

        public FrameworkElement VisualElement
        {
            get
            {
                return this;
            }
        }
        /// <summary>
        /// The view passed to the constructor; drawing and the layout handler read lines and
        /// snapshot length from it.
        /// </summary>
        private IEditorView view;

    }
}
