using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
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

        [XmlIgnore]
        public Dictionary<string, string> Params { get; private set; }

        /// <summary>
        /// The params as written between the brackets: "name=value, ..., name".
        /// </summary>
        [XmlAttribute("params")]
        public string ParamsText
        {
            get { return string.Join(", ", Params.Select(p => p.Value.Length > 0 ? p.Key + "=" + p.Value : p.Key).ToArray()); }
            set
            {
                Params.Clear();
                foreach (string pair in (value ?? string.Empty).Split(','))
                {
                    string[] nameValue = pair.Split(new[] { '=' }, 2);
                    if (nameValue[0].Trim().Length > 0)
                    {
                        Params[nameValue[0].Trim()] = nameValue.Length > 1 ? nameValue[1].Trim() : string.Empty;
                    }
                }
            }
        }
    }
}
