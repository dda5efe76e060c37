/*
 * Runs the whole install through InstallFeedbackServerController and checks what it leaves: the
 * RabbitMQ service, both databases, the IIS applicationHost configuration read back as XML, the
 * web.config files of the Pulse web folders and registry values. Site picks the Default Web Site
 * element from that configuration, and WebConfig reads a web.config under the test output's
 * Pulse/web tree. One test reruns the install with the saved configuration and Windows
 * authentication, one breaks IIS and expects everything undone, and one checks RabbitMQ's
 * uninstall.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using TELTATRO.CoreKit;
using TELTATRO.LiveHelpServerKit;
using TELTATRO.SqlKit;
using Xunit;

namespace TELTATRO.InstallFeedbackServerKit.Tests
{
	public class InstallTests
	{
		static XElement Site(XDocument config)
		{
			return config.Root.Element("system.applicationHost").Element("sites").Elements("site").Single(s => (string)s.Attribute("name") == "Default Web Site");
		}

		static string WebConfig(string folder)
		{
			// The install's web.config changes are expected under the test output's Pulse/web
			// folder, where these applications are mapped.
			return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pulse", "web", folder, "web.config"));
		}

		[Fact]
		public void InstallSetsUpEveryPartAndASecondRunWithTheSavedConfigurationSkipsTheDatabases()
		{
			TestHost.ResetWindows();
			ExecContext context = new ExecContext();
			InstallFeedbackServerController controller = new InstallFeedbackServerController(context, DatabaseTests.Bag("http://localhost:80/Pulse/", null));
			bool installed = controller.Install();
			FeedbackServerWebSiteConfiguration configuration = controller.FeedbackServerWebSiteConfiguration;
			try
			{
				Assert.True(installed, string.Join(Environment.NewLine, context.Messages));
				Assert.True(RabbitMQInstallerController.IsRabbitInstalled(context));
				// Besides being installed, the RabbitMQ service key must show the State value
				// Running.
				Assert.Equal("Running", Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\RabbitMQ").GetValue("State"));
				Assert.True(DatabaseTests.Exists(configuration.DatabaseName));
				Assert.True(DatabaseTests.Exists(configuration.PulseDatabaseName));
				Assert.Equal("http://localhost:80/Pulse/", configuration.PulseServer);
				Assert.Equal("smtp.example", configuration.SmtpServer);
				Assert.Equal(TestHost.SqlUser, configuration.SQLUsername);

				XDocument config = XDocument.Load(TestHost.IisConfigPath);
				XElement site = Site(config);
				// Assert.Equal compares the arrays in order, so the Pulse applications must follow
				// the site's root application in exactly this order.
				Assert.Equal(new[] { "/", "/Pulse", "/Pulse/Feedback", "/Pulse/Auth/Windows", "/Pulse/Services/Public", "/Pulse/Services/Private" },
					site.Elements("application").Select(a => (string)a.Attribute("path")).ToArray());
				// Skip(1) leaves out the site's own root application, which keeps its pool.
				Assert.All(site.Elements("application").Skip(1), a => Assert.Equal("PulseAppPool", (string)a.Attribute("applicationPool")));
				Assert.Equal(new[] { "/", "/Auth", "/Services" }, site.Elements("application").First(a => (string)a.Attribute("path") == "/Pulse").Elements("virtualDirectory").Select(v => (string)v.Attribute("path")).ToArray());
				XElement pool = config.Root.Element("system.applicationHost").Element("applicationPools").Elements("add").Single(p => (string)p.Attribute("name") == "PulseAppPool");
				Assert.Equal("Integrated", (string)pool.Attribute("managedPipelineMode"));
				Assert.Equal("v4.0", (string)pool.Attribute("managedRuntimeVersion"));
				Assert.Equal("ApplicationPoolIdentity", (string)pool.Element("processModel").Attribute("identityType"));
				// ASP.NET v4.0.30319 must be allowed among the ISAPI and CGI restrictions, and one
				// location element with overrideMode Allow must unlock both anonymous and Windows
				// authentication for the site.
				Assert.Contains(config.Root.Descendants("isapiCgiRestriction").Elements("add"), a => (string)a.Attribute("groupId") == "ASP.NET v4.0.30319");
				XElement unlocked = config.Root.Elements("location").Single(l => (string)l.Attribute("path") == "Default Web Site" && (string)l.Attribute("overrideMode") == "Allow");
				Assert.NotNull(unlocked.Descendants("anonymousAuthentication").SingleOrDefault());
				Assert.NotNull(unlocked.Descendants("windowsAuthentication").SingleOrDefault());
				// With SQL Server authentication the public services web.config must not
				// impersonate.
				Assert.DoesNotContain("impersonate", WebConfig(Path.Combine("Services", "Public")));

				// a second start: the saved configuration, and Windows authentication with a service account
				configuration.Save();
				// The database count before the rerun shows the second install creates no
				// database.
				int databases = DatabaseTests.Databases().Count;
				PropertyBag bag = DatabaseTests.Bag("http://localhost:80/Pulse/", configuration.PulseDatabaseName);
				bag["SqlServerAuthenticationType"] = SqlHelpers.SqlAuthenticationType.WindowsAuthentication;
				bag["SqlServerDomain"] = "PULSE";
				bag["SqlServerUsername"] = "svc-pulse";
				bag["SqlServerPassword"] = "Svc-Secret1";
				InstallFeedbackServerController second = new InstallFeedbackServerController(new ExecContext(), bag);
				// The second controller is handed a configuration read from the site root after
				// Save, instead of building one from the bag's database choice.
				second.FeedbackServerWebSiteConfiguration = new FeedbackServerWebSiteConfiguration("Default Web Site", "/");

				Assert.True(second.Install());
				Assert.Equal(databases, DatabaseTests.Databases().Count);
				// With Windows authentication the public services impersonate, and anonymous
				// access under Default Web Site/Pulse runs as the domain and user from the bag
				// joined by a backslash.
				Assert.Contains("impersonate=\"true\"", WebConfig(Path.Combine("Services", "Public")));
				XElement anonymous = XDocument.Load(TestHost.IisConfigPath).Root.Elements("location").Single(l => (string)l.Attribute("path") == "Default Web Site/Pulse").Descendants("anonymousAuthentication").Single();
				Assert.Equal(@"PULSE\svc-pulse", (string)anonymous.Attribute("userName"));
			}
			finally
			{
				// configuration is null if Install failed before setting it; Drop skips the null
				// names.
				DatabaseTests.Drop(configuration == null ? null : configuration.DatabaseName, configuration == null ? null : configuration.PulseDatabaseName);
			}
		}

		[Theory]
		[InlineData("site removed")]
		[InlineData("appcmd missing")]
		public void AFailingIisStepRollsBackTheDatabasesAndTheVirtualDirectories(string failure)
		{
			TestHost.ResetWindows();
			// The IIS step is broken either by emptying the sites element or by deleting
			// appcmd.exe from the inetsrv folder under SystemRoot.
			if (failure == "site removed")
				TestHost.ChangeIisConfig(root => root.Element("system.applicationHost").Element("sites").RemoveAll());
			else
				File.Delete(Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "system32", "inetsrv", "appcmd.exe"));
			List<string> before = DatabaseTests.Databases();
			ExecContext context = new ExecContext();

			bool installed = new InstallFeedbackServerController(context, DatabaseTests.Bag("http://localhost:80/Pulse/", null)).Install();

			Assert.False(installed);
			// The same database list as before means databases made ahead of the IIS step were
			// dropped again.
			Assert.Equal(before.OrderBy(d => d), DatabaseTests.Databases().OrderBy(d => d));
			XDocument config = XDocument.Load(TestHost.IisConfigPath);
			// No Pulse application, PulseAppPool entry or web site registry value may remain after
			// the failure.
			Assert.DoesNotContain(config.Root.Descendants("application"), a => ((string)a.Attribute("path")).StartsWith("/Pulse"));
			Assert.DoesNotContain(config.Root.Descendants("add"), p => (string)p.Attribute("name") == "PulseAppPool");
			Assert.Null(Registry.TorbeTraSharedLocalMachine.GetString("PulseServerWebSite", null));
			// Each way of breaking IIS must be reported with its own error text.
			Assert.Contains(context.Messages, m => m.StartsWith(failure == "site removed" ? "Error: Web site does not exist" : "Error: Failed to configure IIS"));
		}

		[Fact]
		public void RabbitMQUninstallRemovesTheServiceItInstalled()
		{
			TestHost.ResetWindows();
			ExecContext context = new ExecContext();
			RabbitMQInstallerController controller = new RabbitMQInstallerController(context);
			controller.Run();

			// The first Uninstall removes the service it installed and returns true; a second one
			// has nothing to remove and returns false.
			Assert.True(controller.Uninstall());
			Assert.False(RabbitMQInstallerController.IsRabbitInstalled(context));
			Assert.False(controller.Uninstall());
			Assert.Contains("RabbitMQ service stop status: True", context.Messages);
		}
	}
}
