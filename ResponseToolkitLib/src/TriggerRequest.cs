using System;
using System.Collections.Generic;
using System.Net;

namespace ResponseToolkitLib
{
    /// <summary>
    /// Defines the class for the trigger job request.
    /// </summary>
    public class TriggerRequest
    {
        public bool IPList {get; set; }
        /// <summary>
        /// The ID for the job
        /// </summary>
        public Guid GUID { get; set; }
        //other members current active user
        /// <summary>
        /// The user name performing the job
        /// </summary>
        public string userName { get; set; }
        //the selected module
        /// <summary>
        /// The name of the module to run
        /// </summary>
        public string moduleName { get; set; }
        //ip string
        public string IPString { get; set; }
        //the event id
        /// <summary>
        /// The EventID associated with the job
        /// </summary>
        public string EventID { get; set; }

        /// <summary>
        /// The name of the case to use
        /// </summary>
        public string CaseName { get; set; }

        /// <summary>
        /// The Name of the Source Drive, also used for Folder Path
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// The System.Net.IPAddress to use for the job
        /// </summary>
        public IPAddress IP { get; set; }

        /// <summary>
        /// Flag indicating whether the job should be logged
        /// </summary>
        public bool Log { get; set; }

        /// <summary>
        /// The name of an EnScript to run
        /// </summary>
        public string EnScript { get; set; }

        /// <summary>
        /// Additional Arguments for the Module
        /// </summary>
        public Dictionary<string, string> ModuleArgumentList { get; set; }

        /// <summary>
        /// The FileRef to use for the job.
        /// </summary>
        public string FileRef { get; set; }

        /// <summary>
        /// Only ModuleArgumentList and IPList are set. GUID is not generated here, and IP and all
        /// string members stay null until the caller assigns them.
        /// </summary>
        public TriggerRequest()
        {
            // Starting with an empty dictionary lets callers add module arguments without a null
            // check.
            ModuleArgumentList = new Dictionary<string, string>();
            // Assigning false matches the bool default, so removing it changes nothing.
            IPList = false;
        }
    }


}
