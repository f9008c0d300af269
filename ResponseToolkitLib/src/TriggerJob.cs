using System;
using System.Collections.Generic;

namespace ResponseToolkitLib
{
    /// <summary>
    /// Defines the class for the trigger job.
    /// </summary>
    public class TriggerJob
    {
        /// <summary>
        /// The unique GUID for the job
        /// </summary>
        public Guid GUID { get; set; }
        /// <summary>
        /// The EventID associated with the job
        /// </summary>
        public string EventID { get; set; }
        /// <summary>
        /// The target IP to run the module on
        /// </summary>
        public string TargetIP { get; set; }
        /// <summary>
        /// The module to run
        /// </summary>
        public string Module { get; set; }
        /// <summary>
        /// The user that initiated the job
        /// </summary>
        public string User { get; set; }
        /// <summary>
        /// The timestamp this job was performed
        /// </summary>
        public string TimeStamp { get; set; }
        /// <summary>
        /// The Evidence RootDir
        /// </summary>
        public string EvidenceRootDir { get; set; }
        /// <summary>
        /// Flag indicating that there was an error running the job
        /// </summary>
        public bool HasError { get; set; }
        /// <summary>
        /// The error message if there was an error
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The status of the job
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Additional Job Settings
        /// </summary>
        public Dictionary<string, string> JobSettings { get; set; }
    }
}
