/*
 * Fills ApplicationSettings and the PersistenceHelper values, saves, loads and compares them, all
 * inside KeptFile.Keep so the real settings file is restored afterwards. The recent-project list
 * gets MaxRecentItems + 2 names, so it must come back capped at MaxRecentItems with the newest
 * first. Adding P3 puts it at the front. Removing A.XML drops a.xml, so recent coverage files are
 * removed without regard to case. TDNETMode is set to true but must load as false.
 */
using System.Linq;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Explorer.Utilities;
using Xunit;

namespace GarreTor.Tests.ExplorerFramework
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsLoadBackWithRecentsAndPropertiesButNotTheRunsTDNETMode()
        {
            KeptFile.Keep(ApplicationSettings.SettingsFilePath, () =>
            {
                var settings = new ApplicationSettings { TDNETMode = true, HideFailedBuildsInTrends = true };
                for (int i = 0; i < ApplicationSettings.MaxRecentItems + 2; i++)
                {
                    settings.AddRecentProject("p" + i + ".gtproj");
                }
                settings.AddRecentProject("P3.gtproj");
                settings.AddRecentCoverageFiles(new[] { "a.xml", "b.xml" });
                settings.RemoveRecentCoverageFile("A.XML");
                // The left value is stored as text and must read back as the double 12.5 after
                // Load.
                PersistenceHelper.SetPropertyValue("MainWindow", "left", "12.5");
                PersistenceHelper.SetUserPropertyValue("userEmail", "me@example.org");
                settings.DefaultProject.ProjectName = "Template";

                settings.Save();
                var loaded = ApplicationSettings.Load();

                Assert.False(loaded.TDNETMode);
                Assert.True(loaded.HideFailedBuildsInTrends);
                Assert.Equal(new[] { "P3.gtproj", "p11.gtproj", "p10.gtproj" }, loaded.RecentProjects.Take(3));
                Assert.Equal(ApplicationSettings.MaxRecentItems, loaded.RecentProjects.Count);
                Assert.Equal(new[] { "b.xml" }, loaded.RecentCoverageFiles);
                Assert.Equal(12.5, PersistenceHelper.GetPropertyAsDouble("MainWindow", "left"));
                Assert.Equal("me@example.org", PersistenceHelper.GetUserPropertyValue("userEmail"));
                // The default project's name is read back through a clone of the loaded default
                // project.
                Assert.Equal("Template", ((GarreTor3Project)loaded.DefaultProject.Clone()).ProjectName);
            });
        }
    }
}
