using GarreTor.Framework.Reports;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Framework.Configuration
{
    /// <summary>
    /// The one report the Explorer's report window asks for: of which view, its type, format and
    /// file (or folder), and whether it is opened once written.
    /// </summary>
    public class ReportGenerationSettings : CoverageReportSettings
    {
        public ICoverageView View { get; set; }
        public string FileName { get; set; }
        public CoverageReportType ReportType { get; set; }
        public ReportFormat ReportFormat { get; set; }
        public bool DisplayAfterGeneration { get; set; }
    }
}
