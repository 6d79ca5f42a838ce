/*
 * Turns the command line into run-wide flags (help, quiet, pause) and a list of report
 * configurations. The constructor puts a default configuration in slot 0, then reads each token in
 * turn through CommandLineParser. Plain tokens become coverage files and switches set fields on
 * _current, the configuration being filled. Each //cr loads a settings file and makes it current,
 * so the switches after it change that configuration. The value helpers check and convert each
 * switch's value, and any bad input throws an ApplicationException whose message names the switch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GarreTor.Framework.Models.Trends;
using GarreTor.Framework.Reports;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Reporting;
using GarreTor.Utilities;

namespace GarreTor.Reporting
{
    /// <summary>
    /// Reads the command line of GarreTor.Reporting into one configuration per //cr (the switches
    /// before the first //cr form the first one). A bad switch or value throws an
    /// ApplicationException with a readable message.
    /// </summary>
    public class ReportingSettings
    {
        /// <summary>
        /// Passed to CoverageReportSettings.Load for every //cr and exposed through Messages.
        /// </summary>
        private readonly List<string> _messages = new List<string>();
        /// <summary>
        /// Configurations in command-line order; slot 0 is added in the constructor and is only
        /// ever replaced, so the list is never empty.
        /// </summary>
        private readonly List<ICoverageReportSettings> _consoleSettings = new List<ICoverageReportSettings>();
        /// <summary>
        /// The configuration that switches write into; each //cr replaces it.
        /// </summary>
        private CoverageReportSettings _current;

        public ReportingSettings(string[] args)
        {
            // False for null args or when every argument is null or blank.
            ArgumentsPassedIn = args != null && args.Any(a => !StringUtilities.IsStringMissing(a));
            _current = new CoverageReportSettings();
            // The default configuration takes slot 0 so that switches before any //cr have a place
            // to go.
            _consoleSettings.Add(_current);
            ParseSettingsFromArgs(new CommandLineParser(args));
        }

        public bool ArgumentsPassedIn { get; private set; }
        public bool ShowHelp { get; private set; }
        public bool NoLog { get; private set; }
        public bool PauseBeforeExit { get; private set; }
        public List<string> Messages { get { return _messages; } }
        public IList<ICoverageReportSettings> ConsoleSettings { get { return _consoleSettings; } }

        private void ParseSettingsFromArgs(CommandLineParser parser)
        {
            // True only until the first token of any kind is read; it decides whether //cr
            // replaces slot 0 or appends a new configuration.
            bool first = true;
            while (!parser.EndOfArgs)
            {
                string token = parser.ReadNext();
                // Tokens without the // prefix are coverage file paths for the current
                // configuration.
                if (!parser.LastValueWasKey)
                {
                    AddCoverageFiles(token);
                    first = false;
                    continue;
                }
                // Keys match ignoring case and surrounding spaces, but the error in the default
                // case quotes the token as typed.
                string key = token.ToLowerInvariant().Trim();
                switch (key)
                {
                    case "at":
                    case "appendtrend":
                        _current.AppendTrendTo = ReadValue(parser, token);
                        break;
                    case "bi":
                    case "buildid":
                        _current.BuildId = ReadValue(parser, token);
                        break;
                    case "cr":
                    case "configread":
                        // Every //cr is an isolated configuration; a leading one is the first.
                        _current = ReadSettingsFile(ReadValue(parser, token));
                        if (first)
                        {
                            _consoleSettings[0] = _current;
                        }
                        else
                        {
                            _consoleSettings.Add(_current);
                        }
                        break;
                    case "cs":
                    case "configsave":
                        _current.SaveSettingsTo = ReadValue(parser, token);
                        break;
                    case "ccf":
                        _current.ClearCoverageFilters = true;
                        break;
                    case "cf":
                    case "coveragefilter":
                        _current.CoverageFilters.Add(ParseFilter(ReadValue(parser, token)));
                        break;
                    case "hi":
                    case "hide":
                        _current.FilterStyle = ParseEnum<ViewFilterStyle>(ReadValue(parser, token), token);
                        break;
                    case "ifb":
                    case "ignorefailedbuilds":
                        _current.IgnoreFailedBuilds = true;
                        break;
                    case "lt":
                    case "loadtrend":
                        _current.LoadTrendFrom = ReadValue(parser, token);
                        break;
                    case "mfm":
                        _current.MergeFilterMode = ParseEnum<MergeFilterMode>(ReadValue(parser, token), token);
                        break;
                    case "mc":
                        _current.MinimumCoverage.Add(ParseThreshold(ReadValue(parser, token), token));
                        break;
                    case "mcsc":
                        _current.MinimumCoverageIsSatisfactory = true;
                        break;
                    case "sct":
                        _current.SatisfactoryCoverage.Add(ParseThreshold(ReadValue(parser, token), token));
                        break;
                    case "smf":
                    case "showmaxfailed":
                        _current.ShowMaxFailed = ParseInt(ReadValue(parser, token), token);
                        break;
                    case "op":
                    case "outputpath":
                        _current.OutputPath = ReadValue(parser, token);
                        break;
                    case "or":
                    case "outputreport":
                        _current.AddReportOutput(ParseReport(ReadValue(parser, token), parser));
                        break;
                    case "p":
                    case "project":
                        _current.ProjectName = ReadValue(parser, token);
                        break;
                    case "rdf":
                        _current.ReportDataFilter = ParseEnum<CoverageFilterType>(ReadValue(parser, token), token);
                        break;
                    case "rif":
                    case "reportinvalidfiles":
                        _current.ReportInvalidFiles = true;
                        break;
                    case "s":
                    case "save":
                        // The file name is optional.
                        string next = parser.PeekNext();
                        _current.SaveMergedTo = next == null || next.StartsWith("//", StringComparison.Ordinal)
                            ? CoverageReportSettings.DefaultMergeFileName
                            : parser.ReadNext();
                        break;
                    case "so":
                    case "sort":
                        _current.SortStyle = ParseEnum<ViewSortStyle>(ReadValue(parser, token), token);
                        break;
                    case "tu":
                    case "topuncovered":
                        _current.TopUncovered = ParseInt(ReadValue(parser, token), token);
                        break;
                    case "q":
                    case "quiet":
                        _current.Quiet = true;
                        // Quiet also sets NoLog, which covers the whole run and not just this
                        // configuration.
                        NoLog = true;
                        break;
                    case "xslt":
                        _current.XsltPath = ReadValue(parser, token);
                        break;
                    case "?":
                    case "help":
                        ShowHelp = true;
                        break;
                    case "pause":
                        PauseBeforeExit = true;
                        break;
                    default:
                        throw new ApplicationException("//" + token + " is not a recognized command line argument.");
                }
                // Any switch ends the leading position, even //? or //pause, so a later //cr
                // appends and the default stays in slot 0.
                first = false;
            }
        }

        private CoverageReportSettings ReadSettingsFile(string path)
        {
            try
            {
                return CoverageReportSettings.Load(path, _messages);
            }
            catch (Exception e)
            {
                // The message uses the inner exception's text when there is one, and the caught
                // exception is kept as the inner exception.
                throw new ApplicationException("The settings file '" + path + "' could not be read: "
                    + (e.InnerException ?? e).Message, e);
            }
        }

        private static string ReadValue(CommandLineParser parser, string key)
        {
            string next = parser.PeekNext();
            // PeekNext returns the raw token, so a following switch still carries its // and is
            // reported as a missing value instead of being taken as this one's value.
            if (next == null || next.StartsWith("//", StringComparison.Ordinal))
            {
                throw new ApplicationException("//" + key + " requires a value.");
            }
            return parser.ReadNext();
        }

        /// <summary>
        /// Adds a coverage file, expanding the wildcards in its file name (the shell of Windows does
        /// not).
        /// </summary>
        private void AddCoverageFiles(string path)
        {
            string name = Path.GetFileName(path);
            // Only the file-name part may hold wildcards; a path without them is added as given,
            // whether or not the file exists.
            if (name.IndexOfAny(new[] { '*', '?' }) < 0)
            {
                _current.CoverageFiles.Add(path);
                return;
            }
            string folder = Path.GetDirectoryName(path);
            // A bare pattern such as *.xml searches the current folder.
            string search = string.IsNullOrEmpty(folder) ? "." : folder;
            if (!Directory.Exists(search))
            {
                throw new ApplicationException("The folder of '" + path + "' does not exist.");
            }
            // Matches of a bare pattern are kept as bare names, the others as GetFiles returns
            // them; ordinal sorting fixes the order, and no match adds nothing.
            _current.CoverageFiles.AddRange(Directory.GetFiles(search, name)
                .Select(f => string.IsNullOrEmpty(folder) ? Path.GetFileName(f) : f)
                .OrderBy(f => f, StringComparer.Ordinal));
        }

        /// <summary>
        /// Type[:Format][:Path] [params ( name=value, ..., name )]. The path may hold a colon
        /// (C:\...), so the value is split in three parts at most; the params may span several
        /// arguments.
        /// </summary>
        private static ReportOutputData ParseReport(string value, CommandLineParser parser)
        {
            // For T:F:C:\out\r.xml the parts are T, F and C:\out\r.xml, so the drive colon stays
            // in the path.
            string[] parts = value.Split(new[] { ':' }, 3);
            var report = new ReportOutputData { ReportType = ParseEnum<CoverageReportType>(parts[0], "or") };
            if (parts.Length > 1 && parts[1].Length > 0)
            {
                report.Format = ParseEnum<ReportFormat>(parts[1], "or");
            }
            if (parts.Length > 2 && parts[2].Length > 0)
            {
                report.OutputPath = parts[2];
            }
            string next = parser.PeekNext();
            // Params are optional and are read only when the next argument starts with "params".
            if (next == null || !next.Trim().StartsWith("params", StringComparison.OrdinalIgnoreCase))
            {
                return report;
            }
            string text = parser.ReadNext();
            // Arguments are joined with spaces until one holds ')', so "params (a=1," and "b )"
            // give "params (a=1, b )".
            while (text.IndexOf(')') < 0)
            {
                if (parser.EndOfArgs)
                {
                    throw new ApplicationException("The params of //or " + value + " are missing a closing ')'.");
                }
                text += " " + parser.ReadNext();
            }
            int open = text.IndexOf('(');
            int close = text.IndexOf(')');
            // The text before '(' must be "params", ignoring case and spaces, and the '(' must
            // come before the ')'.
            if (open < 0 || open > close || text.Substring(0, open).Trim().ToLowerInvariant() != "params")
            {
                throw new ApplicationException("The params of //or " + value + " must read 'params ( name=value, ..., name )'.");
            }
            // Only the text between the first '(' and the first ')' is kept, here "a=1, b ";
            // anything after the ')' is dropped.
            report.ParamsText = text.Substring(open + 1, close - open - 1);
            return report;
        }

        /// <summary>
        /// filterdata[:item type][:isRegex][:isInclude]. A regular expression may itself hold
        /// colons, so the optional parts are taken from the end.
        /// </summary>
        private static CoverageFilterData ParseFilter(string value)
        {
            var parts = value.Split(':').ToList();
            var filter = new CoverageFilterData { FilterType = CoverageFilterType.Assembly };
            // Counts trailing bools to find the item type: "^x:y$:method" gives 2 ("method"),
            // "p:class:true" gives 1, and "p:class:true:false" gives 1 as well.
            int typeIndex = parts.Count >= 4 && IsBool(parts[parts.Count - 1]) && IsBool(parts[parts.Count - 2]) ? parts.Count - 3
                : parts.Count >= 3 && IsBool(parts[parts.Count - 1]) ? parts.Count - 2
                : parts.Count - 1;
            // Requiring typeIndex > 0 leaves at least one part for the pattern; if that part is
            // not a filter type, every part stays in the pattern and the type stays Assembly.
            if (typeIndex > 0 && IsFilterType(parts[typeIndex]))
            {
                filter.FilterType = ParseEnum<CoverageFilterType>(parts[typeIndex], "cf");
                // The checks that chose typeIndex ensure that any part after it is a bool, so
                // bool.Parse does not throw here, and a flag that is left out is false.
                filter.IsRegex = typeIndex + 1 < parts.Count && bool.Parse(parts[typeIndex + 1]);
                filter.IsInclude = typeIndex + 2 < parts.Count && bool.Parse(parts[typeIndex + 2]);
                parts.RemoveRange(typeIndex, parts.Count - typeIndex);
            }
            // Joining the parts back puts back any colons inside the pattern.
            filter.Pattern = string.Join(":", parts.ToArray());
            if (filter.Pattern.Length == 0)
            {
                throw new ApplicationException("//cf " + value + " has no filter data.");
            }
            return filter;
        }

        private static bool IsBool(string text)
        {
            bool dummy;
            return bool.TryParse(text, out dummy);
        }

        private static bool IsFilterType(string text)
        {
            // The text is trimmed and lower-cased before the comparison.
            return new[] { "assembly", "namespace", "class", "method", "document" }.Contains(text.Trim().ToLowerInvariant());
        }

        /// <summary>
        /// Metric[:Min][:Item Type][:Pattern]; the examples' SequencePoints names SymbolCoverage.
        /// </summary>
        private static CoverageThreshold ParseThreshold(string value, string key)
        {
            // Split into at most four parts so that the pattern may itself contain colons, e.g.
            // M:75.5::a:b gives the pattern a:b with no item type.
            string[] parts = value.Split(new[] { ':' }, 4);
            var threshold = new CoverageThreshold
            {
                Metric = parts[0].Trim().Equals("SequencePoints", StringComparison.OrdinalIgnoreCase)
                    ? TrendCoverageMetric.SymbolCoverage
                    : ParseEnum<TrendCoverageMetric>(parts[0], key)
            };
            if (parts.Length > 1 && parts[1].Length > 0)
            {
                double min;
                // The invariant culture makes '.' the decimal point on every machine; thousands
                // separators are not allowed.
                if (!double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out min))
                {
                    throw new ApplicationException("'" + parts[1] + "' is not a number in //" + key + " " + value + ".");
                }
                threshold.Value = min;
            }
            if (parts.Length > 2 && parts[2].Length > 0)
            {
                threshold.ItemType = ParseEnum<ThresholdItemType>(parts[2], key);
            }
            // A trailing colon sets an empty pattern.
            if (parts.Length > 3)
            {
                threshold.Pattern = parts[3];
            }
            return threshold;
        }

        private static int ParseInt(string value, string key)
        {
            int result;
            // Zero is accepted; negative or non-integer text is rejected.
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) || result < 0)
            {
                throw new ApplicationException("//" + key + " requires a whole number, not '" + value + "'.");
            }
            return result;
        }

        private static T ParseEnum<T>(string value, string key) where T : struct
        {
            T result;
            string text = value.Trim();
            // Enum.TryParse also accepts numeric text, even values with no named member, so text
            // starting with a digit or '-' is refused first; names match ignoring case.
            if (text.Length == 0 || char.IsDigit(text[0]) || text[0] == '-' || !Enum.TryParse(text, true, out result))
            {
                throw new ApplicationException("'" + value + "' is not valid for //" + key + "; use one of: "
                    + string.Join(", ", Enum.GetNames(typeof(T))) + ".");
            }
            return result;
        }
    }
}
