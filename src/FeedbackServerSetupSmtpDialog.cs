/*
 * Wizard page for the outgoing mail server. Its controls are filled from the accepted values when
 * it is initialised. Moving forward requires a server name, a numeric port and a from address,
 * checked in that order. The page leads to "Preview".
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TELTATRO.AppKit;

namespace TELTATRO.InstallFeedbackServerKit
{
	public class FeedbackServerSetupSmtpDialog : Dialog
	{
		#region Constructor

		public FeedbackServerSetupSmtpDialog()
		{
			InitializeComponent();
			HelpSystemCSHID = "TorbeTra_Pulse_Configuration_Wizard";
		}

		#endregion

		#region Overrides

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);

			if (PreviewMode)
				return;

			WizardDialog.WizardSubheading = "Configure SMTP Server";
			WizardDialog.SetNextPage("Preview");
			WizardDialog.MakeCancelButtonCancelButton();
		}

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);

			if (PreviewMode)
				return;

			LoadFromPropertyBag(RootDialog.AcceptPropertyBag);
		}

		protected override void OnValidateInput(CancelEventArgs e)
		{
			// Going back skips all checks.
			if (WizardDialog.IsGoingBack)
			{
				base.OnValidateInput(e);
				return;
			}

			// The checks stop at the first failure, so only one error is shown at a time. The user
			// name, password and display name are optional.
			if (!ValidateNonEmpty(mSmtpServer, "SMTP Server"))
			{
				e.Cancel = true;
				return;
			}

			int port;
			// Only the number format is checked. Values such as "0", "-1" or "99999" pass, and an
			// empty box fails.
			if (!int.TryParse(mSmtpPort.Text, out port))
			{
				UA.ReportException("The SMTP port must be a number.");
				ShowValidationError(mSmtpPort);
				e.Cancel = true;
				return;
			}

			if (!ValidateNonEmpty(mSmtpFromAddress, "From Address"))
			{
				e.Cancel = true;
				return;
			}

			base.OnValidateInput(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer generated code

		private IContainer components = null;
		private Label label1;
		private TextBox mSmtpServer;
		private Label label2;
		private TextBox mSmtpPort;
		private CheckBox mSmtpEnableSSL;
		private Label label3;
		private TextBox mSmtpUserName;
		private Label label4;
		private TextBox mSmtpPassword;
		private Label label5;
		private TextBox mSmtpFromAddress;
		private Label label6;
		private TextBox mSmtpDisplayName;

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.mSmtpServer = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.mSmtpPort = new System.Windows.Forms.TextBox();
			this.mSmtpEnableSSL = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.mSmtpUserName = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.mSmtpPassword = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.mSmtpFromAddress = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.mSmtpDisplayName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(74, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "SMTP Server:";
			// 
			// mSmtpServer
			// 
			this.mSmtpServer.Location = new System.Drawing.Point(140, 17);
			this.mSmtpServer.Name = "mSmtpServer";
			this.mSmtpServer.Size = new System.Drawing.Size(250, 20);
			this.mSmtpServer.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(29, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Port:";
			// 
			// mSmtpPort
			// 
			this.mSmtpPort.Location = new System.Drawing.Point(140, 45);
			this.mSmtpPort.Name = "mSmtpPort";
			this.mSmtpPort.Size = new System.Drawing.Size(60, 20);
			this.mSmtpPort.TabIndex = 3;
			// 
			// mSmtpEnableSSL
			// 
			this.mSmtpEnableSSL.AutoSize = true;
			this.mSmtpEnableSSL.Location = new System.Drawing.Point(220, 47);
			this.mSmtpEnableSSL.Name = "mSmtpEnableSSL";
			this.mSmtpEnableSSL.Size = new System.Drawing.Size(80, 17);
			this.mSmtpEnableSSL.TabIndex = 4;
			this.mSmtpEnableSSL.Text = "Enable SSL";
			this.mSmtpEnableSSL.UseVisualStyleBackColor = true;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 86);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(61, 13);
			this.label3.TabIndex = 5;
			this.label3.Text = "User name:";
			// 
			// mSmtpUserName
			// 
			this.mSmtpUserName.Location = new System.Drawing.Point(140, 83);
			this.mSmtpUserName.Name = "mSmtpUserName";
			this.mSmtpUserName.Size = new System.Drawing.Size(250, 20);
			this.mSmtpUserName.TabIndex = 6;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 114);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(56, 13);
			this.label4.TabIndex = 7;
			this.label4.Text = "Password:";
			// 
			// mSmtpPassword
			// 
			this.mSmtpPassword.Location = new System.Drawing.Point(140, 111);
			this.mSmtpPassword.Name = "mSmtpPassword";
			this.mSmtpPassword.PasswordChar = '*';
			this.mSmtpPassword.Size = new System.Drawing.Size(250, 20);
			this.mSmtpPassword.TabIndex = 8;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 152);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(74, 13);
			this.label5.TabIndex = 9;
			this.label5.Text = "From address:";
			// 
			// mSmtpFromAddress
			// 
			this.mSmtpFromAddress.Location = new System.Drawing.Point(140, 149);
			this.mSmtpFromAddress.Name = "mSmtpFromAddress";
			this.mSmtpFromAddress.Size = new System.Drawing.Size(250, 20);
			this.mSmtpFromAddress.TabIndex = 10;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(12, 180);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(99, 13);
			this.label6.TabIndex = 11;
			this.label6.Text = "From display name:";
			// 
			// mSmtpDisplayName
			// 
			this.mSmtpDisplayName.Location = new System.Drawing.Point(140, 177);
			this.mSmtpDisplayName.Name = "mSmtpDisplayName";
			this.mSmtpDisplayName.Size = new System.Drawing.Size(250, 20);
			this.mSmtpDisplayName.TabIndex = 12;
			// 
			// FeedbackServerSetupSmtpDialog
			// 
			this.ClientSize = new System.Drawing.Size(523, 220);
			this.Controls.Add(this.mSmtpDisplayName);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.mSmtpFromAddress);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.mSmtpPassword);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.mSmtpUserName);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.mSmtpEnableSSL);
			this.Controls.Add(this.mSmtpPort);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.mSmtpServer);
			this.Controls.Add(this.label1);
			this.Name = "FeedbackServerSetupSmtpDialog";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
