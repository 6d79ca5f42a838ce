/*
 * A modal dialog for reviewing a GarreTor3Project's run settings before profiling. The project
 * becomes the window's DataContext and is also handed to each page the frame navigates to. The
 * Options button forwards to subscribers of LoadProjectOptions. Run closes with DialogResult true
 * only when the run settings validate.
 */
using System;
using GarreTor.Explorer.Framework.Configuration;
using System.Windows;

namespace GarreTor.Explorer.Windows
{
	/// <summary>
	/// Interaction logic for RunGarreTorWindow.xaml
	/// </summary>
	public partial class RunGarreTorWindow : NCEWindow
	{
		event Action _loadProjectOptions;
		public event Action LoadProjectOptions
		{
			add
			{
				_loadProjectOptions += value;
			}
			remove
			{
				_loadProjectOptions -= value;
			}
		}
		 GarreTor3Project _project;
		GarreTor3Project ProjectSetting
		{
			get
			{
				return _project;
			}
		}
		public RunGarreTorWindow()
		{
			InitializeComponent();
		}
		
		public RunGarreTorWindow (ApplicationSettings sett,GarreTor3Project project, Window owner)
			: this()
		{
			DataContext = project;
			Owner = owner;
			_project = project;
		}


		void Frame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
		{
			var fe = e.Content as FrameworkElement;
			if (fe != null)
			{
				// Content loaded into a Frame does not inherit the window's DataContext, so each
				// navigated page is given the project explicitly.
				fe.DataContext = ProjectSetting;
			}
		}

		

		void btnOptions_Click(object sender, RoutedEventArgs e)
		{
			// With no subscriber attached, clicking Options does nothing.
			if (_loadProjectOptions!=null)
			{
				_loadProjectOptions();
			}
		}

		void btnRunGarreTor_Click(object sender, RoutedEventArgs e)
		{
			if (ProjectSetting.GarreTorRunSettings.Validate())
			{
				DialogResult = true;
				Close();
				return;
			}
			// When validation fails, the dialog stays open so the user can correct the settings.
			MessageBox.Show("The Command to profile, GarreTor Path and the Application type is required.");
		}

		

		void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
    }
}
