using System;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	public class TokenXmlProcessorTests
	{
		/// <summary>
		/// Fixed-width header: QueueFrom 10, QueueTo 10, Command 8, RequestId 8, which is 36
		/// characters before the first token.
		/// </summary>
		private const string msHeader = "NODE1     NODE2     ORDER   REQ00042";
		/// <summary>
		/// Each token is written as \Name:value. Inside a value, "::" reads as ":" and a doubled
		/// backslash as one backslash, so Note holds a:b\c. Addr holds XML, so Addr.City reads
		/// inside it.
		/// </summary>
		private const string msTokens = msHeader + "\\Name:Smith\\Addr:<City>Bonn</City><Zip>53111</Zip>\\Note:a::b\\\\c";

		private static IDataProcessor Make(eDataProcessorType teType, string tsMessage) => CDataProcessorFactory.Make(teType, tsMessage, null);

		private static string Code(Action toAction) => Assert.Throws<CIFLException>(toAction).ErrorCode;

		[Fact]
		public void TokensParseGetSetInsertRemoveAndWriteBack()
		{
			CTokenProcessor loToken = (CTokenProcessor)Make(eDataProcessorType.CTokenProcessor, msTokens);
			// A missing token, or a missing child inside an XML value, gives null rather than an
			// error.
			Assert.Equal(new[] { "NODE1     ", "ORDER   ", "REQ00042", "Smith", "Bonn", "a:b\\c", null, null },
				Array.ConvertAll(new[] { "QueueFrom", "Command", "RequestId", "Name", "Addr.City", "Note", "Addr.Street", "Missing" }, loToken.Get));
			Assert.Equal(msTokens, loToken.ToString());
			// Get(from, to) returns the raw text from the first token up to, but not including,
			// the second.
			Assert.Equal("\\Name:Smith\\Addr:<City>Bonn</City><Zip>53111</Zip>", loToken.Get("Name", "Addr"));
			// With a null start, the range begins at the header, so it ends after Command at
			// character 28.
			Assert.Equal(msHeader.Substring(0, 28), loToken.Get(null, "Command"));
			loToken.Set("Addr.City", "Koeln");
			loToken.Set("Command", "LONGCOMMAND");
			loToken.Set("Extra", "x");
			loToken.Insert("Name", "\\A:1\\B:2");
			loToken.Remove("Note");
			loToken.Remove("QueueTo");
			// Command is cut to its 8 characters, giving LONGCOMM. Insert goes right after Name.
			// Set of an unknown name appends at the end. Removing the header field QueueTo leaves
			// it in place.
			string lsExpected = "NODE1     NODE2     LONGCOMMREQ00042\\Name:Smith\\A:1\\B:2\\Addr:<City>Koeln</City><Zip>53111</Zip>\\Extra:x";
			Assert.Equal(lsExpected, loToken.ToString());
			Assert.Equal(lsExpected, loToken.DeepCopy().ToString());
			// An XML value is written as escaped text, not as child elements.
			Assert.Equal("<R><Name>Smith</Name><A>1</A><B>2</B><Addr>&lt;City&gt;Koeln&lt;/City&gt;&lt;Zip&gt;53111&lt;/Zip&gt;</Addr><Extra>x</Extra></R>",
				loToken.ToXML("R"));
		}

		[Fact]
		public void TokensRefuseCorruptMessagesAndBadNames()
		{
			// Refused: text not starting with a backslash, a token with no colon, and a name
			// containing a space.
			foreach (string lsMessage in new[] { msHeader + "Name:x", msHeader + "\\Name", msHeader + "\\bad name:x" })
				Assert.Equal("CorruptedDataObject", Code(() => Make(eDataProcessorType.CTokenProcessor, lsMessage)));
			IDataProcessor loToken = Make(eDataProcessorType.CTokenProcessor, msTokens);
			// A dotted Set only changes a child that already exists. It does not create Street,
			// and it does not create a new parent.
			Assert.Equal("TokenNotInContext", Code(() => loToken.Set("Addr.Street", "x")));
			Assert.Equal("TokenNotInContext", Code(() => loToken.Set("New.Child", "x")));
			Assert.Equal("InvalidTokenName", Code(() => loToken.Set("a\\b", "x")));
			Assert.Equal("InvalidTokenName", Code(() => loToken.Insert("a.b", "\\C:3")));
			// A range end of null is only accepted with a null start; a dotted name cannot start a
			// range.
			Assert.Equal("InvalidTokenName", Code(() => loToken.Get("Addr.City", null)));
			Assert.Equal("SetEncodingCharsTokenNotSupported", Code(() => loToken.EncodingCharacters = "x"));
		}

		[Fact]
		public void XmlGetsSetsInsertsRemovesAndTransforms()
		{
			CXMLDataProcessor loXml = (CXMLDataProcessor)Make(eDataProcessorType.CXMLDataProcessor,
				"<Order id=\"7\"><Customer>ACME</Customer><Item><Sku>A1</Sku></Item><Item><Sku>B2</Sku></Item></Order>");
			Assert.Equal(new[] { "ACME", "7", "B2", null }, Array.ConvertAll(new[] { "/Order/Customer", "/Order/@id", "/Order/Item[2]/Sku", "/Order/Nope" }, loXml.Get));
			loXml.Set("/Order/Customer", "Globex");
			loXml.Set("/Order/Ship/City", "Bonn");
			// Inserting at Item[1] puts the new Item first. The old second Item becomes Item[3],
			// which is the one removed below.
			loXml.Insert("/Order/Item[1]", "Z");
			loXml.Insert("/Order/Ship/@zip", "53111");
			// A predicate in the inserted path creates the element with that attribute.
			loXml.Insert("/Order/Line[@no='3']/Text", "t3");
			loXml.Remove("/Order/Item[3]");
			string lsExpected = "<Order id=\"7\"><Customer>Globex</Customer><Item>Z</Item><Item><Sku>A1</Sku></Item>" +
				"<Ship zip=\"53111\"><City>Bonn</City></Ship><Line no=\"3\"><Text>t3</Text></Line></Order>";
			Assert.Equal(lsExpected, loXml.ToString());
			Assert.Equal(lsExpected, loXml.DeepCopy().ToString());
			Assert.Equal("<Out>Globex</Out>", loXml.Transform("<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">" +
				"<xsl:output omit-xml-declaration=\"yes\"/><xsl:template match=\"/\"><Out><xsl:value-of select=\"/Order/Customer\"/></Out></xsl:template></xsl:stylesheet>"));
			// With no message the document starts empty. Set builds the root from the path, and
			// Append adds under that root.
			IDataProcessor loBuilt = Make(eDataProcessorType.CXMLDataProcessor, null);
			loBuilt.Set("/R/A", "1");
			loBuilt.Append("<B>2</B>");
			Assert.Equal("<R><A>1</A><B>2</B></R>", loBuilt.ToString());
		}

		[Fact]
		public void TokensInsertValuesWithEscapedBackslashes()
		{
			CTokenProcessor loToken = (CTokenProcessor)Make(eDataProcessorType.CTokenProcessor, msHeader + "\\Name:Smith");
			// An escaped backslash in an inserted value reads back as one backslash but is written
			// out still doubled.
			loToken.Insert("Name", "\\Path:a\\\\b\\Id:1");
			Assert.Equal(new[] { "a\\b", "1" }, new[] { loToken.Get("Path"), loToken.Get("Id") });
			Assert.Equal(msHeader + "\\Name:Smith\\Path:a\\\\b\\Id:1", loToken.ToString());
		}

		[Fact]
		public void TokensParseValuesStartingWithAColon()
		{
			// The first colon ends the name and "::" then reads as one colon, giving ":30".
			IDataProcessor loToken = Make(eDataProcessorType.CTokenProcessor, msHeader + "\\Time:::30");
			Assert.Equal(":30", loToken.Get("Time"));
		}

		[Fact]
		public void XmlInsertsPredicateStepsRemovesAttributesAndAppendsSiblings()
		{
			IDataProcessor loXml = Make(eDataProcessorType.CXMLDataProcessor, "<Order id=\"7\"/>");
			loXml.Remove("/Order/@id");
			loXml.Insert("/Order/Line[Code='X']/Qty", "5");
			Assert.Equal("<Order><Line><Code>X</Code><Qty>5</Qty></Line></Order>", loXml.ToString());
			IDataProcessor loBuilt = Make(eDataProcessorType.CXMLDataProcessor, null);
			// The first appended element becomes the root and later siblings go under it. Built
			// this way, the output carries an XML declaration.
			loBuilt.Append("<R><A>1</A></R><B>2</B>");
			Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><R><A>1</A><B>2</B></R>", loBuilt.ToString());
		}

		[Fact]
		public void XmlRefusesRelativeOrForeignInsertPaths()
		{
			IDataProcessor loXml = Make(eDataProcessorType.CXMLDataProcessor, "<Order/>");
			// Insert needs an absolute path whose first step names the existing root.
			Assert.Throws<ArgumentException>(() => loXml.Insert("Order/X", "1"));
			Assert.Throws<ArgumentException>(() => loXml.Insert("/Other/X", "1"));
			Assert.Null(loXml.Get("/Order", "/Order"));
		}
	}
}
