namespace NetworkReceiveServer
{
    partial class FrmServer
    {
        private System.Windows.Forms.OpenFileDialog ofldFileToReceive;
        private System.Windows.Forms.Label lblReceivingStatus;
        private System.Windows.Forms.Button btnStartReceiving;
        private System.Windows.Forms.Button btnStopReceiving;
        private System.Windows.Forms.Label lblFileToSave;
        private System.Windows.Forms.TextBox txtFileToSave;
        private System.Windows.Forms.TextBox txtReceivingDebugOutput;
        private System.Windows.Forms.Label txtReceivingStatus;
        private System.Windows.Forms.CheckBox chbRemoveIfExists;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
 
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
 
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.ofldFileToReceive = new System.Windows.Forms.OpenFileDialog();
			this.lblReceivingStatus = new System.Windows.Forms.Label();
			this.btnStartReceiving = new System.Windows.Forms.Button();
			this.btnStopReceiving = new System.Windows.Forms.Button();
			this.lblFileToSave = new System.Windows.Forms.Label();
			this.txtFileToSave = new System.Windows.Forms.TextBox();
			this.txtReceivingDebugOutput = new System.Windows.Forms.TextBox();
			this.txtReceivingStatus = new System.Windows.Forms.Label();
			this.chbRemoveIfExists = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// lblReceivingStatus
			// 
			this.lblReceivingStatus.AutoSize = true;
			this.lblReceivingStatus.Location = new System.Drawing.Point(9, 33);
			this.lblReceivingStatus.Name = "lblReceivingStatus";
			this.lblReceivingStatus.Size = new System.Drawing.Size(125, 16);
			this.lblReceivingStatus.TabIndex = 0;
			this.lblReceivingStatus.Text = "Receiving server status:";
			// 
			// btnStartReceiving
			// 
			this.btnStartReceiving.Location = new System.Drawing.Point(202, 13);
			this.btnStartReceiving.Name = "btnStartReceiving";
			this.btnStartReceiving.TabIndex = 1;
			this.btnStartReceiving.Text = "Start";
			this.btnStartReceiving.Click += new System.EventHandler(this.btnStartReceiving_Click);
			// 
			// btnStopReceiving
			// 
			this.btnStopReceiving.Location = new System.Drawing.Point(202, 43);
			this.btnStopReceiving.Name = "btnStopReceiving";
			this.btnStopReceiving.TabIndex = 2;
			this.btnStopReceiving.Text = "Stop";
			this.btnStopReceiving.Click += new System.EventHandler(this.btnStopReceiving_Click);
			// 
			// lblFileToSave
			// 
			this.lblFileToSave.AutoSize = true;
			this.lblFileToSave.Location = new System.Drawing.Point(9, 108);
			this.lblFileToSave.Name = "lblFileToSave";
			this.lblFileToSave.Size = new System.Drawing.Size(90, 16);
			this.lblFileToSave.TabIndex = 3;
			this.lblFileToSave.Text = "Type file to save:";
			// 
			// txtFileToSave
			// 
			this.txtFileToSave.Location = new System.Drawing.Point(12, 124);
			this.txtFileToSave.Name = "txtFileToSave";
			this.txtFileToSave.Size = new System.Drawing.Size(265, 20);
			this.txtFileToSave.TabIndex = 4;
			this.txtFileToSave.Text = "";
			// 
			// txtReceivingDebugOutput
			// 
			this.txtReceivingDebugOutput.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left;
			this.txtReceivingDebugOutput.Location = new System.Drawing.Point(12, 161);
			this.txtReceivingDebugOutput.Multiline = true;
			this.txtReceivingDebugOutput.Name = "txtReceivingDebugOutput";
			this.txtReceivingDebugOutput.ReadOnly = true;
			this.txtReceivingDebugOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtReceivingDebugOutput.Size = new System.Drawing.Size(265, 100);
			this.txtReceivingDebugOutput.TabIndex = 6;
			this.txtReceivingDebugOutput.Text = "";
			// 
			// txtReceivingStatus
			// 
			this.txtReceivingStatus.AutoSize = true;
			this.txtReceivingStatus.Location = new System.Drawing.Point(136, 33);
			this.txtReceivingStatus.Name = "txtReceivingStatus";
			this.txtReceivingStatus.Size = new System.Drawing.Size(46, 16);
			this.txtReceivingStatus.TabIndex = 7;
			this.txtReceivingStatus.Text = "Stopped";
			// 
			// chbRemoveIfExists
			// 
			this.chbRemoveIfExists.Checked = true;
			this.chbRemoveIfExists.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbRemoveIfExists.Location = new System.Drawing.Point(12, 79);
			this.chbRemoveIfExists.Name = "chbRemoveIfExists";
			this.chbRemoveIfExists.Size = new System.Drawing.Size(119, 17);
			this.chbRemoveIfExists.TabIndex = 8;
			this.chbRemoveIfExists.Text = "Remove file if exists";
			// 
			// FrmServer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(288, 273);
			this.Controls.Add(this.chbRemoveIfExists);
			this.Controls.Add(this.txtReceivingStatus);
			this.Controls.Add(this.txtReceivingDebugOutput);
			this.Controls.Add(this.txtFileToSave);
			this.Controls.Add(this.lblFileToSave);
			this.Controls.Add(this.btnStopReceiving);
			this.Controls.Add(this.btnStartReceiving);
			this.Controls.Add(this.lblReceivingStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "FrmServer";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Receiver server";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.FrmServer_Load);
			this.ResumeLayout(false);
		}

		#endregion
    }
}
