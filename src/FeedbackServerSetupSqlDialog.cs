/*
 * Wizard page where the user picks a SQL Server instance, a database file location and,
 * optionally, explicit credentials, and where those choices are checked before the wizard moves
 * on. The server combo box holds either SqlServerInfo items found by a background discovery or
 * text the user typed. Choosing the placeholder entry starts discovery, and choosing any other
 * entry connects in the background to read the server's default data path. OnUpdateUI enables the
 * location and manual-authentication controls only for a local server and decides when Next is
 * enabled. OnValidateInput checks the fields, the account, a test connection and full-text support
 * in that order, then writes every choice into the root dialog's AcceptPropertyBag.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;

using System.Windows.Forms;
using System.ComponentModel;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using System.Data.SqlClient;
using TELTATRO.ActiveDirectoryKit;
using TELTATRO.SqlKit;
using TELTATRO.LicensingKit;
using TELTATRO.LiveHelpInstallerKit;

namespace TELTATRO.InstallFeedbackServerKit
{
    public class FeedbackServerSetupSqlDialog : Dialog
    {
        #region Fields

        /// <summary>
        /// Placeholder entry for the server list; selecting it runs discovery instead of naming a
        /// server, and OnUpdateUI compares against it so Connect and Next stay disabled while it is
        /// shown.
        /// </summary>
        string mGetServersString;
        Button mBrowseLocation;
        TextBox mLocation;
        Label label4;
        ComboBox mSqlServers;
        CheckBox mManualAuthentication;
        GroupBox mAuthenticationGroup;
        Label label9;
        ComboBox mAuthentication;
        TextBox mPassword;
        Label label8;
        TextBox mUsername;
        Label label7;
        Label label6;
        TextBox mDomain;
        Label label5;
        Label label2;

        #endregion

        #region Properties

        /// <summary>
        /// OnDialogInit fills mAuthentication with only the two SqlAuthenticationType values, so
        /// this cast relies on that list having been added first.
        /// </summary>
        private SqlHelpers.SqlAuthenticationType SqlAuthenticationType
        {
            get { return (SqlHelpers.SqlAuthenticationType) GetControl(mAuthentication); }
        }

        /// <summary>
        /// Casts the base WizardDialog to the concrete wizard type; the cast throws
        /// InvalidCastException if the page is hosted by any other wizard.
        /// </summary>
        public FeedbackServerSetupWizardDialog SetupWizard
        {
            get { return (FeedbackServerSetupWizardDialog) WizardDialog; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The placeholder text set here is what OnDialogInit adds as the first server-list entry.
        /// </summary>
        public FeedbackServerSetupSqlDialog()
        {
            InitializeComponent();
            HelpSystemCSHID = "TorbeTra_Pulse_Configuration_Wizard";
            mGetServersString = "(Get list of SQL Servers...)";
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A typed string becomes a new SqlServerInfo built from that text, an empty string or no
        /// selection gives null, and a listed item is unboxed as it is; the placeholder text is
        /// itself a non-empty string, so it also yields a value here.
        /// </summary>
        private SqlServerInfo? GetSelectedSqlServerInfo()
        {
            SqlServerInfo? result = null;

            object item = GetControl(mSqlServers);
            if (item != null)
            {
                if (item is string)
                {
                    if ((string)item != string.Empty)
                        result = new SqlServerInfo((string)item);
                }
                else
                    result = (SqlServerInfo)item;
            }

            return result;
        }

        /// <summary>
        /// Gives the typed text or the listed item's ServerName; this name becomes the connection
        /// DataSource and is what OnSelectedIndexChanged compares against the placeholder.
        /// </summary>
        private string GetSelectedSqlServerName()
        {
            string result = null;

            object item = GetControl(mSqlServers);
            if (item is string)
                result = (string)item;
            else
                result = ((SqlServerInfo)item).ServerName;

            return result;
        }

        /// <summary>
        /// Called only when manual authentication is checked. SQL Server authentication checks the
        /// login against the selected server; otherwise the domain account is checked and must also
        /// belong to the local Administrators group. Any exception is reported and the result stays
        /// false.
        /// </summary>
        private bool VerifyCredentials()
        {
            bool success = false;

            if (SqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer)
            {
                try
                {
                    success = ServerRawSqlWrapper.VerifyLogin(GetSelectedSqlServerName(), mUsername.Text, mPassword.Text);
                }
                catch (Exception ex)
                {
                    // {0} is the newline used twice, so the exception message appears after a
                    // blank line.
                    UA.Format("User verification failed.{0}{0}{1}", Environment.NewLine, ex.Message);
                    UA.ReportException();
                }
            }
            else
            {
                ActiveDirectory ad = new ActiveDirectory();

                try
                {
                    success = ad.VerifyUser(mDomain.Text, mUsername.Text, mPassword.Text);
                }
                catch (Exception ex)
                {
                    UA.Format("User verification failed.{0}{0}{1}", Environment.NewLine, ex.Message);
                    UA.ReportException();
                }

                // The group check runs only once the account has been verified, and a failure here
                // turns an earlier success into false.
                if (success && !GlobalVariables.IsUserAnAdministrator(mDomain.Text, mUsername.Text, mPassword.Text))
                {
                    UA.Format("'{0}\\{1}' is not part of the Administrators group of this computer. Please add the user to the Administrators group or specify another user.", mDomain.Text, mUsername.Text);
                    UA.ReportException();
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Opens a connection on the calling thread with the same credential rules as
        /// GetSqlConnectionString, except that the username is not trimmed; exceptions from Open or
        /// from the RequireFullText check are not caught here and reach OnValidateInput.
        /// </summary>
        private bool IsFullTextSearchEnabled()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = GetSelectedSqlServerName();

            if (mManualAuthentication.Checked)
            {
                if (SqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer)
                {
                    builder.UserID = mUsername.Text;
                    builder.Password = mPassword.Text;
                }
                else
                {
                    builder.IntegratedSecurity = true;
                }
            }
            else
                builder.IntegratedSecurity = true;

            bool result = false;

            using (SqlConnection conn = new SqlConnection(builder.ToString()))
            {
                conn.Open();
                result = PulseDatabaseCreator.RequireFullText(conn);
            }	            

            return result;
        }

        /// <summary>
        /// Opens a throwaway connection as a background job under a progress dialog; every
        /// exception is swallowed, so the only outcome is true or false, and the caller picks its
        /// message from the authentication mode.
        /// </summary>
        private bool VerifySqlCredentials()
        {
            SqlConnectionStringBuilder builder = GetSqlConnectionString();
            bool connectionStatus = false;

            using (ThreadProgressDialog dlg = new ThreadProgressDialog())
            {
                dlg.BackgroundJob += delegate(object sender, EventArgs e)
                {
                    try
                    {
                        using (SqlConnection conn = new SqlConnection(builder.ToString()))
                        {
                            conn.Open();
                            // connectionStatus is captured by the anonymous method and read once
                            // Run returns.
                            connectionStatus = conn.State == ConnectionState.Open;
                        }
                    }
                    catch
                    {
                        // ignore all exceptions
                    }
                };

                dlg.Run(this);
            }

            return connectionStatus;
        }

        /// <summary>
        /// Username and domain are trimmed but the password is not, so leading or trailing spaces
        /// in a password are kept. The domain is not put into the string: integrated security
        /// connects as the identity of the running process, and only SQL Server authentication adds
        /// a user ID and password.
        /// </summary>
        private SqlConnectionStringBuilder GetSqlConnectionString()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = GetSelectedSqlServerName();

            string domain = mDomain.Text.Trim(),
                    username = mUsername.Text.Trim(),
                    password = mPassword.Text;

            if (mManualAuthentication.Checked)
            {
                if (SqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer)
                {
                    builder.UserID = username;
                    builder.Password = password;
                }
                else
                {
                    builder.IntegratedSecurity = true;
                }
            }
            else
                builder.IntegratedSecurity = true;

            return builder;
        }

        /// <summary>
        /// Reads the server's default data path in the background and shows it as the database
        /// location. With no selection it returns at once. With showError set (the Connect button)
        /// a failure is reported to the user; without it (a selection change) a failure only
        /// refreshes the UI and leaves the location unchanged.
        /// </summary>
        private void ConnectToServer(bool showError)
        {
            SqlServerInfo? sqlServerInfo = GetSelectedSqlServerInfo();

            if (!sqlServerInfo.HasValue)
                return;

            SqlConnectionStringBuilder builder = GetSqlConnectionString();
            string location = string.Empty;
            Exception error = null;

            using (ThreadProgressDialog dlg = new ThreadProgressDialog())
            {
                dlg.BackgroundJob += delegate(object sender, EventArgs e)
                {
                    try
                    {
                        using (ServerRawSqlWrapper wrapper = new ServerRawSqlWrapper(builder))
                        {
                            wrapper.Connect();
                            location = wrapper.GetDefaultDataPath().ToFileSystemPath();
                        }
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                };

                dlg.Run(this);
            }

            if (showError && error != null)
            {
                UA.ReportException(string.Format("{0}: {1}", "Unable to connect to the selected SQL Instance", error.Message));
                return;
            }
            else if (error != null)
            {
                OnUpdateUI(this);
                return;
            }

            // Reached only when the background connection succeeded.
            mLocation.Text = location;

            // if we are trying to use a local SQL instance, disable the manual authentication option
            if (sqlServerInfo.Value.ServerLocation == SqlServerLocation.Local)
            {
                // Clearing the checkbox and then refreshing makes OnUpdateUI disable the
                // authentication group, so a local instance starts out using integrated security.
                SetControl(mManualAuthentication, false);
                OnUpdateUI(this);
            }
        }

        /// <summary>
        /// Runs server discovery in the background. On an exception it reports the error and leaves
        /// the list untouched. On success it replaces the items with one entry per server,
        /// displayed by ServerName, and clears the location. When no server is found it puts the
        /// placeholder back so the user can try again.
        /// </summary>
        private void GetSqlServerInstances()
        {
            List<SqlServerInfo> serverInstances = null;
            Exception error = null;

            using (ThreadProgressDialog dlg = new ThreadProgressDialog())
            {
                dlg.BackgroundJob += delegate(object sender, EventArgs e)
                {
                    try
                    {
                        serverInstances = ServerRawSqlWrapper.GetAllSqlServers();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                };

                dlg.Run(this);
            }

            // make sure to handle the error
            if (error != null)
            {
                UA.ReportException(string.Format("{0}: {1}", "Unable to list SQL Instances", error.Message));
                return;
            }

            // A null result without an error keeps the current list.
            if (serverInstances == null)
                return;

            ClearList(mSqlServers);
            mLocation.Text = string.Empty;

            foreach (SqlServerInfo item in serverInstances)
                AddList(mSqlServers, item, item.ServerName);

            if (serverInstances.Count == 0)
                AddList(mSqlServers, mGetServersString);

            // Leaves nothing selected after the list is rebuilt, so the user must pick an entry.
            SetControl(mSqlServers, null);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returning true marks the click as handled; clicks on any other control go to the base
        /// class.
        /// </summary>
        protected override bool OnControlClicked(Control c)
        {
            if (c == mBrowseLocation)
            {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog())
                {
                    dlg.RootFolder = Environment.SpecialFolder.MyComputer;

                    // The last folder is restored only if the stored path still exists as a
                    // directory.
                    string lastFolder = Registry.GetString("UI/LastFolder", null);
                    
                    if (lastFolder != null && FileSystem.Shared.DoesDirectoryExist(new Url(lastFolder)))
                        dlg.SelectedPath = lastFolder;

                    // Cancelling returns without touching the location or the stored folder.
                    if (dlg.ShowDialog(this) == DialogResult.Cancel)
                        return true;

                    // The registry receives the Url string form, while the text box shows the raw
                    // path from the browser dialog.
                    string selectedPath = new Url(dlg.SelectedPath).ToString();
                   
                    Registry.Set("UI/LastFolder", selectedPath);

                    mLocation.Text = dlg.SelectedPath;
                }

                return true;
            }
            else if (c == mConnect)
            {
                ConnectToServer(true);
                return true;
            }
            else if (c == mManualAuthentication)
            {
                OnUpdateUI(c);
                return true;
            }

            return base.OnControlClicked(c);
        }

        protected override void OnDialogActivated(EventArgs e)
        {
            base.OnDialogActivated(e);

            if (PreviewMode)
                return;

            WizardDialog.WizardSubheading = "Select SQL Server";
            // Next leads to the page registered as "Database".
            WizardDialog.SetNextPage("Database");
            WizardDialog.MakeCancelButtonCancelButton();
        }

        /// <summary>
        /// The property bag is loaded before base initialisation. The placeholder is added even in
        /// preview mode, so the preview shows it; the authentication choices and the default domain
        /// are set only for a real run.
        /// </summary>
        protected override void OnDialogInit(EventArgs e)
        {
            LoadFromPropertyBag(RootDialog.AcceptPropertyBag);

            base.OnDialogInit(e);
            AddList(mSqlServers, mGetServersString);

            if (PreviewMode)
                return;

            

            DialogItemList autList = new DialogItemList();
            autList.Add(SqlHelpers.SqlAuthenticationType.WindowsAuthentication, "Windows Authentication");
            autList.Add(SqlHelpers.SqlAuthenticationType.SqlServer, "SQL Server Authentication");
            AddList(mAuthentication, autList, true);

            // Defaults are Windows Authentication and the current user's domain.
            SetControl(mAuthentication, SqlHelpers.SqlAuthenticationType.WindowsAuthentication);

            SetControl(mDomain, Environment.UserDomainName);          
        }

        /// <summary>
        /// For the authentication box, Windows refills the domain with the current user's domain
        /// and enables it, while SQL Server clears and disables it. For the server box, the
        /// placeholder starts discovery and any other entry fetches the location silently.
        /// </summary>
        protected override void OnSelectedIndexChanged(Control c)
        {
            if (c == mAuthentication)
            {
                if (SqlAuthenticationType == SqlHelpers.SqlAuthenticationType.WindowsAuthentication)
                {
                    SetControl(mDomain, Environment.UserDomainName);
                    this.mDomain.Enabled = true;
                }
                else if (SqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer)
                {
                    SetControl(mDomain, null);
                    mDomain.Enabled = false;
                }
            }
            else if (c == mSqlServers)
            {
                if (GetSelectedSqlServerName() == mGetServersString)
                    GetSqlServerInstances();
                else
                    ConnectToServer(false);
            }
            else
            {
                base.OnSelectedIndexChanged(c);
            }
        }

        /// <summary>
        /// Example: a remote server disables location, Browse and the checkbox and forces the
        /// checkbox on, so credentials must be entered. A local server enables them and, when the
        /// change comes from the server box while WithinTextChanged is above zero, unchecks the
        /// box. Next needs non-empty server text that is not the placeholder, and for a local
        /// server also a non-empty location, so a local server with a blank location keeps Next
        /// disabled.
        /// </summary>
        protected override void OnUpdateUI(Control c)
        {
            SqlServerInfo? serverInfo = GetSelectedSqlServerInfo();
            bool isLocalServer = serverInfo.HasValue && serverInfo.Value.ServerLocation == SqlServerLocation.Local;

            label4.Enabled = isLocalServer;
            mLocation.Enabled = isLocalServer;
            mBrowseLocation.Enabled = isLocalServer;
            mManualAuthentication.Enabled = isLocalServer;

            if (!isLocalServer)
                SetControl(mManualAuthentication, true);

            if (WithinTextChanged > 0 && c == mSqlServers)
            {
                if (isLocalServer)
                    SetControl(mManualAuthentication, false);
            }

            mAuthenticationGroup.Enabled = mManualAuthentication.Checked;

            string sqlServerString = mSqlServers.Text.Trim();
            bool isValid = !string.IsNullOrEmpty(sqlServerString) && sqlServerString != mGetServersString;
            mConnect.Enabled = isValid;

            WizardDialog.NextButton.Enabled = isValid;
            if (isLocalServer)
                WizardDialog.NextButton.Enabled &= !string.IsNullOrEmpty(mLocation.Text.Trim());

            base.OnUpdateUI(c);
        }

        /// <summary>
        /// Going back skips every check. Otherwise the order is: server present; then, for manual
        /// authentication, the domain (Windows only), username, password and account verification;
        /// then a test connection and full-text support. The first failure cancels and stops, and
        /// values are stored only after all of them pass.
        /// </summary>
        protected override void OnValidateInput(CancelEventArgs e)
        {
            if (WizardDialog.IsGoingBack)
            {
                base.OnValidateInput(e);
                return;
            }

            if (!ValidateNonEmpty(mSqlServers, "SQL Server"))
            {
                e.Cancel = true;
                return;
            }

            if (mManualAuthentication.Checked)
            {
                if (SqlAuthenticationType == SqlHelpers.SqlAuthenticationType.WindowsAuthentication)
                {
                    if (!ValidateNonEmpty(mDomain, "Domain"))
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                if (!ValidateNonEmpty(mUsername, "Username"))
                {
                    e.Cancel = true;
                    return;
                }
                if (!ValidateNonEmpty(mPassword, "Password"))
                {
                    e.Cancel = true;
                    return;
                }

                if (!VerifyCredentials())
                {
                    e.Cancel = true;
                    return;
                }
            }

            if (!VerifySqlCredentials())
            {
                // SQL Server logins get a credential message; integrated-security connections get
                // a message about the current user, since no typed credentials were used.
                if (mManualAuthentication.Checked && SqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer)
                {
                    UA.ConfirmOK("The credential verification failed. Please re-enter the correct credentials.");
                }
                else
                {
                    UA.ConfirmOK("Unable to connect to the selected SQL Server with the current user. Please verify that the currently logged on user can access the selected database.");
                }

                e.Cancel = true;
                return;
            }

            if (!IsFullTextSearchEnabled())
            {
                e.Cancel = true;
                UA.ReportException("TorbeTra Pulse requires SQL Full Text Search to be installed. Please enable this feature on the selected SQL Server instance.");
                return;
            }

            // The server is stored both by name and as SqlServerInfo; username and domain are
            // trimmed, the password is stored as entered.
            RootDialog.AcceptPropertyBag["SqlServerName"] = GetSelectedSqlServerName();
            RootDialog.AcceptPropertyBag["SqlServerInfo"] = GetSelectedSqlServerInfo();
            RootDialog.AcceptPropertyBag["SqlServerFileLocation"] = mLocation.Text;
            RootDialog.AcceptPropertyBag["SqlServerAuthenticationType"] = SqlAuthenticationType;
            RootDialog.AcceptPropertyBag["SqlServerUsername"] = mUsername.Text.Trim();
            RootDialog.AcceptPropertyBag["SqlServerPassword"] = mPassword.Text;
            RootDialog.AcceptPropertyBag["SqlServerDomain"] = mDomain.Text.Trim();
            RootDialog.AcceptPropertyBag["SqlManualAuthentication"] = mManualAuthentication.Checked;

            SaveToPropertyBag(RootDialog.AcceptPropertyBag);
            base.OnValidateInput(e);
        }

        /// <summary>
        /// Disposes the designer component container when disposing is true, then defers to the
        /// base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        private IContainer components = null;
        /// <summary>
        /// Connect button; its click calls ConnectToServer with error reporting turned on.
        /// </summary>
        private Button mConnect;

		/// <summary>
		/// The domain, username, password and authentication-type controls all sit inside
		/// mAuthenticationGroup, so OnUpdateUI enables or disables them together through the group;
		/// label5's text comes from the form's resources.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedbackServerSetupSqlDialog));
            this.mBrowseLocation = new System.Windows.Forms.Button();
            this.mLocation = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.mSqlServers = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.mManualAuthentication = new System.Windows.Forms.CheckBox();
            this.mAuthenticationGroup = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.mAuthentication = new System.Windows.Forms.ComboBox();
            this.mPassword = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.mUsername = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.mDomain = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.mConnect = new System.Windows.Forms.Button();
            this.mAuthenticationGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // mBrowseLocation
            // 
            this.mBrowseLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mBrowseLocation.Location = new System.Drawing.Point(421, 80);
            this.mBrowseLocation.Name = "mBrowseLocation";
            this.mBrowseLocation.Size = new System.Drawing.Size(90, 23);
            this.mBrowseLocation.TabIndex = 5;
            this.mBrowseLocation.Text = "Browse...";
            // 
            // mLocation
            // 
            this.mLocation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mLocation.Location = new System.Drawing.Point(15, 82);
            this.mLocation.Margin = new System.Windows.Forms.Padding(3, 3, 3, 12);
            this.mLocation.Name = "mLocation";
            this.mLocation.Size = new System.Drawing.Size(400, 20);
            this.mLocation.TabIndex = 4;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 66);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Database Location:";
            // 
            // mSqlServers
            // 
            this.mSqlServers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mSqlServers.FormattingEnabled = true;
            this.mSqlServers.Location = new System.Drawing.Point(15, 33);
            this.mSqlServers.Margin = new System.Windows.Forms.Padding(3, 3, 3, 12);
            this.mSqlServers.Name = "mSqlServers";
            this.mSqlServers.Size = new System.Drawing.Size(400, 21);
            this.mSqlServers.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "SQL Server:";
            // 
            // mManualAuthentication
            // 
            this.mManualAuthentication.AutoSize = true;
            this.mManualAuthentication.Location = new System.Drawing.Point(15, 117);
            this.mManualAuthentication.Name = "mManualAuthentication";
            this.mManualAuthentication.Size = new System.Drawing.Size(218, 17);
            this.mManualAuthentication.TabIndex = 6;
            this.mManualAuthentication.Text = "Manually set SQL authentication settings";
            this.mManualAuthentication.UseVisualStyleBackColor = true;
            // 
            // mAuthenticationGroup
            // 
            this.mAuthenticationGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mAuthenticationGroup.Controls.Add(this.label9);
            this.mAuthenticationGroup.Controls.Add(this.mAuthentication);
            this.mAuthenticationGroup.Controls.Add(this.mPassword);
            this.mAuthenticationGroup.Controls.Add(this.label8);
            this.mAuthenticationGroup.Controls.Add(this.mUsername);
            this.mAuthenticationGroup.Controls.Add(this.label7);
            this.mAuthenticationGroup.Controls.Add(this.label6);
            this.mAuthenticationGroup.Controls.Add(this.mDomain);
            this.mAuthenticationGroup.Location = new System.Drawing.Point(15, 212);
            this.mAuthenticationGroup.Margin = new System.Windows.Forms.Padding(3, 3, 3, 12);
            this.mAuthenticationGroup.Name = "mAuthenticationGroup";
            this.mAuthenticationGroup.Padding = new System.Windows.Forms.Padding(12);
            this.mAuthenticationGroup.Size = new System.Drawing.Size(496, 142);
            this.mAuthenticationGroup.TabIndex = 8;
            this.mAuthenticationGroup.TabStop = false;
            this.mAuthenticationGroup.Text = "Authentication";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(15, 31);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(78, 13);
            this.label9.TabIndex = 0;
            this.label9.Text = "Authentication:";
            // 
            // mAuthentication
            // 
            this.mAuthentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mAuthentication.FormattingEnabled = true;
            this.mAuthentication.Location = new System.Drawing.Point(128, 28);
            this.mAuthentication.Name = "mAuthentication";
            this.mAuthentication.Size = new System.Drawing.Size(172, 21);
            this.mAuthentication.TabIndex = 1;
            // 
            // mPassword
            // 
            this.mPassword.Location = new System.Drawing.Point(128, 107);
            this.mPassword.Name = "mPassword";
            this.mPassword.PasswordChar = '*';
            this.mPassword.Size = new System.Drawing.Size(172, 20);
            this.mPassword.TabIndex = 7;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(15, 110);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(56, 13);
            this.label8.TabIndex = 6;
            this.label8.Text = "Password:";
            // 
            // mUsername
            // 
            this.mUsername.Location = new System.Drawing.Point(128, 81);
            this.mUsername.Name = "mUsername";
            this.mUsername.Size = new System.Drawing.Size(172, 20);
            this.mUsername.TabIndex = 5;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(15, 84);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(61, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "User name:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(15, 58);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(46, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Domain:";
            // 
            // mDomain
            // 
            this.mDomain.Location = new System.Drawing.Point(128, 55);
            this.mDomain.Name = "mDomain";
            this.mDomain.Size = new System.Drawing.Size(172, 20);
            this.mDomain.TabIndex = 3;
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.Location = new System.Drawing.Point(12, 137);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(499, 72);
            this.label5.TabIndex = 7;
            this.label5.Text = resources.GetString("label5.Text");
            // 
            // mConnect
            // 
            this.mConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mConnect.Location = new System.Drawing.Point(421, 31);
            this.mConnect.Name = "mConnect";
            this.mConnect.Size = new System.Drawing.Size(90, 23);
            this.mConnect.TabIndex = 2;
            this.mConnect.Text = "Connect";
            // 
            // FeedbackServerSetupSqlDialog
            // 
            this.ClientSize = new System.Drawing.Size(523, 376);
            this.Controls.Add(this.mConnect);
            this.Controls.Add(this.mManualAuthentication);
            this.Controls.Add(this.mAuthenticationGroup);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.mBrowseLocation);
            this.Controls.Add(this.mLocation);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.mSqlServers);
            this.Controls.Add(this.label2);
            this.MinimumSize = new System.Drawing.Size(539, 414);
            this.Name = "FeedbackServerSetupSqlDialog";
            this.mAuthenticationGroup.ResumeLayout(false);
            this.mAuthenticationGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
    }
}
