/*
 * Code-behind for the exclude options page; construction only loads the XAML.
 */
namespace GarreTor.Explorer.Pages.ProjectOptions
{
    using System.Windows.Controls;
    using GarreTor.Explorer.Framework.Configuration;

    public partial class ExcludeOptionsPage : Page
    {
        public ExcludeOptionsPage() : base()
        {
            this.InitializeComponent();
        }
    }
}
