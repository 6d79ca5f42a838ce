/*
 * Turns the command-line arguments into option values. The public constructor parses the array at
 * once, walking it with a CommandLineParser and filling the input paths, the single output path
 * and the pause flag. An unknown switch, a bare value, a missing path after it or ot, or a second
 * ot throws an exception, so a constructed instance always holds a completed parse.
 */
using System;
using System.Collections.Generic;
using GarreTor.Utilities;

namespace GarreTor.UpConvert
{
    /// <summary>
    /// <see cref="ConvertSettings"/> is responsible for maintaining the state of
    /// all the settings / options for our app. 
    /// </summary>
    public class ConvertSettings
    {

        /// <summary>
        /// Messages returns this same list instance, so callers can read it and add to it directly.
        /// </summary>
        private readonly List<string> _messages = new List<string>();

        /// <summary>
        /// Creates InputTrends before any parsing, so that ParseSettingsFromArgs, reached through
        /// the public constructor's this() chain, can Add to it.
        /// </summary>
        private ConvertSettings()
        {
            InputTrends = new List<string>();
        }

        public ConvertSettings(string[] args) : this()
        {
            ParseSettingsFromArgs(args);
        }

        public bool ArgumentsPassedIn { get; set; }
        public List<string> InputTrends { get; set; }
        public string OutputTrends { get; set; }
        public bool PauseBeforeExit { get; set; }
        public List<string> Messages { get { return _messages; } }
        public bool NoLog { get; set; }
        public bool ShowHelp { get; set; }

        public void ParseSettingsFromArgs(string[] args)
        {
            // ArgumentsPassedIn becomes true only if at least one element is non-null and not all
            // whitespace; for example, a null array or { "", "  " } leaves it false.
            if (args != null)
            {
                foreach (string arg in args)
                {
                    if (arg != null && arg.Trim().Length > 0)
                    {
                        ArgumentsPassedIn = true;
                        break;
                    }
                }
            }
            CommandLineParser commandLineParser = new CommandLineParser(args);
            while(!commandLineParser.EndOfArgs)
            {
                string key = commandLineParser.ReadNext();
                if (commandLineParser.LastValueWasKey)
                {
                    // Keys are matched after trimming and lower-casing, so "IT" and " it" both
                    // select the it case.
                    string option = key.ToLowerInvariant().Trim();
                    switch (option)
                    {
                        case "it":
                            // it and ot each consume the next item as their path; if the parser
                            // reports that item as another key, parsing stops with an exception.
                            string inValue = commandLineParser.ReadNext();
                            if (commandLineParser.LastValueWasKey)
                            {
                                throw new ApplicationException("Input trends path is required.");
                            }
                            // it may repeat, and the paths are kept in command-line order, which
                            // is the order Program appends them in.
                            InputTrends.Add(inValue);
                            break;
                        case "ot":
                            // A second ot is caught because OutputTrends is already non-empty from
                            // the first one.
                            if (!string.IsNullOrEmpty(OutputTrends))
                            {
                                throw new ApplicationException("//ot parameter can only be used once.");
                            }
                            string outValue = commandLineParser.ReadNext();
                            if (commandLineParser.LastValueWasKey)
                            {
                                throw new ApplicationException("Output trends path is required.");
                            }
                            OutputTrends = outValue;
                            break;
                        case "pause":
                            PauseBeforeExit = true;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(key, key + " is not a recognized command line argument.");
                    }
                }
                else
                {
                    // A value that no preceding it or ot consumed is rejected the same way as an
                    // unknown switch.
                    throw new ArgumentOutOfRangeException(key, key + " is not a recognized command line argument.");
                }
            }
        }
    }
}
