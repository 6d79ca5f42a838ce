/*
 * Code-behind for the coverage view's filters page, whose constructor only loads the controls
 * defined in its XAML.
 */
using System.Windows;

using System.Windows.Controls;










#nullable disable warnings

namespace GarreTor.Explorer.Pages.CoverageViewOptions

{
    /// <summary>
    /// Interaction logic for FiltersPage.xaml
    /// </summary>
    public partial class FiltersPage : Page
    {
        public FiltersPage()
        {
            InitializeComponent();
        }
    }
}
