/*
 * Adds trend data to an existing coverage view on a BackgroundWorker. The constructor stores the
 * view, path, flag and callbacks and wires the worker's events; Load, or the static Load, starts
 * the work. DoWork calls View.AddTrends on the worker thread, which changes the view in place.
 * TrendFileLoadedCallBack is called on completion whether or not AddTrends succeeded. On failure,
 * ExceptionCallBack first receives a fixed message without the exception.
 */
using System;
using System.ComponentModel;


using GarreTor.Interfaces.View;
using GarreTor.Interfaces;

namespace GarreTor.Explorer.Utilities
{
    class BackgroundTrendFileLoader
    {
        private BackgroundWorker bgWorker = new BackgroundWorker();

        public BackgroundTrendFileLoader(ICoverageView view, string trendPath, bool ignoreFailedTrendBuilds, Action<BackgroundTrendFileLoader> trendFileLoadedCallBack, Action<string> exceptionCallBack)
        {
            View = view;
            TrendPath = trendPath;
            IgnoreFailedTrendBuilds = ignoreFailedTrendBuilds;

            TrendFileLoadedCallBack = trendFileLoadedCallBack;
            ExceptionCallBack = exceptionCallBack;

            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Starts the worker; calling it again while a run is busy makes BackgroundWorker throw.
        /// </summary>
        public void Load()
        {
            bgWorker.RunWorkerAsync();
        }

        public bool IgnoreFailedTrendBuilds
        {
            get;
            private set;
        }

        public ICoverageView View
        {
            get;
            private set;
        }

        public string TrendPath
        {
            get;
            private set;
        }

        public Action<BackgroundTrendFileLoader> TrendFileLoadedCallBack
        {
            get;
            private set;
        }

        public Action<string> ExceptionCallBack
        {
            get;
            private set;
        }

        /// <summary>
        /// Convenience entry that builds a loader and starts it; the caller gets the instance only
        /// through the callback.
        /// </summary>
        public static void Load(ICoverageView view, string trendPath, bool ignoreFailedTrendBuilds, Action<BackgroundTrendFileLoader> trendFileLoadedCallBack, Action<string> exceptionCallBack)
        {
            var loader = new BackgroundTrendFileLoader(view, trendPath, ignoreFailedTrendBuilds, trendFileLoadedCallBack, exceptionCallBack);

            loader.Load();
        }

        /// <summary>
        /// Runs after success and after failure alike; the handler receives this loader, with its
        /// View, rather than e.Result.
        /// </summary>
        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (TrendFileLoadedCallBack != null) TrendFileLoadedCallBack(this);
        }

        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The view is changed here on the worker thread, not on the thread that called
                // Load.
                View.AddTrends(TrendPath, IgnoreFailedTrendBuilds);
                e.Result = View;
            }
            catch (Exception)
            {
                // The exception itself is dropped, and the callback below runs on the worker
                // thread with a fixed text.
                e.Result = null;

                if (ExceptionCallBack != null)
                    ExceptionCallBack("Unable to open trend file. Make sure the file exists and is valid.");
            }
        }
    }
}
