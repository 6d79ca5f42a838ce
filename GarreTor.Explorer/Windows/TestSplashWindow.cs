using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GarreTor.Explorer.Windows
{
	/// <summary>
	/// Interaction logic for TestSplashWindow.xaml
	/// </summary>
	public partial class TestSplashWindow : Window
	{
		public TestSplashWindow()
		{
			// Loads the empty XAML grid; there is no further setup.
			InitializeComponent();
		}
	}
}
