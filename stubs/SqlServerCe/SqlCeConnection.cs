// Stands in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact): an SQLite connection
// through Mono.Data.Sqlite to the file that the connection string names.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to one database file.
    /// </summary>
    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection moConnection;

        /// <summary>
        /// Connects (once opened) to the file named by "Data Source"; the file must exist.
        /// </summary>
        public SqlCeConnection(string tsConnectionString)
        {
            moConnection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = GetFilePath(tsConnectionString), FailIfMissing = true }.ConnectionString);
        }

        /// <summary>
        /// The file that "Data Source" names. Surrounding spaces are dropped, as Windows drops them
        /// from file names (the callers write <c>Data Source = "&lt;file&gt; "</c>), and a Windows
        /// separator becomes this platform's one.
        /// </summary>
        internal static string GetFilePath(string tsConnectionString)
        {
            DbConnectionStringBuilder loBuilder = new DbConnectionStringBuilder { ConnectionString = tsConnectionString };
            return ((string)loBuilder["Data Source"]).Trim().Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>Opens the connection.</summary>
        public void Open() { moConnection.Open(); }

        /// <summary>Closes the connection.</summary>
        public void Close() { moConnection.Close(); }

        /// <summary>A new command on this connection.</summary>
        public SqlCeCommand CreateCommand() { return new SqlCeCommand(moConnection); }

        /// <summary>Closes and releases the connection.</summary>
        public void Dispose() { moConnection.Dispose(); }
    }
}
