/*
 * Defines a WCF service contract through which clients report errors, warnings, log lines, user
 * activity and login results, dispatch trigger requests to analysis modules, query and create
 * Volatility and RegRipper profiles and plugins, and kill, poll or clean up work by Guid. The
 * enums beside it type the event, module and platform arguments these operations take.
 */
using ResponseToolkitLib;
using System;
using System.ServiceModel;

namespace VeldaNex
{
    /// <summary>
    /// Tags the messages passed to Error, Warning and Log; NON is 0, so it is the default value of
    /// an unset EventIDs.
    /// </summary>
    public enum EventIDs
    {
        NON = 0,
        ERROR = 1,
        RUNENCASE = 2,
        RUNVOLATILITY = 3
    };

    [ServiceContract()]
    public interface IModuleControlService
    {
        [OperationContract]
        void Error(string text, EventIDs eventId);
        [OperationContract]
        void Warning(string text, EventIDs eventId);
        [OperationContract]
        void Log(string text, EventIDs eventId);

        [OperationContract]
        void Activity(string moduleName, string userName, string cmdLine);

        [OperationContract]
        void Login(string results);

        [OperationContract]
        bool ModuleDelegate(TriggerRequest request, Modules Module);

        [OperationContract]
        bool OpenVolatility(VolatilityPlugin plugin);
        [OperationContract]
        String[] GetRegRipperPlugins();
        [OperationContract]
        String[] GetRegRipperProfiles();
        [OperationContract]
        String[] GetProfileStorage(VolatilityType volType);
        [OperationContract]
        void CreateLinuxVolatilityFiles(String selectedItem);
        [OperationContract]
        void CreateMacVolatilityFiles(String selectedItem);
        [OperationContract]
        String[] GetProfiles(String folder, VolatilityType volType);
        [OperationContract]
        String GetProfile(String folder, VolatilityType volType);

        /// <summary>
        /// KillProcess and GetStatus both identify their target by the same Guid.
        /// </summary>
        [OperationContract]
        bool KillProcess(Guid guid);
        [OperationContract]
        String GetStatus(Guid guid, String ipAddress, String evidenceRootPath);
        /// <summary>
        /// Unlike the profile operations, this takes the Volatility platform as a string rather
        /// than a VolatilityType.
        /// </summary>
        [OperationContract]
        String DeleteFile(String location, String volatilityType);
        [OperationContract]
        void DeleteProfiles();
    }

    public enum Modules { ENCASE, STRINGS, PDFANALYSIS, PDFID, REGRIPPER, VOLATILITY, USNJRNL, LOG2TIMELINE, PSORT, OSTPSTTIMELINE };
    /// <summary>
    /// Selects the platform for profile storage and profile lookups.
    /// </summary>
    public enum VolatilityType { Windows, Linux, Mac };
}
