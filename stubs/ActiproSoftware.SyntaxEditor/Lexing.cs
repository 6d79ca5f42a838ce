// STAND-IN for the third-party WPF syntax editor library (ActiproSoftware.*) that the Explorer's
// source viewer uses; no package registry here serves it. Written from the viewer's calls only:
// a lexer read from an XML definition that finds keywords, comments and strings.
//
// The definition this stand-in reads:
//   <Lexer CaseSensitive="true|false">
//     <Keywords>word word ...</Keywords>
//     <LineComment Start="//" />
//     <BlockComment Start="/*" End="*/" />
//     <String Start="&quot;" End="&quot;" Escapes="\\ \&quot;" />
//   </Lexer>
// Escapes are texts (space-separated) that a string skips whole; a string ends at its line's end
// at the latest.
// Any number of LineComment, BlockComment and String elements; the first that matches wins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ActiproSoftware.Text.Classification;
using ActiproSoftware.Text.Classification.Implementation;

namespace ActiproSoftware.Text.Lexing
{
    public interface ILexer
    {
        /// <summary>The classified tokens of the text, in order of offset.</summary>
        IEnumerable<ClassificationRange> Lex(string text);
    }
}

namespace ActiproSoftware.Text.Lexing.Implementation
{
    public class DynamicLexer : ILexer
    {
        internal static readonly IClassificationType KeywordType = new ClassificationType("Keyword");
        internal static readonly IClassificationType CommentType = new ClassificationType("Comment");
        internal static readonly IClassificationType StringType = new ClassificationType("String");

        private HashSet<string> _keywords;
        private List<string> _lineComments;
        private List<string[]> _blockComments;
        private List<string[]> _strings;

        /// <summary>Reads a lexer definition; the second argument is not used by the stand-in.</summary>
        public static DynamicLexer LoadFromXml(Stream stream, int options)
        {
            XElement root = XDocument.Load(stream).Root;
            bool caseSensitive = (string)root.Attribute("CaseSensitive") != "false";
            var keywords = root.Elements("Keywords").SelectMany(k => k.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            return new DynamicLexer
            {
                _keywords = new HashSet<string>(keywords, caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase),
                _lineComments = root.Elements("LineComment").Select(e => (string)e.Attribute("Start")).ToList(),
                _blockComments = root.Elements("BlockComment").Select(e => new[] { (string)e.Attribute("Start"), (string)e.Attribute("End") }).ToList(),
                _strings = root.Elements("String").Select(e => new[] { (string)e.Attribute("Start"), (string)e.Attribute("End") }.Concat(((string)e.Attribute("Escapes") ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToArray()).ToList(),
            };
        }

        public IEnumerable<ClassificationRange> Lex(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                int start = i;
                string lineComment = _lineComments.FirstOrDefault(s => At(text, i, s));
                string[] blockComment = _blockComments.FirstOrDefault(s => At(text, i, s[0]));
                string[] str = _strings.FirstOrDefault(s => At(text, i, s[0]));
                if (lineComment != null)
                {
                    i = LineEnd(text, i);
                    yield return new ClassificationRange(new TextRange(start, i), CommentType);
                }
                else if (blockComment != null)
                {
                    int end = text.IndexOf(blockComment[1], i + blockComment[0].Length, StringComparison.Ordinal);
                    i = end < 0 ? text.Length : end + blockComment[1].Length;
                    yield return new ClassificationRange(new TextRange(start, i), CommentType);
                }
                else if (str != null)
                {
                    i += str[0].Length;
                    int lineEnd = LineEnd(text, i);
                    while (i < lineEnd)
                    {
                        string escape = str.Skip(2).FirstOrDefault(e => At(text, i, e));
                        if (escape != null)
                        {
                            i += escape.Length;
                        }
                        else if (At(text, i, str[1]))
                        {
                            i += str[1].Length;
                            break;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    i = Math.Min(i, lineEnd);
                    yield return new ClassificationRange(new TextRange(start, i), StringType);
                }
                else if (char.IsLetter(text[i]) || text[i] == '_' || (text[i] == '#' && i + 1 < text.Length && char.IsLetter(text[i + 1])))
                {
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                    {
                        i++;
                    }
                    if (_keywords.Contains(text.Substring(start, i - start)))
                    {
                        yield return new ClassificationRange(new TextRange(start, i), KeywordType);
                    }
                }
                else if (char.IsDigit(text[i]))
                {
                    // A number's letters (0x1F, 10L) are not words.
                    while (i < text.Length && char.IsLetterOrDigit(text[i]))
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
        }

        private static bool At(string text, int index, string value)
        {
            return !string.IsNullOrEmpty(value) && string.CompareOrdinal(text, index, value, 0, value.Length) == 0;
        }

        private static int LineEnd(string text, int index)
        {
            int end = text.IndexOfAny(new[] { '\r', '\n' }, index);
            return end < 0 ? text.Length : end;
        }
    }
}
