using ResponseToolkitLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace VeldaNex.Tests {

    [Collection("service")]
    public class ModuleTests {
        private readonly ServiceFixture fixture;

        public ModuleTests(ServiceFixture fixture) {
            this.fixture = fixture;
        }

        private static TriggerRequest Request(String module) {
            return new TriggerRequest { GUID = Guid.NewGuid(), EventID = "E1", EnScript = "Mod.EnScript", IP = IPAddress.Parse("10.1.2.3"), moduleName = module, userName = "bob" };
        }

        // The command line that UserActivity.csv holds for the job, in its last, quoted field.
        private String CommandLine(Guid guid) {
            // SingleOrDefault gives null when the job never reached the activity log, and throws
            // if two lines carry the same GUID.
            String line = File.ReadAllLines(fixture.PathTo("logs/UserActivity.csv")).SingleOrDefault(l => l.Contains(guid.ToString()));
            if(line == null) {
                return null;
            }
            // The +2 skips the comma and the opening quote, and the -1 drops the closing quote.
            // Doubled quotes are CSV escaping and are turned back into single quotes.
            int start = line.IndexOf(",\"./EnCase/EnCase.exe") + 2;
            return line.Substring(start, line.Length - start - 1).Replace("\"\"", "\"");
        }

        [Theory]
        [InlineData(Modules.ENCASE, "")]
        [InlineData(Modules.PDFID, "")]
        [InlineData(Modules.VOLATILITY, "")]
        [InlineData(Modules.OSTPSTTIMELINE, "")]
        [InlineData(Modules.STRINGS, " \"stringspath|./Tools/strings.exe\"")]
        [InlineData(Modules.PDFANALYSIS, " \"pythonpath|./python.exe\" \"pdfparserpath|./Tools/pdf-parser.py\" \"pdfidpath|./Tools/pdfid.py\"")]
        [InlineData(Modules.USNJRNL, " \"pythonpath|./python.exe\" \"usnjrnlpath|./Tools/usnparser.py\"")]
        [InlineData(Modules.REGRIPPER, " \"regRipperPath|./RegRipper\"")]
        [InlineData(Modules.LOG2TIMELINE, " \"log2timelinepath|./Tools/log2timeline.exe\" \"psortpath|./Tools/psort.exe\"")]
        [InlineData(Modules.PSORT, " \"psortpath|./Tools/psort.exe\"")]
        public void ModuleDelegateStartsEnCaseWithTheModulesArguments(Modules module, String moduleArguments) {
            TriggerRequest request = Request(module.ToString());

            Assert.True(fixture.Client.ModuleDelegate(request, module));

            // Module arguments must follow the guid field, each quoted as "name|value".
            Assert.Equal("./EnCase/EnCase.exe -x -r \"./EnPack\\Mod.EnScript\" \"ip|10.1.2.3\" \"eventid|E1\" \"guid|" + request.GUID + "\"" + moduleArguments, CommandLine(request.GUID));
            // Ends the started EnCase so it does not outlive the test.
            Assert.True(fixture.Client.KillProcess(request.GUID));
        }

        [Fact]
        public void ModuleDelegatePassesAnIPListAndChecksZipEncrypt() {
            TriggerRequest list = Request("Strings");
            list.IPList = true;
            list.IPString = "10.1.2.3,10.1.2.4";
            list.ModuleArgumentList.Add("zipencrypt", "true");
            // This value has inner quotes and a trailing backslash. The expected line shows quotes
            // escaped as \" and only the trailing backslash doubled, so the closing quote is not
            // escaped.
            list.ModuleArgumentList.Add("keywords", "say \"hi\" C:\\Out\\");
            TriggerRequest notBoolean = Request("Strings");
            notBoolean.ModuleArgumentList.Add("zipencrypt", "maybe");

            Assert.True(fixture.Client.ModuleDelegate(list, Modules.ENCASE));
            Assert.False(fixture.Client.ModuleDelegate(notBoolean, Modules.ENCASE));

            Assert.EndsWith("\"iplist|10.1.2.3,10.1.2.4\" \"eventid|E1\" \"guid|" + list.GUID + "\" \"zipencrypt|true\" \"keywords|say \\\"hi\\\" C:\\Out\\\\\"", CommandLine(list.GUID));
            Assert.True(fixture.Client.KillProcess(list.GUID));
            Assert.Null(CommandLine(notBoolean.GUID));
            Assert.False(fixture.Client.KillProcess(notBoolean.GUID));
        }

        [Fact]
        public void KillProcessEndsOnlyTheEnCaseOfTheJob() {
            TriggerRequest request = Request("EnCase");
            fixture.Client.ModuleDelegate(request, Modules.ENCASE);

            // An unknown GUID matches no process. After the first kill, the job's process is gone,
            // so a second kill is refused as well.
            Assert.False(fixture.Client.KillProcess(Guid.NewGuid()));
            Assert.True(fixture.Client.KillProcess(request.GUID));
            Assert.False(fixture.Client.KillProcess(request.GUID));
        }

        [Theory]
        [InlineData("10/10/2020 10:00:01 - ***PROCESS SUCCESSFUL***: 10.1.2.3", "***PROCESS SUCCESSFUL***")]
        [InlineData("10/10/2020 10:00:01 - ###STATUS::PARTIAL###: 10.1.2.3", "###STATUS::PARTIAL###")]
        [InlineData("10/10/2020 10:00:01 - ###STATUS::ERROR###: 10.1.2.3, 10.1.2.4", "###STATUS::ERROR###")]
        public void GetStatusReadsTheFirstStatusLineOfTheTrace(String statusLine, String status) {
            Guid guid = Guid.NewGuid();
            String evidence = fixture.PathTo("evidence/" + guid);
            Directory.CreateDirectory(evidence + "/10.1.2.3");
            String trace = evidence + "/10.1.2.3/Trace_" + guid + ".log";
            // A FAILED line follows the status line, so the first status found must win.
            File.WriteAllLines(trace, new[] { "10/10/2020 10:00:00 - Connecting: 10.1.2.3", statusLine, "10/10/2020 10:00:02 - ***PROCESS FAILED***: 10.1.2.3" });

            Assert.Equal(status, fixture.Client.GetStatus(guid, "10.1.2.3", evidence));
            // Writing after the call would throw if GetStatus had left the trace open without
            // write sharing.
            File.AppendAllText(trace, "10/10/2020 10:00:03 - Done\n");
        }

        [Fact]
        public void GetStatusWithoutATraceAsksWhetherVolatilityRuns() {
            String evidence = fixture.PathTo("evidence/" + Guid.NewGuid());
            Directory.CreateDirectory(evidence);
            Guid guid = Guid.NewGuid();

            // A missing evidence directory yields an empty status.
            Assert.Equal("", fixture.Client.GetStatus(guid, "10.1.2.3", fixture.PathTo("missing")));
            Assert.Equal("###STATUS::COMPLETED###", fixture.Client.GetStatus(guid, "10.1.2.3", evidence));
            // The GUID sits in the python command line, which is how a running Volatility for this
            // job is recognised. The process is killed inside the using block so its ten-second
            // sleep does not linger.
            using(Process volatility = Process.Start(new ProcessStartInfo("./python.exe", "-c \"import time; time.sleep(10)\" " + guid) { UseShellExecute = false })) {
                Assert.Equal("", fixture.Client.GetStatus(guid, "10.1.2.3", evidence));
                volatility.Kill();
            }
        }
    }
}
