/*
 * Drives the wizard's SQL page through its controls: it lists the servers, connects with SQL
 * Server authentication to fill the file location, is refused with a wrong password, then moves on
 * with the right one, and the accepted settings land in the wizard's bag.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using TELTATRO.SqlKit;
using Xunit;

namespace TELTATRO.InstallFeedbackServerKit.Tests
{
	public class SqlPageTests
	{
		[Fact]
		public void SqlPageListsServersAndAcceptsSqlServerAuthenticationButNotAWrongPassword()
		{
			TestHost.ResetWindows();
			List<string> messages = new List<string>();
			List<string> servers = new List<string>();
			string location = null;
			bool refused = false;

			using (FeedbackServerSetupWizardDialog wizard = new FeedbackServerSetupWizardDialog())
			{
				// Modal runs the wizard and hands its window to the lambda from the message loop,
				// while Answer closes each message box and keeps its text; an assertion failing
				// inside closes the wizard and is rethrown after Run returns.
				TestHost.Modal(() => wizard.Run(null), TestHost.Answer(messages, form =>
				{
					wizard.SelectPage("Sql");
					ComboBox sqlServers = TestHost.Find<ComboBox>(wizard, "mSqlServers");
					sqlServers.SelectedIndex = 0;
					foreach (object item in sqlServers.Items)
						servers.Add(item.ToString());

					// IndexOf gives -1 when the server is not listed, which leaves the combo with
					// no selection.
					sqlServers.SelectedIndex = servers.IndexOf(TestHost.SqlServer);
					CheckBox manual = TestHost.Find<CheckBox>(wizard, "mManualAuthentication");
					manual.Checked = true;
					TestHost.Find<ComboBox>(wizard, "mAuthentication").SelectedIndex = 1;
					TestHost.Find<TextBox>(wizard, "mUsername").Text = TestHost.SqlUser;
					TestHost.Find<TextBox>(wizard, "mPassword").Text = TestHost.SqlPassword;
					TestHost.Click(wizard, "mConnect");
					location = TestHost.Find<TextBox>(wizard, "mLocation").Text;

					manual.Checked = true;
					TestHost.Find<TextBox>(wizard, "mPassword").Text = "wrong";
					// A wrong password must keep the SQL page showing and raise exactly one
					// message box, as checked below.
					TestHost.Click(wizard, "mNext");
					refused = TestHost.Find<Form>(wizard, "FeedbackServerSetupSqlDialog").Visible;

					TestHost.Find<TextBox>(wizard, "mPassword").Text = TestHost.SqlPassword;
					TestHost.Click(wizard, "mNext");
					Assert.True(TestHost.Find<Form>(wizard, "FeedbackServerSetupDatabaseOptionsDialog").Visible);
					wizard.Close();
				}));

				Assert.True(refused);
				Assert.StartsWith("User verification failed.", Assert.Single(messages));
				Assert.Contains("Login failed for user 'sa'.", messages[0]);
				// The location filled in by Connect must equal the first value of the first row
				// the server returns for this query.
				Assert.Equal((string)TestHost.Sql(null, "SHOW data_directory")[0][0], location);
				Assert.Equal(TestHost.SqlServer, wizard.AcceptPropertyBag["SqlServerName"]);
				Assert.Equal(location, wizard.AcceptPropertyBag["SqlServerFileLocation"]);
				Assert.Equal(SqlHelpers.SqlAuthenticationType.SqlServer, wizard.AcceptPropertyBag["SqlServerAuthenticationType"]);
				Assert.Equal(TestHost.SqlUser, wizard.AcceptPropertyBag["SqlServerUsername"]);
				Assert.Equal(true, wizard.AcceptPropertyBag["SqlManualAuthentication"]);
				Assert.Equal(SqlServerLocation.Local, ((SqlServerInfo)wizard.AcceptPropertyBag["SqlServerInfo"]).ServerLocation);
			}
		}
	}
}
