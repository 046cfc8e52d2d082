using System;
using System.IO;
using Xunit;
using static BELNEREN.Tests.HostCall;

namespace BELNEREN.Tests
{
	using ORD = BELNEREN.ORD.ORD;

	/// <summary>ORD driven as the host engine drives it: GetAck, FilterRec, then ProcessRec for each record.</summary>
	public class OrdTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets a folder of its own.
		/// </summary>
		private readonly string msDir = Path.Combine(Path.GetTempPath(), "ord-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// RejectCriteria keeps only records whose qty is all digits; the file name comes from the
		/// pon of the batch.
		/// </summary>
		private const string INI = "[Format]\nInputDataProcessorName=CTokenProcessor\nOutputDataProcessorName=CTokenProcessor\n"
			+ "[Translation]\nHeaderXMP=hdr.xmp\nSubHeaderXMP=po.xmp\nLineItemXMP=line.xmp\n[BatchGroup]\nGroup=osi\n"
			+ "[GroupInBatch]\nGroupBatchFileName=StringFormat(\"PO_{0}.DAT\", pon)\n[BatchEndOfRecord]\nOutputDataSegmentEndOfBlock=10\n"
			+ "[RejectCriteria]\nType=Reject\nDataPath1=qty\nRegExpression1=^[0-9]+$\n[IgnoreCriteria]\nType=Ignore\n";

		public OrdTests()
		{
			Directory.CreateDirectory(msDir);
		}

		public void Dispose()
		{
			Directory.Delete(msDir, true);
		}

		// A token order record: the 36-character header, then the pon, osi, item and qty tokens.
		private static string Rec(string tsPon, string tsOsi, string tsItem, string tsQty)
		{
			// The header is 10+10+8+8 = 36 characters after "D|", so the tokens start at the same
			// offset in every record.
			return string.Format("D|{0,-10}{1,-10}{2,-8}{3,-8}\\pon:{4}\\osi:{5}\\item:{6}\\qty:{7}", "SHOP", "ORD", "RA", "1", tsPon, tsOsi, tsItem, tsQty);
		}

		// An XMP from token records to the given output, one field per path/value pair.
		private static string Xmp(string tsOutput, params string[] taFields)
		{
			string lsFields = "";
			for (int i = 0; i < taFields.Length; i += 2)
				lsFields += string.Format("<Field Path=\"{0}\" Value=\"{1}\" />", taFields[i], taFields[i + 1].Replace("\"", "&quot;"));
			// These characters give the '*' and '~' separators that the X12 checks split on.
			return "<CXMPConfiguration InputDataProcessorName=\"CTokenProcessor\" OutputDataProcessorName=\"" + tsOutput + "\" OutputDataEncodingCharacters=\"*:~\">" + lsFields + "</CXMPConfiguration>";
		}

		// A node folder with node.ini and the token XMPs (header, sub-header per group, line item).
		private string Node(string tsIni, params string[] taFiles)
		{
			string lsNode = Path.Combine(msDir, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(lsNode);
			File.WriteAllText(Path.Combine(lsNode, "node.ini"), tsIni);
			File.WriteAllText(Path.Combine(lsNode, "hdr.xmp"), Xmp("CTokenProcessor", "Command", "\"HDR\"", "pon", "pon"));
			File.WriteAllText(Path.Combine(lsNode, "po.xmp"), Xmp("CTokenProcessor", "Command", "\"PO\"", "pon", "pon", "osi", "osi"));
			File.WriteAllText(Path.Combine(lsNode, "line.xmp"), Xmp("CTokenProcessor", "Command", "\"LINE\"", "item", "item", "qty", "qty"));
			// Extra files come as name and content pairs; a pair named like a default XMP
			// overwrites it.
			for (int i = 0; i < taFiles.Length; i += 2)
				File.WriteAllText(Path.Combine(lsNode, taFiles[i]), taFiles[i + 1]);
			return lsNode;
		}

		// The token records of an output file, each as its command and tokens without the blank header padding.
		private static string[] Tokens(string tsFile)
		{
			// Drops the first 20 characters and then all spaces. For example, "HDR" padded to 8
			// plus 8 blanks and "\pon:1001" becomes "HDR\pon:1001".
			return Array.ConvertAll(File.ReadAllLines(tsFile), s => s.Substring(20).Replace(" ", ""));
		}

		[Fact]
		public void AckGivesThePonAsBatchIdAndRefusesOtherRecordTypes()
		{
			string lsNode = Node(INI);
			// A single valid record already gives a positive acknowledgement, with its pon as the
			// batch id.
			Result loResult = Run(new ORD(lsNode), lsNode, Rec("1001", "A", "X1", "5"));
			Assert.True(loResult.Ack);
			Assert.Equal("1001", loResult.BatchId);
			Assert.Null(loResult.AckMessage);
			Assert.Equal(0, loResult.Ret);

			// "G|" is taken as RegenerateBatch and "X|" as Unknown; neither is acknowledged.
			foreach (string lsRecord in new[] { "G|1001", "X|" })
			{
				loResult = Run(new ORD(lsNode), lsNode, lsRecord);
				Assert.False(loResult.Ack);
				Assert.Null(loResult.BatchId);
				Assert.Equal(string.Format("The record type, {0}, is not supported by the order launcher (DPS ID: GetAck)", lsRecord == "X|" ? "Unknown" : "RegenerateBatch"), loResult.AckLog);
			}
		}

		[Fact]
		public void ABatchBecomesOneTokenFileOrOneFilePerGroup()
		{
			string lsNode = Node(INI);
			// The records arrive out of order, yet the file lists site A before B and item X1
			// before X2 within each site.
			Result loResult = Run(new ORD(lsNode), lsNode, Rec("1001", "B", "X2", "3"), Rec("1001", "A", "X1", "5"), Rec("1001", "B", "X1", "1"), "B|");
			Assert.Equal(1, loResult.Ret);
			Assert.Equal(new[] { "F|" + Path.Combine(lsNode, "PO_1001.DAT") }, loResult.Out);
			Assert.Equal(new[] { "HDR\\pon:1001", "PO\\pon:1001\\osi:A", "LINE\\item:X1\\qty:5", "PO\\pon:1001\\osi:B", "LINE\\item:X1\\qty:1", "LINE\\item:X2\\qty:3" },
				Tokens(Path.Combine(lsNode, "PO_1001.DAT")));

			// The name now also uses osi, and OnePO2OneFile=0 writes one file per site.
			lsNode = Node(INI.Replace("{0}.DAT\", pon)", "{0}_{1}.DAT\", pon, osi)\nOnePO2OneFile=0"));
			loResult = Run(new ORD(lsNode), lsNode, Rec("1002", "B", "X2", "3"), Rec("1002", "A", "X1", "5"), Rec("1002", "B", "X1", "1"), "B|");
			Assert.Equal(new[] { "F|" + Path.Combine(lsNode, "PO_1002_A.DAT"), "F|" + Path.Combine(lsNode, "PO_1002_B.DAT") }, loResult.Out);
			Assert.Equal(new[] { "HDR\\pon:1002", "PO\\pon:1002\\osi:B", "LINE\\item:X1\\qty:1", "LINE\\item:X2\\qty:3" }, Tokens(Path.Combine(lsNode, "PO_1002_B.DAT")));

			// One file with no SubHeaderXMP: the name comes from the order's valid records, also when its last site has only rejected lines.
			lsNode = Node(INI.Replace("po.xmp", ""));
			// qty "x" fails ^[0-9]+$, so site B has no valid line.
			loResult = Run(new ORD(lsNode), lsNode, Rec("7101", "A", "X1", "5"), Rec("7101", "B", "X2", "x"), "B|");
			Assert.Equal(new[] { "F|" + Path.Combine(lsNode, "PO_7101.DAT") }, loResult.Out);
		}

		[Fact]
		public void EachGroupBecomesAnX12850WithControlNumbersCountedUpFromTheMinimums()
		{
			string lsHead = Xmp("CX12Processor",
				"ISA", "StringFormat(\"ISA*00*          *00*          *ZZ*SHOP           *ZZ*ORD            *260101*1200*U*00401*{0}*0*P*:\", StringPadLeft(GenerateSequenceNumber(\"process.ini\", \"ORDX12\", \"ISAControlNumber\"), 9, \"0\"))",
				"GS", "StringFormat(\"GS*PO*SHOP*ORD*20260101*1200*{0}*X*004010\", GenerateSequenceNumber(\"process.ini\", \"ORDX12\", \"GSControlNumber\"))",
				"ST", "StringFormat(\"ST*850*{0}\", StringPadLeft(GenerateSequenceNumber(\"process.ini\", \"ORDX12\", \"STControlNumber\"), 4, \"0\"))",
				"BEG", "StringFormat(\"BEG*00*SA*{0}**20260101\", pon)");
			// Switches to X12 with no header XMP and head.xmp as the per-site XMP, lets qty hold a
			// decimal point, and names each file after its ST control number.
			string lsNode = Node(INI.Replace("=CTokenProcessor\n[", "=CX12Processor\n[").Replace("hdr.xmp", "").Replace("po.xmp", "head.xmp").Replace("line.xmp", "po1.xmp").Replace("[0-9]", "[0-9.]")
				.Replace("\"PO_{0}.DAT\", pon", "\"850_{0}.X12\", ST.2") + "[X12]\nISAControlNumberMin=100\nGSControlNumberMin=200\nSTControlNumberMin=300\n",
				"head.xmp", lsHead, "po1.xmp", Xmp("CX12Processor", "PO1.1", "item", "PO1.2", "qty", "PO1.3", "\"EA\""));
			Result loResult = Run(new ORD(lsNode), lsNode, Rec("1001", "A", "X1", "5"), Rec("1001", "B", "X2", "3"), Rec("1001", "B", "X3", "4"), "B|");
			// Each number starts one above its minimum: ST 301 and 302, GS 201 and 202, ISA 101
			// and 102, one of each per site.
			Assert.Equal(new[] { "F|" + Path.Combine(lsNode, "850_0301.X12"), "F|" + Path.Combine(lsNode, "850_0302.X12") }, loResult.Out);
			string[] laSegments = File.ReadAllText(Path.Combine(lsNode, "850_0302.X12")).TrimEnd('~').Split('~');
			Assert.EndsWith("*000000102*0*P*:", laSegments[0]);
			// CTT*2*7 counts two PO1 lines with 3 + 4 = 7; SE*6 counts ST through SE.
			Assert.Equal(new[] { "GS*PO*SHOP*ORD*20260101*1200*202*X*004010", "ST*850*0302", "BEG*00*SA*1001**20260101", "PO1*X2*3*EA", "PO1*X3*4*EA",
				"CTT*2*7", "SE*6*0302", "GE*1*202", "IEA*1*000000102" }, new ArraySegment<string>(laSegments, 1, laSegments.Length - 1));

			// CTT02, the hash total of the PO1 quantities, holds a sum above 32767 and a decimal sum.
			loResult = Run(new ORD(lsNode), lsNode, Rec("1002", "A", "X1", "40000"), Rec("1002", "A", "X2", "3"), Rec("1002", "B", "X3", "2.5"), Rec("1002", "B", "X4", "4"), "B|");
			// The numbers go on from the first Run, so this batch gets 0303 and 0304.
			Assert.Equal(new[] { "F|" + Path.Combine(lsNode, "850_0303.X12"), "F|" + Path.Combine(lsNode, "850_0304.X12") }, loResult.Out);
			// 40000 + 3 = 40003, more than 32767.
			Assert.Contains("~CTT*2*40003~", File.ReadAllText(Path.Combine(lsNode, "850_0303.X12")));
			// 2.5 + 4 = 6.5.
			Assert.Contains("~CTT*2*6.5~", File.ReadAllText(Path.Combine(lsNode, "850_0304.X12")));
		}

		[Fact]
		public void TheReportListsValidRecordsAndTheErrorFileTheRejectedOnes()
		{
			string lsNode = Node(INI.Replace("[BatchGroup]", "ReportDefinitionFile=report.xml\n[BatchGroup]"), "report.xml",
				"<CReportConfiguration ReportTitle=\"Orders\"><ReportColumn Name=\"Item\" DataType=\"String\" DataPath=\"item\"/>"
				+ "<ReportColumn Name=\"Line\" DataType=\"String\" DataPath=\"Command\" RecordDirection=\"Output\"/></CReportConfiguration>");
			Result loResult = Run(new ORD(lsNode), lsNode, Rec("1001", "A", "X1", "5"), Rec("1001", "A", "X2", "x"), "B|");
			// A rejected record gives one N| log line holding the rule's failure text.
			Assert.Equal(new[] { "N|Validation failed: rejected, Failed Field Name:  qty/x." }, loResult.Log);
			string lsReport = File.ReadAllText(Path.Combine(lsNode, "ORD.1001.rpt")), lsErrors = File.ReadAllText(Path.Combine(lsNode, "ORD.1001.err"));
			Assert.Contains("Batch Id:".PadRight(52) + "1001", lsReport);
			// The Line column is filled from the output record, so the rejected X2 has an empty
			// Line.
			Assert.Contains("\nX1    LINE  \n", lsReport.Replace("\r\n", "\n"));
			Assert.Contains("\nX2          \n\t***Rejected: Validation failed: rejected", lsErrors.Replace("\r\n", "\n"));
			Assert.Contains("Valid records\t:\t1", lsReport);
		}

		[Fact]
		public void AFailedBatchLeavesNoEntriesForTheNextReport()
		{
			// Batch 3101 fails in its SubHeaderXMP (site A is too short for the substring); its line a1 must not reach the
			// report of 3102, in both paths. 3102's one line is rejected, so the X12 path needs no envelope.
			foreach (string lsIni in new[] { INI, INI.Replace("=CTokenProcessor\n[", "=CX12Processor\n[") })
			{
				// StringSubstring(osi, 0, 2) fails on the one-character site "A".
				string lsNode = Node(lsIni.Replace("[BatchGroup]", "ReportDefinitionFile=report.xml\n[BatchGroup]"), "po.xmp", Xmp("CTokenProcessor", "osi", "StringSubstring(osi, 0, 2)"),
					"report.xml", "<CReportConfiguration ReportTitle=\"Orders\"><ReportColumn Name=\"Item\" DataType=\"String\" DataPath=\"item\"/></CReportConfiguration>");
				// Both batches go through one Run, so entries left over from 3101 would show up in
				// 3102's report.
				Run(new ORD(lsNode), lsNode, Rec("3101", "A", "a1", "1"), "B|", Rec("3102", "B", "b1", "x"), "B|");
				Assert.False(File.Exists(Path.Combine(lsNode, "ORD.3101.rpt")));
				Assert.DoesNotContain("a1", File.ReadAllText(Path.Combine(lsNode, "ORD.3102.rpt")));
			}
		}

		[Fact]
		public void UnknownRecordsBadConfigurationAndFailingLineItemsGiveLogLines()
		{
			string lsNode = Node(INI);
			// An unknown record type gives Ret 2, a text line and a "#|" line.
			Result loResult = Run(new ORD(lsNode), lsNode, "X|");
			Assert.Equal(2, loResult.Ret);
			Assert.Equal("The record type, Unknown, is not supported by the order launcher (DPS ID: ProcessRec)", loResult.Log[0]);
			Assert.StartsWith("#|", loResult.Log[1]);

			// An unknown processor name makes the batch fail with an E| line followed by a "#|"
			// line.
			lsNode = Node(INI.Replace("=CTokenProcessor\nOutput", "=CFooProcessor\nOutput"));
			loResult = Run(new ORD(lsNode), lsNode, Rec("1001", "A", "X1", "5"), "B|");
			Assert.Equal(2, loResult.Ret);
			Assert.Equal(new[] { "E|", "#|" }, Array.ConvertAll(loResult.Log, s => s.Substring(0, 2)));

			// The only line of site B fails its LineItemXMP: site A is still written, B is left out.
			lsNode = Node(INI, "line.xmp", Xmp("CTokenProcessor", "Command", "\"LINE\"", "item", "StringSubstring(item, 0, 2)"));
			loResult = Run(new ORD(lsNode), lsNode, Rec("1001", "A", "X1", "5"), Rec("1001", "B", "Q", "1"), "B|");
			Assert.Equal(3, loResult.Ret);
			// The failing record is logged again after "D|".
			Assert.Equal("D|" + Rec("1001", "B", "Q", "1").Substring(2), loResult.Log[0]);
			Assert.StartsWith("E|XMP translation failed in line.xmp, field item:", loResult.Log[1]);
			Assert.StartsWith("#|", loResult.Log[2]);
			// This line.xmp has no qty field, so the line token of site A holds only the item.
			Assert.Equal(new[] { "HDR\\pon:1001", "PO\\pon:1001\\osi:A", "LINE\\item:X1" }, Tokens(Path.Combine(lsNode, "PO_1001.DAT")));
		}
	}
}
