/*
 * Lets the user choose one database from a supplied list and preview its community names and users
 * before accepting. On init, the combo box is filled with one entry per name, shown with its
 * prefix removed. Picking an entry or pressing Connect queries that database on a background
 * thread behind a progress dialog. The query uses the server and credentials from the connection
 * builder passed in. The results fill two grids. OK is enabled only while the information tab is
 * enabled and an entry is selected, so a failed or cancelled query blocks acceptance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using TELTATRO.AppKit;
using TELTATRO.LiveHelpServerKit;
using TELTATRO.LiveHelpInstallerKit;
using System.Data.SqlClient;

namespace TELTATRO.InstallFeedbackServerKit
{
	public class SelectPulseDatabaseDialog : Dialog
	{
		#region components
		System.ComponentModel.IContainer components;
		Label label1;
		ComboBox mDatabaseIDs;
		GroupBox groupBox1;
		TabControl mDatabaseInfoTab;
		TabPage mDatabaseHelpSystemsPage;
		DataGridView mDatabaseHelpSystems;
		TabPage mDatabaseInfoUsersPage;
		DataGridView mDatabaseUsers;
		Button mCancel;
		Button mOK;
		Button mConnect;
		DataGridViewTextBoxColumn mHelpSystemName;
		DataGridViewTextBoxColumn mUserFirstName;
		DataGridViewTextBoxColumn mUserLastName;
		DataGridViewTextBoxColumn mUserEmailAddress;
		DataGridViewTextBoxColumn mUserFiller;
		DataGridViewTextBoxColumn mHelpSystemFiller;
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.mDatabaseIDs = new System.Windows.Forms.ComboBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.mDatabaseInfoTab = new System.Windows.Forms.TabControl();
			this.mDatabaseHelpSystemsPage = new System.Windows.Forms.TabPage();
			this.mDatabaseHelpSystems = new System.Windows.Forms.DataGridView();
			this.mHelpSystemName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mHelpSystemFiller = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mDatabaseInfoUsersPage = new System.Windows.Forms.TabPage();
			this.mDatabaseUsers = new System.Windows.Forms.DataGridView();
			this.mUserFirstName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mUserLastName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mUserEmailAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mUserFiller = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mCancel = new System.Windows.Forms.Button();
			this.mOK = new System.Windows.Forms.Button();
			this.mConnect = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.mDatabaseInfoTab.SuspendLayout();
			this.mDatabaseHelpSystemsPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mDatabaseHelpSystems)).BeginInit();
			this.mDatabaseInfoUsersPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mDatabaseUsers)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 21);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(129, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Select Pulse Database ID";
			// 
			// mDatabaseIDs
			// 
			this.mDatabaseIDs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mDatabaseIDs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mDatabaseIDs.FormattingEnabled = true;
			this.mDatabaseIDs.Location = new System.Drawing.Point(15, 37);
			this.mDatabaseIDs.Name = "mDatabaseIDs";
			this.mDatabaseIDs.Size = new System.Drawing.Size(432, 21);
			this.mDatabaseIDs.TabIndex = 1;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.mDatabaseInfoTab);
			this.groupBox1.Location = new System.Drawing.Point(15, 72);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(521, 240);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Information";
			// 
			// mDatabaseInfoTab
			// 
			this.mDatabaseInfoTab.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mDatabaseInfoTab.Controls.Add(this.mDatabaseHelpSystemsPage);
			this.mDatabaseInfoTab.Controls.Add(this.mDatabaseInfoUsersPage);
			this.mDatabaseInfoTab.Location = new System.Drawing.Point(6, 19);
			this.mDatabaseInfoTab.Name = "mDatabaseInfoTab";
			this.mDatabaseInfoTab.SelectedIndex = 0;
			this.mDatabaseInfoTab.Size = new System.Drawing.Size(509, 215);
			this.mDatabaseInfoTab.TabIndex = 0;
			// 
			// mDatabaseHelpSystemsPage
			// 
			this.mDatabaseHelpSystemsPage.Controls.Add(this.mDatabaseHelpSystems);
			this.mDatabaseHelpSystemsPage.Location = new System.Drawing.Point(4, 22);
			this.mDatabaseHelpSystemsPage.Name = "mDatabaseHelpSystemsPage";
			this.mDatabaseHelpSystemsPage.Padding = new System.Windows.Forms.Padding(3);
			this.mDatabaseHelpSystemsPage.Size = new System.Drawing.Size(501, 189);
			this.mDatabaseHelpSystemsPage.TabIndex = 0;
			this.mDatabaseHelpSystemsPage.Text = "Communities";
			this.mDatabaseHelpSystemsPage.UseVisualStyleBackColor = true;
			// 
			// mDatabaseHelpSystems
			// 
			this.mDatabaseHelpSystems.AllowUserToAddRows = false;
			this.mDatabaseHelpSystems.AllowUserToDeleteRows = false;
			this.mDatabaseHelpSystems.AllowUserToResizeRows = false;
			this.mDatabaseHelpSystems.BackgroundColor = System.Drawing.Color.White;
			this.mDatabaseHelpSystems.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.mDatabaseHelpSystems.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.mHelpSystemName,
            this.mHelpSystemFiller});
			this.mDatabaseHelpSystems.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mDatabaseHelpSystems.Location = new System.Drawing.Point(3, 3);
			this.mDatabaseHelpSystems.Name = "mDatabaseHelpSystems";
			this.mDatabaseHelpSystems.ReadOnly = true;
			this.mDatabaseHelpSystems.RowHeadersVisible = false;
			this.mDatabaseHelpSystems.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.mDatabaseHelpSystems.Size = new System.Drawing.Size(495, 183);
			this.mDatabaseHelpSystems.TabIndex = 0;
			// 
			// mHelpSystemName
			// 
			this.mHelpSystemName.HeaderText = "Name";
			this.mHelpSystemName.Name = "mHelpSystemName";
			this.mHelpSystemName.ReadOnly = true;
			// 
			// mHelpSystemFiller
			// 
			this.mHelpSystemFiller.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.mHelpSystemFiller.HeaderText = " ";
			this.mHelpSystemFiller.Name = "mHelpSystemFiller";
			this.mHelpSystemFiller.ReadOnly = true;
			// 
			// mDatabaseInfoUsersPage
			// 
			this.mDatabaseInfoUsersPage.Controls.Add(this.mDatabaseUsers);
			this.mDatabaseInfoUsersPage.Location = new System.Drawing.Point(4, 22);
			this.mDatabaseInfoUsersPage.Name = "mDatabaseInfoUsersPage";
			this.mDatabaseInfoUsersPage.Padding = new System.Windows.Forms.Padding(3);
			this.mDatabaseInfoUsersPage.Size = new System.Drawing.Size(501, 189);
			this.mDatabaseInfoUsersPage.TabIndex = 1;
			this.mDatabaseInfoUsersPage.Text = "Users";
			this.mDatabaseInfoUsersPage.UseVisualStyleBackColor = true;
			// 
			// mDatabaseUsers
			// 
			this.mDatabaseUsers.AllowUserToAddRows = false;
			this.mDatabaseUsers.AllowUserToDeleteRows = false;
			this.mDatabaseUsers.AllowUserToResizeRows = false;
			this.mDatabaseUsers.BackgroundColor = System.Drawing.Color.White;
			this.mDatabaseUsers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.mDatabaseUsers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.mUserFirstName,
            this.mUserLastName,
            this.mUserEmailAddress,
            this.mUserFiller});
			this.mDatabaseUsers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mDatabaseUsers.Location = new System.Drawing.Point(3, 3);
			this.mDatabaseUsers.Name = "mDatabaseUsers";
			this.mDatabaseUsers.RowHeadersVisible = false;
			this.mDatabaseUsers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.mDatabaseUsers.Size = new System.Drawing.Size(495, 183);
			this.mDatabaseUsers.TabIndex = 0;
			// 
			// mUserFirstName
			// 
			this.mUserFirstName.HeaderText = "First Name";
			this.mUserFirstName.Name = "mUserFirstName";
			this.mUserFirstName.ReadOnly = true;
			// 
			// mUserLastName
			// 
			this.mUserLastName.HeaderText = "Last Name";
			this.mUserLastName.Name = "mUserLastName";
			this.mUserLastName.ReadOnly = true;
			// 
			// mUserEmailAddress
			// 
			this.mUserEmailAddress.HeaderText = "Email";
			this.mUserEmailAddress.Name = "mUserEmailAddress";
			this.mUserEmailAddress.ReadOnly = true;
			// 
			// mUserFiller
			// 
			this.mUserFiller.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.mUserFiller.HeaderText = "";
			this.mUserFiller.Name = "mUserFiller";
			this.mUserFiller.ReadOnly = true;
			// 
			// mCancel
			// 
			this.mCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancel.Location = new System.Drawing.Point(453, 321);
			this.mCancel.Name = "mCancel";
			this.mCancel.Size = new System.Drawing.Size(83, 29);
			this.mCancel.TabIndex = 5;
			this.mCancel.Text = "Cancel";
			this.mCancel.UseVisualStyleBackColor = true;
			// 
			// mOK
			// 
			this.mOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOK.Location = new System.Drawing.Point(364, 321);
			this.mOK.Name = "mOK";
			this.mOK.Size = new System.Drawing.Size(83, 29);
			this.mOK.TabIndex = 4;
			this.mOK.Text = "OK";
			this.mOK.UseVisualStyleBackColor = true;
			// 
			// mConnect
			// 
			this.mConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.mConnect.Location = new System.Drawing.Point(453, 37);
			this.mConnect.Name = "mConnect";
			this.mConnect.Size = new System.Drawing.Size(83, 21);
			this.mConnect.TabIndex = 2;
			this.mConnect.Text = "Connect";
			this.mConnect.UseVisualStyleBackColor = true;
			// 
			// SelectPulseDatabaseDialog
			// 
			this.AcceptButton = this.mOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.CancelButton = this.mCancel;
			this.ClientSize = new System.Drawing.Size(552, 362);
			this.Controls.Add(this.mConnect);
			this.Controls.Add(this.mOK);
			this.Controls.Add(this.mCancel);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.mDatabaseIDs);
			this.Controls.Add(this.label1);
			this.MinimumSize = new System.Drawing.Size(568, 400);
			this.Name = "SelectPulseDatabaseDialog";
			this.Text = "Select Database";
			this.groupBox1.ResumeLayout(false);
			this.mDatabaseInfoTab.ResumeLayout(false);
			this.mDatabaseHelpSystemsPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mDatabaseHelpSystems)).EndInit();
			this.mDatabaseInfoUsersPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mDatabaseUsers)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#region properties
		public string SelectedID
		{
			get
			{
				// Returns null when nothing is selected; otherwise it returns the selected
				// DialogItem's Value.
				if (mDatabaseIDs.SelectedItem == null)
				{
					return null;
				}
				DialogItem item = mDatabaseIDs.SelectedItem as DialogItem;
				return item.Value as string;
			}
		}


		public List<string> DatabaseNames
		{
			get;
			set;
		}

		SqlConnectionStringBuilder connectionString;
		#endregion

		public SelectPulseDatabaseDialog(List<string> databases, SqlConnectionStringBuilder builder)
		{
			InitializeComponent();
			DatabaseNames = databases;
			connectionString = builder;
		}


		#region private methods

		void ConnectToSelected()
		{
			string selected = GetControlString(mDatabaseIDs);
			// Only the database name changes between queries. Server, user ID and password always
			// come from the builder given to the constructor.
			PulseDatabaseController pulseDB = new PulseDatabaseController(connectionString.DataSource, selected, connectionString.UserID, connectionString.Password);

			Exception error = null;
			List<PulseUser> users = null;
			List<string> helpSystems = null;

			using (ThreadProgressDialog progress = new ThreadProgressDialog())
			{
				progress.AssureLocalizedStrings();
				progress.Text = "Getting database information";
				// With this set, cancelling aborts the worker thread, and the ThreadAbortException
				// handler below lets that abort proceed quietly.
				progress.AbortBackgroundThreadOnCancel = true;

				// The job runs off the UI thread and only writes the captured locals. They are
				// read after the progress dialog closes, so no grid is touched from the worker.
				progress.BackgroundJob += delegate(object sender, EventArgs e)
				{
					try
					{
						users = pulseDB.GetPulseUsers();
						helpSystems = pulseDB.GetPulseSystemNames();
					}
					catch (System.Threading.ThreadAbortException)
					{
						// ignore ThreadAbortException due to user abort of progress bar - Let normal abort proceed.
					}
					catch (Exception ex)
					{
						// Save the error for later processing
						error = ex;
					}
				};

				// Any result other than OK disables the tab, which also disables OK through
				// OnUpdateUI. Rows from an earlier query stay, because the grids are cleared only
				// after this check.
				if (progress.Run(this) != System.Windows.Forms.DialogResult.OK)
				{
					mDatabaseInfoTab.Enabled = false;
					return;
				}
			}
			// Clearing before the error check means a failed query leaves both grids empty rather
			// than showing the previous database.
			mDatabaseHelpSystems.Rows.Clear();
			mDatabaseUsers.Rows.Clear();
			// Handle error
			if (error != null)
			{
				UA.ReportException(string.Format("{0}: {1}", "Error connecting to database", error.Message));
				mDatabaseInfoTab.Enabled = false;
			}
			else
			{
				// Null lists without any recorded exception are also treated as a failure.
				if (users == null || helpSystems == null)
				{
					UA.ReportException("Unable to get information from the database.");
					mDatabaseInfoTab.Enabled = false;
					return;
				}
				mDatabaseInfoTab.Enabled = true;

				// Cells are created from the grid's columns, and the three values fill first name,
				// last name and email, leaving the filler column blank.
				List<DataGridViewRow> rows = users.ConvertAll<DataGridViewRow>(delegate(PulseUser user)
				{
					DataGridViewRow row = new DataGridViewRow();
					row.CreateCells(mDatabaseUsers);
					row.SetValues(user.FirstName, user.LastName, user.EmailAddress);
					return row;
				});

				List<DataGridViewRow> names = helpSystems.ConvertAll<DataGridViewRow>(delegate(string name)
				{
					DataGridViewRow row = new DataGridViewRow();
					row.CreateCells(mDatabaseHelpSystems);
					row.SetValues(name);
					return row;
				});

				// Suspending layout while both grids take their rows avoids a relayout for each
				// added row.
				SuspendLayout();
				mDatabaseHelpSystems.Rows.AddRange(names.ToArray());
				mDatabaseUsers.Rows.AddRange(rows.ToArray());
				ResumeLayout();

			}
		}
		#endregion

		#region events

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);
		}

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);

			if (PreviewMode)
			{
				return;
			}

			foreach (string dbName in DatabaseNames)
			{
				// Every occurrence of the prefix followed by "_" is removed from the label. For
				// example, "prefix_Sales" is listed as "Sales".
				AddList(mDatabaseIDs, dbName, dbName.Replace(PulseDatabaseCreator.DatabaseNamePrefix + "_", string.Empty));
			}
		}

		protected override bool OnControlClicked(Control c)
		{
			if (mConnect == c)
			{
				ConnectToSelected();
				return true;
			}
			return base.OnControlClicked(c);
		}

		protected override void OnSelectedIndexChanged(Control c)
		{
			if (c == mDatabaseIDs)
			{
				// Changing the selection queries the new database at once, without pressing
				// Connect.
				ConnectToSelected();
				return;
			}
			base.OnSelectedIndexChanged(c);
		}

		protected override void OnUpdateUI(Control c)
		{
			base.OnUpdateUI(c);
			// Requiring the enabled tab ties OK to the last query having succeeded.
			mOK.Enabled = mDatabaseInfoTab.Enabled && SelectedID != null;
		}

		protected override void OnValidateInput(CancelEventArgs e)
		{
			base.OnValidateInput(e);
		}

		#endregion



	}
}
