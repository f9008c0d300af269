using System;

namespace ResponseToolkitLib
{
    /// <summary>
    /// The jobs status. This value is recorded in the
    /// jobhistory.xml file for use by watchers.
    /// </summary>
    [Flags]
    public enum EITTJobStatus
    {
        /// <summary>
        /// Each value is a separate bit, so statuses can be combined; Completed | Partial is 36.
        /// </summary>
        New = 1,
        InProgress = 2,
        Completed = 4,
        Incomplete = 8,
        Error = 16,
        Partial = 32,
        ConnectFailed = 64,
        Cancelled = 128,
        Killed = 256

    }
}
