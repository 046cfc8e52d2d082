// Stands in for System.Data.SqlServerCe.SqlCeEngine (SQL Server Compact): creates an empty SQLite
// database file.
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Creates database files.
    /// </summary>
    public class SqlCeEngine : IDisposable
    {
        private readonly string msFilePath;

        /// <summary>An engine for the file that the connection string names.</summary>
        public SqlCeEngine(string tsConnectionString) { msFilePath = SqlCeConnection.GetFilePath(tsConnectionString); }

        /// <summary>Creates the empty database file; it must not exist yet.</summary>
        public void CreateDatabase()
        {
            // Here an existing file gives IOException, while SQL Server Compact throws
            // SqlCeException.
            if (File.Exists(msFilePath)) throw new IOException("The database file already exists: " + msFilePath);
            SqliteConnection.CreateFile(msFilePath);
        }

        /// <summary>Nothing to release.</summary>
        public void Dispose() { }
    }
}
