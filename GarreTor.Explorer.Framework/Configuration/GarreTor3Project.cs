using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using GarreTor.Framework.Views;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Framework.Configuration
{
    /// <summary>
    /// A project file (XML): its name, its last coverage file, how its coverage is shown (the
    /// default view setting and the rebased paths) and how the coverage tool is run. The coverage
    /// view it has loaded is not saved.
    /// </summary>
    public class GarreTor3Project : INotifyPropertyChanged, ICloneable, ISupportsRebasedPaths
    {
        /// <summary>
        /// Properties that carry XmlIgnore (they are saved through another member) whose changes
        /// still make the project dirty.
        /// </summary>
        public static readonly ReadOnlyCollection<string> XmlNotIgnoreProperties =
            new ReadOnlyCollection<string>(new[] { "DefaultViewSetting", "RebasedPaths" });

        /// <summary>
        /// Properties holding an object whose own changes make the project dirty.
        /// </summary>
        public static readonly ReadOnlyCollection<string> ObjectProperties =
            new ReadOnlyCollection<string>(new[] { "GarreTorRunSettings", "DefaultViewSetting" });

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(GarreTor3Project));

        private readonly ViewSetting _defaultViewSetting = new ViewSetting();
        private readonly ObservableCollection<CoverageViewRebasedPath> _rebasedPaths = new ObservableCollection<CoverageViewRebasedPath>();
        private string _projectName = string.Empty;
        private string _projectURL;
        private string _coverageDataURL;
        private bool _showExcludedNodes;
        private GarreTor3RunSettings _runSettings = new GarreTor3RunSettings();
        private ICoverageView _mainView;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ProjectName { get { return _projectName; } set { Set(ref _projectName, value); } }

        /// <summary>
        /// Where the project file is; set by Load and Save As, not saved in the file.
        /// </summary>
        [XmlIgnore]
        public string ProjectURL { get { return _projectURL; } set { Set(ref _projectURL, value); } }

        public string CoverageDataURL { get { return _coverageDataURL; } set { Set(ref _coverageDataURL, value); } }
        public bool ShowExcludedNodes { get { return _showExcludedNodes; } set { Set(ref _showExcludedNodes, value); } }
        public GarreTor3RunSettings GarreTorRunSettings { get { return _runSettings; } set { Set(ref _runSettings, value); } }

        /// <summary>
        /// The filters and styles laid on coverage views attached with force.
        /// </summary>
        [XmlIgnore]
        public IViewSetting DefaultViewSetting
        {
            get { return _defaultViewSetting; }
        }

        [XmlElement("DefaultViewSetting")]
        public ViewSettingData DefaultViewSettingData
        {
            get { return ViewSettingData.From(_defaultViewSetting); }
            set { value.ApplyTo(_defaultViewSetting); }
        }

        [XmlIgnore]
        public IEnumerable<CoverageViewRebasedPath> RebasedPaths
        {
            get { return _rebasedPaths; }
        }

        [XmlArray("RebasedPaths")]
        public ObservableCollection<CoverageViewRebasedPath> RebasedPathList
        {
            get { return _rebasedPaths; }
        }

        [XmlIgnore]
        public ICoverageView MainView
        {
            get { return _mainView; }
        }

        public bool IsMainViewLoaded
        {
            get { return _mainView != null; }
        }

        public static GarreTor3Project Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var project = (GarreTor3Project)Serializer.Deserialize(stream);
                project.ProjectURL = path;
                return project;
            }
        }

        /// <summary>
        /// Writes the project to ProjectURL.
        /// </summary>
        public bool Save()
        {
            using (var stream = File.Create(ProjectURL))
            {
                Serializer.Serialize(stream, this);
            }
            return true;
        }

        /// <summary>
        /// A copy that shares nothing with this project; its location and coverage view are left
        /// empty.
        /// </summary>
        public object Clone()
        {
            var text = new StringWriter();
            Serializer.Serialize(text, this);
            return Serializer.Deserialize(new StringReader(text.ToString()));
        }

        /// <summary>
        /// Makes the view the project's coverage. With <paramref name="forceProjectSettingsIntoView"/>
        /// the project's default view setting (styles, threshold, filters) and rebased paths are
        /// laid onto the view.
        /// </summary>
        public void AttachCoverageData(ICoverageView view, string url, bool forceProjectSettingsIntoView)
        {
            if (forceProjectSettingsIntoView)
            {
                IViewSetting target = view.ViewSetting;
                ViewStyles.Copy(_defaultViewSetting, target);
                target.DelayFilters = true;
                foreach (var filter in _defaultViewSetting.Filters)
                {
                    target.AddFilter(filter.FilterType, filter.FilterRuleData, filter.RegexRule, filter.Include);
                }
                target.DelayFilters = false;
                foreach (var path in _rebasedPaths)
                {
                    view.ReplaceRebasedPath(path.SourcePath, path.RebasedPath);
                }
            }
            _mainView = view;
            CoverageDataURL = url;
            OnPropertyChanged("MainView");
        }

        public void UnloadCoverageData()
        {
            _mainView = null;
            OnPropertyChanged("MainView");
        }

        public void AddRebasedPath(string sourcePath, string rebasedPath)
        {
            _rebasedPaths.Add(new CoverageViewRebasedPath { SourcePath = sourcePath, RebasedPath = rebasedPath });
            OnPropertyChanged("RebasedPaths");
        }

        public void RemoveRebasedPath(string sourcePath, string rebasedPath)
        {
            var path = _rebasedPaths.FirstOrDefault(p => p.SourcePath == sourcePath && p.RebasedPath == rebasedPath);
            if (path != null)
            {
                _rebasedPaths.Remove(path);
                OnPropertyChanged("RebasedPaths");
            }
        }

        /// <summary>
        /// Replaces the rebased path of that source path, or adds one. A path mapped to itself
        /// rebases nothing and is not kept.
        /// </summary>
        public void ReplaceRebasedPath(string original, string replacement)
        {
            if (CoverageViewRebasedPath.Replace(_rebasedPaths, original, replacement))
            {
                OnPropertyChanged("RebasedPaths");
            }
        }

        /// <summary>
        /// The covered program's folder becomes the working folder.
        /// </summary>
        public void SyncWorkingDirectoryWithAppPath()
        {
            string exe = GarreTorRunSettings.CommandLineExe;
            if (!string.IsNullOrEmpty(exe))
            {
                string folder = Path.GetDirectoryName(exe.Trim().Trim('"'));
                if (!string.IsNullOrEmpty(folder))
                {
                    GarreTorRunSettings.WorkingDirectory = folder;
                }
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                OnPropertyChanged(name);
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// A view setting as the project file holds it.
    /// </summary>
    public class ViewSettingData
    {
        public ViewSettingData()
        {
            Filters = new List<CoverageViewFilterBase>();
        }

        public ViewReportStyle ReportStyle { get; set; }
        public ViewFilterStyle FilterStyle { get; set; }
        public ViewSortStyle SortStyle { get; set; }
        public double SatisfactoryCoverageThreshold { get; set; }
        public List<CoverageViewFilterBase> Filters { get; set; }

        internal static ViewSettingData From(IViewSetting setting)
        {
            return new ViewSettingData
            {
                ReportStyle = setting.ReportStyle,
                FilterStyle = setting.FilterStyle,
                SortStyle = setting.SortStyle,
                SatisfactoryCoverageThreshold = setting.SatisfactoryCoverageThreshold,
                Filters = setting.Filters.Select(f => new CoverageViewFilterBase
                {
                    FilterType = f.FilterType, FilterRuleData = f.FilterRuleData, RegexRule = f.RegexRule, Include = f.Include, Version = f.Version
                }).ToList()
            };
        }

        internal void ApplyTo(IViewSetting setting)
        {
            setting.ReportStyle = ReportStyle;
            setting.FilterStyle = FilterStyle;
            setting.SortStyle = SortStyle;
            setting.SatisfactoryCoverageThreshold = SatisfactoryCoverageThreshold;
            setting.DelayFilters = true;
            foreach (var filter in setting.Filters)
            {
                setting.RemoveFilter(filter.FilterType, filter.FilterRuleData, filter.RegexRule);
            }
            foreach (var filter in Filters)
            {
                setting.AddFilter(filter.FilterType, filter.FilterRuleData, filter.RegexRule, filter.Include);
            }
            setting.DelayFilters = false;
        }
    }
}
