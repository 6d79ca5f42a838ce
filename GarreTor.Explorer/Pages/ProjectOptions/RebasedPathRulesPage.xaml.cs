/*
 * Code-behind for the rebased path rules page; its constructor only loads the XAML content.
 */
namespace GarreTor.Explorer.Pages.ProjectOptions
{
    using System.Windows.Controls;
    using GarreTor.Explorer.Framework.Configuration;
    using System.Diagnostics.CodeAnalysis;

    public partial class RebasedPathRulesPage : Page
    {
        public RebasedPathRulesPage()
        {
            this.InitializeComponent();
        }
    }
}
