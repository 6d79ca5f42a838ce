// STAND-IN for the third-party WPF syntax editor library (ActiproSoftware.*) that the Explorer's
// source viewer uses; no package registry here serves it. Written from the viewer's calls only:
// the styles in which the editor paints each classification type.
using System.Collections.Generic;
using System.Windows.Media;
using ActiproSoftware.Text.Classification;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyleRegistry
    {
        /// <summary>The style registered for the type, or null.</summary>
        HighlightingStyle this[IClassificationType classificationType] { get; }
    }

    /// <summary>A classifier that brings its own styles for the types it gives.</summary>
    public interface IHighlightingStyleRegistryProvider
    {
        IHighlightingStyleRegistry HighlightingStyleRegistry { get; }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyle
    {
        public Brush Background { get; set; }

        internal Brush Foreground { get; set; }
    }

    public class HighlightingStyleRegistry : IHighlightingStyleRegistry
    {
        /// <summary>The styles of the lexer's tokens, used for classifiers that bring none.</summary>
        internal static readonly HighlightingStyleRegistry Ambient = new HighlightingStyleRegistry();

        private readonly Dictionary<IClassificationType, HighlightingStyle> _styles = new Dictionary<IClassificationType, HighlightingStyle>();

        static HighlightingStyleRegistry()
        {
            Ambient.Register(DynamicLexer.KeywordType, new HighlightingStyle { Foreground = Brushes.Blue }, true);
            Ambient.Register(DynamicLexer.CommentType, new HighlightingStyle { Foreground = Brushes.Green }, true);
            Ambient.Register(DynamicLexer.StringType, new HighlightingStyle { Foreground = Brushes.Brown }, true);
        }

        public void Register(IClassificationType classificationType, HighlightingStyle style, bool overwriteExisting)
        {
            if (overwriteExisting || !_styles.ContainsKey(classificationType))
            {
                _styles[classificationType] = style;
            }
        }

        public HighlightingStyle this[IClassificationType classificationType]
        {
            get
            {
                HighlightingStyle style;
                return _styles.TryGetValue(classificationType, out style) ? style : null;
            }
        }
    }
}
