/*
 * Builds WPF open and save dialogs and a WinForms folder dialog, each preset from an optional
 * starting path. One switch on the FileFilter kind supplies the filter text.
 * MakeSurePathEndsWithFilterExtension parses that same text, so a dialog's filter and the
 * extension added to a path stay in step. The dialogs are only created and returned: callers show
 * them and pass the result to the matching WasOkClicked overload.
 */
using System;
using System.IO;
using System.Linq;
using GarreTor.Utilities;
using Microsoft.Win32;

namespace GarreTor.Explorer.Framework.Utilities
{
    /// <summary>
    /// Open, save and folder dialogs preset with a starting place, a title and a file filter.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>
        /// Several kinds share one filter text: Applications with Exe, the three coverage kinds
        /// together, and the two trend kinds.
        /// </summary>
        public enum FileFilter
        {
            None,
            Applications,
            Assembly,
            Exe,
            GarreTorCoverage,
            CoverageData,
            Xml,
            GarreTorTrend,
            TrendData,
            Log,
            Project
        }

        /// <summary>
        /// The filter text of each kind; the first pattern is the extension a file of that kind
        /// gets.
        /// </summary>
        public static string GetFilterText(FileFilter filter)
        {
            // Each text is label|pattern pairs separated by '|', and several patterns within one
            // pair are joined by ';'.
            switch (filter)
            {
                case FileFilter.Applications:
                case FileFilter.Exe:
                    return "Applications (*.exe)|*.exe|All files (*.*)|*.*";
                case FileFilter.Assembly:
                    return "Assemblies (*.dll;*.exe)|*.dll;*.exe|All files (*.*)|*.*";
                case FileFilter.GarreTorCoverage:
                case FileFilter.CoverageData:
                case FileFilter.Xml:
                    return "Coverage files (*.xml)|*.xml|All files (*.*)|*.*";
                case FileFilter.GarreTorTrend:
                case FileFilter.TrendData:
                    return "Trend files (*.trends)|*.trends|All files (*.*)|*.*";
                case FileFilter.Log:
                    return "Log files (*.log)|*.log|All files (*.*)|*.*";
                case FileFilter.Project:
                    return "GarreTor projects (*.gtproj)|*.gtproj|All files (*.*)|*.*";
                // None, and any value not listed above, falls back to a filter of all files.
                default:
                    return "All files (*.*)|*.*";
            }
        }

        public static OpenFileDialog CreateOpenFileDialog(string initialPath, string title, FileFilter filter)
        {
            // Single selection.
            return CreateOpenFileDialog(initialPath, title, filter, false);
        }

        public static OpenFileDialog CreateOpenFileDialog(string initialPath, string title, FileFilter filter, bool multiSelect)
        {
            var dialog = new OpenFileDialog { Title = title, Filter = GetFilterText(filter), Multiselect = multiSelect };
            Preset(dialog, initialPath);
            return dialog;
        }

        /// <summary>
        /// Adds the filter's extension to a typed name and does not ask before overwriting.
        /// </summary>
        public static SaveFileDialog CreateSaveFileDialog(string initialPath, string title, FileFilter filter)
        {
            return CreateSaveFileDialog(initialPath, title, filter, true, false);
        }

        public static SaveFileDialog CreateSaveFileDialog(string initialPath, string title, FileFilter filter, bool addExtension, bool overwritePrompt)
        {
            var dialog = new SaveFileDialog
            {
                Title = title,
                Filter = GetFilterText(filter),
                AddExtension = addExtension,
                OverwritePrompt = overwritePrompt
            };
            Preset(dialog, initialPath);
            return dialog;
        }

        public static System.Windows.Forms.FolderBrowserDialog CreateOpenFolderDialog(string initialPath, string description)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = description };
            // Only an existing folder is preset; otherwise the dialog opens wherever it chooses
            // itself.
            if (!IsEmpty(initialPath) && Directory.Exists(initialPath))
            {
                dialog.SelectedPath = initialPath;
            }
            return dialog;
        }

        public static bool IsEmpty(string text)
        {
            return StringUtilities.IsStringMissing(text);
        }

        public static bool WasOkClicked(bool? result)
        {
            // A null result counts as not OK, the same as false.
            return result == true;
        }

        public static bool WasOkClicked(System.Windows.Forms.DialogResult result)
        {
            return result == System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Adds the filter's extension to a path that has none of the filter's extensions.
        /// </summary>
        public static string MakeSurePathEndsWithFilterExtension(string path, FileFilter filter)
        {
            // Index 1 is the first pattern list. For Assembly, "*.dll;*.exe" gives [".dll",
            // ".exe"]; for None, "*.*" gives [".*"].
            var extensions = GetFilterText(filter).Split('|')[1].Split(';').Select(p => p.TrimStart('*')).ToArray();
            // With Xml, "report" becomes "report.xml". "REPORT.XML" is kept, because the match
            // ignores case. An empty path, or a filter whose first pattern is *.*, is never
            // changed.
            if (IsEmpty(path) || extensions[0] == ".*"
                || extensions.Any(e => path.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
            {
                return path;
            }
            // Only the first extension is added: with Assembly, "lib" becomes "lib.dll".
            return path + extensions[0];
        }

        /// <summary>
        /// A folder opens the dialog there; a file opens it in the file's folder with the file
        /// chosen.
        /// </summary>
        private static void Preset(FileDialog dialog, string initialPath)
        {
            // With no starting path, the dialog keeps its own defaults.
            if (IsEmpty(initialPath))
            {
                return;
            }
            if (Directory.Exists(initialPath))
            {
                dialog.InitialDirectory = initialPath;
                return;
            }
            // GetDirectoryName gives null for a root and an empty string for a bare name. Both
            // cases leave InitialDirectory unset.
            string folder = Path.GetDirectoryName(initialPath);
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                dialog.InitialDirectory = folder;
            }
            // The name is still offered when its folder does not exist.
            dialog.FileName = Path.GetFileName(initialPath);
        }
    }
}
