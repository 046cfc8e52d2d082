using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	public class BatchTests : IDisposable
	{
		/// <summary>
		/// Each test gets its own temporary node folder, because xUnit builds a new instance per
		/// test, so NODE.INI and batch files never leak between tests.
		/// </summary>
		private readonly string msNode = Path.Combine(Path.GetTempPath(), "batch-" + Guid.NewGuid().ToString("N"));

		public BatchTests()
		{
			Directory.CreateDirectory(msNode);
		}

		public void Dispose()
		{
			// The delete is recursive because the tests leave .CRE, .SEQ and group files behind.
			Directory.Delete(msNode, true);
		}

		// A token record: the 36 character header (command at 20) and the tokens.
		private static string Token(string tsCommand, string tsTokens)
		{
			// The header is 20 characters of QFROM and QTO, then the command padded to 8 and "1"
			// padded to 8, so the tokens start at 36. For example, "ORDER" fills columns 20 to 27.
			return "QFROM     QTO       " + tsCommand.PadRight(8) + "1".PadRight(8) + tsTokens;
		}

		private static string Order(string tsPon, string tsOsi, string tsItem)
		{
			return Token("ORDER", "\\pon:" + tsPon + "\\osi:" + tsOsi + "\\item:" + tsItem);
		}

		private void NodeIni(string tsText)
		{
			File.WriteAllText(Path.Combine(msNode, "NODE.INI"), tsText);
		}

		// Writes the five records of a batch file (one per line) and returns its path.
		private string BatchFile()
		{
			string lsFile = Path.Combine(msNode, "ORD.B1.CRE");
			// The order is deliberately unsorted. PO1 comes with A100, A300, A200, so the sort
			// tests see item descending and the grouping test sees the file order kept.
			File.WriteAllLines(lsFile, new[] { Order("PO2", "01", "A100"), Order("PO1", "02", "A100"), Order("PO1", "01", "A300"), Order("PO3", "01", "A100"), Order("PO1", "01", "A200") });
			return lsFile;
		}

		/// <summary>
		/// PO1 comes first by pon ascending, and within PO1 the items run A300, A200, A100 because
		/// item is descending.
		/// </summary>
		private static readonly string[] SortedByPonAscItemDsc = { "PO1 A300", "PO1 A200", "PO1 A100", "PO2 A100", "PO3 A100" };

		private static string[] Keys(string[] taRecords)
		{
			return taRecords.Select(r => { CTokenProcessor loT = new CTokenProcessor(r); return loT.Get("pon") + " " + loT.Get("item"); }).ToArray();
		}

		[Fact]
		public void GenerateAccumulatesRecordsAndFilesAndClosesWithBOrTheEndOfBatchToken()
		{
			NodeIni("[ORD]\nSOB=2\nEOB=3\nTrimBlockingCharacters=1\n[EndOfBatch]\nTokenCommand=EOB\nTokenName=final\nTokenValue=Y\n");
			// Each record is framed by bytes 2 and 3, as SOB and EOB name them, and the expected
			// lines below carry no framing.
			File.WriteAllText(Path.Combine(msNode, "in.dat"), "\u0002" + Order("PO3", "01", "A300") + "\u0003\u0002" + Order("PO3", "02", "A400") + "\u0003");
			CBatchGenerator loGen = new CBatchGenerator("ORD", msNode);
			Assert.Null(loGen.AddRecord("B1", "D|" + Order("PO1", "01", "A100")));
			Assert.Null(loGen.AddRecord("B1", "D|" + Order("PO1", "02", "A200")));
			// "F|" takes the records of a file in the node folder at this point in the batch.
			Assert.Null(loGen.AddRecord("B1", "F|in.dat"));
			// The end-of-batch token closes the batch only when its final value is Y. This one,
			// with N, is stored, and so is the closing one.
			Assert.Null(loGen.AddRecord("B1", "D|" + Token("EOB", "\\final:N")));
			string lsCre = loGen.AddRecord("B1", "D|" + Token("EOB", "\\final:Y"));
			Assert.Equal(Path.Combine(msNode, "ORD.B1.CRE"), lsCre);
			Assert.Equal(new[] { Order("PO1", "01", "A100"), Order("PO1", "02", "A200"), Order("PO3", "01", "A300"), Order("PO3", "02", "A400"),
				Token("EOB", "\\final:N"), Token("EOB", "\\final:Y") }, File.ReadAllLines(lsCre));

			// Without a token command "B|" closes the batch and is not stored.
			NodeIni("");
			loGen.AddRecord("B2", "D|" + Order("PO1", "01", "A100"));
			Assert.Equal(new[] { Order("PO1", "01", "A100") }, File.ReadAllLines(loGen.AddRecord("B2", "B|")));
			// Once closed with "B|", the batch leaves no accumulation file.
			Assert.False(File.Exists(Path.Combine(msNode, "ORD.B2.ACC.DAT")));
		}

		[Fact]
		public void RegenerateGivesTheClosedBatchBack()
		{
			CBatchGenerator loGen = new CBatchGenerator("ORD", msNode);
			loGen.AddRecord("B1", "D|" + Order("PO1", "01", "A100"));
			string lsCre = loGen.AddRecord("B1", "B|");
			// Regenerating from another batch id gives back the closed B1 file unchanged.
			Assert.Equal(lsCre, loGen.AddRecord("B9", "G|B1"));
			Assert.Equal(new[] { Order("PO1", "01", "A100") }, File.ReadAllLines(lsCre));
		}

		[Fact]
		public void MemorySortSortsByTwoKeysAscendingAndDescending()
		{
			NodeIni("[BatchSort]\nSort=pon ASC, item DSC\n");
			CBatchSorter loSorter = new CBatchSorter(string.Empty, eDataProcessorType.CTokenProcessor, msNode);
			loSorter.AddSortSequenceFromINIFile();
			Assert.Equal(SortedByPonAscItemDsc, Keys(loSorter.MemorySort(BatchFile())));
		}

		[Fact]
		public void DiskSortMergesItsMergeFilesIntoTheSortedFile()
		{
			// The size limit is small enough that these five records fail the memory sort. A limit
			// of 2 records per merge file makes five records span several merge files, all of
			// which must be gone afterwards.
			NodeIni("[BatchSort]\nSort=pon ASC, item DSC\nMaxFileSizeForMemorySort=0.0001\nMaxRecordCountPerMergeFile=2\n");
			CBatchSorter loSorter = new CBatchSorter(string.Empty, eDataProcessorType.CTokenProcessor, msNode);
			loSorter.AddSortSequenceFromINIFile();
			string lsFile = BatchFile();
			Assert.Equal("BatchSortMemorySortExceedMaxFileSize", Assert.Throws<CIFLException>(() => loSorter.MemorySort(lsFile)).ErrorCode);

			string lsSeq = loSorter.DiskSort(lsFile);
			Assert.Equal(lsFile + ".SEQ", lsSeq);
			Assert.Equal(SortedByPonAscItemDsc, Keys(File.ReadAllLines(lsSeq)));
			Assert.Empty(Directory.GetFiles(msNode, "*.mrg"));
		}

		[Fact]
		public void DiskGroupWritesOneFilePerPon()
		{
			NodeIni("[BatchGroup]\nGroup=pon\n");
			CBatchGrouper loGrouper = new CBatchGrouper(string.Empty, eDataProcessorType.CTokenProcessor, msNode, null);
			loGrouper.AddGroupFromINIFile();
			OrderedDictionary loGroups = loGrouper.DiskGroup(BatchFile());
			// The keys keep first-seen order and end in ".". PO1 is the second group, so its file
			// is numbered 2 and its records stay in input order.
			Assert.Equal(new[] { "PO2.", "PO1.", "PO3." }, loGroups.Keys.Cast<string>());
			Assert.Equal(Path.Combine(msNode, "ORD.B1.2.CRE"), loGroups["PO1."]);
			Assert.Equal(new[] { "PO1 A100", "PO1 A300", "PO1 A200" }, Keys(File.ReadAllLines((string)loGroups["PO1."])));
		}

		[Fact]
		public void BatchIdByDataPathIsTheRecordsValue()
		{
			NodeIni("[Batch]\nType=DataPath\nBatchIDDataPath=pon\n[Format]\nInputDataProcessorName=CTokenProcessor\n");
			CBatchIDGenerator loIds = new CBatchIDGenerator(msNode);
			Assert.Equal("PO1", loIds.GetBatchID("D|" + Order("PO1", "01", "A100")));
			Assert.Equal("PO7", loIds.GetBatchID("D|" + Order("PO7", "01", "A100")));
		}

		[Fact]
		public void BatchIdByCounterAdvancesAfterTheEndOfBatchAndWrapsAtTheMaximum()
		{
			NodeIni("[Batch]\nType=Counter\nBATCH_SEQ_MIN=1\nBATCH_SEQ_MAX=2\n");
			CBatchIDGenerator loIds = new CBatchIDGenerator(msNode);
			string lsRec = "D|" + Order("PO1", "01", "A100");
			string[] laIds = new[] { lsRec, "B|", lsRec, "B|", lsRec }.Select(r => loIds.GetBatchID(r)).ToArray();
			// The counter starts at the minimum. "B|" gets the current id, the record after it
			// gets the next one, and after the maximum 2 it wraps to 1.
			Assert.Equal(new[] { "1", "1", "2", "2", "1" }, laIds);
		}

		[Fact]
		public void ErrorPathsThrowTheirCodes()
		{
			string lsMissing = Path.Combine(msNode, "none");
			Func<Action, string> Code = a => Assert.Throws<CIFLException>(a).ErrorCode;
			// invalid node path
			Assert.Equal("BGenInvalidNodePath", Code(() => new CBatchGenerator("ORD", lsMissing)));
			Assert.Equal("NodePathNotFound", Code(() => new CBatchIDGenerator(lsMissing)));
			// missing file
			CBatchSorter loSorter = new CBatchSorter(string.Empty, eDataProcessorType.CTokenProcessor, msNode);
			loSorter.AddSortSequence("pon", eSortOrder.Ascending);
			Assert.Equal("FileNotFound", Code(() => loSorter.MemorySort(lsMissing)));
			Assert.Equal("FileNotFound", Code(() => loSorter.DiskSort(lsMissing)));
			// Regenerating a batch that was never closed has no file to give back.
			Assert.Equal("BGenInvalidRegenFile", Code(() => new CBatchGenerator("ORD", msNode).AddRecord("B1", "G|B1")));
			// empty input
			string lsEmpty = Path.Combine(msNode, "empty.CRE");
			File.WriteAllText(lsEmpty, "");
			Assert.Equal("BatchSortDiskSortInputFileEmpty", Code(() => loSorter.MemorySort(lsEmpty)));
			Assert.Equal("BatchSortDiskSortInputFileEmpty", Code(() => loSorter.DiskSort(lsEmpty)));
			// bad sort configuration
			NodeIni("[BatchSort]\nSort=pon UP\n");
			Assert.Equal("ConfigEntryBad", Code(() => loSorter.AddSortSequenceFromINIFile()));
			// A second order word after a path is as bad as an unknown one.
			NodeIni("[BatchSort]\nSort=pon ASC DSC\n");
			Assert.Equal("ConfigEntryBad", Code(() => loSorter.AddSortSequenceFromINIFile()));
			Assert.Equal("InvalidDataPath", Code(() => loSorter.AddSortSequence(" ", eSortOrder.Ascending)));
		}
	}
}
