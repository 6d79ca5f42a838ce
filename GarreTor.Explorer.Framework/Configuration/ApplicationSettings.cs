/*
 * Keeps the Explorer's user settings and round-trips them with one XmlSerializer to a single file
 * under the user's application-data folder. Load deserializes that file. Save writes it back.
 * Every flag setter goes through Set, which raises PropertyChanged on each assignment. The two
 * recent lists are kept most-recent-first, deduplicated without regard to case and capped at
 * MaxRecentItems. Themes live in two forms: the raw XmlElement read from the file, and an
 * ObservableCollection built from it only when Themes is first read. ThemesXml writes back
 * whichever form is current. Each construction, including the one Load triggers through
 * deserialization, assigns the new instance to PersistenceHelper.Settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using GarreTor.Explorer.Utilities;
using GarreTor.Framework.Views;
using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Explorer.Framework.Configuration
{
    /// <summary>
    /// The Explorer's user settings, kept as XML in the user's application-data folder: its flags,
    /// the recent projects and coverage files, the themes, the default project that New and Close
    /// start from, and the stored window and dialog values of PersistenceHelper. TDNETMode and
    /// ProbablyHasInternetAccess belong to one run and are not saved.
    /// </summary>
    public class ApplicationSettings : INotifyPropertyChanged, ISupportsRebasedPaths
    {
        /// <summary>
        /// The cap for each recent list. AddRecent trims anything past this count, dropping the
        /// oldest entries.
        /// </summary>
        public const int MaxRecentItems = 10;

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ApplicationSettings));

        private bool _forgetFiltersOriginatingFromTreeview;
        private bool _hideFailedBuildsInTrends;
        private bool _ignoreReloadCoverage;
        private bool _ignoreSourceCodeSyntaxHighlighting;
        /// <summary>
        /// These default to true. A settings file without the matching element keeps true, because
        /// XmlSerializer leaves members it finds no data for at their initializer values.
        /// </summary>
        private bool _loadLastCoverageData = true;
        private bool _loadLastOpenProjectOnStart = true;
        private bool _warnAboutMissingSourceCode = true;
        private bool _hideTreeviewToolTip;
        private bool _tdnetMode;
        private MergeFilterMode _mergeFilterMode;
        /// <summary>
        /// Replaced through the DefaultProject setter when the file holds a DefaultProject element.
        /// </summary>
        private GarreTor3Project _defaultProject = new GarreTor3Project();
        /// <summary>
        /// Stays null until Themes is first read. A null here makes ThemesXml return the raw
        /// element instead of rebuilding it.
        /// </summary>
        private ObservableCollection<Theme> _themes;
        private XmlElement _themesXml;
        /// <summary>
        /// Only the name is stored. CurrentTheme resolves it against Themes on each read, so a
        /// theme renamed after it was chosen is no longer found.
        /// </summary>
        private string _currentThemeName;

        public ApplicationSettings()
        {
            // XmlSerializer cannot assign these private-set lists, so it adds loaded items to the
            // instances created here. They must exist before deserialization starts.
            RecentProjects = new List<string>();
            RecentCoverageFiles = new List<string>();
            Properties = new List<StoredProperty>();
            UserProperties = new List<StoredProperty>();
            // Runs for every instance, including the one Load deserializes, so PersistenceHelper
            // ends up with the most recently constructed settings.
            PersistenceHelper.Settings = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Environment.SpecialFolder.ApplicationData\GarreTor\ExplorerSettings.xml
        /// </summary>
        public static string SettingsFilePath
        {
            // Rebuilt on each call from the current user's application-data folder.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarreTor", "ExplorerSettings.xml"); }
        }

        /// <summary>
        /// Set notifies even when the new value equals the old one.
        /// </summary>
        public bool ForgetFiltersOriginatingFromTreeview { get { return _forgetFiltersOriginatingFromTreeview; } set { Set(ref _forgetFiltersOriginatingFromTreeview, value); } }
        public bool HideFailedBuildsInTrends { get { return _hideFailedBuildsInTrends; } set { Set(ref _hideFailedBuildsInTrends, value); } }
        public bool IgnoreReloadCoverage { get { return _ignoreReloadCoverage; } set { Set(ref _ignoreReloadCoverage, value); } }
        public bool IgnoreSourceCodeSyntaxHighlighting { get { return _ignoreSourceCodeSyntaxHighlighting; } set { Set(ref _ignoreSourceCodeSyntaxHighlighting, value); } }
        public bool LoadLastCoverageData { get { return _loadLastCoverageData; } set { Set(ref _loadLastCoverageData, value); } }
        public bool LoadLastOpenProjectOnStart { get { return _loadLastOpenProjectOnStart; } set { Set(ref _loadLastOpenProjectOnStart, value); } }
        public bool WarnAboutMissingSourceCode { get { return _warnAboutMissingSourceCode; } set { Set(ref _warnAboutMissingSourceCode, value); } }
        public bool HideTreeviewToolTip { get { return _hideTreeviewToolTip; } set { Set(ref _hideTreeviewToolTip, value); } }
        public MergeFilterMode MergeFilterMode { get { return _mergeFilterMode; } set { Set(ref _mergeFilterMode, value); } }

        /// <summary>
        /// Set when the Explorer was started by TestDriven.NET (//tdnet).
        /// </summary>
        [XmlIgnore]
        public bool TDNETMode { get { return _tdnetMode; } set { Set(ref _tdnetMode, value); } }

        /// <summary>
        /// A plain auto-property: it raises no change notification and is not written to the file.
        /// </summary>
        [XmlIgnore]
        public bool ProbablyHasInternetAccess { get; set; }

        /// <summary>
        /// The template that New and Close clone.
        /// </summary>
        public GarreTor3Project DefaultProject { get { return _defaultProject; } set { Set(ref _defaultProject, value); } }

        /// <summary>
        /// Most recent first.
        /// </summary>
        public List<string> RecentProjects { get; private set; }

        /// <summary>
        /// Most recent first.
        /// </summary>
        public List<string> RecentCoverageFiles { get; private set; }

        /// <summary>
        /// The values PersistenceHelper stores per owner and key.
        /// </summary>
        public List<StoredProperty> Properties { get; private set; }

        /// <summary>
        /// The values PersistenceHelper stores per key for the user.
        /// </summary>
        public List<StoredProperty> UserProperties { get; private set; }

        /// <summary>
        /// The saved themes, or the built-in ones.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<Theme> Themes
        {
            // Parsed once. It stays cached until the ThemesXml setter clears it.
            get { return _themes ?? (_themes = ReadThemes()); }
        }

        /// <summary>
        /// On read, the serializer routes an element named Themes here. On save, it writes the
        /// element this getter returns.
        /// </summary>
        [XmlAnyElement("Themes")]
        public XmlElement ThemesXml
        {
            // If Themes was never read, the stored XML goes back out unchanged. Otherwise the XML
            // is rebuilt from the live collection, so edits to themes are saved.
            get { return _themes == null ? _themesXml : WriteThemes(); }
            // Clearing the cache makes the next Themes read parse the newly assigned XML.
            set { _themesXml = value; _themes = null; }
        }

        /// <summary>
        /// The theme of the saved name, or the first theme when none of that name exists.
        /// </summary>
        [XmlIgnore]
        public Theme CurrentTheme
        {
            // For example, a saved name "Dark" with no theme of that name gives the first theme.
            // An empty Themes collection gives null.
            get { return ThemeFromName(_currentThemeName) ?? Themes.FirstOrDefault(); }
            // Only the name is kept. Assigning null clears it, so the getter then falls back to
            // the first theme.
            set { _currentThemeName = value == null ? null : value.Name; OnPropertyChanged("CurrentTheme"); }
        }

        /// <summary>
        /// This is the form that gets serialized. Setting it raises no notification, even though it
        /// changes what CurrentTheme returns.
        /// </summary>
        public string CurrentThemeName
        {
            get { return _currentThemeName; }
            set { _currentThemeName = value; }
        }

        [XmlIgnore]
        public IEnumerable<CoverageViewRebasedPath> RebasedPaths
        {
            // Delegates to the default project, so rebased paths edited here become the template
            // that new projects start from.
            get { return DefaultProject.RebasedPaths; }
        }

        /// <summary>
        /// File.OpenRead throws when the file is missing. Load does not fall back to defaults, so
        /// the caller handles that case.
        /// </summary>
        public static ApplicationSettings Load()
        {
            using (var stream = File.OpenRead(SettingsFilePath))
            {
                return (ApplicationSettings)Serializer.Deserialize(stream);
            }
        }

        public void Save()
        {
            // The GarreTor folder may not exist yet, and File.Create fails without it.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
            // File.Create truncates an existing file, so the whole settings document is rewritten.
            using (var stream = File.Create(SettingsFilePath))
            {
                Serializer.Serialize(stream, this);
            }
        }

        public Theme ThemeFromName(string name)
        {
            // Compares names with ordinal, case-sensitive equality. Calling this forces Themes to
            // load.
            return Themes.FirstOrDefault(t => t.Name == name);
        }

        public void AddRecentProject(string path)
        {
            AddRecent(RecentProjects, path);
            // A plain List raises no change events, so the list's property name is announced here
            // instead.
            OnPropertyChanged("RecentProjects");
        }

        public void RemoveRecentProject(string path)
        {
            RemoveRecent(RecentProjects, path);
            OnPropertyChanged("RecentProjects");
        }

        /// <summary>
        /// Each path goes to the front in turn, so the last one ends up first. For example,
        /// ["a","b"] yields ["b","a",…]. One notification is raised after the loop.
        /// </summary>
        public void AddRecentCoverageFiles(string[] paths)
        {
            foreach (string path in paths)
            {
                AddRecent(RecentCoverageFiles, path);
            }
            OnPropertyChanged("RecentCoverageFiles");
        }

        public void RemoveRecentCoverageFile(string path)
        {
            RemoveRecent(RecentCoverageFiles, path);
            OnPropertyChanged("RecentCoverageFiles");
        }

        /// <summary>
        /// The default project's rebased paths, which the projects made by New and Close start with.
        /// </summary>
        public void AddRebasedPath(string sourcePath, string rebasedPath)
        {
            DefaultProject.AddRebasedPath(sourcePath, rebasedPath);
        }

        public void RemoveRebasedPath(string sourcePath, string rebasedPath)
        {
            DefaultProject.RemoveRebasedPath(sourcePath, rebasedPath);
        }

        /// <summary>
        /// Re-adding a path already in the list moves it to the front without growing the list.
        /// Adding an eleventh new path makes the count 11, and RemoveRange(10, 1) drops the oldest.
        /// </summary>
        private static void AddRecent(List<string> list, string path)
        {
            RemoveRecent(list, path);
            list.Insert(0, path);
            if (list.Count > MaxRecentItems)
            {
                list.RemoveRange(MaxRecentItems, list.Count - MaxRecentItems);
            }
        }

        private static void RemoveRecent(List<string> list, string path)
        {
            // Removes every entry equal to the path under an ordinal, case-insensitive comparison,
            // so duplicates never survive.
            list.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        }

        private ObservableCollection<Theme> ReadThemes()
        {
            // Without saved XML, the built-in themes are used. Otherwise each child element goes
            // through Theme.FromXml. OfType skips comment and text nodes.
            var themes = _themesXml == null
                ? ThemeFactory.LoadDefaultThemes()
                : _themesXml.ChildNodes.OfType<XmlElement>().Select(Theme.FromXml).ToList();
            return new ObservableCollection<Theme>(themes);
        }

        private XmlElement WriteThemes()
        {
            // A fresh document on each call. The returned element is never appended to it; the
            // serializer only needs the element itself.
            var document = new XmlDocument();
            XmlElement element = document.CreateElement("Themes");
            foreach (var theme in _themes)
            {
                element.AppendChild(theme.ToXml(document));
            }
            return element;
        }

        /// <summary>
        /// Always assigns and notifies. CallerMemberName supplies the calling property's name.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(name);
        }

        private void OnPropertyChanged(string name)
        {
            // With no subscribers, nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// One value PersistenceHelper keeps, by owner (a window's or page's persistable name) and key.
    /// </summary>
    public class StoredProperty : INotifyPropertyChanged
    {
        private string _value;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Owner, Key and Value are XML attributes, so each stored value serializes as one element
        /// with three attributes.
        /// </summary>
        [XmlAttribute]
        public string Owner { get; set; }

        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value
        {
            get { return _value; }
            // Raises Value on every set, even when the text is unchanged.
            set { _value = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value")); }
        }
    }
}
