using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using BELNEREN.ALVIVIA;
using BELNEREN.InputDataDistributor;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Xunit;
using Assert = Xunit.Assert;

namespace BELNEREN.Tests
{
	public class InterfaceBaseTests : IDisposable
	{
		private readonly string msDir = Path.Combine(Path.GetTempPath(), "isi-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// {0} is PID.3. MSH.3 and MSH.4 are SND and SF, MSH.5 and MSH.6 are RCV and RF, MSH.10 is
		/// MSG1 and MSH.11 is P.
		/// </summary>
		private const string csMessage = "MSH|^~\\&|SND|SF|RCV|RF|20240101||ADT^A01|MSG1|P|2.3\rPID|1||{0}||DOE^JOHN\r";

		/// <summary>A library user's interface: the library's caller hands such a class in.</summary>
		private class CSampleInterface : CISInterface
		{
			/// <summary>
			/// Forwards only the node path, so the tests run the base class's own behaviour.
			/// </summary>
			public CSampleInterface(string tsNodePath) : base(tsNodePath) {}
		}

		/// <summary>What MSTest hands a test method: here its deployment folder is the temp folder.</summary>
		private class CTestContext : TestContext
		{
			/// <summary>
			/// Only Properties holds data: TestDeploymentDir names the temp folder. Every other
			/// member gives null or does nothing.
			/// </summary>
			private readonly Hashtable moProperties = new Hashtable();
			public CTestContext(string tsDeploymentDir) { moProperties["TestDeploymentDir"] = tsDeploymentDir; }
			public override IDictionary Properties { get { return moProperties; } }
			public override System.Data.DataRow DataRow { get { return null; } }
			public override System.Data.Common.DbConnection DataConnection { get { return null; } }
			public override void AddResultFile(string tsFileName) {}
			public override void Write(string tsMessage) {}
			public override void Write(string tsFormat, params object[] taArgs) {}
			public override void WriteLine(string tsMessage) {}
			public override void WriteLine(string tsFormat, params object[] taArgs) {}
			public override void DisplayMessage(MessageLevel teLevel, string tsMessage) {}
		}

		public InterfaceBaseTests()
		{
			Directory.CreateDirectory(msDir);
		}

		public void Dispose()
		{
			Directory.Delete(msDir, true);
		}

		private string MakeNode(string tsRelativePath, string tsNodeIni)
		{
			string lsNode = Path.Combine(msDir, tsRelativePath);
			Directory.CreateDirectory(lsNode);
			File.WriteAllText(Path.Combine(lsNode, "node.ini"), tsNodeIni);
			return lsNode;
		}

		private static CRecord HL7(string tsPatientId)
		{
			return new CRecord("1", "1", eDataProcessorType.CHL7Processor, null, String.Format(csMessage, tsPatientId));
		}

		[Fact]
		public void AnInterfaceAcknowledgesFiltersIntoAReportAndTraces()
		{
			// Records that match are kept. A record is rejected when PID.3 is not all digits and
			// ignored when MSH.11 is not P.
			string lsNode = MakeNode("IFA01",
				"[RejectCriteria]\nType=Reject\nDataPath1=PID.3\nDataName1=PatientId\nRegExpression1=^[0-9]+$\n" +
				"[IgnoreCriteria]\nType=Ignore\nDataPath1=MSH.11\nRegExpression1=^P$\n");
			// The report's PatientId column takes PID.3 of the input record, which puts 12X into
			// report.txt.
			File.WriteAllText(Path.Combine(msDir, "report.xml"),
				"<CReportConfiguration><ReportColumn Name=\"PatientId\" DataType=\"String\" IsReported=\"true\" DataPath=\"PID.3\" RecordDirection=\"Input\" /></CReportConfiguration>");
			CSampleInterface loInterface = new CSampleInterface(lsNode);

			string lsAck, lsBatchId, lsLog;
			Assert.True(loInterface.GetAck(lsNode, "D|" + String.Format(csMessage, "123"), "1", out lsAck, out lsBatchId, out lsLog));
			// The ack swaps sender and receiver: SND|SF|RCV|RF comes back as RCV|RF|SND|SF.
			Assert.StartsWith("MSH|^~\\&|RCV|RF|SND|SF|", lsAck);
			Assert.EndsWith("\rMSA|AA|MSG1\r", lsAck);
			Assert.Equal("", lsLog);

			CReport loReport = new CReport(Path.Combine(msDir, "report.xml"));
			ArrayList laLog = new ArrayList();
			Assert.True(loInterface.IsValidRecord(lsNode, HL7("123"), loReport, ref laLog));
			Assert.False(loInterface.IsValidRecord(lsNode, HL7("12X"), loReport, ref laLog));
			CRecord loTest = HL7("456");
			loTest.DataProcessor.Set("MSH.11", "T");
			Assert.False(loInterface.IsValidRecord(lsNode, loTest, loReport, ref laLog));
			// Only refused records log, N| for rejected and I| for ignored; 123 adds nothing.
			Assert.Equal(2, laLog.Count);
			Assert.StartsWith("N|", (string)laLog[0]);
			Assert.Contains("PatientId/12X", (string)laLog[0]);
			Assert.StartsWith("I|", (string)laLog[1]);
			loReport.GenerateReport(7, Path.Combine(msDir, "report.txt"));
			Assert.Equal(1, loReport.RejectedRecordCount);
			Assert.Equal(1, loReport.IgnoredRecordCount);
			Assert.Contains("12X", File.ReadAllText(Path.Combine(msDir, "report.txt")));

			// At Warning, the Info line is dropped.
			loInterface.TracingLevel = CISInterface.TracingType.Warning;
			loInterface.WriteLine(CISInterface.TracingType.Info, "not written", "OUT", "B1", "1");
			loInterface.WriteLine(CISInterface.TracingType.Error, "line`two\r\n", "OUT", "B1", "1");
			// The trace file is named from the node name's first three characters and the day:
			// IFA01 gives IFA, then yyyyMMdd, then .log.
			string[] lasTrace = File.ReadAllLines(Path.Combine(lsNode, "IFA" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
			Assert.Single(lasTrace);
			// A backtick is doubled and CR and LF become `CR and `LF, so "line`two\r\n" is written
			// as "line``two`CR`LF".
			Assert.EndsWith(" IFA01 OUT E 1               B1 line``two`CR`LF", lasTrace[0]);

			// A watchdog delegate answering true makes the next kickWatchDogTimer throw
			// WatchDogThreadReportedFailure.
			loInterface.GenerateXlator("", lsNode, HL7("123"), new Func<bool>(() => true), null);
			Assert.Equal("WatchDogThreadReportedFailure", Assert.Throws<CIFLException>(() => loInterface.kickWatchDogTimer()).ErrorCode);
		}

		[Fact]
		public void AnInterfaceWithoutCriteriaSectionsAcceptsEveryRecord()
		{
			CSampleInterface loInterface = new CSampleInterface(MakeNode("IFD01", "[Format]\nInputDataProcessorName=CHL7Processor\n"));
			ArrayList laLog = new ArrayList();
			// Without criteria sections even 12X passes, and a null report is accepted.
			Assert.True(loInterface.IsValidRecord(msDir, HL7("12X"), null, ref laLog));
			Assert.Empty(laLog);
		}

		[Fact]
		public void AnInterfaceAsksTheWatchdogDelegateItsHostHandsToProcessRec()
		{
			string lsNode = MakeNode("IFE01", "");
			CSampleInterface loInterface = new CSampleInterface(lsNode);
			string[] laOut, laLog;
			loInterface.ProcessRec(lsNode, "D|x", "1", "", out laOut, out laLog, new Func<bool>(() => true));
			Assert.Equal("WatchDogThreadReportedFailure", Assert.Throws<CIFLException>(() => loInterface.kickWatchDogTimer()).ErrorCode);
		}

		[Fact]
		public void AnInterfaceBuildsTheAckOfItsAckXmpForTheRecordId()
		{
			string lsNode = MakeNode("IFC01", "[AckMessage]\nAckMessageXMPFile=ack.xmp\n");
			// The encoding characters hold &amp; and &#13;, the XML escapes of & and \r. MSH.3
			// takes MSH.5 (RCV), and MSH.10 is "A" plus the record id. Fields left unset stay
			// empty, hence the run of bars in the ack.
			File.WriteAllText(Path.Combine(lsNode, "ack.xmp"),
				"<CXMPConfiguration InputDataProcessorName=\"CHL7Processor\" OutputDataProcessorName=\"CHL7Processor\" OutputDataEncodingCharacters=\"|^~\\&amp;&#13;\">" +
				"<Field Path=\"MSH.3\" Value=\"MSH.5\" /><Field Path=\"MSH.9\" Value=\"&quot;ACK&quot;\" /><Field Path=\"MSH.10\" Value='StringFormat(\"A{0}\", GetRecordId())' /></CXMPConfiguration>");
			string lsAck, lsBatchId, lsLog;
			Assert.True(new CSampleInterface(lsNode).GetAck(lsNode, "D|" + String.Format(csMessage, "123"), "M100", out lsAck, out lsBatchId, out lsLog));
			Assert.Equal("MSH|^~\\&|RCV||||||ACK|AM100\r", lsAck);
		}

		[Fact]
		public void AHeartbeatBeatsIntoItsOutputNodesUntilTheLogSaysTheNodeStopped()
		{
			// The node sits four folders below msDir, whose LOGS/BELNEREN holds the application
			// log the heartbeat reads.
			string lsNode = MakeNode(Path.Combine("a", "b", "c", "HBT1"),
				"[Heartbeat]\nIsEnabled=1\nTIME_DELAY=1\nTIME_UNITS=Seconds\nXMPFile=hb.xmp\n");
			File.WriteAllText(Path.Combine(lsNode, "hb.xmp"),
				"<CXMPConfiguration InputDataProcessorName=\"CTokenProcessor\" OutputDataProcessorName=\"CTokenProcessor\">" +
				"<Field Path=\"Type\" Value=\"&quot;HB&quot;\" /></CXMPConfiguration>");
			Directory.CreateDirectory(Path.Combine(lsNode, "HBT1A"));
			// Beats go to HBT1A only; XBT1A stays empty.
			Directory.CreateDirectory(Path.Combine(lsNode, "XBT1A"));
			string lsBeats = Path.Combine(lsNode, "HBT1A", "qt2o.fl");
			string lsLogs = Path.Combine(msDir, "LOGS", "BELNEREN");
			Directory.CreateDirectory(lsLogs);

			CHeartbeat loHeartbeat = new CHeartbeat(lsNode);
			// The worker thread is private, so it is read by reflection; renaming moWorkerThread
			// breaks these tests.
			Thread loWorker = (Thread)typeof(CHeartbeat).GetField("moWorkerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loHeartbeat);
			// Waits up to 100 × 100 ms = 10 s for two beats, which come one a second at
			// TIME_DELAY=1.
			for (int i = 0; i < 100 && !(File.Exists(lsBeats) && File.ReadAllLines(lsBeats).Length >= 2); i++)
				Thread.Sleep(100);
			// A beat line has fixed-width fields, then the hb.xmp output after the backslash.
			string lsBeat = "HEARTBEAT |                |D|" + new string(' ', 36) + "\\Type:HB";
			Assert.Equal(new[] { lsBeat, lsBeat }, File.ReadAllLines(lsBeats));
			Assert.False(File.Exists(Path.Combine(lsNode, "XBT1A", "qt2o.fl")));
			Assert.True(loWorker.IsAlive);

			// A log line is a yyyyMMdd HH:mm:ss.fff timestamp padded to 60 characters, then the
			// message. "Stopped node: HBT1" ends the worker.
			File.WriteAllText(Path.Combine(lsLogs, "APP" + DateTime.Now.ToString("yyyyMMdd") + ".LOG"),
				DateTime.Now.AddMilliseconds(1).ToString("yyyyMMdd HH:mm:ss.fff").PadRight(60) + "Stopped node: HBT1\n");
			Assert.True(loWorker.Join(3000));
		}

		private const string csBeating = "IsEnabled=1\nTIME_DELAY=1\nTIME_UNITS=Seconds\nXMPFile=hb.xmp\n";

		/// <summary>Starts a heartbeat on node a/b/c/HBT1 with one output node and returns its worker thread.</summary>
		private Thread StartHeartbeat(string tsSettings)
		{
			string lsNode = MakeNode(Path.Combine("a", "b", "c", "HBT1"), "[Heartbeat]\n" + tsSettings);
			File.WriteAllText(Path.Combine(lsNode, "hb.xmp"),
				"<CXMPConfiguration InputDataProcessorName=\"CTokenProcessor\" OutputDataProcessorName=\"CTokenProcessor\">" +
				"<Field Path=\"Type\" Value=\"&quot;HB&quot;\" /></CXMPConfiguration>");
			Directory.CreateDirectory(Path.Combine(lsNode, "HBT1A"));
			return (Thread)typeof(CHeartbeat).GetField("moWorkerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new CHeartbeat(lsNode));
		}

		/// <summary>The application log of the day that the heartbeat of StartHeartbeat reads.</summary>
		private string AppLog(DateTime tdDay)
		{
			return Path.Combine(Directory.CreateDirectory(Path.Combine(msDir, "LOGS", "BELNEREN")).FullName, "APP" + tdDay.ToString("yyyyMMdd") + ".LOG");
		}

		private static string LogLine(string tsMessage)
		{
			return DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff").PadRight(60) + tsMessage + "\n";
		}

		/// <summary>Writes the stop line and waits for the worker to end; a worker that does not is aborted.</summary>
		private bool StopHeartbeat(Thread toWorker)
		{
			File.AppendAllText(AppLog(DateTime.Now), LogLine("Stopped node: HBT1"));
			// Gives the worker 10 s to read the stop line.
			if (toWorker.Join(10000)) return true;
			toWorker.Abort();
			return false;
		}

		[Fact]
		public void AHeartbeatOutlivesAPassThatFailsAndBeatsOnceTheSettingsAreRight()
		{
			// TIME_DELAY=one is not a number. The worker stays alive and picks up the corrected
			// node.ini on a later pass.
			Thread loWorker = StartHeartbeat("IsEnabled=1\nTIME_DELAY=one\nTIME_UNITS=Seconds\nXMPFile=hb.xmp\n");
			Thread.Sleep(1500);
			Assert.True(loWorker.IsAlive);
			File.WriteAllText(Path.Combine(msDir, "a", "b", "c", "HBT1", "node.ini"), "[Heartbeat]\n" + csBeating);
			string lsBeats = Path.Combine(msDir, "a", "b", "c", "HBT1", "HBT1A", "qt2o.fl");
			for (int i = 0; i < 100 && !File.Exists(lsBeats); i++)
				Thread.Sleep(100);
			// Taken before stopping, so the worker is stopped whether or not a beat came.
			bool lbBeats = File.Exists(lsBeats);
			Assert.True(StopHeartbeat(loWorker));
			Assert.True(lbBeats);
		}

		[Fact]
		public void AHeartbeatSkipsLogLinesWithoutATimestampOrMessage()
		{
			Thread loWorker = StartHeartbeat(csBeating);
			// An empty line, a short one and one without a timestamp do not stop the worker.
			File.WriteAllText(AppLog(DateTime.Now), "\nshort\n" + "Node HBT1 is running".PadRight(70, '.') + "\n");
			Thread.Sleep(2000);
			Assert.True(loWorker.IsAlive);
			Assert.True(StopHeartbeat(loWorker));
		}

		[Fact]
		public void AHeartbeatReadsTheNewDaysLogThoughItIsSmallerThanYesterdays()
		{
			// Yesterday's log holds two lines and today's, written by StopHeartbeat, holds one.
			// The worker must still read the smaller new file to stop.
			File.WriteAllText(AppLog(DateTime.Now.AddDays(-1)), LogLine("Started node: HBT1") + LogLine("Started node: HBT1"));
			Thread loWorker = StartHeartbeat(csBeating);
			Thread.Sleep(1500);
			Assert.True(StopHeartbeat(loWorker));
		}

		[Fact]
		[DeploymentItem("IDA", "IDA")]
		public void TheUnitTestHelperFeedsIDDAndComparesItsRecordsAndLogsWithTheExpectedFile()
		{
			string lsNode = MakeNode("IDA",
				"[Format]\nInputDataProcessorName=CHL7Processor\n[ProcessRec]\nXMPFile=out.xmp\n" +
				"[RejectCriteria]\nType=Reject\nDataPath1=PID.3\nRegExpression1=^[0-9]+$\n[IgnoreCriteria]\nType=Ignore\n");
			File.WriteAllText(Path.Combine(lsNode, "out.xmp"),
				"<CXMPConfiguration InputDataProcessorName=\"CHL7Processor\" OutputDataProcessorName=\"CTokenProcessor\">" +
				"<Field Path=\"PatientId\" Value=\"PID.3\" /><Field Path=\"Name\" Value=\"PID.5\" /></CXMPConfiguration>");
			File.WriteAllText(Path.Combine(lsNode, "in.txt"), String.Format(csMessage, "123") + "\n" + String.Format(csMessage, "12X") + "\n");
			// In the expected file, 20 dashes end a block, 20 pluses open the log lines and 60
			// asterisks end an entry.
			string lsEnd = "\r\n" + new string('-', 20) + "\r\n", lsLogs = "\r\n" + new string('+', 20) + "\r\n", lsEntry = "\r\n" + new string('*', 60) + "\r\n";
			File.WriteAllText(Path.Combine(lsNode, "expected.txt"),
				"D|" + new string(' ', 36) + "\\PatientId:123\\Name:DOE^JOHN" + lsEnd + lsLogs + lsEntry +
				" " + lsLogs + "N|Record: " + String.Format(csMessage, "12X") + " is rejected. Validation failed: rejected, Failed Field Name:  PID.3/###." + lsEnd + lsEntry);

			// There is one entry per line of in.txt. 123 comes out through out.xmp with no log
			// lines, and 12X gives no output and an N| line.
			CInterfaceUnitTestHelper.ProcessRecRawRecord(new CTestContext(msDir), new IDD(lsNode), "in.txt", "", "10", "expected.txt");

			// ProcessRecBatch writes the log messages one a line and reads them back as the expected ones.
			File.WriteAllText(Path.Combine(lsNode, "batch.txt"), String.Format(csMessage, "A12") + "\n" + String.Format(csMessage, "B34") + "\n" + String.Format(csMessage, "C56") + "\n");
			string lsRejected = "N|Record: " + String.Format(csMessage, "###") + " is rejected. Validation failed: rejected, Failed Field Name:  PID.3/###.\r\n";
			// A12, B34 and C56 all fail ^[0-9]+$, so the expected log holds one rejection line per
			// record, each with ### where the id stands.
			File.WriteAllText(Path.Combine(lsNode, "log.txt"), lsRejected + lsRejected + lsRejected);
			CInterfaceUnitTestHelper.ProcessRecBatch(new CTestContext(msDir), new IDD(lsNode), "batch.txt", "", "10", "", "", "", "log.txt", false);
		}

		[Fact]
		public void AnInterfaceRefusesWhatItCannotParseOrValidate()
		{
			// Map1 names a map file that does not exist.
			string lsNode = MakeNode("IFB01", "[RejectCriteria]\nType=Reject\nDataPath1=PID.3\nMap1=missing\n[IgnoreCriteria]\nType=Ignore\n");
			File.WriteAllText(Path.Combine(msDir, "report.xml"),
				"<CReportConfiguration><ReportColumn Name=\"PatientId\" DataType=\"String\" IsReported=\"true\" DataPath=\"PID.3\" RecordDirection=\"Input\" /></CReportConfiguration>");
			CSampleInterface loInterface = new CSampleInterface(lsNode);

			string lsAck, lsBatchId, lsLog;
			// Without an MSH segment there are no encoding characters, so GetAck fails with an E|
			// log.
			Assert.False(loInterface.GetAck(lsNode, "D|PID|1||123\r", "1", out lsAck, out lsBatchId, out lsLog));
			Assert.Equal("E|" + new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters).Message, lsLog);

			CReport loReport = new CReport(Path.Combine(msDir, "report.xml"));
			ArrayList laLog = new ArrayList();
			Assert.False(loInterface.IsValidRecord(lsNode, HL7("123"), loReport, ref laLog));
			// A criteria error gives an E| line and a #| line, and the report counts the record as
			// rejected.
			Assert.Equal("E|" + new CIFLException(eALVIVIAMessageCode.ValueMapFileNotFound, Path.Combine(lsNode, "missing.map")).Message, laLog[0]);
			Assert.StartsWith("#|", (string)laLog[1]);
			loReport.GenerateReport(7, Path.Combine(msDir, "report.txt"));
			Assert.Equal(1, loReport.RejectedRecordCount);
		}

		[Theory]
		[InlineData("IsEnabled=0\nTIME_UNITS=Seconds\n", null)]
		[InlineData("IsEnabled=1\nTIME_DELAY=1\nTIME_UNITS=Days\n", eALVIVIAMessageCode.InvalidTimeUnitForHeartBeat)]
		[InlineData("IsEnabled=1\nTIME_DELAY=1\n", eALVIVIAMessageCode.MissingOrWrongINIEntry)]
		public void AHeartbeatRunsOnlyWhenEnabledAndRefusesBadTimeUnits(string tsSettings, eALVIVIAMessageCode? teError)
		{
			// The worker thread swallows what its settings throw, so they are read here as it reads
			// them; a five-character folder starts no thread.
			CHeartbeat loHeartbeat = new CHeartbeat(MakeNode("HBT1A", "[Heartbeat]\n" + tsSettings));
			MethodInfo loGetSettings = typeof(CHeartbeat).GetMethod("GetINISettings", BindingFlags.NonPublic | BindingFlags.Instance);
			if (teError == null)
			{
				// Disabled settings give false without throwing.
				Assert.False((bool)loGetSettings.Invoke(loHeartbeat, null));
				return;
			}
			// Reflection wraps what the method throws; the CIFLException is its InnerException.
			TargetInvocationException loError = Assert.Throws<TargetInvocationException>(() => loGetSettings.Invoke(loHeartbeat, null));
			Assert.Equal(teError.ToString(), ((CIFLException)loError.InnerException).ErrorCode);
		}

		[Fact]
		[DeploymentItem("IDA", "IDA")]
		public void TheUnitTestHelperNeedsADeploymentItemAndTheExpectedFile()
		{
			MakeNode("IDA", "[Format]\nInputDataProcessorName=CHL7Processor\n");
			TestContext loContext = new CTestContext(msDir);
			Exception loError = Assert.ThrowsAny<Exception>(() => CInterfaceUnitTestHelper.ProcessRecRawRecord(loContext, null, "in.txt", "", "10", "expected.txt"));
			Assert.Contains("needs to define the attribute 'DeploymentItem'", loError.Message);
			File.WriteAllText(Path.Combine(msDir, "IDA", "in.txt"), "");
			// Called through a method carrying DeploymentItem, with in.txt present, the helper
			// gets as far as the missing expected.txt.
			loError = Assert.Throws<AssertFailedException>(() => TheHelperRunsFromATestMethod(loContext));
			Assert.Contains("expected.txt doesn't exist", loError.Message);
		}

		[DeploymentItem("IDA", "IDA")]
		private static void TheHelperRunsFromATestMethod(TestContext toContext)
		{
			CInterfaceUnitTestHelper.ProcessRecRawRecord(toContext, null, "in.txt", "", "10", "expected.txt");
		}
	}
}
