using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Interfaces.Reporting
{
    /// <summary>
    /// One report to write: its type, format and file (or folder).
    /// </summary>
    public interface IReportOutputData
    {
        CoverageReportType ReportType { get; }
        ReportFormat Format { get; }
        string OutputPath { get; }
    }
}
