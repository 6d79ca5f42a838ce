/*
 * Code-behind for the startup options page, whose constructor only loads the page's XAML content.
 */
namespace GarreTor.Explorer.Pages.ApplicationOptions
{
    using System.Windows;
    using System.Windows.Controls;
    using GarreTor.Explorer.Framework.Configuration;
    using GarreTor.Explorer.Pages;
    using System.Diagnostics.CodeAnalysis;

    

    public partial class StartupOptionsPage : Page
    {
        public StartupOptionsPage() : base()
        {
            InitializeComponent();
        }
    }
        
}
