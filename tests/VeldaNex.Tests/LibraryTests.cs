using ResponseToolkitLib;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace VeldaNex.Tests {

    public class LibraryTests {
        /// <summary>
        /// Every test writes to this one file, so each test picks out its own jobs by GUID.
        /// </summary>
        private static readonly String JobHistory = Path.Combine(Path.GetDirectoryName(typeof(TriggerRequestFactory).Assembly.Location), "jobhistory.xml");

        private static XmlElement[] RecordedJobs(Guid guid) {
            var doc = new XmlDocument();
            doc.Load(JobHistory);
            return doc.DocumentElement.ChildNodes.Cast<XmlElement>().Where(job => job["guid"].InnerText == guid.ToString()).ToArray();
        }

        [Fact]
        public void CreateRequestReadsEachSwitch() {
            TriggerRequest request = TriggerRequestFactory.CreateRequest("Trigger.exe", new[] {
                "/eventid", "E7", "/ip", "10.0.0.9", "/case", "Case1", "/source", "C", "/log", "true", "/enscript", "Strings.EnScript", "/fileref", "F1" });

            Assert.Equal("E7", request.EventID);
            Assert.Equal("10.0.0.9", request.IP.ToString());
            Assert.Equal("Case1", request.CaseName);
            Assert.Equal("C", request.SourceName);
            Assert.True(request.Log);
            Assert.Equal("Strings.EnScript", request.EnScript);
            Assert.Equal("F1", request.FileRef);
            // A switch followed straight by another switch leaves its value unset, and EventID
            // then reads "(None)".
            Assert.Equal("(None)", TriggerRequestFactory.CreateRequest("Trigger.exe", new[] { "/eventid", "/ip", "10.0.0.9" }).EventID);
        }

        [Fact]
        public void CreateRequestAnswersAnUnknownSwitchWithTheUsage() {
            // Console.Out is process-wide, so it is restored in finally; a failed assertion must
            // not leave later output going to this StringWriter.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try {
                Assert.Null(TriggerRequestFactory.CreateRequest("Trigger.exe", new[] { "/ip", "10.0.0.9", "/bogus", "x" }));
            }
            finally {
                Console.SetOut(console);
            }
            Assert.Contains("Usage: Trigger.exe /eventid <Event> /ip <IPAddress>", output.ToString());
        }

        [Theory]
        [InlineData("10.0.0.9", new[] { "10.0.0.9" })]
        [InlineData("10.0.0.9,10.0.0.20", new[] { "10.0.0.9", "10.0.0.20" })]
        [InlineData("10.0.0.254-10.0.1.1", new[] { "10.0.0.254", "10.0.0.255", "10.0.1.0", "10.0.1.1" })]
        public void RecordJobInfoWritesAJobForEachAddress(String targets, String[] addresses) {
            TriggerRequest request = TriggerRequestFactory.CreateRequest("Trigger.exe", new[] { "/eventid", "E7", "/ip", "10.0.0.9" });
            TriggerJob job = TriggerRequestFactory.CreateJob(@"C:\Evidence", request, "Strings");
            Assert.Equal("10.0.0.9", job.TargetIP);
            // TargetIP is replaced after CreateJob, so the list and range forms reach
            // RecordJobInfo without passing through CreateRequest.
            job.TargetIP = targets;

            TriggerRequestFactory.RecordJobInfo(job);

            XmlElement[] jobs = RecordedJobs(job.GUID);
            Assert.Equal(addresses, jobs.Select(j => j["targetIP"].InnerText));
            Assert.Equal(@"C:\Evidence\E7", jobs[0]["evidencePath"].InnerText);
            Assert.Equal("E7", jobs[0]["eventId"].InnerText);
            Assert.Equal("Strings", jobs[0]["moduleName"].InnerText);
            Assert.Equal("InProgress", jobs[0]["jobStatus"].InnerText);
        }

        [Theory]
        [InlineData(false, @"C:\Evidence\E7\Memory")]
        [InlineData(true, @"C:\Evidence\E7\ExternalMemoryDump")]
        public void RecordVolatilityInfoWritesTheEvidencePathOfItsKind(bool external, String evidencePath) {
            var plugin = new VolatilityPlugin("pslist", new FileInfo("/tmp/mem.raw")) {
                External = external, EvidenceRootPath = @"C:\Evidence\E7\Memory", TimeStamp = "now", IpAddress = "10.0.0.9", EventID = "E7", Status = "New" };

            TriggerRequestFactory.RecordVolatilityInfo(plugin);

            XmlElement job = Assert.Single(RecordedJobs(plugin.GUID));
            Assert.Equal(evidencePath, job["evidencePath"].InnerText);
            Assert.Equal("/tmp/mem.raw", job["evidenceRootPath"].InnerText);
            Assert.Equal("Volatility - Plugin", job["moduleName"].InnerText);
        }

        [Fact]
        public void TriggerSQLActionWritesTheSqlcmdLines() {
            var action = new TriggerSQLAction("Case]1", "SQL01", "GlobalDB", @"C:\Tools");

            // A ] in a case name is doubled inside brackets, so Case]1 becomes [Case]]1].
            Assert.Equal("SQLCMD -E -S SQL01 -Q \"CREATE DATABASE [Case]]1];ALTER AUTHORIZATION ON DATABASE::[Case]]1] to [sa];\"", action.CreateCaseDatabaseSQLString());
            String tables = action.CreateCaseTablesSQLString();
            Assert.StartsWith("SQLCMD -E -S SQL01 -e -b -i \"C:\\Tools\\EnDatabase.sql\" -o \"C:\\Tools\\Case]1.log\" -v IsGlobal=\"0\" DatabaseName=\"Case]1\"", tables);
            Assert.Contains("GlobalDB=\"GlobalDB\" CaseName=\"Case]1\"", tables);

            var quoted = new TriggerSQLAction("Smith \"North\"/2024", "SQL01", "GlobalDB", @"C:\Tools");
            Assert.Contains("[Smith \"\"North\"\"/2024];", quoted.CreateCaseDatabaseSQLString());
            // In the log file name, / becomes _, and double quotes are doubled in every argument.
            Assert.Contains("-o \"C:\\Tools\\Smith \"\"North\"\"_2024.log\" -v IsGlobal=\"0\" DatabaseName=\"Smith \"\"North\"\"/2024\"", quoted.CreateCaseTablesSQLString());
        }
    }
}
