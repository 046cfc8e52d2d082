// Stands in for System.Data.SqlServerCe.SqlCeDataAdapter (SQL Server Compact): fills a DataSet
// from SQLite.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Fills a DataSet with the rows of a select.
    /// </summary>
    public class SqlCeDataAdapter
    {
        /// <summary>A select on the given connection.</summary>
        public SqlCeDataAdapter(string tsSelectCommandText, SqlCeConnection toConnection)
        {
            SelectCommand = toConnection.CreateCommand();
            SelectCommand.CommandText = tsSelectCommandText;
        }

        /// <summary>The select and its parameters.</summary>
        public SqlCeCommand SelectCommand { get; private set; }

        /// <summary>Adds the select's rows to a table of that name in the DataSet.</summary>
        public int Fill(DataSet toDataSet, string tsTableName)
        {
            using (SqliteDataAdapter loAdapter = new SqliteDataAdapter(SelectCommand.Translated()))
                return loAdapter.Fill(toDataSet, tsTableName);
        }
    }
}
