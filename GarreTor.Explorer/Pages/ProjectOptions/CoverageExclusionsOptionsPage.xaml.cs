/*
 * Code-behind for the project coverage-exclusions options page; its constructor only loads the
 * XAML markup.
 */
namespace GarreTor.Explorer.Pages.ProjectOptions
{
    using System.Windows;
    using System.Windows.Controls;
    using GarreTor.Explorer.Pages;
    using System.Diagnostics.CodeAnalysis;

    public partial class ProjectSettingsCoverageExclusionsOptionsPage : Page
    {
        public ProjectSettingsCoverageExclusionsOptionsPage() : base()
        {
            InitializeComponent();
        }
    }
}
