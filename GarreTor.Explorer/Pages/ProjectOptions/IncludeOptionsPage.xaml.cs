/*
 * Code-behind whose constructor only loads the include options XAML.
 */
namespace GarreTor.Explorer.Pages.ProjectOptions
{
    using System.Windows.Controls;

    public partial class IncludeOptionsPage : Page
    {
        public IncludeOptionsPage() : base()
        {
            this.InitializeComponent();
        }
    }
}
