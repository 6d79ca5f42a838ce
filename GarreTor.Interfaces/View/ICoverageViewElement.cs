using System;
using System.Collections.Generic;
using System.ComponentModel;
using GarreTor.Interfaces.Common;
using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Interfaces.View
{
    /// <summary>
    /// An element of a coverage view: the view itself, a module, namespace, class, property,
    /// method, document or instrumented point.
    /// </summary>
    public interface ICoverageViewElement : ICoverageSupportStatistics, ICoverageSupportFilter
    {
        string DisplayName { get; }

        /// <summary>
        /// The name filters match: assembly, namespace, full class or method name, document url.
        /// </summary>
        string ElementName { get; }

        NodeCoverageState NodeCoverageState { get; }
        ICoverageViewElement ParentElement { get; }
        bool IsParentExcluded { get; }

        /// <summary>
        /// The element's own figures (a class without its nested classes).
        /// </summary>
        ICoverageStatistics Statistics { get; }

        /// <summary>
        /// The figures of the element and everything beneath it.
        /// </summary>
        ICoverageStatistics StatisticsNested { get; }
    }

    /// <summary>
    /// The coverage of one build: its modules and documents, its settings and its tree.
    /// </summary>
    public interface ICoverageView : ICoverageViewElement, INotifyPropertyChanged
    {
        string BuildId { get; set; }
        DateTime Date { get; set; }
        IViewSetting ViewSetting { get; }
        ICoverageViewHeadNode HeadNode { get; }

        IEnumerable<ICoverageViewModule> Modules { get; }
        IEnumerable<ICoverageViewNamespace> Namespaces { get; }
        IEnumerable<ICoverageViewClass> Classes { get; }
        IEnumerable<ICoverageViewMethod> Methods { get; }
        IEnumerable<ICoverageViewDocument> Documents { get; }

        /// <summary>
        /// Reads a trend file and gives each module, namespace, class and method its history.
        /// </summary>
        void AddTrends(string trendFile, bool ignoreFailedBuilds);

        /// <summary>
        /// Shows documents under <paramref name="original"/> at <paramref name="replacement"/>.
        /// </summary>
        void ReplaceRebasedPath(string original, string replacement);
    }

    public interface ICoverageViewModule : ICoverageViewElement
    {
        string AssemblyName { get; }
        IEnumerable<ICoverageViewNamespace> Namespaces { get; }
        IEnumerable<ICoverageViewClass> Classes { get; }
        IEnumerable<ICoverageViewMethod> Methods { get; }
    }

    public interface ICoverageViewNamespace : ICoverageViewElement
    {
        IEnumerable<ICoverageViewClass> Classes { get; }
        IEnumerable<ICoverageViewMethod> Methods { get; }
    }

    public interface ICoverageViewClass : ICoverageViewElement
    {
        string FullName { get; }

        /// <summary>
        /// The enclosing class of a nested class; null for a top-level class.
        /// </summary>
        ICoverageViewClass ParentClass { get; }

        IEnumerable<ICoverageViewClass> NestedClasses { get; }
        IEnumerable<ICoverageViewMethod> Methods { get; }
        IEnumerable<ICoverageViewDocument> Documents { get; }
    }

    /// <summary>
    /// A property of a class, grouping its get_ and set_ methods.
    /// </summary>
    public interface ICoverageViewProperty : ICoverageViewElement
    {
        IEnumerable<ICoverageViewMethod> Methods { get; }
    }

    public interface ICoverageViewMethod : ICoverageViewElement
    {
        /// <summary>
        /// Class full name and method name, e.g. "Ns.Type.get_Count".
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// The method's parameter and return types as the coverage file gives them.
        /// </summary>
        string MethodSignature { get; }

        int CyclomaticComplexity { get; }

        /// <summary>
        /// The first line of its first sequence point; 0 without one.
        /// </summary>
        int CoverageStartLine { get; }

        IEnumerable<ICoverageViewDocument> Documents { get; }
        IEnumerable<ICoverageViewInstrumentedPoint> SequencePoints { get; }
        IEnumerable<ICoverageViewInstrumentedPoint> BranchPoints { get; }
    }

    /// <summary>
    /// A sequence point (with its place in a document) or a branch point.
    /// </summary>
    public interface ICoverageViewInstrumentedPoint : ICoverageViewElement
    {
        bool IsSequencePoint { get; }
        long VisitCount { get; }
        int StartLine { get; }
        int StartColumn { get; }
        int EndLine { get; }
        int EndColumn { get; }
        ICoverageViewDocument Document { get; }
    }

    /// <summary>
    /// A source file of the view.
    /// </summary>
    public interface ICoverageViewDocument : ICoverageViewElement
    {
        /// <summary>
        /// The file's path, after the view's rebased paths.
        /// </summary>
        string Url { get; }

        /// <summary>
        /// True for the document of points that have no source file.
        /// </summary>
        bool IsNoneDocument { get; }

        SourceFileState SourceFileHasChanged();

        IEnumerable<ICoverageViewMethod> Methods { get; }
        IEnumerable<ICoverageViewInstrumentedPoint> SequencePoints { get; }
        IEnumerable<ICoverageViewCodeLine> CodeLines { get; }

        /// <summary>
        /// The code line of a 1-based line number; null for a line with no sequence point.
        /// </summary>
        ICoverageViewCodeLine CodeLineForLine(int line);
    }

    /// <summary>
    /// A source line that sequence points cover.
    /// </summary>
    public interface ICoverageViewCodeLine
    {
        int LineNumber { get; }

        /// <summary>
        /// The highest visit count of the points on the line.
        /// </summary>
        long VisitCount { get; }

        /// <summary>
        /// The lowest visit count of the points on the line.
        /// </summary>
        long MinimumVisits { get; }

        IEnumerable<ICoverageViewCodeLineSegment> Segments { get; }

        /// <summary>
        /// The points whose span holds the 1-based column.
        /// </summary>
        IEnumerable<ICoverageViewInstrumentedPoint> PointsAtPosition(int column);
    }

    /// <summary>
    /// The 1-based columns of a line that one sequence point covers.
    /// </summary>
    public interface ICoverageViewCodeLineSegment
    {
        int StartColumn { get; }
        int EndColumn { get; }
        bool Visited { get; }
    }
}
