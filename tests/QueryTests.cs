using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using BELNEREN.ALVIVIA;
using BELNEREN.ALVIVIA.Query;
using Xunit;

namespace BELNEREN.Tests
{
	/// <summary>
	/// Query look-ups (GetQueryData through OCQueryController, OCQuery, its communicators and
	/// OCPopulateQueryResponse) and ScrubRecord, each run in a node folder of its own.
	/// </summary>
	public class QueryTests : IDisposable
	{
		/// <summary>
		/// A new instance per test, so each test gets its own node folder and database file.
		/// </summary>
		private readonly string msNode = Path.Combine(Path.GetTempPath(), "query-" + Guid.NewGuid().ToString("N"));

		public QueryTests() { Directory.CreateDirectory(msNode); }

		public void Dispose() { Directory.Delete(msNode, true); }

		/// <summary>A token record: the 36 character header, then the tokens.</summary>
		private static string token(string tsRequestId, string tsTokens)
		{
			// The request id is the fourth field, 28 characters in.
			return string.Format("{0,-10}{1,-10}{2,-8}{3,-8}{4}", "HOST", "NODE", "QUERY", tsRequestId, tsTokens);
		}

		/// <summary>
		/// Writes node.ini with the section tsSection (its usual keys, then taKeys), the request
		/// XMP (RequestId Q1) and the field XMP that asks GetQueryData for the name of Id 2.
		/// </summary>
		private void writeNode(string tsSection, params string[] taKeys)
		{
			// Id is the primary key, so the stored rows need distinct Ids.
			File.WriteAllLines(Path.Combine(msNode, "node.ini"), new string[] {
				"[" + tsSection + "]",
				"QueryCommand=request.xmp",
				"DBCreateTableStatement=CREATE TABLE T (Id nvarchar(10), Name nvarchar(50), PRIMARY KEY (Id))",
				"DBFileName=" + Path.Combine(msNode, "q.sdf"),
				"RcvFileName=response.txt" }.Concat(taKeys));
			File.WriteAllText(Path.Combine(msNode, "request.xmp"),
				"<CXMPConfiguration InputDataProcessorName=\"CTokenProcessor\" OutputDataProcessorName=\"CTokenProcessor\">" +
				"<Field Path=\"RequestId\" Value=\"&quot;Q1&quot;\" /><Field Path=\"Command\" Value=\"&quot;QUERY&quot;\" /></CXMPConfiguration>");
			File.WriteAllText(Path.Combine(msNode, "field.xmp"),
				"<CXMPConfiguration InputDataProcessorName=\"CTokenProcessor\" OutputDataProcessorName=\"CTokenProcessor\">" +
				"<Field Path=\"Name\" Value=\"GetQueryData(&quot;OCQueryT&quot;, &quot;SELECT Name FROM T WHERE Id = '2'&quot;, &quot;Name&quot;, &quot;Input&quot;)\" /></CXMPConfiguration>");
		}

		/// <summary>
		/// node.ini for the token-file communicator (method N), its request and response files in the
		/// node folder, waiting up to tsSeconds for earlier requests and for the response.
		/// </summary>
		private void writeTokenFileNode(string tsSection, string tsSeconds)
		{
			writeNode(tsSection, "QueryCommunicatorType=OCQueryTokenFileCommunicator", "DataStorageType=DataTable", "ScheduleType=Immediate",
				"SndPath=" + msNode, "SndFileName=request.txt", "SndNetAccessMethod=N", "RcvPath=" + msNode, "RcvNetAccessMethod=N",
				"TimeToWaitForPriorQueriesToCompleteInSeconds=" + tsSeconds, "TimeToWaitBeforeReadOfFirstResultInSeconds=0", "QueryTimeoutInSeconds=" + tsSeconds);
		}

		/// <summary>The response file: Ann and tsSecond for Q1, a row of another request, the end of Q1.</summary>
		private void writeResponse(string tsSecond)
		{
			// The Q9 row also has Id 2; the answer Bob shows that only Q1's rows are taken. The
			// empty Q1 record ends the answer.
			File.WriteAllLines(Path.Combine(msNode, "response.txt"), new string[] {
				token("Q1", "\\Id:1\\Name:Ann"), token("Q1", "\\Id:2\\Name:" + tsSecond), token("Q9", "\\Id:2\\Name:Other"), token("Q1", "") });
		}

