using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.IO;

namespace ResponseToolkitLib
{
    /// <summary>
    /// Data class to specify Volatility Job parameters
    /// </summary>
    [Serializable]
    public class VolatilityPlugin
    {
        /// <summary>
        /// The name of the specific plugin.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Flag indicating if this job is external 
        /// memory. Allows the user to use the Factory
        /// class to choose the path to use.
        /// </summary>
        public bool External { get; set; }

        /// <summary>
        /// The timestamp of the job run.
        /// </summary>
        public string TimeStamp { get; set; }

        /// <summary>
        /// The GUID for the job.
        /// </summary>
        public Guid GUID { get; set; }

        /// <summary>
        /// The associated target IP address of this job. This
        /// is not intended to specify a network based target.
        /// The VolatilityManager will always initiate from local.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// The associated EventId
        /// </summary>
        public string EventID { get; set; }

        /// <summary>
        /// Status is plain text; nothing here limits it to EITTJobStatus names.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// The user that initiated this job.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// The path to the Evidence Root Dir used in this job.
        /// </summary>
        public string EvidenceRootPath { get; set; }

        /// <summary>
        /// 
        /// The location of the raw memory file.
        /// This value is only set automatically from the Initialize
        /// method when using Factory Helper method for creating jobs.
        /// 
        /// You should not rely on this value or alter it. If you choose to do so you may create 
        /// operational and data issues.
        /// </summary>
        public FileInfo FileLocation { get; set; }

        /// <summary>
        /// The final arguments passed to the process object.
        /// 
        /// You should not rely on this value or alter it. If you choose to do so you may create 
        /// operational and data issues.
        /// </summary>
        public string FinalOptions { get; set; }

        /// <summary>
        /// The final command line used to start the plugin.
        /// 
        /// You should not rely on this value or alter it. If you choose to do so you may create 
        /// operational and data issues.
        /// </summary>
        public string FinalCommandLine { get; set; }

        /// <summary>
        /// The profile for a memory dump file.
        /// 
        /// You should not rely on this value or alter it. If you choose to do so you may create 
        /// operational and data issues.
        /// </summary>
        public string Profile { get; set; }

        /// <summary>
        /// The common options for the plugin.
        /// </summary>
        public Dictionary<string, string> CommonOptions { get; set; }

        /// <summary>
        /// The common switches for the plugin.
        /// </summary>
        public List<string> CommonSwitches { get; set; }

        /// <summary>
        /// Constructor method to create a default Volatility Plugin job object.
        /// 
        /// Instances of this class are intended to be configured during their lifetime and not before usage.
        /// Be advised to inspect the internal options during and after each run if you chose to reuse the instance.
        /// </summary>
        public VolatilityPlugin()
        {
            // Every constructor makes a new GUID, so two instances with the same plugin name are
            // still distinct jobs. This one leaves Name, CommonOptions and CommonSwitches null.
            this.GUID = System.Guid.NewGuid();
            this.User = WindowsIdentity.GetCurrent().Name;
            
        }

        /// <summary>
        /// Constructor method creates a Volatility Plugin instance using the supplied plugin name.
        /// 
        /// Instances of this class are intended to be configured during their lifetime and not before usage.
        /// Be advised to inspect the internal options during and after each run if you chose to reuse the instance.
        /// </summary>
        /// <param name="name"></param>
        public VolatilityPlugin(string name)
        {
            // CommonOptions and CommonSwitches stay null here, so code that adds options must
            // create them first.
            this.Name = name;
            this.GUID = System.Guid.NewGuid();
            this.User = WindowsIdentity.GetCurrent().Name;
            
        }

        /// <summary>
        /// Constructor method for Volatility Plugin job. 
        /// 
        /// Instances of this class are intended to be configured during their lifetime and not before usage.
        /// Be advised to inspect the internal options during and after each run if you chose to reuse the instance.
        ///</summary>
        /// <param name="commonOptions">The plugin options to add.</param>
        /// <param name="commonSwitches">The switches to use.</param>
        public VolatilityPlugin(string name, Dictionary<String, String> commonOptions, List<String> commonSwitches)
        {
            // Both collections are kept by reference, not copied. Later changes made by the caller
            // show up in this job, and null arguments are stored as null.
            this.Name = name;
            this.CommonOptions = commonOptions;
            this.CommonSwitches = commonSwitches;
            this.GUID = System.Guid.NewGuid();
            this.User = WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Explicit raw memory file constructor for Volatility Plugin job. Use this constructor
        /// to specify the raw memory file to be analyzed.
        /// 
        /// Instances of this class are intended to be configured during their lifetime and not before usage.
        /// Be advised to inspect the internal options during and after each run if you chose to reuse the instance.
        /// </summary>
        /// <param name="fileLocation">The raw memory file to be analyzed.</param>
        public VolatilityPlugin(String name, FileInfo fileLocation)
        {
            // Only this constructor starts CommonOptions as an empty dictionary; CommonSwitches is
            // still null. FileLocation is taken as given, and the file is not checked for
            // existence.
            this.Name = name;
            this.FileLocation = fileLocation;
            this.CommonOptions = new Dictionary<string, string>();
            this.GUID = System.Guid.NewGuid();
            this.User = WindowsIdentity.GetCurrent().Name;
        }
    }
}
