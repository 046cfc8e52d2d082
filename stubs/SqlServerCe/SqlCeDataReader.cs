// Stands in for System.Data.SqlServerCe.SqlCeDataReader (SQL Server Compact): reads SQLite rows.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Reads the rows of a statement forward only.
    /// </summary>
    public class SqlCeDataReader
    {
        /// <summary>
        /// This reader is not IDisposable, unlike the SQL Server Compact one, so only Close ends
        /// it.
        /// </summary>
        private readonly SqliteDataReader moReader;

        internal SqlCeDataReader(SqliteDataReader toReader) { moReader = toReader; }

        /// <summary>Moves to the next row; false when there is none.</summary>
        public bool Read() { return moReader.Read(); }

        /// <summary>The number of columns.</summary>
        public int FieldCount { get { return moReader.FieldCount; } }

        /// <summary>The name of a column.</summary>
        public string GetName(int tnIndex) { return moReader.GetName(tnIndex); }

        /// <summary>The value of a column in the current row; DBNull for a database null.</summary>
        public object this[int tnIndex] { get { return moReader[tnIndex]; } }

        /// <summary>Closes the reader.</summary>
        public void Close() { moReader.Close(); }
    }
}
