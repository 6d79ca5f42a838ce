// STAND-IN for the third-party WPF syntax editor library (ActiproSoftware.*) that the Explorer's
// source viewer uses; no package registry here serves it. Written from the viewer's calls only:
// margins that factories add beside the text area, and an element that its owner draws.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Windows.Controls
{
    /// <summary>An element whose drawing is done by the handlers of its CustomDraw event.</summary>
    public class CustomDrawElement : FrameworkElement
    {
        public event EventHandler<CustomDrawElementCustomDrawEventArgs> CustomDraw;

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            CustomDraw?.Invoke(this, new CustomDrawElementCustomDrawEventArgs(this, drawingContext));
        }
    }

    public class CustomDrawElementCustomDrawEventArgs : EventArgs
    {
        internal CustomDrawElementCustomDrawEventArgs(FrameworkElement element, DrawingContext drawingContext)
        {
            Element = element;
            DrawingContext = drawingContext;
        }

        public FrameworkElement Element { get; }

        public DrawingContext DrawingContext { get; }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Margins
{
    /// <summary>Near places a margin left of the text.</summary>
    public enum EditorViewMarginPlacement
    {
        Near,
    }

    public interface IEditorViewMargin : IKeyedObject
    {
        /// <summary>Keys of the margins that this one comes after.</summary>
        IEnumerable<string> After { get; }

        EditorViewMarginPlacement Placement { get; }

        FrameworkElement VisualElement { get; }
    }

    public interface IEditorViewMarginCollection : ICollection<IEditorViewMargin>
    {
    }

    /// <summary>Makes the margins of each view that the editor builds.</summary>
    public interface IEditorViewMarginFactory
    {
        IEditorViewMarginCollection CreateMargins(IEditorView view);
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Margins.Implementation
{
    public class EditorViewMarginCollection : Collection<IEditorViewMargin>, IEditorViewMarginCollection
    {
    }
}
