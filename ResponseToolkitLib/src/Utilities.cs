/*
 * Turns command-line switches into a TriggerRequest, turns a request into a TriggerJob stamped
 * with a new GUID, the current Windows user and a UTC time, and appends job records to
 * jobhistory.xml beside the executing assembly. RecordJobInfo expands the job's TargetIP text
 * (comma lists, dash ranges, IPv6 or dotted IPv4) into one job element per address, using the
 * byte-reversal helpers to count through ranges. TriggerPathUtil then finds a job's output files
 * under EvidenceRootDir by matching the job GUID in file names. CreateJob needs a request whose IP
 * is already set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Principal;
using System.Xml;
using System.Reflection;
using System.Net;

namespace ResponseToolkitLib
{
    /// <summary>
    /// Class that creates TriggerRequests from command line arguments.
    /// </summary>
    public class TriggerRequestFactory
    {
        /// <summary>
        /// Creates the TriggerRequest object from command line arguments.
        /// </summary>
        /// <param name="executableName">Name of executable calling this method.</param>
        /// <param name="args">The Array of command line arguments.</param>
        /// <returns></returns>
        public static TriggerRequest CreateRequest(string executableName, String[] args)
        {
            // The constructor leaves ModuleArgumentList empty and IPList false; only the switches
            // matched below fill other fields, so a switch that is never given leaves its field
            // null or false.
            var request = new TriggerRequest();

            // Split the incoming args with "/" as the value detector
            for (int i = 0; i < args.Length; i++)
            {
                //New Element

                string sArgument = args[i];
                // sValue and sNextArgument start empty, so a switch in last place, or one followed
                // by another switch, is handled with an empty value.
                string sValue = "";
                string sNextArgument = "";

                //Next Element
                if (i < args.Length - 1)
                {
                    // Only a following argument that does not start with "/" is taken as the
                    // value, so a value can never itself begin with "/".
                    sNextArgument = args[i + 1];
                }

                //If it doesn't start with a switch, consume it as a value
                if (!sNextArgument.StartsWith("/"))
                {
                    // Consuming the value advances i, and the loop's own increment then lands on
                    // the next switch; for {"/case","X","/log","true"}, "X" is read at i=0 and the
                    // loop resumes at i=2. For a trailing switch the empty value is consumed and i
                    // moves past the end, which ends the loop.
                    sValue = sNextArgument;
                    i++;

                }

                //First Element

                if (sArgument == "/ip")
                {
                    // IPAddress.Parse throws FormatException for an empty or malformed value, and
                    // nothing here catches it, so the exception reaches the caller.
                    request.IP = IPAddress.Parse(sValue);
                }

                else if (sArgument == "/eventid")
                {
                    if (sValue == "")
                    {
                        // "(None)" stands in for a missing event ID, and CreateJob and
                        // RecordJobInfo copy it into the evidence path and eventId element.
                        request.EventID = "(None)";
                    }
                    else
                    {
                        request.EventID = sValue;
                    }
                }

                else if (sArgument == "/case")
                {
                    request.CaseName = sValue;
                }

                else if (sArgument == "/source")
                {
                    request.SourceName = sValue;
                }

                else if (sArgument == "/log")
                {
                    // Boolean.Parse accepts only "true" or "false" in any letter case; any other
                    // value, including an empty one, throws FormatException.
                    request.Log = Boolean.Parse(sValue);
                }
                else if (sArgument == "/enscript")
                {
                    request.EnScript = sValue;
                }
                else if (sArgument == "/fileref")
                {
                    request.FileRef = sValue;
                }
                else { DisplayUsage(executableName); return null; }
            }
            // Reached only when every argument matched a known switch; an unrecognised one prints
            // usage and returns null first, so callers must check for null. An empty args array
            // returns a request with default fields.
            return request;
        }
        private static void DisplayUsage(string executableName)
        {
            Console.WriteLine(string.Format("Usage: {0} /eventid <Event> /ip <IPAddress> /case <CaseName> /source <SourceName> /log <true/false> /enscript <Name of EnScript to run>", executableName));
        }



        /// <summary>
        /// Initializes a TriggerJob using the path and the argument string.
        /// </summary>
        /// <param name="path">The path to the EvidenceRootDir.</param>
        /// <param name="argList">The command line arguments for the job.</param>
        /// <param name="moduleName">The name of the module for the job.</param>
        /// <returns></returns>
        public static TriggerJob CreateJob(string path, TriggerRequest argList, string moduleName)
        {
            TriggerJob job = new TriggerJob();

            job.GUID = System.Guid.NewGuid();

            job.EventID = argList.EventID;

            // IP is dereferenced outside the try block, so a request built without /ip throws
            // NullReferenceException here instead of producing an error job.
            job.TargetIP = argList.IP.ToString();

            job.Module = moduleName;

            job.User = WindowsIdentity.GetCurrent().Name;

            DateTimeOffset dtOffset = System.DateTimeOffset.UtcNow;

            string yearMonthDayFormat = @"yyyy-MM-dd";

            string hourMinuteSecondFormat = @"HH-mm-ss";

            // Both parts come from the same UTC instant, and the time uses dashes, not colons, so
            // 14:05:09 UTC appears as "14-05-09" between the date, a "T" and the "GMT" suffix.
            job.TimeStamp = String.Format("{0}T{1}GMT", dtOffset.ToString(yearMonthDayFormat), dtOffset.ToString(hourMinuteSecondFormat));

            // The catch branch records the exception text, sets HasError and marks the job
            // Incomplete, so a failure still returns a job that can be written to the history.
            try
            {

                job.EvidenceRootDir = path;

                job.HasError = false;

                job.ErrorMessage = "";

                // The status is stored as the enum member's name, "InProgress", not its numeric
                // flag value.
                job.Status = EITTJobStatus.InProgress.ToString();

                return job;
            }
            catch (Exception ex)
            {
                job.HasError = true;

                job.ErrorMessage = ex.ToString();

                job.Status = EITTJobStatus.Incomplete.ToString();

                return job;
            }

        }

        /// <summary>
        /// Splits the dotted text on '.' and parses one octet; a missing octet throws
        /// IndexOutOfRangeException, and a non-numeric or over-255 octet makes Byte.Parse throw.
        /// </summary>
        private static byte GetIPByte(string ip, int byteNum)
        {
            char[] delimiters = { '.' };
            return Byte.Parse(ip.Split(delimiters)[byteNum]);
        }

        private static byte[] IPAddressToByteArray(string ip)
        {
            return new byte[] { GetIPByte(ip, 3), GetIPByte(ip, 2), GetIPByte(ip, 1), GetIPByte(ip, 0) };
        }

        private static List<IPAddress> GetAllIPsInRange(string IPRange)
        {
            string IpStart = IPRange.Substring(0, IPRange.IndexOf('-'));
            string IpEnd = IPRange.Substring(IPRange.IndexOf('-') + 1);
            //Convert both the IPs to integers
            long iipStart = BitConverter.ToUInt32(IPAddressToByteArray(IpStart), 0);
            long iipEnd = BitConverter.ToUInt32(IPAddressToByteArray(IpEnd), 0);
            List<IPAddress> returnResult = new List<IPAddress>();
            //Loop thru the entire Ip range
            for (long i = iipStart; i <= iipEnd; i++)
            {
                //Convert the I back to IP
                byte[] Bytes = BitConverter.GetBytes((uint)i);
                // GetBytes returns the little-endian bytes, so reversing them restores network
                // order for the IPAddress constructor.
                returnResult.Add(new IPAddress(new byte[] { Bytes[3], Bytes[2], Bytes[1], Bytes[0] }));
            }
            return returnResult;
        }

        /// <summary>
        /// Each comma-separated piece is either a dash range expanded by GetAllIPsInRange or a
        /// single dotted IPv4 address.
        /// </summary>
        private static List<IPAddress> GetIpAddresses(string IPAddresses)
        {
            List<IPAddress> returnResult = new List<IPAddress>();

            char[] delimiters = { ',' };

            foreach (var ipaddr in IPAddresses.Split(delimiters))
            {
                if (ipaddr.Contains("-"))
                {
                    returnResult.AddRange(GetAllIPsInRange(ipaddr));
                }
                else
                {
                    byte[] value = IPAddressToByteArray(ipaddr);
                    returnResult.Add(new IPAddress(new Byte[] { value[3], value[2], value[1], value[0] }));
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Records the supplied job to an XML file for later processing
        /// or for another process to perform additional actions on the 
        /// data collected.
        /// </summary>
        /// <param name="job">The TriggerJob to record</param>
        public static void RecordJobInfo(TriggerJob job)
        {
            // Dynamically determine the executing location to account for non-default installations
            string jobFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\jobhistory.xml";

            XmlDocument doc = new XmlDocument();

            // With no resolver, Load does not fetch external DTDs or entities referenced by the
            // history file.
            doc.XmlResolver = null;

            // A missing history file is first created holding an empty root element, so Load and
            // the later DocumentElement.AppendChild always find a root.
            if (File.Exists(jobFile))
            {
                doc.Load(jobFile);
            }
            else
            {
                File.Create(jobFile).Close();

                File.WriteAllText(jobFile, @"<root></root>");

                doc.Load(jobFile);
            }
            //get ip addresses
            List<IPAddress> IpAddressList = new List<IPAddress>();


            // The comma test comes first, so a mix such as "a-b,c" is split and each piece handled
            // by GetIpAddresses. Text with ':' is parsed as IPv6, and anything else must be dotted
            // IPv4.
            if (job.TargetIP.Contains(","))
            {
                foreach (var ip in job.TargetIP.Split(','))
                {
                    IpAddressList.AddRange(GetIpAddresses(ip));
                }
            }
            else if (job.TargetIP.Contains("-"))
            {
                IpAddressList.AddRange(GetAllIPsInRange(job.TargetIP));
            }
            else if (job.TargetIP.Contains(":"))
            {
                IpAddressList.Add(IPAddress.Parse(job.TargetIP));
            }
            else
            {
                byte[] value = IPAddressToByteArray(job.TargetIP);
                IpAddressList.Add(new IPAddress(new Byte[] { value[3], value[2], value[1], value[0] }));
            }


            // Every expanded address gets its own job element, and all of them share the same
            // GUID, timestamp, user, module and status.
            foreach (IPAddress ip in IpAddressList)
            {
                XmlNode jobNode = doc.CreateNode(XmlNodeType.Element, @"job", null);

                XmlNode jobStampNode = doc.CreateElement("timestamp");

                jobStampNode.InnerText = job.TimeStamp;

                XmlNode guidNode = doc.CreateElement("guid");

                guidNode.InnerText = job.GUID.ToString();

                XmlNode evidenceRootNode = doc.CreateElement("evidenceRootPath");

                evidenceRootNode.InnerText = job.EvidenceRootDir;

                XmlNode evidenceNode = doc.CreateElement("evidencePath");

                // evidencePath is the evidence root joined with the event ID, the same folder
                // TriggerPathUtil searches.
                evidenceNode.InnerText = job.EvidenceRootDir + @"\" + job.EventID;

                XmlNode targetIp = doc.CreateElement("targetIP");

                targetIp.InnerText = ip.ToString();

                XmlNode eventIdNode = doc.CreateElement("eventId");

                eventIdNode.InnerText = job.EventID;

                XmlNode moduleNode = doc.CreateElement("moduleName");

                moduleNode.InnerText = job.Module;

                XmlNode userNode = doc.CreateElement("user");

                userNode.InnerText = job.User;

                XmlNode jobStatus = doc.CreateElement("jobStatus");

                jobStatus.InnerText = job.Status;

                jobNode.AppendChild(jobStatus);

                jobNode.AppendChild(userNode);

                jobNode.AppendChild(jobStampNode);

                jobNode.AppendChild(evidenceRootNode);

                jobNode.AppendChild(evidenceNode);

                jobNode.AppendChild(targetIp);

                jobNode.AppendChild(eventIdNode);

                jobNode.AppendChild(moduleNode);

                jobNode.AppendChild(guidNode);

                doc.DocumentElement.AppendChild(jobNode);

            }
            // Save rewrites the whole file with the old entries plus the ones added above.
            doc.Save(jobFile);
        }

        /// <summary>
        /// Records the supplied Volatility Plugin job to an XML file for later processing
        /// or for another process to perform additional actions on the 
        /// data collected.
        /// </summary>
        /// <param name="vp">The VolatilityPlugin job to record</param>
        public static void RecordVolatilityInfo(VolatilityPlugin vp)
        {
            // Dynamically determine the executing location to account for non-default installations
            string jobFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\jobhistory.xml";

            XmlDocument doc = new XmlDocument();

            doc.XmlResolver = null;

            if (File.Exists(jobFile))
            {
                doc.Load(jobFile);
            }
            else
            {
                File.Create(jobFile).Close();

                File.WriteAllText(jobFile, @"<root></root>");

                doc.Load(jobFile);
            }

            XmlNode jobNode = doc.CreateNode(XmlNodeType.Element, @"job", null);

            XmlNode jobStampNode = doc.CreateElement("timestamp");

            jobStampNode.InnerText = vp.TimeStamp.ToString();

            XmlNode guidNode = doc.CreateElement("guid");

            guidNode.InnerText = vp.GUID.ToString();

            XmlNode evidenceRootNode = doc.CreateElement("evidenceRootPath");

            // evidenceRootPath is filled from the memory file's full path, not from
            // EvidenceRootPath, and a null FileLocation throws NullReferenceException here.
            evidenceRootNode.InnerText = vp.FileLocation.FullName;

            XmlNode evidenceNode = doc.CreateElement("evidencePath");

            if (vp.External)
            {
                // Drops the last path segment and appends ExternalMemoryDump, so "D:\Evidence\E1"
                // becomes "D:\Evidence\ExternalMemoryDump". A path with no backslash makes
                // LastIndexOf return -1, and Substring then throws ArgumentOutOfRangeException.
                evidenceNode.InnerText = vp.EvidenceRootPath.Substring(0, vp.EvidenceRootPath.LastIndexOf(@"\")) + @"\ExternalMemoryDump";
            }
            else
            {
                evidenceNode.InnerText = vp.EvidenceRootPath;
            }


            XmlNode targetIp = doc.CreateElement("targetIP");

            targetIp.InnerText = vp.IpAddress;

            XmlNode eventIdNode = doc.CreateElement("eventId");

            eventIdNode.InnerText = vp.EventID;

            XmlNode moduleNode = doc.CreateElement("moduleName");

            // Every plugin job is recorded under this fixed module text rather than the plugin's
            // Name.
            moduleNode.InnerText = @"Volatility - Plugin";

            XmlNode userNode = doc.CreateElement("user");

            userNode.InnerText = vp.User;

            XmlNode jobStatus = doc.CreateElement("jobStatus");

            jobStatus.InnerText = vp.Status;

            jobNode.AppendChild(jobStatus);

            jobNode.AppendChild(userNode);

            jobNode.AppendChild(jobStampNode);

            jobNode.AppendChild(evidenceRootNode);

            jobNode.AppendChild(evidenceNode);

            jobNode.AppendChild(targetIp);

            jobNode.AppendChild(eventIdNode);

            jobNode.AppendChild(moduleNode);

            jobNode.AppendChild(guidNode);

            doc.DocumentElement.AppendChild(jobNode);

            doc.Save(jobFile);
        }
    }

    /// <summary>
    /// Class to manage the data paths used in the toolkit and ECC
    /// </summary>
    class TriggerPathUtil
    {
        //Get a specific evidence file path from ecc folder hierarchy
        /// <param name="pathContains">specific string to identify the required file</param>
        /// <param name="fileExtension">the file extension of the file required</param>
        /// <param name="job">The Trigger job passed to the calling method</param>
        /// <returns></returns>
        private static string ParseEvidenceRootDir(TriggerJob job, string pathContains, string fileExtension)
        {
            // Searches EvidenceRootDir\EventID recursively for files whose names contain the job
            // GUID and that have the given extension. It returns the first whose full path
            // contains pathContains, or "" when nothing matches or the search throws, for example
            // on a missing folder. GetFiles does not promise an order, so "first" depends on the
            // file system.
            try
            {
                var files = Directory.GetFiles(job.EvidenceRootDir + @"\" + job.EventID,
                "*" + job.GUID.ToString() + "*." + fileExtension, System.IO.SearchOption.AllDirectories);

                if (files.GetLength(0) < 1)
                {
                    return "";
                }
                else
                {
                    foreach (string s in files)
                    {
                        if (s.Contains(pathContains))
                        {
                            return s;
                        }
                    }
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Method to get the LEF path
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static string GetEvidenceLefPath(TriggerJob job)
        {
            try
            {
                // Unlike the other lookups, this searches the whole evidence root, not just the
                // event folder, for names starting with the GUID. It returns a path only when
                // exactly one file matches; zero or several matches give "".
                var value = Directory.GetFiles(job.EvidenceRootDir, (job.GUID + "*.Lx01"), System.IO.SearchOption.AllDirectories);

                if (value.GetLength(0) != 1)
                {
                    return "";
                }
                else
                {
                    return value[0];
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Method to get an IP-matching START log
        /// </summary>
        /// <param name="job"></param>
        /// <param name="IP"></param>
        /// <returns></returns>
        public static string GetEvidencePathIP(TriggerJob job, string IP)
        {
            try
            {
                var files = Directory.GetFiles(job.EvidenceRootDir + @"\" + job.EventID, 
                    "*" + job.GUID.ToString() + "*" + ".log", System.IO.SearchOption.AllDirectories);

                if (files.GetLength(0) < 1)
                {
                    return "";
                }
                else
                {
                    foreach (string s in files)
                    {
                        if (s.Contains(IP))
                        {
                            return s;
                        }
                    }
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Gets the log directory for the tool being executed.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static string GetToolLogDirectory(TriggerJob job)
        {
            try
            {
                // Returns the folder of the first matching log file, which relies on GetFiles'
                // unspecified order when there are several.
                var value = Directory.GetFiles(job.EvidenceRootDir + @"\" + job.EventID, "*" + job.GUID.ToString() + "*.log", System.IO.SearchOption.AllDirectories);

                if (value.GetLength(0) < 1)
                {
                    return "";
                }
                else
                {
                    return Path.GetDirectoryName(value[0]);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }


    }
}
