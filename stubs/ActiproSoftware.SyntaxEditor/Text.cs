// STAND-IN for the third-party WPF syntax editor library (ActiproSoftware.*) that the Explorer's
// source viewer uses; no package registry here serves it. Written from the viewer's calls only:
// the text model (positions, ranges, snapshots) and the language that holds a lexer.
using System;
using System.Collections.Generic;

namespace ActiproSoftware.Text
{
    /// <summary>A 0-based line and character.</summary>
    public struct TextPosition
    {
        public TextPosition(int line, int character)
        {
            Line = line;
            Character = character;
        }

        public int Line { get; }

        public int Character { get; }
    }

    public struct TextPositionRange
    {
        public TextPositionRange(int startLine, int startCharacter, int endLine, int endCharacter)
        {
            StartPosition = new TextPosition(startLine, startCharacter);
            EndPosition = new TextPosition(endLine, endCharacter);
        }

        public TextPosition StartPosition { get; }

        internal TextPosition EndPosition { get; }
    }

    /// <summary>A range of character offsets into a snapshot's text.</summary>
    public struct TextRange
    {
        internal TextRange(int startOffset, int endOffset)
        {
            StartOffset = Math.Min(startOffset, endOffset);
            EndOffset = Math.Max(startOffset, endOffset);
        }

        internal int StartOffset { get; }

        internal int EndOffset { get; }
    }

    public interface ITextSnapshotLine
    {
        int Index { get; }
    }

    public interface ITextSnapshot
    {
        IReadOnlyList<ITextSnapshotLine> Lines { get; }

        int Length { get; }

        /// <summary>The whole text.</summary>
        TextRange TextRange { get; }

        TextRange PositionRangeToTextRange(TextPositionRange positionRange);
    }

    /// <summary>A snapshot's text split into lines at \r\n, \n or \r; the last line may be empty.</summary>
    internal class TextSnapshot : ITextSnapshot
    {
        private readonly List<ITextSnapshotLine> _lines = new List<ITextSnapshotLine>();

        internal TextSnapshot(string text)
        {
            Text = text;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' || text[i] == '\n')
                {
                    _lines.Add(new TextSnapshotLine(this, _lines.Count, start, i - start));
                    if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    start = i + 1;
                }
            }
            _lines.Add(new TextSnapshotLine(this, _lines.Count, start, text.Length - start));
        }

        internal string Text { get; }

        public IReadOnlyList<ITextSnapshotLine> Lines { get { return _lines; } }

        public int Length { get { return Text.Length; } }

        public TextRange TextRange { get { return new TextRange(0, Text.Length); } }

        internal TextSnapshotLine Line(int index)
        {
            return (TextSnapshotLine)_lines[Math.Max(0, Math.Min(index, _lines.Count - 1))];
        }

        internal TextSnapshotLine LineAtOffset(int offset)
        {
            int low = 0, high = _lines.Count - 1;
            while (low < high)
            {
                int mid = (low + high + 1) / 2;
                if (Line(mid).StartOffset <= offset) low = mid; else high = mid - 1;
            }
            return Line(low);
        }

        internal int PositionToOffset(TextPosition position)
        {
            TextSnapshotLine line = Line(position.Line);
            return line.StartOffset + line.Clamp(position.Character);
        }

        public TextRange PositionRangeToTextRange(TextPositionRange positionRange)
        {
            return new TextRange(PositionToOffset(positionRange.StartPosition), PositionToOffset(positionRange.EndPosition));
        }
    }

    internal class TextSnapshotLine : ITextSnapshotLine
    {
        private readonly TextSnapshot _snapshot;

        internal TextSnapshotLine(TextSnapshot snapshot, int index, int startOffset, int length)
        {
            _snapshot = snapshot;
            Index = index;
            StartOffset = startOffset;
            Length = length;
        }

        public int Index { get; }

        internal int StartOffset { get; }

        /// <summary>Characters without the line terminator.</summary>
        internal int Length { get; }

        internal string Text { get { return _snapshot.Text.Substring(StartOffset, Length); } }

        /// <summary>The character index moved into the line (0 to Length).</summary>
        internal int Clamp(int character)
        {
            return Math.Max(0, Math.Min(character, Length));
        }

        /// <summary>The part of the range on this line, as character indexes; false when none is.</summary>
        internal bool Clip(TextRange range, out int start, out int end)
        {
            start = Math.Max(range.StartOffset, StartOffset) - StartOffset;
            end = Math.Min(range.EndOffset, StartOffset + Length) - StartOffset;
            return end > start;
        }
    }

    public class TextSnapshotRange
    {
        public TextSnapshotRange(ITextSnapshot snapshot, TextRange textRange)
        {
            Snapshot = snapshot;
            TextRange = textRange;
        }

        public ITextSnapshot Snapshot { get; }

        internal TextRange TextRange { get; }

        public ITextSnapshotLine StartLine { get { return ((TextSnapshot)Snapshot).LineAtOffset(TextRange.StartOffset); } }

        public ITextSnapshotLine EndLine { get { return ((TextSnapshot)Snapshot).LineAtOffset(TextRange.EndOffset); } }

        public string Text { get { return ((TextSnapshot)Snapshot).Text.Substring(TextRange.StartOffset, TextRange.EndOffset - TextRange.StartOffset); } }
    }

    /// <summary>A language: a set of services (lexer, token classifier factory) looked up by type.</summary>
    public interface ISyntaxLanguage
    {
        T GetService<T>() where T : class;
    }
}

namespace ActiproSoftware.Text.Utility
{
    public interface IKeyedObject
    {
        string Key { get; }
    }
}

namespace ActiproSoftware.Text.Implementation
{
    public class SyntaxLanguage : ISyntaxLanguage
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public SyntaxLanguage(string key)
        {
        }

        public void RegisterService<T>(T service) where T : class
        {
            _services[typeof(T)] = service;
        }

        public T GetService<T>() where T : class
        {
            object service;
            return _services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }
    }
}
