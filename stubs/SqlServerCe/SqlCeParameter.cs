// Stands in for System.Data.SqlServerCe.SqlCeParameter (SQL Server Compact): a name and value that
// SqlCeCommand hands to SQLite.

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A named value for a command's SQL.
    /// </summary>
    public class SqlCeParameter
    {
        internal readonly string msName;
        internal readonly object moValue;

        /// <summary>A parameter named as in the SQL (e.g. "@TableName").</summary>
        public SqlCeParameter(string tsName, object toValue)
        {
            msName = tsName;
            moValue = toValue;
        }
    }
}
