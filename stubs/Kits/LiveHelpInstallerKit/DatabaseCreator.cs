// Stand-in for the maker's TELTATRO.LiveHelpInstallerKit: only the members this project calls.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TELTATRO.CoreKit;
using TELTATRO.LiveHelpServerKit;

namespace TELTATRO.LiveHelpInstallerKit
{
	public class DatabaseCreator
	{
		public static string DatabaseNamePrefix = "PulseFeedback";

		public ExecContext ExecContext { get; set; }
		public string ServerName { get; set; }
		public string DatabaseName { get; set; }
		public Url DatabaseLocation { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public bool IisManualAuthentication { get; set; }
		public string IisDomain { get; set; }
		public string IisUsername { get; set; }
		public string IisPassword { get; set; }

		public List<string> DatabaseLogins
		{
			get { throw new NotImplementedException(); }
		}

		public static bool IsInstalled(FeedbackServerWebSiteConfiguration configuration)
		{
			throw new NotImplementedException();
		}

		public static void UninstallFeedbackServerService()
		{
			throw new NotImplementedException();
		}

		public void Run()
		{
			throw new NotImplementedException();
		}

		public void SetupMaintenance()
		{
			throw new NotImplementedException();
		}

		public void UninstallDatabase()
		{
			throw new NotImplementedException();
		}

		public void Uninstall()
		{
			throw new NotImplementedException();
		}
	}

	public class PulseDatabaseCreator
	{
		public static string DatabaseNamePrefix = "Pulse";

		public ExecContext ExecContext { get; set; }
		public string ServerName { get; set; }
		public string DatabaseName { get; set; }
		public string SqlUsername { get; set; }
		public string SqlPassword { get; set; }
		public List<string> FeedbackDatabaseLogins { get; set; }
		public Url DatabaseLocation { get; set; }

		public static bool RequireFullText(SqlConnection connection)
		{
			throw new NotImplementedException();
		}

		public void Run()
		{
			throw new NotImplementedException();
		}

		public void DropDatabaseIfExists()
		{
			throw new NotImplementedException();
		}

		public void Uninstall(bool openDatabase)
		{
			throw new NotImplementedException();
		}
	}
}
