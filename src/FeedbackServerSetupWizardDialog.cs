/*
 * Runs an eight-page setup wizard whose pages share one property bag. The constructor seeds that
 * bag with SMTP defaults and registers the pages in order under keys from "Start" to "End". Each
 * page's input is saved into the bag once base validation accepts it, so later pages see earlier
 * answers. The accept button closes the wizard when FinishAction is "installed", and in every case
 * then resets navigation and shows the End page.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LiveHelpInstallerKit;
using TELTATRO.LiveHelpServerKit;
using System.Data.SqlClient;

namespace TELTATRO.InstallFeedbackServerKit
{
	public class FeedbackServerSetupWizardDialog : WizardDialog
	{
		FeedbackServerWebSiteConfiguration mConfiguration = null;
		FeedbackServerWebSiteConfiguration mOldConfiguration = null;

		public FeedbackServerWebSiteConfiguration FeedbackServerWebSiteConfiguration
		{
			get { return mConfiguration; }
			set { mConfiguration = value; }
		}

		public FeedbackServerWebSiteConfiguration OldFeedbackServerWebSiteConfiguration
		{
			get { return mOldConfiguration; }
			set { mOldConfiguration = value; }
		}

		public string SqlServerOld
		{
			get;
			set;
		}

		public string DatabaseNameOld
		{
			get;
			set;
		}

		public string SqlUsernameOld
		{
			get;
			set;
		}

		public string SqlPasswordOld
		{
			get;
			set;
		}

		public FeedbackServerSetupWizardDialog()
		{
			ShowCheckBox.Visible = false;

			HelpSystemCSHID = "TorbeTra_Pulse_Configuration_Wizard";

			Text = "TorbeTra Pulse Configuration Wizard";
			WizardHeading = "Configure TorbeTra Pulse installation";
			WizardSubheading = string.Empty;

			FinishAction = null;
			// Keys are path strings split on the dialog path delimiter, and the three SMTP entries
			// stay unless a page saves other values over them.
			PropertyBag = new PropertyBag(DialogPropertyPath.Delimiter);
			PropertyBag["SmtpServer"] = "localhost";
			PropertyBag["SmtpPort"] = "25";
			PropertyBag["SmtpFromAddress"] = "PulseRegistration@pulse-server.example";

			// This is the same object as PropertyBag, so every save in OnValidatePageInput lands
			// in the bag seeded above.
			AcceptPropertyBag = PropertyBag;

			// The keys given here, such as "End", are the names SelectPage uses to jump to a page.
			AddPage(new FeedbackServerSetupStartDialog(), "Start");
			AddPage(new FeedbackServerSetupIisDialog(), "IIS");
			AddPage(new FeedbackServerSetupSqlDialog(), "Sql");
			AddPage(new FeedbackServerSetupDatabaseOptionsDialog(), "Database");
			AddPage(new FeedbackServerSetupSmtpDialog(), "Smtp");
			AddPage(new FeedbackServerSetupPreviewDialog(), "Preview");
			AddPage(new FeedbackServerSetupInstallStatusDialog(), "InstallStatus");
			AddPage(new FeedbackServerSetupDoneDialog(), "End");
		}

		public override void OnValidatePageInput(Dialog sender, CancelEventArgs e)
		{
			// let the page do its stuff first
			base.OnValidatePageInput(sender, e);
			// Returning on cancel keeps input that the page rejected out of the shared bag.
			if (e.Cancel)
			{
				return;
			}

			sender.SaveToPropertyBag(AcceptPropertyBag);
		}

		protected override bool OnControlClicked(Control c)
		{
			if (c == AcceptButton)
			{
				if (FinishAction == "installed")
				{
					CloseDialog(DialogResult.OK);
				}

				// Clearing history and the next page before selecting "End" leaves no earlier page
				// to navigate back to.
				ClearPageHistory();
				SetNextPage(null);
				// Resetting this means a later accept click closes the dialog only if something
				// sets FinishAction to "installed" again.
				FinishAction = null;
				SelectPage("End");
				OnUpdateUI(null);

				// Returning true marks the click as handled, so the base class does no default
				// accept handling.
				return true;
			}

			return base.OnControlClicked(c);
		}

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);

			Text = "TorbeTra Pulse Configuration Wizard";
		}

		protected override void OnCancelDialog(CancelEventArgs e)
		{
			base.OnCancelDialog(e);
		}
	}
}
