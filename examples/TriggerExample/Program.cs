using ResponseToolkitLib;
using System;
using System.IO;

namespace TriggerExample {

    /// <summary>
    /// What a trigger tool does with the library: its command line becomes a TriggerRequest, the request a
    /// TriggerJob with the current folder as evidence root, and the job is recorded in jobhistory.xml.
    /// </summary>
    class Program {
        static int Main(String[] args) {
            TriggerRequest request = TriggerRequestFactory.CreateRequest("TriggerExample.exe", args);
            if(request == null) {
                return 1;
            }
            TriggerJob job = TriggerRequestFactory.CreateJob(Environment.CurrentDirectory, request, "Strings");
            TriggerRequestFactory.RecordJobInfo(job);
            Console.WriteLine("Job {0} recorded in {1}", job.GUID, Path.Combine(Path.GetDirectoryName(typeof(TriggerRequestFactory).Assembly.Location), "jobhistory.xml"));
            return 0;
        }
    }
}
