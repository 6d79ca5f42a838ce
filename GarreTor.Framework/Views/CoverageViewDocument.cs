/*
 * Models one source file of a view and the sequence points that touch each of its lines. The view
 * finds a document by its original url; Url shows that url rebased through the view, and
 * SourceFileHasChanged checks the rebased path on disk against the view's date. The line map is
 * built from SequencePointList on first use and dropped by ResetStatistics, so points added after
 * the first build show only after a reset. Each code line hands out segments that say which
 * columns of that line a point covers and whether the point was visited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// A source file of the view, with the code lines its sequence points cover.
    /// </summary>
    public class CoverageViewDocument : CoverageViewElement, ICoverageViewDocument, IComparable
    {
        /// <summary>
        /// Maps a line number to its code line; null until Lines first runs, and again after
        /// ResetStatistics.
        /// </summary>
        private Dictionary<int, CoverageViewCodeLine> _codeLines;

        internal CoverageViewDocument(CoverageView view, string url)
            : base(view, view)
        {
            OriginalUrl = url;
            SequencePointList = new List<CoverageViewPoint>();
        }

        /// <summary>
        /// The url as the coverage file gives it, before rebasing.
        /// </summary>
        public string OriginalUrl { get; private set; }

        internal List<CoverageViewPoint> SequencePointList { get; private set; }

        public string Url
        {
            // The none document has an empty url, which is returned without rebasing.
            get { return IsNoneDocument ? OriginalUrl : View.Rebase(OriginalUrl); }
        }

        public bool IsNoneDocument
        {
            get { return OriginalUrl.Length == 0; }
        }

        public override CoverageViewElementType ElementType { get { return CoverageViewElementType.File; } }
        /// <summary>
        /// Keeps the text after the last slash or backslash. A url with neither is shown whole,
        /// because LastIndexOfAny returns -1 and the substring starts at 0.
        /// </summary>
        public override string DisplayName { get { return IsNoneDocument ? "(no source)" : Url.Substring(Url.LastIndexOfAny(new[] { '/', '\\' }) + 1); } }
        public override string ElementName { get { return Url; } }
        public override string Signature { get { return OriginalUrl; } }

        /// <summary>
        /// A document has no parent to be excluded through.
        /// </summary>
        public override bool IsExcluded
        {
            get { return FilterExcluded; }
        }

        public IEnumerable<ICoverageViewMethod> Methods
        {
            get { return AllMethods(); }
        }

        public IEnumerable<ICoverageViewInstrumentedPoint> SequencePoints
        {
            get { return SequencePointList; }
        }

        public IEnumerable<ICoverageViewCodeLine> CodeLines
        {
            // Sorted by line number because the dictionary itself keeps no order.
            get { return Lines.Values.OrderBy(l => l.LineNumber); }
        }

        public ICoverageViewCodeLine CodeLineForLine(int line)
        {
            CoverageViewCodeLine codeLine;
            // Returns null for a line that no sequence point covers.
            return Lines.TryGetValue(line, out codeLine) ? codeLine : null;
        }

        /// <summary>
        /// NotFound when the file is missing, Outofdate when it was written after the coverage was.
        /// </summary>
        public SourceFileState SourceFileHasChanged()
        {
            string url = Url;
            // The rebased Url is checked, so a rebased path that leads to a missing file gives
            // NotFound.
            if (IsNoneDocument || !File.Exists(url))
            {
                return SourceFileState.NotFound;
            }
            // Both times are compared in UTC; Date is converted because it defaults to local time.
            return File.GetLastWriteTimeUtc(url) > View.Date.ToUniversalTime() ? SourceFileState.Outofdate : SourceFileState.Available;
        }

        internal override IEnumerable<CoverageViewMethod> AllMethods()
        {
            // Lists each method with points in this file once, however many of its points lie
            // here.
            return SequencePointList.Select(p => p.Method).Distinct();
        }

        internal override void ResetStatistics()
        {
            base.ResetStatistics();
            // Dropping the line map along with the figures makes it rebuild on its next use.
            _codeLines = null;
        }

        public int CompareTo(object other)
        {
            // Compares rebased urls, ignoring case; the other object must be a
            // CoverageViewDocument or the cast throws.
            return string.Compare(Url, ((CoverageViewDocument)other).Url, StringComparison.OrdinalIgnoreCase);
        }

        private Dictionary<int, CoverageViewCodeLine> Lines
        {
            get
            {
                if (_codeLines == null)
                {
                    var lines = new Dictionary<int, CoverageViewCodeLine>();
                    // Hidden points and points without a positive start line are left out, so they
                    // appear on no code line.
                    foreach (var point in SequencePointList.Where(p => p.StartLine != CoverageViewPoint.HiddenLine && p.StartLine > 0))
                    {
                        for (int line = point.StartLine; line <= Math.Max(point.StartLine, point.EndLine); line++)
                        {
                            CoverageViewCodeLine codeLine;
                            if (!lines.TryGetValue(line, out codeLine))
                            {
                                codeLine = new CoverageViewCodeLine(line);
                                lines.Add(line, codeLine);
                            }
                            codeLine.Points.Add(point);
                        }
                    }
                    _codeLines = lines;
                }
                return _codeLines;
            }
        }
    }

    /// <summary>
    /// A source line and the sequence points that cover it.
    /// </summary>
    public class CoverageViewCodeLine : ICoverageViewCodeLine
    {
        internal CoverageViewCodeLine(int lineNumber)
        {
            LineNumber = lineNumber;
            Points = new List<CoverageViewPoint>();
        }

        public int LineNumber { get; private set; }
        internal List<CoverageViewPoint> Points { get; private set; }

        public long VisitCount
        {
            // Max and Min need at least one point; Lines adds a point to each code line as soon as
            // it creates it.
            get { return Points.Max(p => p.VisitCount); }
        }

        /// <summary>
        /// A line with one visited and one unvisited point has a VisitCount above zero but
        /// MinimumVisits 0, which marks it as partly covered.
        /// </summary>
        public long MinimumVisits
        {
            get { return Points.Min(p => p.VisitCount); }
        }

        public IEnumerable<ICoverageViewCodeLineSegment> Segments
        {
            get { return Points.Select(SegmentOf); }
        }

        public IEnumerable<ICoverageViewInstrumentedPoint> PointsAtPosition(int column)
        {
            return Points.Where(p =>
            {
                var segment = SegmentOf(p);
                // The column range is inclusive at both ends.
                return segment.StartColumn <= column && column <= segment.EndColumn;
            });
        }

        /// <summary>
        /// The columns of this line the point covers: from its start column on its first line, to
        /// its end column on its last line, the whole line in between.
        /// </summary>
        private CoverageViewCodeLineSegment SegmentOf(CoverageViewPoint point)
        {
            return new CoverageViewCodeLineSegment
            {
                StartColumn = LineNumber == point.StartLine ? point.StartColumn : 1,
                EndColumn = LineNumber == point.EndLine || point.EndLine < point.StartLine ? point.EndColumn : int.MaxValue,
                Visited = point.VisitCount > 0
            };
        }
    }

    public class CoverageViewCodeLineSegment : ICoverageViewCodeLineSegment
    {
        public int StartColumn { get; internal set; }
        public int EndColumn { get; internal set; }
        public bool Visited { get; internal set; }
    }
}
