// STAND-IN for the third-party WPF syntax editor library (ActiproSoftware.*) that the Explorer's
// source viewer uses; no package registry here serves it. Written from the viewer's calls only:
// classifiers give ranges of text a classification type, which the editor paints in that type's style.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ActiproSoftware.Text.Classification.Implementation;
using ActiproSoftware.Text.Lexing;

namespace ActiproSoftware.Text.Classification
{
    public interface IClassificationType
    {
    }

    public interface IClassifier
    {
        /// <summary>Raised when earlier results are stale; the editor classifies and paints again.</summary>
        event EventHandler<ClassificationChangedEventArgs> ClassificationChanged;

        /// <summary>Adds this classifier's ranges for the snapshot range to the result set.</summary>
        void Classify(TextSnapshotRange snapshotRange, IClassifierResultSet resultSet);
    }

    public interface IClassifierResultSet
    {
        /// <summary>The results so far, the language's token classifier first.</summary>
        IList<IClassifierResult> Results { get; }
    }

    public interface IClassifierResult
    {
        IClassifier Classifier { get; }

        IClassificationRangeCollection Ranges { get; }
    }

    public interface IClassificationRangeCollection : ICollection<ClassificationRange>
    {
    }

    /// <summary>Makes the classifier that colours a language's tokens.</summary>
    public interface ITokenClassifierFactory
    {
        IClassifier CreateClassifier(ISyntaxLanguage language);
    }

    public class ClassificationChangedEventArgs : EventArgs
    {
        public ClassificationChangedEventArgs(TextSnapshotRange snapshotRange)
        {
        }
    }
}

namespace ActiproSoftware.Text.Classification.Implementation
{
    public class ClassificationType : IClassificationType
    {
        public ClassificationType(string key)
        {
        }
    }

    public abstract class ClassifierBase : IClassifier
    {
        protected ClassifierBase(string key)
        {
        }

        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged;

        public abstract void Classify(TextSnapshotRange snapshotRange, IClassifierResultSet resultSet);

        protected void OnClassificationChanged(ClassificationChangedEventArgs e)
        {
            ClassificationChanged?.Invoke(this, e);
        }
    }

    internal class ClassifierResultSet : IClassifierResultSet
    {
        public IList<IClassifierResult> Results { get; } = new List<IClassifierResult>();
    }

    public class ClassifierResult : IClassifierResult
    {
        public ClassifierResult(IClassifier classifier, IClassificationRangeCollection ranges)
        {
            Classifier = classifier;
            Ranges = ranges;
        }

        public IClassifier Classifier { get; }

        public IClassificationRangeCollection Ranges { get; }
    }

    public class ClassificationRangeCollection : Collection<ClassificationRange>, IClassificationRangeCollection
    {
    }

    public class ClassificationRange
    {
        public ClassificationRange(TextRange textRange, IClassificationType classificationType)
        {
            TextRange = textRange;
            ClassificationType = classificationType;
        }

        internal TextRange TextRange { get; }

        internal IClassificationType ClassificationType { get; }
    }

    /// <summary>Makes token classifiers of the given type, whose constructor takes the language.</summary>
    public class TokenClassifierFactory : ITokenClassifierFactory
    {
        private readonly Type _classifierType;

        public TokenClassifierFactory(Type classifierType)
        {
            _classifierType = classifierType;
        }

        public IClassifier CreateClassifier(ISyntaxLanguage language)
        {
            return (IClassifier)Activator.CreateInstance(_classifierType, language);
        }
    }

    /// <summary>
    /// Classifies with the language's lexer and always adds a result (maybe empty), so that other
    /// classifiers can merge their ranges with it.
    /// </summary>
    public class MergableLexerClassifier : ClassifierBase
    {
        private readonly ILexer _lexer;
        private ITextSnapshot _lexedSnapshot;
        private List<ClassificationRange> _tokens;

        public MergableLexerClassifier(ISyntaxLanguage language) : base("Lexer")
        {
            _lexer = language.GetService<ILexer>();
        }

        public override void Classify(TextSnapshotRange snapshotRange, IClassifierResultSet resultSet)
        {
            // The whole text is lexed once per snapshot, so a block comment that starts above the
            // range is still known.
            if (_lexedSnapshot != snapshotRange.Snapshot)
            {
                _lexedSnapshot = snapshotRange.Snapshot;
                _tokens = _lexer == null ? new List<ClassificationRange>() : new List<ClassificationRange>(_lexer.Lex(((TextSnapshot)_lexedSnapshot).Text));
            }
            var ranges = new ClassificationRangeCollection();
            foreach (ClassificationRange token in _tokens)
            {
                if (token.TextRange.StartOffset >= snapshotRange.TextRange.EndOffset)
                {
                    break;
                }
                if (token.TextRange.EndOffset > snapshotRange.TextRange.StartOffset)
                {
                    ranges.Add(token);
                }
            }
            resultSet.Results.Add(new ClassifierResult(this, ranges));
        }
    }
}
