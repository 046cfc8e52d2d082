using System;
using BELNEREN.ALVIVIA;
using MIME;
using Xunit;

namespace BELNEREN.Tests
{
	public class EMailProcessorTests
	{
		/// <summary>
		/// The attachment paths use index 0. The same list drives parsing and rebuilding.
		/// </summary>
		private static readonly string[] maPaths = {
			"Sender", "ToRecipientList", "CcRecipientList", "BccRecipientList", "Date", "Subject", "Priority",
			"MessageText", "MessageTextEncoding", "MessageTextEncoded", "Attachments[0].FileName",
			"Attachments[0].ContentType", "Attachments[0].ContentTransferEncoding", "Attachments[0].Data" };

		private const string msMessage =
			"From: John Doe <john@example.com>\r\nTo: Jane Roe <jane@example.com>, max@example.com\r\n" +
			"Cc: boss@example.com\r\nSubject: Quarterly report\r\nDate: Wed, 01 May 2024 10:30:00 +0000\r\n" +
			"X-Priority: 2\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"XYZ\"\r\n\r\n" +
			"--XYZ\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 7bit\r\n\r\n" +
			"Hello Jane,\r\nsee attached.\r\n" +
			"--XYZ\r\nContent-Type: text/html; name=\"page.html\"\r\nContent-Disposition: attachment; filename=\"page.html\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n\r\nPHA+aGk8L3A+\r\n--XYZ--\r\n";

		[Fact]
		public void ParsesAMessageAndWritesItBack()
		{
			// Constructed as CDataProcessorFactory.Make does for eDataProcessorType.CEMailProcessor.
			IDataProcessor loParsed = new CEMailProcessor(msMessage);
			// The To list is joined with "; ", and Bcc is null. The date is the local-time
			// ToString, so it is computed the same way here. The text loses its trailing CRLF. The
			// attachment data stays base64.
			string[] laExpected = {
				"John Doe <john@example.com>", "Jane Roe <jane@example.com>; max@example.com", "boss@example.com", null,
				DateTimeOffset.Parse("2024-05-01T10:30:00+00:00").LocalDateTime.ToString(), "Quarterly report", "2",
				"Hello Jane,\r\nsee attached.", "7bit", "Hello Jane,\r\nsee attached.",
				"page.html", "text/html", "base64", "PHA+aGk8L3A+" };
			Assert.Equal(laExpected, Array.ConvertAll(maPaths, loParsed.Get));

			IDataProcessor loBuilt = new CEMailProcessor();
			// Only non-null values are copied, so the null Bcc is skipped.
			foreach (string lsPath in maPaths)
				if (loParsed.Get(lsPath) != null)
					loBuilt.Set(lsPath, loParsed.Get(lsPath));
			// Writing and parsing again must give every value back unchanged.
			Assert.Equal(laExpected, Array.ConvertAll(maPaths, new CEMailProcessor(loBuilt.ToString()).Get));
		}

		[Fact]
		public void AMessageWithoutATextPartParses()
		{
			IDataProcessor loParsed = new CEMailProcessor(
				"From: a@example.com\r\nX-Priority: 3\r\nContent-Type: multipart/mixed; boundary=B\r\n\r\n" +
				"--B\r\nContent-Type: image/gif\r\nContent-Disposition: attachment; filename=a.gif\r\n" +
				"Content-Transfer-Encoding: base64\r\n\r\nR0lGODlh\r\n--B--\r\n");
			Assert.Equal("a.gif", loParsed.Get("Attachments[0].FileName"));
			// With no text part, the text encoding is null.
			Assert.Null(loParsed.Get("MessageTextEncoding"));
		}

		[Theory]
		[InlineData(null, "7bit")]
		[InlineData("a@example.com", null)]
		public void WritesAMessageWithoutASenderOrATextEncoding(string tsSender, string tsEncoding)
		{
			IDataProcessor loBuilt = new CEMailProcessor();
			loBuilt.Set("ToRecipientList", "b@example.com");
			loBuilt.Set("MessageText", "Hi");
			if (tsSender != null)
				loBuilt.Set("Sender", tsSender);
			if (tsEncoding != null)
				loBuilt.Set("MessageTextEncoding", tsEncoding);
			IDataProcessor loParsed = new CEMailProcessor(loBuilt.ToString());
			// A missing sender comes back as null.
			Assert.Equal(new[] { tsSender, "b@example.com", "Hi" }, Array.ConvertAll(new[] { "Sender", "ToRecipientList", "MessageText" }, loParsed.Get));
		}

		[Theory]
		[InlineData("X-Priority: 1 (Highest)\r\n", "1")]
		[InlineData("", "3")]
		public void PriorityIsTheHeadersFirstDigitOrNormalWithoutIt(string tsHeader, string tsExpected)
		{
			// "1 (Highest)" gives its first digit, 1. No X-Priority header gives 3.
			IDataProcessor loParsed = new CEMailProcessor("From: a@example.com\r\n" + tsHeader + "Content-Type: text/plain\r\n\r\nHi\r\n");
			Assert.Equal(tsExpected, loParsed.Get("Priority"));
		}

		[Theory]
		[InlineData(MediaType.Image_jpeg, MediaType.Audio)]
		[InlineData(MediaType.Message, MediaType.Multipart)]
		public void AMediaTypeIsNotInAnotherFamily(MediaType teType, MediaType teFamily)
		{
			// MediaType values are flags: a type ANDed with another family's value is zero.
			Assert.Equal((MediaType)0, teType & teFamily);
		}

		[Fact]
		public void UnknownPathsAndEditsAreRefused()
		{
			IDataProcessor loEMail = new CEMailProcessor();
			Assert.Equal("UnknownOrMissingElement", Assert.Throws<CIFLException>(() => loEMail.Set("Foo", "x")).ErrorCode);
			foreach (Action loEdit in new Action[] { () => loEMail.Append("x"), () => loEMail.Insert("Subject", "x"), () => loEMail.Remove("Subject") })
				Assert.Equal("OperationNotApplicable", Assert.Throws<CIFLException>(loEdit).ErrorCode);
		}
	}
}
