using System;
using System.ServiceModel;
using System.ServiceProcess;

namespace VeldaNex {

    /// <summary>
    /// The Windows service: hosts ModuleControlService over WCF, as configured in App.config.
    /// </summary>
    public class DaldeVikModuleService : ServiceBase {
        /// <summary>
        /// The service's name, and the event source it writes under.
        /// </summary>
        public static String sSource = "DaldeVikModuleService";
        /// <summary>
        /// The event log the source writes to.
        /// </summary>
        public static String sLog = "Application";

        private ServiceHost host;

        public DaldeVikModuleService() {
            ServiceName = sSource;
        }

        protected override void OnStart(String[] args) {
            host = new ServiceHost(typeof(ModuleControlService));
            host.Open();
        }

        protected override void OnStop() {
            host.Close();
        }
    }
}
