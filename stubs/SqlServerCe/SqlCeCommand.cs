// Stands in for System.Data.SqlServerCe.SqlCeCommand and SqlCeParameterCollection (SQL Server
// Compact): runs the SQL on SQLite, first rewriting the SQL Server Compact forms that SQLite lacks.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// An SQL statement on a connection.
    /// </summary>
    public class SqlCeCommand : IDisposable
    {
        private readonly SqliteConnection moConnection;
        private SqliteCommand moCommand;

        internal SqlCeCommand(SqliteConnection toConnection)
        {
            moConnection = toConnection;
            Parameters = new SqlCeParameterCollection();
        }

        /// <summary>The SQL in SQL Server Compact's dialect.</summary>
        public string CommandText { get; set; }

        /// <summary>The statement's parameters.</summary>
        public SqlCeParameterCollection Parameters { get; private set; }

        /// <summary>Runs the statement and returns its rows.</summary>
        public SqlCeDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }

        /// <summary>Runs the statement and returns its rows.</summary>
        public SqlCeDataReader ExecuteReader(CommandBehavior teBehavior) { return new SqlCeDataReader(Translated().ExecuteReader(teBehavior)); }

        /// <summary>Runs the statement and returns the number of rows changed.</summary>
        public int ExecuteNonQuery() { return Translated().ExecuteNonQuery(); }

        /// <summary>Releases the command.</summary>
        public void Dispose() { if (moCommand != null) moCommand.Dispose(); }

        /// <summary>
        /// A new SQLite command for each run, as SQL Server Compact lets a command run again while
        /// its last reader is still open. CommandText is rewritten: INFORMATION_SCHEMA.TABLES
        /// becomes the table list of sqlite_master (TABLE_NAME compared without case, as SQL Server
        /// Compact does), "Delete &lt;table&gt;" gets its FROM, and NEWID() becomes RANDOM().
        /// </summary>
        internal SqliteCommand Translated()
        {
            string lsSQL = Regex.Replace(CommandText, @"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT name COLLATE NOCASE AS TABLE_NAME FROM sqlite_master WHERE type = 'table')", RegexOptions.IgnoreCase);
            lsSQL = Regex.Replace(lsSQL, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", RegexOptions.IgnoreCase);
            moCommand = new SqliteCommand(Regex.Replace(lsSQL, @"\bNEWID\s*\(\s*\)", "RANDOM()", RegexOptions.IgnoreCase), moConnection);
            foreach (SqlCeParameter loParameter in Parameters.moParameters)
                moCommand.Parameters.Add(new SqliteParameter(loParameter.msName, loParameter.moValue));
            return moCommand;
        }
    }

    /// <summary>
    /// The parameters of a command.
    /// </summary>
    public class SqlCeParameterCollection
    {
        internal readonly List<SqlCeParameter> moParameters = new List<SqlCeParameter>();

        /// <summary>Removes all parameters.</summary>
        public void Clear() { moParameters.Clear(); }

        /// <summary>Adds a parameter.</summary>
        public SqlCeParameter Add(SqlCeParameter toParameter)
        {
            moParameters.Add(toParameter);
            return toParameter;
        }

        /// <summary>Adds a parameter with its name and value.</summary>
        public SqlCeParameter AddWithValue(string tsName, object toValue) { return Add(new SqlCeParameter(tsName, toValue)); }
    }
}
