/*
 * A tab that shows one coverage document in an ActiproCodeHighlighter editor. The constructor
 * rejects a null theme, document or context menu and titles the header with the file name from the
 * document's URL. It then builds the editor, loads the document and subscribes to the editor's
 * marker panel, so a clicked mark scrolls the editor to its point. Tab key presses in the editor
 * are forwarded to TabKeyPressedInContent, and the header text is bold while the tab is selected.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GarreTor.CoverageViewer.Controls.SourceCodeTabControl;
using GarreTor.Interfaces;
using GarreTor.Interfaces.Explorer;
using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Controls.SourceCodeViewer
{
    public class SourceCodeTabItem : TabItem, ISourceCodeTab
    {
        private ActiproCodeHighlighter Editor { get; set; }

        private VerticalMarkerPanel MarkerPanel { get { return Editor.VerticalMarkerPanel; } }

        /// <summary>
        /// Returns the tab itself. Callers holding an ITabItem can reach source-tab members after
        /// checking IsSourceCodeTab.
        /// </summary>
        public SourceCodeTabItem AsSourceCodeTab { get { return this; } }

        public bool IsBrowserTab { get { return false; } }

        public bool IsSourceCodeTab { get { return true; } }

        public ICoverageViewDocument SourceFile { get; private set; }

        public Action TabKeyPressedInContent { get; set; }

        /// <summary>
        /// The file-name part of the URL; for example, a URL ending in "src\Foo.cs" gives "Foo.cs".
        /// </summary>
        public string TabTitle { get { return Path.GetFileName(SourceFile.Url); } }

        public void HighlightPoint(ICoverageViewInstrumentedPoint point)
        {
            Editor.ScrollToSequencePoint(point, true);
        }

        public bool IsForSourceFile(string url)
        {
            // A null or empty url never matches. Otherwise case is ignored, so URLs that differ
            // only in case count as the same file.
            return !string.IsNullOrEmpty(url) && SourceFile.Url.Equals(url, StringComparison.InvariantCultureIgnoreCase);
        }

        public void FocusOnContent()
        {
            if (Editor != null)
            {
                Editor.Focus();
            }
        }

        #region creation

        public SourceCodeTabItem(ITheme theme, ICoverageViewDocument document, ContextMenu tabContextMenu, bool ignoreSourceCodeSyntaxHighlighting)
        {
            if (theme == null)
                throw new ArgumentNullException("theme");
            if (document == null)
                throw new ArgumentNullException("document");
            if (tabContextMenu == null)
                throw new ArgumentNullException("tabContextMenu");
            // Must be set before the header is built, because TabTitle reads SourceFile.Url.
            SourceFile = document;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            Background = new SolidColorBrush(Colors.White);
            ContextMenu = tabContextMenu;
            // The same menu is put on the header TextBlock, so right-clicking the header text
            // shows it too. OnSelected and OnUnselected cast Header back to this TextBlock.
            Header = new TextBlock { ContextMenu = tabContextMenu, Text = TabTitle };
            Editor = new ActiproCodeHighlighter
                         {
                             Background = new SolidColorBrush(Colors.White),
                             HorizontalAlignment = HorizontalAlignment.Stretch,
                             HorizontalContentAlignment = HorizontalAlignment.Stretch,
                             IgnoreSourceCodeSyntaxHighlighting = ignoreSourceCodeSyntaxHighlighting,
                             LineNumberMarginVisible = true,
                             Padding = new Thickness { Top = 0.0, Bottom = 0.0 },
                             ShowVerticalMarker = true,
                             Theme = theme,
                             TabIndex = 0,
                             VerticalAlignment = VerticalAlignment.Stretch,
                             VerticalContentAlignment = VerticalAlignment.Stretch,
                         };
            Content = Editor;
            Editor.TabKeyPressed += Editor_TabKeyPressed;
            // The document is loaded before the marker panel subscription. MarkerPanel reads the
            // editor's VerticalMarkerPanel, so the Editor must already be assigned.
            Editor.LoadSourceCodeFile(document);
            MarkerPanel.SequencePointClick += MarkerPanel_SequencePointClick;
        }

        private void MarkerPanel_SequencePointClick(object sender, Interfaces.IEventArgs.SequencePointClickEventArgs e)
        {
            // A click event that carries no point is ignored.
            if (e.SequencePoint != null)
                Editor.ScrollToSequencePoint(e.SequencePoint, true);
        }

        #endregion

        #region event handlers

        private void Editor_TabKeyPressed(object sender, Interfaces.IEventArgs.TabKeyPressedEventArgs e)
        {
            // If no delegate is assigned, Tab key presses from the editor go no further than this
            // handler.
            if (TabKeyPressedInContent != null)
                TabKeyPressedInContent();
        }

        protected override void OnSelected(RoutedEventArgs a)
        {

            base.OnSelected(a);
            (Header as TextBlock).FontWeight = FontWeights.Bold;
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            (Header as TextBlock).FontWeight = FontWeights.Normal;
        }

        #endregion

        /// <summary>
        /// Explicit ITabItem implementation that maps to the element's own ContextMenu, which the
        /// tab control opens on right-click.
        /// </summary>
        ContextMenu ITabItem.ContextMenu
        {
            get
            {
                return base.ContextMenu;
            }
            set
            {
                base.ContextMenu = value;
            }
        }
    }
}
