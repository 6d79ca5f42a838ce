/*
 * Code-behind for the default project options page; its constructor only loads the XAML-defined
 * content.
 */
namespace GarreTor.Explorer.Pages.ApplicationOptions
{
    using System.Windows.Controls;
    using GarreTor.Explorer.Framework.Configuration;
    using System.Diagnostics.CodeAnalysis;

    public partial class DefaultProjectOptionsPage : Page
    {
        public DefaultProjectOptionsPage() : base()
        {
            InitializeComponent();
        }
    }
}
