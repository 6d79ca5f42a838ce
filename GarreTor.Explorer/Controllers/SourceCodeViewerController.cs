using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;
using GarreTor.Explorer.Controls.SourceCodeViewer;
using GarreTor.Utilities.Extensions.Linq;
using GarreTor.Framework;
using GarreTor.Interfaces.Extensions;
using GarreTor.Utilities;
namespace GarreTor.Explorer.Controllers
{
    /// <summary>
    /// Opens the source files behind a selected coverage node and highlights a point in them. Files
    /// the user refused are skipped until ClearIgnoredDocuments is called.
    /// </summary>
    public class SourceCodeViewerController
    {
        private SourceCodeTabControl _sourceCodeViewer;
        /// <summary>
        /// Keyed by document Url; only the key is used, the value is always true.
        /// </summary>
        private Dictionary<string, bool> DocsUserDoesntWantToOpen { get; set; }

		/// <summary>
		/// 	Wired to <see cref="GarreTor.Explorer.Controls.SourceCodeViewer.SourceCodeTabControl.RequestEditSourceInVisualStudio"/>,
		/// 	a host should provide some implementation of this action in order to open a source file in Visual Studio. 
		/// </summary>
		public Action<String> RequestOpenSourceInVisualStudio;

		/// <summary>
		/// 	A host must provide some implemenation of this function, which attempts to open a source file with the specified
		/// 	<see cref="SourceFileState"/>, and if user chooses to open the file anyway, return true, otherwise false. If 
		/// 	a source file is not found with the specified source code <see cref="string"/>, no action will be taken.
		/// </summary>
		public Func<SourceFileState, string, bool> AskToRebaseSourceFile;

		/// <summary>
		///		Clears dictionary entries tracking indiviudal source files that the user has chosen to not view code for.
		/// </summary>
		/// <remarks>
		///		If the user has chosen not to view uninstrumented/pick up a source file, chances are it won't know about
		///		the user's prior choice for a subsequent load (say after clicking a new superset in the coverage summary).
		/// 
		///		Calling this method gives the host the ability choose to delay resetting this state until a more fitting
		///		point, perhaps when the user opens a new coverage results file.
		/// </remarks>
        public void ClearIgnoredDocuments()
        {
            DocsUserDoesntWantToOpen.Clear();
        }

        /// <summary>
        /// If the change check throws, the state falls back to the file's existence alone, so a
        /// readable file is reported Available even if it may have changed.
        /// </summary>
        private SourceFileState DetermineSourceFileState(ICoverageViewDocument doc)
        {
            var state = SourceFileState.Available;
            try
            {
                state = doc.SourceFileHasChanged();
            }
			catch
			{
				return File.Exists(doc.Url) ? SourceFileState.Available : SourceFileState.NotFound;
			}
            return state;
        }

        public void FlashPoint(ICoverageViewInstrumentedPoint point)
        {
            // Opening may be refused or skipped, so the highlight is only attempted when the
            // document is actually open.
            OpenSourceFile(point.Document);
            if (_sourceCodeViewer.IsDocumentOpen(point.Document))
            {
            	_sourceCodeViewer.HighlightPointInDocument(point.Document, point);
            }
        }

        private IEnumerable<ICoverageViewDocument> GetDocumentsForItem(ICoverageViewNode node)
        {
            if (node is ICoverageViewClassNode)
            {
                var docs = (node.Item as ICoverageViewClass).Documents;
                // A class counts as having source only if at least one document is not the
                // none-document.
                if (docs.Where(d => !d.IsNoneDocument).NotEmpty()) 
                    return docs;

            	var docsWithEnclosingClass = docs; 

                //if a class doesn't have any source files, maybe one of its enclosing classes does 
                var parent = node;
                // Climbs enclosing classes until the first one with real source, merges its
                // documents with this class's, and stops. If none has any, the class's own
                // none-documents are returned.
                while (parent.Parent is ICoverageViewClassNode)
                {
					parent = parent.Parent;
					var enclosingClassDocs = (parent.Item as ICoverageViewClass).Documents;
					if (enclosingClassDocs.Where(d => !d.IsNoneDocument).NotEmpty())
					{
						docsWithEnclosingClass = FrameworkExtensions.DistinctAndSorted(docsWithEnclosingClass.Concat(enclosingClassDocs));
						break; 
					}
                }

                return docsWithEnclosingClass; 
            }
            if (node is ICoverageViewPropertyNode)
            {
                // A property's documents come from its accessor methods, merged without
                // duplicates.
                var propertyDocs =
                    (from docs in node.Children.Select(c => (c.Item as ICoverageViewMethod)).SelectMany(m => m.Documents, (m, d) => d)
                     select docs).DistinctAndSorted();
                return propertyDocs;
            }
            if (node is ICoverageViewMethodNode)
            {
                return (node.Item as ICoverageViewMethod).Documents; 
            }
            // Any other node kind yields an empty list, which makes HighlightNode do nothing.
            return new List<ICoverageViewDocument>();
        }

