using System;
using System.IO;

namespace ResponseToolkitLib
{
    /// <summary>
    /// Defines the class for TriggerSQLAction.
    /// </summary>
    public class TriggerSQLAction
    {
        private string _sSQLServerName;
        private string _sCaseName;
        private string _sGlobalDbName;
        private string _sPathToTools;

        #region Constructors

        /// <summary>
        /// Create a new TriggerSQLAction object.
        /// </summary>
        /// <param name="sCaseName"> Name of the case.</param>
        /// <param name="sSQLServer">SQL Server Instance Name.</param>
        /// <param name="sGlobalDbName">Global Database name.</param>
        /// <param name="sPathToTools">Path to Tools.</param>
        public TriggerSQLAction(string sCaseName, string sSQLServer, string sGlobalDbName, string sPathToTools)
        {
            this._sCaseName = sCaseName;

            this._sSQLServerName = sSQLServer;

            this._sGlobalDbName = sGlobalDbName;

            this._sPathToTools = sPathToTools;
        }

        #endregion

        #region Methods

        /// <summary> Create Case Database SQL String.</summary>
        /// <returns>SQL Statements.</returns>
        public string CreateCaseDatabaseSQLString()
        {
            string databaseName = EscapeArgument(EscapeIdentifier(_sCaseName));

            return @"SQLCMD -E -S " + _sSQLServerName + " -Q \"" +
                "CREATE DATABASE [" + databaseName + "];" +
                "ALTER AUTHORIZATION ON DATABASE::[" + databaseName + "] to [sa];\"";
        }

        /// <summary> Create Case Tables SQL String.</summary>
        /// <returns>SQL Statements.</returns>
        public string CreateCaseTablesSQLString()
        {
            Guid newGuid = Guid.NewGuid();

            Guid newCaseGuid = Guid.NewGuid();

            string caseName = EscapeArgument(_sCaseName);

            return @"SQLCMD -E -S " + _sSQLServerName + " -e -b -i \"" + _sPathToTools + "\\EnDatabase.sql\" -o \"" + _sPathToTools + @"\" + caseName.Replace('\\', '_').Replace('/', '_') + ".log" + "\" -v " +
                @"IsGlobal=" + "\"0\" DatabaseName=" + "\"" + caseName + "\" " +
                @"internal=" + "\"Provider=SQLOLEDB.1;MultipleActiveResultSets=True;Persist Security Info=False;Data Source=" + _sSQLServerName + ";Integrated Security=SSPI" + "\" " +
                @"conversationTimeout=" + "\"3600\" GlobalDB=" + "\"" + _sGlobalDbName + "\" CaseName=" + "\"" + caseName + "\" " +
                @"CaseGuid=" + "\"" + newCaseGuid + "\" " +
                @"CertFileName=" + "\"" + caseName + "_" + newGuid + "\" " +
                @"Major=" + "\"4\" Minor=" + "\"4" + "\" subminor=" + "\"" + "1" + "\" build=" + "\"" + "0" + "\" " +
                @"ParentFolder=" + "\"" + "1" + "\" " +
                @"Name=" + "\"ECC Case DB\" " +
                @"IsReserved=" + "\"0" + "\" " +
                @"Signature=" + "\"<SIGNATURE>" + "\" " +
                @"KeySource=" + "\"<KEY_SOURCE>" + "\" " +
                @"masterkey=" + "\"<MASTER_KEY>" + "\"";
        }

        private static string EscapeIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        // A quote inside a quoted argument is doubled, which keeps both SQLCMD and the command shell inside the quotes.
        private static string EscapeArgument(string value)
        {
            return value == null ? null : value.Replace("\"", "\"\"");
        }

        #endregion
    }
}
