/*
 * Carries out server setup from choices the wizard left in a PropertyBag. Install is the entry
 * point, and it must run SetupFromBag first because every step reads the fields that method fills.
 * When no installed configuration is supplied, it installs RabbitMQ and MVC and creates two
 * databases whose names share one lazily created Guid suffix. It then registers ASP.NET 4, builds
 * the IIS virtual directory tree, and fills the FeedbackServerWebSiteConfiguration. Each database
 * step undoes its own work in a finally block when it fails. A failed web site step rolls back
 * both databases and clears the registry keys.
 */
namespace TELTATRO.InstallFeedbackServerKit
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using TELTATRO.ActiveDirectoryKit;
    using TELTATRO.CoreKit;
    using TELTATRO.LicensingKit;
    using TELTATRO.LiveHelpInstallerKit;
    using TELTATRO.LiveHelpServerKit;
    using TELTATRO.SqlKit;
    using TELTATRO.WebServiceKit;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.IO;

    public class InstallFeedbackServerController : Controller
    {
        private Control mOwner = null;
        private FeedbackServerWebSiteConfiguration mConfiguration = null;
        private FeedbackServerWebSiteConfiguration mOldConfiguration = null;
        /// <summary>
        /// Guid.Empty means no identifier has been chosen yet. FeedbackGuid generates one on first
        /// read, and SetupFromBag can set it from an existing database name.
        /// </summary>
        private Guid mFeedbackGuid = Guid.Empty;
        private string mDatabaseName = null;
        private string mPulseDatabaseName = null;
        /// <summary>
        /// Set only by a successful InstallDatabase and handed to the second database's creator, so
        /// InstallDatabase must run before InstallPulseDatabase.
        /// </summary>
        private List<string> mFeedbackDatabaseLogins = null;
        private string mWebSite = null;
        private string mWebSiteUrl = null;
        private string mUserDomain = null;
        private string mUsername = null;
        private string mPassword = null;
        private string mSqlServerName = null;
        private string mSqlServerFileLocation = null;
        /// <summary>
        /// Only SqlServer changes behaviour. It makes the steps pass the SQL username and password,
        /// while WindowsAuthentication uses them as an IIS identity when manual authentication is
        /// on.
        /// </summary>
        private SqlHelpers.SqlAuthenticationType mSqlAuthenticationType = SqlHelpers.SqlAuthenticationType.WindowsAuthentication;
        /// <summary>
        /// Stays null when the bag has no server info, and the database steps then treat the server
        /// as remote.
        /// </summary>
        private SqlServerInfo? mSqlServerInfo = null;
        /// <summary>
        /// When false, the username, password and domain are not passed to the database creators or
        /// IIS, except that Install still copies them into the configuration for SqlServer
        /// authentication.
        /// </summary>
        private bool mSqlServerManualAuthentication = false;
        private string mSmtpServer;
        private int mSmtpServerPort;
        private bool mSmtpEnableSSL = false;
        private string mSmtpUsername;
        private string mSmtpPassword;
        private string mSmtpFromAddress;
        private string mSmtpFromDisplayName;
        private bool mUseExistingDatabase = false;
        private string mAdminPassword;
        /// <summary>
        /// Supplied at construction and read only by SetupFromBag.
        /// </summary>
        private PropertyBag mDialogBag = null;
        /// <summary>
        /// Null, or a configuration that DatabaseCreator.IsInstalled rejects, makes Install run the
        /// dependency and database steps. Install fails with it set back to null.
        /// </summary>
        public FeedbackServerWebSiteConfiguration FeedbackServerWebSiteConfiguration
        {
            get
            {
                return mConfiguration;
            }
            set
            {
                mConfiguration = value;
            }
        }
        public FeedbackServerWebSiteConfiguration OldFeedbackServerWebSiteConfiguration
        {
            get
            {
                return mOldConfiguration;
            }
            set
            {
                mOldConfiguration = value;
            }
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
        /// <summary>
        /// Built on first read from DatabaseCreator.DatabaseNamePrefix. When
        /// GlobalVariables.IsTorbeTraMode is false, "_" and the Guid are appended, so prefix P and
        /// Guid g give "P_g".
        /// </summary>
        string DatabaseName
        {
            get
            {
                if (mDatabaseName == null)
                {
                    mDatabaseName = DatabaseCreator.DatabaseNamePrefix;
                    if (GlobalVariables.IsTorbeTraMode == false)
                    {
                        mDatabaseName = mDatabaseName + "_" + FeedbackGuid.ToString();
                    }
                }
                return mDatabaseName;
            }
            set
            {
                mDatabaseName = value;
            }
        }
        /// <summary>
        /// Built like DatabaseName but from PulseDatabaseCreator's prefix. It tests for null or
        /// whitespace, so an empty name is regenerated too. Both names read the same FeedbackGuid
        /// and so end in the same suffix.
        /// </summary>
        string PulseDatabaseName
        {
            get
            {
                if (mPulseDatabaseName.IsNullOrWhiteSpace())
                {
                    mPulseDatabaseName = PulseDatabaseCreator.DatabaseNamePrefix;
                    if (GlobalVariables.IsTorbeTraMode == false)
                    {
                        mPulseDatabaseName = mPulseDatabaseName + "_" + FeedbackGuid.ToString();
                    }
                }
                return mPulseDatabaseName;
            }
            set
            {
                mPulseDatabaseName = value;
            }
        }
        /// <summary>
        /// Setting Guid.Empty makes the next read generate a fresh Guid.
        /// </summary>
        Guid FeedbackGuid
        {
            get
            {
                if (mFeedbackGuid == Guid.Empty)
                {
                    mFeedbackGuid = Guid.NewGuid();
                }
                return mFeedbackGuid;
            }
            set
            {
                mFeedbackGuid = value;
            }
        }

        /// <summary>
        /// Only stores the bag, and nothing is read from it until Install runs.
        /// </summary>
        public InstallFeedbackServerController(ExecContext context, PropertyBag bag)
            : base(context)
        {
            mDialogBag = bag;
        }
        /// <summary>
        /// Copies every wizard value into fields, each with a default when the key is missing. It
        /// must run before any install step.
        /// </summary>
        void SetupFromBag()
        {
            mWebSite = (string)mDialogBag.TryGetProperty(new PropertyPath("WebSite"), string.Empty);
            mWebSiteUrl = (string)mDialogBag.TryGetProperty(new PropertyPath("WebSiteUrl"), string.Empty);
            if (string.IsNullOrEmpty(mWebSiteUrl)) // backup if pulse server url is not already specified
            {
                // Falls back to the site's discovered URL with "/Pulse/" appended.
                mWebSiteUrl = GetPulseServer(mWebSite);
            }
            mSqlServerName = (string)mDialogBag.TryGetProperty(new PropertyPath("SqlServerName"), string.Empty);
            mSqlServerInfo = (SqlServerInfo?)mDialogBag.TryGetProperty(new PropertyPath("SqlServerInfo"), null);
            mSqlServerFileLocation = (string)mDialogBag.TryGetProperty(new PropertyPath("SqlServerFileLocation"), string.Empty);
            mSqlAuthenticationType = (SqlHelpers.SqlAuthenticationType)mDialogBag.TryGetProperty(new PropertyPath("SqlServerAuthenticationType"), SqlHelpers.SqlAuthenticationType.WindowsAuthentication);
            mUsername = (string)mDialogBag.TryGetProperty(new PropertyPath("SqlServerUsername"), string.Empty);
            mPassword = (string)mDialogBag.TryGetProperty(new PropertyPath("SqlServerPassword"), string.Empty);
            mUserDomain = (string)mDialogBag.TryGetProperty(new PropertyPath("SqlServerDomain"), string.Empty);
            mSqlServerManualAuthentication = (bool)mDialogBag.TryGetProperty(new PropertyPath("SqlManualAuthentication"), false);

            mSmtpServer = (string)mDialogBag.TryGetProperty(new PropertyPath("SmtpServer"), string.Empty);
            // The bag holds the SMTP port as text, and it is parsed into an int for the settings
            // written later.
            string port = (string)mDialogBag.TryGetProperty(new PropertyPath("SmtpPort"), string.Empty);
            mSmtpServerPort = int.Parse(port);
            mSmtpEnableSSL = (bool)mDialogBag.TryGetProperty(new PropertyPath("SmtpEnableSSL"), false);
            mSmtpUsername = (string)mDialogBag.TryGetProperty(new PropertyPath("SmtpUserName"), string.Empty);
            mSmtpPassword = (string)mDialogBag.TryGetProperty(new PropertyPath("SmtpPassword"), string.Empty);
            mSmtpFromAddress = (string)mDialogBag.TryGetProperty(new PropertyPath("SmtpFromAddress"), string.Empty);
            mSmtpFromDisplayName = (string)mDialogBag.TryGetProperty(new PropertyPath("SmtpDisplayName"), string.Empty);

            mUseExistingDatabase = (bool)mDialogBag.TryGetProperty(new PropertyPath("DatabaseOptionUseExisting"), false);
            // An existing database is identified by its second-database name. Removing the prefix
            // and "_" leaves the Guid, so "Prefix_g" gives g, and the feedback database name is
            // rebuilt as DatabaseCreator's prefix plus "_g". If the remainder is not a Guid, all
            // three values stay lazily generated.
            if (mUseExistingDatabase)
            {
                string selectedDatabase = (string)mDialogBag.TryGetProperty(new PropertyPath("DatabaseOptionSelectedID"), string.Empty);
                string dbGuidStr = selectedDatabase.Replace(PulseDatabaseCreator.DatabaseNamePrefix + "_", string.Empty);
                Guid dbGuid = Guid.Empty;
                if (Guid.TryParse(dbGuidStr, out dbGuid))
                {
                    mFeedbackGuid = dbGuid;
                    mPulseDatabaseName = selectedDatabase;
                    mDatabaseName = DatabaseCreator.DatabaseNamePrefix + "_" + dbGuidStr;
                }
            }
            mAdminPassword = (string)mDialogBag.TryGetProperty(new PropertyPath("AdminPassword"), string.Empty);
        }
        /// <summary>
        /// Returns false at the first failed step, and it returns true only after the configuration
        /// has been filled. SetProgress(0, 2) is replaced by SetProgress(0, 6) when the longer
        /// database path runs.
        /// </summary>
        public bool Install()
        {
            SetupFromBag();
            ExecContext.SetProgress(0, 2);
            // An already-installed configuration skips RabbitMQ, MVC and both database steps, and
            // only IIS work and configuration updates happen.
            if (mConfiguration == null || !DatabaseCreator.IsInstalled(mConfiguration))
            {
                //Pulse Web Site configuration
                ExecContext.SetProgress(0, 6);

                if (!InstallRabbitMQ())
                {
                    return false;
                }
                ExecContext.IncProgress(1);

                if (!InstallMVC())
                {
                    return false;
                }
                ExecContext.IncProgress(1);
                if (!InstallDatabase())
                {
                    // Clears the site and server keys so no record of a failed database install
                    // remains.
                    Registry.TorbeTraSharedLocalMachine.Set("PulseServerWebSite", null);
                    Registry.TorbeTraSharedLocalMachine.Set("PulseServerSQLServer", null);

                    return false;
                }
                ExecContext.IncProgress(1);
                // Needs mFeedbackDatabaseLogins from the step above, which is why the order cannot
                // be swapped.
                if (!InstallPulseDatabase())
                {
                    Registry.TorbeTraSharedLocalMachine.Set("PulseServerWebSite", null);
                    Registry.TorbeTraSharedLocalMachine.Set("PulseServerSQLServer", null);
                    return false;
                }
                ExecContext.IncProgress(1);
            }

            ExecContext.SetStatus("Configuring ASP.NET 4");
            // Runs on both paths, including when the database steps were skipped.
            IisHelpers.RegisterAspNet(IisHelpers.NETFrameworkVersion.Version4, "-ir");
            ExecContext.IncProgress(1);

            // Each rollback is wrapped separately so a failure undoing the feedback database does
            // not stop the second database being undone. The errors are swallowed because the
            // install is already reported as failed.
            if (!InstallWebSite())
            {
                //revert everything. Bad install
                try
                {
                    RollbackFeedback();
                }
                catch
                {
                }
                try
                {
                    RollbackPulse();
                }
                catch
                {

                }

                Registry.TorbeTraSharedLocalMachine.Set("PulseServerWebSite", null);
                Registry.TorbeTraSharedLocalMachine.Set("PulseServerSQLServer", null);

                mConfiguration = null;
                return false;
            }
            // A fresh configuration targets the site's root virtual path "/".
            if (mConfiguration == null)
            {
                mConfiguration = new FeedbackServerWebSiteConfiguration(mWebSite, "/");
            }

            //set the url that was selected by the user, if default or blank use the default discovered pulse url
            if (string.IsNullOrEmpty(mWebSiteUrl))
            {
                mWebSiteUrl = GetPulseServer(mWebSite);
            }

            // Reading DatabaseName and PulseDatabaseName here returns the same names the database
            // steps used, because both are cached after their first read.
            mConfiguration.SQLServer = mSqlServerName;
            mConfiguration.DatabaseName = DatabaseName;
            mConfiguration.PulseDatabaseName = PulseDatabaseName;
            mConfiguration.PulseServer = mWebSiteUrl;
            mConfiguration.SmtpUserName = mSmtpUsername;
            mConfiguration.SmtpPassword = mSmtpPassword;
            mConfiguration.SmtpServer = mSmtpServer;
            mConfiguration.SmtpFromAddress = mSmtpFromAddress;
            // SQL credentials are stored only for SQL Server authentication, and Windows
            // authentication leaves the configuration's SQL username and password untouched.
            if (mSqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer)
            {
                mConfiguration.SQLUsername = mUsername;
                mConfiguration.SQLPassword = mPassword;
            }
            ExecContext.IncProgress(1);
            return true;
        }
        /// <summary>
        /// Creates the feedback database, records the site and server in the registry, sets up
        /// maintenance and inserts the registration email. On any failure the finally block
        /// uninstalls the database and the method returns false.
        /// </summary>
        bool InstallDatabase()
        {
            DatabaseCreator databaseCreator = null;
            bool rollback = false;
            ExecContext.SetStatus("Installing Pulse Feedback Database...");
            try
            {
                databaseCreator = new DatabaseCreator();
                databaseCreator.ExecContext = ExecContext;
                databaseCreator.ServerName = mSqlServerName;
                databaseCreator.DatabaseName = DatabaseName;
                // Only a server known to be local gets an explicit file location. An unknown or
                // remote server gets null.
                bool isDatabaseLocal = mSqlServerInfo.HasValue && mSqlServerInfo.Value.ServerLocation == SqlServerLocation.Local;
                if (isDatabaseLocal)
                {
                    databaseCreator.DatabaseLocation = new Url(mSqlServerFileLocation);
                }
                else
                {
                    databaseCreator.DatabaseLocation = null;
                }
                // With manual authentication, SQL Server auth passes the credentials to SQL.
                // Windows auth passes the domain and account as the IIS identity instead.
                if (mSqlServerManualAuthentication)//manual authentication
                {
                    if (mSqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer)
                    {
                        databaseCreator.Username = mUsername;
                        databaseCreator.Password = mPassword;
                    }
                    else
                    {
                        databaseCreator.IisManualAuthentication = true;
                        databaseCreator.IisDomain = mUserDomain;
                        databaseCreator.IisUsername = mUsername;
                        databaseCreator.IisPassword = mPassword;
                    }
                }
                // The inner catch also stores the exception in ExecContext.LastException, which
                // the outer catch does not, and then triggers the rollback.
                try
                {
                    databaseCreator.Run();
                }
                catch (Exception installException)
                {
                    ExecContext.LogException(installException.Message);
                    ExecContext.LastException = installException;
                    rollback = true;
                    return false;
                }
                // The registry keys are written only after the database exists. Install clears
                // them if a later database step fails.
                Registry.TorbeTraSharedLocalMachine.Set("PulseServerWebSite", mWebSite);
                Registry.TorbeTraSharedLocalMachine.Set("PulseServerSQLServer", mSqlServerName);

                databaseCreator.SetupMaintenance();

                SetupRegistrationEmail();
            }
            catch (Exception ex)
            {
                ExecContext.LogException(ex.Message);
                rollback = true;
                return false;
            }
            finally
            {
                if (rollback)
                {
                    databaseCreator.UninstallDatabase();
                }
            }
            // Reached only on success, so the login list is never taken from a rolled-back
            // database.
            mFeedbackDatabaseLogins = databaseCreator.DatabaseLogins;
            return true;
        }
        /// <summary>
        /// Connects to the feedback database to insert the registration email. It passes SQL
        /// credentials only for manual SQL Server authentication, and empty strings otherwise.
        /// </summary>
        void SetupRegistrationEmail()
        {
            string user = string.Empty;
            string pass = string.Empty;
            if (mSqlServerManualAuthentication && mSqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer)
            {
                user = mUsername;
                pass = mPassword;
            }
            using (DatabaseWrapper wrapper = new DatabaseWrapper(mSqlServerName, DatabaseName, user, pass))
            {
                wrapper.Connect();

                LiveHelpServerController.InsertRegistrationEmail(wrapper);
            }
        }
        /// <summary>
        /// Creates the second database, grants the feedback logins, and writes the URL,
        /// authentication keys, admin password, SMTP settings and notification sender into its
        /// settings. Any exception flags a rollback that the finally block performs.
        /// </summary>
        bool InstallPulseDatabase()
        {
            string authenticationPublicKey = null;
            string authenticationPrivateKey = null;
            PulseDatabaseCreator databaseCreator = null;
            bool rollback = false;
            // Cleared only when Run itself fails, and passed to Uninstall during rollback.
            bool openDatabaseOnSuccess = true;
            //assume at this point that we have the correct database connection info, i.e. sql server, database, username, password
            ExecContext.SetStatus("Installing Pulse Database...");
            try
            {
                databaseCreator = new PulseDatabaseCreator();
                databaseCreator.ExecContext = ExecContext;
                databaseCreator.ServerName = mSqlServerName;
                databaseCreator.DatabaseName = PulseDatabaseName;
                databaseCreator.FeedbackDatabaseLogins = mFeedbackDatabaseLogins;
                bool isDatabaseLocal = (mSqlServerInfo.HasValue && mSqlServerInfo.Value.ServerLocation == SqlServerLocation.Local);
                if (isDatabaseLocal)
                {
                    databaseCreator.DatabaseLocation = new Url(mSqlServerFileLocation);
                }
                else
                {
                    databaseCreator.DatabaseLocation = null;
                }
                if (mSqlServerManualAuthentication && mSqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer) // manual authentication
                {
                    databaseCreator.SqlUsername = mUsername;
                    databaseCreator.SqlPassword = mPassword;
                }
                try
                {
                    databaseCreator.Run();
                }
                catch (Exception installException)
                {
                    ExecContext.LogException(installException.Message);
                    rollback = true;
                    openDatabaseOnSuccess = false;
                    return false;
                }
                // The controller is given both database names and the credentials held by the
                // creator.
                PulseDatabaseController controller = new PulseDatabaseController(databaseCreator.ServerName, DatabaseName, databaseCreator.DatabaseName, databaseCreator.SqlUsername, databaseCreator.SqlPassword);

                //set the url that was selected by the user, if default or blank use the default pulse url
                if (string.IsNullOrEmpty(mWebSiteUrl))
                {
                    mWebSiteUrl = GetPulseServer(mWebSite);
                }

                controller.UpdatePulseSetting(PulseGuids.smPulseUrl, mWebSiteUrl);
                // New keys are generated only for a new database, so reusing an existing database
                // keeps its key pair.
                if (!mUseExistingDatabase)
                {
                    PulseDatabaseController.GenerateAuthenticationKeys(ref authenticationPublicKey, ref authenticationPrivateKey);
                    controller.UpdatePulseSetting(PulseGuids.smPulseAuthenticationKey, authenticationPublicKey);
                    controller.UpdatePulseSetting(PulseGuids.smPulseAuthenticationPrivateKey, authenticationPrivateKey);
                }

                // An empty password leaves PulseAdmin unchanged. A failure here is logged but does
                // not fail the install or trigger a rollback.
                if (!string.IsNullOrEmpty(mAdminPassword))
                {
                    try
                    {
                        // Only the one-way encrypted form is written.
                        controller.UpdateLoginPassword("PulseAdmin", PasswordUtility.OneWayEncrypt(mAdminPassword));
                    }
                    catch (Exception ex)
                    {
                        ExecContext.LogException("Failed to set the PulseAdmin password: {0}", ex.Message);
                    }
                }
                controller.UpdatePulseSetting(PulseGuids.smPulseSmtpServer, mSmtpServer);
                controller.UpdatePulseSetting(PulseGuids.smPulseSmtpPort, mSmtpServerPort.ToString());
                controller.UpdatePulseSetting(PulseGuids.smPulseSmtpEnableSsl, mSmtpEnableSSL ? "true" : "false");
                controller.UpdatePulseSetting(PulseGuids.smPulseSmtpUsername, mSmtpUsername);
                // The SMTP password is passed through PulseEmailController.Hash with this
                // controller before it is stored.
                controller.UpdatePulseSetting(PulseGuids.smPulseSmtpPassword, PulseEmailController.Hash(mSmtpPassword, controller));

                //StaticNotificationEmailConfig
                string notification = @"{""$type"":""Pulse.StaticNotificationEmailConfig, Pulse""," +
                    @"""email"":""" + System.Web.HttpUtility.JavaScriptStringEncode(mSmtpFromAddress.Trim()) + @"""," +//from email
                    @"""displayName"":""" + System.Web.HttpUtility.JavaScriptStringEncode(mSmtpFromDisplayName.Trim()) + @"""}";//display addres
                // The JSON is assembled by hand. JavaScriptStringEncode escapes quotes and
                // backslashes in the trimmed address and display name, so a name containing a "
                // character stays inside its string value.
                controller.UpdatePulseSetting(PulseGuids.smPulseEmailNotificationConfig, notification);
            }
            catch (Exception installException)
            {
                ExecContext.LogException(installException.Message);
                rollback = true;
                return false;
            }
            finally
            {
                // Uninstall always runs. For an existing database only the feedback service is
                // removed. For a new one both databases are dropped, and the feedback uninstaller
                // reuses the second creator's SQL credentials.
                if (rollback)
                {
                    databaseCreator.Uninstall(openDatabaseOnSuccess);
                    if (mUseExistingDatabase)
                    {
                        DatabaseCreator.UninstallFeedbackServerService();
                    }
                    else
                    {
                        databaseCreator.DropDatabaseIfExists();
                        DatabaseCreator uninstaller = new DatabaseCreator();
                        uninstaller.ExecContext = ExecContext;
                        uninstaller.ServerName = mSqlServerName;
                        uninstaller.DatabaseName = DatabaseName;
                        uninstaller.Username = databaseCreator.SqlUsername;
                        uninstaller.Password = databaseCreator.SqlPassword;
                        uninstaller.UninstallDatabase();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Requires the IIS site to exist. It builds /Pulse with children Auth, Services and
        /// Feedback, plus Auth/Windows, Services/Public and Services/Private, then unlocks two IIS
        /// sections. Any failure deletes Feedback and Pulse and, where app pools are used,
        /// PulseAppPool.
        /// </summary>
        bool InstallWebSite()
        {
            if (!IisHelpers.DoesWebSiteExist(mWebSite))
            {
                ExecContext.LogException("Web site does not exist: {0}", mWebSite);
                return false;
            }
            ExecContext.LogStandard("Configuring Pulse web services");

            bool rollback = false;
            try
            {
                /* Common settings */
                List<Tuple<string, object>> specificAppPoolProperties = new List<Tuple<string, object>>();
                // These pool properties (32-bit, runtime v4.0, application pool identity) are
                // passed only with the Integrated-mode directories. The Classic-mode children pass
                // none.
                specificAppPoolProperties.Add(new Tuple<string, object>("Enable32BitAppOnWin64", true));
                specificAppPoolProperties.Add(new Tuple<string, object>("ManagedRuntimeVersion", "v4.0"));
                specificAppPoolProperties.Add(new Tuple<string, object>("AppPoolIdentityType", IisHelpers.IdentityType.ApplicationPoolIdentity));

                /* Parent */
                Url source = new Url(Url.StartupPath, "Pulse");
                // Physical files come from the Pulse\web folder under the startup path, and each
                // child maps to a matching subfolder.
                Url parentResourcePath = source.AddFolder("web");

                Url serviceSourcePath = source.AddFolder("svc");
                /* New annonymous and windows Pulse services that replaces the old endpoints used by the Pulse client */
                InstallVirtualDirectory(mWebSite, "Pulse", null, parentResourcePath, "PulseAppPool", IisHelpers.AppPoolMode.Integrated, specificAppPoolProperties);

                /* These parent services are only meant to be gateways to the child services.
                 * This allows old clients to still work since we are redirecting requests to these urls to the appropriate child services
                 */
                InstallVirtualDirectoryPath(mWebSite, "Auth", "Pulse", parentResourcePath.AddFolder("Auth"));
                // Auth and Services are only created when missing, and they get no app pool or
                // script maps of their own.
                InstallVirtualDirectoryPath(mWebSite, "Services", "Pulse", parentResourcePath.AddFolder("Services"));

                // Feedback is nested under Pulse, so its virtual path becomes /Pulse/Feedback.
                InstallVirtualDirectory(mWebSite, "Feedback", "Pulse", parentResourcePath.AddFolder("Feedback"), "PulseAppPool", IisHelpers.AppPoolMode.Integrated, specificAppPoolProperties);

                //child endpoints
                InstallVirtualDirectory(mWebSite, "Windows", @"Pulse\Auth", parentResourcePath.AddFolder(@"Auth\Windows"), "PulseAppPool", IisHelpers.AppPoolMode.Classic);
                // Public and Private go under Pulse\Services and map to Services\Public and
                // Services\Private.
                InstallVirtualDirectory(mWebSite, "Public", @"Pulse\Services", parentResourcePath.AddFolder(@"Services\Public"), "PulseAppPool", IisHelpers.AppPoolMode.Classic);
                InstallVirtualDirectory(mWebSite, "Private", @"Pulse\Services", parentResourcePath.AddFolder(@"Services\Private"), "PulseAppPool", IisHelpers.AppPoolMode.Classic);

                /* Set setting so non-standard credentials can be used to access the windowsAuthenticationRequester service */
                ConfigureIisFeatureSettings(mWebSite);
            }
            catch (Exception ex)
            {
                ExecContext.LogException("Failed to configure IIS: {0}", ex.Message);
                rollback = true;
                return false;
            }
            finally
            {
                // Only Feedback and Pulse are removed explicitly. Deleting the app pool is limited
                // to the same platform check under which pools are assigned.
                if (rollback)
                {
                    if (!string.IsNullOrEmpty(mWebSite))
                    {
                        IisHelpers.DeleteVirtualDirectory(mWebSite, "Feedback", "Pulse");
                        IisHelpers.DeleteVirtualDirectory(mWebSite, "Pulse");
                    }
                    if (GlobalVariables.IsWindowsServer2003OrUp)
                    {
                        IisHelpers.DeleteAppPool("PulseAppPool");
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Defaults to classic application pool
        /// <param name="webSite">IIS Web site name (not URL).</param>
        /// <param name="name">Virtual directory name.</param>
        /// <param name="path">Physical directory path.</param>
        /// </summary>
        void InstallVirtualDirectory(string webSite, string name, string webPath = null, IUrl path = null, string appPoolName = "PulseAppPool", IisHelpers.AppPoolMode mode = IisHelpers.AppPoolMode.Classic, List<Tuple<string, object>> appPoolProperties = null)
        {
            IUrl virtualDirPhysicalPath = null;
            // Without a physical path, the folder named after the directory under the startup path
            // is used.
            if (path == null)
            {
                virtualDirPhysicalPath = Url.StartupPath.AddFolder(name);
            }
            else//when physical directory location is specified
            {
                virtualDirPhysicalPath = path;
            }
            // An existing directory is deleted and recreated, so a rerun replaces its settings
            // instead of failing.
            if (IisHelpers.DoesVirtualDirectoryExist(webSite, name, webPath))
            {
                IisHelpers.DeleteVirtualDirectory(webSite, name, webPath);
            }
            if (webPath != null)
            {
                IisHelpers.CreateVirtualDirectory(webSite, name, virtualDirPhysicalPath.ToFileSystemPath(), true, webPath);
            }
            else
            {
                IisHelpers.CreateVirtualDirectory(webSite, name, virtualDirPhysicalPath.ToFileSystemPath(), true);
            }
            IisHelpers.InstallScriptMaps(webSite, name, webPath);
            if (mSqlServerManualAuthentication && mSqlAuthenticationType == SqlHelpers.SqlAuthenticationType.WindowsAuthentication)
            {
                IisHelpers.SetAnonymousAuthentication(webSite, name, true, webPath);
                IisHelpers.SetAnonymousUserIdentity(webSite, name, mUserDomain + "\\" + mUsername, mPassword, webPath);
            }
            // App pools are acquired and assigned only on Windows Server 2003 or later.
            if (GlobalVariables.IsWindowsServer2003OrUp)
            {
                IisHelpers.AcquireAppPool(appPoolName, mode, appPoolProperties);
                IisHelpers.AssignAppPool(webSite, name, appPoolName, webPath);
            }
            // Builds the IIS virtual path from the web path. Web path "Pulse\Auth" with name
            // "Windows" gives "/Pulse/Auth/Windows", and no web path with "Pulse" gives "/Pulse".
            string virtualPath = null;
            if (webPath != null)
            {
                virtualPath = "/" + webPath.Replace('\\', '/') + "/" + name;
            }
            else
            {
                virtualPath = "/" + name;
            }
            // Impersonation in the directory's configuration is set under the same condition as
            // the anonymous identity above.
            WebSiteConfiguration configuration = new WebSiteConfiguration(webSite, virtualPath);
            if (mSqlServerManualAuthentication && mSqlAuthenticationType == SqlHelpers.SqlAuthenticationType.WindowsAuthentication)
            {
                configuration.SetImpersonation(mSqlServerManualAuthentication);
            }
            //start change for Bug 7588
            if (configuration.FilePath.DoesFileExist())
            {
                // A read-only configuration file is made writable first so Save can overwrite it.
                FileSystem.Shared.SetReadOnly(configuration.FilePath, false);
            }
            //end change Bug 7588
            configuration.Save();
        }

        /// <summary>
        /// Creates the directory only when it is missing and never replaces it. It passes false
        /// where InstallVirtualDirectory passes true, and sets no pool, script maps or
        /// configuration.
        /// </summary>
        void InstallVirtualDirectoryPath(string webSite, string name, string webPath, IUrl physicalPath)
        {
            if (!IisHelpers.DoesVirtualDirectoryExist(webSite, name, webPath))
            {
                IisHelpers.CreateVirtualDirectory(webSite, name, physicalPath.ToFileSystemPath(), false, webPath);
            }
        }

        /// <summary>
        /// Both sections are unlocked at the apphost level so directories can change anonymous and
        /// Windows authentication settings. Either call throws on failure.
        /// </summary>
        void ConfigureIisFeatureSettings(string webSite)
        {
            // this default to "Provider names combining NTLM and Kerberos authentication is deprecated and will be removed in a future version of the authentication provider." when calling the endpoint
            //Resolution: This kerberos provider needs to be unlocked before it is used
            ConfigureIisFeatureSettings(webSite, "anonymousauthentication");
            ConfigureIisFeatureSettings(webSite, "windowsAuthentication"); // needs to be unlocked to allow Pulse impersonation through.
        }
        /// <summary>
        /// Runs appcmd from SystemRoot\system32\inetsrv to unlock one configuration section for the
        /// site, and waits for it to exit.
        /// </summary>
        void ConfigureIisFeatureSettings(string webSite, string section)
        {
            // %windir%\system32\inetsrv\appcmd unlock config /section:anonymousauthentication /commit:apphost

            string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");
            var appcmdFilePath = new Url(Path.Combine(systemRoot, "system32\\inetsrv")).AddFile("appcmd.exe");

            // Quotes the site name for the command line. Backslashes before a quote are doubled
            // and the quote is escaped, so a"b becomes a\"b. Trailing backslashes are doubled so
            // they do not escape the closing quote, so x\ becomes x\\.
            string escapedWebSite = Regex.Replace(webSite ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escapedWebSite = Regex.Replace(escapedWebSite, @"(\\+)$", @"$1$1");
            var arguments = $"unlock config \"{escapedWebSite}\" /section:{section} /commit:apphost";

            var startInfo = new ProcessStartInfo();
            startInfo.FileName = appcmdFilePath.ToFileSystemPath();
            startInfo.Arguments = arguments;
            startInfo.UseShellExecute = true;
            startInfo.RedirectStandardOutput = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = false;


            using (Process process = new Process())
            {
                process.StartInfo = startInfo;

                process.Start();

                process.WaitForExit();

                var exitCode = process.ExitCode;
                // A nonzero exit code becomes an exception, which InstallWebSite catches and turns
                // into a rollback.
                if (exitCode != 0)
                {
                    throw new InvalidOperationException($"Unable to set the following configuration for web site \"{webSite}\": {section}");
                }
            }
        }

        /// <summary>
        /// Returns the installer's own result. An exception is logged with its full text and
        /// reported as false.
        /// </summary>
        bool InstallMVC()
        {
            try
            {
                MvcInstallerController con = new MvcInstallerController(ExecContext);
                return con.Run();
            }
            catch (Exception ex)
            {
                ExecContext.LogException("Unable to install MVC: \n\n {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same pattern as InstallMVC, for the RabbitMQ installer.
        /// </summary>
        bool InstallRabbitMQ()
        {
            try
            {
                RabbitMQInstallerController con = new RabbitMQInstallerController(ExecContext);
                return con.Run();
            }
            catch (Exception ex)
            {
                ExecContext.LogException("Unable to install RabbitMQ: \n\n {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Undoes the second database after a web site failure. It always uninstalls with true and
        /// drops the database only when it was newly created.
        /// </summary>
        void RollbackPulse()
        {
            //when installing a new database we want uninstall the database, otherwise, we only
            //want to uninstall the service from the windows services
            PulseDatabaseCreator pulseDb = new PulseDatabaseCreator();
            pulseDb.ExecContext = ExecContext;
            pulseDb.ServerName = mSqlServerName;
            pulseDb.DatabaseName = PulseDatabaseName;
            if (mSqlServerManualAuthentication && mSqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer) // manual authentication
            {
                pulseDb.SqlUsername = mUsername;
                pulseDb.SqlPassword = mPassword;
            }
            pulseDb.Uninstall(true);
            if (!mUseExistingDatabase)
            {
                pulseDb.DropDatabaseIfExists();
            }
        }

        /// <summary>
        /// Mirrors InstallDatabase's credential handling. An existing database is kept, and only
        /// the feedback service is removed.
        /// </summary>
        void RollbackFeedback()
        {
            if (mUseExistingDatabase)// don't uninstall existing database
            {
                DatabaseCreator.UninstallFeedbackServerService();
                return;
            }
            DatabaseCreator feedbackDb = new DatabaseCreator();
            feedbackDb.ExecContext = ExecContext;
            feedbackDb.ServerName = mSqlServerName;
            feedbackDb.DatabaseName = DatabaseName;
            if (mSqlServerManualAuthentication)//manual authentication
            {
                if (mSqlAuthenticationType == SqlHelpers.SqlAuthenticationType.SqlServer)
                {
                    feedbackDb.Username = mUsername;
                    feedbackDb.Password = mPassword;
                }
                else
                {
                    feedbackDb.IisManualAuthentication = true;
                    feedbackDb.IisDomain = mUserDomain;
                    feedbackDb.IisUsername = mUsername;
                    feedbackDb.IisPassword = mPassword;
                }
            }
            feedbackDb.UninstallDatabase();
        }

        /// <summary>
        /// Appends "/Pulse/" to the site URL that IIS reports, so base U becomes "U/Pulse/". A null
        /// or whitespace result is returned unchanged.
        /// </summary>
        string GetPulseServer(string webSite)
        {
            string result = IisHelpers.GetWebsiteUrl(webSite);
            if (!result.IsNullOrWhiteSpace())
            {
                result = result + "/Pulse/";
            }
            return result;
        }

    }
}
