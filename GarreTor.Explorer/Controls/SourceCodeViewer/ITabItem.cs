using System.Windows.Controls;
using GarreTor.Explorer.Controls.SourceCodeViewer;

namespace GarreTor.CoverageViewer.Controls.SourceCodeTabControl
{
    /// <summary>
    /// A page of the SourceCodeTabControl, as the control and the main window controller see it.
    /// </summary>
    public interface ITabItem
    {
        ContextMenu ContextMenu { get; set; }
        bool IsBrowserTab { get; }
        bool IsSourceCodeTab { get; }
        string TabTitle { get; }
        SourceCodeTabItem AsSourceCodeTab { get; }
        void FocusOnContent();
    }

    /// <summary>
    /// A tab that shows one source file.
    /// </summary>
    public interface ISourceCodeTab : ITabItem
    {
    }
}
