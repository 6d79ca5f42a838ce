/*
 * Adds background highlighting to a syntax editor for the code segments a coverage document
 * reports, using one classification type for visited spans and one for unvisited spans. The
 * constructor registers a background brush for each type in a registry shared by all instances,
 * taken from the theme or from fixed brushes when no theme is given. Classify walks the requested
 * lines and reads each line's text to find where its non-whitespace starts and ends. It clips each
 * of the document's segments for that line to those bounds before adding ranges. Setting Document
 * or changing either flag raises a classification change over the whole current snapshot.
 */
using System;
using System.IO;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Classification;
using ActiproSoftware.Text.Classification.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using GarreTor.Interfaces.Explorer;
using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Controls.SourceCodeViewer
{
	public class CodeHighligherClassifier : ClassifierBase, IHighlightingStyleRegistryProvider
	{
		private bool highlightIdentifiers;
		private bool highlightDocumentationComments = true;
		private SyntaxEditor syntaxEditor;
		private ICoverageViewDocument _document;

		/// <summary>
		/// These three fields are static, so every instance uses the same registry. Each
		/// constructor registers again with true passed to replace existing entries, so the brushes
		/// of the last classifier constructed apply to all of them.
		/// </summary>
		private static IClassificationType visitedClassificationType = new ClassificationType("Highlight1");
		private static IClassificationType unvisitedClassificationType = new ClassificationType("Highlight2");
		private static HighlightingStyleRegistry styleRegistry = new HighlightingStyleRegistry();

		public ICoverageViewDocument Document
		{
			get {
				return _document;
			}
			set
			{
				_document = value;
				// The editor must already have an active view when Document is assigned.
				ITextSnapshot currentSnapshot = syntaxEditor.ActiveView.CurrentSnapshot;
				OnClassificationChanged(new ClassificationChangedEventArgs(new TextSnapshotRange(currentSnapshot, currentSnapshot.TextRange)));
			}
		}

		public CodeHighligherClassifier( SyntaxEditor syntaxEditor, ICoverageViewDocument document, ITheme theme ) : base("Custom Classifier")
		{
			_document = document;
			this.syntaxEditor = syntaxEditor;
			if (theme != null)
			{
				CodeHighligherClassifier.styleRegistry.Register(CodeHighligherClassifier.visitedClassificationType, new HighlightingStyle { Background = theme.HighlightVisitedCodeColor}, true);
				CodeHighligherClassifier.styleRegistry.Register(CodeHighligherClassifier.unvisitedClassificationType, new HighlightingStyle { Background = theme.HighlightUnvisitedCodeColor }, true);
			} else
			{
                CodeHighligherClassifier.styleRegistry.Register(CodeHighligherClassifier.visitedClassificationType, new HighlightingStyle { Background = System.Windows.Media.Brushes.LightBlue }, true);
				CodeHighligherClassifier.styleRegistry.Register(CodeHighligherClassifier.unvisitedClassificationType, new HighlightingStyle { Background = System.Windows.Media.Brushes.Pink }, true);
			}
		}

		public override void Classify(TextSnapshotRange snapshotRange, IClassifierResultSet resultSet)
		{
			// Nothing is added unless the result set already holds at least one result.
			if (resultSet.Results.Count == 0)
			{
				return;
			}
			IClassifierResult classifierResult =resultSet.Results[0];
			int startLine = snapshotRange.StartLine.Index;
			int endLine = snapshotRange.EndLine.Index;
			IClassificationRangeCollection ranges = new ClassificationRangeCollection();
			if ( Document != null)
			{
				// One line is read from this reader per editor line, so the reader stays in step
				// with i as long as DetermineFirstNonWhiteSpace always consumes exactly one line.
				using (StringReader sr = new StringReader(snapshotRange.Text))
				{
					for (int i = startLine; i <= endLine; i++)
					{
					    int start;
						int end;
						DetermineFirstNonWhiteSpace(sr, out start, out end);

						// Coverage lines are 1-based while editor line indexes are 0-based.
						ICoverageViewCodeLine codeLineFor = Document.CodeLineForLine(i+ 1);
						if (codeLineFor != null)
						{
						    foreach (ICoverageViewCodeLineSegment segment in codeLineFor.Segments)
						    {
						        // Segments that end at or before the first non-whitespace column
						        // are skipped. For "    x = 1;", start is 4 and end is 10. A
						        // segment with columns 1 to 11 passes (5 < 11) and is clipped to
						        // 0-based columns 4 to 10, leaving out the indentation. A segment
						        // ending at column 5 fails (5 < 5) and is dropped.
						        if (start+1 < segment.EndColumn)
                                {
						            // Map from 1-based base to 0 based
						            TextRange range = snapshotRange.Snapshot.PositionRangeToTextRange
						                (
						                    new TextPositionRange
						                        (
						                            i, 
						                            Math.Max(start, segment.StartColumn - 1), 
						                            i, 
						                            Math.Min(end, segment.EndColumn-1) 
						                        )
						                );
						            if (segment.Visited)
						            {
						                ranges.Add(new ClassificationRange(range, CodeHighligherClassifier.visitedClassificationType));
						            } else
						            {
						                ranges.Add(new ClassificationRange(range, CodeHighligherClassifier.unvisitedClassificationType));
                                    }
						        }
						    }
					    }
				    }
				}
			}
			if (ranges.Count > 0)
			{
				resultSet.Results.Add(new ClassifierResult(this, ranges));
			}
		}

        /// <summary>
        /// Reads the next line and returns the 0-based index of its first non-whitespace character
        /// in start and its length in end. An all-whitespace line gives start equal to end. When
        /// the reader is exhausted, Peek returns -1 and both stay 0.
        /// </summary>
        private void DetermineFirstNonWhiteSpace( StringReader sr, out int start, out int end)
        {
            start = 0;
            end = 0;
            if (sr.Peek() > 0)
            {
                string line = sr.ReadLine();
                end = line.Length;
                foreach (char ch in line)
                {
                    if (!Char.IsWhiteSpace(ch))
                    {
                        return;
                    }
                    ++start;
                }
            }
            return;
        }

	    public bool HighlightDocumentationComments
		{
			get
			{
				return highlightDocumentationComments;
			}
			set
			{
				// An unchanged value returns early, so no full reclassification is raised.
				if (highlightDocumentationComments == value)
				{
					return;
				}
				highlightDocumentationComments = value;
				ITextSnapshot currentSnapshot = syntaxEditor.ActiveView.CurrentSnapshot;
				OnClassificationChanged(new ClassificationChangedEventArgs(new TextSnapshotRange(currentSnapshot, currentSnapshot.TextRange)));
			}
		}

		public bool HighlightIdentifiers
		{
			get
			{
				return highlightIdentifiers;
			}
			set
			{
				if (highlightIdentifiers == value)
				{
					return;
				}
				highlightIdentifiers = value;
				ITextSnapshot currentSnapshot = syntaxEditor.ActiveView.CurrentSnapshot;
				OnClassificationChanged(new ClassificationChangedEventArgs(new TextSnapshotRange(currentSnapshot, currentSnapshot.TextRange)));
			}
		}

		/// <summary>
		/// Exposes the shared static registry so the editor can resolve the two classification
		/// types to the brushes registered in the constructor.
		/// </summary>
		public IHighlightingStyleRegistry HighlightingStyleRegistry
		{
			get
			{
				return CodeHighligherClassifier.styleRegistry;
			}
		}
	}
}
