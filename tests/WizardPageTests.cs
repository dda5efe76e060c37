/*
 * Walks the setup wizard page by page inside TestHost.Modal: each test resets the Windows folder
 * and registry, prepares IIS config, SQL Server or the property bags, runs the wizard modally and,
 * from the message loop, selects a page, sets its controls and clicks through. A page that refuses
 * input is detected by that page still being visible and by the message box text Answer collects;
 * accepted values are read from the wizard's bags after Run returns.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Diagnostics;
using System.Linq;
using TELTATRO.CoreKit;
using TELTATRO.LiveHelpInstallerKit;
using TELTATRO.LiveHelpServerKit;
using TELTATRO.SqlKit;
using Xunit;

namespace TELTATRO.InstallFeedbackServerKit.Tests
{
	public class WizardPageTests
	{
		/// <summary>
		/// Each page is a Form found among the wizard's child controls by name; the visible one is
		/// the page being shown.
		/// </summary>
		static bool IsShown(FeedbackServerSetupWizardDialog wizard, string page)
		{
			return TestHost.Find<Form>(wizard, page).Visible;
		}

		static string Text(Control parent, string name)
		{
			return TestHost.Find<Control>(parent, name).Text;
		}

		[Fact]
		public void StartLeadsToTheIisPageWhichListsSitesAndRefusesOneThatIsGone()
		{
			TestHost.ResetWindows();
			// Adds a second site bound to *:8080:pulse.example to the IIS config, so the page
			// lists two sites.
			TestHost.ChangeIisConfig(root => root.Element("system.applicationHost").Element("sites").Add(
				new XElement("site", new XAttribute("name", "Pulse Site"), new XAttribute("id", "2"),
					new XElement("application", new XAttribute("path", "/"), new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", @"%SystemDrive%\pulse"))),
					new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", "*:8080:pulse.example"))))));
			// Naming that site as the stored choice makes the page preselect it, as the
			// preselected assertion checks.
			Registry.TorbeTraSharedLocalMachine.Set("PulseServerWebSite", "Pulse Site");
			List<string> messages = new List<string>();
			List<string> sites = new List<string>();
			string preselected = null, url = null;
			bool refused = false;

			using (FeedbackServerSetupWizardDialog wizard = new FeedbackServerSetupWizardDialog())
			{
				TestHost.Modal(() => wizard.Run(null), TestHost.Answer(messages, form =>
				{
					// From the page the wizard opens on, Next leads to the IIS page.
					TestHost.Click(wizard, "mNext");
					ComboBox webSite = TestHost.Find<ComboBox>(wizard, "mWebSite");
					foreach (object item in webSite.Items)
						sites.Add(item.ToString());
					preselected = webSite.Text;
					url = Text(wizard, "mWebSiteUrl");

					// With every site removed from the config while Pulse Site stays selected,
					// Next must be refused with one message and keep the IIS page shown.
					TestHost.ChangeIisConfig(root => root.Element("system.applicationHost").Element("sites").Elements("site").Remove());
					TestHost.Click(wizard, "mNext");
					refused = IsShown(wizard, "FeedbackServerSetupIisDialog");

					// Restoring the config copy beside the program brings back its sites; index 0
					// then picks Default Web Site, the first listed.
					System.IO.File.Delete(TestHost.IisConfigPath);
					System.IO.File.Copy(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"Windows/system32/inetsrv/config/applicationHost.config"), TestHost.IisConfigPath);
					webSite.SelectedIndex = 0;
					TestHost.Click(wizard, "mNext");
					Assert.True(IsShown(wizard, "FeedbackServerSetupSqlDialog"));
					wizard.Close();
				}));

				Assert.Equal(new[] { "Default Web Site", "Pulse Site" }, sites);
				Assert.Equal("Pulse Site", preselected);
				// Built from the binding: host pulse.example, port 8080, then the Pulse path.
				Assert.Equal("http://pulse.example:8080/Pulse/", url);
				Assert.True(refused);
				Assert.Equal(new[] { "Web site does not exist: Pulse Site" }, messages);
				Assert.Equal("Default Web Site", wizard.AcceptPropertyBag["WebSite"]);
				// Default Web Site's URL is expected with the lowercased machine name and port 80.
				Assert.Equal("http://" + System.Environment.MachineName.ToLowerInvariant() + ":80/Pulse/", wizard.AcceptPropertyBag["WebSiteUrl"]);
			}
		}

		[Fact]
		public void SmtpPageShowsTheWizardDefaultsAndRefusesAPortThatIsNotANumber()
		{
			TestHost.ResetWindows();
			List<string> messages = new List<string>();
			string server = null, port = null, from = null;
			bool refused = false;

			using (FeedbackServerSetupWizardDialog wizard = new FeedbackServerSetupWizardDialog())
			{
				TestHost.Modal(() => wizard.Run(null), TestHost.Answer(messages, form =>
				{
					// SelectPage jumps straight to the SMTP page, whose fields still hold the
					// wizard's defaults checked below.
					wizard.SelectPage("Smtp");
					server = Text(wizard, "mSmtpServer");
					port = Text(wizard, "mSmtpPort");
					from = Text(wizard, "mSmtpFromAddress");

					// A port that is not a number must be refused with a message, leaving the SMTP
					// page shown; 587 with SSL then reaches the preview page.
					TestHost.Find<TextBox>(wizard, "mSmtpPort").Text = "smtp";
					TestHost.Click(wizard, "mNext");
					refused = IsShown(wizard, "FeedbackServerSetupSmtpDialog");

					TestHost.Find<TextBox>(wizard, "mSmtpPort").Text = "587";
					TestHost.Find<CheckBox>(wizard, "mSmtpEnableSSL").Checked = true;
					TestHost.Click(wizard, "mNext");
					Assert.True(IsShown(wizard, "FeedbackServerSetupPreviewDialog"));
					wizard.Close();
				}));

				Assert.Equal("localhost", server);
				Assert.Equal("25", port);
				Assert.Equal("PulseRegistration@pulse-server.example", from);
				Assert.True(refused);
				Assert.Equal(new[] { "The SMTP port must be a number." }, messages);
				// The port is kept as the text typed, not as a number.
				Assert.Equal("587", wizard.AcceptPropertyBag["SmtpPort"]);
				Assert.Equal(true, wizard.AcceptPropertyBag["SmtpEnableSSL"]);
			}
		}

		[Fact]
		public void DatabasePageRefusesUseExistingWithNothingChosen()
		{
			TestHost.ResetWindows();
			List<string> messages = new List<string>();
			bool refused = false;

			using (FeedbackServerSetupWizardDialog wizard = new FeedbackServerSetupWizardDialog())
			{
				TestHost.Modal(() => wizard.Run(null), TestHost.Answer(messages, form =>
				{
					wizard.SelectPage("Database");
					// Use Existing with no database picked must be refused; Create New with an
					// admin password then moves on to the SMTP page.
					TestHost.Click(wizard, "mDatabaseOptionUseExisting");
					TestHost.Click(wizard, "mNext");
					refused = IsShown(wizard, "FeedbackServerSetupDatabaseOptionsDialog");

					TestHost.Click(wizard, "mDatabaseOptionCreateNew");
					TestHost.Find<TextBox>(wizard, "mAdminPassword").Text = "Admin-Secret1";
					TestHost.Click(wizard, "mNext");
					Assert.True(IsShown(wizard, "FeedbackServerSetupSmtpDialog"));
					wizard.Close();
				}));

				Assert.True(refused);
				Assert.Equal(new[] { "Please select the existing Pulse database to use." }, messages);
				Assert.Equal(true, wizard.AcceptPropertyBag["DatabaseOptionCreateNew"]);
				Assert.Equal(false, wizard.AcceptPropertyBag["DatabaseOptionUseExisting"]);
				Assert.Equal("Admin-Secret1", wizard.AcceptPropertyBag["AdminPassword"]);
			}
		}

		/// <summary>
		/// Flattens the tree in pre-order: a root A with children B and C gives A, B, C, so nested
		/// setting texts can be matched directly.
		/// </summary>
		static List<string> Nodes(TreeNodeCollection nodes)
		{
			List<string> texts = new List<string>();
			foreach (TreeNode node in nodes)
			{
				texts.Add(node.Text);
				texts.AddRange(Nodes(node.Nodes));
			}
			return texts;
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PreviewListsMissingComponentsTheDatabaseChoiceAndTheAuthentication(bool installedAndExisting)
		{
			TestHost.ResetWindows();
			// With installedAndExisting false nothing is installed, a new database is chosen and
			// the authentication Bag sets is kept; with true RabbitMQ, MVC 2 and MVC 3 are set up,
			// database Pulse_7d3c is reused and Windows authentication is used.
			PropertyBag bag = DatabaseTests.Bag("http://localhost:80/Pulse/", installedAndExisting ? "Pulse_7d3c" : null);
			bag["DatabaseOptionCreateNew"] = !installedAndExisting;
			if (installedAndExisting)
			{
				new RabbitMQInstallerController(new ExecContext()).Run();
				TestHost.InstallMvc(2);
				TestHost.InstallMvc(3);
				bag["SqlServerAuthenticationType"] = SqlHelpers.SqlAuthenticationType.WindowsAuthentication;
				bag["SqlServerDomain"] = "PULSE";
				bag["SqlServerUsername"] = "svc-pulse";
			}
			List<string> nodes = null;

			using (FeedbackServerSetupWizardDialog wizard = new FeedbackServerSetupWizardDialog())
			{
				// Only these keys are copied into the wizard's accepted bag, enough for the
				// preview to describe the database and login.
				foreach (string key in new[] { "DatabaseOptionCreateNew", "DatabaseOptionUseExisting", "DatabaseOptionSelectedID", "SqlServerAuthenticationType", "SqlServerDomain", "SqlServerUsername", "SqlServerName" })
					wizard.AcceptPropertyBag[key] = bag[key];
				TestHost.Modal(() => wizard.Run(null), form =>
				{
					wizard.SelectPage("Preview");
					nodes = Nodes(TestHost.Find<TreeView>(wizard, "mSettings").Nodes);
					wizard.Close();
				});
			}

			// Texts the preview shows for components that still have to be set up.
			string[] missing = { "Required Components", "Start RabbitMQ Service", "Install MVC 2", "Install MVC 3" };
			Assert.Contains("SQL Server - localhost", nodes);
			if (installedAndExisting)
			{
				Assert.Empty(nodes.Intersect(missing));
				Assert.Contains("Use Existing Database - Pulse_7d3c", nodes);
				Assert.Contains("SQL Authentication - Windows", nodes);
				Assert.Contains("Windows Username - svc-pulse", nodes);
			}
			else
			{
				// Intersect keeps the order of nodes, so all four texts must appear and in this
				// order.
				Assert.Equal(missing, nodes.Intersect(missing));
				Assert.Contains("Create New Database", nodes);
				Assert.Contains("SQL Authentication - SQL", nodes);
			}
		}

		[Fact]
		public void InstallStatusPageRunsTheInstallAndReachesTheEndWithItsResult()
		{
			TestHost.ResetWindows();
			PropertyBag bag = DatabaseTests.Bag("http://localhost:80/Pulse/", null);
			// a second start: the configuration that the first one saved names a feedback database that is there
			string feedback = DatabaseCreator.DatabaseNamePrefix + "_" + System.Guid.NewGuid();
			// The name is quoted because the GUID's default text holds hyphens.
			TestHost.Sql(null, "CREATE DATABASE \"" + feedback + "\"");
			FeedbackServerWebSiteConfiguration configuration = new FeedbackServerWebSiteConfiguration("Default Web Site", "/");
			configuration.SQLServer = TestHost.SqlServer;
			configuration.DatabaseName = feedback;
			configuration.SQLUsername = TestHost.SqlUser;
			configuration.SQLPassword = TestHost.SqlPassword;
			string heading = null, log = null;

			using (FeedbackServerSetupWizardDialog wizard = new FeedbackServerSetupWizardDialog())
			{
				wizard.FeedbackServerWebSiteConfiguration = configuration;
				foreach (string key in new[] { "WebSite", "WebSiteUrl", "SqlServerName", "SqlServerInfo", "SqlServerAuthenticationType", "SqlServerUsername", "SqlServerPassword", "SqlManualAuthentication" })
					wizard.AcceptPropertyBag[key] = bag[key];
				// The finally drops the test database even when Modal rethrows a failure.
				try
				{
					TestHost.Modal(() => wizard.Run(null), form =>
					{
						wizard.SelectPage("InstallStatus");
						Stopwatch clock = Stopwatch.StartNew();
						// The install runs while this loop pumps messages with DoEvents; it waits
						// up to 60 seconds for the done page, after which the heading assertion
						// fails.
						while (!IsShown(wizard, "FeedbackServerSetupDoneDialog") && clock.Elapsed.TotalSeconds < 60)
						{
							System.Windows.Forms.Application.DoEvents();
							System.Threading.Thread.Sleep(20);
						}
						heading = Text(wizard, "mHeading");
						log = Text(wizard, "mLog");
						TestHost.Click(wizard, "mFinish");
					});
				}
				finally
				{
					DatabaseTests.Drop(feedback);
				}

				Assert.Equal("Pulse Configuration Complete", heading);
				// InstallCompleted is read from PropertyBag, not AcceptPropertyBag.
				Assert.Equal(true, wizard.PropertyBag["InstallCompleted"]);
				Assert.Contains("Configuring ASP.NET 4", log);
				// A fresh configuration for the same site reading back this URL shows the install
				// saved it.
				Assert.Equal("http://localhost:80/Pulse/", new FeedbackServerWebSiteConfiguration("Default Web Site", "/").PulseServer);
			}
		}

		[Theory]
		[InlineData(true, "Pulse Configuration Complete", "Congratulations!")]
		[InlineData(false, "Pulse Configuration Failed", "An error has occurred")]
		public void DonePageFollowsInstallCompletedAndFinishClosesTheWizard(bool completed, string heading, string text)
		{
			TestHost.ResetWindows();
			DialogResult result = DialogResult.None;
			string shownHeading = null, shownText = null;

			using (FeedbackServerSetupWizardDialog wizard = new FeedbackServerSetupWizardDialog())
			{
				// Set before Run so the end page takes its heading and text from it; Finish then
				// ends Run with OK.
				wizard.PropertyBag["InstallCompleted"] = completed;
				TestHost.Modal(() => result = wizard.Run(null), form =>
				{
					wizard.SelectPage("End");
					shownHeading = Text(wizard, "mHeading");
					shownText = Text(wizard, "mLabel");
					TestHost.Click(wizard, "mFinish");
				});
			}

			Assert.Equal(heading, shownHeading);
			Assert.StartsWith(text, shownText);
			Assert.Equal(DialogResult.OK, result);
		}
	}
}
