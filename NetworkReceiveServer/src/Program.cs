/*
 * Starts the Windows Forms app and gives the server form every command-line argument, including
 * the executable path.
 */
using System;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BELNEREN.Tests")]

namespace NetworkReceiveServer
{
	internal class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new FrmServer(Environment.GetCommandLineArgs()));
		}
	}
}