        private ICoverageViewInstrumentedPoint GetFirstPoint(ICoverageViewNode node)
        {
            if (node is ICoverageViewClassNode)
            {
                var pts = from methods in (node.Item as ICoverageViewClass).Methods
                          from ip in methods.SequencePoints
                          select ip; 
                return GetFirstQualifyingPoint(pts);
            }
            if( node is ICoverageViewPropertyNode)
            {
                var pts = (from childNode in node.Children
                           select childNode.Item as ICoverageViewMethod).SelectMany(mm => mm.SequencePoints, (mm, ip) => ip) ;
                return GetFirstQualifyingPoint(pts);
            }
            if (node is ICoverageViewMethodNode)
            {
                return GetFirstQualifyingPoint((node.Item as ICoverageViewMethod).SequencePoints);
            }
            return null;
        }

        /// <summary>
        /// Prefers the first unvisited sequence point; when every point was visited, the first one
        /// is used. Points that are not sequence points are ignored; with none left, null is
        /// returned.
        /// </summary>
        private ICoverageViewInstrumentedPoint GetFirstQualifyingPoint(IEnumerable<ICoverageViewInstrumentedPoint> points)
        {
            var seqPoints = points.Where(p => p.IsSequencePoint);
            if (seqPoints.Empty())
                return null;

            var firstPoint = seqPoints.First();
            // Shortcut: if the first point is unvisited it is also the first unvisited one, so the
            // second search is skipped.
            if (firstPoint.VisitCount < 1)
                return firstPoint;

            var notVisited = seqPoints.FirstOrDefault(sp => sp.VisitCount < 1);
            if (notVisited == null)
                return firstPoint;

            return notVisited;
        }

		/// <summary>
		/// 	When something in the coverage treecontrol is selected, the document that coverage is
		/// 	related to and the first instrumentation point in that document should be highlighted.
		/// </summary>
		public void HighlightNode(ICoverageViewNode node)
        {
            var viewableDocs = GetDocumentsForItem(node);
            if (viewableDocs.NotEmpty())
            {
                // All documents are opened before the point is chosen; FlashPoint then opens the
                // point's document again if needed, which returns early when it is already open.
                OpenSourceFiles(viewableDocs);
                ICoverageViewInstrumentedPoint pointToHighlight = GetFirstPoint(node);
                if (pointToHighlight != null)
                {
                    FlashPoint(pointToHighlight);
                }
            }
        }

        private void OpenSourceFile(ICoverageViewDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");

			// The none-document has no file, so it is never opened or remembered.
			if(doc.IsNoneDocument)
				return; 

            if (_sourceCodeViewer.IsDocumentOpen(doc))
                return; 

            // A refused file is not asked about again, so the user is not prompted on every
            // selection.
            if (DocsUserDoesntWantToOpen.ContainsKey(doc.Url))
                return;
        
            var state = DetermineSourceFileState(doc);

            // FormatUnknown is loaded directly like Available; only the other states go through
            // the prompt.
            if (state.In(SourceFileState.Available, SourceFileState.FormatUnknown))
            {
                _sourceCodeViewer.LoadSourceCodeFile(doc, MainWindowController.ApplicationSettings.IgnoreSourceCodeSyntaxHighlighting);
            	return; 
            }

            var launchWithoutChecking = false;
            // With warnings turned off, or no host callback, launchWithoutChecking stays false and
            // the file is silently remembered as refused.
            if (MainWindowController.ApplicationSettings.WarnAboutMissingSourceCode)
            {
                var action = AskToRebaseSourceFile; 
                if (action != null)
            		launchWithoutChecking = action(state, doc.Url);
            }

            if (launchWithoutChecking)
            {
                _sourceCodeViewer.LoadSourceCodeFile(doc, MainWindowController.ApplicationSettings.IgnoreSourceCodeSyntaxHighlighting);
                return; 
            } 

            // Guard against a duplicate key, since Add throws if the Url is already present.
            if(!DocsUserDoesntWantToOpen.ContainsKey(doc.Url))
                    DocsUserDoesntWantToOpen.Add(doc.Url, true);
        }

        private void OpenSourceFiles(IEnumerable<ICoverageViewDocument> docs)
        {
			if (docs == null)
                throw new ArgumentNullException("docs");

			foreach (var doc in docs)
                OpenSourceFile(doc);
        }

        internal SourceCodeViewerController(SourceCodeTabControl control)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            DocsUserDoesntWantToOpen = new Dictionary<string, bool>();
            _sourceCodeViewer = control;
            // Edit requests from the tab control are routed through this controller so a host can
            // attach RequestOpenSourceInVisualStudio later.
            _sourceCodeViewer.RequestEditSourceInVisualStudio = OnEditSourceRequested;
        }

        void OnEditSourceRequested(string filename)
        {
            // Copies the delegate first so the null check and the call use the same value.
            var action = RequestOpenSourceInVisualStudio;
            if (action != null)
                action(filename);
        }
	}
}
