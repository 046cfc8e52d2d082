using System;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	public class DatabaseProcessorTests
	{
		/// <summary>
		/// Columns come out in name order (Age before Name) whatever order they were set in. Values
		/// are unquoted, and &amp; is escaped as &amp;amp; inside Text.
		/// </summary>
		private const string msInsert = "<Text>Insert into P (Age,Name) Values (42,A &amp; B)</Text>";
		private const string msUpdate = "<Text>Update P Set Age=42,Name=A &amp; B Where Id=7 and Site=B</Text>";

		private static IDataProcessor Make(string tsMessage, string tsEncoding) =>
			CDataProcessorFactory.Make(eDataProcessorType.CDatabaseProcessor, tsMessage, tsEncoding);

		private static string Code(Action toAction) => Assert.Throws<CIFLException>(toAction).ErrorCode;

		[Fact]
		public void SelectParsesGetsSetsAndWritesTheRecord()
		{
			IDataProcessor loDb = Make("<Record><Name>O'Hara &amp; Co</Name><Empty></Empty><Id>7</Id></Record>", "Select");
			Assert.Equal(new[] { "O'Hara & Co", "", "7" }, Array.ConvertAll(new[] { "Name", "Empty", "Id" }, loDb.Get));
			loDb.Set("City", "Bonn");
			loDb.Insert("Key.Id", "7");
			loDb.Remove("Empty");
			// Columns are written in name order. The apostrophe comes out as &#39; and the removed
			// column is gone. Key.Id is not written but is still readable, also from the copy.
			const string lsExpected = "<Record><City>Bonn</City><Id>7</Id><Name>O&#39;Hara &amp; Co</Name></Record>";
			Assert.Equal(lsExpected, loDb.ToString());
			IDataProcessor loCopy = loDb.DeepCopy();
			Assert.Equal(lsExpected, loCopy.ToString());
			Assert.Equal("7", loCopy.Get("Key.Id"));
		}

		[Fact]
		public void SelectReadsASelfClosingColumnAsEmptyAndTheNextAsUsual()
		{
			IDataProcessor loDb = Make("<Record><City/><Note>x</Note></Record>", "Select");
			Assert.Equal(new[] { "", "x" }, Array.ConvertAll(new[] { "City", "Note" }, loDb.Get));
		}

		[Theory]
		[InlineData("Update,P", msUpdate)]
		[InlineData("Insert,P", msInsert)]
		[InlineData("InsertUpdate,P", msInsert + msUpdate)]
		[InlineData("UpdateInsert,P", msUpdate + msInsert)]
		[InlineData("Delete,P", "<Text>Delete from P Where Id=7 and Site=B</Text>")]
		[InlineData("StoredProcedure,spSave", "<StoredProcedure name='spSave'><Parameter name='Name' dbtype='VarChar' direction='Input' size='50'>A</Parameter>" +
			"<Parameter name='Ret' dbtype='Int' direction='Output' ></Parameter></StoredProcedure>")]
		public void EachStatementEncodingWritesItsCommandAndCopies(string tsEncoding, string tsExpected)
		{
			// All six fields are set for every encoding. The statements show which are used: plain
			// names for Insert/Update, Key.* joined by "and" for Where, typed paths for
			// StoredProcedure only.
			IDataProcessor loDb = Make(null, tsEncoding);
			foreach (string[] laField in new[] { new[] { "Name", "A & B" }, new[] { "Age", "42" }, new[] { "Key.Id", "7" },
				new[] { "Key.Site", "B" }, new[] { "Name.VarChar.Input.50", "A" }, new[] { "Ret.Int.Output", "" } })
				loDb.Set(laField[0], laField[1]);
			Assert.Equal(tsExpected, loDb.ToString());
			Assert.Equal(tsExpected, loDb.DeepCopy().ToString());
			// WhereClause replaces the Key.* conditions, and > is escaped as &gt;.
			loDb.Set("WhereClause", "Id > 5");
			Assert.Equal(tsExpected.Replace("Id=7 and Site=B", "Id &gt; 5"), loDb.ToString());
		}

		[Fact]
		public void BadEncodingsAndUnsupportedCallsAreRefused()
		{
			Assert.Equal("UnrecognizedEncodingCharacters", Code(() => Make(null, "Merge,P")));
			IDataProcessor loDb = Make(null, "Update,P");
			Assert.Equal("SetEncodingCharOnceOnly", Code(() => loDb.EncodingCharacters = "Select"));
			// Parse is for Select only.
			Assert.Equal("CDataProcessorInputEncodingCharacterMustEqualSelect", Code(() => loDb.Parse("<Record/>")));
			Assert.Equal("RequiresEncodingCharacters", Code(() => new CDatabaseProcessor().Parse("<Record/>")));
			// A whitespace-only message counts as none.
			Assert.Equal("ParseMessageIsRequired", Code(() => new CDatabaseProcessor("Select").Parse(" ")));
			Assert.Equal("MethodNotSupported", Code(() => loDb.Append("x")));
			Assert.Equal("MethodNotSupported", Code(() => loDb.Get("a", "b")));
		}
	}
}
