using Microsoft.Win32;
using ResponseToolkitLib;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;

namespace VeldaNex {
    /// <summary>
    /// One instance serves every call, on concurrent threads. Any instance field added here would
    /// be shared across calls.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class ModuleControlService : IModuleControlService {
        public void Login(String results) {
            // Throws if the LogDirectory setting is missing. TrimEnd makes a trailing '\' in the
            // setting harmless.
            String file = ConfigurationManager.AppSettings["LogDirectory"].TrimEnd('\\') + "\\Log.csv";
            if (!File.Exists(file)) {
                Log("Creating log at " + file, EventIDs.NON);
                try {
                    // The header row is written only when the file is created, and a failure here
                    // is logged. The append below is still attempted.
                    StreamWriter sw = File.CreateText(file);
                    sw.WriteLine("Status,NT User,Date,Safe Name,Safe Version,Safe User Name,Safe Role,Safe Role ID,Safe NAS Licenses,Safe Active Licenses,SAFENASLicenses");
                    sw.Close();
                }
                catch(System.Exception ex) {
                    Error("Error creating log file.\n\nReason:\n" + ex.Message, EventIDs.ERROR);
                }
            }
            try {
                // results is written as one CSV row exactly as given, so the caller must supply
                // the column order of the header.
                var writer = File.AppendText(file);
                Log(results,EventIDs.NON);
                writer.WriteLine(results);
                writer.Close();
            }
            catch(System.Exception ex) {
                Error("Error writing to log file\n\nReason:\n" + ex.Message,EventIDs.ERROR);
            }
        }

        /// <summary>
        /// ASCII.GetBytes must give exactly 8 bytes for both Key and IV, so sKey must be 8 ASCII
        /// characters or DES throws.
        /// </summary>
        private static void DecryptFile(String sInputFilename, String sOutputFilename, String sKey) {
            var DES = new System.Security.Cryptography.DESCryptoServiceProvider();
            //A 64 bit key and IV is required for this provider.
            //Set secret key For DES algorithm.
            DES.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
            //Set initialization vector.
            DES.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);

