using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;

namespace BELNEREN.ALVIVIA.Query
{
	/// <summary>
	/// Table filler of an OCQuery: sends the query request through the query communicator, reads
	/// the response records that carry the request's RequestId up to the end of the results, and
	/// keeps them as rows where the DataStorageType of the query section says: in the DataTable of
	/// the query, or in the results table of the SQL Server Compact file.
	/// </summary>
	/// <remarks>
	/// A response is a token record whose tokens are named after the columns of the results table.
	/// A response that holds no token beyond the four header fields (QueueFrom, QueueTo, Command,
	/// RequestId) ends the results; the test communicator gives such a record at the end of its
	/// receive file.
	/// </remarks>
	internal class OCPopulateQueryResponse
	{
		#region Data Members

		/// <summary>
		/// Number of header fields of a token record; a response with no more tokens than these ends
		/// the results.
		/// </summary>
		private const int mnTOKEN_HEADER_FIELD_COUNT = 4;

		/// <summary>
		/// Holds the results in memory (DataTable and RowCountDriven storage); null for SQLTable.
		/// </summary>
		private DataTable moDataTable;

		/// <summary>
		/// Name of the results table in the database file.
		/// </summary>
		private string msTableName;

		/// <summary>
		/// Connection string of the database file.
		/// </summary>
		private string msSQLDBConnectionString;

		/// <summary>
		/// The node ini that holds the query section.
		/// </summary>
		private CINIAccessor moNodeIniFile;

		/// <summary>
		/// Name of the query section in the node ini.
		/// </summary>
		private string msQuerySectionName;

		/// <summary>
		/// DataStorageType of the query section, read when this object is built, as OCQuery reads it.
		/// </summary>
		private string msDataStorageType;

		/// <summary>
		/// Sends the requests and receives the responses.
		/// </summary>
		private IOCQueryCommunicator moQueryCommunicator;

		/// <summary>
		/// Called with no arguments while the responses are read and stored.
		/// </summary>
		private Delegate mdKickWatchDogtimerDelegate;

		#endregion

		#region Constructors

