/*
 * Loads coverage data on a BackgroundWorker and hands the resulting view back through callbacks.
 * The constructor stores every argument and wires the worker's events, and Load starts the work;
 * the static Load does both in one call. DoWork loads a single file or merges several, depending
 * on the edition's features, and puts the view in the result. RunWorkerCompleted copies that
 * result into NewView and calls CoverageFileLoaded. On failure, ExceptionHappened is called from
 * the worker thread and ResetState clears the instance, which also removes the completion
 * callback.
 */
using System;
using System.Linq;

using System.ComponentModel;
using System.Collections.Generic;

using GarreTor.Framework.Utilities;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;
using GarreTor.Utilities;

namespace GarreTor.Explorer.Utilities
{
    class BackgroundCoverageFileLoader
    {
        /// <summary>
        /// One worker per loader; BackgroundWorker throws if RunWorkerAsync is called again while a
        /// run is still busy.
        /// </summary>
        private BackgroundWorker bgWorker = new BackgroundWorker()
        ;

        public BackgroundCoverageFileLoader(ICoverageView view, List<string> paths, 
            string coveragePath, bool forceProjectSettingsIntoView, 
            bool attachTrends, MergeFilterMode mode, Action<BackgroundCoverageFileLoader> callWhenDone,
            Action<string, Exception> callWhenException)
        {
            Paths = paths;
            OriginalView = view;
            CoverageUrl = coveragePath;
            ForceProjectSettingsIntoView = forceProjectSettingsIntoView;
            AttachTrends = attachTrends;
            MergeFilterMode = mode;
            CoverageFileLoaded = callWhenDone;
            ExceptionHappened = callWhenException;

            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;

        }

        public void Load()
        {
            bgWorker.RunWorkerAsync();
        }

        public static void Load(ICoverageView view, List<string> paths, string coveragePath,
            bool forceProjectSettingsIntoView, bool attachTrends, MergeFilterMode mode,
            Action<BackgroundCoverageFileLoader> callWhenDone, 
            Action<string, Exception> callWhenException)
        {
            var loader = new BackgroundCoverageFileLoader(view, paths, coveragePath,
                forceProjectSettingsIntoView, attachTrends, mode, callWhenDone, callWhenException);

            loader.Load();
        }

        /// <summary>
        /// DoWork does not read this value; the CoverageFileLoaded handler can read it from the
        /// loader it receives.
        /// </summary>
        public bool AttachTrends
        {
            get;
            set;
        }

        public string CoverageUrl
        {
            get;
            set;
        }

        /// <summary>
        /// DoWork does not read this value either; it is carried to the completion handler through
        /// this instance.
        /// </summary>
        public bool ForceProjectSettingsIntoView
        {
            get;
            set;
        }

        public MergeFilterMode MergeFilterMode
        {
            get;
            set;
        }

        /// <summary>
        /// Set only in RunWorkerCompleted; it is null if the work failed or produced something
        /// other than an ICoverageView.
        /// </summary>
        public ICoverageView NewView
        {
            get;
            set;
        }

        public ICoverageView OriginalView
        {
            get;
            set;
        }

        public List<string> Paths
        {
            get;
            set;
        }

        public Action<BackgroundCoverageFileLoader> CoverageFileLoaded
        {
            get;
            private set;
        }

        public Action<string, Exception> ExceptionHappened
        {
            get;
            private set;
        }

        /// <summary>
        /// Called after a failure, so RunWorkerCompleted then finds CoverageFileLoaded null and
        /// calls no handler.
        /// </summary>
        public void ResetState()
        {
            AttachTrends = false;
            CoverageFileLoaded = null;
            CoverageUrl = null;
            ExceptionHappened = null;
            ForceProjectSettingsIntoView = false;
            MergeFilterMode = MergeFilterMode.UnionAll;
            NewView = null;
            OriginalView = null;
            Paths = null;
        }

        /// <summary>
        /// BackgroundWorker raises this on the context Load was called from, so in WPF the handler
        /// runs on the UI thread.
        /// </summary>
        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            NewView = e.Result as ICoverageView;

            if (CoverageFileLoaded != null) CoverageFileLoaded(this);
        }

        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Without the merging feature only the first path is loaded, and element 0 of the
                // returned collection is taken. An empty Paths list makes First throw, which the
                // catch block reports.
                if (!UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.Merging))
                {
                    e.Result = CoverageLoader.Load(Paths.First())[0];
                }
                else
                {
                    // With no existing view the paths are merged into a new one; otherwise they
                    // are merged into OriginalView using the chosen filter mode.
                    if (OriginalView == null) e.Result = CoverageLoader.Merge(Paths, MergeFilterMode);
                    else e.Result = CoverageLoader.Merge(OriginalView, Paths, MergeFilterMode);
                }
            }
            catch (Exception ex)
            {
                e.Result = null;

                // The delegate is copied to a local before the null check and the call.
                Action<string, Exception> exceptionHappened = ExceptionHappened;
                if (exceptionHappened != null)
                    exceptionHappened("Unable to open coverage file(s) '" + string.Join(", ", Paths.ToArray()) +
                        "'. Make sure the file(s) exists and are valid.", ex);
                // ResetState comes after the message is built, because the message reads Paths;
                // with Paths "a" and "b" it names 'a, b'.
                ResetState();
            }
        }
    }
}
