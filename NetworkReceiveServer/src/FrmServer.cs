/*
 * Provides the window for a ServerPresenter through IServerView. The constructor builds the
 * controls before creating the presenter and passing it the command-line arguments, because the
 * presenter may use the view straight away. Clicks and the Load event only forward to the
 * presenter, which then drives the window through the view's properties.
 */
using System;
using System.Windows.Forms;

namespace NetworkReceiveServer
{
    public partial class FrmServer : Form, IServerView
    {
        private readonly ServerPresenter presenter;
        
        public FrmServer(string[] args)
        {
            InitializeComponent();
            presenter = new ServerPresenter(this);
			presenter.Initialize(args);
		}

		public OpenFileDialog OpenFileDialog
		{
			get { return ofldFileToReceive; }
		}

		public string FileToSaveName
		{
			get { return txtFileToSave.Text; }
			// Putting the caret at the end keeps the tail of a long path visible.
			set { txtFileToSave.Text = value; txtFileToSave.SelectionStart = txtFileToSave.TextLength; }
		}

		// The model's events reach the members below on the receiving thread: each one then runs
		// itself again on the window's thread, the only one allowed to touch its controls.
		public string ReceiveDebugOutput
		{
			set
			{
				if (InvokeRequired) { Invoke(new Action(() => ReceiveDebugOutput = value)); return; }
				// A progress message replaces the unfinished last line instead of adding a new
				// one. A value that starts with "bytes received" has index 0 and so goes to the
				// else branch.
				if (value.IndexOf("bytes received") > 0)
				{
					// With "Start\r\n10 bytes received", LastIndexOf gives 5, so the selection
					// starts at 7 and covers 16 characters. If the text ends in a newline, the new
					// text goes in at the caret, which the last call left at the end.
					if (txtReceivingDebugOutput.Text.LastIndexOf(Environment.NewLine) + Environment.NewLine.Length < txtReceivingDebugOutput.Text.Length)
					{
						txtReceivingDebugOutput.SelectionStart = txtReceivingDebugOutput.Text.LastIndexOf(Environment.NewLine) + Environment.NewLine.Length;
						txtReceivingDebugOutput.SelectionLength = txtReceivingDebugOutput.TextLength - txtReceivingDebugOutput.SelectionStart;
					}
					txtReceivingDebugOutput.SelectedText = value;
				}
				else
				{
					// This ends an open progress line first. With empty text the test is -1 < -2,
					// so no newline is added.
					if (txtReceivingDebugOutput.Text.LastIndexOf(Environment.NewLine) < txtReceivingDebugOutput.Text.Length - Environment.NewLine.Length)
						txtReceivingDebugOutput.Text += Environment.NewLine;
					txtReceivingDebugOutput.Text += value + Environment.NewLine;
				}
				txtReceivingDebugOutput.SelectionStart = txtReceivingDebugOutput.TextLength;
				txtReceivingDebugOutput.ScrollToCaret();
			}
		}

		public bool ReceiveStartEnabled
		{
			set { if (InvokeRequired) Invoke(new Action(() => ReceiveStartEnabled = value)); else btnStartReceiving.Enabled = value; }
		}

		public bool ReceiveStopEnabled
		{
			set { if (InvokeRequired) Invoke(new Action(() => ReceiveStopEnabled = value)); else btnStopReceiving.Enabled = value; }
		}

		public bool SaveFileEnabled
		{
			set { if (InvokeRequired) Invoke(new Action(() => SaveFileEnabled = value)); else txtFileToSave.Enabled = value; }
		}

		public string ReceiveServerStatus
		{
			set { if (InvokeRequired) Invoke(new Action(() => ReceiveServerStatus = value)); else txtReceivingStatus.Text = value; }
		}
		
		public bool RemoveFileIfExists
		{
			get { return InvokeRequired ? (bool)Invoke(new Func<bool>(() => chbRemoveIfExists.Checked)) : chbRemoveIfExists.Checked; }
			set { chbRemoveIfExists.Checked = value; }
		}
		public bool RemoveFileIfExistsEnabled
		{
			set { if (InvokeRequired) Invoke(new Action(() => RemoveFileIfExistsEnabled = value)); else chbRemoveIfExists.Enabled = value; }
		}

		#region WinForms events

		private void btnStartReceiving_Click(object sender, EventArgs e)
		{
			presenter.StartReceiving();
		}

		private void btnStopReceiving_Click(object sender, EventArgs e)
		{
			presenter.StopReceiving();
		}

		private void FrmServer_Load(object sender, EventArgs e)
		{
			presenter.DoAfterViewLoad();
		}

		#endregion

		/// <summary>
		/// Only calls through the interface marshal to the window thread.
		/// </summary>
		void IServerView.Close()
		{
			if (InvokeRequired) Invoke(new Action(Close)); else Close();
		}
	}
}
