/*
 * Welcome page of the configuration wizard: it shows two fixed labels and, when activated outside
 * preview mode, sets the subheading, makes Cancel act as the cancel button and sends Next to the
 * page registered as "IIS".
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.InstallFeedbackServerKit
{
	public class FeedbackServerSetupStartDialog : Dialog
	{
		#region Constructor

		public FeedbackServerSetupStartDialog()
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

			WizardDialog.WizardSubheading = "Welcome";
			WizardDialog.SetNextPage("IIS");
			WizardDialog.MakeCancelButtonCancelButton();
		}

		/// <summary>
		/// Adds nothing beyond base initialisation; the preview-mode return has no further steps
		/// after it.
		/// </summary>
		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);

			if (PreviewMode)
				return;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			
			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer generated code

        private Label label1;
		private IContainer components = null;

		/// <summary>
		/// Lays out the bold welcome line above the instruction text; both labels stretch with the
		/// page width.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(504, 28);
            this.label1.TabIndex = 1;
            this.label1.Text = "Welcome to the TorbeTra Pulse configuration wizard.\r\n";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.label2.Location = new System.Drawing.Point(12, 74);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(504, 78);
            this.label2.TabIndex = 2;
            this.label2.Text = "The following dialogs will walk you through configuring  up your TorbeTra Pulse serv" +
    "er.\r\n\r\n\r\nClick Next to continue.\r\n";
            // 
            // FeedbackServerSetupStartDialog
            // 
            this.ClientSize = new System.Drawing.Size(523, 205);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "FeedbackServerSetupStartDialog";
            this.ResumeLayout(false);

        }
        private Label label2;
        #endregion
	}
}
