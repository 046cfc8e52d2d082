using System;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	public class FlatProcessorTests
	{
		private static IDataProcessor Make(eDataProcessorType teType, string tsMessage, string tsEncoding) =>
			CDataProcessorFactory.Make(teType, tsMessage, tsEncoding);

		private static string Code(Action toAction) => Assert.Throws<CIFLException>(toAction).ErrorCode;

		[Fact]
		public void TheFactoryTakesEmptyStringsAsNoneAndRefusesAnUnknownType()
		{
			// Every type except Unknown is built from "" for both message and encoding.
			foreach (eDataProcessorType leType in Enum.GetValues(typeof(eDataProcessorType)))
				if (leType != eDataProcessorType.Unknown)
					Assert.Equal(leType, Make(leType, "", "").DataProcessorType);
			Assert.Equal("IFLMESSAGE_052", Code(() => Make(eDataProcessorType.Unknown, null, null)));
		}

		[Fact]
		public void DelimitedGetsSetsInsertsRemovesAndCopies()
		{
			IDataProcessor loDelimited = Make(eDataProcessorType.CDelimitedProcessor, "a,b,,d", ",");
			// Fields of "a,b,,d" are indexed from 0, and "d.3" is the same as "3". An index past
			// the end gives null.
			Assert.Equal(new[] { "a", "d", null }, Array.ConvertAll(new[] { "0", "d.3", "9" }, loDelimited.Get));
			// A range joins its fields with the separator: field 1 "b" and field 2 "" make "b,". A
			// null start means field 0.
			Assert.Equal("b,", loDelimited.Get("1", "d.2"));
			Assert.Equal("a,b", loDelimited.Get(null, "1"));
			// After Set 5: a,b,,d,,f. Insert d.1: a,p,q,b,,d,,f. Remove 0 empties field 0 but
			// keeps its place. Append adds m.
			loDelimited.Set("5", "f");
			loDelimited.Insert("d.1", "p,q");
			loDelimited.Remove("0");
			loDelimited.Append("m");
			Assert.Equal(",p,q,b,,d,,f,m", loDelimited.ToString());
			Assert.Equal(",p,q,b,,d,,f,m", loDelimited.DeepCopy().ToString());
			// The trailing CRLF is dropped, but trailing empty fields are kept.
			Assert.Equal("\tb\t\t", Make(eDataProcessorType.CDelimitedProcessor, "\tb\t\t\r\n", "\t").ToString());
		}

		[Fact]
		public void DelimitedRefusesBadPathsValuesAndEncodings()
		{
			IDataProcessor loDelimited = Make(eDataProcessorType.CDelimitedProcessor, "a,b", ",");
			Assert.Equal("DataPathMustBeIntegerAndGreaterThan0", Code(() => loDelimited.Get("x")));
			Assert.Equal("DataPathMustBeIntegerAndGreaterThan0", Code(() => loDelimited.Get("-1")));
			Assert.Equal("TsdataValueCannotContainSeparator", Code(() => loDelimited.Set("1", "x,y")));
			Assert.Equal("PathIsNullOrNotExists", Code(() => loDelimited.Insert("9", "x")));
			Assert.Equal("SetEncodingCharOnceOnly", Code(() => loDelimited.EncodingCharacters = "|"));
			IDataProcessor loNone = Make(eDataProcessorType.CDelimitedProcessor, "a,b", null);
			Assert.Equal("RequiresEncodingCharacters", Code(() => loNone.Set("0", "a")));
			// With no separator, Set and ToString are refused under different codes.
			Assert.Equal("EncodingCharactersCanNotBeNull", Code(() => loNone.ToString()));
			Assert.Equal("EmptyDelimitedProcessor", Code(() => Make(eDataProcessorType.CDelimitedProcessor, null, ",").Get("0")));
		}

		[Fact]
		public void FixedLengthGetsSetsAndCopies()
		{
			// Widths 3,5,10 cut the 18 characters into ABC, 12345 and "Hello" plus 5 spaces. Index
			// 3 is past the last field.
			IDataProcessor loFixed = Make(eDataProcessorType.CFixedLengthProcessor, "ABC12345Hello     ", "3,5,10");
			Assert.Equal(new[] { "ABC", "Hello     ", null }, Array.ConvertAll(new[] { "0", "f.2", "3" }, loFixed.Get));
			// An end past the last field stops at the last one.
			Assert.Equal("12345Hello     ", loFixed.Get("f.1", "9"));
			// Set pads to the field width ("9" plus 4 spaces) and cuts longer values
			// ("abcdefghij", 10 of 15).
			loFixed.Set("1", "9");
			loFixed.Set("f.2", "abcdefghijklmno");
			Assert.Equal("ABC9    abcdefghij", loFixed.ToString());
			Assert.Equal("ABC9    abcdefghij", loFixed.DeepCopy().ToString());
			// Built with no message, it writes 2+3 spaces. A field never set reads as null, yet it
			// is written padded.
			IDataProcessor loBuilt = Make(eDataProcessorType.CFixedLengthProcessor, null, "2,3");
			Assert.Equal("     ", loBuilt.DeepCopy().ToString());
			loBuilt.Set("1", "ab");
			Assert.Null(loBuilt.Get("0"));
			Assert.Equal("  ab ", loBuilt.ToString());
			Assert.Equal("  ab ", loBuilt.Get("0", "f.1"));
		}

		[Fact]
		public void FixedLengthWarnsOfAWrongLengthAndRefusesEdits()
		{
			CFixedLengthProcessor loFixed = new CFixedLengthProcessor("3,5,10");
			// Too short an input is only a warning. It is kept and padded to the 18-character
			// total.
			Assert.True(Assert.Throws<CIFLException>(() => loFixed.Parse("ABC12")).IsWarning);
			Assert.Equal("ABC12             ", loFixed.ToString());
			foreach (string lsEncoding in new[] { "3,x", "3,0", "3,,4" })
				Assert.Equal("InvalidEncodingCharacterList", Code(() => Make(eDataProcessorType.CFixedLengthProcessor, null, lsEncoding)));
			Assert.Equal("FixedLengthFieldDoesNotExist", Code(() => loFixed.Set("5", "x")));
			Assert.Equal("NonNumericOrEmptyFixedLengthDataPath", Code(() => loFixed.Get("x")));
			foreach (Action loEdit in new Action[] { () => loFixed.Append("x"), () => loFixed.Insert("1", "x"), () => loFixed.Remove("1") })
				Assert.Equal("MethodNotImplemented", Code(loEdit));
			Assert.Equal("EmptyFixedLengthProcessor", Code(() => Make(eDataProcessorType.CFixedLengthProcessor, null, null).Get("0")));
		}

		[Fact]
		public void PrinterDumpReadsLinesBySelector()
		{
			const string lsDump = "INVOICE No: 4711 Date: 2024-05-01\r\nCustomer: ACME Corp's shop\r\nTotal: 1,250.50 EUR\r\n";
			IDataProcessor loDump = Make(eDataProcessorType.CPrinterDumpProcessor, lsDump, null);
			// Selectors are [start,length], [start] to end, a quoted literal to start after, and
			// start-literal to stop before. \' is an apostrophe inside a literal.
			Assert.Equal(new[] { "INVOICE", "4711 Date: 2024-05-01", "4711", "No: 4711", "05", "4711", "ACME Corp", "ACME Corp's shop", ".50", "", null },
				Array.ConvertAll(new[] { "0 [0,7]", "0 [12]", "0 ['No: ',4]", "0 [8-' Date']", "0 ['Date: 2024-'-'-01']", "0 ['No: '-' ']",
					"1 ['Customer: '-'\\'s']", "1 ['Customer: ']", "2 ['Total: 1,250',3]", "3 [0]", "4 [0,1]" }, loDump.Get));
			Assert.False(loDump.Exists("4 [0]"));
			Assert.Equal(lsDump, loDump.DeepCopy().ToString());
			// The encoding character, when given, is the line separator.
			Assert.Equal("c", Make(eDataProcessorType.CPrinterDumpProcessor, "a;b;c", ";").Get("2 [0]"));
		}

		[Fact]
		public void PrinterDumpRefusesEditsAndBadSelectors()
		{
			IDataProcessor loDump = Make(eDataProcessorType.CPrinterDumpProcessor, "line", null);
			// The dump is read-only, and ranges are not supported.
			foreach (Action loEdit in new Action[] { () => loDump.Set("0 [0]", "x"), () => loDump.Insert("0 [0]", "x"),
				() => loDump.Remove("0 [0]"), () => loDump.Append("x"), () => loDump.Get("0 [0]", "0 [1]") })
				Assert.Equal("BadMethodCall", Code(loEdit));
			foreach (string lsPath in new[] { "x [0,1]", "0 []", "0 [abc]" })
				Assert.Equal("XPathInvalid", Code(() => loDump.Get(lsPath)));
			Assert.Equal("SetEncodingCharOnceOnly", Code(() => loDump.EncodingCharacters = "\n"));
			Assert.Equal("EmptyPrinterDumpProcessor", Code(() => Make(eDataProcessorType.CPrinterDumpProcessor, "", "").Get("0 [0]")));
		}
	}
}
