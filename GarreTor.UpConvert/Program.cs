/*
 * Console entry point that appends one or more trend files, loaded in the XML-by-module form, into
 * a single trend database. Run parses the settings, checks the license, then times Process and
 * maps each outcome to an exit code: 0 for success, 1 for a license error, and 2 for argument,
 * validation or runtime failures. The writer and settings live in static fields that Run assigns
 * first; ShowHelp, ShowLogo, Process and StopReporting all read them afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using GarreTor.Framework.Models.Trends;
using GarreTor.Interfaces;
using GarreTor.Utilities;
using GarreTor.Utilities.OutputWriters;

namespace GarreTor.UpConvert
{
    class Program
    {
        internal static IOutputWriter _output;
        internal static ConvertSettings _settings;

        static int Main(string[] args)
        {
            var program = new Program();
            // The writer is passed into Run rather than created there, so another IOutputWriter
            // can be supplied.
            return program.Run(args, new ConsoleOutputWriter());
        }

        private int Run(string[] args, IOutputWriter output)
        {
            _output = output;
            try
            {
                // The constructor parses immediately and throws on bad arguments, which is why it
                // sits inside this try.
                _settings = new ConvertSettings(args);
            }
            catch (Exception ex)
            {
                // On a parse failure _settings was never assigned here, so StopReporting will not
                // pause even if pause was given.
                _output.WriteLine();
                ShowLogo();
                ShowHelp();
                _output.WriteLine();
                _output.WriteLine("Exception while parsing command line options:");
                _output.WriteLine(ex.Message);
                return StopReporting(2);
            }

            ShowLogo();

            // first up, check the license
            var licenseError = GarreTorKey.CheckLicenseForErrors();
            // The license is checked after parsing but before any file is read or written.
            if (licenseError != GarreTorKey.LicenseError.None)
            {
                _output.WriteLine(GarreTorKey.TextForLicenseError(licenseError));
                return StopReporting(1);
            }
            if (_settings.Messages.Count > 0)
            {
                _settings.Messages.ForEach(s => _output.WriteLine(s));
                _output.WriteLine();
            }
            var returnCode = 0;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                returnCode = Process();
                // A non-zero result from Process means validation failed, so the usage text is
                // shown to help correct the arguments.
                if (returnCode != 0)
                {
                    ShowHelp();
                }
            }
            catch ( Exception ex )
            {
                // Failures while loading, backing up or appending land here; the elapsed time is
                // still printed, and the exit code is 2.
                _output.WriteException(ex, true);
                stopwatch.Stop();
                // The custom format "0,0" gives at least two digits with group separators; under a
                // comma-grouping culture, 1234 ms prints "1,234" and 5 ms prints "05".
                _output.WriteLine( "Execution Time: {0:0,0} ms", stopwatch.ElapsedMilliseconds);
                return StopReporting(2);
            }
            stopwatch.Stop();
            _output.WriteLine("Execution Time: {0:0,0} ms", stopwatch.ElapsedMilliseconds);
            return StopReporting(returnCode);
        }

        private static void ShowHelp()
        {
            _output.WriteLine( "");
            _output.WriteLine( "");
            _output.WriteLine( "Switches:");
            _output.WriteLine( "");
            _output.WriteLine( "//it and //ot must both be provided");
            _output.WriteLine( "");
            _output.WriteLine( "");
            _output.WriteLine( "//it Input trends file. This may be used multiple times");
            _output.WriteLine( "Example //it c:\\mypath\\input.trends");
            _output.WriteLine( "");
            _output.WriteLine( "//ot The output trend file. This may only be used once");
            _output.WriteLine( "Example //ot c:\\mypath\\output.trends");
            _output.WriteLine("");
            _output.WriteLine( "Example:");
            _output.WriteLine( "garretor.upconvert //it c:\\mypath\\input1.trends //it c:\\mypath\\input2.trends //ot c:\\mypath\\output.trends");
        }

        internal int Process()
        {
            // Errors are collected rather than returned at the first one, so a single run reports
            // every missing argument and missing file together.
            var errors = false;
            if ( _settings.InputTrends.Count == 0 )
            {
                _output.WriteErrorLine(  "No Input files were provided." );
                errors = true;
            }
            if (string.IsNullOrEmpty(_settings.OutputTrends))
            {
                _output.WriteErrorLine("No output file were provided.");
                errors = true;
            }
            foreach (var inputTrend in _settings.InputTrends)
            {
                // Empty input paths are skipped here and in the load loop further down.
                if (!string.IsNullOrEmpty(inputTrend))
                {
                    // Relative paths are resolved against the current directory, so the message
                    // shows the full path that was checked.
                    var fullPathTrend = Path.GetFullPath(inputTrend);
                    if (!File.Exists(fullPathTrend))
                    {
                        errors = true;
                        _output.WriteErrorLine("The Input trends file '" + fullPathTrend + "' does not exist.");
                    }
                }
            }

            if (errors)
            {
                return 2;
            }

            var output = Path.GetFullPath(_settings.OutputTrends);
            var outputFile = new FileInfo(output);
            FileUtilities.EnsureDirectoryExists(output);
            if (!outputFile.Directory.Exists)
            {
                outputFile.Directory.Create();
            }
            // An existing destination must already pass the SQLite format check; only then is it
            // backed up and appended to.
            if (outputFile.Exists)
            {
                if (!TrendCoverageDataSqLite.IsValidFile(outputFile.FullName))
                {
                    Console.WriteLine("The Destination Trend file must be a database format and not Xml. Unable to continue.");
                    return 2;
                }
                try
                {
                    // The backup overwrites any earlier .bak and is taken before appending, so the
                    // previous content survives a failed merge.
                    File.Copy(outputFile.FullName, outputFile.FullName + ".bak", true);
                }
                catch (Exception ex)
                {
                    // The copy failure is wrapped with the original exception as inner; Run
                    // catches it and returns 2.
                    throw new ApplicationException( string.Format( "Unable to replace '{0}' to '{1}' and create backup '{2}'", outputFile.FullName, outputFile.FullName + ".bak", outputFile.FullName + ".bak"), ex);                        
                }
            }
            // The using declaration disposes the destination when Process returns, after every
            // input has been appended.
            using var destination = TrendCoverageData.Load(outputFile.FullName) as TrendCoverageDataSqLite;
            foreach (var inputTrend in _settings.InputTrends)
            {
                if (string.IsNullOrEmpty(inputTrend))
                    continue;
                // Each source is disposed right after its Append, so only one input file is open
                // at a time.
                using (var source = TrendCoverageDataXmlByModule.Load(inputTrend))
                {
                    destination.Append(source);
                }
            }
            return 0;
        }

        private static void ShowLogo()
        {
            _output.WriteLine(UtilityFunctions.GetStandardApplicationTitle("GarreTor UpConvert"));
            _output.WriteLine("Data Conversion for GarreTor");
            _output.WriteLine("Copyright (c) 2007 - 2009 Example Software Ltd.");
            _output.WriteLine("http://www.product.example");
            _output.WriteLine();
        }

        /// <summary>
        /// Every return from Run passes through here; when pause was requested, it waits for a line
        /// of input before handing back the exit code.
        /// </summary>
        private int StopReporting(int returnCode)
        {
            if (_settings != null)
            {
                if (_settings.PauseBeforeExit)
                {
                    Console.ReadLine();
                }
            }
            return returnCode;
        }
    }
}