		/// <summary>Runs the field XMP on an input record and returns the Name it set.</summary>
		private string getQueryData()
		{
			return new CXMPTranslator("field.xmp", msNode).Translate("1", "1", token("", "")).DataProcessor.Get("Name");
		}

		[Theory]
		[InlineData("DataTable")]
		[InlineData("SQLTable")]
		public void GetQueryDataAnswersFromTheTestCommunicatorsResponseFile(string tsStorage)
		{
			// DataTable and SQLTable storage must give the same answer.
			writeNode("OCQueryT", "QueryCommunicatorType=OCQueryTestCommunicator", "DataStorageType=" + tsStorage, "ScheduleType=Immediate");
			writeResponse("Bob");

			Assert.Equal("Bob", getQueryData());
		}

		[Fact]
		public void GetQueryDataSendsTheRequestFileAndReadsTheResponseFileOfTheTokenFileCommunicator()
		{
			writeTokenFileNode("OCQueryT", "5");
			writeResponse("Bob");

			Assert.Equal("Bob", getQueryData());
			// The request XMP sets only Command and RequestId, so the first 20 header characters
			// stay blank.
			Assert.Equal(string.Format("{0,-20}{1,-8}{2,-8}", "", "QUERY", "Q1"), File.ReadAllText(Path.Combine(msNode, "request.txt")));
			// No file named response.* is left once the answer is read.
			Assert.Empty(Directory.GetFiles(msNode, "response.*"));
		}

		[Fact]
		public void ScrubRecordReplacesTheFieldWithAValueOfTheLookupTable()
		{
			string lsConnection = string.Format("Data Source = \"{0}\"", Path.Combine(msNode, "scrub.sdf"));
			// A new database in the node folder; CFunctions is given that folder and only the file
			// name.
			new SqlCeEngine(lsConnection).CreateDatabase();
			using (SqlCeConnection loConnection = new SqlCeConnection(lsConnection))
			{
				loConnection.Open();
				SqlCeCommand loCommand = loConnection.CreateCommand();
				loCommand.CommandText = "CREATE TABLE Names (Name nvarchar(50))";
				loCommand.ExecuteNonQuery();
				// The trailing space checks that the value is trimmed: the result is "MRN_ZED",
				// not "MRN_ZED ".
				loCommand.CommandText = "INSERT INTO Names (Name) VALUES ('ZED ')";
				loCommand.ExecuteNonQuery();
			}

			Assert.Equal("MRN_ZED", new CFunctions(msNode).ScrubRecord(new CTokenProcessor(token("", "\\Mrn:123")), "MRN", "Mrn", "Names", "scrub.sdf", true));
		}

		[Theory]
		[InlineData("Immediate", "Carl")]
		[InlineData("Periodic", "Bob")]
		public void PeriodicSchedulingDoesNotQueryAgainWithinTheTimeDelay(string tsSchedule, string tsSecondAnswer)
		{
			writeNode("OCQueryT", "QueryCommunicatorType=OCQueryTestCommunicator", "DataStorageType=DataTable", "ScheduleType=" + tsSchedule,
				"Units=SECONDS", "TimeDelay=3600");
			writeResponse("Bob");
			Assert.Equal("Bob", getQueryData());

			writeResponse("Carl");
			// Immediate reads the new response (Carl); Periodic keeps the first answer (Bob).
			Assert.Equal(tsSecondAnswer, getQueryData());
		}

		[Fact]
		public void TheQueryErrorsTheCodeChecks()
		{
			writeNode("OCQueryT", "QueryCommunicatorType=OCQueryTestCommunicator", "DataStorageType=DataTable", "ScheduleType=Immediate");
			CINIAccessor loIni = new CINIAccessor(Path.Combine(msNode, "node.ini"));

			// A section name that does not start with OCQuery.
			Assert.Contains("must start with OCQuery", Assert.ThrowsAny<Exception>(() => OCQueryController.GetInstance.GetData(loIni, "QueryT", "SELECT Name FROM T", 1)).Message);
			// No response file.
			Assert.ThrowsAny<FileNotFoundException>(() => OCQueryController.GetInstance.GetData(loIni, "OCQueryT", "SELECT Name FROM T", 1));

			// No response within QueryTimeoutInSeconds.
			writeTokenFileNode("OCQueryTimeOut", "1");
			Assert.Contains("timed out", Assert.ThrowsAny<Exception>(() => OCQueryController.GetInstance.GetData(loIni, "OCQueryTimeOut", "SELECT Name FROM T", 1)).Message);
		}
	}
}
