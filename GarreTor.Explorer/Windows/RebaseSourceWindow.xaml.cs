/*
 * A dialog for one source file: it shows the recorded path and a replacement path, which starts
 * equal to it and can be typed or picked with a file dialog. Confirming hands both paths and the
 * view-only choice to ReplacePath's handlers and closes the dialog as accepted.
 */
using System;
using System.IO;
using System.Windows;
using GarreTor.Interfaces.Enumerations;
using Microsoft.Win32;

namespace GarreTor.Explorer.Windows
{
    /// <summary>
    /// Asks where a source file that is missing or newer than the coverage data lives now. Rebase
    /// raises ReplacePath with the recorded and the chosen path and sets ReplaceSourceFileURL;
    /// Ignore closes without either.
    /// </summary>
    public partial class RebaseSourceWindow : NCEWindow
    {
        private readonly string _originalUrl;

        /// <summary>
        /// onlyReplaceInView, original path, replacement path.
        /// </summary>
        public event Action<bool, string, string> ReplacePath;

        public bool ReplaceSourceFileURL { get; private set; }

        public RebaseSourceWindow(string originalUrl, string title, SourceFileState state, Window owner)
        {
            InitializeComponent();
            _originalUrl = originalUrl;
            Title = title;
            Owner = owner;
            txtOriginal.Text = originalUrl;
            txtReplacement.Text = originalUrl;
            // Only the Outofdate state gets the changed-file text; every other state is shown as a
            // file that could not be found.
            txtReason.Text = state == SourceFileState.Outofdate
                ? "The source file has changed since the coverage data was gathered, so the highlighted lines may not match. Choose the matching file, or ignore to show it as it is."
                : "The source file could not be found. Choose where it is now.";
        }

        private void txtReplacement_Click(object sender, RoutedEventArgs e)
        {
            // The first filter entry matches only the recorded file's name, e.g. C:\src\Foo.cs
            // gives the pattern Foo.cs; the second entry shows any file.
            var dialog = new OpenFileDialog
            {
                Title = Title,
                FileName = Path.GetFileName(_originalUrl),
                Filter = "Source file|" + Path.GetFileName(_originalUrl) + "|All files (*.*)|*.*"
            };
            if (dialog.ShowDialog(this) == true)
            {
                txtReplacement.Text = dialog.FileName;
            }
        }

        private void btnRebase_Click(object sender, RoutedEventArgs e)
        {
            string replacement = txtReplacement.Text.Trim();
            // A blank or whitespace-only entry leaves the window open, with no flag set and no
            // event raised.
            if (replacement.Length == 0)
            {
                return;
            }
            // The flag is set even when no handler is attached to ReplacePath.
            ReplaceSourceFileURL = true;
            if (ReplacePath != null)
            {
                // An unchecked or indeterminate box passes false.
                ReplacePath(chkOnlyInView.IsChecked == true, _originalUrl, replacement);
            }
            DialogResult = true;
        }
    }
}
