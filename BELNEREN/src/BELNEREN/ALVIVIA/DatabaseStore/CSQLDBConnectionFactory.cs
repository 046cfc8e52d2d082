using System.Collections.Generic;
using System.IO;
using System.Data.SqlServerCe;

namespace BELNEREN.ALVIVIA.DatabaseStore
{
    /// <summary>
    /// Hands out one open SqlCeConnection per thread and database file path. Connections are cached
    /// for the life of the process and never closed or removed here.
    /// </summary>
    public class CSQLDBConnectionFactory
    {
        /// <summary>
        /// Schema callback. It gets the open connection to a database file this factory has just
        /// created, and it runs while the factory lock is held.
        /// </summary>
        public delegate void DBObjectCreateStatements(SqlCeConnection toConn);

        /// <summary>
        /// One SqlCeConnection per thread per database
        /// </summary>
        private Dictionary<int, Dictionary<string, SqlCeConnection>> moConnections;

        /// <summary>
        /// Private constructor used to implement Singleton Pattern.
        /// </summary>
        private CSQLDBConnectionFactory()
        {
            // The outer key is a thread hash code. The inner key is the file path exactly as the
            // caller passed it, so two spellings of one path give two connections.
            moConnections = new Dictionary<int, Dictionary<string, SqlCeConnection>>();
        }

        /// <summary>
        /// Singleton Pattern.
        /// </summary>
        public static readonly CSQLDBConnectionFactory GetInstance = new CSQLDBConnectionFactory();

        /// <returns>A valid SqlCeConnection object.  If the file doesn't exist yet, the database file is created.  
        /// The connection object is in an open state.</returns>
        public SqlCeConnection GetOpenSqlCeConnection(string tsDBFilePath, DBObjectCreateStatements tdCreateStatementDelegate)
        {
            // One lock serialises every caller, so file creation and the schema delegate cannot
            // run twice for the same file.
            lock (GetInstance)
            {
                // The outer key is the current thread's hash code, so a thread only ever gets back
                // connections it opened itself.
                if (!moConnections.ContainsKey(System.Threading.Thread.CurrentThread.GetHashCode()))
                {
                    moConnections[System.Threading.Thread.CurrentThread.GetHashCode()] = new Dictionary<string, SqlCeConnection>();
                }

                if (!moConnections[System.Threading.Thread.CurrentThread.GetHashCode()].ContainsKey(tsDBFilePath))
                {

                    // If file doesn't exist already, create it.
                    SqlCeConnection loSqlCeConnection = null;
                    if (!File.Exists(tsDBFilePath))
                    {
                        using (SqlCeEngine engine = new SqlCeEngine("Data Source = \"" + tsDBFilePath + " \""))
                        {
                            // CreateDatabase sits outside the try, so the file is deleted only
                            // when opening the connection or the schema delegate fails after the
                            // file exists.
                            engine.CreateDatabase();
                            try
                            {
                                loSqlCeConnection = new SqlCeConnection("Data Source = \"" + tsDBFilePath + " \"");
                                loSqlCeConnection.Open();
                                // The schema delegate runs only when this call created the file. An
                                // existing file is opened as it is.
                                if (tdCreateStatementDelegate != null) tdCreateStatementDelegate(loSqlCeConnection);
                            }
                            catch
                            {
                                // The connection is not cached, and the file goes with it, so the next call
                                // creates it again and runs the schema delegate once more.
                                if (loSqlCeConnection != null) loSqlCeConnection.Dispose();
                                File.Delete(tsDBFilePath);
                                throw;
                            }
                        }
                    }
                    else
                    {
                        loSqlCeConnection = new SqlCeConnection("Data Source = \"" + tsDBFilePath + " \"");
                        loSqlCeConnection.Open();
                    }

                    // The connection is cached only after a successful open, so a failed call
                    // leaves no entry and the next call tries again.
                    moConnections[System.Threading.Thread.CurrentThread.GetHashCode()][tsDBFilePath] = loSqlCeConnection;
                }

                // Later calls from the same thread for the same path get this same connection, and
                // their schema delegate is never called.
                return moConnections[System.Threading.Thread.CurrentThread.GetHashCode()][tsDBFilePath];
            }
        }
    }
}
