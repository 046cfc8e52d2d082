using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	public class XmpTranslatorTests : IDisposable
	{
		private readonly string msDir = Path.Combine(Path.GetTempPath(), "xmp-" + Guid.NewGuid().ToString("N"));

		private const string msHL7In = "InputDataProcessorName=\"CHL7Processor\" OutputDataProcessorName=\"CTokenProcessor\"";

		/// <summary>
		/// Segments end in \r. In PID.11 the &amp; is the subcomponent separator.
		/// </summary>
		private const string msHL7 = "MSH|^~\\&|HIS|FAC|LAB|FAC|20240101120000||ADT^A01|MSG1|P|2.5\r" +
			"PID|1||12345||Doe^John||19800101|F|||Main St&5\r";

		public XmpTranslatorTests()
		{
			Directory.CreateDirectory(msDir);
		}

		public void Dispose()
		{
			Directory.Delete(msDir, true);
		}

		private string Write(string tsName, string tsText)
		{
			string lsFile = Path.Combine(msDir, tsName);
			File.WriteAllText(lsFile, tsText);
			return lsFile;
		}

		/// <summary>Writes an XMP file; taFields holds path, value pairs, a value may end with its own attributes.</summary>
		private string Xmp(string tsName, string tsAttributes, params string[] taFields)
		{
			// The value is single-quoted so expressions can hold double quotes. A value may close
			// that quote itself to add attributes such as MuteException.
			StringBuilder loXml = new StringBuilder("<CXMPConfiguration " + tsAttributes + ">");
			for (int i = 0; i < taFields.Length; i += 2)
				loXml.AppendFormat("<Field Path=\"{0}\" Value='{1}'/>", taFields[i], taFields[i + 1]);
			return Write(tsName, loXml.Append("</CXMPConfiguration>").ToString());
		}

		[Fact]
		public void TranslatesHL7ToTokensAndTokensToHL7()
		{
			Xmp("in.xmp", msHL7In,
				"QueueFrom", "\"HIS\"",
				"RequestId", "GetRecordId()",
				"Command", "GetBatchId()",
				"MRN", "PID.3",
				"Name", "StringFormat(\"{0}, {1}\", PID.5.1, StringSubstring(PID.5.2, 0, 1))",
				"Site", "$Site$",
				"Sex", "IfTrue(CompareEqual(PID.$Idx$, \"F\", \"1\", \"0\"), \"Female\", \"Male\")",
				"Next", "Add(PID.1, 10, \"\")",
				"Day", "GetCurrentTimeStamp(\"yyyyMMdd\")",
				"Addr", "PID.11",
				"Bad", "StringSubstring(PID.3, 50)' MuteException='true",
				"", "XMPGlobalVariableSet(\"mrn\", PID.3)",
				"Global", "XMPGlobalVariableGet(\"mrn\")");
			// Expected: QueueFrom HIS padded over 20 characters, since QueueTo is empty; Command
			// B1; RequestId R1. $Idx$ is 8, so PID.8 is F and Sex is Female. 1 + 10 gives 11. The
			// muted failure gives an empty Bad. The field with an empty path only sets the global
			// and adds no token.
			CRecord loTokens = new CXMPTranslator("in.xmp", msDir).Translate("R1", "B1", msHL7, new Hashtable { { "Site", "North" }, { "Idx", "8" } });
			Assert.Equal("HIS                 B1      R1      \\MRN:12345\\Name:Doe, J\\Site:North\\Sex:Female\\Next:11\\Day:" +
				DateTime.Now.ToString("yyyyMMdd") + "\\Addr:Main St&5\\Bad:\\Global:12345", loTokens.ToString());

			// &#13; makes \r the segment terminator of the output.
			Xmp("out.xmp", "InputDataProcessorName=\"CTokenProcessor\" OutputDataProcessorName=\"CHL7Processor\" OutputDataEncodingCharacters=\"|^~\\&amp;&#13;\"",
				"MSH.3", "QueueFrom",
				"MSH.9.1", "\"ADT\"",
				"MSH.10", "RequestId",
				"PID.3", "MRN",
				"PID.5.1", "StringSubstring(Name, 0, 3)",
				"PID.8", "IfTrue(CompareEqual(Sex, \"Female\", \"1\", \"0\"), \"F\", \"M\")",
				"PID.11", "Addr");
			CRecord loHL7 = new CXMPTranslator(Path.Combine(msDir, "out.xmp")).Translate(loTokens);
			// "Doe, J" cut to 3 characters gives Doe. The & in the address is written as \T\.
			// Unmapped fields stay empty.
			Assert.Equal("MSH|^~\\&|HIS||||||ADT|R1\rPID|||12345||Doe|||F|||Main St\\T\\5\r", loHL7.ToString());

			// Without MuteException the field's failure stops the translation.
			Xmp("fail.xmp", msHL7In, "MRN", "PID.3", "Bad", "StringSubstring(PID.3, 50)");
			CIFLException loEx = Assert.Throws<CIFLException>(() => new CXMPTranslator("fail.xmp", msDir).Translate("R1", "B1", msHL7));
			Assert.Equal("XMPTranslateFailedDueToException", loEx.ErrorCode);
			Assert.Equal("XMP translation failed in fail.xmp, field Bad: " + loEx.InnerException.Message, loEx.Message);
		}

		[Fact]
		public void SimulateOnStartLeavesTheTranslationAsItIs()
		{
			// node.ini is read from the translator directory. SimulateOnStart=1 must not change
			// the output.
			Write("node.ini", "[CXMPTranslator]\nSimulateOnStart=1\n[Site]\nName=North\n");
			Xmp("s.xmp", msHL7In, "MRN", "PID.3", "Site", "GetNodeIniSetting(\"Site\", \"Name\")");
			Assert.EndsWith("\\MRN:12345\\Site:North", new CXMPTranslator("s.xmp", msDir).Translate("R1", "B1", msHL7).ToString());
		}

		[Fact]
		public void SequenceNumbersCountInTheIniFileAndWrapAtTheMaximum()
		{
			// The last two arguments are the default 0 and the maximum 2. The count goes 1, 2,
			// then wraps to 0, and Cur reads back the stored value.
			Xmp("seq.xmp", msHL7In,
				"Seq", "GenerateSequenceNumber(\"seq.ini\", \"Sequence\", \"Next\", 0, 2)",
				"Cur", "GetCurrentSequenceNumber(\"seq.ini\", \"Sequence\", \"Next\")");
			CXMPTranslator loXlator = new CXMPTranslator("seq.xmp", msDir);
			foreach (string lsNext in new[] { "1", "2", "0" })
				Assert.EndsWith("\\Seq:" + lsNext + "\\Cur:" + lsNext, loXlator.Translate("R1", "B1", msHL7).ToString());
			// Without a default, a key new to an existing file starts from 0.
			Assert.Equal("1", new CFunctions(msDir).GenerateSequenceNumber("seq.ini", "Sequence", "Other"));
		}

		[Fact]
		public void CountersOfThreadsRunningAtOnceKeepTheirValues()
		{
			string lsPrefix = Guid.NewGuid().ToString("N");
			int lnWrong = 0;
			Thread[] laThreads = new Thread[4];
			for (int i = 0; i < laThreads.Length; i++)
			{
				laThreads[i] = new Thread(() =>
				{
					try
					{
						// Each thread has its own CFunctions and increments the same 20000 names
						// once, so every counter must read 1.
						CFunctions loFunctions = new CFunctions(msDir);
						for (int n = 0; n < 20000; n++)
							loFunctions.IncrementCounter(lsPrefix + n);
						for (int n = 0; n < 20000; n++)
							if (loFunctions.GetCounter(lsPrefix + n) != "1")
								Interlocked.Increment(ref lnWrong);
					}
					catch (Exception)
					{
						// An exception counts as a failure here instead of escaping the thread.
						Interlocked.Increment(ref lnWrong);
					}
				});
				// As a background thread, one that never finishes cannot keep the process alive
				// after Join times out.
				laThreads[i].IsBackground = true;
				laThreads[i].Start();
			}
			foreach (Thread loThread in laThreads)
				Assert.True(loThread.Join(60000));
			Assert.Equal(0, lnWrong);
		}

		[Fact]
		public void MapLooksUpTheMapFileAndAddsWhatItDoesNotFind()
		{
			// ATTRIB_DEFAULT answers keys the map lacks. Such a key is then added to the file, as
			// F=Unknown shows below.
			string lsMap = Write("race.map", "[race]\nATTRIB_DEFAULT=Unknown\nW=White\nB=Black\n");
			Xmp("map.xmp", msHL7In, "R1", "Map(\"race\", \"W\")", "R2", "Map(\"race\", PID.8)", "R3", "Map(\"race\", \"B\")");
			Assert.EndsWith("\\R1:White\\R2:Unknown\\R3:Black", new CXMPTranslator("map.xmp", msDir).Translate("R1", "B1", msHL7).ToString());
			Assert.EndsWith("B=Black\nF=Unknown\n", File.ReadAllText(lsMap).Replace("\r", ""));
		}

		[Fact]
		public void ValidationGivesValidRejectAndIgnore()
		{
			// Reject criteria: MRN must be digits, and PID.8 is mapped by prefix against sex.map.
			// That map answers IGNORE for unknown values and adds nothing. In events.map, ORM maps
			// to IGNORE.
			Write("node.ini", "[RejectCriteria]\nType=Reject\nDataPath1=PID.3\nDataName1=MRN\nRegExpression1=^[0-9]+$\n" +
				"DataPath2=PID.8\nMap2=sex\nMapOption2=StartsWith\n" +
				"[IgnoreCriteria]\nType=Ignore\nDataPath1=MSH.9.1\nDataName1=Event\nMap1=events\n");
			Write("sex.map", "[sex]\nATTRIB_DEFAULT=IGNORE\nATTRIB_AUTO_ADD=0\nF=ok\nM=ok\n");
			Write("events.map", "[events]\nATTRIB_AUTO_ADD=0\nADT=ok\nORM=IGNORE\n");
			CValidateRecord loReject = new CValidateRecord(msDir, "RejectCriteria", eDataProcessorType.CHL7Processor, null);
			CValidateRecord loIgnore = new CValidateRecord(msDir, "IgnoreCriteria");
			// As CISInterface.IsValidRecord does: the ignore criteria only for a record that passed the reject criteria.
			Func<string, string> lfValidate = tsRecord =>
			{
				CRecord loRecord = new CRecord("R1", "B1", eDataProcessorType.CHL7Processor, null, tsRecord);
				string lsMessage;
				eRecordDispositionType leResult = loReject.ValidateRecord(loRecord, out lsMessage);
				if (leResult == eRecordDispositionType.Valid)
					leResult = loIgnore.ValidateRecord(loRecord, out lsMessage);
				return leResult + ":" + lsMessage;
			};
			Assert.Equal("Valid:", lfValidate(msHL7.Replace("|F|", "|Female|")));
			// Both failing fields are reported in one message.
			Assert.Equal("Reject:Validation failed: rejected,  PID.8/XFailed Field Location:  PID.8/X.; and Failed Field Name:  MRN/A1.",
				lfValidate(msHL7.Replace("12345", "A1").Replace("|F|", "|X|")));
			Assert.Equal("Ignore:Validation failed: ignored,  Event/ORMFailed Field Location:  Event/ORM.", lfValidate(msHL7.Replace("ADT", "ORM")));
		}

		[Fact]
		public void BlockerSplitsAStringAndAFileIntoRecords()
		{
			string lsRemaining;
			// The start and end codes match \v and \x1c\r in the data. Text before the first start
			// is dropped, and an unfinished record is returned as remaining.
			Assert.Equal(new[] { "A", "B1" }, new CDataBlocker("11", "28,13", Encoding.ASCII).GetRecords("x\vA\x1c\r\vB1\x1c\r\vC", out lsRemaining));
			Assert.Equal("\vC", lsRemaining);
			// With "0" the markers stay in the record.
			Assert.Equal(new[] { "\vA\x1c\r" }, new CDataBlocker("11", "28,13", Encoding.ASCII, "0").GetRecords("\vA\x1c\r", out lsRemaining));

			string lsFile = Write("in.dat", "\vA\x1c\r\vB1\x1c\r\vC2\x1c\r");
			CDataBlocker loFile = new CDataBlocker("11", "28,13", Encoding.ASCII, "1", lsFile, null);
			// Reading past the last record gives null.
			Assert.Equal(new[] { "A", "B1", "C2", null }, new[] { loFile.ReadNextRecord(), loFile.ReadNextRecord(), loFile.ReadNextRecord(), loFile.ReadNextRecord() });
		}

		[Fact]
		public void FailingFieldsNameTheirCauseAndAMissingXmpFileIsNotRead()
		{
			string[] laCases = {
				"NoSuchFunction(PID.3)", "XMPTranslatorCanNotFindTheDesiredFunction",
				"Foo North", "DataPathIsInvalid",
				"Map(\"nomap\", PID.3)", "ValueMapFileNotFound",
				"$Nope$", "XMPTranslatorInvalidXMPVariable",
				"XMPGlobalVariableGet(\"none\")", "VariableDoesNotExistInGlobalVariableList",
				"GenerateSequenceNumber(\"none.ini\", \"Sequence\", \"Next\")", "INIFileDoesNotExist" };
			for (int i = 0; i < laCases.Length; i += 2)
			{
				Xmp("err.xmp", msHL7In, "X", laCases[i]);
				CIFLException loEx = Assert.Throws<CIFLException>(() => new CXMPTranslator("err.xmp", msDir).Translate("R1", "B1", msHL7));
				Assert.Equal(laCases[i + 1], ((CIFLException)loEx.InnerException).ErrorCode);
				Assert.StartsWith("XMP translation failed in err.xmp, field X: ", loEx.Message);
			}
			// The constructor reads the XMP file, so a missing file fails there.
			Assert.Throws<FileNotFoundException>(() => new CXMPTranslator("none.xmp", msDir));
		}
	}
}
