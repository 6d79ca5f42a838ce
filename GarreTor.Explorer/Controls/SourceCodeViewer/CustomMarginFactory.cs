/*
 * Builds the coverage margin for an editor view and pushes later Document changes to the most
 * recently created margin.
 */
using GarreTor.Interfaces.View;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Margins;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Margins.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.Decorators;
using System.Windows;
using ActiproSoftware.Windows.Controls;

namespace GarreTor.Explorer.Controls.SourceCodeViewer
{
    public class CustomMarginFactory : IEditorViewMarginFactory
    {

        public CustomMargin CustomMargin
        {
            get;
            set;
        }
        
        public CustomMarginFactory(ICoverageViewDocument document)
        {
            this.Document = document;
        }
        
		public IEditorViewMarginCollection CreateMargins(IEditorView view)
		{
			IEditorViewMarginCollection margins = new EditorViewMarginCollection();
            // Each call replaces CustomMargin, so only the margin from the last call gets later
            // Document updates.
            CustomMargin = new CustomMargin(view, Document);
            margins.Add(CustomMargin);
			return margins;
		}

        private ICoverageViewDocument _document;
        public ICoverageViewDocument Document
        {
            get
            {
                return _document;
            }
            set
            {
                this._document = value;
                // CustomMargin is null until CreateMargins runs; the value is then passed to the
                // margin it creates.
                if ( CustomMargin != null)
                {
                    CustomMargin.Document = _document;
                }
            }
        }
    }
}
