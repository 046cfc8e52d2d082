using System;
using System.Collections;
using System.IO;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	/// <summary>
	/// CReport built from a definition file in a folder of its own and written with GenerateReport.
	/// </summary>
	public class ReportTests : IDisposable
	{
		private readonly string msDir = Path.Combine(Path.GetTempPath(), "rpt-" + Guid.NewGuid().ToString("N"));

		public ReportTests()
		{
			Directory.CreateDirectory(msDir);
		}

		public void Dispose()
		{
			Directory.Delete(msDir, true);
		}

		private string Definition(string tsColumns)
		{
			string lsFile = Path.Combine(msDir, "report.xml");
			File.WriteAllText(lsFile, "<CReportConfiguration ReportTitle=\"Orders\" ReportDescription=\"Daily orders\">" + tsColumns + "</CReportConfiguration>");
			return lsFile;
		}

		/// <summary>The report text after the header, with its line ends made "\n".</summary>
		private static string Body(string tsFile)
		{
			string lsText = File.ReadAllText(tsFile).Replace("\r\n", "\n");
			// The header ends with a line that ends in '=', so the last "=\n" marks where the body
			// starts.
			return lsText.Substring(lsText.LastIndexOf("=\n") + 2);
		}

		[Fact]
		public void WritesTheValidAndTheRejectedAndIgnoredSections()
		{
			CReport loReport = new CReport(Definition(
				"<ReportColumn Name=\"MRN\" Caption=\"Patient\" DataType=\"String\" DataPath=\"PID.3\" IncludeInHeader=\"true\"/>" +
				"<ReportColumn Name=\"Qty\" DataType=\"Int\" FormatString=\"D3\"/>" +
				"<ReportColumn Name=\"Price\" DataType=\"Float\" FormatString=\"0.00\"/>"));
			// MRN comes from PID.3 of the HL7 message; Qty and Price have no data path, so they
			// stay blank.
			loReport.AddEntry(new CHL7Processor("MSH|^~\\&|HIS\rPID|1||12345\r"), null);
			// Qty 7 with D3 gives 007, and the string "2.5" with 0.00 gives 2.50.
			loReport.AddEntry(new Hashtable { { "MRN", "222" }, { "Qty", 7 }, { "Price", "2.5" } });
			// The arguments after the entry are the reject text, the ignore text and the warnings.
			loReport.AddEntry(new Hashtable { { "MRN", "333" }, { "Qty", "2" } }, "bad MRN", null, new[] { "late" });
			loReport.AddEntry(new Hashtable { { "MRN", "444" } }, null, "test patient", null);
			loReport.BatchId = "B1";
			string lsRpt = Path.Combine(msDir, "ORD.B1.rpt"), lsErr = Path.Combine(msDir, "ORD.B1.err");
			// The first argument works as flags, 1 valid, 2 rejected and 4 ignored, so 6 writes
			// both error sections.
			loReport.GenerateReport(1, lsRpt);
			loReport.GenerateReport(6, lsErr);

			// "\n".PadLeft(101, '-') is 100 dashes and a line end. Each column is its caption plus
			// two spaces, so Patient is 9 wide.
			string lsRule = "\n".PadLeft(101, '-'), lsColumns = lsRule + "Patient  Qty  Price  \n" + lsRule;
			string lsHeader = File.ReadAllText(lsRpt).Replace("\r\n", "\n");
			Assert.Contains("Batch Id:".PadRight(52) + "B1\n", lsHeader);
			// IncludeInHeader also writes the column into the header, captioned and padded to 52.
			Assert.Contains("Patient:".PadRight(52) + "12345    \n", lsHeader);
			Assert.Equal("\n" + lsColumns + "12345                \n222      007  2.50   \n\n***********Report Summary*******************\n" +
				"Valid records\t:\t2\nTotal records\t:\t2\n\n[END OF REPORT]\n", Body(lsRpt));
			Assert.Equal("\n" + lsColumns + "333      002         \n\t***Rejected: bad MRN\n\t***Warning: late\n444                  \n\t***Ignored: test patient\n" +
				"\n***********Report Summary*******************\nRejected records:\t1\nIgnored records\t:\t1\nTotal records\t:\t2\n\n[END OF REPORT]\n", Body(lsErr));
		}

		[Fact]
		public void GroupsRecordsByTheirGroupKeyAndRefusesBadDefinitionsAndEntries()
		{
			CReport loReport = new CReport(Definition(
				"<ReportColumn Name=\"Site\" DataType=\"String\" GroupingIndex=\"1\" IsGroupKey=\"true\"/>" +
				"<ReportColumn Name=\"MRN\" DataType=\"String\"/>"), true);
			foreach (string lsSite in new[] { "North", "South", "North" })
				loReport.AddEntry(new Hashtable { { "Site", lsSite }, { "MRN", lsSite[0] + "1" } }, lsSite == "South" ? "bad" : null, null, null);
			string lsRpt = Path.Combine(msDir, "g.rpt");
			loReport.GenerateReport(3, lsRpt);
			string lsColumns = "\n".PadLeft(101, '-') + "MRN  \n" + "\n".PadLeft(101, '-');
			string lsCounts = "Valid records\t:\t{0}\nRejected records:\t{1}\nTotal records\t:\t{2}\n";
			// Each group gets a sub-header, its rows and its own counts; the final summary counts
			// all 3 entries.
			Assert.Equal("\nSite:  North  \n" + lsColumns + "N1   \nN1   \n\nSummary for Site:  North\n" + string.Format(lsCounts, 2, 0, 2) +
				"\n\nSite:  South  \n" + lsColumns + "S1   \n\t***Rejected: bad\n\nSummary for Site:  South\n" + string.Format(lsCounts, 0, 1, 1) +
				"\n\n\n***********Report Summary*******************\n" + string.Format(lsCounts, 2, 1, 3) + "\n[END OF REPORT]\n", Body(lsRpt));
			// A second report of the same entries starts its groups afresh, so South, last in the first report, gets its sub-header again.
			loReport.GenerateReport(2, lsRpt);
			Assert.StartsWith("\nSite:  South  \n" + lsColumns + "S1   \n", Body(lsRpt));

			// Empty, a negative GroupingIndex, two group keys at one index, and a GroupingIndex
			// without a group key are each refused.
			foreach (string lsDefinition in new[] { "", "<ReportColumn Name=\"A\" GroupingIndex=\"-1\"/>",
				"<ReportColumn Name=\"A\" GroupingIndex=\"1\" IsGroupKey=\"true\"/><ReportColumn Name=\"B\" GroupingIndex=\"1\" IsGroupKey=\"true\"/>",
				"<ReportColumn Name=\"A\" GroupingIndex=\"1\"/><ReportColumn Name=\"B\"/>" })
				Assert.Equal("ReportConfigurationFileIsInvalid", Assert.Throws<CIFLException>(() => new CReport(Definition(lsDefinition))).ErrorCode);
			// An entry may carry a reject text or an ignore text, not both.
			Assert.Equal("RejectAndIgnoreMessagesNotBothSpecified", Assert.Throws<CIFLException>(() => loReport.AddEntry(new Hashtable { { "A", "1" } }, "r", "i", null)).ErrorCode);
			Assert.Equal("ReportRecordIsEmpty", Assert.Throws<CIFLException>(() => loReport.AddEntry(new Hashtable())).ErrorCode);
			// Keys must be strings; an integer key is refused.
			Assert.Equal("ReportRecordHasMalformedKey", Assert.Throws<CIFLException>(() => loReport.AddEntry(new Hashtable { { 1, "1" } })).ErrorCode);
		}

		[Fact]
		public void SummaryOfAGroupNamesItsOwnGroupWhenTheRowBeforeTheNextIsFilteredOut()
		{
			CReport loReport = new CReport(Definition(
				"<ReportColumn Name=\"Site\" DataType=\"String\" GroupingIndex=\"1\" IsGroupKey=\"true\"/>" +
				"<ReportColumn Name=\"MRN\" DataType=\"String\"/>"), true);
			foreach (string lsSite in new[] { "North", "South", "West" })
				loReport.AddEntry(new Hashtable { { "Site", lsSite }, { "MRN", lsSite[0] + "1" } }, lsSite == "South" ? "bad" : null, null, null);
			string lsRpt = Path.Combine(msDir, "g.rpt");
			loReport.GenerateReport(1, lsRpt);
			// South is rejected and left out of the valid report, yet North's summary must still
			// name North.
			Assert.Contains("N1   \n\nSummary for Site:  North\nValid records\t:\t1\n", Body(lsRpt));
		}

		[Fact]
		public void ReportsGroupedEntriesWithoutAGroupLevelAndWithAnUnreportedGroupKey()
		{
			string lsRpt = Path.Combine(msDir, "g.rpt"), lsColumns = "\n".PadLeft(101, '-') + "MRN  \n" + "\n".PadLeft(101, '-');
			// Without a grouping column, grouped entries keep the order they were added in: M2
			// before M1.
			CReport loReport = new CReport(Definition("<ReportColumn Name=\"MRN\" DataType=\"String\"/>"), true);
			foreach (string lsMRN in new[] { "M2", "M1" })
				loReport.AddEntry(new Hashtable { { "MRN", lsMRN } });
			loReport.GenerateReport(1, lsRpt);
			Assert.StartsWith("\n" + lsColumns + "M2   \nM1   \n\n***", Body(lsRpt));

			loReport = new CReport(Definition("<ReportColumn Name=\"Site\" DataType=\"String\" GroupingIndex=\"1\" IsGroupKey=\"true\" IsReported=\"false\"/>" +
				"<ReportColumn Name=\"MRN\" DataType=\"String\"/>"), true);
			foreach (string lsSite in new[] { "North", "South" })
				loReport.AddEntry(new Hashtable { { "Site", lsSite }, { "MRN", lsSite[0] + "1" } });
			loReport.GenerateReport(1, lsRpt);
			// The group key is not reported, so the summary line carries no group name.
			Assert.Contains("S1   \n\nSummary for Valid records\t:\t1\n", Body(lsRpt));
		}

		[Fact]
		public void FormatsADateTimeColumnFromTheStringOfAProcessor()
		{
			CReport loReport = new CReport(Definition(
				"<ReportColumn Name=\"MRN\" DataType=\"String\" DataPath=\"PID.3\"/>" +
				"<ReportColumn Name=\"Born\" DataType=\"DateTime\" DataPath=\"PID.7\" FormatString=\"dd.MM.yyyy\"/>"));
			// PID.7 holds the date as text; it is parsed and written as dd.MM.yyyy.
			loReport.AddEntry(new CHL7Processor("MSH|^~\\&|HIS\rPID|1||12345||Doe^John||1980-01-31\r"), null);
			string lsRpt = Path.Combine(msDir, "d.rpt");
			loReport.GenerateReport(1, lsRpt);
			Assert.Contains("\n12345  31.01.1980  \n", Body(lsRpt));
		}
	}
}
