using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace VeldaNex.Tests {

    [Collection("service")]
    public class ServiceTests {
        private readonly ServiceFixture fixture;

        public ServiceTests(ServiceFixture fixture) {
            this.fixture = fixture;
        }

        [Fact]
        public void StartedServiceAnswersOnItsConfiguredEndpoint() {
            // The GUID keeps entries from other tests in the shared log from satisfying the check.
            String text = "started " + Guid.NewGuid();
            fixture.Client.Log(text, EventIDs.NON);
            Assert.True(fixture.Logged(text, EventLogEntryType.Information));
        }

        [Fact]
        public void ErrorAndWarningWriteEntriesOfTheirType() {
            String text = "entry " + Guid.NewGuid();
            fixture.Client.Error(text, EventIDs.ERROR);
            fixture.Client.Warning(text, EventIDs.RUNENCASE);
            Assert.True(fixture.Logged(text, EventLogEntryType.Error));
            Assert.True(fixture.Logged(text, EventLogEntryType.Warning));
        }

        [Fact]
        public void LoginAndActivityAppendToTheirLogsAfterAHeader() {
            String login = fixture.PathTo("logs/Log.csv");
            String activity = fixture.PathTo("logs/UserActivity.csv");
            // Deleting both files makes the service create them anew, which is when the header
            // line is expected.
            File.Delete(login);
            File.Delete(activity);

            fixture.Client.Login("Success,bob");
            fixture.Client.Login("Failed,eve");
            fixture.Client.Activity("Strings", "bob", "cmd");

            String[] loginLines = File.ReadAllLines(login);
            Assert.Equal("Status,NT User,Date,Safe Name,Safe Version,Safe User Name,Safe Role,Safe Role ID,Safe NAS Licenses,Safe Active Licenses,SAFENASLicenses", loginLines[0]);
            Assert.Equal(new[] { "Success,bob", "Failed,eve" }, loginLines.Skip(1));
            String[] activityLines = File.ReadAllLines(activity);
            Assert.Equal("Date,User,Module Name,CMD Line", activityLines[0]);
            Assert.Single(activityLines.Skip(1));
            // Date comes first and the quoted command line last, which ModuleTests.CommandLine
            // relies on.
            Assert.EndsWith(",bob,Strings,\"cmd\"", activityLines[1]);
        }
    }
}
