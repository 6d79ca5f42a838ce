using System;
using System.Collections.Generic;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Reporting;

namespace GarreTor.Framework.Reports
{
    /// <summary>
    /// One report to write. Without an OutputPath the file takes the report type's name in the
    /// configuration's output folder. Params are the name-value pairs of 'params ( ... )'.
    /// </summary>
    public class ReportOutputData : IReportOutputData
    {
        public ReportOutputData()
        {
            Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public CoverageReportType ReportType { get; set; }
        public ReportFormat Format { get; set; }
        public string OutputPath { get; set; }
        public Dictionary<string, string> Params { get; private set; }
    }
}
