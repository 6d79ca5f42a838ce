/*
 * A window shown when the trial ends, driven by a TrialOverWindowViewModel that it receives
 * through the internal constructor.
 */
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using System.Windows.Threading;
using GarreTor.Explorer.ViewModels;

namespace GarreTor.Explorer.Windows
{
	/// <summary>
	/// Interaction logic for TrialOverWindow.xaml
	/// </summary>
	public partial class TrialOverWindow : Window
	{
		public TrialOverWindow()
		{
			InitializeComponent();
		}
		internal TrialOverWindow(TrialOverWindowViewModel model)
		{

			DataContext = model;
			// The model is given the window so it can hook the window's closing events, before
			// InitializeComponent builds the XAML content.
			model.WireupWindowClosingEvents(this);
			InitializeComponent();
		}
	}
}
