using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	public class InterfaceBaseTests : IDisposable
	{
		private readonly string msDir = Path.Combine(Path.GetTempPath(), "isi-" + Guid.NewGuid().ToString("N"));
		private const string csMessage = "MSH|^~\\&|SND|SF|RCV|RF|20240101||ADT^A01|MSG1|P|2.3\rPID|1||{0}||DOE^JOHN\r";

		/// <summary>A library user's interface: the library's caller hands such a class in.</summary>
		private class CSampleInterface : CISInterface
		{
			public CSampleInterface(string tsNodePath) : base(tsNodePath) {}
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
			string lsNode = MakeNode("IFA01",
				"[RejectCriteria]\nType=Reject\nDataPath1=PID.3\nDataName1=PatientId\nRegExpression1=^[0-9]+$\n" +
				"[IgnoreCriteria]\nType=Ignore\nDataPath1=MSH.11\nRegExpression1=^P$\n");
			File.WriteAllText(Path.Combine(msDir, "report.xml"),
				"<CReportConfiguration><ReportColumn Name=\"PatientId\" DataType=\"String\" IsReported=\"true\" DataPath=\"PID.3\" RecordDirection=\"Input\" /></CReportConfiguration>");
			CSampleInterface loInterface = new CSampleInterface(lsNode);

			string lsAck, lsBatchId, lsLog;
			Assert.True(loInterface.GetAck(lsNode, "D|" + String.Format(csMessage, "123"), "1", out lsAck, out lsBatchId, out lsLog));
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
			Assert.Equal(2, laLog.Count);
			Assert.StartsWith("N|", (string)laLog[0]);
			Assert.Contains("PatientId/12X", (string)laLog[0]);
			Assert.StartsWith("I|", (string)laLog[1]);
			loReport.GenerateReport(7, Path.Combine(msDir, "report.txt"));
			Assert.Equal(1, loReport.RejectedRecordCount);
			Assert.Equal(1, loReport.IgnoredRecordCount);
			Assert.Contains("12X", File.ReadAllText(Path.Combine(msDir, "report.txt")));

			loInterface.TracingLevel = CISInterface.TracingType.Warning;
			loInterface.WriteLine(CISInterface.TracingType.Info, "not written", "OUT", "B1", "1");
			loInterface.WriteLine(CISInterface.TracingType.Error, "line`two\r\n", "OUT", "B1", "1");
			string[] lasTrace = File.ReadAllLines(Path.Combine(lsNode, "IFA" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
			Assert.Single(lasTrace);
			Assert.EndsWith(" IFA01 OUT E 1               B1 line``two`CR`LF", lasTrace[0]);
		}

		[Fact]
		public void AHeartbeatBeatsIntoItsOutputNodesUntilTheLogSaysTheNodeStopped()
		{
			string lsNode = MakeNode(Path.Combine("a", "b", "c", "HBT1"),
				"[Heartbeat]\nIsEnabled=1\nTIME_DELAY=1\nTIME_UNITS=Seconds\nXMPFile=hb.xmp\n");
			File.WriteAllText(Path.Combine(lsNode, "hb.xmp"),
				"<CXMPConfiguration InputDataProcessorName=\"CTokenProcessor\" OutputDataProcessorName=\"CTokenProcessor\">" +
				"<Field Path=\"Type\" Value=\"&quot;HB&quot;\" /></CXMPConfiguration>");
			Directory.CreateDirectory(Path.Combine(lsNode, "HBT1A"));
			Directory.CreateDirectory(Path.Combine(lsNode, "XBT1A"));
			string lsBeats = Path.Combine(lsNode, "HBT1A", "qt2o.fl");
			string lsLogs = Path.Combine(msDir, "LOGS", "BELNEREN");
			Directory.CreateDirectory(lsLogs);

			CHeartbeat loHeartbeat = new CHeartbeat(lsNode);
			Thread loWorker = (Thread)typeof(CHeartbeat).GetField("moWorkerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loHeartbeat);
			for (int i = 0; i < 100 && !(File.Exists(lsBeats) && File.ReadAllLines(lsBeats).Length >= 2); i++)
				Thread.Sleep(100);
			string[] lasBeats = File.ReadAllLines(lsBeats);
			Assert.Equal(2, lasBeats.Length);
			Assert.StartsWith("HEARTBEAT |                |D|", lasBeats[0]);
			Assert.Contains("HB", lasBeats[0]);
			Assert.False(File.Exists(Path.Combine(lsNode, "XBT1A", "qt2o.fl")));
			Assert.True(loWorker.IsAlive);

			File.WriteAllText(Path.Combine(lsLogs, "APP" + DateTime.Now.ToString("yyyyMMdd") + ".LOG"),
				DateTime.Now.AddMilliseconds(1).ToString("yyyyMMdd HH:mm:ss.fff").PadRight(60) + "Stopped node: HBT1\n");
			Assert.True(loWorker.Join(3000));
		}
	}
}
