/*
 * Turns a coverage view into report files. CreateReports walks the configured reports, and
 * WriteReport has CreateXml build one XML tree per report. That tree is then either saved, after
 * StripData for an Xml report, or run through Transform. CreateXml picks the tree's shape from the
 * report type name. Every node comes from Item, which copies the nested statistics and asks a
 * per-report Context for the node's state and for the filtered, sorted order of its children.
 * Trends and Diff reports also read the earlier builds held in the view's Trends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using GarreTor.Framework.Models.Trends;
using GarreTor.Framework.Views;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Reporting;
using GarreTor.Interfaces.View;
using GarreTor.Utilities;

namespace GarreTor.Framework.Reports
{
    /// <summary>
    /// Writes the reports of a configuration from a coverage view. Every report is made as XML;
    /// an Html report is that XML through an XSLT (the one shipped in this assembly, or the
    /// settings' XsltPath). Hidden, excluded and sorted items follow the settings' styles.
    /// </summary>
    public static class ReportBuilder
    {
        /// <summary>
        /// Manifest resource name of the stylesheet embedded in this assembly; it is used when
        /// XsltPath is missing.
        /// </summary>
        private const string DefaultXslt = "GarreTor.Framework.Reports.CoverageReport.xslt";
        /// <summary>
        /// Classes kept per module by the top reports when TopUncovered is zero or less.
        /// </summary>
        private const int DefaultTop = 10;

        /// <summary>
        /// Writes every report of the settings; the result holds whether all were written and
        /// their paths.
        /// </summary>
        public static GarreTor.Interfaces.Tuple<bool, List<string>> CreateReports(ICoverageView view, CoverageReportSettings settings, TextWriter output)
        {
            // One path per report, in the order of settings.Reports.
            var paths = new List<string>();
            foreach (IReportOutputData report in settings.Reports)
            {
                // An exception here leaves the loop, so later reports are not written and nothing
                // is returned.
                string path = WriteReport(view, settings, report);
                paths.Add(path);
                // With a null writer the reports are written silently.
                if (output != null)
                {
                    output.WriteLine("{0} report written to '{1}'.", report.ReportType, path);
                }
            }
            return new GarreTor.Interfaces.Tuple<bool, List<string>>(true, paths);
        }

        private static string WriteReport(ICoverageView view, CoverageReportSettings settings, IReportOutputData report)
        {
            XDocument xml = CreateXml(view, settings, report);
            string path;
            // A full report is a folder holding index.html, and it is always transformed, whatever
            // Format says.
            if (report.ReportType == CoverageReportType.FullCoverageReport)
            {
                // A folder: the output path of the report, else //op.
                string folder = !StringUtilities.IsStringMissing(report.OutputPath) ? report.OutputPath
                    : !StringUtilities.IsStringMissing(settings.OutputPath) ? settings.OutputPath : ".";
                // Creates the folder and any missing parents; an existing folder is kept.
                Directory.CreateDirectory(folder);
                path = Path.Combine(folder, "index.html");
                Transform(xml, settings.XsltPath, path);
                return path;
            }
            path = OutputFile(settings, report);
            // Ensures the file's folder exists before saving or transforming.
            FileUtilities.EnsureDirectoryExists(path);
            if (report.Format == ReportFormat.Xml)
            {
                // Only the saved XML is stripped; a transformed report always gets the full tree.
                StripData(xml.Root, settings.ReportDataFilter);
                xml.Save(path);
            }
            else
            {
                Transform(xml, settings.XsltPath, path);
            }
            return path;
        }

        /// <summary>
        /// The report's own path, else the report type's name in the //op folder; an //op with a
        /// file extension names the file itself.
        /// </summary>
        private static string OutputFile(CoverageReportSettings settings, IReportOutputData report)
        {
            if (!StringUtilities.IsStringMissing(report.OutputPath))
            {
                return report.OutputPath;
            }
            // The type name plus the format's extension, so Summary as Xml gives "Summary.xml";
            // every format other than Xml gets ".html".
            string name = report.ReportType + (report.Format == ReportFormat.Xml ? ".xml" : ".html");
            string folder = settings.OutputPath;
            if (StringUtilities.IsStringMissing(folder))
            {
                // Without //op, the file goes in the current directory.
                return name;
            }
            // A path with an extension that is not an existing folder names the file itself: //op
            // "out/cov.xml" gives that path, while //op "out" gives "out/Summary.xml" for an Xml
            // Summary. An existing folder named like "v1.0" still counts as a folder.
            return Path.HasExtension(folder) && !Directory.Exists(folder) ? folder : Path.Combine(folder, name);
        }

        private static void Transform(XDocument xml, string xsltPath, string path)
        {
            var xslt = new XslCompiledTransform();
            // The stylesheet is loaded and compiled again for each report.
            using (XmlReader reader = StringUtilities.IsStringMissing(xsltPath)
                ? XmlReader.Create(typeof(ReportBuilder).Assembly.GetManifestResourceStream(DefaultXslt))
                : XmlReader.Create(xsltPath))
            {
                xslt.Load(reader);
            }
            using (XmlReader input = xml.CreateReader())
            using (var writer = new StreamWriter(path))
            {
                // No XSLT arguments are passed, so the stylesheet sees only the report XML.
                xslt.Transform(input, null, writer);
            }
        }

        /// <summary>
        /// The report's data: the totals of the view on the root, and beneath it the items the
        /// report type names (modules, namespaces, classes, methods, documents, sections).
        /// </summary>
        internal static XDocument CreateXml(ICoverageView view, CoverageReportSettings settings, IReportOutputData report)
        {
            string type = report.ReportType.ToString();
            // ByMethods is true for type names starting with "Method", e.g.
            // MethodCCModuleClassCoverageTop, and makes every node graded by method coverage.
            var context = new Context
            {
                Setting = view.ViewSetting,
                ByMethods = type.StartsWith("Method", StringComparison.Ordinal)
            };
            // Summary, Trends and Diff use their own name. Otherwise the Method test comes before
            // the "CC" test, so MethodCC types get "Method" and SymbolCC types get "Complexity";
            // every other type gets "Symbol".
            string kind = report.ReportType == CoverageReportType.Summary || report.ReportType == CoverageReportType.Trends
                || report.ReportType == CoverageReportType.Diff ? type
                : context.ByMethods ? "Method"
                : type.Contains("CC") ? "Complexity" : "Symbol";
            // The root carries the whole view's totals and state.
            var root = Item(context, "CoverageReport", view, view.DisplayName);
            root.Add(new XAttribute("type", type), new XAttribute("kind", kind),
                new XAttribute("project", settings.ProjectName ?? string.Empty),
                new XAttribute("buildId", view.BuildId ?? string.Empty),
                new XAttribute("date", view.Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                new XAttribute("threshold", Number(view.ViewSetting.SatisfactoryCoverageThreshold)));

            switch (report.ReportType)
            {
                case CoverageReportType.Summary:
                    break;
                case CoverageReportType.FullCoverageReport:
                    // Modules go down to methods, followed by one Source for each document that is
                    // not the none document.
                    root.Add(Modules(view, context, 4));
                    root.Add(context.Arrange(view.Documents.Where(d => !d.IsNoneDocument)).Select(Source));
                    break;
                case CoverageReportType.UncoveredCodeSections:
                    // Keeps only documents, then methods, then sections of sequence points in that
                    // document that were never visited. A method with no such section is dropped,
                    // and then any document left without methods.
                    root.Add(context.Arrange(view.Documents).Select(d => Item(context, "Document", d, d.Url,
                        context.Arrange(d.Methods).Select(m => Item(context, "Method", m, m.FullName,
                            m.SequencePoints.Where(p => p.Document == d && p.VisitCount == 0).Select(Section)))
                            .Where(m => m.HasElements)))
                        .Where(d => d.HasElements));
                    break;
                case CoverageReportType.SymbolCCModuleClassCoverageTop:
                case CoverageReportType.MethodCCModuleClassCoverageTop:
                case CoverageReportType.SymbolCCModuleClassFailedCoverageTop:
                case CoverageReportType.MethodCCModuleClassFailedCoverageTop:
                    // The Failed variants keep only classes below their grade threshold.
                    bool failedOnly = type.Contains("Failed");
                    int top = settings.TopUncovered > 0 ? settings.TopUncovered : DefaultTop;
                    // Within each module the kept classes are ordered by their highest complexity,
                    // largest first, and cut to top. OrderByDescending is stable, so ties keep
                    // Arrange's order. A module with no class left still appears, empty.
                    root.Add(context.Arrange(view.Modules).Select(m => Item(context, "Module", m, m.DisplayName,
                        context.Arrange(m.Classes).Where(c => !failedOnly || context.Failed(c))
                            .OrderByDescending(c => c.StatisticsNested.CyclomaticComplexity.Maximum)
                            .Take(top)
                            .Select(c => Item(context, "Class", c, c.FullName)))));
                    break;
                case CoverageReportType.Trends:
                case CoverageReportType.Diff:
                    // Trend rows go under the root, which also receives the metric and level
                    // attributes.
                    root.Add(TrendItems(view, settings, report, root));
                    break;
                default:
                    if (type.Contains("SourceCode"))
                    {
                        // SourceCode types nest documents, classes and methods by suffix:
                        // "ClassMethod" gives 3, "Class" gives 2, and anything else gives
                        // documents only.
                        int depth = type.EndsWith("ClassMethod", StringComparison.Ordinal) ? 3 : type.EndsWith("Class", StringComparison.Ordinal) ? 2 : 1;
                        root.Add(Documents(view, context, depth));
                    }
                    else
                    {
                        // Module types go down to the level their name ends with: "Method" gives
                        // 4, "Class" 3, "Namespace" 2, and anything else modules only. A name
                        // ending in "ClassMethod" ends in "Method" and so reaches methods.
                        int depth = type.EndsWith("Method", StringComparison.Ordinal) ? 4
                            : type.EndsWith("Class", StringComparison.Ordinal) ? 3
                            : type.EndsWith("Namespace", StringComparison.Ordinal) ? 2 : 1;
                        root.Add(Modules(view, context, depth));
                    }
                    break;
            }
            return new XDocument(root);
        }

        private static IEnumerable<XElement> Modules(ICoverageView view, Context context, int depth)
        {
            // Once depth runs out a level passes null children, and XElement ignores null content,
            // so the node becomes a leaf; depth 2, for example, stops at namespaces.
            return context.Arrange(view.Modules).Select(m => Item(context, "Module", m, m.DisplayName, depth < 2 ? null
                : context.Arrange(m.Namespaces).Select(n => Item(context, "Namespace", n, n.DisplayName, depth < 3 ? null
                    : context.Arrange(n.Classes).Select(c => Item(context, "Class", c, c.FullName, depth < 4 ? null
                        : context.Arrange(c.Methods).Select(f => Item(context, "Method", f, f.DisplayName))))))));
        }

        private static IEnumerable<XElement> Documents(ICoverageView view, Context context, int depth)
        {
            // Classes are taken from the whole view and kept when they list the document, and
            // methods the same way, so a class spread over two files appears under both.
            return context.Arrange(view.Documents).Select(d => Item(context, "Document", d, d.Url, depth < 2 ? null
                : context.Arrange(view.Classes.Where(c => c.Documents.Contains(d))).Select(c => Item(context, "Class", c, c.FullName, depth < 3 ? null
                    : context.Arrange(c.Methods.Where(f => f.Documents.Contains(d))).Select(f => Item(context, "Method", f, f.DisplayName))))));
        }

        private static XElement Item(Context context, string name, ICoverageViewElement element, string displayName, IEnumerable<XElement> children = null)
        {
            ICoverageStatistics s = element.StatisticsNested;
            // Counts stay integers while percentages and averages go through Number; a null
            // displayName becomes "".
            return new XElement(name,
                new XAttribute("name", displayName ?? string.Empty),
                new XAttribute("state", context.State(element)),
                new XAttribute("sequencePoints", s.TotalSequencePoints),
                new XAttribute("visitedSequencePoints", s.VisitedSequencePoints),
                new XAttribute("symbolCoverage", Number(s.VisitedSequencePointPercentage)),
                new XAttribute("branchPoints", s.TotalBranchPoints),
                new XAttribute("visitedBranchPoints", s.VisitedBranchPoints),
                new XAttribute("branchCoverage", Number(s.VisitedBranchPointPercentage)),
                new XAttribute("methods", s.TotalMethods),
                new XAttribute("visitedMethods", s.VisitedMethods),
                new XAttribute("methodCoverage", Number(s.VisitedMethodPercentage)),
                new XAttribute("lines", s.TotalLines),
                new XAttribute("visitedLines", s.VisitedLines),
                new XAttribute("lineCoverage", Number(s.VisitedLinePercentage)),
                new XAttribute("visitCount", s.VisitedCount),
                new XAttribute("maxComplexity", s.CyclomaticComplexity.Maximum),
                new XAttribute("averageComplexity", Number(s.CyclomaticComplexity.Average)),
                children);
        }

        /// <summary>
        /// Trends: each item of the Level with the metric's value in every build of the trend file
        /// the view was given (//lt), an empty cell where a build lacks it, and its value now in the
        /// last column. Diff: the item's value now against the trend file's last build, where it
        /// changed by at least diffatleast (every item with showallitems).
        /// </summary>
        private static IEnumerable<XElement> TrendItems(ICoverageView view, CoverageReportSettings settings, IReportOutputData report, XElement root)
        {
            // Only ReportOutputData carries Params, so any other implementation fails this check.
            var data = report as ReportOutputData;
            string metricName, levelName;
            if (data == null || !data.Params.TryGetValue("TrendCoverageMetric", out metricName) || !data.Params.TryGetValue("Level", out levelName))
            {
                throw new ApplicationException("The " + report.ReportType + " report requires the params TrendCoverageMetric and Level.");
            }
            // The earlier builds come from view.Trends, but the report still requires //lt to be
            // set.
            if (StringUtilities.IsStringMissing(settings.LoadTrendFrom))
            {
                throw new ApplicationException("The " + report.ReportType + " report needs a trend file (//lt).");
            }
            var metric = ParseParam<TrendCoverageMetric>(metricName, "TrendCoverageMetric");
            var level = ParseParam<TrendLevel>(levelName, "Level");
            root.Add(new XAttribute("metric", metric), new XAttribute("level", level));
            // Assembly reads the view's modules, and Method, the last case, takes view.Methods.
            IEnumerable<ICoverageViewElement> items = level == TrendLevel.Assembly ? view.Modules.Cast<ICoverageViewElement>()
                : level == TrendLevel.Namespace ? view.Namespaces.Cast<ICoverageViewElement>()
                : level == TrendLevel.Class ? view.Classes.Cast<ICoverageViewElement>()
                : view.Methods;
            // The last of these builds is the comparison base for Diff.
            var builds = view.Trends.FilteredStatistics.ToList();
            var result = new List<XElement>();
            if (report.ReportType == CoverageReportType.Trends)
            {
                // One Build column per trend build, then one for the current view, which is never
                // marked failed.
                result.AddRange(builds.Select(b => Build(b.BuildId, b.Date, b.TestsFailed)));
                result.Add(Build(view.BuildId, view.Date, false));
                // Each item that is not excluded gets one value per trend build, empty where that
                // build lacks it, and its current value last.
                result.AddRange(items.Where(i => !i.IsExcluded).Select(i => new XElement("TrendItem", new XAttribute("name", i.ElementName),
                    builds.Select(b => new XElement("Value", new XAttribute("build", b.BuildId ?? string.Empty), new XAttribute("value", Number(Value(i, b, metric))))),
                    new XElement("Value", new XAttribute("build", view.BuildId), new XAttribute("value", Number(CoverageViewTrends.MetricValue(i.StatisticsNested, metric)))))));
                return result;
            }
            string text;
            // showallitems with an empty value or "true" in any case shows every item; any other
            // value, or no param, does not.
            bool showAll = data.Params.TryGetValue("showallitems", out text) && (text.Length == 0 || text.Equals("true", StringComparison.OrdinalIgnoreCase));
            // The sign of diffatleast is dropped, and a value that does not parse throws
            // FormatException.
            double atLeast = data.Params.TryGetValue("diffatleast", out text) ? Math.Abs(double.Parse(text, CultureInfo.InvariantCulture)) : 0;
            foreach (ICoverageViewElement item in items.Where(i => !i.IsExcluded))
            {
                double current = CoverageViewTrends.MetricValue(item.StatisticsNested, metric);
                // NaN when there are no trend builds or the last one lacks the item.
                double previous = builds.Count == 0 ? double.NaN : Value(item, builds[builds.Count - 1], metric);
                double difference = current - previous;
                // Without showAll an item needs a real, non-zero change of at least atLeast.
                // Current 80 and previous 75.5 give 4.5, which is shown with diffatleast 4 and
                // hidden with 5. A NaN difference from a missing previous value shows only with
                // showAll.
                if (showAll || (!double.IsNaN(difference) && difference != 0 && Math.Abs(difference) >= atLeast))
                {
                    result.Add(new XElement("DiffItem", new XAttribute("name", item.ElementName), new XAttribute("current", Number(current)),
                        new XAttribute("previous", Number(previous)), new XAttribute("difference", Number(difference))));
                }
            }
            return result;
        }

        private static XElement Build(string id, DateTime date, bool testsFailed)
        {
            // The date is cut to minutes here, while the root's date keeps seconds.
            return new XElement("Build", new XAttribute("id", id ?? string.Empty),
                new XAttribute("date", date.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)), new XAttribute("testsFailed", testsFailed));
        }

        /// <summary>
        /// The item's metric in that build of the trend file; NaN when the build lacks the item.
        /// </summary>
        private static double Value(ICoverageViewElement item, ICoverageTrendStatistic build, TrendCoverageMetric metric)
        {
            double value;
            // The view's build and the item's statistics are matched by being the same TrendBuild
            // object, not by id, so both must come from one loaded trend file.
            TrendBuild record = ((CoverageTrendStatistic)build).Build;
            ICoverageTrendStatistic own = item.Trends.FilteredStatistics.FirstOrDefault(s => ((CoverageTrendStatistic)s).Build == record);
            // Values are keyed by the metric's enum name; a missing statistic or metric gives NaN,
            // which Number turns into an empty cell.
            return own != null && own.Values.TryGetValue(metric.ToString(), out value) ? value : double.NaN;
        }

        private static T ParseParam<T>(string value, string name) where T : struct
        {
            T result;
            // Names match ignoring case, and Enum.TryParse also accepts a numeric string as the
            // member with that value.
            if (!Enum.TryParse(value, true, out result))
            {
                throw new ApplicationException("'" + value + "' is not valid for the param " + name + "; use one of: " + string.Join(", ", Enum.GetNames(typeof(T))) + ".");
            }
            return result;
        }

        private static XElement Section(ICoverageViewInstrumentedPoint point)
        {
            return new XElement("Section",
                new XAttribute("startLine", point.StartLine), new XAttribute("startColumn", point.StartColumn),
                new XAttribute("endLine", point.EndLine), new XAttribute("endColumn", point.EndColumn));
        }

        /// <summary>
        /// A source file with the visits of each line; the text only when the file is found.
        /// </summary>
        private static XElement Source(ICoverageViewDocument document)
        {
            // A document missing on disk still gets its lines, with empty text.
            string[] text = File.Exists(document.Url) ? File.ReadAllLines(document.Url) : new string[0];
            // There are enough lines for both the file and the highest code line: a 40-line file
            // with code lines up to 42 gives 42 lines. With no code lines, DefaultIfEmpty(0)
            // leaves the file's own length.
            int count = Math.Max(text.Length, document.CodeLines.Select(l => l.LineNumber).DefaultIfEmpty(0).Max());
            var source = new XElement("Source", new XAttribute("name", document.Url));
            for (int number = 1; number <= count; number++)
            {
                ICoverageViewCodeLine line = document.CodeLineForLine(number);
                var element = new XElement("Line", new XAttribute("number", number),
                    number <= text.Length ? text[number - 1] : string.Empty);
                // Lines without a code line get no visits attribute.
                if (line != null)
                {
                    element.Add(new XAttribute("visits", line.MinimumVisits));
                }
                source.Add(element);
            }
            return source;
        }

        /// <summary>
        /// //rdf: keeps only the items of one kind in an xml report, directly under the root, without
        /// their children.
        /// </summary>
        private static void StripData(XElement root, CoverageFilterType keep)
        {
            // None keeps the full tree.
            if (keep == CoverageFilterType.None)
            {
                return;
            }
            // Assembly items are Module elements in the XML, and other kinds use their own name,
            // such as Class.
            string name = keep == CoverageFilterType.Assembly ? "Module" : keep.ToString();
            // Copies keep name and attributes but no children, in document order, and are made
            // before RemoveNodes clears the root; the root keeps its own attributes.
            var items = root.Descendants(name).Select(e => new XElement(e.Name, e.Attributes())).ToList();
            root.RemoveNodes();
            root.Add(items);
        }

        private static string Number(double value)
        {
            // Up to two decimals with no trailing zeros: 92.456 gives "92.46", 95 gives "95", and
            // NaN gives "".
            return double.IsNaN(value) ? string.Empty : value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// What one report grades, hides and sorts by: the view's styles (an item named by a //sct rule
        /// graded by that rule), a Method report by method coverage.
        /// </summary>
        private class Context
        {
            /// <summary>
            /// The view's setting, handed to ViewStyles.Arrange for hiding and sorting.
            /// </summary>
            public IViewSetting Setting;
            /// <summary>
            /// Set from the report type name in CreateXml.
            /// </summary>
            public bool ByMethods;

            public bool Failed(ICoverageViewElement element)
            {
                // An element whose percentage in its grading style falls below its grade threshold
                // counts as failed.
                return ViewStyles.Percentage(element.StatisticsNested, Style(element)) < ((CoverageViewElement)element).GradeThreshold;
            }

            public NodeCoverageState State(ICoverageViewElement element)
            {
                return ((CoverageViewElement)element).Grade(Style(element));
            }

            private ViewReportStyle Style(ICoverageViewElement element)
            {
                // Elements are cast to CoverageViewElement, so they must be of that class.
                return ByMethods ? ViewReportStyle.MethodCoverage : ((CoverageViewElement)element).GradeStyle;
            }

            /// <summary>
            /// The items that are neither excluded nor hidden, in the sort style's order.
            /// </summary>
            public IEnumerable<T> Arrange<T>(IEnumerable<T> items) where T : ICoverageViewElement
            {
                // Excluded items are dropped first, and the rest go to ViewStyles.Arrange with the
                // view's setting.
                return ViewStyles.Arrange(items.Where(e => !e.IsExcluded), Setting);
            }
        }
    }
}
