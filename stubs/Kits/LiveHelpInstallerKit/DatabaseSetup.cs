// Stand-in for the maker's TELTATRO.LiveHelpInstallerKit: what both database creators do on the server and in the registry.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using TELTATRO.CoreKit;
using TELTATRO.SqlKit;

namespace TELTATRO.LiveHelpInstallerKit
{
	static class DatabaseSetup
	{
		/// <summary>
		/// Creates the database unless it is there: when the location is not the server's data folder, in a tablespace of
		/// its own in a folder named after it inside the location, which belongs to the server's account as the data folder does.
		/// </summary>
		public static void CreateDatabase(DatabaseWrapper server, string name, Url location, ExecContext context)
		{
			if (Convert.ToInt32(server.Scalar("SELECT count(*) FROM pg_database WHERE datname = @p0", name)) > 0)
			{
				context.LogStandard(string.Format("Database {0} found", name));
				return;
			}
			string dataPath = (string)server.Scalar("SHOW data_directory");
			string tablespace = string.Empty;
			if (location != null && location.NormalizedFolderPath != new Url(dataPath).NormalizedFolderPath)
			{
				string folder = location.AddFolder(name).ToFileSystemPath();
				Directory.CreateDirectory(folder);
				ProcessHelper.RunProcess(context, new Url("/bin/chown"), true, string.Format("--reference=\"{0}\" \"{1}\"", dataPath, folder));
				server.Execute(string.Format("CREATE TABLESPACE {0} LOCATION {1}", Quote(name), Literal(folder)));
				tablespace = " TABLESPACE " + Quote(name);
			}
			server.Execute("CREATE DATABASE " + Quote(name) + tablespace);
			context.LogStandard(string.Format("Database {0} created", name));
		}

		/// <summary>
		/// Drops the database, and its tablespace and folder when it has them.
		/// </summary>
		public static void DropDatabase(DatabaseWrapper server, string name)
		{
			string folder = server.Scalar("SELECT pg_tablespace_location(oid) FROM pg_tablespace WHERE spcname = @p0", name) as string;
			server.Execute(string.Format("DROP DATABASE IF EXISTS {0} WITH (FORCE)", Quote(name)));
			server.Execute(string.Format("DROP TABLESPACE IF EXISTS {0}", Quote(name)));
			if (folder != null)
			{
				Directory.Delete(folder);
			}
		}

		/// <summary>
		/// Lets each login connect to the database and use its tables; a login that is not known yet is created.
		/// </summary>
		public static void GrantAccess(DatabaseWrapper database, string name, IEnumerable<string> logins)
		{
			foreach (string login in logins)
			{
				if (Convert.ToInt32(database.Scalar("SELECT count(*) FROM pg_roles WHERE rolname = @p0", login)) == 0)
				{
					database.Execute("CREATE ROLE " + Quote(login));
				}
				database.Execute(string.Format("GRANT CONNECT ON DATABASE {0} TO {1}; GRANT ALL ON ALL TABLES IN SCHEMA public TO {1}", Quote(name), Quote(login)));
			}
		}

		public static void RevokeAccess(DatabaseWrapper database, string name, IEnumerable<string> logins)
		{
			foreach (string login in logins)
			{
				database.Execute(string.Format("REVOKE ALL ON ALL TABLES IN SCHEMA public FROM {1}; REVOKE CONNECT ON DATABASE {0} FROM {1}", Quote(name), Quote(login)));
			}
		}

		/// <summary>
		/// Records the Windows service that serves the database, where Windows keeps its services, with the SQL login
		/// it connects with (none: its Windows account).
		/// </summary>
		public static void RegisterService(string service, string displayName, string server, string database, List<string> logins, string user, string password)
		{
			using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(WindowsServiceHelpers.ServicesKey + service))
			{
				key.SetValue("DisplayName", displayName);
				key.SetValue("ImagePath", new Url(Url.StartupPath, @"Pulse\svc\" + service + ".exe").ToFileSystemPath());
				key.SetValue("SQLServer", server);
				key.SetValue("Database", database);
				key.SetValue("Logins", logins.ToArray());
				key.SetValue("SQLUsername", user ?? string.Empty);
				key.SetValue("SQLPassword", password ?? string.Empty);
			}
		}

		/// <summary>
		/// The value that the service's record holds for the server, or null.
		/// </summary>
		public static string GetServiceValue(string service, string server, string name)
		{
			using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(WindowsServiceHelpers.ServicesKey + service))
			{
				return key != null && string.Equals(key.GetValue("SQLServer") as string, server, StringComparison.OrdinalIgnoreCase) ? key.GetValue(name) as string : null;
			}
		}

		public static void UnregisterService(string service)
		{
			Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(WindowsServiceHelpers.ServicesKey + service, false);
		}

		public static string Quote(string identifier)
		{
			return "\"" + identifier.Replace("\"", "\"\"") + "\"";
		}

		static string Literal(string text)
		{
			return "'" + text.Replace("'", "''") + "'";
		}
	}
}
