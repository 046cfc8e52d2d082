using System;
using System.Globalization;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	public class X12ProcessorTests
	{
		/// <summary>
		/// ISA elements have fixed widths. The two characters after the last element give the
		/// sub-element separator and the segment terminator, so the encoding reads "*&gt;~".
		/// </summary>
		private const string msISA = "ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *240501*1030*U*00401*000000001*0*P*>~";
		private const string msMessage = msISA + "GS*PO*SENDER*RECEIVER*20240501*1030*17*X*004010~ST*850*0001~BEG*00*SA*PO-1**20240501~" +
			"N1*BT*ACME~N1*ST*Shop*92*S12~PO1*1*3*EA*9.5**VP*SKU1~PO1*2*4*EA*1.25**VP*SKU2>X~";

		private static CX12Processor Make(string tsMessage, string tsEncoding = null) =>
			(CX12Processor)CDataProcessorFactory.Make(eDataProcessorType.CX12Processor, tsMessage, tsEncoding);

		private static string Code(Action toAction) => Assert.Throws<CIFLException>(toAction).ErrorCode;

		[Fact]
		public void ParsesAndGetsByEveryPathForm()
		{
			CX12Processor loX12 = Make(msMessage);
			Assert.Equal("*>~", loX12.EncodingCharacters);
			// Path forms: element 3; the first N1 whose element 1 is ST; the second N1;
			// sub-element 2 of element 7 (SKU2>X); a whole segment without its terminator; a
			// missing occurrence or qualifier gives null; ISA padding is kept.
			Assert.Equal(new[] { "PO-1", "Shop", "S12", "X", "ST*850*0001", null, null, "SENDER         " },
				Array.ConvertAll(new[] { "BEG.3", "N1['ST'].2", "N1[2].4", "PO1[2].7.2", "ST", "N1[3]", "N1['XX'].2", "ISA.6" }, loX12.Get));
			Assert.True(loX12.SetCurrentSegment("N1[2]"));
			Assert.Equal("Shop", loX12.Get("2"));
			// Returns the segments from the first N1 up to, but not including, PO1, terminators
			// included.
			Assert.Equal("N1*BT*ACME~N1*ST*Shop*92*S12~", loX12.Get("N1", "PO1"));
			Assert.Equal(msMessage, loX12.ToString());
		}

		[Fact]
		public void SetsInsertsRemovesAndCopies()
		{
			// A line break after each terminator is kept when written back.
			CX12Processor loX12 = Make(msMessage.Replace("~", "~\r\n"));
			loX12.Set("BEG.3", "PO-2");
			loX12.Set("N1['ST'].2", "Store");
			loX12.Set("PO1[2].7.2", "Y");
			// ISA.6 is padded back to its 15-character width.
			loX12.Set("ISA.6", "ME");
			// Setting a segment that does not exist appends it at the end, with an empty element
			// 1: REF**R1~.
			loX12.Set("REF.2", "R1");
			loX12.Insert("PO1[1]", "DTM*002*20240510");
			// Removing an element empties it but keeps its separator, so Shop*92*S12 becomes
			// Store*92*.
			loX12.Remove("N1[2].4");
			loX12.Remove("N1[1]");
			string lsExpected = msMessage.Replace("SENDER         *ZZ", "ME             *ZZ").Replace("PO-1", "PO-2").Replace("N1*BT*ACME~", "")
				.Replace("Shop*92*S12", "Store*92*").Replace("PO1*1", "DTM*002*20240510~PO1*1").Replace("SKU2>X", "SKU2>Y") + "REF**R1~";
			Assert.Equal(lsExpected.Replace("~", "~\r\n"), loX12.ToString());
			IDataProcessor loCopy = loX12.DeepCopy();
			Assert.Equal("17", loCopy.Get("GS.6"));
			Assert.Equal(loX12.ToString(), loCopy.ToString());
		}

		[Fact]
		public void SetsAndRemovesByElementOfTheCurrentSegment()
		{
			CX12Processor loX12 = Make(msMessage);
			Assert.True(loX12.SetCurrentSegment("N1[2]"));
			loX12.Set("2", "Store");
			loX12.Remove("4");
			Assert.True(loX12.SetCurrentSegment("ISA"));
			loX12.Set("6", "ME");
			Assert.Equal(msMessage.Replace("SENDER         *ZZ", "ME             *ZZ").Replace("Shop*92*S12", "Store*92*"), loX12.ToString());
		}

		[Fact]
		public void SetsASubElementBeyondTheEndOfASegment()
		{
			CX12Processor loX12 = Make(msMessage);
			// BEG ends at element 5. Setting 7.2 adds an empty element 6 and writes element 7 as
			// >A.
			loX12.Set("BEG.7.2", "A");
			Assert.Equal("", loX12.Get("BEG.6.1"));
			Assert.Equal(msMessage.Replace("**20240501~", "**20240501**>A~"), loX12.ToString());
		}

		[Fact]
		public void MovesToEverySegmentUpToTheLast()
		{
			CX12Processor loX12 = Make(msMessage);
			loX12.ResetCurrentSegment();
			int lnMoves = 0;
			while (loX12.MoveToNextSegment())
				lnMoves++;
			Assert.Equal(loX12.GetSegmentCount(), lnMoves);
			// Moves start before the first segment and stop on the last one, so the move count
			// equals the segment count.
			Assert.Equal("PO1[2]", loX12.CurrentSegmentDataPath);
		}

		[Fact]
		public void GeneratesTheTrailersOfAn850()
		{
			CX12Processor loX12 = Make(msMessage);
			loX12.Append(loX12.GenerateCTTSegment("ST", null, null));
			loX12.Append(loX12.GenerateSESegment("ST", null));
			loX12.Append(loX12.GenerateGESegment(null));
			loX12.Append(loX12.GenerateIEASegment("00000"));
			// CTT*2*7: two PO1 lines with quantities 3+4. SE*8: ST through SE. GE*1*17: one
			// transaction, control number from GS.6. IEA pads the count to the five digits of
			// "00000".
			Assert.EndsWith("SKU2>X~CTT*2*7~SE*8*0001~GE*1*17~IEA*00001*000000001~", loX12.ToString());
			Assert.True(loX12.validateX12Record());
		}

		[Fact]
		public void TrailersOfATransactionFollowedByAnotherCountOnlyItsOwnSegments()
		{
			CX12Processor loX12 = Make(msMessage + "ST*850*0002~BEG*00*SA*PO-2**20240501~PO1*1*5*EA*2**VP*SKU3~");
			// Counting stops at the next ST. SE*7 covers ST, BEG, two N1, two PO1 and SE.
			Assert.Equal("CTT*2*7~", loX12.GenerateCTTSegment("ST[1]", null, null));
			Assert.Equal("SE*7*0001~", loX12.GenerateSESegment("ST[1]", null));
			// An ST that is not there is refused, not counted from the segment looked up last.
			loX12.Get("PO1[3].2");
			Assert.Equal("EmptyX12SegmentBlock", Code(() => loX12.GenerateCTTSegment("ST[3]", null, null)));
			Assert.Equal("EmptyX12SegmentBlock", Code(() => loX12.GenerateSESegment("ST[3]", null)));
		}

		[Fact]
		public void TheCttHashTotalReadsAndWritesADecimalPointInAnyCulture()
		{
			CultureInfo loCulture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				// 2.5 + 1.25 = 3.75 under a culture whose decimal separator is a comma, and the
				// output uses a point.
				Assert.Equal("CTT*2*3.75~", Make(msMessage.Replace("PO1*1*3*", "PO1*1*2.5*").Replace("PO1*2*4*", "PO1*2*1.25*")).GenerateCTTSegment("ST", null, null));
			}
			finally
			{
				CultureInfo.CurrentCulture = loCulture;
			}
		}

		[Fact]
		public void BadPathsEncodingsAndSegmentsAreRefused()
		{
			CX12Processor loX12 = Make(msMessage);
			Assert.Equal("InvalidX12SegmentName", Code(() => loX12.Get("B.1")));
			Assert.Equal("InvalidX12SegmentPath", Code(() => loX12.Get("N1['ST'.2")));
			Assert.Equal("ElementIndexOutOfRange", Code(() => loX12.Get("BEG.9")));
			Assert.Equal("InvalidUseOfSegmentSeparatorToSet", Code(() => loX12.Set("BEG.3", "a*b")));
			Assert.Equal("InvalidX12ISALength", Code(() => loX12.Set("ISA.6", "SENDERNAMEWAYTOOLONG")));
			// A second ISA cannot be appended.
			Assert.Equal("AttemptedSegmentDuplication", Code(() => loX12.Append(msISA)));
			Assert.Equal("InvalidX12ISALength", Code(() => Make(msMessage.Replace("*SENDER         *ZZ*RECEIVER       *", "*SENDER*ZZ*RECEIVER                      *"))));
			// A two-character encoding is refused. A valid one with no message gives a processor
			// whose lookups throw.
			Assert.Equal("InvalidEncodingCharacters", Code(() => Make(null, "*~")));
			Assert.Equal("EmptyX12DataProcessor", Code(() => Make(null, "*>~").Get("ST")));

			// Insert before a segment that is not there changes nothing, also after an earlier lookup.
			loX12 = Make(msMessage);
			loX12.Get("BEG.3");
			// Inserting before a missing segment throws and leaves the message unchanged.
			Assert.Equal("EmptyX12SegmentBlock", Code(() => loX12.Insert("REF", "DTM*002*20240510")));
			Assert.Equal(msMessage, loX12.ToString());
		}
	}
}
