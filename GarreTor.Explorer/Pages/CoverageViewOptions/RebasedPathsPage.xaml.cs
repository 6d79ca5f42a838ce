/*
 * Code-behind whose constructor only loads this page's XAML.
 */
namespace GarreTor.Explorer.Pages.CoverageViewOptions
{
    using System.Windows.Controls;

    public partial class RebasedPathsPage : Page
    {
        public RebasedPathsPage()
        {
            InitializeComponent();
        }
    }
}
