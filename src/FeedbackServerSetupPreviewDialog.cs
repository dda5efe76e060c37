/*
 * Wizard page that lets the user review the collected configuration before installing. Each time
 * the page is activated outside preview mode, it routes Next to the InstallStatus page and
 * rebuilds a tree from scratch: a root summary node with one branch per area. The
 * required-components branch comes from live checks. The IIS, SQL Server, database and SMTP
 * branches read values that earlier pages stored in the root dialog's AcceptPropertyBag, passing a
 * default for each key. Validation adds nothing beyond the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.SqlKit;

namespace TELTATRO.InstallFeedbackServerKit
{
    public class FeedbackServerSetupPreviewDialog : TELTATRO.AppKit.Dialog
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private TreeView mSettings;

        public FeedbackServerSetupPreviewDialog()
            : base()
        {
            InitializeComponent();
            HelpSystemCSHID = "TorbeTra_Pulse_Configuration_Wizard";
        }

        #region "Creating the Settings Overview"

        /// <summary>
        /// Clears the tree first so repeated activations do not stack duplicate branches. Branches
        /// are added in a fixed order, then the whole tree is expanded and the root selected
        /// between SuspendLayout and ResumeLayout.
        /// </summary>
        private void PopulateList()
        {
            mSettings.Nodes.Clear();

            var summaryNode = mSettings.Nodes.Add("Configuration Summary");

            // Do Nodes
            SetupRequiredComponentsNode(summaryNode);
            SetupIISNode(summaryNode);
            SetupSqlNode(summaryNode);
            SetupDatabaseNode(summaryNode);
            SetupSMTPNode(summaryNode);

            mSettings.SuspendLayout();
            summaryNode.ExpandAll();
            mSettings.SelectedNode = summaryNode;
            mSettings.ResumeLayout();
        }

        /// <summary>
        /// Adds one child for each missing component: RabbitMQ is checked with the page's
        /// ExecContext, and MVC 2 and MVC 3 are checked separately. If only MVC 3 is absent, the
        /// branch holds the single entry "Install MVC 3". When nothing is missing, the empty branch
        /// is removed, so the summary leaves it out.
        /// </summary>
        private void SetupRequiredComponentsNode(TreeNode summaryNode)
        {
            var componentsNode = summaryNode.Nodes.Add("Required Components");

            if (!RabbitMQInstallerController.IsRabbitInstalled(ExecContext))
            {
                componentsNode.Nodes.Add("Start RabbitMQ Service");
            }

            if (!MvcInstallerController.IsMvc2Installed())
            {
                componentsNode.Nodes.Add("Install MVC 2");
            }

            if (!MvcInstallerController.IsMvc3Installed())
            {
                componentsNode.Nodes.Add("Install MVC 3");
            }

            // Remove components node if everything is installed
            if (componentsNode.Nodes.Count == 0)
            {
                summaryNode.Nodes.Remove(componentsNode);
            }
        }

        /// <summary>
        /// Shows the site and URL saved by the web site page. Each defaults to an empty string, so
        /// a missing key shows as "IIS Site - " with nothing after the dash.
        /// </summary>
        private void SetupIISNode(TreeNode summaryNode)
        {
            TreeNode iisNode = summaryNode.Nodes.Add("IIS");
            var webSite = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("WebSite"), string.Empty);
            var webSiteUrl = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("WebSiteUrl"), string.Empty);

            iisNode.Nodes.Add(string.Format("IIS Site - {0}", webSite));
            iisNode.Nodes.Add(string.Format("Web Site Url - {0}", webSiteUrl));
        }

        /// <summary>
        /// Reads the SQL Server settings, with authentication defaulting to Windows when no type
        /// was stored. Rows are "label - value" strings from one format. SQL Server authentication
        /// lists the user name. Windows authentication lists the domain, user name and password
        /// only when a user name was stored; otherwise it adds a single line naming the Windows
        /// authentication connection.
        /// </summary>
        private void SetupSqlNode(TreeNode summaryNode)
        {
            TreeNode sqlNode = summaryNode.Nodes.Add("Sql Server");
            string sqlServer = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SqlServerName"), string.Empty);
            string sqlLocation = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SqlServerFileLocation"), string.Empty);
            SqlHelpers.SqlAuthenticationType authType = (SqlHelpers.SqlAuthenticationType)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SqlServerAuthenticationType"), SqlHelpers.SqlAuthenticationType.WindowsAuthentication);
            string username = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SqlServerUsername"), string.Empty);
            string password = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SqlServerPassword"), string.Empty);
            string domain = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SqlServerDomain"), string.Empty);

            sqlNode.Nodes.Add(string.Format("{0} - {1}", "SQL Server", sqlServer));
            sqlNode.Nodes.Add(string.Format("{0} - {1}", "SQL Server Location", sqlLocation));
            sqlNode.Nodes.Add(string.Format("{0} - {1}", "SQL Authentication", string.Empty));

            if (authType == SqlHelpers.SqlAuthenticationType.SqlServer)
            {
                sqlNode.Nodes.Add(string.Format("{0} - {1}", "SQL Authentication", "SQL"));
                sqlNode.Nodes.Add(string.Format("{0} - {1}", "SQL Username", username));
                sqlNode.Nodes.Add(string.Format("{0} - {1}", "SQL Password", string.Empty));
            }
            else
            {
                sqlNode.Nodes.Add(string.Format("{0} - {1}", "SQL Authentication", "Windows"));
                if (string.IsNullOrEmpty(username))
                {
                    sqlNode.Nodes.Add("Using Windows Authentication SQL Connection");
                }
                else
                {
                    sqlNode.Nodes.Add(string.Format("{0} - {1}", "Windows Domain", domain));
                    sqlNode.Nodes.Add(string.Format("{0} - {1}", "Windows Username", username));
                    sqlNode.Nodes.Add(string.Format("{0} - {1}", "Windows Password", password));
                }
            }
        }

        /// <summary>
        /// Create-new defaults to true, so with no stored choice the branch reads "Create New
        /// Database". Only when that flag is false does the branch show "Use Existing Database - "
        /// followed by the stored database ID.
        /// </summary>
        private void SetupDatabaseNode(TreeNode summaryNode)
        {
            TreeNode dbNode = summaryNode.Nodes.Add("Database");
            bool createDb = (bool)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("DatabaseOptionCreateNew"), true);
            bool useExisting = (bool)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("DatabaseOptionUseExisting"), false);
            string dbId = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("DatabaseOptionSelectedID"), string.Empty);

            if (createDb)
            {
                dbNode.Nodes.Add("Create New Database");
            }
            else
            {
                dbNode.Nodes.Add(string.Format("{0} - {1}", "Use Existing Database", dbId));
            }
        }

        /// <summary>
        /// SMTP values are listed in a fixed order. The SSL flag goes through string.Format, so it
        /// appears as True or False. An empty or missing user name gives one Windows authentication
        /// line in place of the user name and password rows. The from address and display name are
        /// always listed last.
        /// </summary>
        private void SetupSMTPNode(TreeNode summaryNode)
        {
            TreeNode smtpNode = summaryNode.Nodes.Add("SMTP");
            string smtpServer = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SmtpServer"), string.Empty);
            string smtpPort = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SmtpPort"), string.Empty);
            bool enableSsl = (bool)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SmtpEnableSSL"), false);
            string username = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SmtpUserName"), string.Empty);
            string password = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SmtpPassword"), string.Empty);
            string fromAddress = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SmtpFromAddress"), string.Empty);
            string displayName = (string)RootDialog.AcceptPropertyBag.TryGetProperty(new PropertyPath("SmtpDisplayName"), string.Empty);

            smtpNode.Nodes.Add(string.Format("{0} - {1}", "SMTP Server", smtpServer));
            smtpNode.Nodes.Add(string.Format("{0} - {1}", "SMTP Server Port", smtpPort));
            smtpNode.Nodes.Add(string.Format("{0} - {1}", "SMTP Enable SSL", enableSsl));
            if (string.IsNullOrEmpty(username))
            {
                smtpNode.Nodes.Add("SMTP using Windows Authentication");
            }
            else
            {
                smtpNode.Nodes.Add(string.Format("{0} - {1}", "SMTP Username", username));
                smtpNode.Nodes.Add(string.Format("{0} - {1}", "SMTP Password", password));
            }
            smtpNode.Nodes.Add(string.Format("{0} - {1}", "SMTP From Address", fromAddress));
            smtpNode.Nodes.Add(string.Format("{0} - {1}", "SMTP From Display Name", displayName));
        }

        #endregion "Creating the Settings Overview"

        #region "Standard Stuff"

        /// <summary>
        /// Builds the summary on each activation outside preview mode, after routing Next to
        /// InstallStatus, so changes made on earlier pages show up when the user comes back here.
        /// </summary>
        protected override void OnDialogActivated(EventArgs e)
        {
            base.OnDialogActivated(e);

            if (PreviewMode == true)
            {
                return;
            }

            WizardDialog.WizardSubheading = "Verify Configuration";
            WizardDialog.SetNextPage("InstallStatus");
            WizardDialog.MakeCancelButtonCancelButton();

            PopulateList();
        }

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);
        }

        /// <summary>
        /// Both paths end in the base validation, so going back and going forward are handled the
        /// same way on this page.
        /// </summary>
        protected override void OnValidateInput(CancelEventArgs e)
        {
            if (WizardDialog.IsGoingBack == true)
            {
                base.OnValidateInput(e);
                return;
            }

            base.OnValidateInput(e);
        }

        #endregion "Standard Stuff"

        #region "InitializeComponent"

        #region IDisposable Support
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.mSettings = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(504, 41);
            this.label1.TabIndex = 0;
            this.label1.Text = "You have set the following configuration settings for Pulse. Verify that these se" +
                "ttings are correct. Pressing ‘Next’ will proceed with the Pulse configuration.\r\n";
            // 
            // mSettings
            // 
            this.mSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mSettings.Location = new System.Drawing.Point(15, 61);
            this.mSettings.Name = "mSettings";
            this.mSettings.Size = new System.Drawing.Size(501, 238);
            this.mSettings.TabIndex = 1;
            // 
            // FeedbackServerSetupPreviewDialog
            // 
            this.ClientSize = new System.Drawing.Size(528, 325);
            this.Controls.Add(this.mSettings);
            this.Controls.Add(this.label1);
            this.MinimumSize = new System.Drawing.Size(544, 363);
            this.Name = "FeedbackServerSetupPreviewDialog";
            this.ResumeLayout(false);

        }

        #endregion "InitializeComponent"

    }
}
