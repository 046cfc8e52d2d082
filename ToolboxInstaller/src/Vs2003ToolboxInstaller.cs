using System;

using System.ComponentModel; 
using System.Runtime.InteropServices; 

using System.Diagnostics; 
using System.Configuration.Install; 
using Microsoft.Win32;

using System.Windows.Forms; 
using EnvDTE; 
using Process = System.Diagnostics.Process;
using System.IO; 
using System.Collections; 

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BELNEREN.Tests")]

namespace ToolboxInstaller
{
	//class to hook into the installation process 
	
	[System.ComponentModel.RunInstallerAttribute(true)]
	public class VSToolboxInstaller : System.Configuration.Install.Installer
	{  
		//Required designer variable.
		private System.ComponentModel.IContainer components = null;

		public VSToolboxInstaller()
		{
			// This call is required by the Designer. 
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// VSToolboxInstaller
			// 
		}

		#endregion

		/// <summary>
		/// base.Commit runs first, so the installation is committed before the toolbox step.
		/// Neither Cancel nor a failure below undoes it.
		/// </summary>
		public override void Commit(IDictionary savedState)
		{
			base.Commit (savedState);

			// A parameter missing from the install context reads as null. It still fills one of
			// the four arguments, so Main's count check passes.
			string tabName			= Context.Parameters["ComponentTabName"];
			string assemblyPath		= Context.Parameters["ComponentLocation"];
			string className		= Context.Parameters["ClassName"];

			//If any Visual Studio IDE is running, installation cannot succeed
			//because Tooboxconfigure cannot interface with the IDE. So ask
			//the user to close the IDE and retry the installation.
			while(Process.GetProcessesByName("devenv").Length > 0)
				if(MessageBox.Show("Visual Studio is running. To complete the installation please close Visual Studio and press Retry button.", "Visual Studio is running", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
					return;

			// Reached only once no devenv process is running. Exceptions are only written to the
			// console, so a failed toolbox change never fails or rolls back the installation.
			try
			{
				// Run the configuration here	
				ToolboxConfigure.Main(new string[] {"-install", tabName, assemblyPath, className});				
			}
			catch (System.Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall (savedState);

			string tabName			= Context.Parameters["ComponentTabName"];
			string assemblyPath		= Context.Parameters["ComponentLocation"];
			string className		= Context.Parameters["ClassName"];

			//If any Visual Studio IDE is running, installation cannot succeed
			//because Tooboxconfigure cannot interface with the IDE. So ask
			//the user to close the IDE and retry the installation.
			while(Process.GetProcessesByName("devenv").Length > 0)
				if(MessageBox.Show("Visual Studio is running. To complete the installation please close Visual Studio and press Retry button.", "Visual Studio is running", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
					return;
			
			// A Cancel in the loop above skips toolbox removal, but the uninstall itself has
			// already gone ahead.
			try
			{
				// Run the configuration here	
				ToolboxConfigure.Main(new string[] {"-uninstall", tabName, assemblyPath, className});				
			}
			catch (System.Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}
	}
	
	/// <summary>
	/// Registered as the COM message filter for this thread while Visual Studio is driven, so calls
	/// the newly started IDE rejects as busy are retried instead of failing.
	/// </summary>
	class ToolboxConfigure : IOleMessageFilter
	{
		/// <summary>
		/// Set by Main and read by the instance methods, so each call to Main overwrites the
		/// previous configuration.
		/// </summary>
		private static string tabName;
		private static string assemblyPath;
		private static string className;

		//Declare the interface import 
		[DllImport("ole32.dll", EntryPoint = "CoRegisterMessageFilter")]
		private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

		/// <summary>
		/// STAThread only takes effect when this is the process entry point. When Commit or
		/// Uninstall calls it, it runs on the installer's own thread.
		/// </summary>
		[STAThread] 
		public static void Main(string[] args) 
		{
			// Arguments must be exactly: mode ("-install" or "-uninstall"), tab name, assembly
			// path, class name. Any other mode does nothing.
			if(args.Length != 4)
			{
				Console.WriteLine("Invalid number of arguments");
				// Blocks until a line is entered, so the message stays on screen.
				Console.ReadLine();
				return;
			}

			tabName = args[1];
			assemblyPath = args[2];
			className = args[3];

			// If the assembly is in the current directory (as it is likely to be as part of an install),
			// we can just use it's name without a path - we need to convert it to a full path.
			if (!Path.IsPathRooted(assemblyPath)) 
			{
				// Relative names resolve against the process's current directory, e.g. "Comp.dll"
				// with C:\Setup current gives C:\Setup\Comp.dll.
				assemblyPath = Directory.GetCurrentDirectory() + @"\" + assemblyPath;
			}

			ToolboxConfigure tc = new ToolboxConfigure();
			// The filter is registered before Visual Studio is started. Calls rejected while the
			// new IDE is still busy loading then go through RetryRejectedCall. The HRESULT
			// returned by the registration is not checked.
			tc.Register();

			Console.WriteLine("Installing components to Visual Studio 2003 toolbox");
			Console.WriteLine("Please wait...");
			// A mode other than "-install" or "-uninstall" matches neither branch. In that case
			// only the filter is registered and revoked.
			try
			{
				//Install the controls from the assembly on the active tab 
				if(args[0] == "-install")
				{
					tc.InstallControl();
				} 
				else if(args[0] == "-uninstall")
				{
					tc.UninstallControl();
				}
			}
			catch
			{
			}

			// Runs even when install or uninstall threw, because the exception is swallowed above.
			// Passing null removes the filter rather than restoring the previous one.
			tc.Revoke();
			// Collecting and finalizing releases the remaining COM wrappers for the toolbox, tabs
			// and items, so the automation instance is no longer referenced.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		//Helper method: Returns the tab specified by name on the Toolbox
		EnvDTE.ToolBoxTab FindTab(EnvDTE.ToolBox toolbox, string tabName)
		{
			// Names are compared exactly and case-sensitively, and the first matching tab wins. A
			// null result makes InstallControl create the tab.
			foreach(EnvDTE.ToolBoxTab tab in toolbox.ToolBoxTabs)
				if(tab.Name == tabName)
					return tab;

			return null;
		}

		//Installs the control from the specified assembly on the active tab
		void InstallControl()
		{
			// Start an instance of Visual Studio .NET 2003
			Type type = Type.GetTypeFromProgID("VisualStudio.DTE.7.1");
			// Starts a new Visual Studio 2003 automation instance. An unregistered ProgID fails
			// here, and Main swallows the exception.
			DTE dte = (DTE)Activator.CreateInstance(type, true);

			// Reserve a temporary name and touch the solution object
			string rndFileName = Path.GetFileNameWithoutExtension(Path.GetTempFileName());
			string tmpDir = string.Format("{0}{1}", Path.GetTempPath(), rndFileName);
			Solution solution = dte.Solution;

			// Get the toolbox object
			Window toolboxWindow = dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);
			// The toolbox is reached through its tool window, so this depends on that window
			// existing in the new instance.
			EnvDTE.ToolBox toolbox = (EnvDTE.ToolBox)toolboxWindow.Object;

			// Bring up the tab with the user specified tab name. Create one if it's not found.
			EnvDTE.ToolBoxTab tab = FindTab(toolbox, tabName);

			// Show properties window - for ExecuteCommand to work
			dte.ExecuteCommand("View.PropertiesWindow", "");

			// A missing tab is created, so the install never fails just because the tab name is
			// new.
			if(tab == null)
			{
				// Create the user specified tab that does not exist
				tab = toolbox.ToolBoxTabs.Add(tabName);
			}

			// Items are read and added on the activated tab.
			tab.Activate();

			// Before adding the control, search for it in the newly created tab
			foreach(EnvDTE.ToolBoxItem item in tab.ToolBoxItems)
				if(item.Name == className)
					return;
				
			//Add the control from the given assembly on to the user specified tab
			tab.ToolBoxItems.Add(className, assemblyPath, EnvDTE.vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);

			//Close solution - also unload the project
			dte.Solution.Close(false);
					
			// Release the com reference count to the object
			Marshal.ReleaseComObject(dte);
			Console.WriteLine("Component installed successfully");
		}

		//Uninstalls the control from the specified assembly on the active tab
		void UninstallControl()
		{
			// Start an instance of Visual Studio .NET 2003
			Type type = Type.GetTypeFromProgID("VisualStudio.DTE.7.1");
			DTE dte = (DTE)Activator.CreateInstance(type, true);

			// Get the toolbox object
			Window toolboxWindow = dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);
			EnvDTE.ToolBox toolbox = (EnvDTE.ToolBox)toolboxWindow.Object;

			// Bring up the tab with the user specified tab name.
			EnvDTE.ToolBoxTab tab = toolbox.ToolBoxTabs.Item(tabName);

			// Show properties window - for ExecuteCommand to work
			dte.ExecuteCommand("View.PropertiesWindow", "");

			if(tab == null)
				return;
			tab.Activate();

			// If the tab or the class is not present, the exception is swallowed in Main. After
			// the deletion, a single remaining item counts as an empty tab.
			tab.ToolBoxItems.Item(className).Delete();
			// Remove empty tab created by either VS.NET or this application
			if(tab.ToolBoxItems.Count == 1)
				tab.Delete();

			Marshal.ReleaseComObject(dte);
			Console.WriteLine("Component uninstalled successfully");
		}

		/// <summary>
		/// The filter that was active before is not kept, which is why Revoke can only pass null.
		/// </summary>
		void Register()
		{ 
			IOleMessageFilter oldFilter; 
			CoRegisterMessageFilter(this, out oldFilter);
		} 

		void Revoke()
		{ 
			IOleMessageFilter oldFilter;
			CoRegisterMessageFilter(null, out oldFilter);
		}

		// See MSDN, IMessageFilter::HandleInComingCall method
		public int HandleInComingCall( int dwCallType, System.IntPtr hTaskCaller, 
			int dwTickCount, System.IntPtr lpInterfaceInfo)
		{
			// Every incoming call is accepted and handled.
			return 0; // SERVERCALL_ISHANDLED
		}

		// See MSDN, IMessageFilter::RetryRejectedCall method
		public int RetryRejectedCall( System.IntPtr hTaskCallee, int dwTickCount, 
			int dwRejectType) 
		{
			// Only SERVERCALL_RETRYLATER rejections are retried, each after 200 ms, until the IDE
			// accepts; any other rejection type cancels the call.
			if (dwRejectType == 2) // SERVERCALL_RETRYLATER
			{
				return 200; // retry after 200 milliseconds
			}
			return -1; // cancel call
		}

		// See MSDN, IMessageFilter::MessagePending method
		public int MessagePending( System.IntPtr hTaskCallee, int dwTickCount, 
			int dwPendingType) 
		{
			// Pending messages get the default processing while an outgoing call waits.
			return 2; // PENDINGMSG_WAITDEFPROCESS
		}
	}

	//Declare the COM interface that handles case where message dispatch is rejected
	[ComImport, Guid("00000016-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	interface IOleMessageFilter
	{
		/// <summary>
		/// PreserveSig hands the int results to COM unchanged instead of treating them as HRESULTs
		/// that become exceptions.
		/// </summary>
		[ PreserveSig]int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

		/// <summary>
		/// The returned value is the delay in milliseconds before a retry, or -1 to cancel.
		/// </summary>
		[ PreserveSig]int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

		[ PreserveSig]int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
	}
}
