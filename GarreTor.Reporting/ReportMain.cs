/*
 * Runs the reporting command-line tool from process start to exit code. The run checks the raw
 * command line for a trailing backslash before a quote, parses the arguments into settings, shows
 * the logo and checks the license. It then prints any config-reader messages and checks each
 * console configuration against the licensed features. If all of that passes, it hands the
 * settings to a processor and reports timing and per-configuration failures. Every early exit that
 * goes through StopReporting can pause for Enter first. The static output writer is set first, so
 * the static logo and help helpers write to the same destination.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GarreTor.Framework.Reports;
using GarreTor.Interfaces;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Reporting;
using GarreTor.Utilities;
using GarreTor.Utilities.OutputWriters;

namespace GarreTor.Reporting
{
    /// <summary>
    /// Holds the entry point and the console flow that validates input and license, runs the
    /// processor and prints results, help and exit status.
    /// </summary>
    public class ReportMain
    {
        /// <summary>
        /// Static so the static helpers (logo, help, validation text) can write without an
        /// instance; RunReport assigns it before any output is written.
        /// </summary>
        private static IOutputWriter _output;
        /// <summary>
        /// Stays null until argument parsing succeeds, which StopReporting relies on when deciding
        /// whether to pause.
        /// </summary>
        private ReportingSettings _settings;

        private static int Main(string[] args)
        {
            // RunReport is an instance method because it stores the parsed settings on the
            // instance; its return value becomes the process exit code.
            ReportMain program = new ReportMain();
            return program.RunReport(args, new ConsoleOutputWriter());
        }

        /// <summary>
        /// Globs the arguments, and runs the reporter.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <param name="output">The output.</param>
        /// <returns>Status</returns>
        private int RunReport(string[] args, IOutputWriter output)
        {
            // Must come first, because every later branch, including the earliest error exit,
            // writes through this field.
            _output = output;

            // Searches the raw command line, not the parsed args, for a backslash followed by a
            // double quote. A quoted path such as "C:\out\" puts the final backslash directly
            // before the closing quote, which escapes it under standard Windows argument splitting
            // and corrupts the parsed values. The check only counts a match after position 0.
            if (Environment.CommandLine.IndexOf("\\\"", StringComparison.Ordinal) > 0)
            {
                _output.WriteLine("GarreTor.Reporting has determined that one of the paths in the");
                _output.WriteLine("//op or //or commands ends with a backslash (\\).");
                _output.WriteLine("Please remove or escape the backslash and run GarreTor.Reporting again.");
                return StopReporting((int)ReportingExitCodes.Exception);
            }
            try
            {
                // The constructor parses the arguments; if it throws, _settings stays null and the
                // catch reports the message.
                _settings = new ReportingSettings(args);
            }
            catch (Exception e)
            {
                // The logo is printed here unconditionally because the NoLog option is not
                // available when parsing fails.
                _output.WriteLine();
                _ShowLogo();
                _output.WriteLine();
                _output.WriteLine("Exception while parsing command line options:");
                _output.WriteLine(e.Message);
                return StopReporting((int)ReportingExitCodes.Exception);
            }

            // On the success path the logo respects the NoLog setting.
            if (!_settings.NoLog)
            {
                _ShowLogo();
            }

            // Tell them something if their license couldn't be loaded for whatever
            // reason
            GarreTorKey.LicenseError licenseError = GarreTorKey.CheckLicenseForErrors();
            // The license is checked before configuration messages are shown, so a license error
            // exits with the BadLicense code and nothing else is printed except the logo.
            if (licenseError != GarreTorKey.LicenseError.None)
            {
                _output.WriteLine(GarreTorKey.TextForLicenseError(licenseError));
                return StopReporting((int)ReportingExitCodes.BadLicense);
            }

            //can now show any configreader errors.
            if (_settings.Messages.Count > 0)
            {
                // Messages gathered while the settings were read are printed only now, after the
                // logo and license check, followed by one blank line for the whole group.
                _settings.Messages.ForEach(s => _output.WriteLine(s));
                _output.WriteLine();
            }

            // Setting file errors are not fatal.
            bool badSettingsFound = false;
            // Validates every configuration instead of stopping at the first problem, so the
            // messages for all configurations are printed in a single run.
            for (int i = 0; i < _settings.ConsoleSettings.Count; i++)
            {
                List<string> settingsMessages;
                _ConsoleSettingsValid(_settings.ConsoleSettings[i], out settingsMessages);
                // A non-empty list marks the run as having bad settings, even when the only entry
                // is the deprecation warning added for ShowExcludedFooter.
                if (settingsMessages.Count > 0)
                {
                    badSettingsFound = true;
                    settingsMessages.ForEach(s => _output.WriteLine(s));
                    _output.WriteLine();
                }
            }

            // Any collected settings message ends the run before processing, with exit code OK
            // rather than an error code.
            if (badSettingsFound)
            {
                return StopReporting((int)ReportingExitCodes.OK);
            }

            ReportingProcessor consoleRunner = new ReportingProcessor(_settings);
            // The processor writes directly to the console, not through _output, so its text does
            // not pass through the injected writer.
            consoleRunner.Output = Console.Out;

            // Placeholder that Process replaces on success; each tuple pairs an exit code (Value1)
            // with a settings file name (Value2), which is empty for the configuration built from
            // command-line switches.
            var results = new List<GarreTor.Interfaces.Tuple<int, string>>();

            var runtime = new Stopwatch();
            runtime.Start();

            try
            {
                results = consoleRunner.Process();
            }
            catch (Exception e)
            {
                // On failure the elapsed time is still stopped and printed before exiting with the
                // Exception code, so timing appears on both paths.
                _output.WriteException(e, true);
                runtime.Stop();
                _output.WriteLine("Execution Time: {0:0,0} ms", runtime.ElapsedMilliseconds);
                return StopReporting((int)ReportingExitCodes.Exception);
            }

            runtime.Stop();
            // The format pads to at least two digits and adds group separators from the current
            // culture, e.g. 1234 prints as 1,234 and 5 as 05 where the separator is a comma.
            _output.WriteLine("Execution Time: {0:0,0} ms", runtime.ElapsedMilliseconds);
            
            // Help is printed after processing has already run, either on request or when no
            // arguments were given at all.
            if (_settings.ShowHelp || !_settings.ArgumentsPassedIn)
            {
                _ShowHelp();
            }

            // Deferred LINQ query: it is re-evaluated by each Count, Where and First call below.
            // Any positive exit code counts as a failure.
            var errorResults = results.Where(r => r.Value1 > 0);
            if (errorResults.Count() > 0)
            {
                var settingsWithoutFilenames = errorResults.Where(r => string.IsNullOrEmpty(r.Value2)).Count();
                // The short form is used only when there is exactly one failure and it has no file
                // name. Example: failures (3, "") print "failed with exit code '3'"; failures (3,
                // "") and (2, "b.settings") list both lines, the first as "Command line
                // arguments"; a single failure (2, "b.settings") also uses the list form.
                if (settingsWithoutFilenames > 0 && errorResults.Count() < 2)
                {
                    _output.WriteErrorLine();
                    _output.WriteErrorLine("GarreTor.Reporting failed with exit code '{0}'.", errorResults.First().Value1);
                }
                else
                {
                    _output.WriteErrorLine();
                    _output.WriteErrorLine("The following setting files failed:");
                    foreach (var item in errorResults)
                    {
                        var settingsfilename = string.IsNullOrEmpty(item.Value2)
                            ? "Command line arguments"
                            : item.Value2;
                        _output.WriteErrorLine("'{0}' failed with exit code {1}.", settingsfilename, item.Value1);
                    }
                }

                // Returns the first failing configuration's code in result order. This return does
                // not go through StopReporting, so PauseBeforeExit has no effect on this path.
                return errorResults.First().Value1;
            }
            
            _output.WriteLine("All reports succeeded.");
            return StopReporting((int)ReportingExitCodes.OK);
        }

        private int StopReporting(int returnCode)
        {
            // The null check covers exits taken before parsing succeeded, such as the backslash
            // check and a parse exception; with PauseBeforeExit set, the process waits for a line
            // of console input before returning.
            if (_settings != null && _settings.PauseBeforeExit)
            {
                Console.ReadLine();
            }

            return returnCode;
        }

        /// <summary>
        /// Returns false at the first report whose type the license edition does not support,
        /// adding exactly one message for it. When all reports pass, the deprecation warning may
        /// still be added and the method returns true. RunReport decides only from the message
        /// list.
        /// </summary>
        private static bool _ConsoleSettingsValid(ICoverageReportSettings cs, out List<string> messages)
        {
            messages = new List<string>();
  
            // Only three report types are gated here; any other report type passes this loop
            // unchecked.
            foreach (IReportOutputData rd in cs.Reports)
            {
                if (rd.ReportType == CoverageReportType.FullCoverageReport
                    && !UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.FullCoverageReport))
                {
                    messages.Add("The 'FullCoverageReport' cannot be created with the current GarreTor license.");
                    return false;
                }

                if (rd.ReportType == CoverageReportType.UncoveredCodeSections
                    && !UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.UncoveredCodeSections))
                {
                    messages.Add("The 'UncoveredCodeSections' report cannot be created with the current GarreTor license.");
                    return false;
                }

                if (rd.ReportType == CoverageReportType.Summary
                    && !UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.SummaryCoverage))
                {
                    messages.Add("The 'Summary' report cannot be created with the current GarreTor license.");
                    return false;
                }
            }

            // The warning is only reached when no report failed the license checks, so a license
            // failure is never combined with this warning in the same list.
            if (cs.ShowExcludedFooter)
            {
                messages.Add("Warning: The 'ShowExcludedFooter' option has been deprecated.");
            }

            return true;
        }

        private static void _ShowLogo()
        {
            // The title line comes from a shared helper; the rest is fixed text plus the license
            // key read from GarreTorKey, followed by a blank line.
            _output.WriteLine(UtilityFunctions.GetStandardApplicationTitle("GarreTor Reporting"));
            _output.WriteLine("Merging and Reporting for GarreTor");
            _output.WriteLine("Copyright (c) 2007 - 2009 Gallavel Inc.");
            _output.WriteLine("License Key: " + GarreTorKey.LicenseKey);
            _output.WriteLine("http://www.garretor.example");
            _output.WriteLine();
        }

        private static void _ShowHelp()
        {
            _output.WriteLine();
            // Echoes the full raw command line so the user can see exactly what the tool received.
            _output.WriteLine("Arguments: " + Environment.CommandLine);
            _output.WriteLine();

            // The usage line is plural only when the licensed edition can merge several coverage
            // files.
            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.MergeMultipleCoverageFiles))
            {
                _output.WriteLine("GarreTor.Reporting [inputfiles] [options]");
            }
            else
            {
                _output.WriteLine("GarreTor.Reporting [inputfile] [options]");
            }

            _output.WriteLine("Processes a set of GarreTor coverage xml files from the _output.");
            _output.WriteLine("Intended for usage in automated builds.");
            _output.WriteLine("Options:");

            // The help lists only the switches and report types enabled for the current license
            // edition; each feature check below gates one section.
            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.Trends))
            {
                _output.WriteLine(" //at[appendTrend] <file name>");
                _output.WriteLine("    Append trend data from merged coverage files to the given file.");
                _output.WriteLine();
            }

            _output.WriteLine(" //bi[buildId] <string>");
            _output.WriteLine("    Specify the build ID of the coverage data saved with the //s argument.");
            _output.WriteLine("    Defaults to the build id of the first coverage file loaded.");
            _output.WriteLine();

            _output.WriteLine(" //cr[configRead] <file name> (This switch may be used more than once)");
            _output.WriteLine("    Path to a settings file that provides an isolated reporting context.");
            _output.WriteLine("      Every parameter before the first //cr switch belongs to the first");
            _output.WriteLine("    configuration processed, and the //cr switch creates a second configuration");
            _output.WriteLine("    (unless //cr is the first argument, in which case it is the first");
            _output.WriteLine("    configuration).");
            _output.WriteLine("      Every paramter after a //cr switch and before the next //cr switch");
            _output.WriteLine("    overwrites (or appends, for switches that can be specified multiple times)");
            _output.WriteLine("    the appropriate values in the configuration for that execution.");
            _output.WriteLine();

            _output.WriteLine(" //cs[configSave] <file name>");
            _output.WriteLine("    Path to save the current settings file to.");
            _output.WriteLine("    This parameter is ignored if more than one //cr switch is used.");
            _output.WriteLine();

            _output.WriteLine(" //ccf");
            _output.WriteLine("    Clear the existing coverage filters on the view.");
            _output.WriteLine();

            _output.WriteLine(" //cf[coveragefilter] (This switch may be used more than once)");
            _output.WriteLine("    Specifies a filter to run against the coverage data.");
            _output.WriteLine("    If not specified, filters are taked from the first");
            _output.WriteLine("    loaded coverage data file.");
            _output.WriteLine("    Format: //cf filterdata[:item type][:isRegex][:isInclude]");
            _output.WriteLine();
            _output.WriteLine("      'filterdata' is the pattern the filter uses to match elements");
            _output.WriteLine("      'item type' is the type of element the filter matches");
            _output.WriteLine("        Possible Values: \"Assembly\", \"Namespace\", \"Class\", \"Method\", \"Document\" ");
            _output.WriteLine("      'isRegex' when true the 'filterdata' is interpreted as");
            _output.WriteLine("      a regular expression, when false it is interpreted as a wildcard");
            _output.WriteLine("      (default is false)");
            _output.WriteLine("      'isInclude' when true elements that don't match the filter are");
            _output.WriteLine("      excluded, and when true, elements that match the filter are excluded");
            _output.WriteLine("      (default is false)");
            _output.WriteLine();

            _output.WriteLine(" //hi[hide] <type>");
            _output.WriteLine("    Specify what elements to hide if any for the report");
            _output.WriteLine("    None (default)");
            _output.WriteLine("    HideUnvisited");
            _output.WriteLine("    HideFullyCovered");
            _output.WriteLine("    HideThresholdCovered");
            _output.WriteLine();

            _output.WriteLine(" //ifb[ignorefailedbuilds]");
            _output.WriteLine("    When displaying trend graphs, whether to include or exclude builds with failing tests.");
            _output.WriteLine();

            _output.WriteLine(" //lt[loadTrend] <file name>");
            _output.WriteLine("    Load trend data for the reports from the given filename and directory.");
            _output.WriteLine();

            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.MergeMultipleCoverageFiles))
            {
                _output.WriteLine(" //mfm");
                _output.WriteLine("    Determines how to handled the filters of a coverage file during merge operations.");
                _output.WriteLine("    Default or KeepSourceFilters - Keep First file filters and purge excluded nodes from other files.");
                _output.WriteLine("    Destructive - Remove all excluded items from all files and remove all filters.");
                _output.WriteLine("    AppendFilters - Keep all of the nodes and append all of the filters to the first file.");
                _output.WriteLine("");
            }

            // The //mc text comes from the shared helper with fail set to true, which selects
            // "Fails the build" wording and no default value.
            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.EnableFailureThreashold))
            {
                // mc switch
                PrintMinimumCoverageOrSatisfactoryCoverageHelpText("mc", true);
                
                // mcsc switch
                _output.WriteLine(" //mcsc");
                _output.WriteLine("    Use //mc rules for satisfactory coverage percentages as well.");
                _output.WriteLine("    The //mc rules will be merged with existing satisfactory coverage rules.");
                _output.WriteLine();
            }

            _output.WriteLine(" //op[outputPath] <path>");
            _output.WriteLine("    Save the report to the specified path.");
            _output.WriteLine("    Default is the current directory");
            _output.WriteLine();

            _output.WriteLine(" //or[outputreport] (this switch may be used more than once)");
            _output.WriteLine("    Create the given report and write it to the given path. The default file");
            _output.WriteLine("    format is Html. If the Output Path isn't given, then it's taken from");
            _output.WriteLine("    the output path specified with the //op argument, and the filename");
            _output.WriteLine("    defaults to the name of the report type with an appropriate extension.");
            _output.WriteLine("    Format:");
            _output.WriteLine("    //or Report Type[:File Format][:Output Path] [params ( name=value,...,name )] ");
            _output.WriteLine();
            _output.WriteLine("    Report Types:");

            // Report type names listed here match the types gated in _ConsoleSettingsValid, so the
            // help hides exactly the types that validation would reject.
            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.FullCoverageReport))
            {
                _output.WriteLine("    FullCoverageReport (HTML only, //op will be interpreted as a folder)");
            }

            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.SummaryCoverage))
            {
                _output.WriteLine("    Summary (HTML only)");
            }

            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.UncoveredCodeSections))
            {
                _output.WriteLine("    UncoveredCodeSections (HTML only)");
            }

            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.Trends))
            {
                _output.WriteLine("    Trends");
                _output.WriteLine("      - Create a report showing the trend of a coverage file and its trends");
                _output.WriteLine("      - Required params: ");
                _output.WriteLine("        TrendCoverageMetric: SymbolCoverage, BranchCoverage, MethodCoverage, LineCoverage, CyclomaticComplexity");
                _output.WriteLine("        Level: Assembly, Namespace, Class, Method");
                _output.WriteLine("    Diff");
                _output.WriteLine("      - Create a report showing the Different between the coverage file and the last item in the trend file.");
                _output.WriteLine("      - Required params: ");
                _output.WriteLine("        TrendCoverageMetric: SymbolCoverage, BranchCoverage, MethodCoverage, LineCoverage, CyclomaticComplexity");
                _output.WriteLine("        Level: Assembly, Namespace, Class, Method");
                _output.WriteLine("      - Optional params: ");
                _output.WriteLine("        diffatleast: -.2 (The amount of difference to report on +/-)");
                _output.WriteLine("        showallitems: true or false (Ignore diffatleast and show everything)");
            }
            
            if(UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.SourceCodeFileReports))
            {
                _output.WriteLine();
                _output.WriteLine("    Source Code File Reports (Enterprise Only)");
                _output.WriteLine("      SymbolSourceCode");
                _output.WriteLine("        - Create a report showing coverage for source files");
                _output.WriteLine("      SymbolSourceCodeClass");
                _output.WriteLine("        - Create a Source Code and Class coverage coverage report");
                _output.WriteLine("      SymbolSourceCodeClassMethod");
                _output.WriteLine("        - Create a Source Code, Class, and Method coverage report");
                _output.WriteLine("      MethodSourceCode");
                _output.WriteLine("        - Create a report showing function coverage for source files");
                _output.WriteLine("      MethodSourceCodeClass");
                _output.WriteLine("        - Create a Source Code and Class function coverage report");
                _output.WriteLine("      MethodSourceCodeClassMethod");
                _output.WriteLine("        - Create a Source Code, Class, and Method function coverage report");
            }

            _output.WriteLine();

            // Only the section heading depends on branch coverage support; the symbol report
            // entries that follow depend on separate features.
            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.CoverBranches))
            {
                _output.WriteLine("    Symbol and Branch Coverage Reports");
            }
            else
            {
                _output.WriteLine("    Symbol Coverage Reports");
            }

            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.CoverStructured))
            {
                _output.WriteLine("      SymbolModule");
                _output.WriteLine("        - Create a Module coverage report");
                _output.WriteLine("      SymbolModuleNamespace");
                _output.WriteLine("        - Create a Module and Namespace coverage report");
                _output.WriteLine("      SymbolModuleNamespaceClass");
                _output.WriteLine("        - Create a Module, Namespace and Class coverage report");
                _output.WriteLine("      SymbolModuleNamespaceClassMethod");
                _output.WriteLine("        - Create a Module, Namespace, Class and Method coverage report");
            }

            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.SymbolCoverageFailedCoverageTOP))
            {
                _output.WriteLine("      SymbolCCModuleClassFailedCoverageTop");
                _output.WriteLine("        - Create a Cyclomatic Complexity Module and Class coverage report");
                _output.WriteLine("           showing the top items failing the build");
                _output.WriteLine("      SymbolCCModuleClassCoverageTop");
                _output.WriteLine("        - Create a Cyclomatic Complexity Module and Class coverage report");
            }

            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.FunctionCoverage))
            {
                _output.WriteLine();
                _output.WriteLine("    Function Coverage Reports");
                _output.WriteLine("      MethodModule");
                _output.WriteLine("        - Create a Module function coverage report");
                _output.WriteLine("      MethodModuleNamespace");
                _output.WriteLine("        - Create a Module, Namespace function coverage report");
                _output.WriteLine("      MethodModuleNamespaceClass");
                _output.WriteLine("        - Create a Module, Namespace and Class function coverage report");
                _output.WriteLine("      MethodModuleNamespaceClassMethod");
                _output.WriteLine("        - Create a Module, Namespace, Class and Method function coverage report");
                _output.WriteLine("      MethodCCModuleClassFailedCoverageTop");
                _output.WriteLine("        - Create a Cyclomatic Complexity Module and Class function coverage report");
                _output.WriteLine("           showing the top items failing the build");
                _output.WriteLine("      MethodCCModuleClassCoverageTop");
                _output.WriteLine("        - Create a Cyclomatic Complexity Module and Class function coverage report");
            }

            _output.WriteLine("    File Formats:");
            _output.WriteLine("    Html (default) -- Create an html format report");
            _output.WriteLine("    Xml -- Create an xml format report");
            _output.WriteLine();

            _output.WriteLine("    -- Explaining the 'params ( ... )' construct");
            _output.WriteLine("    The 'params' construct is complicated, so only the highlights will be covered here.");
            _output.WriteLine("    For a full discussion visit the online help documentation.");
            _output.WriteLine();
            _output.WriteLine("    'params ( ... )' accepts and parses a list of name-value pairs");
            _output.WriteLine("    names can appear alone or with an attached value,");
            _output.WriteLine("      e.g. params ( name1 ) and params ( name1=value ) are both legal.");
            _output.WriteLine("    names are separated from values with an equal sign,");
            _output.WriteLine("      e.g. params (name1 = value ) and params ( name2  =value ) are both legal.");
            _output.WriteLine("    which names are available, what values they accept, and what it all means");
            _output.WriteLine("    is left up to each report type (i.e. each report type could have a different");
            _output.WriteLine("    list of recognized name-value pairs).");
            _output.WriteLine();


            _output.WriteLine(" //p[project] <project name>");
            _output.WriteLine("    Name of the project to appear in the report.");
            _output.WriteLine();

            _output.WriteLine(" //rdf Assembly | Namespace | Class | Method | Document");
            _output.WriteLine("    Only include data for the specified types in the xml report");
            _output.WriteLine("    (strips extra data out)");
            _output.WriteLine();

            _output.WriteLine(" //rif[reportinvalidfiles]");
            _output.WriteLine("    Report invalid coverage files instead of trying to use them.");
            _output.WriteLine();

            _output.WriteLine(" //s[save] [file name]");
            _output.WriteLine("    Specify the filename for the merged coverage xml.");
            _output.WriteLine("    If no name defaults to CoverageMerge.xml");
            _output.WriteLine();

            // Same helper as //mc, but with fail set to false, which switches the wording to
            // satisfactory coverage and appends the SequencePoints:95 default.
            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.SatisfactoryCoverageThreshold))
            {
                // sct switch
                PrintMinimumCoverageOrSatisfactoryCoverageHelpText("sct", false);
            }

            // Shown under the same feature flag as //mc, since it limits how many //mc failures
            // are printed.
            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.EnableFailureThreashold))
            {
                // smf switch
                _output.WriteLine(" //smf[showMaxFailed] <number>");
                _output.WriteLine("    Controls how many items that fail the //mc rules will");
                _output.WriteLine("    be displayed on the _output. Default is 50.");
                _output.WriteLine();
            }

            _output.WriteLine(" //so[sort] <sort style>");
            _output.WriteLine("    Specify the sorting if any for the report (default = None)");
            _output.WriteLine("    Name");
            _output.WriteLine("    ClassLine");
            _output.WriteLine("    CoveragePercentageAscending");
            _output.WriteLine("    CoveragePercentageDescending");
            _output.WriteLine("    UnvisitedSequencePointsAscending");
            _output.WriteLine("    UnvisitedSequencePointsDescending");
            _output.WriteLine("    VisitCountAscending");
            _output.WriteLine("    VisitCountDescending");
            _output.WriteLine("    FunctionCoverageAscending");
            _output.WriteLine("    FunctionCoverageDescending");
            _output.WriteLine();

            _output.WriteLine(" //tu[topuncovered] <integer>");
            _output.WriteLine("    Specify the number of uncovered items to show");
            _output.WriteLine("    in the top uncovered reports.");
            _output.WriteLine();

            _output.WriteLine(" //q[quiet]");
            _output.WriteLine("    Minimise the console message output");
            _output.WriteLine();

            _output.WriteLine(" //xslt <path>");
            _output.WriteLine("    Provide an override Xslt file for reporting.");
            _output.WriteLine();

            _output.WriteLine(" //? or //help");
            _output.WriteLine("    Displays this help");
            _output.WriteLine();
            _output.WriteLine("Exit Codes:");
            _output.WriteLine(" 0 - OK.");
            _output.WriteLine(" 2 - Exception.");
            _output.WriteLine(" 3 - Failed minimum coverage threshold check.");

            _output.WriteLine();
            _output.WriteLine("Example 1: Producing Module xml report for CC.Net");
            _output.WriteLine("garretor.reporting coverage.xml //or SymbolModule:Xml");
            _output.WriteLine();
            _output.WriteLine("Example 2: Producing Module html report");
            _output.WriteLine("garretor.reporting coverage.xml //or SymbolModule:Html");
            _output.WriteLine();
            _output.WriteLine("Example 3: Producing Module Class html report for named project");
            _output.WriteLine("garretor.reporting coverage.xml //op MyCoverage.html //or SymbolModuleNamespaceClassMethod:Html //p MyApp");
            _output.WriteLine();

            // Examples 4 and 5 appear only with the matching features, so example numbering can
            // have gaps in the printed help.
            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.MergeMultipleCoverageFiles))
            {
                _output.WriteLine("Example 4: Merging multiple coverage files to a new file");
                _output.WriteLine("garretor.reporting *.coverage.xml //s merged.xml");
                _output.WriteLine();
            }

            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.EnableFailureThreashold))
            {
                _output.WriteLine("Example 5: Failing a build if minimum 80% coverage not met");
                _output.WriteLine("garretor.reporting coverage.xml //mc SequencePoints:80 ");
                _output.WriteLine();
            }

            _output.WriteLine("Example 6: Reading from an external settings file");
            _output.WriteLine("garretor.reporting //cr MyApp.settings");
            _output.WriteLine();
        }
           
        /// <summary>
        /// Prints out the help text for minimum coverage (mc) and satisfactory coverage (sct)
        /// switches
        /// </summary>
        private static void PrintMinimumCoverageOrSatisfactoryCoverageHelpText(string sw, bool fail)
        {
            // sw is the switch name without its slashes; fail chooses between build-failure
            // wording (true, for mc) and satisfactory-coverage wording (false, for sct).
            _output.WriteLine(" //" + sw + "  (This switch may be used more than once)");
            if (fail)
            {
                // Write and the following WriteLine build a single line, e.g. "    Fails the build
                // if the coverage on the specified item type is".
                _output.Write("    Fails the build");
            }
            else
            {
                _output.Write("    Fails satisfactory coverage");
            }
            _output.WriteLine(" if the coverage on the specified item type is");

            // For sw "sct" and fail false this prints "    less than the given coverage (default
            // //sct SequencePoints:95)"; for "mc" it ends with a plain period.
            _output.WriteLine("    less than the given coverage" + (fail ? "." : " (default //" + sw + " SequencePoints:95)"));
            _output.WriteLine();

            _output.WriteLine();
            _output.WriteLine("    Format:");
            _output.WriteLine("      //" + sw + " Coverage Metric[:Min Coverage Value][:Item Type][:Pattern]");
            _output.WriteLine("    Coverage Metric:");
            _output.WriteLine("      SymbolCoverage");
            _output.WriteLine("      BranchCoverage");
            _output.WriteLine("      MethodCoverage");
            _output.WriteLine("      LineCoverage");
            _output.WriteLine("      CyclomaticComplexity");
            _output.WriteLine("    Item Type:");
            _output.WriteLine("      (default= View)");
            _output.WriteLine("      Assembly");
            _output.WriteLine("      Namespace");
            _output.WriteLine("      Class");
            _output.WriteLine("      Document");
            _output.WriteLine("    Examples:");
            if (fail)
            {
                _output.Write("      Fails the build");
            }
            else
            {
                _output.Write("      Fails satisfactory coverage");
            }
            _output.WriteLine(" if the method coverage of any class dips below 34.5%");
            // The worked examples are built from sw, so the same text serves both switches, e.g.
            // "//mc MethodCoverage:34.5:Class" or "//sct MethodCoverage:34.5:Class".
            _output.WriteLine("      //" + sw + " MethodCoverage:34.5:Class");
            _output.WriteLine();
            if (fail)
            {
                _output.Write("      Fails the build");
            }
            else
            {
                _output.Write("      Fails satisfactory coverage");
            }
            _output.WriteLine(" if the maximum cyclomatic complexity");
            _output.WriteLine("      of namespace 'Ergo.Unit.Tests' is above 20");
            _output.WriteLine("      //" + sw + " CyclomaticComplexity:20:Namespace:Ergo.Unit.Tests");
            _output.WriteLine();
        }

        private static void WriteError(string error)
        {
            // Prefixes the message with "-- " and writes it through the shared static writer, so
            // _output must already be set.
            _output.WriteLine("-- {0}", error);
        }
    }
}
