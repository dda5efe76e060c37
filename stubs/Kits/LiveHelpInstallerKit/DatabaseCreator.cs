// Stand-in for the maker's TELTATRO.LiveHelpInstallerKit (DatabaseCreator, PulseDatabaseCreator): only the members this
// project calls. The databases live on the SQL Server stand-in (PostgreSQL behind it).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TELTATRO.CoreKit;
using TELTATRO.LiveHelpServerKit;
using TELTATRO.SqlKit;

namespace TELTATRO.LiveHelpInstallerKit
{
	/// <summary>
	/// The Pulse feedback database and the feedback server service that uses it.
	/// </summary>
	public class DatabaseCreator
	{
		public static string DatabaseNamePrefix = "PulseFeedback";
		const string ServiceName = "PulseFeedbackServer";
		readonly List<string> mDatabaseLogins = new List<string>();

		public DatabaseCreator()
		{
			ExecContext = new ExecContext();
		}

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
			get { return mDatabaseLogins; }
		}

		public static bool IsInstalled(FeedbackServerWebSiteConfiguration configuration)
		{
			if (string.IsNullOrEmpty(configuration.SQLServer) || string.IsNullOrEmpty(configuration.DatabaseName))
			{
				return false;
			}
			try
			{
				using (DatabaseWrapper server = new DatabaseWrapper(configuration.SQLServer, null, configuration.SQLUsername, configuration.SQLPassword))
				{
					server.Connect();
					return Convert.ToInt32(server.Scalar("SELECT count(*) FROM pg_database WHERE datname = @p0", configuration.DatabaseName)) > 0;
				}
			}
			catch (SqlException)
			{
				return false;
			}
		}

		public static void UninstallFeedbackServerService()
		{
			DatabaseSetup.UnregisterService(ServiceName);
		}

		public void Run()
		{
			ExecContext.LogStandard(string.Format("Creating the feedback database {0} on {1}", DatabaseName, ServerName));
			using (DatabaseWrapper server = Open(null))
			{
				DatabaseSetup.CreateDatabase(server, DatabaseName, DatabaseLocation, ExecContext);
			}

			mDatabaseLogins.Clear();
			if (!string.IsNullOrEmpty(Username))
				mDatabaseLogins.Add(Username);
			else if (IisManualAuthentication)
				mDatabaseLogins.Add(IisDomain + "\\" + IisUsername);
			else
				mDatabaseLogins.Add(@"IIS APPPOOL\PulseAppPool");

			using (DatabaseWrapper database = Open(DatabaseName))
			{
				database.Execute(
					"CREATE TABLE IF NOT EXISTS \"EmailTemplates\" (\"Name\" text PRIMARY KEY, \"Subject\" text NOT NULL, \"Body\" text NOT NULL);" +
					"CREATE TABLE IF NOT EXISTS \"Maintenance\" (\"Task\" text PRIMARY KEY, \"Schedule\" text NOT NULL, \"LastRun\" timestamp)");
				DatabaseSetup.GrantAccess(database, DatabaseName, mDatabaseLogins);
			}
			DatabaseSetup.RegisterService(ServiceName, "TorbeTra Pulse Feedback Server", ServerName, DatabaseName, mDatabaseLogins, Username, Password);
		}

		/// <summary>
		/// Schedules the database's nightly clean-up for the feedback server service.
		/// </summary>
		public void SetupMaintenance()
		{
			using (DatabaseWrapper database = Open(DatabaseName))
			{
				database.Execute("INSERT INTO \"Maintenance\" (\"Task\", \"Schedule\") VALUES (@p0, @p1) ON CONFLICT (\"Task\") DO UPDATE SET \"Schedule\" = excluded.\"Schedule\"",
					"PurgeExpiredFeedback", "daily 02:00");
			}
		}

		public void UninstallDatabase()
		{
			ExecContext.LogStandard(string.Format("Removing the feedback database {0}", DatabaseName));
			using (DatabaseWrapper server = Open(null))
			{
				DatabaseSetup.DropDatabase(server, DatabaseName);
			}
			UninstallFeedbackServerService();
		}

		public void Uninstall()
		{
			ExecContext.LogStandard("Removing the feedback server service");
			UninstallFeedbackServerService();
		}

