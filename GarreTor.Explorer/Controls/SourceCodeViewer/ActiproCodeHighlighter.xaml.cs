/*
 * Displays a coverage document's source file in a read-only SyntaxEditor, colors it through a
 * classifier and custom margin bound to that document, and shows a hover box with visit counts.
 * LoadSourceCodeFile fixes the call order: LoadCoverageFile picks a language by file extension and
 * loads the text, ProcessDocumentChanged indexes code lines and method start lines and stores the
 * document, ResetHighlightedDocument attaches the classifier and margin factory, and
 * PopulateVerticalMarkerPanel marks unvisited sequence points against the loaded line count.
 * ScrollToSequencePoint can start a one-second timer whose callback clears the selection on the UI
 * thread. Tab and right Ctrl presses are forwarded through the TabKeyPressed event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using GarreTor.Interfaces.Common;
using GarreTor.Interfaces.Explorer;
using GarreTor.Interfaces.View;
using GarreTor.Interfaces.Exceptions;
using GarreTor.Interfaces.IEventArgs;
using GarreTor.Explorer.Controls.SourceCodeViewer.Languages;
using GarreTor.Framework.Views;
using System.Timers;
using System.Reflection;

namespace GarreTor.Explorer.Controls.SourceCodeViewer
{
    public partial class ActiproCodeHighlighter : System.Windows.Controls.UserControl
    {

        private const int ExtraVisibleEditorLineCountWhenScrolling = 7;

        /// <summary>
        /// Assigned only at the end of ProcessDocumentChanged and exposed read-only through
        /// Document, so it stays null until the first load.
        /// </summary>
        private ICoverageViewDocument _document;

        /// <summary>
        /// Keyed by each code line's LineNumber; ToDictionary throws if two code lines share a
        /// number.
        /// </summary>
        private Dictionary<Int32, ICoverageViewCodeLine> _lines;
        /// <summary>
        /// Maps a method's adjusted start line to its visited count; it is cleared and rebuilt on
        /// every load.
        /// </summary>
        private Dictionary<Int32, long> _methodStartLines = new Dictionary<int, long>();

        ToolTip _toolTip = new ToolTip();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why clearing the
        /// selection goes through the Dispatcher.
        /// </summary>
        System.Timers.Timer _highlightSelectionTimer;

        // A delegate type for hooking up tab key notifications.
        public delegate void TabKeyPressedEventHandler(object sender, TabKeyPressedEventArgs e);

        // An event that clients can use to be notified whenever the tab key is pressed.
        public event TabKeyPressedEventHandler TabKeyPressed;

        /// <summary>
        /// Created on the first ResetHighlightedDocument that has a document, then reused with only
        /// its Document replaced.
        /// </summary>
        public CodeHighligherClassifier Classifier { get; private set; }

        // The ITheme theme
        public static readonly DependencyProperty ThemeProperty =
    DependencyProperty.Register("Theme", typeof(ITheme), typeof(ActiproCodeHighlighter), new UIPropertyMetadata(null, new PropertyChangedCallback(OnThemeChanged)));
        // The current source code filename.
        public string CurrentSourceCodeFileName
        {
            get
            {
                // With no document loaded the name is an empty string, which IsSourceCodeDisplayed
                // reads as nothing displayed.
                if (this.Document != null)
                {
                    return this.Document.Url;
                }
                return String.Empty;
            }
        }
        // Used to indicate no theme has been defined.
        public bool IgnoreSourceCodeSyntaxHighlighting { get; set; }

        // Set to true if the source file has been displayed.
        public bool IsSourceCodeDisplayed
        {
            // True once a document with a non-empty Url has been processed.
            get { return CurrentSourceCodeFileName.Length > 0; }
        }
        // Indicates if the line number margin is visible.
        public bool LineNumberMarginVisible { get; set; }

        /// <summary>
        /// Starts true, so the setter does nothing until the marker is switched off at least once.
        /// </summary>
        private bool _showVerticalMarker = true;
        public bool ShowVerticalMarker
        {
            get { return _showVerticalMarker; }
            set
            {
                // Only a real change touches the marker, so setting the same value twice is a
                // no-op.
                if (_showVerticalMarker != value)
                {
                    _showVerticalMarker = value;
                    if (value == true)
                    {
                        // Width is set together with Visibility because Hidden still reserves
                        // layout space in WPF; the width controls the space the marker column
                        // takes.
                        this.marker.Width = 16;
                        this.marker.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.marker.Width = 0;
                        this.marker.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        // The current ITheme theme
        public ITheme Theme
        {
            // Changes go through OnThemeChanged, which reapplies fonts and rebinds the highlighted
            // document.
            get { return (ITheme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        /// <summary>
        /// The factory for the custom editor margin.
        /// </summary>
        public CustomMarginFactory CustomMarginFactory { get; set; }

        // Indicates if the user margin is visible.
        public bool UserMarginVisible { get; set; }

        // Gets or sets the width of the user margin.
        public byte UserMarginWidth { get; set; }

        // The CodeHighlighter constructor.
        public ActiproCodeHighlighter()
        {
            InitializeComponent();
            // The timer must exist before ClearExistingSelection or ScrollToSequencePoint can run,
            // since both use it without a null check.
            InitialiseHighlightTimer();
            // Points at the marker element declared in the markup, so ApplyTheme and
            // PopulateVerticalMarkerPanel act on it.
            this.VerticalMarkerPanel = this.marker;
        }

        // Applies the current theme.
        public void ApplyTheme()
        {
            if (this.Theme != null)
            {
                this.FontFamily = Theme.SourceCodeFont.Family;
                // The font size is floored at 12: a theme size of 10 gives 12, a size of 14 stays
                // 14.
                var fontSize = Math.Max(12, Theme.SourceCodeFont.Size);
                this.FontSize = fontSize;
                this.FontStyle = Theme.SourceCodeFont.Style;
                this.FontWeight = Theme.SourceCodeFont.Weight;

                // Dont overwrite it.
                if (this.Background == null)
                {
                    // The theme background is applied only when nothing has set a background yet,
                    // so an existing background is kept.
                    this.Background = this.Theme.SourceCodeBackgroundColor;
                }
                if (this.VerticalMarkerPanel != null)
                {
                    // The marker panel takes the same theme so its colors follow the editor's.
                    this.VerticalMarkerPanel.Theme = this.Theme;
                }
            }
        }

        // Clears existing selections.
        public void ClearExistingSelection()
        {
            // Acts only while the timer is running; it is stopped first and the clearing is then
            // run synchronously on the UI thread via Dispatcher.Invoke.
            if (_highlightSelectionTimer.Enabled)
            {
                _highlightSelectionTimer.Stop();
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)ClearSelectionsOnThread);
            }
        }

        /// <summary>
        /// Invoked on the UI thread when the selection is cleared.
        /// </summary>
        private void ClearSelectionsOnThread()
        {
        }

        public void ClearAllIndicators()
        {
        }

        public void Highlight()
        {
        }

        // Loads the specified source code file.
        public void LoadSourceCodeFile(ICoverageViewDocument doc)
        {
            // Order matters: the editor must hold the file before the marker panel reads its line
            // count, and Document must be set before ResetHighlightedDocument, which does nothing
            // without it.
            this.LoadCoverageFile(doc);
            this.ProcessDocumentChanged(doc);
            this.ResetHighlightedDocument();
            this.PopulateVerticalMarkerPanel();
        }

        /// <summary>
        /// When the theme changes, reset the highlighted document.
        /// </summary>
        public static void OnThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ActiproCodeHighlighter)
            {
                ActiproCodeHighlighter highlighter = d as ActiproCodeHighlighter;
                // Assigning the same new value back to the property does not raise another change,
                // so this callback runs once per actual change.
                highlighter.Theme = e.NewValue as ITheme;
                highlighter.ApplyTheme();
                // Rebinding after ApplyTheme lets a newly created classifier receive the current
                // Theme.
                highlighter.ResetHighlightedDocument();
            }
        }

        /// <summary>
        /// This is invoked when the tab key is pressed.
        /// </summary>
        /// <param name="e"></param>
        protected void OnTabKeyPressed(TabKeyPressedEventArgs e)
        {
            // Copy-free null check: with no subscribers, the key press is simply not reported.
            if (TabKeyPressed != null)
            {
                TabKeyPressed(this, e);
            }
        }

        /// <summary>
        /// Handle the keyboard events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Viewer_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab is reported with false and right Ctrl with true; other keys are ignored here.
            if (e.Key == Key.Tab)
            {
                OnTabKeyPressed(new TabKeyPressedEventArgs(false));
            }
            else if (e.Key == Key.RightCtrl)
            {
                OnTabKeyPressed(new TabKeyPressedEventArgs(true));
            }
        }


        /// <summary>
        /// Reset the highlighted source code document:
        /// </summary>
        public void ResetHighlightedDocument()
        {
            if (this.Document != null)
            {
                // The classifier is added to the editor only once; later loads just retarget it so
                // the editor never collects duplicate classifiers.
                if (this.Classifier == null)
                {
                    this.Classifier = new CodeHighligherClassifier(this.editor, this.Document, this.Theme);
                    this.editor.Classifiers.Add(this.Classifier);
                }
                else
                {
                    this.Classifier.Document = this.Document;
                }

                // Same pattern as the classifier: one margin factory is registered and later loads
                // only swap its Document.
                if (this.CustomMarginFactory == null)
                {
                    this.CustomMarginFactory = new CustomMarginFactory(this.Document);
                    this.editor.ViewMarginFactories.Add(this.CustomMarginFactory);
                }
                else
                {
                    this.CustomMarginFactory.Document = this.Document;
                }
            }
        }

        /// <summary>
        /// Scroll the source code viewer to the specified sequence point.
        /// </summary>
        /// <param name="sequencePoint"></param>
        public void ScrollToSequencePoint(ICoverageViewInstrumentedPoint sequencePoint, Boolean highlightSelection)
        {
            // Converts the 1-based StartLine to a 0-based line and clamps it at 0, so StartLine 1,
            // 0 or any negative value all give 0.
            Int32 lineNumber = (sequencePoint.StartLine - 1) > 0 ? (sequencePoint.StartLine - 1) : 0;

            // Check to see if the line exists, if it does not display an error.
            if (editor.Document.CurrentSnapshot.Lines.Count >= sequencePoint.StartLine)
            {
                this.GotoLine(lineNumber, ExtraVisibleEditorLineCountWhenScrolling);
                if (highlightSelection == true)
                {
                    // The timer fires after one second and clears the highlighted selection
                    // through ClearExistingSelection.
                    _highlightSelectionTimer.Start();
                }
            }
            else
            {
                // The message reports the raw 1-based line, the column and the document's
                // ElementName.
                if (lineNumber < 5000000)
                    System.Windows.MessageBox.Show("Unable to locate selected sequence point in the source file." +
                         sequencePoint.StartLine + " " + sequencePoint.StartColumn + " " + sequencePoint.Document.ElementName, "Unavailable Sequence Point", MessageBoxButton.OK);
            }
        }

        private void GotoLine(int lineNumber, int topLines)
        {
            int count = editor.Document.CurrentSnapshot.Lines.Count;
            // Clamped to the range 0 to count: lineNumber 3 with topLines 7 gives -4, which
            // becomes 0.
            int actualLine = lineNumber - topLines;
            actualLine = Math.Max(actualLine, 0);
            actualLine = Math.Min(actualLine, count);
            var viewLine = editor.ActiveView.GetViewLine(new ActiproSoftware.Text.TextPosition(actualLine, 0));

            // Moving the caret to the last line before moving it back makes the editor reach the
            // target line while scrolling upward instead of downward.
            editor.ActiveView.Selection.SelectRange(new ActiproSoftware.Text.TextPosition(count, 0), new ActiproSoftware.Text.TextPosition(count, 0));
            editor.ActiveView.Selection.SelectRange(new ActiproSoftware.Text.TextPosition(actualLine, 0), new ActiproSoftware.Text.TextPosition(actualLine, 0));
        }

        /// <summary>
        /// Initialise the highlight selection timer.
        /// </summary>
        private void InitialiseHighlightTimer()
        {
            _highlightSelectionTimer = new System.Timers.Timer();
            // One second between ScrollToSequencePoint's highlight and its clearing; disabled
            // until a highlight starts it.
            _highlightSelectionTimer.Interval = 1000;
            _highlightSelectionTimer.Enabled = false;
            _highlightSelectionTimer.Elapsed += new ElapsedEventHandler(OnHighlightSelectionTimerElapsed);
        }

        /// <summary>
        /// Load the coverage file and set the language.
        /// </summary>
        /// <param name="doc"></param>
        private void LoadCoverageFile(ICoverageViewDocument doc)
        {
            var path = doc.Url;

            // The editor's initial language is captured once in a static field and shared by all
            // instances as the fallback for unrecognised extensions.
            if (Plain_Text == null && editor.Document.Language != null)
            {
                Plain_Text = editor.Document.Language;
            }

            // Extensions are matched case-insensitively, so "File.CS" counts as C#; ".h" headers
            // are treated as C++.
            if (path != null && path.EndsWith(".cs", StringComparison.InvariantCultureIgnoreCase))
            {
                editor.Document.Language = LANG_CS;
            }
            else if (path != null && (path.EndsWith(".cpp", StringComparison.InvariantCultureIgnoreCase) || path.EndsWith(".h", StringComparison.InvariantCultureIgnoreCase)))
            {
                editor.Document.Language = LANG_CPP;
            }
            else if (path != null && path.EndsWith(".vb", StringComparison.InvariantCultureIgnoreCase))
            {
                editor.Document.Language = LANG_VB;
            }
            else if (Plain_Text != null)
            {
                editor.Document.Language = Plain_Text;
            }

            editor.IsLineNumberMarginVisible = true;
            // The file text is read from the document's Url; the editor is then made read-only so
            // the viewer cannot alter the source.
            editor.Document.LoadFile(path);
            editor.Document.IsReadOnly = true;
            editor.Background = Brushes.White;
        }

        /// <summary>
        /// When the clear selection timer has elapsed, stop it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnHighlightSelectionTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // ClearExistingSelection already stops a running timer; the extra Stop covers the case
            // where it was disabled in between.
            this.ClearExistingSelection();
            _highlightSelectionTimer.Stop();
        }

        /// <summary>
        /// Populate the vertical marker panel with sequence points that aren't visited.
        /// </summary>
        private void PopulateVerticalMarkerPanel()
        {
            if (this.VerticalMarkerPanel != null && this.Document != null)
            {
                this.VerticalMarkerPanel.FileLineCount = editor.Document.CurrentSnapshot.Lines.Count;
                // Points on CoverageViewPoint.HiddenLine at either end are skipped because they
                // have no place in the file.
                foreach (var p in this.Document.SequencePoints.Where(s => s.StartLine != CoverageViewPoint.HiddenLine && s.EndLine != CoverageViewPoint.HiddenLine))
                {
                    try
                    {
                        // Only unvisited points (VisitCount 0) get a marker.
                        if(p.VisitCount == 0)
                            this.VerticalMarkerPanel.AddSequencePoint(p);
                    }
                    catch (Exception exception)
                    {
                        // Any failure is rethrown wrapped with the offending point so the caller
                        // can tell which sequence point could not be shown.
                        throw new DisplaySequencePointException(p, exception);
                    }
                }
            }
        }

        /// <summary>
        /// Index the code lines and method start lines of the document and determine the widest visit count.
        /// </summary>
        /// <param name="doc"></param>
        private void ProcessDocumentChanged(ICoverageViewDocument doc)
        {
            MaxVCCharacters = 0;
            // Rebuilt from scratch for each document; the previous document's index is discarded.
            _lines = doc.CodeLines.ToDictionary(i => i.LineNumber);

            _methodStartLines.Clear();

            foreach (ICoverageViewMethod method in doc.Methods)
            {
                int startLine = Math.Max(method.CoverageStartLine - 1, 1);
                // If the line above is a code line and the start line itself is not, the key moves
                // down one: with 9 present and 10 absent, the count is stored at 10.
                if (_lines.ContainsKey(startLine) && !_lines.ContainsKey(startLine + 1))
                {
                    _methodStartLines[startLine + 1] = method.Statistics.VisitedCount;
                }
                else
                {
                    // Two methods landing on the same key overwrite each other, so the later one
                    // in doc.Methods wins.
                    _methodStartLines[startLine] = method.Statistics.VisitedCount;
                }
            }

            foreach (ICoverageViewCodeLine line in doc.CodeLines)
            {
                // Width is the digit count of the largest visit count, with a minimum of 4: counts
                // 7 and 12345 give 5, counts all below 10000 give 4.
                MaxVCCharacters = Math.Max(MaxVCCharacters, line.VisitCount.ToString().Length);
            }
            MaxVCCharacters = Math.Max(MaxVCCharacters, 4);
            this._document = doc;
        }

        /// <summary>
        /// Get the maximum number of characters to display for a visit count.
        /// This assists with determining whether the visit count column should be displayed.
        /// </summary>
        private Int32 MaxVCCharacters { get; set; }

        /// <summary>
        /// Get the Vertical Marker Panel.
        /// </summary>
        public VerticalMarkerPanel VerticalMarkerPanel { get; private set; }

        /// <summary>
        /// Static, so the captured fallback and the three languages are shared across all
        /// highlighter instances.
        /// </summary>
        static ISyntaxLanguage Plain_Text = null;
        static ISyntaxLanguage LANG_CS;
        static ISyntaxLanguage LANG_CPP;
        static ISyntaxLanguage LANG_VB;
        long _lastVisitCount;

        public ICoverageViewDocument Document { get { return this._document; } }

        static ActiproCodeHighlighter()
        {
            // Setup the lexers.
            string lexerCS = "GarreTor.Explorer.Controls.SourceCodeViewer.Languages.Lexers.ActiproSoftware.CSharp.xml";

            // The C# lexer definition is loaded from an embedded resource before any language
            // object is created.
            using (Stream lexerStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(lexerCS))
            {
                ActiproSoftware.Text.Lexing.Implementation.DynamicLexer.LoadFromXml(lexerStream, 0);
            }
            LANG_CS = new CSharpDynamicSyntaxLanguage();
            LANG_VB = new VBDotNetDynamicSyntaxLanguage();
            LANG_CPP = new CPlusPlusHackedDynamicSyntaxLanguage();
        }

        #region drill down to the element
        void OnSyntaxEditorMouseMove(object sender, MouseEventArgs e)
        {
            var point = e.GetPosition(this.editor);
            // Every mouse move hit-tests the editor and refreshes the hover box for the position
            // under the pointer.
            var result = this.editor.HitTest(point);
            this.UpdateHitTestInfo(result, point);
        }

        void OnSyntaxEditorMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the editor only hides the box; it is kept for reuse.
            if (this.Border != null) this.Border.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// LastPoint, Border and ToolTipRun are created together on the first hit and reused
        /// afterwards.
        /// </summary>
        Point LastPoint { get; set; }
        Border Border { get; set; }
        Run ToolTipRun { get; set; }
        private void UpdateHitTestInfo(IHitTestResult result, Point point)
        {
            if (result != null)
            {
                try
                {
                    // The hover box, a white bordered TextBlock, is built once and added to
                    // TheContainer so it floats over the editor.
                    if (this.Border == null)
                    {
                        this.LastPoint = new Point();
                        this.ToolTipRun = new Run();
                        var tip = new TextBlock(this.ToolTipRun);
                        tip.Background = Brushes.Transparent;
                        tip.HorizontalAlignment = HorizontalAlignment.Left;
                        tip.VerticalAlignment = VerticalAlignment.Top;
                        
                        this.Border = new Border();
                        this.Border.Background = Brushes.White;
                        this.Border.BorderThickness = new Thickness(1);
                        this.Border.BorderBrush = Brushes.Black;
                        this.Border.HorizontalAlignment = HorizontalAlignment.Left;
                        this.Border.Padding = new Thickness(4);
                        this.Border.VerticalAlignment = VerticalAlignment.Top;
                        ((IAddChild)this.Border).AddChild(tip);
                        ((IAddChild)this.TheContainer).AddChild(this.Border);
                    }

                    // The editor's line is 0-based and the coverage code lines are 1-based, hence
                    // the +1; the character index is likewise shifted by one below.
                    int lineNumber = result.Position.Line + 1;
                    int charNumber = result.Position.Character;

                    // Returning here skips the hide at the end, so without a document the box
                    // keeps its last state.
                    if (Document == null) return;

                    var dontshow = true;
                    var currentLine = this.Document.CodeLineForLine(lineNumber);
                    if (currentLine != null)
                    {
                        var points = currentLine.PointsAtPosition(charNumber + 1);
                        if (points.Count() > 0)
                        {
                            // Where points overlap, the least visited one is shown.
                            var firstPoint = points.OrderBy(p=>p.VisitCount).First(); //If there is more than one group them according to the least visited!
                            // Unvisited points show no box, since dontshow stays true.
                            if (firstPoint != null && firstPoint.VisitCount > 0)
                            {
                                // The text is only rewritten when the count differs from the last
                                // shown count, which is shared across lines.
                                if (_lastVisitCount != firstPoint.VisitCount)
                                {
                                    this.ToolTipRun.Text = "Visit Count: " + firstPoint.VisitCount.ToString(); 
                                    _lastVisitCount = firstPoint.VisitCount;
                                }
                                if (this.Border.Visibility != Visibility.Visible) this.Border.Visibility = Visibility.Visible;
                                // The box moves only when the pointer leaves a 10-pixel square
                                // around the last anchor: from (100,100), a move to (105,108)
                                // keeps it, a move to (111,100) moves it.
                                if (this.LastPoint.X + 10 < point.X ||
                                    this.LastPoint.X - 10 > point.X ||
                                    this.LastPoint.Y + 10 < point.Y ||
                                    this.LastPoint.Y - 10 > point.Y)
                                {
                                    this.LastPoint = point;
                                    // The box sits 12 pixels right of and 32 pixels above the
                                    // pointer, so (111,100) gives a margin of (123,68).
                                    this.Border.Margin = new Thickness(point.X + 12, point.Y - 32, 0, 0);
                                }
                                dontshow = false;
                            }
                        }
                    }

                    // Any position without a visited point hides the box.
                    if (dontshow) this.Border.Visibility = Visibility.Hidden;
                }
                catch (Exception)
                {

                }
            }
        }
        #endregion
    }
}
