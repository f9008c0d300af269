using System;

namespace ResponseToolkitLib
{
    /// <summary>
    /// The names of the modules that use the job history file.
    /// 
    /// This exists to allow serialization (enumeration) to parse module
    /// specific job information.
    /// </summary>
    [Flags]
    public enum ModuleNames
    {
        /// <summary>
        /// Values run consecutively from 0 rather than as single bits. New modules should go at the
        /// end so existing members keep their numbers.
        /// </summary>
        Volatility = 0,
        RegRipper = 1,
        MFTParser = 2,
        UsnJrnlParser = 3,
        PrefetchParser = 4,
        FindTmpExecutables = 5,
        MWDRegistry = 6,
        PDFAnalysis = 7,
        Strings = 8,
        Keywords = 9,
        MD5 = 10,
        SsDeep = 11,
        PowerShell = 12,
        JDGUI = 13,
        RamDump = 14,
        MalwareFiles = 15,
        DiskCapture = 16,
        BlacklistPathsMalwareExtensions = 17,
        MalwareEntropyDateRange = 18,
        Log2Timeline = 19,
        Psort = 20,
        OSTPSTTimeline = 21
        
    }
}
