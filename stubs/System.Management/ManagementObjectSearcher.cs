// Stand-in for the framework's System.Management (WMI), which throws NotImplementedException under Mono.
// It serves the one query VeldaNex makes, SELECT * FROM Win32_Process WHERE Name = '<file name>',
// from this machine's live processes in /proc: the process name, its command line and its id.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management {

    public class ManagementObjectSearcher {
        private static readonly Regex ProcessQuery = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+Win32_Process\s+WHERE\s+Name\s*=\s*'([^']*)'\s*$", RegexOptions.IgnoreCase);
        // The kernel keeps the first 15 characters of a process name.
        private const int ProcessNameLength = 15;

        private readonly String queryString;

        public ManagementObjectSearcher(String queryString) {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get() {
            Match match = ProcessQuery.Match(queryString);
            if(!match.Success) {
                // Any other query throws here, unlike WMI, which serves any WQL query.
                throw new NotSupportedException("Only SELECT * FROM Win32_Process WHERE Name = '<name>' is served: " + queryString);
            }
            String name = match.Groups[1].Value;
            if(name.Length > ProcessNameLength) {
                name = name.Substring(0, ProcessNameLength);
            }
            var processes = new List<ManagementBaseObject>();
            foreach(String folder in Directory.GetDirectories("/proc")) {
                int processId;
                if(!Int32.TryParse(Path.GetFileName(folder), out processId)) {
                    continue;
                }
                try {
                    if(!String.Equals(File.ReadAllText(folder + "/comm").TrimEnd('\n'), name, StringComparison.OrdinalIgnoreCase)) {
                        continue;
                    }
                    String commandLine = File.ReadAllText(folder + "/cmdline").TrimEnd('\0').Replace('\0', ' ');
                    // Only CommandLine and ProcessId are set, while Win32_Process in WMI carries
                    // many more properties.
                    var properties = new Dictionary<String, Object> {
                        { "CommandLine", commandLine }, { "ProcessId", (UInt32)processId }
                    };
                    processes.Add(new ManagementBaseObject(properties));
                }
                catch(IOException) {
                    // the process ended while it was read
                }
            }
            return new ManagementObjectCollection(processes);
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject> {
        private readonly List<ManagementBaseObject> items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items) {
            this.items = items;
        }

        public int Count {
            get { return items.Count; }
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator() {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    public class ManagementBaseObject {
        private readonly Dictionary<String, Object> properties;

        internal ManagementBaseObject(Dictionary<String, Object> properties) {
            this.properties = properties;
        }

        public Object this[String propertyName] {
            get { return properties[propertyName]; }
        }
    }
}
