using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using GarreTor.Framework.Models.Trends;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Reporting;
using GarreTor.Utilities;

namespace GarreTor.Framework.Reports
{
    /// <summary>
    /// One reporting configuration: the coverage files to merge, how to filter, hide and sort
    /// them, the thresholds, the trend files and the reports to write.
    /// </summary>
    public class CoverageReportSettings : ICoverageReportSettings
    {
        public const string DefaultMergeFileName = "CoverageMerge.xml";
        public const int DefaultShowMaxFailed = 50;

        public CoverageReportSettings()
        {
            CoverageFiles = new List<string>();
            CoverageFilters = new List<CoverageFilterData>();
            MinimumCoverage = new List<CoverageThreshold>();
            SatisfactoryCoverage = new List<CoverageThreshold>();
            ReportOutputs = new List<ReportOutputData>();
            ShowMaxFailed = DefaultShowMaxFailed;
            SettingsFileName = string.Empty;
        }

        /// <summary>The settings file this configuration was read from; "" for the command line.</summary>
        [XmlIgnore]
        public string SettingsFileName { get; set; }

        /// <summary>//cs: where to save this configuration; not itself saved.</summary>
        [XmlIgnore]
        public string SaveSettingsTo { get; set; }

        public List<string> CoverageFiles { get; private set; }
        public MergeFilterMode MergeFilterMode { get; set; }
        public string BuildId { get; set; }
        public string SaveMergedTo { get; set; }
        public bool ReportInvalidFiles { get; set; }

        public bool ClearCoverageFilters { get; set; }
        public List<CoverageFilterData> CoverageFilters { get; private set; }
        public ViewFilterStyle FilterStyle { get; set; }
        public ViewSortStyle SortStyle { get; set; }

        public List<CoverageThreshold> MinimumCoverage { get; private set; }
        public bool MinimumCoverageIsSatisfactory { get; set; }

        /// <summary>The //sct rules; without any, the default SequencePoints:95.</summary>
        public List<CoverageThreshold> SatisfactoryCoverage { get; private set; }

        [XmlIgnore]
        public IEnumerable<CoverageThreshold> SatisfactoryRules
        {
            get
            {
                return SatisfactoryCoverage.Count > 0 ? SatisfactoryCoverage
                    : new[] { new CoverageThreshold { Metric = TrendCoverageMetric.SymbolCoverage, Value = 95 } };
            }
        }
        public int ShowMaxFailed { get; set; }

        public string AppendTrendTo { get; set; }
        public string LoadTrendFrom { get; set; }
        public bool IgnoreFailedBuilds { get; set; }

        public string OutputPath { get; set; }
        public string ProjectName { get; set; }
        public int TopUncovered { get; set; }
        public CoverageFilterType ReportDataFilter { get; set; }
        public string XsltPath { get; set; }
        public bool Quiet { get; set; }
        public bool ShowExcludedFooter { get; set; }

        public List<ReportOutputData> ReportOutputs { get; private set; }

        [XmlIgnore]
        public IEnumerable<IReportOutputData> Reports
        {
            get { return ReportOutputs.Cast<IReportOutputData>(); }
        }

        public void AddReportOutput(ReportOutputData report)
        {
            ReportOutputs.Add(report);
        }

        public void ClearReports()
        {
            ReportOutputs.Clear();
        }

        /// <summary>
        /// Writes the configuration as a settings file (//cs).
        /// </summary>
        public void Save(string path)
        {
            FileUtilities.EnsureDirectoryExists(path);
            using (var writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(CoverageReportSettings)).Serialize(writer, this);
            }
        }

        /// <summary>
        /// Reads a settings file (//cr); what the file holds that no setting knows is left out with
        /// a warning in messages.
        /// </summary>
        public static CoverageReportSettings Load(string path, List<string> messages)
        {
            var serializer = new XmlSerializer(typeof(CoverageReportSettings));
            serializer.UnknownNode += (sender, e) => messages.Add(string.Format(
                "Warning: '{0}' line {1}: the setting '{2}' is unknown and was ignored.", path, e.LineNumber, e.Name));
            using (var reader = new StreamReader(path))
            {
                var settings = (CoverageReportSettings)serializer.Deserialize(reader);
                settings.SettingsFileName = path;
                return settings;
            }
        }
    }

    /// <summary>
    /// A //cf filter: the pattern, the kind of element it matches, whether the pattern is a
    /// regular expression (else a wildcard) and whether matches are kept (else excluded).
    /// </summary>
    public class CoverageFilterData
    {
        public string Pattern { get; set; }
        public CoverageFilterType FilterType { get; set; }
        public bool IsRegex { get; set; }
        public bool IsInclude { get; set; }
    }

    /// <summary>
    /// The item kinds a threshold rule applies to; View is the whole merged coverage.
    /// </summary>
    public enum ThresholdItemType
    {
        View,
        Assembly,
        Namespace,
        Class,
        Method,
        Document
    }

    /// <summary>
    /// A //mc or //sct rule: items of ItemType whose name matches Pattern (all when empty) need
    /// at least Value of Metric; for CyclomaticComplexity, Value is the most allowed.
    /// </summary>
    public class CoverageThreshold
    {
        public TrendCoverageMetric Metric { get; set; }
        public double Value { get; set; }
        public ThresholdItemType ItemType { get; set; }
        public string Pattern { get; set; }
    }
}
