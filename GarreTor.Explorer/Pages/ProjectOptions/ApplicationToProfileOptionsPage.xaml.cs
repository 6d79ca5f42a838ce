/*
 * Lets the user edit the run settings of the GarreTor3Project bound as the page's DataContext: the
 * executable to cover, its working directory, its command-line arguments and the coverage and
 * trend output files. The DataContextChanged handler caches the project in Project, and each
 * button handler reads it. Each dialog opens at the current text-box value, or at a value
 * remembered through PersistenceHelper under PersistableName, or at the project's working
 * directory. After OK, the choice is written to the project's run settings and remembered for the
 * next dialog.
 */
namespace GarreTor.Explorer.Pages.ProjectOptions
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;

	using Microsoft.Win32;

	using GarreTor.Explorer.Framework.Configuration;
	using GarreTor.Explorer.Framework.Utilities;
	using GarreTor.Explorer.Utilities;

	/// <summary>
    /// Applicaiton to profile options
    /// </summary>
	public partial class ApplicationToProfileOptionsPage : global::GarreTor.Explorer.Pages.NCEPage
	{
        /// <summary>
        /// Set only by the DataContextChanged handler, and null while the DataContext is not a
        /// GarreTor3Project.
        /// </summary>
        public GarreTor3Project Project { get; private set; }

        private void applicationArgumentsButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens in the folder remembered from the last pick, or else in the
            // project's working directory.
            string initialDir = PersistenceHelper.GetPropertyValue(PersistableName, "appArgsDirectory");
            if (string.IsNullOrEmpty(initialDir))
            {
                initialDir = Project.GarreTorRunSettings.WorkingDirectory;
            }
            OpenFileDialog fileDialog = Dialogs.CreateOpenFileDialog(initialDir, "Select files", Dialogs.FileFilter.None, true);
            if (Dialogs.WasOkClicked(fileDialog.ShowDialog(Owner)))
            {
                string[] fileNames = fileDialog.FileNames;
                // Remembers the folder of the first selected file so the next dialog opens there.
                PersistenceHelper.SetPropertyValue(PersistableName, "appArgsDirectory", Path.GetDirectoryName(fileNames[0]));
                string workingDir = string.IsNullOrEmpty(Project.GarreTorRunSettings.WorkingDirectory)?null:Project.GarreTorRunSettings.WorkingDirectory.Trim();
                if (!string.IsNullOrEmpty(workingDir))
                {
                    // The trailing separator makes the prefix removal leave clean relative names.
                    // For example, with working directory C:\app, the file C:\app\data\a.txt
                    // becomes data\a.txt. Replace is case-sensitive and removes the prefix
                    // wherever it occurs in the path.
                    if (!workingDir.EndsWith(Path.DirectorySeparatorChar.ToString())) { workingDir += Path.DirectorySeparatorChar; }
                    fileNames = fileDialog.FileNames.Select((path)=>path.Replace(workingDir,string.Empty)).ToArray();
                }
                // Each name is quoted and the names are joined with spaces, e.g. "a.txt" "b.txt".
                // The result replaces null arguments or is appended after a space.
                string result = string.Join(" ", fileNames.Select(f => "\"" + f + "\"").ToArray());
    
                Project.GarreTorRunSettings.CommandLineArgs = Project.GarreTorRunSettings.CommandLineArgs == null
                                                              ? result
                                                              : Project.GarreTorRunSettings.CommandLineArgs + " " + result;
            }
        }

		/// <summary>Ctor</summary>
        public ApplicationToProfileOptionsPage()
		{
			InitializeComponent();
			// Keeps Project in step with whatever DataContext the page is given later.
			DataContextChanged += AppToProfilePage_DataContextChanged;
		}

		private void btnChooseCoverage_Click(object sender, RoutedEventArgs e)
		{
			CommonSelectOutputDirLogic(txtCoverageFilePath, "Select a coverage file", Dialogs.FileFilter.GarreTorCoverage, "CoverageSelect");
		}

		private void btnChooseTrend_Click(object sender, RoutedEventArgs e)
		{
			CommonSelectOutputDirLogic(txtTrendFilePath, "Select a trend file", Dialogs.FileFilter.GarreTorTrend, "TrendSelect");
		}

        private void AppToProfilePage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Project = this.DataContext as GarreTor3Project;
        }

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            // Project is null until a GarreTor3Project becomes the DataContext.
            if (Project != null) { Project.SyncWorkingDirectoryWithAppPath(); }
        }

    	/// <summary>
    	/// Picks the dialog's starting path from the box text, then the value persisted under
    	/// persistKey, then the working directory. A relative result is resolved against the
    	/// working directory.
    	/// </summary>
    	private void CommonSelectOutputDirLogic(global::GarreTor.Explorer.Controls.FileSystemEditBox box, string title, Dialogs.FileFilter filter,string persistKey)
        {
            string initialPath = box.Text;
        	if (Dialogs.IsEmpty(initialPath))
        	{
        		initialPath = PersistenceHelper.GetPropertyValue(PersistableName, persistKey);
        	}
        	if (Dialogs.IsEmpty(initialPath))
        	{
        		initialPath = Project.GarreTorRunSettings.WorkingDirectory;
        	}

        	if (!Dialogs.IsEmpty(initialPath) && !Path.IsPathRooted(initialPath) && !string.IsNullOrEmpty(Project.GarreTorRunSettings.WorkingDirectory))
        	{
        		initialPath = Path.Combine(Project.GarreTorRunSettings.WorkingDirectory, initialPath);
        	}
        	SaveFileDialog saveFileDialog = Dialogs.CreateSaveFileDialog(initialPath, title, filter, true, false);
            
			// Restores the filter the user last chose for this key, stored under persistKey plus
			// ".index".
			if (PersistenceHelper.IsPropertySet(PersistableName, persistKey+".index"))
			{
				saveFileDialog.FilterIndex = PersistenceHelper.GetPropertyAsInt(PersistableName, persistKey + ".index");
			}

            if (Dialogs.WasOkClicked(saveFileDialog.ShowDialog(Owner)))
            {
            	// Both the raw file name and the filter index are persisted. The box instead gets
            	// the name with the filter's extension ensured.
            	PersistenceHelper.SetPropertyValue(PersistableName, persistKey + ".index", saveFileDialog.FilterIndex.ToString());
            	PersistenceHelper.SetPropertyValue(PersistableName, persistKey, saveFileDialog.FileName);
				box.Text = Dialogs.MakeSurePathEndsWithFilterExtension(saveFileDialog.FileName, filter);
            }
        }

        private void pathToProfileButton_Click(object sender, RoutedEventArgs e)
        {
        	string profilePath = applicationToProfileTextBox.Text.Trim();
			if (string.IsNullOrEmpty(profilePath))
			{
				profilePath = PersistenceHelper.GetPropertyValue(PersistableName, "coveredApplication");
			}
            // Falls back to the last executable chosen when the text box is empty.
            OpenFileDialog fileDialog = Dialogs.CreateOpenFileDialog(profilePath, "Select the executable that GarreTor will cover", Dialogs.FileFilter.Applications);

            if (Dialogs.WasOkClicked(fileDialog.ShowDialog(Owner)))
            {

                Project.GarreTorRunSettings.CommandLineExe = fileDialog.FileName;
				PersistenceHelper.SetPropertyValue(PersistableName, "coveredApplication", fileDialog.FileName);
            }
        }

        private void windowsAppWorkingFolderButton_Click(object sender, RoutedEventArgs e)
        {
        	string workingDirectory = windowsApplicationworkingFolderTextBox.Text.Trim();
            // Starting folder comes from the working-folder box, then the application path, then
            // the persisted working directory.
            if (string.IsNullOrEmpty(workingDirectory.Trim()))
            {
                workingDirectory = applicationToProfileTextBox.Text.Trim();
            }
			if (string.IsNullOrEmpty(workingDirectory))
			{
				workingDirectory = PersistenceHelper.GetPropertyValue(PersistableName, "workingDirectory");
			}
        	System.Windows.Forms.FolderBrowserDialog folderDialog = Dialogs.CreateOpenFolderDialog(workingDirectory,
			                                                                                       "Select a folder for the working directory.");
            // This is a Windows Forms folder dialog, so it is shown without the WPF Owner used by
            // the file dialogs.
            if (Dialogs.WasOkClicked(folderDialog.ShowDialog()))
            {
                string workingDir = folderDialog.SelectedPath;
                PersistenceHelper.SetPropertyValue(PersistableName, "workingDirectory", workingDir);
                Project.GarreTorRunSettings.WorkingDirectory = workingDir;
            }
        }
	}
}
