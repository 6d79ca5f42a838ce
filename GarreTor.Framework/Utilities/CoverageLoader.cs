/*
 * Reads coverage XML (plain or gzip), merges several coverage views into one, and writes a view
 * back out. Load opens the file through OpenForReading, which detects compression, and Read builds
 * a CoverageView from the parsed document; parse errors are rethrown as InvalidDataException
 * naming the file. The Merge overloads narrow from file paths to loaded views: the base view is
 * duplicated by Copy, and each other view is added into the duplicate by MergeInto while filter
 * application is held back. Save and Copy both use Write, so the layout written is the one Read
 * expects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using GarreTor.Framework.Views;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Framework.Utilities
{
    /// <summary>
    /// Reads, merges and writes coverage files. A coverage file is XML, plain or gzip-compressed:
    /// <code>
    /// &lt;coverage buildId="..." date="2026-12-14T10:00:00"&gt;
    ///   &lt;filters&gt;&lt;filter type="Class" rule="Ns.*Tests" regex="false" include="false" /&gt;&lt;/filters&gt;
    ///   &lt;documents&gt;&lt;document id="1" url="C:\src\Foo.cs" /&gt;&lt;/documents&gt;
    ///   &lt;module name="Foo.dll" assembly="Foo"&gt;
    ///     &lt;class name="Ns.Foo+Nested"&gt;
    ///       &lt;method name="get_Count" signature="int ()" complexity="1" excluded="false"&gt;
    ///         &lt;seqpnt visits="3" line="10" column="9" endline="10" endcolumn="30" document="1" /&gt;
    ///         &lt;branchpnt visits="0" /&gt;
    /// </code>
    /// Nested classes are named Outer+Inner; namespaces follow from the class names.
    /// </summary>
    public static class CoverageLoader
    {
        /// <summary>
        /// The views in a coverage file (a file holds one).
        /// </summary>
        public static ICoverageView[] Load(string path)
        {
            var document = new XmlDocument();
            try
            {
                // The stream is closed once the whole document is in memory; everything after this
                // works on the XmlDocument only.
                using (var stream = OpenForReading(path))
                {
                    document.Load(stream);
                }
                // A file yields exactly one view, but returning an array lets Merge use Load
                // directly in SelectMany.
                return new ICoverageView[] { Read(document.DocumentElement) };
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is InvalidDataException || ex is OverflowException || ex is ArgumentException)
            {
                // Only the listed parse and format errors are rewrapped; an IOException such as a
                // missing file passes through unchanged. ArgumentException covers an unknown
                // filter type from Enum.Parse in Read.
                throw new InvalidDataException("'" + path + "' is not a GarreTor coverage file: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Merges coverage files into one view; the first file is the base the mode speaks of.
        /// </summary>
        public static ICoverageView Merge(IEnumerable<string> paths, MergeFilterMode mode)
        {
            // The sequence is materialised once so it can be counted and then split into the base
            // file and the rest.
            var list = paths.ToList();
            if (list.Count == 0)
            {
                // With no files there is no base view to merge into, so an empty list is rejected.
                throw new ArgumentException("No coverage files to merge.", "paths");
            }
            return Merge(Load(list[0])[0], list.Skip(1), mode);
        }

        /// <summary>
        /// A new view holding the given view with the files merged into it. Visit counts of the same
        /// point add up; elements only one side has are kept. By mode:
        /// Default (KeepSourceFilters) keeps the view's filters and leaves out what the other files'
        /// own filters exclude; Destructive leaves out everything excluded anywhere and drops all
        /// filters; AppendFilters and UnionAll keep every element and add the files' filters to the
        /// view's.
        /// </summary>
        public static ICoverageView Merge(ICoverageView view, IEnumerable<string> paths, MergeFilterMode mode)
        {
            // SelectMany is lazy, so each file is loaded only when the merge loop reaches it; if a
            // later file fails, the exception leaves the merge and the partly built copy is never
            // returned.
            return Merge(view, paths.SelectMany(Load), mode);
        }

        /// <summary>
        /// As the merge of files, with the other views already loaded.
        /// </summary>
        public static ICoverageView Merge(ICoverageView view, IEnumerable<ICoverageView> others, MergeFilterMode mode)
        {
            // The merge works on a copy, so the caller's view is left unchanged; in Destructive
            // mode the copy already lacks whatever the base view's own filters exclude.
            var result = Copy(view, mode == MergeFilterMode.Destructive);
            // Filter application is postponed while filters and elements are added, and happens
            // once when the delay ends below.
            result.ViewSetting.DelayFilters = true;
            // The foreach casts each view to CoverageView, so another ICoverageView implementation
            // throws InvalidCastException here.
            foreach (CoverageView other in others)
            {
                // For Default and Destructive the other view's elements are judged by its own
                // filters, which Read applied when the file was loaded.
                MergeInto(result, other, mode == MergeFilterMode.Default || mode == MergeFilterMode.Destructive);
                // Filters are copied only for these two modes; for Default the base view's filters
                // are the only ones kept.
                if (mode == MergeFilterMode.AppendFilters || mode == MergeFilterMode.UnionAll)
                {
                    foreach (var filter in other.ViewSetting.Filters)
                    {
                        result.ViewSetting.AddFilter(filter.FilterType, filter.FilterRuleData, filter.RegexRule, filter.Include);
                    }
                }
            }
            // In Destructive mode excluded elements are already gone from both sides, so the
            // filters are dropped and the result carries none.
            if (mode == MergeFilterMode.Destructive)
            {
                foreach (var filter in result.ViewSetting.Filters)
                {
                    result.ViewSetting.RemoveFilter(filter.FilterType, filter.FilterRuleData, filter.RegexRule);
                }
            }
            // Ending the delay applies changed filters; else the merged elements are counted here.
            bool pending = ((ViewSetting)result.ViewSetting).FiltersPending;
            result.ViewSetting.DelayFilters = false;
            if (!pending)
            {
                result.ApplyFilters();
            }
            return result;
        }

        /// <summary>
        /// Writes the view; with <paramref name="removeExcludedElements"/> what its filters exclude is
        /// left out of the file.
        /// </summary>
        public static void Save(ICoverageView view, string path, GarreTorCoverageFileFormat format, bool removeExcludedElements)
        {
            // File.Create replaces any existing file. The usings close in reverse order: the XML
            // writer flushes first, then the gzip stream writes its end, then the file closes.
            using (var file = File.Create(path))
            using (var stream = format == GarreTorCoverageFileFormat.Compressed ? (Stream)new GZipStream(file, CompressionMode.Compress) : file)
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                Write((CoverageView)view, writer, removeExcludedElements);
            }
        }

        /// <summary>
        /// The caller owns the returned stream; disposing a GZipStream built this way also disposes
        /// the file beneath it.
        /// </summary>
        internal static Stream OpenForReading(string path)
        {
            var file = File.OpenRead(path);
            // ReadByte returns -1 at end of file, so an empty or one-byte file is treated as plain
            // XML and fails later as XML.
            int first = file.ReadByte();
            int second = file.ReadByte();
            // Rewinding means the XML reader or the decompressor sees the file from its first
            // byte.
            file.Position = 0;
            // These two bytes are the gzip signature; any other start is read as plain XML.
            return first == 0x1f && second == 0x8b ? (Stream)new GZipStream(file, CompressionMode.Decompress) : file;
        }

        /// <summary>
        /// Copies by writing the view to an in-memory XML string and reading it back, so the copy
        /// shares no elements with the original.
        /// </summary>
        private static CoverageView Copy(ICoverageView view, bool removeExcludedElements)
        {
            var buffer = new StringBuilder();
            using (var writer = XmlWriter.Create(buffer))
            {
                Write((CoverageView)view, writer, removeExcludedElements);
            }
            var document = new XmlDocument();
            document.LoadXml(buffer.ToString());
            // Read reapplies the filters carried in the text, so the copy's exclusions match the
            // original's.
            var copy = Read(document.DocumentElement);
            ViewStyles.Copy(view.ViewSetting, copy.ViewSetting);
            // Rebased paths are not part of the file layout, so they are carried over separately.
            foreach (var path in ((CoverageView)view).RebasedPaths)
            {
                copy.AddRebasedPath(path.SourcePath, path.RebasedPath);
            }
            return copy;
        }

        private static CoverageView Read(XmlElement root)
        {
            if (root == null || root.Name != "coverage")
            {
                throw new InvalidDataException("the root element is not <coverage>.");
            }
            // A missing buildId becomes an empty string, and a missing date becomes the current
            // time.
            var view = new CoverageView
            {
                BuildId = root.GetAttribute("buildId"),
                Date = root.HasAttribute("date") ? XmlConvert.ToDateTime(root.GetAttribute("date"), XmlDateTimeSerializationMode.RoundtripKind) : DateTime.Now
            };
            // The filters come before the elements, so each applies to an empty view.
            foreach (XmlElement filter in root.SelectNodes("filters/filter"))
            {
                // The filter type is matched by name ignoring case; an unknown name throws
                // ArgumentException, which Load rewraps.
                view.ViewSetting.AddFilter(
                    (CoverageFilterType)Enum.Parse(typeof(CoverageFilterType), filter.GetAttribute("type"), true),
                    filter.GetAttribute("rule"),
                    Flag(filter, "regex"),
                    Flag(filter, "include"));
            }
            // Document ids are local to one file and link seqpnt elements to documents; a repeated
            // id keeps the later document.
            var documents = new Dictionary<string, CoverageViewDocument>();
            foreach (XmlElement document in root.SelectNodes("documents/document"))
            {
                documents[document.GetAttribute("id")] = view.GetDocument(document.GetAttribute("url"));
            }
            foreach (XmlElement moduleElement in root.SelectNodes("module"))
            {
                var module = view.GetModule(moduleElement.GetAttribute("name"), moduleElement.GetAttribute("assembly"));
                foreach (XmlElement classElement in moduleElement.SelectNodes("class"))
                {
                    var cls = module.GetClass(classElement.GetAttribute("name"));
                    foreach (XmlElement methodElement in classElement.SelectNodes("method"))
                    {
                        var method = cls.GetMethod(methodElement.GetAttribute("name"), methodElement.GetAttribute("signature"));
                        // A missing complexity reads as 0 through Number.
                        method.CyclomaticComplexity = Number(methodElement, "complexity");
                        method.ExcludedInFile = Flag(methodElement, "excluded");
                        // Children are visited in file order, so branch points keep the order that
                        // MergeInto relies on when pairing them by index; unknown element names
                        // are ignored.
                        foreach (XmlElement pointElement in methodElement.ChildNodes.OfType<XmlElement>())
                        {
                            if (pointElement.Name == "seqpnt")
                            {
                                CoverageViewDocument document;
                                // A missing or unknown document id falls back to NoneDocument;
                                // Write omits the attribute for such points, so they come back the
                                // same way.
                                if (!documents.TryGetValue(pointElement.GetAttribute("document"), out document))
                                {
                                    document = view.NoneDocument;
                                }
                                AddSequencePoint(method, document, pointElement);
                            }
                            else if (pointElement.Name == "branchpnt")
                            {
                                // Branch points carry only a visit count and no source place. A
                                // missing visits attribute makes long.Parse throw FormatException,
                                // which Load rewraps.
                                var point = new CoverageViewPoint(method, false, view.NoneDocument) { VisitCount = long.Parse(pointElement.GetAttribute("visits"), CultureInfo.InvariantCulture) };
                                method.BranchPointList.Add(point);
                            }
                        }
                    }
                }
            }
            // Exclusions are worked out only after all elements exist, so each filter sees the
            // whole view.
            view.ApplyFilters();
            return view;
        }

        /// <summary>
        /// Each sequence point is added both to its method and to its document, so it is reachable
        /// from either side.
        /// </summary>
        private static void AddSequencePoint(CoverageViewMethod method, CoverageViewDocument document, XmlElement element)
        {
            var point = new CoverageViewPoint(method, true, document)
            {
                VisitCount = long.Parse(element.GetAttribute("visits"), CultureInfo.InvariantCulture),
                StartLine = Number(element, "line"),
                StartColumn = Number(element, "column"),
                EndLine = Number(element, "endline"),
                EndColumn = Number(element, "endcolumn")
            };
            method.SequencePointList.Add(point);
            document.SequencePointList.Add(point);
        }

        private static int Number(XmlElement element, string name)
        {
            string value = element.GetAttribute(name);
            // A missing or empty attribute gives 0, for example line="" gives 0 and line="12"
            // gives 12; any other non-number throws FormatException.
            return value.Length == 0 ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static bool Flag(XmlElement element, string name)
        {
            // Only the exact lowercase text "true" counts; "True" or "1" read as false. Write
            // emits lowercase, so saved flags read back unchanged.
            return element.GetAttribute(name) == "true";
        }

        private static void Write(CoverageView view, XmlWriter writer, bool removeExcludedElements)
        {
            writer.WriteStartElement("coverage");
            writer.WriteAttributeString("buildId", view.BuildId);
            writer.WriteAttributeString("date", XmlConvert.ToString(view.Date, XmlDateTimeSerializationMode.RoundtripKind));
            writer.WriteStartElement("filters");
            // Filters are written before everything else because Read adds them before any
            // element.
            foreach (var filter in view.ViewSetting.Filters)
            {
                writer.WriteStartElement("filter");
                writer.WriteAttributeString("type", filter.FilterType.ToString());
                writer.WriteAttributeString("rule", filter.FilterRuleData ?? string.Empty);
                writer.WriteAttributeString("regex", filter.RegexRule ? "true" : "false");
                writer.WriteAttributeString("include", filter.Include ? "true" : "false");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Ids are numbered from 1 in DocumentList order, since the count is taken before each
            // insert: the first document gets 1, the second 2.
            var ids = new Dictionary<CoverageViewDocument, int>();
            writer.WriteStartElement("documents");
            // Every document is written, even when removeExcludedElements leaves out all of its
            // points.
            foreach (var document in view.DocumentList)
            {
                ids[document] = ids.Count + 1;
                writer.WriteStartElement("document");
                writer.WriteAttributeString("id", ids[document].ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("url", document.OriginalUrl);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Exclusion is checked at module, class and method level; sequence and branch points
            // of a kept method are always written.
            foreach (var module in view.ModuleList.Where(m => !(removeExcludedElements && m.IsExcluded)))
            {
                writer.WriteStartElement("module");
                writer.WriteAttributeString("name", module.Name);
                writer.WriteAttributeString("assembly", module.AssemblyName);
                foreach (var cls in module.ClassList.Where(c => !(removeExcludedElements && c.IsExcluded)))
                {
                    writer.WriteStartElement("class");
                    writer.WriteAttributeString("name", cls.FullName);
                    foreach (var method in cls.MethodList.Where(m => !(removeExcludedElements && m.IsExcluded)))
                    {
                        writer.WriteStartElement("method");
                        writer.WriteAttributeString("name", method.Name);
                        writer.WriteAttributeString("signature", method.MethodSignature);
                        writer.WriteAttributeString("complexity", method.CyclomaticComplexity.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("excluded", method.ExcludedInFile ? "true" : "false");
                        foreach (var point in method.SequencePointList)
                        {
                            writer.WriteStartElement("seqpnt");
                            writer.WriteAttributeString("visits", point.VisitCount.ToString(CultureInfo.InvariantCulture));
                            writer.WriteAttributeString("line", point.StartLine.ToString(CultureInfo.InvariantCulture));
                            writer.WriteAttributeString("column", point.StartColumn.ToString(CultureInfo.InvariantCulture));
                            writer.WriteAttributeString("endline", point.EndLine.ToString(CultureInfo.InvariantCulture));
                            writer.WriteAttributeString("endcolumn", point.EndColumn.ToString(CultureInfo.InvariantCulture));
                            // Every point not on NoneDocument must belong to a document in
                            // DocumentList, or the id lookup throws KeyNotFoundException.
                            if (!point.Doc.IsNoneDocument)
                            {
                                writer.WriteAttributeString("document", ids[point.Doc].ToString(CultureInfo.InvariantCulture));
                            }
                            writer.WriteEndElement();
                        }
                        // Branch points are written in list order after the sequence points,
                        // keeping the index order that merging depends on.
                        foreach (var point in method.BranchPointList)
                        {
                            writer.WriteStartElement("branchpnt");
                            writer.WriteAttributeString("visits", point.VisitCount.ToString(CultureInfo.InvariantCulture));
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Adds the other view's modules, classes, methods and points to the result, adding up the
        /// visits of points both have: sequence points by their place in the source, branch points by
        /// their order. With <paramref name="leaveOutExcluded"/>, what the other view excludes is not
        /// taken.
        /// </summary>
        private static void MergeInto(CoverageView result, CoverageView other, bool leaveOutExcluded)
        {
            // IsExcluded here reflects the other view's own filters, not the result's.
            foreach (var otherModule in other.ModuleList.Where(m => !(leaveOutExcluded && m.IsExcluded)))
            {
                var module = result.GetModule(otherModule.Name, otherModule.AssemblyName);
                foreach (var otherClass in otherModule.ClassList.Where(c => !(leaveOutExcluded && c.IsExcluded)))
                {
                    var cls = module.GetClass(otherClass.FullName);
                    foreach (var otherMethod in otherClass.MethodList.Where(m => !(leaveOutExcluded && m.IsExcluded)))
                    {
                        var method = cls.GetMethod(otherMethod.Name, otherMethod.MethodSignature);
                        // The higher complexity wins, for example 3 and 5 give 5.
                        method.CyclomaticComplexity = Math.Max(method.CyclomaticComplexity, otherMethod.CyclomaticComplexity);
                        // A method flagged as excluded in either view stays flagged.
                        method.ExcludedInFile |= otherMethod.ExcludedInFile;
                        // Each result point can take at most one incoming point per method. If the
                        // other view has two points with the same place and the result has one,
                        // the first adds to it and the second becomes a new point.
                        var matched = new HashSet<CoverageViewPoint>();
                        foreach (var otherPoint in otherMethod.SequencePointList)
                        {
                            // Documents are matched by URL, so differing document ids across files
                            // do not matter.
                            var document = result.GetDocument(otherPoint.Doc.OriginalUrl);
                            // A match needs the same document and all four coordinates equal.
                            var point = method.SequencePointList.FirstOrDefault(p => p.Doc == document && !matched.Contains(p)
                                && p.StartLine == otherPoint.StartLine && p.StartColumn == otherPoint.StartColumn
                                && p.EndLine == otherPoint.EndLine && p.EndColumn == otherPoint.EndColumn);
                            if (point == null)
                            {
                                point = new CoverageViewPoint(method, true, document)
                                {
                                    StartLine = otherPoint.StartLine,
                                    StartColumn = otherPoint.StartColumn,
                                    EndLine = otherPoint.EndLine,
                                    EndColumn = otherPoint.EndColumn
                                };
                                method.SequencePointList.Add(point);
                                document.SequencePointList.Add(point);
                            }
                            matched.Add(point);
                            // Visits add up, for example 3 in the result and 2 in the other view
                            // give 5.
                            point.VisitCount += otherPoint.VisitCount;
                        }
                        // Branch points pair by position: with 2 in the result and 3 in the other
                        // view, the first two are summed and the third is appended, then given the
                        // other view's count.
                        for (int i = 0; i < otherMethod.BranchPointList.Count; i++)
                        {
                            // The list grows by one only when the index reaches its end, so it
                            // never has gaps.
                            if (i == method.BranchPointList.Count)
                            {
                                method.BranchPointList.Add(new CoverageViewPoint(method, false, result.NoneDocument));
                            }
                            method.BranchPointList[i].VisitCount += otherMethod.BranchPointList[i].VisitCount;
                        }
                    }
                }
            }
        }
    }
}
