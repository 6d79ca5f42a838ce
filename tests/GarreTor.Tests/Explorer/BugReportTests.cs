/*
 * Sends a bug report to a GarreTor.BugTracker.BugTracker created for the address in the BugTracker
 * app setting; its Reports list holds what it received. The report is filled field by field and
 * submitted, then each received field is compared. The exception arrives as its type and message,
 * and the user's details stay at the start of ExtraInformation. The assembly list and the project
 * configuration are appended after those details.
 */
using System;
using System.Configuration;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Explorer.Utilities;
using Xunit;

namespace GarreTor.Tests.Explorer
{
    public class BugReportTests
    {
        [Fact]
        public void AReportReachesTheTrackerWithItsFields()
        {
            string url = ConfigurationManager.AppSettings["BugTracker"];
            using (var tracker = new GarreTor.BugTracker.BugTracker(url))
            {
                // Filled as the error window fills it.
                var report = new BugReport(url, "Inbox Watchers") { Project = "Inbox", Area = "Undecided" };
                report.SetException(new InvalidOperationException("Lost & found"), "3.0.0");
                report.ExtraInformation = "Details given by user: it broke";
                report.AppendAssemblyList();
                report.ForceNewBug = true;
                report.DefaultMsg = "Thank you.";
                report.Email = "user@example.com";
                report.AppendConfigInformation(null, new GarreTor3Project());

                // The expected reply is the report number followed by DefaultMsg, and exactly one
                // report must reach the tracker.
                Assert.Equal("Report 1 received. Thank you.", report.Submit());
                var received = Assert.Single(tracker.Reports);
                // Each field arrives as a string, so ForceNewBug is compared as "True".
                Assert.Equal(new[] { "Inbox Watchers", "Inbox", "Undecided", "user@example.com", "True", "3.0.0" },
                             new[] { received["User"], received["Project"], received["Area"], received["Email"], received["ForceNewBug"], received["Version"] });
                Assert.Equal("System.InvalidOperationException: Lost & found", received["Description"]);
                Assert.StartsWith("Details given by user: it broke", received["ExtraInformation"]);
                Assert.Contains("GarreTor.Explorer", received["ExtraInformation"]);
                Assert.Contains("<GarreTor3Project", received["ExtraInformation"]);
            }
        }
    }
}
