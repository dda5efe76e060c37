/*
 * Wizard page where the user chooses between creating a new database and reusing an existing one
 * on the SQL Server picked earlier. The connection comes from values the wizard accepted on
 * earlier pages. The Select button lists the matching databases in a background job, then lets the
 * user pick one, which fills the read-only ID box. Validation runs only when moving forward. It
 * requires a picked database only when "use existing" is checked. On success the page leads to the
 * "Smtp" page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LiveHelpInstallerKit;
using TELTATRO.SqlKit;

namespace TELTATRO.InstallFeedbackServerKit
{
	public class FeedbackServerSetupDatabaseOptionsDialog : Dialog
	{
		#region Constructor

		public FeedbackServerSetupDatabaseOptionsDialog()
		{
			InitializeComponent();
			HelpSystemCSHID = "TorbeTra_Pulse_Configuration_Wizard";
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The connection to the SQL Server chosen on the Sql page, with its authentication.
		/// </summary>
		private SqlConnectionStringBuilder GetSqlConnectionString()
		{
			// Every value falls back to a default when its key is missing: an empty server name,
			// no manual authentication, and Windows authentication.
			PropertyBag bag = RootDialog.AcceptPropertyBag;
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = (string)bag.TryGetProperty(new PropertyPath("SqlServerName"), string.Empty);

			bool manualAuthentication = (bool)bag.TryGetProperty(new PropertyPath("SqlManualAuthentication"), false);
			SqlHelpers.SqlAuthenticationType authenticationType = (SqlHelpers.SqlAuthenticationType)bag.TryGetProperty(new PropertyPath("SqlServerAuthenticationType"), SqlHelpers.SqlAuthenticationType.WindowsAuthentication);
			// A user name and password are used only when both conditions hold. For example,
			// manual authentication with WindowsAuthentication still gives IntegratedSecurity.
			if (manualAuthentication && authenticationType == SqlHelpers.SqlAuthenticationType.SqlServer)
			{
				builder.UserID = (string)bag.TryGetProperty(new PropertyPath("SqlServerUsername"), string.Empty);
				builder.Password = (string)bag.TryGetProperty(new PropertyPath("SqlServerPassword"), string.Empty);
			}
			else
				builder.IntegratedSecurity = true;

			return builder;
		}

		private void SelectExistingDatabase()
		{
			// The builder is made before the job starts, so the job only reads captured locals and
			// never touches the page's controls.
			SqlConnectionStringBuilder builder = GetSqlConnectionString();
			List<string> databases = null;
			Exception error = null;

			using (ThreadProgressDialog dlg = new ThreadProgressDialog())
			{
				// Any failure is kept in error instead of thrown, so it is reported only after the
				// progress dialog has closed.
				dlg.BackgroundJob += delegate(object sender, EventArgs e)
				{
					try
					{
						using (ServerRawSqlWrapper wrapper = new ServerRawSqlWrapper(builder))
						{
							wrapper.Connect();
							// Only names that begin with the prefix followed by an underscore are
							// kept. With a prefix P, "P_Main" is kept, while "P" and "POld" are
							// dropped.
							databases = wrapper.GetDatabaseNames().FindAll(name => name.StartsWith(PulseDatabaseCreator.DatabaseNamePrefix + "_"));
						}
					}
					catch (Exception ex)
					{
						error = ex;
					}
				};

				// If the progress dialog is not closed with OK, the page returns silently and
				// nothing is reported.
				if (dlg.Run(this) != DialogResult.OK)
					return;
			}

			// An error wins over any partial result, and databases stays null in that case.
			if (error != null)
			{
				UA.ReportException(string.Format("{0}: {1}", "Unable to list the Pulse databases", error.Message));
				return;
			}

			// The picker gets the same connection builder. SetControl is the only place the
			// read-only ID box gets its text.
			using (SelectPulseDatabaseDialog dlg = new SelectPulseDatabaseDialog(databases, builder))
			{
				if (dlg.Run(this) == DialogResult.OK)
					SetControl(mDatabaseOptionSelectedID, dlg.SelectedID);
			}
		}

		#endregion

		#region Overrides

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);

			if (PreviewMode)
				return;

			WizardDialog.WizardSubheading = "Select Pulse Database";
			WizardDialog.SetNextPage("Smtp");
			WizardDialog.MakeCancelButtonCancelButton();
		}

		protected override bool OnControlClicked(Control c)
		{
			if (c == mSelectDatabase)
			{
				SelectExistingDatabase();
				return true;
			}

			return base.OnControlClicked(c);
		}

		protected override void OnUpdateUI(Control c)
		{
			// The ID box and the Select button are usable only while "use existing" is checked.
			mDatabaseOptionSelectedID.Enabled = mDatabaseOptionUseExisting.Checked;
			mSelectDatabase.Enabled = mDatabaseOptionUseExisting.Checked;

			base.OnUpdateUI(c);
		}

		protected override void OnValidateInput(CancelEventArgs e)
		{
			// Going back skips every check, so the user can leave the page with incomplete input.
			if (WizardDialog.IsGoingBack)
			{
				base.OnValidateInput(e);
				return;
			}

			// Whitespace alone counts as empty. "Create new" needs no selection here, and the
			// admin password is not checked on this page.
			if (mDatabaseOptionUseExisting.Checked && mDatabaseOptionSelectedID.Text.Trim().Length == 0)
			{
				UA.ReportException("Please select the existing Pulse database to use.");
				ShowValidationError(mSelectDatabase);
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
		private RadioButton mDatabaseOptionCreateNew;
		private RadioButton mDatabaseOptionUseExisting;
		private TextBox mDatabaseOptionSelectedID;
		private Button mSelectDatabase;
		private Label label2;
		private TextBox mAdminPassword;

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.mDatabaseOptionCreateNew = new System.Windows.Forms.RadioButton();
			this.mDatabaseOptionUseExisting = new System.Windows.Forms.RadioButton();
			this.mDatabaseOptionSelectedID = new System.Windows.Forms.TextBox();
			this.mSelectDatabase = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.mAdminPassword = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 17);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(499, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Pulse keeps its communities and users in a Pulse database on the selected SQL Server.";
			// 
			// mDatabaseOptionCreateNew
			// 
			this.mDatabaseOptionCreateNew.AutoSize = true;
			this.mDatabaseOptionCreateNew.Checked = true;
			this.mDatabaseOptionCreateNew.Location = new System.Drawing.Point(15, 45);
			this.mDatabaseOptionCreateNew.Name = "mDatabaseOptionCreateNew";
			this.mDatabaseOptionCreateNew.Size = new System.Drawing.Size(160, 17);
			this.mDatabaseOptionCreateNew.TabIndex = 1;
			this.mDatabaseOptionCreateNew.TabStop = true;
			this.mDatabaseOptionCreateNew.Text = "Create a new Pulse database";
			this.mDatabaseOptionCreateNew.UseVisualStyleBackColor = true;
			// 
			// mDatabaseOptionUseExisting
			// 
			this.mDatabaseOptionUseExisting.AutoSize = true;
			this.mDatabaseOptionUseExisting.Location = new System.Drawing.Point(15, 71);
			this.mDatabaseOptionUseExisting.Name = "mDatabaseOptionUseExisting";
			this.mDatabaseOptionUseExisting.Size = new System.Drawing.Size(176, 17);
			this.mDatabaseOptionUseExisting.TabIndex = 2;
			this.mDatabaseOptionUseExisting.Text = "Use an existing Pulse database:";
			this.mDatabaseOptionUseExisting.UseVisualStyleBackColor = true;
			// 
			// mDatabaseOptionSelectedID
			// 
			this.mDatabaseOptionSelectedID.Location = new System.Drawing.Point(33, 95);
			this.mDatabaseOptionSelectedID.Name = "mDatabaseOptionSelectedID";
			this.mDatabaseOptionSelectedID.ReadOnly = true;
			this.mDatabaseOptionSelectedID.Size = new System.Drawing.Size(382, 20);
			this.mDatabaseOptionSelectedID.TabIndex = 3;
			// 
			// mSelectDatabase
			// 
			this.mSelectDatabase.Location = new System.Drawing.Point(421, 93);
			this.mSelectDatabase.Name = "mSelectDatabase";
			this.mSelectDatabase.Size = new System.Drawing.Size(90, 23);
			this.mSelectDatabase.TabIndex = 4;
			this.mSelectDatabase.Text = "Select...";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 141);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "PulseAdmin password:";
			// 
			// mAdminPassword
			// 
			this.mAdminPassword.Location = new System.Drawing.Point(140, 138);
			this.mAdminPassword.Name = "mAdminPassword";
			this.mAdminPassword.PasswordChar = '*';
			this.mAdminPassword.Size = new System.Drawing.Size(250, 20);
			this.mAdminPassword.TabIndex = 6;
			// 
			// FeedbackServerSetupDatabaseOptionsDialog
			// 
			this.ClientSize = new System.Drawing.Size(523, 180);
			this.Controls.Add(this.mAdminPassword);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.mSelectDatabase);
			this.Controls.Add(this.mDatabaseOptionSelectedID);
			this.Controls.Add(this.mDatabaseOptionUseExisting);
			this.Controls.Add(this.mDatabaseOptionCreateNew);
			this.Controls.Add(this.label1);
			this.Name = "FeedbackServerSetupDatabaseOptionsDialog";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