		/// <summary>
		/// Connects with the SQL login set here or, when none is, with the one the feedback server service was registered with.
		/// </summary>
		DatabaseWrapper Open(string database)
		{
			string user = Username;
			string password = Password;
			if (string.IsNullOrEmpty(user))
			{
				user = DatabaseSetup.GetServiceValue(ServiceName, ServerName, "SQLUsername");
				password = DatabaseSetup.GetServiceValue(ServiceName, ServerName, "SQLPassword");
			}
			DatabaseWrapper wrapper = new DatabaseWrapper(ServerName, database, user, password);
			wrapper.Connect();
			return wrapper;
		}
	}

	/// <summary>
	/// The Pulse database (settings, logins, communities) and the Pulse server service that uses it.
	/// </summary>
	public class PulseDatabaseCreator
	{
		public static string DatabaseNamePrefix = "Pulse";
		const string ServiceName = "PulseServer";

		public PulseDatabaseCreator()
		{
			ExecContext = new ExecContext();
		}

		public ExecContext ExecContext { get; set; }
		public string ServerName { get; set; }
		public string DatabaseName { get; set; }
		public string SqlUsername { get; set; }
		public string SqlPassword { get; set; }
		public List<string> FeedbackDatabaseLogins { get; set; }
		public Url DatabaseLocation { get; set; }

		/// <summary>
		/// True when the server's full-text search answers.
		/// </summary>
		public static bool RequireFullText(SqlConnection connection)
		{
			return (bool)new SqlCommand("SELECT to_tsvector('english', 'Pulse communities') @@ to_tsquery('english', 'community')", connection).ExecuteScalar();
		}

		public void Run()
		{
			ExecContext.LogStandard(string.Format("Creating the Pulse database {0} on {1}", DatabaseName, ServerName));
			using (DatabaseWrapper server = new DatabaseWrapper(ServerName, null, SqlUsername, SqlPassword))
			{
				server.Connect();
				DatabaseSetup.CreateDatabase(server, DatabaseName, DatabaseLocation, ExecContext);
			}

			List<string> logins = FeedbackDatabaseLogins ?? new List<string>();
			using (DatabaseWrapper database = new DatabaseWrapper(ServerName, DatabaseName, SqlUsername, SqlPassword))
			{
				database.Connect();
				database.Execute(
					"CREATE TABLE IF NOT EXISTS \"Settings\" (\"Id\" text PRIMARY KEY, \"Value\" text);" +
					"CREATE TABLE IF NOT EXISTS \"Logins\" (\"Name\" text PRIMARY KEY, \"PasswordHash\" text, \"FirstName\" text, \"LastName\" text, \"EmailAddress\" text);" +
					"CREATE TABLE IF NOT EXISTS \"Communities\" (\"Name\" text PRIMARY KEY);" +
					"INSERT INTO \"Logins\" (\"Name\", \"FirstName\", \"LastName\", \"EmailAddress\") VALUES ('PulseAdmin', 'Pulse', 'Administrator', '') ON CONFLICT DO NOTHING");
				DatabaseSetup.GrantAccess(database, DatabaseName, logins);
			}
			DatabaseSetup.RegisterService(ServiceName, "TorbeTra Pulse Server", ServerName, DatabaseName, logins, SqlUsername, SqlPassword);
		}

		public void DropDatabaseIfExists()
		{
			using (DatabaseWrapper server = new DatabaseWrapper(ServerName, null, SqlUsername, SqlPassword))
			{
				server.Connect();
				DatabaseSetup.DropDatabase(server, DatabaseName);
			}
		}

		/// <summary>
		/// Unregisters the Pulse server service; with openDatabase it also opens the database and takes back the access
		/// that Run gave the feedback logins. A server that cannot be reached is logged, not thrown.
		/// </summary>
		public void Uninstall(bool openDatabase)
		{
			ExecContext.LogStandard("Removing the Pulse server service");
			if (openDatabase && !string.IsNullOrEmpty(ServerName) && FeedbackDatabaseLogins != null)
			{
				try
				{
					using (DatabaseWrapper database = new DatabaseWrapper(ServerName, DatabaseName, SqlUsername, SqlPassword))
					{
						database.Connect();
						DatabaseSetup.RevokeAccess(database, DatabaseName, FeedbackDatabaseLogins);
					}
				}
				catch (SqlException ex)
				{
					ExecContext.LogException("Unable to open the Pulse database {0}: {1}", DatabaseName, ex.Message);
				}
			}
			DatabaseSetup.UnregisterService(ServiceName);
		}
	}
}
