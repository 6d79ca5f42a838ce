using System.Xml.Serialization;
using GarreTor.Framework.Reports;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// The report the report window asks for: one report of a type and format written to FileName
    /// (a folder for the full report) from the open view, opened afterwards if asked.
    /// BackgroundReportGenerator turns it into the settings' single report output.
    /// </summary>
    public class ReportGenerationSettings : CoverageReportSettings
    {
        public string FileName { get; set; }
        public CoverageReportType ReportType { get; set; }
        public ReportFormat ReportFormat { get; set; }
        public bool DisplayAfterGeneration { get; set; }

        [XmlIgnore]
        public ICoverageView View { get; set; }
    }
}
