using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Xunit;

namespace VeldaNex.Tests {

    /// <summary>
    /// Lays out a working directory with the stand-ins of stubs/, starts DaldeVikModuleService in it and opens a
    /// client channel on the endpoint of the test project's App.config.
    /// </summary>
    public class ServiceFixture : IDisposable {
        public readonly String RunDirectory;
        public readonly IModuleControlService Client;
        private readonly HostedService service = new HostedService();
        private readonly ChannelFactory<IModuleControlService> factory;

        /// <summary>
        /// Exposes the protected OnStart and OnStop so the service can run in-process.
        /// </summary>
        private class HostedService : DaldeVikModuleService {
            public void StartHost() { OnStart(new String[0]); }
            public void StopHost() { OnStop(); }
        }

        public ServiceFixture() {
            RunDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run");
            // A stale run directory from an earlier run is removed so every run starts from a
            // fresh layout.
            if(Directory.Exists(RunDirectory)) {
                Directory.Delete(RunDirectory, true);
            }
            String root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output directory until the folder holding stubs/layout.sh is
            // found.
            while(!File.Exists(Path.Combine(root, "stubs", "layout.sh"))) {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            Process.Start("bash", "\"" + Path.Combine(root, "stubs", "layout.sh") + "\" \"" + RunDirectory + "\"").WaitForExit();
            // The service and the tests use paths such as ./EnCase, so the current directory must
            // be the run directory before the host starts.
            Directory.SetCurrentDirectory(RunDirectory);
            // Mono then keeps the event log as files under run/eventlog, which Logged reads. It
            // must be set before StartHost.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(RunDirectory, "eventlog"));
            service.StartHost();
            factory = new ChannelFactory<IModuleControlService>("ModuleControlService");
            Client = factory.CreateChannel();
        }

        public String PathTo(String relativePath) {
            return Path.Combine(RunDirectory, relativePath);
        }

        public bool Logged(String text, EventLogEntryType type) {
            return new EventLog(DaldeVikModuleService.sLog).Entries.Cast<EventLogEntry>()
                .Any(entry => entry.Source == DaldeVikModuleService.sSource && entry.Message == text && entry.EntryType == type);
        }

        public void Dispose() {
            factory.Close();
            service.StopHost();
        }
    }

    /// <summary>
    /// All three test classes share this one service and run one after another, so state they
    /// change carries over.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> {
    }
}
