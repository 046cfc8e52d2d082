using System;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	public class Hl7ProcessorTests
	{
		private const string msMessage = "MSH|^~\\&|LAB|HOSP|EHR|CLINIC|20240501103000||ORU^R01|MSG1|P|2.5\r" +
			"PID|1||123^^^MR~456^^^SS||Doe^John||19800101|M\rOBX|1|NM|GLU||5.5\rOBX|2|ST|NOTE^Note||fine&good\r";

		private static IDataProcessor Make(string tsMessage, string tsEncoding = null) =>
			CDataProcessorFactory.Make(eDataProcessorType.CHL7Processor, tsMessage, tsEncoding);

		private static string Code(Action toAction) => Assert.Throws<CIFLException>(toAction).ErrorCode;

		[Theory]
		[InlineData("\r")]
		[InlineData("\r\n")]
		public void ParsesAndGetsByEveryPathForm(string tsSeparator)
		{
			// Segments may end in \r or \r\n. The separator is kept, both in EncodingCharacters
			// and in ToString.
			string lsMessage = msMessage.Replace("\r", tsSeparator);
			CHL7Processor loHL7 = (CHL7Processor)Make(lsMessage);
			Assert.Equal("|^~\\&" + tsSeparator, loHL7.EncodingCharacters);
			// MSH.1 is the field separator itself. [n] picks a repetition or a segment, and a
			// fourth level reaches a subcomponent. A missing field or segment gives null.
			Assert.Equal(new[] { "|", "R01", "Doe", "456", "fine&good", "good", "OBX|2|ST|NOTE^Note||fine&good", null, null },
				Array.ConvertAll(new[] { "MSH.1", "MSH.9.2", "PID.5.1", "PID.3[2].1", "OBX[2].5", "OBX[2].5.1.2", "OBX[2]", "PID.99", "ZZZ.1" }, loHL7.Get));
			// Once a current segment is set, a bare field number is read from it.
			Assert.True(loHL7.SetCurrentSegment("OBX[2]"));
			Assert.Equal("NOTE", loHL7.Get("3.1"));
			// A segment range includes both ends and joins them with the separator.
			Assert.Equal("PID|1||123^^^MR~456^^^SS||Doe^John||19800101|M" + tsSeparator + "OBX|1|NM|GLU||5.5", loHL7.Get("PID", "OBX[1]"));
			Assert.Equal(lsMessage, loHL7.ToString());
		}

		[Fact]
		public void SetsInsertsAndRemovesFieldsAndSegments()
		{
			CHL7Processor loHL7 = (CHL7Processor)Make(msMessage);
			loHL7.Set("PID.5.1", "Roe");
			loHL7.Set("PID.3[2].1", "999");
			loHL7.Set("PID.7", "");
			loHL7.Set("NTE.3", "hello");
			loHL7.SetCurrentSegment("OBX[1]");
			loHL7.Set("6", "mmol/L");
			loHL7.Insert("OBX[1]", "NTE|1||first");
			loHL7.Remove("PID.8");
			loHL7.Remove("OBX[2]");
			Assert.Equal("", loHL7.Get("PID.7"));
			// Setting "" writes "" (two quote marks) but reads back empty. Remove empties PID.8
			// and keeps its separator. NTE was missing, so it is added at the end. Insert goes
			// before OBX[1].
			string lsExpected = "MSH|^~\\&|LAB|HOSP|EHR|CLINIC|20240501103000||ORU^R01|MSG1|P|2.5\rPID|1||123^^^MR~999^^^SS||Roe^John||\"\"|\r" +
				"NTE|1||first\rOBX|1|NM|GLU||5.5|mmol/L\rNTE|||hello\r";
			Assert.Equal(lsExpected, loHL7.ToString());
			Assert.Equal(lsExpected, loHL7.DeepCopy().ToString());
		}

		[Fact]
		public void AFieldPathBeforeAnySegmentIsChosenFindsNoSegment()
		{
			CHL7Processor loHL7 = (CHL7Processor)Make(msMessage);
			// With no current segment, a bare field path reads null and cannot be set.
			Assert.Null(loHL7.Get("3"));
			Assert.Equal("SegmentNameIsRequired", Code(() => loHL7.Set("3", "x")));
		}

		[Fact]
		public void SettingASegmentToNullClearsItDownToItsName()
		{
			CHL7Processor loHL7 = (CHL7Processor)Make(msMessage);
			loHL7.Set("OBX[2]", null);
			Assert.Equal("OBX", loHL7.Get("OBX[2]"));
		}

		[Fact]
		public void GeneratesAnAcknowledgementAndEscapes()
		{
			// The ACK swaps sender and receiver, and the original control ID MSG1 comes back in
			// MSH.10 and MSA.2. MSH.7 is a 14-digit timestamp.
			IDataProcessor loAck = Make(((CHL7Processor)Make(msMessage)).GenerateAck("AE"));
			Assert.Equal(new[] { "EHR", "CLINIC", "LAB", "HOSP", "ACK", "MSG1", "AE", "MSG1" },
				Array.ConvertAll(new[] { "MSH.3", "MSH.4", "MSH.5", "MSH.6", "MSH.9", "MSH.10", "MSA.1", "MSA.2" }, loAck.Get));
			Assert.Equal(14, loAck.Get("MSH.7").Length);
			string lsEscaped = CHL7Processor.Escape("|^~\\&", "a|b^c~d\\e&f");
			Assert.Equal("a\\F\\b\\S\\c\\R\\d\\E\\e\\T\\f", lsEscaped);
			Assert.Equal("a|b^c~d\\e&f", CHL7Processor.UnEscape("|^~\\&", lsEscaped));
		}

		[Fact]
		public void BadPathsEncodingsAndValuesAreRefused()
		{
			CHL7Processor loHL7 = (CHL7Processor)Make(msMessage);
			// Refused: an unknown segment, field 0, a non-number, five levels, repetition 0 and an
			// empty level.
			foreach (string lsPath in new[] { "PI.1", "PID.0", "PID.x", "PID.1.2.3.4", "PID[0].1", "PID..1" })
				Assert.Equal("DataPathIsInvalid", Code(() => loHL7.Get(lsPath)));
			Assert.Equal("RepeatersNotAllowed", Code(() => loHL7.Get("PID.3[2].1[2]")));
			// A range must run forward.
			Assert.Equal("SegmentIndexesOutOfRange", Code(() => loHL7.Get("OBX", "PID")));
			// A value holding a component separator is refused, not escaped.
			Assert.Equal("HL7SegmentDelimitersFound", Code(() => loHL7.Set("PID.5.1", "a^b")));
			Assert.Equal("AckCodeMustBeAA_AE_AR", Code(() => loHL7.GenerateAck("XX")));
			Assert.Equal("EncodingCharaterStringIsNotValid", Code(() => Make(null, "|^~")));
			Assert.Equal("EncodingCharaterStringIsNotValid", Code(() => CHL7Processor.Escape("|^", "x")));
			// Without MSH or given encoding characters, a message cannot be parsed.
			Assert.Equal("RequiresEncodingCharacters", Code(() => Make("PID|1")));
			Assert.Equal("InvalidHL7SegmentName", Code(() => Make("MSH|^~\\&|A\rPIDX|1\r")));
			Assert.Equal("EmptyHL7DataProcessor", Code(() => Make(null, "|^~\\&\r").ToString()));
		}
	}
}
