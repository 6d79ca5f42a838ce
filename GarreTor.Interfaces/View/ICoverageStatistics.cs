namespace GarreTor.Interfaces.View
{
    /// <summary>
    /// The coverage figures of an element; excluded children are left out.
    /// </summary>
    public interface ICoverageStatistics
    {
        int TotalSequencePoints { get; }
        int VisitedSequencePoints { get; }
        double VisitedSequencePointPercentage { get; }

        int TotalBranchPoints { get; }
        int VisitedBranchPoints { get; }
        double VisitedBranchPointPercentage { get; }

        int TotalMethods { get; }
        int VisitedMethods { get; }
        double VisitedMethodPercentage { get; }

        /// <summary>
        /// Source lines on which a sequence point starts; a line is visited when one of its points is.
        /// </summary>
        int TotalLines { get; }
        int VisitedLines { get; }
        double VisitedLinePercentage { get; }

        /// <summary>
        /// How often the element was entered: for a method, the visits of its first sequence point;
        /// above it, the sum over its methods.
        /// </summary>
        long VisitedCount { get; }

        /// <summary>
        /// True when any point of the element was visited.
        /// </summary>
        bool Visited { get; }

        ICyclomaticComplexity CyclomaticComplexity { get; }
    }

    /// <summary>
    /// The cyclomatic complexity of the methods of an element.
    /// </summary>
    public interface ICyclomaticComplexity
    {
        int Maximum { get; }
        double Average { get; }
    }
}
