using System;
using System.IO;
using System.Threading;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	/// <summary>
	/// Dynamic C# in an XMP (CSharpSig1) compiled by mcs through stubs/cmd.exe, with the sample
	/// tests/data/DynamicCSharp/node.ini. tests/run puts stubs/ on PATH.
	/// </summary>
	public class DynamicCSharpTests : IDisposable
	{
		private readonly string msDir = Path.Combine(Path.GetTempPath(), "dyn-" + Guid.NewGuid().ToString("N"));
		private readonly string msNode;

		public DynamicCSharpTests()
		{
			// A node folder root\grp\ABCD; its trans\bin holds the node DLL, BELNEREN.dll.
			msNode = Path.Combine(msDir, "root", "grp", "ABCD");
			Directory.CreateDirectory(msNode);
			Directory.CreateDirectory(Path.Combine(msDir, "trans", "bin"));
			File.Copy(typeof(CDynamicCSharp).Assembly.Location, Path.Combine(msDir, "trans", "bin", "BELNEREN.dll"));
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "DynamicCSharp", "node.ini"), Path.Combine(msNode, "node.ini"));
			File.WriteAllText(Path.Combine(msNode, "node.stg"), "[Node]\nDllFile=BELNEREN.dll\n");
		}

		public void Dispose()
		{
			Directory.Delete(msDir, true);
		}

		private string Translate(string tsBody)
		{
			File.WriteAllText(Path.Combine(msNode, "cs.xmp"),
				"<CXMPConfiguration InputDataProcessorName=\"CTokenProcessor\" OutputDataProcessorName=\"CTokenProcessor\">" +
				"<Field Path=\"R\" Value='CSharpSig1(\"a\", \"b\", \"" + tsBody + "\")'/></CXMPConfiguration>");
			return new CXMPTranslator("cs.xmp", msNode).Translate("R1", "B1", "").DataProcessor.Get("R");
		}

		[Fact]
		public void CompilesTheBodyOnceAndRunsItAgainFromTheCachedDll()
		{
			Assert.Equal("ab", Translate("{ return taArgs[0] + taArgs[1]; }"));

			// Another thread gets its own instance, which finds the DLL through DLLFileNames.xml.
			string lsSecond = null;
			Thread loThread = new Thread(() => lsSecond = Translate("{ return taArgs[0] + taArgs[1]; }"));
			loThread.Start();
			loThread.Join();
			Assert.Equal("ab", lsSecond);
			string lsDllFolder = Path.Combine(msDir, "trans", "bin", "DynamicCSharp", "ABCD");
			Assert.Single(Directory.GetFiles(lsDllFolder, "*.dynamic.dll"));
			Assert.True(File.Exists(Path.Combine(msNode, "DLLFileNames.xml")));
		}

		[Fact]
		public void ABodyThatDoesNotCompileFailsWithTheCompilerLog()
		{
			CIFLException loError = Assert.Throws<CIFLException>(() => Translate("{ return taArgs[0] + ; }"));
			Assert.Equal(eALVIVIAMessageCode.XMPTranslateFailedDueToException.ToString(), loError.ErrorCode);
			Assert.Contains("failed for the following reason:", loError.Message);
			Assert.Contains("error CS1525", loError.Message);
		}
	}
}
