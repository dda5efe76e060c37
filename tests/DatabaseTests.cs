/*
 * Runs the database part of the install and inspects the results with PostgreSQL queries through
 * TestHost.Sql. Bag builds the property bag the wizard would hand over, Install runs
 * InstallFeedbackServerController as the install page does, and Settings, Databases, Exists and
 * Drop read and clean up what it made. The tests cover creating both databases and then reusing
 * the Pulse one, undoing new databases when the Pulse database step fails, and choosing an
 * existing Pulse database on the wizard's Database page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.LiveHelpInstallerKit;
using TELTATRO.LiveHelpServerKit;
using TELTATRO.SqlKit;
using Xunit;

namespace TELTATRO.InstallFeedbackServerKit.Tests
{
	public class DatabaseTests
	{
		/// <summary>
		/// webSiteUrl may be null, as on the Database page test; a non-null existingPulseDatabase
		/// turns DatabaseOptionUseExisting on and selects that database by its full name.
		/// </summary>
		internal static PropertyBag Bag(string webSiteUrl, string existingPulseDatabase)
		{
			PropertyBag bag = new PropertyBag('/');
			bag["WebSite"] = "Default Web Site";
			bag["WebSiteUrl"] = webSiteUrl;
			bag["SqlServerName"] = TestHost.SqlServer;
			bag["SqlServerInfo"] = new SqlServerInfo(TestHost.SqlServer);
			// The default file location is PostgreSQL's data_directory, the same value
			// ServerRawSqlWrapper.GetDefaultDataPath reads.
			bag["SqlServerFileLocation"] = (string)TestHost.Sql(null, "SHOW data_directory")[0][0];
			bag["SqlServerAuthenticationType"] = SqlHelpers.SqlAuthenticationType.SqlServer;
			bag["SqlServerUsername"] = TestHost.SqlUser;
			bag["SqlServerPassword"] = TestHost.SqlPassword;
			bag["SqlManualAuthentication"] = true;
			bag["SmtpServer"] = "smtp.example";
			bag["SmtpPort"] = "587";
			bag["SmtpEnableSSL"] = true;
			bag["SmtpUserName"] = "mailer";
			bag["SmtpPassword"] = "Mail-Secret";
			bag["SmtpFromAddress"] = "pulse@example.com";
			bag["SmtpDisplayName"] = "Pulse";
			bag["AdminPassword"] = "Admin-Secret1";
			bag["DatabaseOptionUseExisting"] = existingPulseDatabase != null;
			bag["DatabaseOptionSelectedID"] = existingPulseDatabase;
			return bag;
		}

		/// <summary>
		/// Installs as the InstallStatus page does, and fails with the install's log when it does not succeed.
		/// </summary>
		static FeedbackServerWebSiteConfiguration Install(PropertyBag bag)
		{
			InstallFeedbackServerController controller = new InstallFeedbackServerController(new ExecContext(), bag);
			Assert.True(controller.Install(), string.Join(Environment.NewLine, controller.ExecContext.Messages));
			return controller.FeedbackServerWebSiteConfiguration;
		}

		static Dictionary<Guid, string> Settings(string pulseDatabase)
		{
			// Ids are stored as text and parsed into Guids so they match the PulseGuids fields; a
			// Value that is not a string comes back as null through the as cast.
			return TestHost.Sql(pulseDatabase, "SELECT \"Id\", \"Value\" FROM \"Settings\"").ToDictionary(r => new Guid((string)r[0]), r => r[1] as string);
		}

		internal static List<string> Databases()
		{
			return TestHost.Sql(null, "SELECT datname FROM pg_database").Select(r => (string)r[0]).ToList();
		}

		internal static bool Exists(string database)
		{
			return Databases().Contains(database);
		}

		internal static void Drop(params string[] databases)
		{
			// Null names are skipped, so finally blocks can pass databases that were never
			// created.
			foreach (string database in databases.Where(d => d != null))
			{
				// WITH (FORCE) ends other sessions on the database first, so a connection the
				// install left open cannot block the drop; a tablespace with the database's name
				// is removed too, if there is one.
				TestHost.Sql(null, "DROP DATABASE IF EXISTS \"" + database + "\" WITH (FORCE)");
				TestHost.Sql(null, "DROP TABLESPACE IF EXISTS \"" + database + "\"");
			}
		}

		[Fact]
		public void DatabaseStepsFillNewDatabasesAndThenTakeAnExistingOne()
		{
			// A sqldata folder under the reset root is given as the file location, so the test can
			// check each database wrote files into a subfolder named after it.
			string location = Path.Combine(TestHost.ResetWindows(), "sqldata");
			Directory.CreateDirectory(location);
			PropertyBag bag = Bag("http://localhost:80/Pulse/", null);
			bag["SqlServerFileLocation"] = location;
			FeedbackServerWebSiteConfiguration configuration = Install(bag);
			string feedback = configuration.DatabaseName, pulse = configuration.PulseDatabaseName;
			try
			{
				Assert.True(Exists(feedback) && Exists(pulse));
				Assert.All(new[] { feedback, pulse }, name => Assert.NotEmpty(Directory.GetFiles(Path.Combine(location, name), "*", SearchOption.AllDirectories)));
				Dictionary<Guid, string> settings = Settings(pulse);
				Assert.Equal("http://localhost:80/Pulse/", settings[PulseGuids.smPulseUrl]);
				Assert.Equal("smtp.example", settings[PulseGuids.smPulseSmtpServer]);
				Assert.Equal("587", settings[PulseGuids.smPulseSmtpPort]);
				Assert.Equal("true", settings[PulseGuids.smPulseSmtpEnableSsl]);
				Assert.Equal("mailer", settings[PulseGuids.smPulseSmtpUsername]);
				Assert.Contains("\"email\":\"pulse@example.com\"", settings[PulseGuids.smPulseEmailNotificationConfig]);
				// The stored private key must match the stored public key, and decrypting the
				// stored SMTP password with it and OAEP padding (the true argument) must give back
				// Mail-Secret from Bag.
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
				{
					rsa.FromXmlString(settings[PulseGuids.smPulseAuthenticationPrivateKey]);
					Assert.Equal(settings[PulseGuids.smPulseAuthenticationKey], rsa.ToXmlString(false));
					Assert.Equal("Mail-Secret", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(settings[PulseGuids.smPulseSmtpPassword]), true)));
				}
				// PasswordHash holds Base64 salt and hash separated by a colon; PBKDF2 over the
				// admin password with that salt, 10000 iterations and 32 bytes must give the same
				// hash.
				string[] hash = ((string)TestHost.Sql(pulse, "SELECT \"PasswordHash\" FROM \"Logins\" WHERE \"Name\" = 'PulseAdmin'")[0][0]).Split(':');
				using (Rfc2898DeriveBytes check = new Rfc2898DeriveBytes("Admin-Secret1", Convert.FromBase64String(hash[0]), 10000))
					Assert.Equal(hash[1], Convert.ToBase64String(check.GetBytes(32)));
				Assert.Single(TestHost.Sql(feedback, "SELECT 1 FROM \"EmailTemplates\" WHERE \"Name\" = 'Registration'"));
				// The install records the web site and SQL server in the shared registry, and the
				// feedback database name on the PulseFeedbackServer service key.
				Assert.Equal("Default Web Site", Registry.TorbeTraSharedLocalMachine.GetString("PulseServerWebSite", null));
				Assert.Equal(TestHost.SqlServer, Registry.TorbeTraSharedLocalMachine.GetString("PulseServerSQLServer", null));
				Assert.Equal(feedback, Microsoft.Win32.Registry.LocalMachine.OpenSubKey(WindowsServiceHelpers.ServicesKey + "PulseFeedbackServer").GetValue("Database"));

				// The second install reuses the Pulse database just made: both names must stay,
				// the site URL must be replaced, and the authentication key must survive rather
				// than be generated anew.
				FeedbackServerWebSiteConfiguration again = Install(Bag("http://pulse.example:8080/Pulse/", pulse));
				Dictionary<Guid, string> kept = Settings(pulse);
				Assert.Equal(feedback, again.DatabaseName);
				Assert.Equal(pulse, again.PulseDatabaseName);
				Assert.Equal("http://pulse.example:8080/Pulse/", kept[PulseGuids.smPulseUrl]);
				Assert.Equal(settings[PulseGuids.smPulseAuthenticationKey], kept[PulseGuids.smPulseAuthenticationKey]);
			}
			finally
			{
				Drop(feedback, pulse);
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AFailingPulseDatabaseStepDropsNewDatabasesAndKeepsAnExistingOne(bool existing)
		{
			TestHost.ResetWindows();
			// The existing database gets the Pulse prefix, an underscore and a new Guid, the form
			// of name the tests use for Pulse databases.
			string existingPulse = existing ? PulseDatabaseCreator.DatabaseNamePrefix + "_" + Guid.NewGuid() : null;
			// settings whose values can not hold text: in the existing database, or in the template every new database copies
			string broken = existing ? existingPulse : "template1";
			if (existing)
				TestHost.Sql(null, "CREATE DATABASE \"" + existingPulse + "\"");
			TestHost.Sql(broken, "CREATE TABLE \"Settings\" (\"Id\" text PRIMARY KEY, \"Value\" integer)");
			// PostgreSQL copies a template only while no other session is connected to it, so this
			// waits up to about ten seconds, 100 tries of 100 ms, for the session that made the
			// table to leave template1.
			for (int wait = 0; TestHost.Sql(null, "SELECT 1 FROM pg_stat_activity WHERE datname = 'template1'").Count > 0; wait++)
			{
				Assert.True(wait < 100, "template1 stays in use");
				Thread.Sleep(100);
			}
			// an existing Pulse database keeps the feedback database of its Guid
			string feedback = existing ? DatabaseCreator.DatabaseNamePrefix + existingPulse.Substring(PulseDatabaseCreator.DatabaseNamePrefix.Length) : null;
			// The list is taken before the install so the whole set can be compared afterwards.
			List<string> before = Databases();
			try
			{
				Assert.False(new InstallFeedbackServerController(new ExecContext(), Bag("http://localhost:80/Pulse/", existingPulse)).Install());
				// A run that creates databases must leave exactly the earlier list; a run with an
				// existing database may add only the feedback database of its Guid, which finally
				// drops.
				Assert.Equal(before.Concat(existing ? new[] { feedback } : new string[0]).OrderBy(d => d), Databases().OrderBy(d => d));
				Assert.False(WindowsServiceHelpers.DoesServiceExist("PulseFeedbackServer"));
				Assert.False(WindowsServiceHelpers.DoesServiceExist("PulseServer"));
			}
			finally
			{
				if (!existing)
					TestHost.Sql("template1", "DROP TABLE \"Settings\"");
				Drop(feedback, existingPulse);
			}
		}

		[Fact]
		public void DatabasePageChoosesAnExistingPulseDatabaseShowingItsCommunitiesAndUsers()
		{
			TestHost.ResetWindows();
			string pulse = PulseDatabaseCreator.DatabaseNamePrefix + "_" + Guid.NewGuid();
			// The Pulse database is built directly by PulseDatabaseCreator and given one community
			// and one login, so the page's grids have rows to show.
			PulseDatabaseCreator creator = new PulseDatabaseCreator();
			creator.ServerName = TestHost.SqlServer;
			creator.DatabaseName = pulse;
			creator.SqlUsername = TestHost.SqlUser;
			creator.SqlPassword = TestHost.SqlPassword;
			creator.Run();
			TestHost.Sql(pulse, "INSERT INTO \"Communities\" VALUES ('Support'); INSERT INTO \"Logins\" VALUES ('ann', NULL, 'Ann', 'Lee', 'ann@example.com')");
			// A second database with the Pulse prefix but no tables is expected to produce the
			// single connection error in messages.
			string empty = PulseDatabaseCreator.DatabaseNamePrefix + "_" + Guid.NewGuid();
			TestHost.Sql(null, "CREATE DATABASE \"" + empty + "\"");
			List<string> messages = new List<string>();
			List<string> listed = new List<string>(), communities = new List<string>(), users = new List<string>();
			string chosen = null;

			try
			{
				using (FeedbackServerSetupWizardDialog wizard = new FeedbackServerSetupWizardDialog())
				{
					PropertyBag bag = Bag(null, null);
					// Only the SQL connection settings are copied, so the wizard starts without
					// the other pages' values.
					foreach (string key in new[] { "SqlServerName", "SqlServerAuthenticationType", "SqlServerUsername", "SqlServerPassword", "SqlManualAuthentication" })
						wizard.AcceptPropertyBag[key] = bag[key];
					TestHost.Modal(() => wizard.Run(null), TestHost.Answer(messages, form =>
					{
						// Any form other than the database picker is treated as the wizard
						// opening, which the callback then drives.
						if (form is SelectPulseDatabaseDialog)
						{
							ComboBox ids = TestHost.Find<ComboBox>(form, "mDatabaseIDs");
							foreach (object item in ids.Items)
								listed.Add(item.ToString());
							// Choosing the empty database first shows that selecting a good one
							// afterwards still fills the grids; items are listed without the
							// prefix and its underscore, hence the extra 1.
							ids.SelectedIndex = listed.IndexOf(empty.Substring(PulseDatabaseCreator.DatabaseNamePrefix.Length + 1));
							ids.SelectedIndex = listed.IndexOf(pulse.Substring(PulseDatabaseCreator.DatabaseNamePrefix.Length + 1));
							foreach (DataGridViewRow row in TestHost.Find<DataGridView>(form, "mDatabaseHelpSystems").Rows)
								communities.Add((string)row.Cells[0].Value);
							foreach (DataGridViewRow row in TestHost.Find<DataGridView>(form, "mDatabaseUsers").Rows)
								users.Add(string.Format("{0} {1} <{2}>", row.Cells[0].Value, row.Cells[1].Value, row.Cells[2].Value));
							Assert.True(TestHost.Find<Button>(form, "mOK").Enabled);
							TestHost.Click(form, "mOK");
							return;
						}
						wizard.SelectPage("Database");
						TestHost.Click(wizard, "mDatabaseOptionUseExisting");
						TestHost.Click(wizard, "mSelectDatabase");
						chosen = TestHost.Find<TextBox>(wizard, "mDatabaseOptionSelectedID").Text;
						TestHost.Click(wizard, "mNext");
						wizard.Close();
					}));

					Assert.StartsWith("Error connecting to database: ", messages.Single());
					Assert.Contains(pulse.Substring(PulseDatabaseCreator.DatabaseNamePrefix.Length + 1), listed);
					// Feedback databases must not be offered as Pulse databases.
					Assert.DoesNotContain(listed, name => name.StartsWith(DatabaseCreator.DatabaseNamePrefix));
					Assert.Equal(new[] { "Support" }, communities);
					// The Pulse Administrator login, made by the creator, has no e-mail, so it
					// shows as empty angle brackets.
					Assert.Equal(new[] { "Pulse Administrator <>", "Ann Lee <ann@example.com>" }, users);
					// The picker gives back the full name with prefix, which the wizard puts in
					// its text box and property bag.
					Assert.Equal(pulse, chosen);
					Assert.Equal(pulse, wizard.AcceptPropertyBag["DatabaseOptionSelectedID"]);
					Assert.Equal(true, wizard.AcceptPropertyBag["DatabaseOptionUseExisting"]);
				}
			}
			finally
			{
				Drop(pulse, empty);
			}
		}
	}
}
