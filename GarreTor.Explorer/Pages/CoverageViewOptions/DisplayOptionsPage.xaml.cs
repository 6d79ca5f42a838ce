/*
 * Code-behind for the coverage view's display options page; its constructor only loads the
 * controls defined in the page's XAML.
 */
using System.Windows;

using System.Windows.Controls;








using GarreTor.Explorer.Framework.Configuration;

using System.Windows.Controls.Primitives;



#nullable disable warnings

namespace GarreTor.Explorer.Pages.CoverageViewOptions

{
    /// <summary>
    /// Interaction logic for DisplayOptionsPage.xaml
    /// </summary>
    public partial class DisplayOptionsPage : Page
    {
        public DisplayOptionsPage()
        {
            InitializeComponent();
        }
    }
}