		/// <summary>
		/// Builds the table filler of a query.
		/// </summary>
		/// <param name="toDataTable">The in-memory results table; null for SQLTable storage.</param>
		/// <param name="tsTableName">Name of the results table in the database file.</param>
		/// <param name="tsSQLDBConnectionString">Connection string of the database file.</param>
		/// <param name="tsNodePath">Folder of the node ini; the filler needs no file of its own there.</param>
		/// <param name="toNodeIniFile">The node ini that holds the query section.</param>
		/// <param name="tsQuerySectionName">Name of the query section.</param>
		/// <param name="toQueryCommunicator">Sends the requests and receives the responses.</param>
		/// <param name="tdKickWatchDogtimerDelegate">Watchdog delegate, called with no arguments.</param>
		public OCPopulateQueryResponse(DataTable toDataTable, string tsTableName, string tsSQLDBConnectionString, string tsNodePath, CINIAccessor toNodeIniFile, string tsQuerySectionName, IOCQueryCommunicator toQueryCommunicator, Delegate tdKickWatchDogtimerDelegate)
		{
			moDataTable = toDataTable;
			msTableName = tsTableName;
			msSQLDBConnectionString = tsSQLDBConnectionString;
			moNodeIniFile = toNodeIniFile;
			msQuerySectionName = tsQuerySectionName;
			// DataStorageType is read once here, so a change to it in the ini takes effect only
			// for a new object.
			msDataStorageType = moNodeIniFile.GetKeyValue(msQuerySectionName, "DataStorageType");
			moQueryCommunicator = toQueryCommunicator;
			mdKickWatchDogtimerDelegate = tdKickWatchDogtimerDelegate;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Runs the query request and replaces the stored results with the response rows.
		/// </summary>
		/// <param name="teDataLocation">
		/// Set to where the rows now are once they are all stored; left as it was when the query
		/// fails, so the earlier results stay in use.
		/// </param>
		/// <param name="toQueryRequest">The request record, a token record with its RequestId.</param>
		/// <remarks>
		/// RowCountDriven storage keeps up to MaxDataTableRows rows (key of the query section) in
		/// the DataTable and more rows in the SQL table.
		/// </remarks>
		public void FillTable(ref OCQuery.eDataResultLocation teDataLocation, CRecord toQueryRequest)
		{
			// All responses are read before any stored rows are touched. A failed or timed out
			// query leaves the earlier results and teDataLocation as they were.
			List<CRecord> loResponses = retrieveQueryResponses(toQueryRequest);

			string lsDataStorageType = msDataStorageType;
			if (lsDataStorageType == "RowCountDriven")
			{
				// A count equal to MaxDataTableRows still goes to the DataTable. With 100, 100
				// rows stay in memory and 101 go to the SQL table. A value that is not a whole
				// number makes int.Parse throw.
				if (loResponses.Count > int.Parse(moNodeIniFile.GetKeyValue(msQuerySectionName, "MaxDataTableRows")))
					lsDataStorageType = "SQLTable";
				else
					lsDataStorageType = "DataTable";
			}

			// A storage type other than these two leaves both the stored rows and teDataLocation
			// unchanged.
			switch (lsDataStorageType)
			{
				case "DataTable":
					fillDataTable(loResponses);
					teDataLocation = OCQuery.eDataResultLocation.DataTable;
					break;
				case "SQLTable":
					fillSQLTable(loResponses);
					teDataLocation = OCQuery.eDataResultLocation.SQLTable;
					break;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Waits for earlier requests as the communicator does, sends the request, and reads the
		/// responses until the end of the results. Responses with another RequestId are passed
		/// over. The communicator is cleaned up once the request has been sent, also on error.
		/// </summary>
		private List<CRecord> retrieveQueryResponses(CRecord toQueryRequest)
		{
			List<CRecord> loResponses = new List<CRecord>();
			// Both sides of the RequestId match are trimmed, so surrounding spaces do not affect
			// it.
			string lsRequestId = toQueryRequest.DataProcessor.Get("RequestId").Trim();

			moQueryCommunicator.WaitForOutstandingQueryRequests();

			// The communicators time the query out from this moment, so the wait after the send
			// counts against it.
			DateTime loQueryStartTime = DateTime.Now;
			moQueryCommunicator.TransmitQueryRequest(toQueryRequest);
			try
			{
				while (true)
				{
					// The watchdog is kicked before every receive. If it throws, the loop ends and
					// the finally still cleans up.
					mdKickWatchDogtimerDelegate.DynamicInvoke();
					CRecord loResponse = moQueryCommunicator.RetrieveQueryResultRecord(loQueryStartTime, lsRequestId);
					// The end test comes before the RequestId check, so an end record ends the
					// loop whatever RequestId it carries. A response whose data processor is not a
					// CTokenProcessor throws here.
					if (((CTokenProcessor)loResponse.DataProcessor).GetTokenList().Length <= mnTOKEN_HEADER_FIELD_COUNT)
						break;
					if (loResponse.DataProcessor.Get("RequestId").Trim() == lsRequestId)
						loResponses.Add(loResponse);
				}
			}
			finally
			{
				moQueryCommunicator.Cleanup();
			}
			return loResponses;
		}

		/// <summary>
		/// Replaces the rows of the DataTable: each column takes the response token of its name, a
		/// missing token gives a null value.
		/// </summary>
		private void fillDataTable(List<CRecord> toResponses)
		{
			// Rows are cleared first. If a row fails, for example on a duplicate primary key
			// value, the table keeps the rows added so far and teDataLocation is not updated.
			moDataTable.Clear();
			foreach (CRecord loResponse in toResponses)
			{
				mdKickWatchDogtimerDelegate.DynamicInvoke();
				DataRow loRow = moDataTable.NewRow();
				foreach (DataColumn loColumn in moDataTable.Columns)
					loRow[loColumn] = (object)loResponse.DataProcessor.Get(loColumn.ColumnName) ?? DBNull.Value;
				moDataTable.Rows.Add(loRow);
			}
		}

		/// <summary>
		/// Replaces the rows of the results table in the database file: the columns are read from
		/// the table, and each row is inserted with the response tokens of their names as parameter
		/// values, a missing token giving a database null.
		/// </summary>
		private void fillSQLTable(List<CRecord> toResponses)
		{
			using (SqlCeConnection loConnection = new SqlCeConnection(msSQLDBConnectionString))
			{
				loConnection.Open();
				SqlCeCommand loCommand = loConnection.CreateCommand();
				try
				{
					List<string> loColumns = new List<string>();
					// WHERE 1 = 0 returns no rows but still gives the column names, so the insert
					// follows the columns of the table in the file, not those of the DataTable.
					loCommand.CommandText = string.Format("SELECT * FROM {0} WHERE 1 = 0", msTableName);
					SqlCeDataReader loReader = loCommand.ExecuteReader();
					for (int lnColumn = 0; lnColumn < loReader.FieldCount; lnColumn++)
						loColumns.Add(loReader.GetName(lnColumn));
					loReader.Close();

					// The delete and the inserts run without a transaction, so a failing insert
					// leaves the table holding the rows inserted before it.
					loCommand.CommandText = string.Format("DELETE FROM {0}", msTableName);
					loCommand.ExecuteNonQuery();

					// For example "INSERT INTO T (Id, Name) VALUES (@p0, @p1)".
					StringBuilder loColumnList = new StringBuilder();
					StringBuilder loValueList = new StringBuilder();
					for (int lnColumn = 0; lnColumn < loColumns.Count; lnColumn++)
					{
						if (lnColumn > 0)
						{
							loColumnList.Append(", ");
							loValueList.Append(", ");
						}
						loColumnList.Append(loColumns[lnColumn]);
						loValueList.Append("@p" + lnColumn);
					}
					loCommand.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", msTableName, loColumnList, loValueList);

					foreach (CRecord loResponse in toResponses)
					{
						mdKickWatchDogtimerDelegate.DynamicInvoke();
						// One command and one insert text serve every row, so the parameters of
						// the previous row are cleared first.
						loCommand.Parameters.Clear();
						for (int lnColumn = 0; lnColumn < loColumns.Count; lnColumn++)
							loCommand.Parameters.Add(new SqlCeParameter("@p" + lnColumn, (object)loResponse.DataProcessor.Get(loColumns[lnColumn]) ?? DBNull.Value));
						loCommand.ExecuteNonQuery();
					}
				}
				finally
				{
					loCommand.Dispose();
				}
			}
		}

		#endregion
	}
}
