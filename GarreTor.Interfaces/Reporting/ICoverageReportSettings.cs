using System.Collections.Generic;

namespace GarreTor.Interfaces.Reporting
{
    /// <summary>
    /// The reports of one reporting configuration.
    /// </summary>
    public interface ICoverageReportSettings
    {
        IEnumerable<IReportOutputData> Reports { get; }
        bool ShowExcludedFooter { get; }
    }
}
