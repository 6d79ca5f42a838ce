using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// Searches a view's modules, namespaces, classes and methods by name on a BackgroundWorker,
    /// then calls the done callback with the results.
    /// </summary>
    public class BackgroundSearch
    {
        private BackgroundWorker bgWorker = new BackgroundWorker();
        private readonly ICoverageView _view;
        private readonly string _searchTerm;
        private readonly bool _showExcludedNodes;
        private readonly Action<BackgroundSearch> _searchDone;
        private readonly Action<string> _exceptionHappened;

        private BackgroundSearch(ICoverageView view, string searchTerm, bool showExcludedNodes, Action<BackgroundSearch> searchDone, Action<string> exceptionHappened)
        {
            _view = view;
            _searchTerm = searchTerm ?? string.Empty;
            _showExcludedNodes = showExcludedNodes;
            _searchDone = searchDone;
            _exceptionHappened = exceptionHappened;

            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
        }

        public IEnumerable<ICoverageViewElement> Results { get; private set; }

        public static void Search(ICoverageView view, string searchTerm, bool showExcludedNodes, Action<BackgroundSearch> searchDone, Action<string> exceptionHappened)
        {
            new BackgroundSearch(view, searchTerm, showExcludedNodes, searchDone, exceptionHappened).bgWorker.RunWorkerAsync();
        }

        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Elements whose displayed name holds the term, ignoring case; excluded ones only when
            // the tree shows them.
            e.Result = _view.Modules.Cast<ICoverageViewElement>()
                .Concat(_view.Namespaces)
                .Concat(_view.Classes)
                .Concat(_view.Methods)
                .Where(element => element.DisplayName.IndexOf(_searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(element => _showExcludedNodes || !element.IsExcluded)
                .ToList();
        }

        /// <summary>
        /// Runs on the thread that started the search. After a failure the error callback gets
        /// the message and the done callback gets null.
        /// </summary>
        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (_exceptionHappened != null) _exceptionHappened("Unable to search for '" + _searchTerm + "': " + e.Error.Message);
                if (_searchDone != null) _searchDone(null);
                return;
            }
            Results = (IEnumerable<ICoverageViewElement>)e.Result;
            if (_searchDone != null) _searchDone(this);
        }
    }
}
