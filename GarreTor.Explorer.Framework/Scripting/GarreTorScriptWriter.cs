using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Model;
using GarreTor.Utilities;

namespace GarreTor.Explorer.Framework.Scripting
{
    /// <summary>
    /// Writes a project's run settings as the coverage tool's command line (switches in the //x
    /// form, then the program to cover and its arguments), as a settings file, and as scripts.
    /// </summary>
    public static class GarreTorScriptWriter
    {
        /// <summary>
        /// What stands between the tool's executable and its arguments.
        /// </summary>
        public const string CommandLineFormatToken = " ";

        /// <summary>
        /// The switches of the settings, then the program to cover and its arguments. With
        /// <paramref name="rootPaths"/> relative output paths are given from the working folder, so
        /// the line runs from any folder.
        /// </summary>
        public static string CreateCommandLineArguments(ICoverageModelRunSettings settings, bool rootPaths)
        {
            var runSettings = (GarreTor3RunSettings)settings;
            string switches = Format(Switches(runSettings, rootPaths));
            if (!runSettings.HasCommandLineExe)
            {
                return switches;
            }
            string program = Quote(runSettings.CommandLineExe.Trim().Trim('"'))
                + (string.IsNullOrEmpty(runSettings.CommandLineArgs) ? string.Empty : " " + runSettings.CommandLineArgs);
            return switches.Length == 0 ? program : switches + " " + program;
        }

        /// <summary>
        /// The run settings as an XML settings file.
        /// </summary>
        public static string GetSettingsFileContent(ICoverageModelRunSettings settings)
        {
            var text = new StringWriter();
            new XmlSerializer(typeof(GarreTor3RunSettings)).Serialize(text, settings);
            return text.ToString();
        }

        /// <summary>
        /// TestDriven: the switches TestDriven.NET gives the tool (it adds its own test runner).
        /// TestDrivenBatchFile: a batch file running the tool with those switches and the command
        /// it is given. Version2/Version3ConsoleBatchFile: a batch file going to the working folder
        /// and running the tool on the program.
        /// </summary>
        public static string CreateScriptContent(ICoverageModelRunSettings settings, ScriptOutputType type)
        {
            var runSettings = (GarreTor3RunSettings)settings;
            string exe = Quote(runSettings.GarreTorExe ?? string.Empty);
            switch (type)
            {
                case ScriptOutputType.TestDriven:
                    return Format(Switches(runSettings, true));
                case ScriptOutputType.TestDrivenBatchFile:
                    return "@echo off\r\n" + exe + CommandLineFormatToken + Format(Switches(runSettings, true)) + " %*\r\n";
                case ScriptOutputType.Version2ConsoleBatchFile:
                case ScriptOutputType.Version3ConsoleBatchFile:
                    var script = new StringBuilder("@echo off\r\n");
                    if (!string.IsNullOrEmpty(runSettings.WorkingDirectory))
                    {
                        script.Append("cd /d " + Quote(runSettings.WorkingDirectory) + "\r\n");
                    }
                    return script.Append(exe + CommandLineFormatToken + CreateCommandLineArguments(settings, false) + "\r\n").ToString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// One switch for each run setting that has a value; a flag switch has a null value.
        /// </summary>
        private static List<KeyValuePair<string, string>> Switches(GarreTor3RunSettings settings, bool rootPaths)
        {
            var switches = new List<KeyValuePair<string, string>>();
            AddPath(switches, "x", settings.CoverageXml, settings, rootPaths);
            AddPath(switches, "at", settings.CoverageTrend, settings, rootPaths);
            Add(switches, "w", settings.WorkingDirectory);
            Add(switches, "svc", settings.CoverServiceName);
            if (settings.IsServiceIIS)
            {
                switches.Add(new KeyValuePair<string, string>("iis", null));
            }
            Add(switches, "ct", settings.CoverageType.ToString().Replace(" ", string.Empty));
            Add(switches, "ssp", settings.SymbolSearchPolicy.ToString().Replace(" ", string.Empty));
            if (settings.LogLevel != LogLevel.Off)
            {
                Add(switches, "ll", settings.LogLevel.ToString());
                AddPath(switches, "l", settings.LogFile, settings, rootPaths);
            }
            AddPath(switches, "h", settings.HtmlReportDirectory, settings, rootPaths);
            AddList(switches, "ia", settings.IncludedAssemblies);
            AddList(switches, "ea", settings.ExcludedAssemblies);
            AddList(switches, "iat", settings.IncludedAttributes);
            AddList(switches, "eat", settings.ExcludedAttributes);
            AddList(switches, "it", settings.IncludedClassNames);
            AddList(switches, "et", settings.ExcludedClassNames);
            AddList(switches, "im", settings.IncludedMethodNames);
            AddList(switches, "em", settings.ExcludedMethodNames);
            AddList(switches, "if", settings.IncludedFilePaths);
            AddList(switches, "ef", settings.ExcludedFilePaths);
            return switches;
        }

        private static void Add(List<KeyValuePair<string, string>> switches, string name, string value)
        {
            if (!StringUtilities.IsStringMissing(value))
            {
                switches.Add(new KeyValuePair<string, string>(name, value.Trim()));
            }
        }

        private static void AddPath(List<KeyValuePair<string, string>> switches, string name, string path, GarreTor3RunSettings settings, bool rootPaths)
        {
            if (rootPaths && !string.IsNullOrEmpty(path) && !Path.IsPathRooted(path) && !string.IsNullOrEmpty(settings.WorkingDirectory))
            {
                path = Path.Combine(settings.WorkingDirectory, path);
            }
            Add(switches, name, path);
        }

        private static void AddList(List<KeyValuePair<string, string>> switches, string name, string[] values)
        {
            if (values != null)
            {
                Add(switches, name, string.Join(";", values.Where(v => !string.IsNullOrEmpty(v))));
            }
        }

        private static string Format(IEnumerable<KeyValuePair<string, string>> switches)
        {
            return string.Join(" ", switches.Select(s => "//" + s.Key + (s.Value == null ? string.Empty : " " + Quote(s.Value))));
        }

        private static string Quote(string value)
        {
            return value.Contains(" ") ? "\"" + value + "\"" : value;
        }
    }
}
