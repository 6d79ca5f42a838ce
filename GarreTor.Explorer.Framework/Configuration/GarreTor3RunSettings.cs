/*
 * Holds how a project runs the coverage tool, saved inside the project file and read through
 * ICoverageModelRunSettings and ICoverageConfig. Every property is backed by a field and assigned
 * through Set, which raises PropertyChanged only when Equals reports a different value.
 * HasCommandLineExe, HasCoverServiceName and Validate are computed from those fields on each read
 * and raise no notifications of their own. A listener that needs them must watch the underlying
 * properties instead.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GarreTor.Framework.Configuration;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Model;
using GarreTor.Utilities;

namespace GarreTor.Explorer.Framework.Configuration
{
    /// <summary>
    /// How a project runs the coverage tool: the tool and its version, what it covers (a program
    /// with its arguments, a service or IIS), what it includes and excludes, and where it writes
    /// its coverage, trend, log and report. Saved inside the project file.
    /// </summary>
    public class GarreTor3RunSettings : ICoverageModelRunSettings, ICoverageConfig, INotifyPropertyChanged
    {
        private string _garreTorExe;
        /// <summary>
        /// The version defaults to 3 unless the project file supplies another value.
        /// </summary>
        private int _versionNumber = 3;
        private string _commandLineExe;
        private string _commandLineArgs;
        private string _workingDirectory;
        private string _coverServiceName;
        private bool _isServiceIIS;
        /// <summary>
        /// The coverage output name defaults to "Coverage.xml". The other output paths start null.
        /// </summary>
        private string _coverageXml = "Coverage.xml";
        private string _coverageTrend;
        private string _htmlReportDirectory;
        private string _logFile;
        private LogLevel _logLevel;
        /// <summary>
        /// Coverage type and symbol search both default to All.
        /// </summary>
        private CoverageType _coverageType = CoverageType.All;
        private SymbolSearchPolicy _symbolSearchPolicy = SymbolSearchPolicy.All;
        /// <summary>
        /// Filter arrays start null. Set compares arrays by reference, so assigning a new array
        /// with identical contents still raises PropertyChanged, while editing an existing array in
        /// place raises nothing.
        /// </summary>
        private string[] _includedAssemblies, _excludedAssemblies, _includedAttributes, _excludedAttributes,
            _includedClassNames, _excludedClassNames, _includedMethodNames, _excludedMethodNames,
            _includedFilePaths, _excludedFilePaths;

        public event PropertyChangedEventHandler PropertyChanged;

        public string GarreTorExe { get { return _garreTorExe; } set { Set(ref _garreTorExe, value); } }
        public int VersionNumber { get { return _versionNumber; } set { Set(ref _versionNumber, value); } }

        /// <summary>
        /// The program to cover and its arguments.
        /// </summary>
        public string CommandLineExe { get { return _commandLineExe; } set { Set(ref _commandLineExe, value); } }
        public string CommandLineArgs { get { return _commandLineArgs; } set { Set(ref _commandLineArgs, value); } }
        /// <summary>
        /// GarreTor3Project.SyncWorkingDirectoryWithAppPath assigns this from the folder of
        /// CommandLineExe.
        /// </summary>
        public string WorkingDirectory { get { return _workingDirectory; } set { Set(ref _workingDirectory, value); } }

        /// <summary>
        /// The service to cover instead of a program.
        /// </summary>
        public string CoverServiceName { get { return _coverServiceName; } set { Set(ref _coverServiceName, value); } }

        /// <summary>
        /// Covers IIS instead of a program.
        /// </summary>
        public bool IsServiceIIS { get { return _isServiceIIS; } set { Set(ref _isServiceIIS, value); } }

        public string CoverageXml { get { return _coverageXml; } set { Set(ref _coverageXml, value); } }
        public string CoverageTrend { get { return _coverageTrend; } set { Set(ref _coverageTrend, value); } }
        public string HtmlReportDirectory { get { return _htmlReportDirectory; } set { Set(ref _htmlReportDirectory, value); } }
        public string LogFile { get { return _logFile; } set { Set(ref _logFile, value); } }
        /// <summary>
        /// The log level starts at the enum's zero value until a project sets it.
        /// </summary>
        public LogLevel LogLevel { get { return _logLevel; } set { Set(ref _logLevel, value); } }
        public CoverageType CoverageType { get { return _coverageType; } set { Set(ref _coverageType, value); } }
        public SymbolSearchPolicy SymbolSearchPolicy { get { return _symbolSearchPolicy; } set { Set(ref _symbolSearchPolicy, value); } }

        public string[] IncludedAssemblies { get { return _includedAssemblies; } set { Set(ref _includedAssemblies, value); } }
        public string[] ExcludedAssemblies { get { return _excludedAssemblies; } set { Set(ref _excludedAssemblies, value); } }
        public string[] IncludedAttributes { get { return _includedAttributes; } set { Set(ref _includedAttributes, value); } }
        public string[] ExcludedAttributes { get { return _excludedAttributes; } set { Set(ref _excludedAttributes, value); } }
        public string[] IncludedClassNames { get { return _includedClassNames; } set { Set(ref _includedClassNames, value); } }
        public string[] ExcludedClassNames { get { return _excludedClassNames; } set { Set(ref _excludedClassNames, value); } }
        public string[] IncludedMethodNames { get { return _includedMethodNames; } set { Set(ref _includedMethodNames, value); } }
        public string[] ExcludedMethodNames { get { return _excludedMethodNames; } set { Set(ref _excludedMethodNames, value); } }
        public string[] IncludedFilePaths { get { return _includedFilePaths; } set { Set(ref _includedFilePaths, value); } }
        public string[] ExcludedFilePaths { get { return _excludedFilePaths; } set { Set(ref _excludedFilePaths, value); } }

        /// <summary>
        /// Recomputed on each read. Only CommandLineExe raises a change notification, never this
        /// property.
        /// </summary>
        public bool HasCommandLineExe
        {
            get { return !StringUtilities.IsStringMissing(CommandLineExe); }
        }

        public bool HasCoverServiceName
        {
            get { return !StringUtilities.IsStringMissing(CoverServiceName); }
        }

        /// <summary>
        /// A run needs the tool and something to cover: a program, a service or IIS.
        /// </summary>
        public bool Validate()
        {
            // Needs GarreTorExe plus at least one target. For example, GarreTorExe set with
            // IsServiceIIS true and no program or service gives true. A missing GarreTorExe gives
            // false whatever else is set.
            return !StringUtilities.IsStringMissing(GarreTorExe)
                && (HasCommandLineExe || HasCoverServiceName || IsServiceIIS);
        }

        /// <summary>
        /// For strings, Equals compares by value, but null and "" count as different, so clearing a
        /// null field to "" still notifies.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                // The name comes from CallerMemberName, so the event names the property that was
                // set.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
