using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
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
		/// <summary>
		/// Every test builds its own root\grp\ABCD and trans\bin under a fresh folder.
		/// </summary>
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
			// node.stg names the node DLL copied above.
			File.WriteAllText(Path.Combine(msNode, "node.stg"), "[Node]\nDllFile=BELNEREN.dll\n");
		}

		public void Dispose()
		{
			Directory.Delete(msDir, true);
		}

		/// <summary>
		/// The field value calls CSharpSig1 with "a" and "b", which the body reads as taArgs.
		/// Concurrent callers pass distinct XMP names so they don't overwrite one file.
		/// </summary>
		private string Translate(string tsBody, string tsXmp = "cs.xmp")
		{
			File.WriteAllText(Path.Combine(msNode, tsXmp),
				"<CXMPConfiguration InputDataProcessorName=\"CTokenProcessor\" OutputDataProcessorName=\"CTokenProcessor\">" +
				"<Field Path=\"R\" Value='CSharpSig1(\"a\", \"b\", \"" + tsBody + "\")'/></CXMPConfiguration>");
			return new CXMPTranslator(tsXmp, msNode).Translate("R1", "B1", "").DataProcessor.Get("R");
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
			// Two runs, one thread each, still leave exactly one compiled DLL.
			Assert.Single(Directory.GetFiles(lsDllFolder, "*.dynamic.dll"));
			Assert.True(File.Exists(Path.Combine(msNode, "DLLFileNames.xml")));
		}

		[Fact]
		public void TwoThreadsCompilingAtOnceBothKeepTheirDll()
		{
			Task<string>[] laTasks = new Task<string>[2];
			for (int i = 0; i < 2; i++)
			{
				int lnArg = i;
				// lnArg copies i so each lambda keeps its own index. LongRunning puts each task on
				// its own thread.
				laTasks[i] = Task.Factory.StartNew(() => Translate("{ return taArgs[" + lnArg + "]; }", "cs" + lnArg + ".xmp"), TaskCreationOptions.LongRunning);
			}
			Assert.Equal("a", laTasks[0].Result);
			Assert.Equal("b", laTasks[1].Result);

			// A third thread finds both in DLLFileNames.xml and compiles neither again.
			Task.Factory.StartNew(() => { Translate("{ return taArgs[0]; }"); Translate("{ return taArgs[1]; }"); }, TaskCreationOptions.LongRunning).Wait();
			// Neither compile removed the other's DLL.
			Assert.Equal(2, Directory.GetFiles(Path.Combine(msDir, "trans", "bin", "DynamicCSharp", "ABCD"), "*.dynamic.dll").Length);
		}

		[Fact]
		public void CleanupDeletesOnlyDllsOlderThanTheRetention()
		{
			string lsIni = Path.Combine(msNode, "node.ini");
			// 3600 lies between the two files' ages below (one minute and two hours), so only the
			// old one is past the retention.
			File.WriteAllText(lsIni, File.ReadAllText(lsIni).Replace("DLL_CS_and_OutFiles=-1", "DLL_CS_and_OutFiles=3600"));
			string lsDllFolder = Path.Combine(msDir, "trans", "bin", "DynamicCSharp", "ABCD");
			Directory.CreateDirectory(lsDllFolder);
			string lsYoung = Path.Combine(lsDllFolder, "young.dynamic.dll");
			string lsOld = Path.Combine(lsDllFolder, "old.dynamic.dll");
			File.WriteAllText(lsYoung, "");
			File.WriteAllText(lsOld, "");
			// The ages are set through last access time.
			File.SetLastAccessTimeUtc(lsYoung, DateTime.UtcNow.AddMinutes(-1));
			File.SetLastAccessTimeUtc(lsOld, DateTime.UtcNow.AddHours(-2));

			// The node's first CDynamicCSharp cleans up.
			Assert.Equal("a", Translate("{ return taArgs[0]; }"));
			Assert.True(File.Exists(lsYoung));
			Assert.False(File.Exists(lsOld));
		}

		[Fact]
		public void ABodyThatDoesNotCompileFailsWithTheCompilerLog()
		{
			// A warning (CS0219, a variable assigned and never used) is no failure.
			Assert.Equal("a", Translate("{ int lnUnused = 1; return taArgs[0]; }"));

			// A syntax error surfaces as XMPTranslateFailedDueToException carrying the compiler
			// output.
			CIFLException loError = Assert.Throws<CIFLException>(() => Translate("{ return taArgs[0] + ; }"));
			Assert.Equal(eALVIVIAMessageCode.XMPTranslateFailedDueToException.ToString(), loError.ErrorCode);
			Assert.Contains("failed for the following reason:", loError.Message);
			Assert.Contains("error CS1525", loError.Message);
		}
	}
}
