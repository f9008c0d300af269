using ResponseToolkitLib;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VeldaNex.Tests {

    [Collection("service")]
    public class VolatilityTests {
        private readonly ServiceFixture fixture;

        public VolatilityTests(ServiceFixture fixture) {
            this.fixture = fixture;
        }

        private String Overlay(String kind, String zip) {
            return fixture.PathTo("Volatility/volatility/plugins/overlays/" + kind + "/" + zip);
        }

        [Theory]
        [InlineData(false, "ToolLogs")]
        [InlineData(true, "ExternalMemoryDump/ToolLogs")]
        public void OpenVolatilityStartsItAndWritesTheTrace(bool external, String toolLogs) {
            String evidence = fixture.PathTo("evidence/" + Guid.NewGuid());
            Directory.CreateDirectory(evidence + "/" + toolLogs);
            // The trace is expected beside the memory folder, not in it, and under
            // ExternalMemoryDump when External is set.
            var plugin = new VolatilityPlugin("pslist") { External = external, EvidenceRootPath = evidence + "\\memory", FinalCommandLine = " -f mem.raw pslist" };

            Assert.True(fixture.Client.OpenVolatility(plugin));
            // FinalCommandLine carries its own leading space after the quoted vol.py path.
            Assert.Contains("\"./Volatility/vol.py\" -f mem.raw pslist", File.ReadAllText(evidence + "/" + toolLogs + "/LogTrace.txt"));
        }

        [Fact]
        public void ProfilesAreListedInstalledNamedAndDeleted() {
            File.WriteAllText(fixture.PathTo("Profiles/Linux/Debian9.zip"), "zip");
            File.WriteAllText(fixture.PathTo("Profiles/Mac/Sierra.zip"), "zip");

            String stored = Assert.Single(fixture.Client.GetProfileStorage(VolatilityType.Linux), p => p.Contains("Debian9"));
            // The storage path is joined with a backslash, not with Path.Combine.
            Assert.Equal(fixture.PathTo("Profiles/Linux") + "\\Debian9.zip", stored);
            fixture.Client.CreateLinuxVolatilityFiles("Debian9");
            Assert.True(File.Exists(Overlay("linux", "Debian9.zip")));
            // The profile name is built as "Linux" + name + "x64".
            Assert.Equal(new[] { "LinuxDebian9x64" }, fixture.Client.GetProfiles("Debian9.zip", VolatilityType.Linux));
            Assert.Equal("./Volatility\\volatility\\plugins\\overlays\\linux\\Debian9.zip", fixture.Client.DeleteFile("Debian9", "linux"));
            Assert.False(File.Exists(Overlay("linux", "Debian9.zip")));

            Assert.Equal("LinuxDebian9x64", fixture.Client.GetProfile(stored, VolatilityType.Linux));
            Assert.True(File.Exists(Overlay("linux", "Debian9.zip")));
            fixture.Client.CreateMacVolatilityFiles("Sierra");
            Assert.True(File.Exists(Overlay("mac", "Sierra.zip")));
            // Clears the overlays of both Linux and Mac.
            fixture.Client.DeleteProfiles();
            Assert.False(File.Exists(Overlay("linux", "Debian9.zip")));
            Assert.False(File.Exists(Overlay("mac", "Sierra.zip")));
        }

        [Fact]
        public void ProfileNamesWithShellCharactersAndMissingStorageAreRefused() {
            // A name containing '&' must give null from both calls.
            File.WriteAllText(fixture.PathTo("Profiles/Linux/bad&name.zip"), "zip");
            Assert.Null(fixture.Client.GetProfiles("bad&name.zip", VolatilityType.Linux));
            Assert.Null(fixture.Client.GetProfile(fixture.PathTo("Profiles/Linux") + "\\bad&name.zip", VolatilityType.Linux));

            // Profiles/Windows stays deleted for the rest of the run, since the fixture is shared.
            Directory.Delete(fixture.PathTo("Profiles/Windows"), true);
            Assert.Null(fixture.Client.GetProfiles("any.zip", VolatilityType.Windows));
            Assert.Empty(fixture.Client.GetProfileStorage(VolatilityType.Windows));
        }

        [Fact]
        public void RegRipperListsPluginsAndProfiles() {
            String plugins = fixture.PathTo("RegRipper/plugins");
            // Only .pl files count as plugins, and only files without an extension count as
            // profiles, so readme.txt appears in neither list.
            foreach(String file in new[] { "sam.pl", "system.pl", "ntuser", "readme.txt" }) {
                File.WriteAllText(plugins + "/" + file, "");
            }

            String[] pluginList = fixture.Client.GetRegRipperPlugins();
            // Both lists start with an empty entry. The plugin order is not fixed, hence the sort.
            Assert.Equal("", pluginList[0]);
            Assert.Equal(new[] { "./RegRipper/plugins/sam.pl", "./RegRipper/plugins/system.pl" }, pluginList.Skip(1).OrderBy(p => p));
            Assert.Equal(new[] { "", "./RegRipper/plugins/ntuser" }, fixture.Client.GetRegRipperProfiles());

            // The plugins folder also stays deleted for the rest of the run.
            Directory.Delete(plugins, true);
            Assert.Null(fixture.Client.GetRegRipperPlugins());
            Assert.Null(fixture.Client.GetRegRipperProfiles());
        }
    }
}
