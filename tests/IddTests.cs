using System;
using System.IO;
using System.Threading.Tasks;
using BELNEREN.InputDataDistributor;
using Xunit;
using static BELNEREN.Tests.HostCall;

namespace BELNEREN.Tests
{
	/// <summary>IDD driven as the host engine drives it: GetAck, FilterRec, then ProcessRec for each record.</summary>
	public class IddTests : IDisposable
	{
		/// <summary>
		/// xUnit builds the class once per test, so each test gets its own temp folder, which
		/// Dispose removes with everything in it.
		/// </summary>
		private readonly string msDir = Path.Combine(Path.GetTempPath(), "idd-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// Segments end in \r. Tests read MSH.9.1 ADT, MSH.10 MSG0001, PID.3 12345 and PID.5.1 DOE
		/// from it, and make variants by replacing these substrings.
		/// </summary>
		private const string HL7 = "MSH|^~\\&|SND|FAC|RCV|FAC|20240101120000||ADT^A01|MSG0001|P|2.3\rPID|1||12345||DOE^JOHN\r";
		/// <summary>
		/// Tests switch settings on by replacing "AckMessageXMP=" or "XMPFile=", so these keys must
		/// keep their exact spelling, empty value and newline.
		/// </summary>
		private const string INI = "[Format]\nInputDataProcessorName=CHL7Processor\nInputDataEncodingCharacters=\n[GetAck]\nAckMessageXMP=\n[ProcessRec]\nXMPFile=\n";

		public IddTests()
		{
			Directory.CreateDirectory(msDir);
		}

		public void Dispose()
		{
			Directory.Delete(msDir, true);
		}

		// An XMP from HL7 to comma-delimited text, one output field per expression.
		private static string Xmp(params string[] taValues)
		{
			string lsFields = "";
			for (int i = 0; i < taValues.Length; i++)
				lsFields += string.Format("<Field Path=\"{0}\" Value=\"{1}\" />", i, taValues[i].Replace("\"", "&quot;"));
			return "<CXMPConfiguration InputDataProcessorName=\"CHL7Processor\" OutputDataProcessorName=\"CDelimitedProcessor\" OutputDataEncodingCharacters=\",\">" + lsFields + "</CXMPConfiguration>";
		}

		// A node folder (under a parent of its own) with node.ini and further name/content pairs.
		private string Node(string tsIni, params string[] taFiles)
		{
			// A parent of its own keeps a node.stg written beside one node from turning on batch
			// mode for another.
			string lsNode = Path.Combine(msDir, Guid.NewGuid().ToString("N"), "node");
			Directory.CreateDirectory(lsNode);
			File.WriteAllText(Path.Combine(lsNode, "node.ini"), tsIni);
			for (int i = 0; i < taFiles.Length; i += 2)
				File.WriteAllText(Path.Combine(lsNode, taFiles[i]), taFiles[i + 1]);
			return lsNode;
		}

		[Fact]
		public void AckIsAnHL7AckOrTheAckXmpsTranslation()
		{
			string lsNode = Node(INI);
			Result loResult = Run(new IDD(lsNode), lsNode, "D|" + HL7);
			Assert.True(loResult.Ack);
			Assert.Contains("|ACK|MSG0001|", loResult.AckMessage);
			Assert.EndsWith("\rMSA|AA|MSG0001\r", loResult.AckMessage);

			lsNode = Node(INI.Replace("AckMessageXMP=", "AckMessageXMP=ack.xmp"), "ack.xmp", Xmp("\"AA\"", "MSH.10"));
			Assert.Equal("AA,MSG0001", Run(new IDD(lsNode), lsNode, "D|" + HL7).AckMessage);
		}

		[Fact]
		public void ARecordPassesOrIsTranslated()
		{
			string lsNode = Node(INI);
			Result loResult = Run(new IDD(lsNode), lsNode, "D|" + HL7);
			Assert.Equal(1, loResult.Ret);
			Assert.Equal(new[] { "D|" + HL7 }, loResult.Out);

			lsNode = Node(INI.Replace("XMPFile=", "XMPFile=rec.xmp"), "rec.xmp", Xmp("PID.3", "PID.5.1"));
			Assert.Equal(new[] { "D|12345,DOE" }, Run(new IDD(lsNode), lsNode, "D|" + HL7).Out);
		}

		[Fact]
		public void RejectedAndIgnoredRecordsGiveLogLinesAndNoOutput()
		{
			// A record is rejected when MSH.9.1 fails ^ADT$. It is ignored when its PID.3 maps
			// through pat.map to IGNORE, as 99999 does.
			string lsNode = Node(INI + "[RejectCriteria]\nType=Reject\nDataPath1=MSH.9.1\nRegExpression1=^ADT$\n"
				+ "[IgnoreCriteria]\nType=Ignore\nDataPath1=PID.3\nDataName1=PatientId\nMap1=pat\n", "pat.map", "[pat]\n99999=IGNORE\n");
			IDD loIdd = new IDD(lsNode);
			Assert.Equal(1, Run(loIdd, lsNode, "D|" + HL7).Ret);

			Result loRejected = Run(loIdd, lsNode, "D|" + HL7.Replace("ADT^A01", "ORM^O01"));
			Assert.False(loRejected.Ack);
			Assert.StartsWith("N|Record MSH", loRejected.AckLog);
			// Ret is 1 for a record passed on and 2 for one that only gives log lines.
			Assert.Equal(2, loRejected.Ret);
			Assert.Contains("MSH.9.1/ORM", Assert.Single(loRejected.Log));

			Result loIgnored = Run(loIdd, lsNode, "D|" + HL7.Replace("12345", "99999"));
			Assert.False(loIgnored.Ack);
			Assert.StartsWith("I|Record MSH", loIgnored.AckLog);
			Assert.Equal(2, loIgnored.Ret);
			Assert.Contains("PatientId/99999", Assert.Single(loIgnored.Log));
		}

		[Fact]
		public void AFramedFileSplitsIntoRecordsOrAnOutputFile()
		{
			string lsFile = "\v" + HL7 + "\x1c\r\v" + HL7.Replace("MSG0001", "MSG0002") + "\x1c\r\v" + HL7.Replace("MSG0001", "MSG0003") + "\x1c\r";
			// Markers are character codes: SOB=11 is \v and EOB=28,13 is \x1c\r, the framing
			// written into lsFile.
			string lsIni = INI + "[InputFile]\nSOB=11\nEOB=28,13\n";
			string lsNode = Node(lsIni, "IN.ADT001.HL7", lsFile);
			Result loResult = Run(new IDD(lsNode), lsNode, "F|IN.ADT001.HL7");
			Assert.Equal(3, loResult.Ret);
			Assert.Equal(new[] { "D|" + HL7, "D|" + HL7.Replace("MSG0001", "MSG0002"), "D|" + HL7.Replace("MSG0001", "MSG0003") }, loResult.Out);
			Assert.Equal("C|3 records read from file 'IN.ADT001.HL7'.", Assert.Single(loResult.Log));

			lsNode = Node(lsIni.Replace("XMPFile=", "XMPFile=\nOutputFile=1\nFirstRecordXMP=first.xmp\nLastRecordXMP=last.xmp") + "[OutputFile]\nSOB=2\nEOB=3,10\n",
				"IN.ADT001.HL7", lsFile, "first.xmp", Xmp("\"FIRST\"", "MSH.10"), "last.xmp", Xmp("\"LAST\"", "MSH.10"));
			loResult = Run(new IDD(lsNode), lsNode, "F|IN.ADT001.HL7");
			Assert.Equal(new[] { "F|ADT001" }, loResult.Out);
			Assert.Equal("\u0002FIRST,MSG0001\u0003\n\u0002" + HL7.Replace("MSG0001", "MSG0002") + "\u0003\n\u0002LAST,MSG0003\u0003\n", File.ReadAllText(Path.Combine(lsNode, "ADT001")));
		}

		[Fact]
		public void AFileSentAgainAfterAFailedSplitGivesItsRecordsOnce()
		{
			// The third frame is not HL7, so the first split fails. [OutputFile] EOB=10 ends each
			// output record with \n.
			string lsNode = Node(INI.Replace("XMPFile=", "XMPFile=rec.xmp\nOutputFile=1") + "[InputFile]\nSOB=11\nEOB=28,13\n[OutputFile]\nEOB=10\n", "rec.xmp", Xmp("MSH.10"),
				"IN.X.HL7", "\v" + HL7 + "\x1c\r\v" + HL7.Replace("MSG0001", "MSG0002") + "\x1c\r\vnot HL7\x1c\r");
			IDD loIdd = new IDD(lsNode);
			Assert.Equal(2, Run(loIdd, lsNode, "F|IN.X.HL7").Ret);

			File.WriteAllText(Path.Combine(lsNode, "IN.X.HL7"), "\v" + HL7 + "\x1c\r\v" + HL7.Replace("MSG0001", "MSG0002") + "\x1c\r\v" + HL7.Replace("MSG0001", "MSG0004") + "\x1c\r");
			Assert.Equal(new[] { "F|X" }, Run(loIdd, lsNode, "F|IN.X.HL7").Out);
			// X holds only the second sending's records, each once.
			Assert.Equal("MSG0001\nMSG0002\nMSG0004\n", File.ReadAllText(Path.Combine(lsNode, "X")));
			// Sent once more while X is still there: the move fails, and the host is not pointed at the old X.
			Assert.Empty(Run(loIdd, lsNode, "F|IN.X.HL7").Out);
		}

		[Theory]
		[InlineData("")]
		[InlineData("\uFEFF")]
		public void AUtf8FileWithOrWithoutAByteOrderMarkSplitsIntoItsRecords(string tsByteOrderMark)
		{
			string lsNode = Node(INI + "[InputFile]\nEOB=13,10\n", "IN.U.HL7", tsByteOrderMark + "a1,Müller\r\na2,Jürgen\r\na3,Müßer\r\n");
			Assert.Equal(new[] { "D|a1,Müller", "D|a2,Jürgen", "D|a3,Müßer" }, Run(new IDD(lsNode), lsNode, "F|IN.U.HL7").Out);
		}

		// {0} stands for a record longer than the data blocker's 4096-character read buffer.
		[Theory]
		[InlineData("EOB=13,10", "\0a\0b\r\n\0c\r\n", "\0a\0b", "\0c")]
		[InlineData("SOB=11\nEOB=28,13", "\x1c\r\v{0}\x1c\r\vc\x1c\r", "{0}", "c")]
		[InlineData("SOB=11", "\v{0}\vc", "{0}", "c")]
		[InlineData("SOB=12", "\f\fa", "", "a")]
		public async Task RecordsWithNullCharactersLongerThanTheReadBufferOrEmptySplitWhole(string tsMarkers, string tsContent, params string[] taRecords)
		{
			// 5000 characters exceed the 4096-character buffer, so each long record spans more
			// than one read.
			string lsLong = new string('x', 5000);
			string lsNode = Node(INI + "[InputFile]\n" + tsMarkers + "\n", "IN.B.HL7", string.Format(tsContent, lsLong));
			// A split that never ends fails the test after 60 seconds instead of holding the run.
			Task<Result> loRun = Task.Run(() => Run(new IDD(lsNode), lsNode, "F|IN.B.HL7"));
			Assert.Same(loRun, await Task.WhenAny(loRun, Task.Delay(60000)));
			// Null characters stay inside records, and an empty record between two start markers
			// is kept: "\f\fa" gives "D|" and "D|a".
			Assert.Equal(Array.ConvertAll(taRecords, s => "D|" + string.Format(s, lsLong)), (await loRun).Out);
		}

		[Fact]
		public void BatchModeAccumulatesUntilEndOfBatchAndRegenerates()
		{
			string lsNode = Node(INI.Replace("XMPFile=", "XMPFile=rec.xmp"), "rec.xmp", Xmp("MSH.10"));
			// BATCH=1 in the parent's node.stg turns on batch mode. Records then give Ret 0 and no
			// output until "B|" closes the batch.
			File.WriteAllText(Path.Combine(Path.GetDirectoryName(lsNode), "node.stg"), "[COMMUNICATOR]\nBATCH=1\n");
			IDD loIdd = new IDD(lsNode);

			Result loResult = Run(loIdd, lsNode, "D|" + HL7);
			Assert.Equal("1", loResult.BatchId);
			Assert.Equal(0, loResult.Ret);
			Assert.Equal(0, Run(loIdd, lsNode, "D|" + HL7.Replace("MSG0001", "MSG0002")).Ret);

			loResult = Run(loIdd, lsNode, "B|");
			Assert.Equal("1", loResult.BatchId);
			Assert.Equal(new[] { "D|MSG0001", "D|MSG0002" }, loResult.Out);
			Assert.Equal(new[] { "C|Batch generated '2' records." }, loResult.Log);

			// After "B|" the next record opens batch 2, and "G|1" gives batch 1's records again.
			Assert.Equal("2", Run(loIdd, lsNode, "D|" + HL7.Replace("MSG0001", "MSG0003")).BatchId);
			Assert.Equal(new[] { "D|MSG0001", "D|MSG0002" }, Run(loIdd, lsNode, "G|1").Out);
		}

		[Fact]
		public void ARegeneratedBatchFileHoldsTheBatchOnce()
		{
			string lsNode = Node(INI.Replace("XMPFile=", "XMPFile=rec.xmp\nOutputFile=1") + "[OutputFile]\nEOB=10\n", "rec.xmp", Xmp("MSH.10"));
			File.WriteAllText(Path.Combine(Path.GetDirectoryName(lsNode), "node.stg"), "[COMMUNICATOR]\nBATCH=1\n");
			IDD loIdd = new IDD(lsNode);
			Run(loIdd, lsNode, "D|" + HL7, "D|" + HL7.Replace("MSG0001", "MSG0002"), "B|");

			// Generated once more while the first output is still there.
			string lsOut = Assert.Single(Run(loIdd, lsNode, "G|1").Out);
			// Substring(2) drops "F|" to leave the output file's path.
			Assert.Equal("MSG0001\nMSG0002\n", File.ReadAllText(lsOut.Substring(2)));
		}

		[Theory]
		[InlineData("AckMessageXMP=\n")]
		[InlineData("XMPFile=\n")]
		public void WithoutTheAckOrTheRecordXmpKeyARecordIsAckedAndPasses(string tsKey)
		{
			// The key text includes its newline, so the whole line goes.
			string lsNode = Node(INI.Replace(tsKey, ""));
			Result loResult = Run(new IDD(lsNode), lsNode, "D|" + HL7);
			Assert.True(loResult.Ack);
			Assert.EndsWith("\rMSA|AA|MSG0001\r", loResult.AckMessage);
			Assert.Equal(new[] { "D|" + HL7 }, loResult.Out);
		}

		[Theory]
		[InlineData("=CHL7Processor", "=CFooProcessor", "D|", true, true)]
		[InlineData("\n", "\n", "F|IN_ADT001.HL7", false, true)]
		[InlineData("XMPFile=\n", "XMPFile=\nOutputFile=1\n", "F|IN.NONE.HL7", false, true)]
		public void UnknownProcessorAFileNameWithoutTwoDotsAndAMissingFileGiveELogLines(string tsIniFrom, string tsIniTo, string tsRecord, bool tbGetAckFails, bool tbProcessRecFails)
		{
			// The node holds IN_ADT001.HL7, so the second case fails on a name without two dots
			// rather than on a missing file.
			string lsNode = Node(INI.Replace(tsIniFrom, tsIniTo), "IN_ADT001.HL7", "\v" + HL7 + "\x1c\r");
			Result loResult = Run(new IDD(lsNode), lsNode, tsRecord == "D|" ? tsRecord + HL7 : tsRecord);
			Assert.Equal(!tbGetAckFails, loResult.Ack);
			Assert.Equal(tbGetAckFails, loResult.AckLog != null && loResult.AckLog.StartsWith("E|"));
			Assert.Equal(tbProcessRecFails ? 2 : 1, loResult.Ret);
			if (tbProcessRecFails)
				Assert.Equal(new[] { "E|", "#|" }, Array.ConvertAll(loResult.Log, s => s.Substring(0, 2)));
		}
	}
}
