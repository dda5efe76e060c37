/*
 * Final wizard page that reports whether setup succeeded. It reads the InstallCompleted flag from
 * the root dialog's property bag, turns the wizard into a finish-only page, and sets the heading
 * and the single anchored label to a success or a failure message.
 */
namespace TELTATRO.InstallFeedbackServerKit
{
    using System;
    using TELTATRO.AppKit;
    using TELTATRO.CoreKit;
    using System.Windows.Forms;
    using TELTATRO.WebServiceKit;
    public class FeedbackServerSetupDoneDialog : Dialog
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label mLabel;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer creates components only when the form needs it, so a null container is
            // skipped.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mLabel
            // 
            this.mLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.mLabel.Location = new System.Drawing.Point(18, 25);
            this.mLabel.Name = "mLabel";
            this.mLabel.Size = new System.Drawing.Size(451, 130);
            this.mLabel.TabIndex = 0;
            this.mLabel.Text = "xxxxx";
            // 
            // FeedbackServerSetupDoneDialog
            // 
            this.ClientSize = new System.Drawing.Size(485, 172);
            this.Controls.Add(this.mLabel);
            this.Name = "FeedbackServerSetupDoneDialog";
            this.ResumeLayout(false);

        }
        #endregion
        public FeedbackServerSetupDoneDialog()
        {
            InitializeComponent();
            this.HelpSystemCSHID = "TorbeTra_Pulse_Configuration_Wizard";
        }

        /// <summary>
        /// Runs when the page is shown and configures the wizard around the outcome of the install
        /// step.
        /// </summary>
        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);
            // In preview mode no wizard or bag state is read, so the label keeps its designer
            // placeholder text.
            if (PreviewMode)
            {
                return;
            }
            // A missing flag defaults to false, so an absent result is reported as a failure.
            bool success = (bool)RootDialog.PropertyBag.TryGetProperty(new PropertyPath(@"InstallCompleted"), false);
            // Clearing the history and setting no next page makes this a terminal page. With
            // Cancel disabled, Finish is the only way out.
            WizardDialog.ClearPageHistory();
            WizardDialog.SetNextPage(null);
            WizardDialog.WizardSubheading = string.Empty;
            WizardDialog.FinishAction = "installed";
            WizardDialog.EnableCancelButton(false);
            if (success)
            {
                WizardDialog.WizardHeading = "Pulse Configuration Complete";
                mLabel.Text = "Congratulations! Pulse has been successfully configured.";
            }
            else
            {
                WizardDialog.WizardHeading = "Pulse Configuration Failed";
                mLabel.Text = "An error has occurred while configuring Pulse. Please attempt to fix the error before trying again. If the error persists please contact TorbeTra Software technical support.";
            }
        }
    }
}
