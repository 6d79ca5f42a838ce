/*
 * Code-behind that only loads this page's XAML component.
 */
namespace GarreTor.Explorer.Pages.ProjectOptions
{
    using System.Windows.Controls;

    public partial class DisplayOptionsPage : Page
    {
        public DisplayOptionsPage()
        {
            InitializeComponent();
        }
    }
}
