using System;
using System.IO;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	public class IniAccessorTests : IDisposable
	{
		private readonly string msDir = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N"));

		public IniAccessorTests()
		{
			Directory.CreateDirectory(msDir);
		}

		public void Dispose()
		{
			Directory.Delete(msDir, true);
		}

		[Fact]
		public void SetKeyWritesAtOnceAndANewAccessorReadsItBack()
		{
			string lsFile = Path.Combine(msDir, "process.ini");
			CINIAccessor loWriter = new CINIAccessor(lsFile);
			loWriter.SetKey("SequenceNumber", "BatchId", "7");
			loWriter.SetKey("Batch", "Type", "Counter");
			// A null value still adds the key, since GetKeys lists Next.
			loWriter.SetKey("SequenceNumber", "Next", null);
			// Setting a key again replaces its value in place. Keys and sections keep the order of
			// their first write.
			loWriter.SetKey("SequenceNumber", "BatchId", "8");

			// A second accessor sees every change, so SetKey writes the file at once.
			CINIAccessor loReader = new CINIAccessor(lsFile);
			Assert.Equal("8", loReader.GetKeyValue("SequenceNumber", "BatchId"));
			Assert.Equal("Counter", loReader.GetKeyValue("Batch", "Type"));
			Assert.Equal(new[] { "BatchId", "Next" }, loReader.GetKeys("SequenceNumber"));
			Assert.Equal(new[] { "SequenceNumber", "Batch" }, loReader.Sections);
		}

		[Fact]
		public void MissingGivesNullAndTheDefaultFormGivesTheDefaultOnlyForAMissingKey()
		{
			CINIAccessor loMissing = new CINIAccessor(Path.Combine(msDir, "node.stg"));
			Assert.Null(loMissing.GetKeyValue("COMMUNICATOR", "BATCH"));
			Assert.Empty(loMissing.GetKeys("RejectCriteria"));
			// Reading a missing file does not create it.
			Assert.False(File.Exists(loMissing.FilePath));

			string lsFile = Path.Combine(msDir, "node.ini");
			File.WriteAllText(lsFile, "[GetAck]\nBATCH_SEQ_MIN=5\nEmpty=\n");
			CINIAccessor loINI = new CINIAccessor(lsFile);
			Assert.Null(loINI.GetKeyValue("Heartbeat", "IsEnabled"));
			Assert.Null(loINI.GetKeyValue("GetAck", "BATCH_SEQ_MAX"));
			// An empty value is "", not null, and the default form returns it too.
			Assert.Equal("", loINI.GetKeyValue("GetAck", "Empty"));
			Assert.Empty(loINI.GetKeys("RejectCriteria"));

			Assert.Equal("5", loINI.GetKeyValue("GetAck", "BATCH_SEQ_MIN", "1"));
			Assert.Equal("", loINI.GetKeyValue("GetAck", "Empty", "x"));
			Assert.Null(loINI.GetKeyValue("GetAck", "None", null));
			Assert.Equal("999999", loINI.GetKeyValue("GetAck", "BATCH_SEQ_MAX", "999999"));
			// The same accessor answers with the default later; the file does not get it.
			Assert.Equal("999999", loINI.GetKeyValue("GetAck", "BATCH_SEQ_MAX"));
			Assert.Null(new CINIAccessor(lsFile).GetKeyValue("GetAck", "BATCH_SEQ_MAX"));
		}

		[Fact]
		public void NamesAndTheFileNameMatchIgnoringCaseAndAreTrimmed()
		{
			File.WriteAllText(Path.Combine(msDir, "NODE.INI"), "[ Format ]\n  InputDataProcessorName = CHL7Processor \nConnect=a=b; c\n");
			// File, section and key names match in any case. Values are trimmed and split at the
			// first '=' only, as "a=b; c" shows.
			CINIAccessor loINI = new CINIAccessor(msDir + "\\node.ini");
			Assert.Equal("CHL7Processor", loINI.GetKeyValue("FORMAT", "inputdataprocessorname"));
			Assert.Equal("a=b; c", loINI.GetKeyValue(" format ", "CONNECT"));
			Assert.True(loINI.HasSection("format") && loINI.HasKey("Format", "connect"));
			Assert.Equal(new[] { "Format" }, loINI.Sections);

			loINI.SetKey("format", "OutputDataProcessorName", "CTokenProcessor");
			// SetKey writes into the existing NODE.INI and makes no second file.
			Assert.Equal(new[] { "NODE.INI" }, Array.ConvertAll(Directory.GetFiles(msDir), Path.GetFileName));
		}

		[Fact]
		public void RewritesKeepCommentsAndRenameAndRemoveWork()
		{
			string lsFile = Path.Combine(msDir, "node.ini");
			File.WriteAllLines(lsFile, new[] { "; node settings", "[Format]", "Old = 1", "Drop=2", "", "; next", "[Gone]", "A=1", "[Input]", "Host=x" });
			CINIAccessor loINI = new CINIAccessor(eINIAccessMode.Immediate, lsFile);
			loINI.SetKey("Format", "Added", "3");
			loINI.RenameKey("format", "old", "New");
			loINI.RemoveKey("Format", "DROP");
			loINI.RemoveSection("gone");
			loINI.RenameSection("INPUT", "Output");
			loINI.RemoveKey("Nothing", "Here");

			// Comments and blank lines stay, and a renamed key keeps its value text after '=',
			// here " 1". An added key follows the section's last key. Removing a key from a
			// missing section changes nothing.
			Assert.Equal(new[] { "; node settings", "[Format]", "New= 1", "Added=3", "", "; next", "[Output]", "Host=x" }, File.ReadAllLines(lsFile));
			Assert.Equal("x", new CINIAccessor(eINIAccessMode.ReadOnly, lsFile).GetKeyValue("output", "host"));
		}
	}
}
