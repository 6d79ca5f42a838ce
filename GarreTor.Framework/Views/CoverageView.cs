/*
 * Holds the root of a coverage view: the module list, the url-keyed documents, the view setting,
 * the rebased-path list and the head node of the tree, which is built on demand. GetModule and
 * GetDocument add modules and documents the first time they are asked for, so each name maps to
 * one element. A change to the setting's Filters property reruns ApplyFilters, which sets
 * FilterExcluded on every element and then calls Refresh. Any other setting change only calls
 * Refresh, which clears every cached statistics object so the next request recounts. Rebase maps a
 * document's original url through the rebased paths whenever that document's Url is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.ComponentModel;
using System.Linq;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// The coverage of one build as CoverageLoader reads it: modules, documents, the view setting
    /// whose filters decide what is excluded, the rebased paths of its documents and its tree.
    /// </summary>
    public class CoverageView : CoverageViewElement, ICoverageView, ISupportsRebasedPaths
    {
        private readonly ViewSetting _viewSetting = new ViewSetting();
        private readonly ObservableCollection<CoverageViewRebasedPath> _rebasedPaths = new ObservableCollection<CoverageViewRebasedPath>();
        /// <summary>
        /// Urls that differ only in case map to one document.
        /// </summary>
        private readonly Dictionary<string, CoverageViewDocument> _documentsByUrl = new Dictionary<string, CoverageViewDocument>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Built on the first read of HeadNode; Refresh only touches it once it exists.
        /// </summary>
        private CoverageViewNode _headNode;
        private string _buildId = string.Empty;
        /// <summary>
        /// Defaults to the construction time; SourceFileHasChanged compares file write times
        /// against this value.
        /// </summary>
        private DateTime _date = DateTime.Now;

        public CoverageView()
            : base(null, null)
        {
            ModuleList = new List<CoverageViewModule>();
            // The none document gathers points that have no source url. It is never put into
            // _documentsByUrl, so Documents does not list it and Refresh resets it separately.
            NoneDocument = new CoverageViewDocument(this, string.Empty);
            // Setting changes reach the view only through this handler, which chooses between
            // refiltering and recounting.
            _viewSetting.PropertyChanged += OnViewSettingChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal List<CoverageViewModule> ModuleList { get; private set; }
        internal CoverageViewDocument NoneDocument { get; private set; }

        public string BuildId
        {
            get { return _buildId; }
            // Null is stored as empty, which lets DisplayName read Length without a null check.
            set { _buildId = value ?? string.Empty; OnPropertyChanged("BuildId"); }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; OnPropertyChanged("Date"); }
        }

        public IViewSetting ViewSetting
        {
            get { return _viewSetting; }
        }

        public ICoverageViewHeadNode HeadNode
        {
            // Created once, on first access, and cached for later reads.
            get { return (ICoverageViewHeadNode)(_headNode ?? (_headNode = CoverageViewNode.Create(this, null))); }
        }

        public override CoverageViewElementType ElementType
        {
            get { return CoverageViewElementType.View; }
        }

        public override string DisplayName
        {
            get { return BuildId.Length == 0 ? "Coverage" : "Coverage of build " + BuildId; }
        }

        public override string ElementName
        {
            get { return BuildId; }
        }

        public override string Signature
        {
            get { return "View"; }
        }

        public IEnumerable<ICoverageViewModule> Modules
        {
            get { return ModuleList; }
        }

        public IEnumerable<ICoverageViewNamespace> Namespaces
        {
            // Each module has its own namespace objects, so a namespace name present in two
            // modules appears twice.
            get { return ModuleList.SelectMany(m => m.NamespaceList); }
        }

        public IEnumerable<ICoverageViewClass> Classes
        {
            get { return ModuleList.SelectMany(m => m.ClassList); }
        }

        public IEnumerable<ICoverageViewMethod> Methods
        {
            get { return AllMethods(); }
        }

        public IEnumerable<ICoverageViewDocument> Documents
        {
            get { return _documentsByUrl.Values; }
        }

        internal IEnumerable<CoverageViewDocument> DocumentList
        {
            get { return _documentsByUrl.Values; }
        }

        internal override IEnumerable<CoverageViewMethod> AllMethods()
        {
            return ModuleList.SelectMany(m => m.AllMethods());
        }

        /// <summary>
        /// The module of that name, added when it is not there yet.
        /// </summary>
        internal CoverageViewModule GetModule(string name, string assemblyName)
        {
            // Modules are matched by Name only. A later call with the same name but another
            // assembly name returns the first module unchanged.
            var module = ModuleList.FirstOrDefault(m => m.Name == name);
            if (module == null)
            {
                module = new CoverageViewModule(this, name, assemblyName);
                ModuleList.Add(module);
            }
            return module;
        }

        /// <summary>
        /// The document of that url, added when it is not there yet; an empty url gives the none
        /// document.
        /// </summary>
        internal CoverageViewDocument GetDocument(string url)
        {
            // Null and empty urls both map to the single NoneDocument.
            if (string.IsNullOrEmpty(url))
            {
                return NoneDocument;
            }
            CoverageViewDocument document;
            if (!_documentsByUrl.TryGetValue(url, out document))
            {
                document = new CoverageViewDocument(this, url);
                _documentsByUrl.Add(url, document);
            }
            return document;
        }

        /// <summary>
        /// Marks what the filters name as excluded, then counts again. A method is also excluded when
        /// the coverage file says so, or when all its sequence points lie in excluded documents.
        /// </summary>
        internal void ApplyFilters()
        {
            var setting = _viewSetting;
            // Documents are filtered first because the method test below reads each point's
            // Doc.FilterExcluded.
            foreach (var document in DocumentList)
            {
                document.FilterExcluded = setting.Excludes(document.OriginalUrl, CoverageFilterType.Document, CoverageFilterType.IncludeFile);
            }
            foreach (var module in ModuleList)
            {
                module.FilterExcluded = setting.Excludes(module.AssemblyName, CoverageFilterType.Assembly);
                foreach (var ns in module.NamespaceList)
                {
                    ns.FilterExcluded = setting.Excludes(ns.Name, CoverageFilterType.Namespace);
                }
                foreach (var cls in module.ClassList)
                {
                    cls.FilterExcluded = setting.Excludes(cls.FullName, CoverageFilterType.Class);
                    foreach (var method in cls.MethodList)
                    {
                        // A method with no sequence points is never excluded by the document rule;
                        // without the Count check, All on an empty list would be true and exclude
                        // it.
                        method.FilterExcluded = method.ExcludedInFile
                            || setting.Excludes(method.FullName, CoverageFilterType.Method)
                            || (method.SequencePointList.Count > 0 && method.SequencePointList.All(p => p.Doc.FilterExcluded));
                    }
                }
            }
            // Filtering changes which methods count, so the cached figures must be dropped.
            Refresh();
        }

        /// <summary>
        /// Drops every cached figure and tells the tree to show itself again.
        /// </summary>
        internal void Refresh()
        {
            // Each element caches its own figures, so every level must be cleared, properties
            // included; a stale cache at any level would keep the old counts.
            ResetStatistics();
            NoneDocument.ResetStatistics();
            foreach (var document in DocumentList)
            {
                document.ResetStatistics();
            }
            foreach (var module in ModuleList)
            {
                module.ResetStatistics();
                module.NamespaceList.ForEach(n => n.ResetStatistics());
                foreach (var cls in module.ClassList)
                {
                    cls.ResetStatistics();
                    cls.PropertyList.ForEach(p => p.ResetStatistics());
                    cls.MethodList.ForEach(m => m.ResetStatistics());
                }
            }
            // The tree is refreshed only if it was already built; otherwise the next HeadNode read
            // creates it.
            if (_headNode != null)
            {
                _headNode.Refresh();
            }
            // Grades depend on the cleared figures, so listeners are told that NodeCoverageState
            // may have changed.
            OnPropertyChanged("NodeCoverageState");
        }

        private void OnViewSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Filters change needs the exclusion states recomputed; every other setting
            // change is handled by recounting alone.
            if (e.PropertyName == "Filters")
            {
                ApplyFilters();
            }
            else
            {
                Refresh();
            }
        }

        public void AddTrends(string trendFile, bool ignoreFailedBuilds)
        {
            CoverageViewTrends.Attach(this, trendFile, ignoreFailedBuilds);
        }

        #region Rebased paths

        public IEnumerable<CoverageViewRebasedPath> RebasedPaths
        {
            get { return _rebasedPaths; }
        }

        public void AddRebasedPath(string sourcePath, string rebasedPath)
        {
            // Duplicates are kept here; RemoveRebasedPath removes only the first pair that
            // matches.
            _rebasedPaths.Add(new CoverageViewRebasedPath { SourcePath = sourcePath, RebasedPath = rebasedPath });
        }

        public void RemoveRebasedPath(string sourcePath, string rebasedPath)
        {
            // Both paths must be equal with ordinal, case-sensitive comparison.
            var path = _rebasedPaths.FirstOrDefault(p => p.SourcePath == sourcePath && p.RebasedPath == rebasedPath);
            if (path != null)
            {
                _rebasedPaths.Remove(path);
            }
        }

        /// <summary>
        /// Replaces the rebased path of that source path, or adds one. A path mapped to itself
        /// rebases nothing and is not kept.
        /// </summary>
        public void ReplaceRebasedPath(string original, string replacement)
        {
            // PropertyChanged is raised only when Replace reports that the list changed.
            if (CoverageViewRebasedPath.Replace(_rebasedPaths, original, replacement))
            {
                OnPropertyChanged("RebasedPaths");
            }
        }

        /// <summary>
        /// The url under the longest rebased path whose source path starts it, with this system's
        /// separators.
        /// </summary>
        internal string Rebase(string url)
        {
            // The longest source path is tried first, so the most specific mapping wins. With
            // C:\src mapped to D:\a and C:\src\lib mapped to E:\b, the url C:\src\lib\x.cs becomes
            // E:\b plus \x.cs, which is E:\b\x.cs.
            foreach (var path in _rebasedPaths.OrderByDescending(p => (p.SourcePath ?? string.Empty).Length))
            {
                // Empty source paths are skipped, since every url starts with one; the prefix
                // match ignores case.
                if (!string.IsNullOrEmpty(path.SourcePath) && url.StartsWith(path.SourcePath, StringComparison.OrdinalIgnoreCase))
                {
                    // Separators are normalised over the whole resulting path, the rebased part
                    // included.
                    return ((path.RebasedPath ?? string.Empty) + url.Substring(path.SourcePath.Length))
                        .Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
                }
            }
            // Without a match, the url is returned as it is, separators unchanged.
            return url;
        }

        #endregion

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
