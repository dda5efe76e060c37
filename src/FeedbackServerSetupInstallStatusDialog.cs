/*
 * Wizard page that runs the configuration and shows its progress. On activation it blocks
 * navigation and cancel, then builds an InstallFeedbackServerController from the accepted values
 * and the wizard's current and old site and SQL settings. It runs Install on a background thread.
 * Log and progress events reach the controls only through Post. When Install returns or throws,
 * OnInstallDone unsubscribes, stores InstallCompleted, saves the configuration on success, and
 * moves to the "End" page.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using TELTATRO.AppKit;

namespace TELTATRO.InstallFeedbackServerKit
{
	public class FeedbackServerSetupInstallStatusDialog : Dialog
	{
		InstallFeedbackServerController mController;

		#region Constructor

		public FeedbackServerSetupInstallStatusDialog()
		{
			InitializeComponent();
			HelpSystemCSHID = "TorbeTra_Pulse_Configuration_Wizard";
		}

		#endregion

		#region Private Methods

		private FeedbackServerSetupWizardDialog SetupWizard
		{
			get { return (FeedbackServerSetupWizardDialog)WizardDialog; }
		}

		private void StartInstall()
		{
			// All controller settings must be in place before the thread starts, because
			// RunInstall uses mController without further setup.
			mController = new InstallFeedbackServerController(ExecContext, RootDialog.AcceptPropertyBag);
			mController.FeedbackServerWebSiteConfiguration = SetupWizard.FeedbackServerWebSiteConfiguration;
			mController.OldFeedbackServerWebSiteConfiguration = SetupWizard.OldFeedbackServerWebSiteConfiguration;
			mController.SqlServerOld = SetupWizard.SqlServerOld;
			mController.DatabaseNameOld = SetupWizard.DatabaseNameOld;
			mController.SqlUsernameOld = SetupWizard.SqlUsernameOld;
			mController.SqlPasswordOld = SetupWizard.SqlPasswordOld;

			// Handlers are subscribed before the thread starts, so no early message or progress
			// change is missed.
			ExecContext.MessageLogged += OnMessageLogged;
			ExecContext.ProgressChanged += OnProgressChanged;

			Thread thread = new Thread(RunInstall);
			// As a background thread it does not keep the process alive if the wizard closes
			// mid-run.
			thread.IsBackground = true;
			thread.Start();
		}

		private void RunInstall()
		{
			bool success = false;
			// An exception is logged and leaves success false, so the "End" page is still reached.
			try
			{
				success = mController.Install();
			}
			catch (Exception ex)
			{
				ExecContext.LogException("Configuration failed: {0}", ex.Message);
			}

			Post(delegate { OnInstallDone(success); });
		}

		private void OnInstallDone(bool success)
		{
			// Unsubscribing stops later events from posting to this page.
			ExecContext.MessageLogged -= OnMessageLogged;
			ExecContext.ProgressChanged -= OnProgressChanged;

			RootDialog.PropertyBag["InstallCompleted"] = success;
			if (success)
			{
				// The configuration is copied back and saved only on success, so a failed run
				// saves nothing.
				SetupWizard.FeedbackServerWebSiteConfiguration = mController.FeedbackServerWebSiteConfiguration;
				SetupWizard.FeedbackServerWebSiteConfiguration.Save();
			}

			WizardDialog.SetNextPage("End");
			WizardDialog.SelectPage("End");
		}

		private void OnMessageLogged(string message)
		{
			Post(delegate
			{
				mLog.AppendText(message + Environment.NewLine);
			});
		}

		private void OnProgressChanged(object sender, EventArgs e)
		{
			Post(delegate
			{
				// Maximum is kept at least 1, and Value is clamped to it, because ProgressBar
				// throws when Value exceeds Maximum. For example, Progress 7 with Maximum 5 shows
				// 5.
				mProgress.Maximum = Math.Max(ExecContext.ProgressMaximum, 1);
				mProgress.Value = Math.Min(ExecContext.Progress, mProgress.Maximum);
				mStatus.Text = ExecContext.Status;
			});
		}

		/// <summary>
		/// Runs the action on the UI thread, unless the wizard was closed meanwhile.
		/// </summary>
		private void Post(MethodInvoker action)
		{
			// BeginInvoke throws InvalidOperationException when the page's handle is gone.
			// Swallowing it keeps the worker thread from failing after the wizard closes.
			try
			{
				BeginInvoke(action);
			}
			catch (InvalidOperationException)
			{
			}
		}

		#endregion

		#region Overrides

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);

			if (PreviewMode)
				return;

			WizardDialog.WizardSubheading = "Configuring Pulse";
			WizardDialog.MakeCancelButtonCancelButton();
			// With no page history, no next page and cancel disabled, the user cannot leave the
			// page until OnInstallDone sets "End".
			WizardDialog.ClearPageHistory();
			WizardDialog.SetNextPage(null);
			WizardDialog.EnableCancelButton(false);

			StartInstall();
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
		private Label mStatus;
		private ProgressBar mProgress;
		private TextBox mLog;

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.mStatus = new System.Windows.Forms.Label();
			this.mProgress = new System.Windows.Forms.ProgressBar();
			this.mLog = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(499, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Please wait while Pulse is configured. This may take a few minutes.";
			// 
			// mStatus
			// 
			this.mStatus.Location = new System.Drawing.Point(12, 38);
			this.mStatus.Name = "mStatus";
			this.mStatus.Size = new System.Drawing.Size(499, 18);
			this.mStatus.TabIndex = 1;
			// 
			// mProgress
			// 
			this.mProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mProgress.Location = new System.Drawing.Point(15, 60);
			this.mProgress.Name = "mProgress";
			this.mProgress.Size = new System.Drawing.Size(496, 20);
			this.mProgress.TabIndex = 2;
			// 
			// mLog
			// 
			this.mLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mLog.Location = new System.Drawing.Point(15, 92);
			this.mLog.Multiline = true;
			this.mLog.Name = "mLog";
			this.mLog.ReadOnly = true;
			this.mLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.mLog.Size = new System.Drawing.Size(496, 200);
			this.mLog.TabIndex = 3;
			// 
			// FeedbackServerSetupInstallStatusDialog
			// 
			this.ClientSize = new System.Drawing.Size(523, 310);
			this.Controls.Add(this.mLog);
			this.Controls.Add(this.mProgress);
			this.Controls.Add(this.mStatus);
			this.Controls.Add(this.label1);
			this.Name = "FeedbackServerSetupInstallStatusDialog";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
