/*
 * Builds one project with run settings, a view filter, a sort style and a rebased path. It checks
 * that each of them survives Save and Load and that Clone copies them deeply. It also checks that
 * setting a property to its current value raises no PropertyChanged. Finally, AttachCoverageData
 * must copy the project's view settings and rebased paths onto a coverage view only when forced.
 * NewProject gives each test its own instance, so changes in one test never reach another.
 */
using System.IO;
using System.Linq;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Framework.Utilities;
using GarreTor.Interfaces.Enumerations;
using Xunit;

namespace GarreTor.Tests.ExplorerFramework
{
    public class ProjectTests
    {
        private static GarreTor3Project NewProject()
        {
            var project = new GarreTor3Project { ProjectName = "Sample" };
            project.GarreTorRunSettings.CommandLineExe = @"C:\app\run.exe";
            project.GarreTorRunSettings.ExcludedAssemblies = new[] { "Tests", "Mocks" };
            project.GarreTorRunSettings.CoverageType = CoverageType.Symbol | CoverageType.Branch;
            project.DefaultViewSetting.AddFilter(CoverageFilterType.Class, "*Tests", false, false);
            project.DefaultViewSetting.SortStyle = ViewSortStyle.Name;
            project.AddRebasedPath(@"C:\src", "/home/me/src");
            return project;
        }

        [Fact]
        public void SavedProjectLoadsBackWithItsRunSettingsFiltersAndRebasedPaths()
        {
            var project = NewProject();
            // Save writes to ProjectURL, so ProjectURL must be set before saving.
            project.ProjectURL = Path.Combine(TestFiles.NewFolder(), "sample.gtproj");

            Assert.True(project.Save());
            var loaded = GarreTor3Project.Load(project.ProjectURL);

            Assert.Equal(GarreTorDocumentType.GarreTorPersistenceFile, GarreTorXmlUtilities.FindFileType(project.ProjectURL));
            Assert.Equal("Sample", loaded.ProjectName);
            Assert.Equal(project.ProjectURL, loaded.ProjectURL);
            Assert.Equal(@"C:\app\run.exe", loaded.GarreTorRunSettings.CommandLineExe);
            Assert.Equal(new[] { "Tests", "Mocks" }, loaded.GarreTorRunSettings.ExcludedAssemblies);
            Assert.Equal(CoverageType.Symbol | CoverageType.Branch, loaded.GarreTorRunSettings.CoverageType);
            Assert.Equal("*Tests", loaded.DefaultViewSetting.Filters.Single().FilterRuleData);
            Assert.Equal(ViewSortStyle.Name, loaded.DefaultViewSetting.SortStyle);
            Assert.Equal("/home/me/src", loaded.RebasedPaths.Single().RebasedPath);
        }

        [Fact]
        public void CloneSharesNothingWithItsSource()
        {
            var project = NewProject();

            // Every change below is made on the clone. The asserts read the source, which must
            // keep its command line, its single filter and its rebased path.
            var clone = (GarreTor3Project)project.Clone();
            clone.GarreTorRunSettings.CommandLineExe = "other.exe";
            clone.DefaultViewSetting.AddFilter(CoverageFilterType.Method, "*Mock*", false, false);
            clone.ReplaceRebasedPath(@"C:\src", "/elsewhere");

            Assert.Equal("Sample", clone.ProjectName);
            Assert.Equal(@"C:\app\run.exe", project.GarreTorRunSettings.CommandLineExe);
            Assert.Single(project.DefaultViewSetting.Filters);
            Assert.Equal("/home/me/src", project.RebasedPaths.Single().RebasedPath);
        }

        [Fact]
        public void WritingASettingsOwnValueAgainRaisesNoChange()
        {
            var project = NewProject();
            var changed = new System.Collections.Generic.List<string>();
            project.GarreTorRunSettings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            project.DefaultViewSetting.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // These are the values NewProject already set, so no event is raised. The next two
            // writes change the values and must each raise one event, in order, named after the
            // property.
            project.GarreTorRunSettings.CommandLineExe = @"C:\app\run.exe";
            project.DefaultViewSetting.SortStyle = ViewSortStyle.Name;
            Assert.Empty(changed);

            project.GarreTorRunSettings.CommandLineExe = @"C:\app\other.exe";
            project.DefaultViewSetting.SortStyle = ViewSortStyle.None;
            Assert.Equal(new[] { "CommandLineExe", "SortStyle" }, changed);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AttachingCoverageLaysTheProjectsFiltersAndRebasedPathsOnTheViewOnlyWithForce(bool force)
        {
            var project = NewProject();
            var view = TestFiles.SampleView();
            string changed = null;
            project.PropertyChanged += (s, e) => changed = e.PropertyName;

            // MainView is set and PropertyChanged fires either way. Only when force is true are
            // the project's filter, sort style and rebase laid onto the view.
            project.AttachCoverageData(view, "sample.coverage.xml", force);

            Assert.Same(view, project.MainView);
            Assert.Equal("MainView", changed);
            Assert.Equal(force, view.ViewSetting.Filters.Any(f => f.FilterRuleData == "*Tests"));
            Assert.Equal(force, view.ViewSetting.SortStyle == ViewSortStyle.Name);
            // The sample's documents lie under C:\src, so only the rebase turns their URLs into
            // /home/me/src paths.
            Assert.Equal(force, view.Documents.Any(d => d.Url.StartsWith("/home/me/src")));
        }
    }
}