            //Create a file stream to read the encrypted file back.
            var fsread = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);
            //Create a DES decryptor from the DES instance.
            var objDESDecrypt = DES.CreateDecryptor();
            //Create crypto stream set to read and do a
            //DES decryption transform on incoming bytes.
            var objCryptostreamDecrypt = new System.Security.Cryptography.CryptoStream(fsread, objDESDecrypt, System.Security.Cryptography.CryptoStreamMode.Read);

            //Write the contents of the decrypted file.
            var fsDecrypted = new StreamWriter(sOutputFilename);
            // The plaintext is read back as text and written with StreamWriter, so the output is a
            // text re-encoding, not a byte-for-byte copy.
            fsDecrypted.Write(new StreamReader(objCryptostreamDecrypt).ReadToEnd());
            fsDecrypted.Flush();
            fsDecrypted.Close();
            objCryptostreamDecrypt.Close();
        }

        /// <summary>
        /// Uses the same 8-character key rule as DecryptFile. The key also serves as the IV, so
        /// both methods must be given the same sKey.
        /// </summary>
        private static void EncryptFile(String sInputFilename, String sOutputFilename, String sKey) {
            var fsInput = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);
            var fsEncrypted = new FileStream(sOutputFilename, FileMode.Create, FileAccess.Write);
            var DES = new System.Security.Cryptography.DESCryptoServiceProvider();
            //A 64 bit key and IV is required for this provider.
            //Set secret key For DES algorithm.
            DES.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
            //Set initialization vector.
            DES.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
            //Create a DES encryptor from the DES instance.
            var DESEncrypt = DES.CreateEncryptor();
            //Create crypto stream set to write and do a
            //DES encryption transform on outgoing bytes.
            var encryptStream = new System.Security.Cryptography.CryptoStream(fsEncrypted, DESEncrypt, System.Security.Cryptography.CryptoStreamMode.Write);

            // The whole input is read into one buffer, and the cast to int limits the file size.
            var bytearrayinput = new Byte[(int)fsInput.Length];
            fsInput.Read(bytearrayinput, 0, bytearrayinput.Length);
            encryptStream.Write(bytearrayinput, 0, bytearrayinput.Length);
            // Closing the CryptoStream writes the final padded block. The output is incomplete
            // until this runs.
            encryptStream.Close();
            fsInput.Close();
        }

        /// <summary>
        /// Kills the first matching process whose command line contains the GUID, then stops. It
        /// returns false when none match.
        /// </summary>
        public bool KillProcess(Guid guid) {
            Log("Received request to kill job: " + guid.ToString(), EventIDs.NON);

            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE Name = 'EnCase.exe'");
            var collection = searcher.Get();
            Log(String.Format("Found {0} EnCase.exes", collection.Count), EventIDs.NON);
            foreach(var item in collection) {
                if(item["CommandLine"].ToString().Contains(guid.ToString())) {
                    Process.GetProcessById(Int32.Parse(item["ProcessId"].ToString())).Kill();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True means no python.exe command line contains the job GUID. A failed WMI query returns
        /// false, the same as still running.
        /// </summary>
        private bool CheckVolatilityStatus(String jobGuid) {
            try {
                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE Name = 'python.exe'");
                foreach(var item in searcher.Get()) {
                    if(item["CommandLine"].ToString().Contains(jobGuid)) {
                        return false;
                    }
                }
                return true;
            }
            catch(Exception ex) {
                Log(ex.Message,EventIDs.ERROR);
                return false;
            }
        }

        /// <summary>
        /// Returns "" when the folder is missing, when no status line has been written yet, or on a
        /// read error. Otherwise it returns the first status token found.
        /// </summary>
        public String GetStatus(Guid guid, String ipAddress, String evidenceRootPath) {
            String status = "";
            if(!Directory.Exists(evidenceRootPath)) {
                Log(String.Format("Directory {0} does not exist.", evidenceRootPath), EventIDs.ERROR);
                return status;
            }
            // The trace file is matched by exact name, Trace_<GUID>.log, in any subfolder.
            String[] files = Directory.GetFiles(evidenceRootPath, "Trace_" + guid.ToString() + ".log", SearchOption.AllDirectories);

            // Without a single Trace_<GUID>.log, check whether Volatility is still running
            if(files.GetLength(0) != 1) {
                // With zero or several trace files, the job counts as COMPLETED once no python.exe
                // is running for it. While one is running, "" is returned.
                if(CheckVolatilityStatus(guid.ToString())) {
                    return "###STATUS::COMPLETED###";
                }
            }
            else {
                try {
                    String line;
                    using(var sr = new StreamReader(files[0]))
                    while((line = sr.ReadLine()) != null) {
                        // The first line containing any known status token wins. Later lines are
                        // never read.
                        if(IsStatusLine(line)) {
                            if((line.Contains("*") || line.Contains("#")) && !line.Contains(",")) {
                                // '*' are asterisk status lines (i.e. SUCCESS | Terminate Process), '#' are status lines (i.e. STATUS:: | PARTIAL)
                                int startIndex = line.IndexOf("-") + 2;
                                // The token is the text from two characters after the first '-' up
                                // to the last ':'. For example, "t - ###STATUS::PARTIAL###: x"
                                // gives ###STATUS::PARTIAL###. A line with no ':' after the token
                                // ends the slice inside "STATUS::".
                                int stopIndex = line.LastIndexOf(":");
                                int length = stopIndex - startIndex;
                                return line.Substring(startIndex, length);
                            }
                            else if(line.Contains(",")) {
                                int startIndex = line.LastIndexOf(":") + 1;
                                int length = line.Length - startIndex;

                                List<String> ips = GetAllIPAddresses(line);
                                // Lines that carry an IP list take the same slice. The last ':'
                                // then sits before the list, so only the status token is returned.
                                startIndex = line.IndexOf("-") + 2;
                                length = line.LastIndexOf(":") - startIndex;
                                return line.Substring(startIndex, length);
                            }
                        }
                    }
                }
                catch(Exception ex) {
                    Error(ex.Message, EventIDs.ERROR);
                }
            }
            return status;
        }

        private List<String> GetAllIPAddresses(String line) {
            int startIndex = line.LastIndexOf(":") + 1;
            int count = line.Length - startIndex;
            return line.Substring(startIndex, count).Split(',').Select((ip) => ip.Trim()).ToList();
        }

        /// <summary>
        /// This is a substring match, so a token anywhere in the line counts.
        /// </summary>
        private bool IsStatusLine(String line) {
            var statusStrings = new String[] { "###STATUS::PARTIAL###", "***PROCESS SUCCESSFUL***", "***PROCESS FAILED***", "***CONNECT FAILED***", "###STATUS::ERROR###", "###STATUS::COMPLETED###" };
            foreach(var statusString in statusStrings) {
                if(line.Contains(statusString)) {
                    return true;
                }
            }
            return false;
        }

        public String DeleteFile(String profileName, String volatilityType) {
            try {
                String fileName = profileName + ".zip";
                var volatilityDirectory = Path.GetDirectoryName(ConfigurationManager.AppSettings["VolatilityPath"]);
                var overlaysDirectory = volatilityDirectory + "\\volatility\\plugins\\overlays\\";
                var destinationFile = overlaysDirectory + volatilityType + "\\" + fileName;
                // Resolving both paths rejects a volatilityType or profileName that uses ".." to
                // leave the overlays directory.
                if(!Path.GetFullPath(destinationFile).StartsWith(Path.GetFullPath(overlaysDirectory))) {
                    throw new ArgumentException("Not a file in the overlays directory: " + destinationFile);
                }
                // File.Delete does nothing for a missing file, so the path is still logged and
                // returned. "" means an error was caught.
                File.Delete(destinationFile);
                Log(String.Format("Deleted file {0}", destinationFile), EventIDs.NON);
                return destinationFile;
            }
            catch(Exception ex) {
                Error(ex.Message, EventIDs.ERROR);
                return "";
            }
        }

        public void DeleteProfiles() {
            var volatilityDirectory = Path.GetDirectoryName(ConfigurationManager.AppSettings["VolatilityPath"]);
            var linuxOverlaysDirectory = volatilityDirectory + "\\volatility\\plugins\\overlays\\linux";
            var macOverlaysDirectory = volatilityDirectory + "\\volatility\\plugins\\overlays\\mac";

            DirectoryInfo di = new DirectoryInfo(linuxOverlaysDirectory);
            DirectoryInfo dir = new DirectoryInfo(macOverlaysDirectory);

            // A "*.zip" pattern also matches longer extensions that start with zip. The Where
            // filter keeps exact .zip only.
            FileInfo[] files = di.GetFiles("*.zip").Where(p => p.Extension == ".zip").ToArray();
            FileInfo[] filesmac = dir.GetFiles("*.zip").Where(p => p.Extension == ".zip").ToArray();

            foreach(FileInfo file in files) {
                // Clearing the attributes removes read-only, which would otherwise make
                // File.Delete throw.
                file.Attributes = FileAttributes.Normal;
                File.Delete(file.FullName);
            }

            foreach(FileInfo file in filesmac) {
                file.Attributes = FileAttributes.Normal;
                File.Delete(file.FullName);
            }
        }

        public void Activity(String moduleName, String userName, String commandLine) {
            // Logging user activity to build dashboard
            var filename = ConfigurationManager.AppSettings["LogDirectory"].TrimEnd('\\') + "\\UserActivity.csv";
            if(!File.Exists(filename)) {
                Log("Creating user activity log at " + filename, EventIDs.NON);
                try {
                    var sw = File.CreateText(filename);
                    sw.WriteLine("Date,User,Module Name,CMD Line");
                    sw.Close();
                }
                catch(System.Exception ex) {
                    Error("Error creating user activity log file.\n\nReason:\n" + ex.Message, EventIDs.ERROR);
                }
            }
            try {
                var writer = File.AppendText(filename);
                // Only the command line is CSV-quoted, with inner quotes doubled: a "b" becomes "a
                // ""b""". User and module names go in raw.
                var results = DateTime.Now.ToString() + "," + userName + "," + moduleName + ",\"" + (commandLine ?? "").Replace("\"", "\"\"") + "\"";
                Log(results, EventIDs.NON);
                writer.WriteLine(results);
                writer.Close();
            }
            catch(System.Exception ex) {
                Error("Error writing to user activity log file\n\nReason:\n" + ex.Message, EventIDs.ERROR);
            }
        }
        public ModuleControlService() {
            // The event source must exist before any WriteEntry below. Creating it needs
            // administrative rights.
            if(!EventLog.SourceExists(DaldeVikModuleService.sSource)) {
                EventLog.CreateEventSource(DaldeVikModuleService.sSource, DaldeVikModuleService.sLog);
            }
            Log("Module service constructed", EventIDs.NON);
        }

        public void Error(String text, EventIDs eventId) {
            EventLog.WriteEntry(DaldeVikModuleService.sSource, text, EventLogEntryType.Error, (int)eventId);
        }

        public void Warning(String text, EventIDs eventId) {
            EventLog.WriteEntry(DaldeVikModuleService.sSource, text, EventLogEntryType.Warning, (int)eventId);
        }

        /// <summary>
        /// Writes the same text to the console and, as Information, to the event log.
        /// </summary>
        public void Log(String text, EventIDs eventId) {
            Console.WriteLine(String.Format("{0}{1}{2}", DateTime.Now.ToString(), "-", text));
            EventLog.WriteEntry(DaldeVikModuleService.sSource, text, EventLogEntryType.Information, (int)eventId);
        }

        /// <summary>
        /// For example, a"b becomes "a\"b", and C:\dir\ becomes "C:\dir\\" so the closing quote
        /// stays a quote. Outer quotes are stripped first, so already-quoted input is not quoted
        /// twice. Null input throws.
        /// </summary>
        public static String Quote(String s) {
            // Escaped as the command line of a Windows program is split: inner quotes and the backslashes before them or at the end.
            return "\"" + Regex.Replace(Regex.Replace(s.Trim('\"'), @"(\\*)""", "$1$1\\\""), @"(\\+)\z", "$1$1") + "\"";
        }

        public bool OpenPdfAnalysis(TriggerRequest request) {
            request.ModuleArgumentList.Add("pythonpath", ConfigurationManager.AppSettings["PythonPath"]);
            request.ModuleArgumentList.Add("pdfparserpath", ConfigurationManager.AppSettings["PdfParserPath"]);
            request.ModuleArgumentList.Add("pdfidpath", ConfigurationManager.AppSettings["PdfIdPath"]);
            return OpenEnCase(request);
        }

        public bool OpenUsnJrnl(TriggerRequest request) {
            request.ModuleArgumentList.Add("pythonpath", ConfigurationManager.AppSettings["PythonPath"]);
            request.ModuleArgumentList.Add("usnjrnlpath", ConfigurationManager.AppSettings["UsnJrnlPath"]);
            return OpenEnCase(request);
        }

        public bool OpenPdfId(TriggerRequest request) {
            return OpenEnCase(request);
        }

        public bool OpenStrings(TriggerRequest request) {
            request.ModuleArgumentList.Add("stringspath", ConfigurationManager.AppSettings["StringsPath"]);
            return OpenEnCase(request);
        }

        public bool OpenRegRipper(TriggerRequest request) {
            request.ModuleArgumentList.Add("regRipperPath", ConfigurationManager.AppSettings["RegRipperInstallDir"]);
            return OpenEnCase(request);
        }

        public bool OpenLog2Timeline(TriggerRequest request) {
            request.ModuleArgumentList.Add("log2timelinepath", ConfigurationManager.AppSettings["Log2TimelinePath"]);
            request.ModuleArgumentList.Add("psortpath", ConfigurationManager.AppSettings["PsortPath"]);
            return OpenEnCase(request);
        }

        public bool OpenPsort(TriggerRequest request) {
            request.ModuleArgumentList.Add("psortpath", ConfigurationManager.AppSettings["PsortPath"]);
            return OpenEnCase(request);
        }

        public bool OpenOSTPSTTimeline(TriggerRequest request) {
            return OpenEnCase(request);
        }

        public bool ModuleDelegate(TriggerRequest request, Modules Module) {
            bool started = true;
            // A Module value with no case starts nothing but still returns true.
            switch(Module) {
                case Modules.ENCASE:
                    started = OpenEnCase(request);
                    break;
                case Modules.STRINGS:
                    started = OpenStrings(request);
                    break;
                case Modules.PDFID:
                    started = OpenPdfId(request);
                    break;
                case Modules.PDFANALYSIS:
                    started = OpenPdfAnalysis(request);
                    break;
                case Modules.USNJRNL:
                    started = OpenUsnJrnl(request);
                    break;
                case Modules.REGRIPPER:
                    started = OpenRegRipper(request);
                    break;
                case Modules.LOG2TIMELINE:
                    started = OpenLog2Timeline(request);
                    break;
                // This goes through the same launcher with no extra module arguments.
                case Modules.VOLATILITY:
                    started = OpenEnCase(request);
                    break;
                case Modules.PSORT:
                    started = OpenPsort(request);
                    break;
                case Modules.OSTPSTTIMELINE:
                    started = OpenOSTPSTTimeline(request);
                    break;
            }
            return started;
        }

        private bool OpenEnCase(TriggerRequest request) {
            var p = new Process();
            var StartInfo = new ProcessStartInfo();

            try {
                char[] delimeters = { '\\' };
                // Both ends are trimmed so the join always has exactly one '\'.
                String enScriptPath = ConfigurationManager.AppSettings["EnPackInstallPath"].TrimEnd(delimeters) + "\\" + request.EnScript.TrimStart(delimeters);
                Log("Path to EnScript: " + enScriptPath, EventIDs.RUNENCASE);
                String enScriptArguments = "";
                StartInfo.FileName = ConfigurationManager.AppSettings["EnCaseInstallPath"];
                Log("Filename: " + StartInfo.FileName, EventIDs.RUNENCASE);
                // Multiple IPs
                if(request.IPList) {
                    Log("Using IP List: " + request.IPString, EventIDs.RUNENCASE);
                    // Every argument is passed as one quoted key|value token.
                    enScriptArguments = Quote("iplist|" + request.IPString);
                }
                // Single IP
                else {
                    Log("Using single IP: " + request.IP.ToString(), EventIDs.RUNENCASE);
                    enScriptArguments = Quote("ip|" + request.IP.ToString());
                }
                // Adding always added arguments: eventid and guid
                Log("Event ID: " + request.EventID.ToString(), EventIDs.RUNENCASE);
                enScriptArguments += " " + Quote("eventid|" + request.EventID.ToString());
                enScriptArguments += " " + Quote("guid|" + request.GUID);
                // Loop through module arguments to build arguments string
                foreach(var argument in request.ModuleArgumentList) {
                    if(argument.Key == "zipencrypt") {
                        // The value is only checked here. A non-boolean zipencrypt throws and
                        // lands in the catch before any process starts.
                        bool.Parse(argument.Value);
                    }
                    enScriptArguments += " " + Quote(argument.Key + "|" + argument.Value);

                }

                // -x and -r come before the script path, and the script's own arguments follow it.
                StartInfo.Arguments = "-x -r " + Quote(enScriptPath) + " " + enScriptArguments;
                Log("Start Info Arguments: " + StartInfo.Arguments, EventIDs.RUNENCASE);
                p.StartInfo = StartInfo;
                var commandLine = StartInfo.FileName + " " + StartInfo.Arguments;
                Log("Running: " + commandLine, EventIDs.RUNENCASE);
                // Returns true once the process has started, not when it finishes. The activity
                // row is written only after a successful start.
                p.Start();
                // Write to activity log for building dashboards
                Activity(request.moduleName, request.userName, commandLine);
                Log("EnCase started", EventIDs.RUNENCASE);
                return true;
            }
            catch(Exception ex) {
                Error("Error Opening EnCase: " + ex.Message, EventIDs.RUNENCASE);
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        public bool OpenVolatility(VolatilityPlugin volPlugin) {
            Process p = new Process();
            ProcessStartInfo StartInfo = new ProcessStartInfo();
            try {
                StartInfo.FileName = ConfigurationManager.AppSettings["PythonPath"];
                // FinalCommandLine is appended right after the closing quote, so it must begin
                // with its own separator.
                String args = "\"" + ConfigurationManager.AppSettings["VolatilityPath"] + "\"";
                args += volPlugin.FinalCommandLine; //Doesnt need more quotes wrapped around it
                StartInfo.Arguments = args;
                // Redirection requires UseShellExecute to be false.
                StartInfo.RedirectStandardOutput = true;
                StartInfo.RedirectStandardError = true;
                StartInfo.UseShellExecute = false;
                String msg = String.Format("{0}RunVolatility Called{0}----------------------------{0}{1}{0}", Environment.NewLine, StartInfo.Arguments);
                Log(msg, EventIDs.RUNVOLATILITY);
                if(volPlugin.External) {
                    // The trace goes into ToolLogs beside EvidenceRootPath, or into
                    // ExternalMemoryDump\ToolLogs for external dumps.
                    String evidenceFolder = volPlugin.EvidenceRootPath.Substring(0, volPlugin.EvidenceRootPath.LastIndexOf("\\"));
                    File.AppendAllText(String.Format("{0}\\ExternalMemoryDump\\ToolLogs\\LogTrace.txt", evidenceFolder), msg);
                }
                else {
                    String evidenceFolder = volPlugin.EvidenceRootPath.Substring(0, volPlugin.EvidenceRootPath.LastIndexOf("\\"));
                    File.AppendAllText(String.Format("{0}\\ToolLogs\\LogTrace.txt", evidenceFolder), msg);
                }
                p.StartInfo = StartInfo;
                p.Start();
                // Asynchronous reads keep both pipes drained so the child cannot stall on a full
                // buffer. With no handlers attached, the lines are dropped.
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                return true;
            }
            catch(Exception ex) {
                String msg = String.Format("{0}*** ERROR ***{0}{1}{0}*** ERROR end***", Environment.NewLine, ex.ToString());
                // On failure the trace is written under EvidenceRootPath itself rather than beside
                // it. An exception from this write leaves the method.
                File.AppendAllText(String.Format("{0}\\ToolLogs\\LogTrace.txt", volPlugin.EvidenceRootPath.ToString()), msg);
                Error(msg, EventIDs.ERROR);
                return false;
            }
        }

        /* Copy volatility profile from MacVolatilityProfileStorage to the Volatility mac overlays directory */
        public void CreateMacVolatilityFiles(String selectedItem) {
            Log(String.Format("CreateMacVolatilityFiles({0})", selectedItem), EventIDs.NON);
            String outputFileName = selectedItem + ".zip";
            // Copying throws, and is only logged, if the target zip already exists.
            String destination_file = Path.GetDirectoryName(ConfigurationManager.AppSettings["VolatilityPath"]) + @"\volatility\plugins\overlays\mac\" + outputFileName;
            String source_file = ConfigurationManager.AppSettings["MacVolatilityProfileStorage"] + "\\" + outputFileName;
            CopyVolatilityFiles(source_file, destination_file);
        }

        public String GetProfile(String zipFile, VolatilityType volType) {
            String type = volType.ToString();
            String volatilityDirectory = Path.GetDirectoryName(ConfigurationManager.AppSettings["VolatilityPath"]);
            String destinationFile = volType.Equals(VolatilityType.Linux) ? volatilityDirectory + @"\volatility\plugins\overlays\linux\" + Path.GetFileName(zipFile) : volatilityDirectory + @"\volatility\plugins\overlays\mac\" + Path.GetFileName(zipFile);
            String filename = Path.GetFileName(zipFile);
            // The zip is copied into the overlays directory before any check below, so the copy
            // stays even when null is returned.
            CopyVolatilityFiles(zipFile, destinationFile);

            Log(String.Format("Destination: {0}, Source: {1}.", destinationFile, zipFile), EventIDs.RUNVOLATILITY);
            String storagePath = ConfigurationManager.AppSettings[type + "VolatilityProfileStorage"];
            // The storage path is only tested for existence. The file search uses the zip's own
            // folder.
            if(!Directory.Exists(storagePath)) {
                Error(storagePath + " Does not exist", EventIDs.ERROR);
                return null;
            }
            var folder = new DirectoryInfo(Path.GetDirectoryName(zipFile));

            FileInfo[] fileInfos = folder.GetFiles(filename, SearchOption.AllDirectories);
            String profileName = fileInfos.Length > 0 ? Path.GetFileNameWithoutExtension(fileInfos[0].Name) : "";
            String correctProfileName = "";
            try {
                if(fileInfos.Length < 1) {
                    Error("Could not find: " + zipFile, EventIDs.ERROR);
                    return null;
                }
                else if(fileInfos.Length > 1) {
                    Error(String.Format("More than one file named: {0} exists\nMake sure that there is only a single one", zipFile), EventIDs.ERROR);
                    foreach(var fileInfo in fileInfos) {
                        Error(String.Format("{0} found", fileInfo.FullName), EventIDs.ERROR);
                    }
                    return null;
                }
                // profileName goes into a cmd.exe line inside find's quotes, so cmd metacharacters
                // are refused.
                if(profileName.IndexOfAny(new Char[] { '"', '%', '&', '|', '<', '>', '^' }) >= 0) {
                    Error("Invalid profile name: " + profileName, EventIDs.ERROR);
                    return null;
                }

                // find without /i is case-sensitive, so the profile name must match the --info
                // listing exactly.
                var process = new Process {
                    StartInfo = new ProcessStartInfo {
                        FileName = @"C:\Windows\system32\cmd.exe", Arguments = String.Format("/c {0} {1} --info | find \"{2}\"", ConfigurationManager.AppSettings["PythonPath"], ConfigurationManager.AppSettings["VolatilityPath"], profileName), UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true
                    }
                };
                Log(String.Format("Running {0} {1}", process.StartInfo.FileName, process.StartInfo.Arguments), EventIDs.NON);
                Log(String.Format("args | {0}", process.StartInfo.Arguments), EventIDs.NON);

                process.Start();

                String output = process.StandardOutput.ReadToEnd();
                Log(String.Format("output | {0}", output), EventIDs.NON);
                String error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Output is treated as failed only when stderr has text and stdout is empty.
                // Stderr alone with some output still parses.
                if(!String.IsNullOrEmpty(error) && String.IsNullOrEmpty(output)) {
                    Error("Errors occurred while trying to get profiles", EventIDs.ERROR);
                    Log(String.Format("Output: {0}\nError: {1}", output, error), EventIDs.NON);
                    return null;
                }
                var sep = new Char[] { '-' };
                var trimchar = new Char[] { ' ' };
                using(StringReader reader = new StringReader(output)) {
                    string line;
                    do {
                        line = reader.ReadLine();
                        if(!String.IsNullOrEmpty(line)) {
                            // Keeps the text before the first '-' of the first non-empty line,
                            // without trailing spaces. For example, "Prof - desc" gives Prof. A
                            // name that contains '-' is cut at it.
                            correctProfileName = line.Split(sep, StringSplitOptions.RemoveEmptyEntries)[0].TrimEnd(trimchar);
                            break;
                        }

                    } while(line != null);
                }
                return correctProfileName;
            }
            catch(Exception ex) {
                Error(String.Format("Could not get the list of {0} profiles at: {1}\n{2}", type, storagePath, ex.Message), EventIDs.ERROR);
                // After an exception this returns "" or whatever name was already parsed, not
                // null.
                return correctProfileName;
            }
        }

        public String[] GetProfiles(String zipFile, VolatilityType volType) {
            String type = volType.ToString();
            String storagePath = ConfigurationManager.AppSettings[type + "VolatilityProfileStorage"];
            if(!Directory.Exists(storagePath)) {
                Error(storagePath + " Does not exist", EventIDs.ERROR);
                return null;
            }
            var folder = new DirectoryInfo(storagePath);
            // Here the search runs in the storage folder, unlike GetProfile.
            FileInfo[] fileInfos = folder.GetFiles(zipFile, SearchOption.AllDirectories);
            String profileName = fileInfos.Length > 0 ? Path.GetFileNameWithoutExtension(fileInfos[0].Name) : "";

            List<String> correctProfileName = new List<String>();
            try {
                if(fileInfos.Length < 1) {
                    Error("Could not find: " + zipFile, EventIDs.ERROR);
                    return null;
                }
                else if(fileInfos.Length > 1) {
                    Error(String.Format("More than one file named: {0} exists\nMake sure that there is only a single one", zipFile), EventIDs.ERROR);
                    foreach(var fileInfo in fileInfos) {
                        Error(String.Format("{0} found", fileInfo.FullName), EventIDs.ERROR);
                    }
                    return null;
                }
                if(profileName.IndexOfAny(new Char[] { '"', '%', '&', '|', '<', '>', '^' }) >= 0) {
                    Error("Invalid profile name: " + profileName, EventIDs.ERROR);
                    return null;
                }

                var process = new Process {
                    StartInfo = new ProcessStartInfo {
                        FileName = @"C:\Windows\system32\cmd.exe", Arguments = String.Format("/c {0} {1} --info | find \"{2}\"", ConfigurationManager.AppSettings["PythonPath"], ConfigurationManager.AppSettings["VolatilityPath"], profileName), UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true
                    }
                };
                Log(String.Format("Running {0} {1}", process.StartInfo.FileName, process.StartInfo.Arguments), EventIDs.NON);

                process.Start();

                String output = process.StandardOutput.ReadToEnd();
                String error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if(!String.IsNullOrEmpty(error) && String.IsNullOrEmpty(output)) {
                    Error("Errors occurred while trying to get profiles", EventIDs.ERROR);
                    Log(String.Format("Output: {0}\nError: {1}", output, error), EventIDs.NON);
                    return null;
                }
                var sep = new Char[] { '-' };
                var trimchar = new Char[] { ' ' };
                using(StringReader reader = new StringReader(output)) {
                    string line;
                    do {
                        line = reader.ReadLine();
                        if(!String.IsNullOrEmpty(line)) {
                            var cleanName = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                            correctProfileName.Add(cleanName[0].TrimEnd(trimchar));
                            // The loop stops at the first non-empty line, so the array holds at
                            // most one name.
                            break;
                        }

                    } while(line != null);
                }

            }
            catch(Exception ex) {
                Error(String.Format("Could not get the list of {0} profiles at: {1}\n{2}", type, storagePath, ex.Message), EventIDs.ERROR);
            }
            // Validation failures return null, while an exception returns an empty or partial
            // array.
            return correctProfileName.ToArray();
        }
        /* Copy volatility profile from LinuxVolatilityProfileStorage to the Volatility linux overlays directory */
        public void CreateLinuxVolatilityFiles(String selectedItem) {
            Log(String.Format("CreateLinuxVolatilityFiles({0})", selectedItem), EventIDs.NON);
            String outputFileName = selectedItem + ".zip";
            String destination_file = Path.GetDirectoryName(ConfigurationManager.AppSettings["VolatilityPath"]) + @"\volatility\plugins\overlays\linux\" + outputFileName;
            String source_file = ConfigurationManager.AppSettings["LinuxVolatilityProfileStorage"] + "\\" + outputFileName;
            CopyVolatilityFiles(source_file, destination_file);
        }

        private void CopyVolatilityFiles(String source, String target) {
            try {
                // No overwrite: an existing target throws, and the exception is logged rather than
                // rethrown.
                File.Copy(source, target);
                Log(String.Format("Copied file {0} to {1}", source, target), EventIDs.NON);
            }
            catch(Exception ex) {
                Error(ex.Message, EventIDs.ERROR);
            }
        }

        public String[] GetRegRipperProfiles() {
            try {
                // get list of files without extension in plugins directory
                String[] files = Directory.GetFiles(ConfigurationManager.AppSettings["RegRipperPluginDir"], "*", SearchOption.TopDirectoryOnly);

                var profiles = new List<String>();
                // The array always starts with an empty entry, followed by full paths of files
                // with no '.' in their names.
                profiles.Add("");
                foreach(String file in files) {
                    if(!Path.GetFileName(file).Contains(".")) {
                        profiles.Add(file);
                    }
                }
                return profiles.ToArray();
            }
            catch(Exception ex) {
                Error(ex.Message, EventIDs.ERROR);
                return null;
            }
        }

        public String[] GetProfileStorage(VolatilityType volType) {
            String type = volType.ToString();
            var profileList = new List<String>();
            String storagePath = ConfigurationManager.AppSettings[type + "VolatilityProfileStorage"];
            if(Directory.Exists(storagePath)) {
                var folder = new DirectoryInfo(storagePath);
                // "*zip" also matches names that end in zip without a dot. Full paths are
                // returned, and a missing folder gives an empty array.
                FileInfo[] fileInfos = folder.GetFiles("*zip", SearchOption.AllDirectories);
                foreach(var fileInfo in fileInfos) {
                    folder = fileInfo.Directory;
                    profileList.Add(folder.FullName + "\\" + fileInfo.Name);
                }
            }
            else {
                Log("Directory " + storagePath + " does not exists", EventIDs.ERROR);
            }
            return profileList.ToArray();
        }

        public String[] GetRegRipperPlugins() {
            try {
                // get list of .pl plugins in plugins directory
                String[] files = Directory.GetFiles(ConfigurationManager.AppSettings["RegRipperPluginDir"], "*.pl", SearchOption.TopDirectoryOnly);

                var profiles = new List<String>();
                // Like GetRegRipperProfiles, the result starts with an empty entry, followed by
                // full paths of the .pl files.
                profiles.Add("");
                profiles.AddRange(files);
                return profiles.ToArray();
            }
            catch(Exception ex) {
                Error(ex.Message, EventIDs.ERROR);
                return null;
            }
        }
    }
}
