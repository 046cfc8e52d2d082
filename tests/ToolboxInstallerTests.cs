using System;
using System.IO;
using ToolboxInstaller;
using Xunit;

namespace BELNEREN.Tests
{
	public class ToolboxInstallerTests
	{
		[Fact]
		public void WrongArgumentCountIsReportedAndWaitsForEnter()
		{
			TextReader loOldIn = Console.In;
			TextWriter loOldOut = Console.Out;
			// A single newline on input answers the wait for Enter. Peek returning -1 afterwards
			// proves it was read.
			var loIn = new StringReader(Environment.NewLine);
			var loOut = new StringWriter();
			try
			{
				Console.SetIn(loIn);
				Console.SetOut(loOut);
				// Three arguments is a wrong count.
				ToolboxConfigure.Main(new[] { "-install", "Tab", "Comp.dll" });
			}
			finally
			{
				Console.SetIn(loOldIn);
				Console.SetOut(loOldOut);
			}
			Assert.Equal("Invalid number of arguments" + Environment.NewLine, loOut.ToString());
			Assert.Equal(-1, loIn.Peek());
		}
	}
}
