// Stand-in for the maker's TELTATRO.SqlKit: only the members this project calls, over System.Data.SqlClient.
// Behind the SQL Server stand-in is PostgreSQL, so the SQL sent here is PostgreSQL's.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Text;
using TELTATRO.CoreKit;

namespace TELTATRO.SqlKit
{
	public class SqlHelpers
	{
		public enum SqlAuthenticationType
		{
			WindowsAuthentication,
			SqlServer
		}
	}

	public enum SqlServerLocation
	{
		Local,
		Remote
	}

	public struct SqlServerInfo
	{
		public string ServerName;
		public SqlServerLocation ServerLocation;

		public SqlServerInfo(string serverName)
		{
			ServerName = serverName;
			ServerLocation = NamesThisMachine(serverName) ? SqlServerLocation.Local : SqlServerLocation.Remote;
		}

		static bool NamesThisMachine(string serverName)
		{
			string host = serverName.Split('\\', ',')[0].Trim();
			if (host.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
			{
				host = host.Substring(4);
			}
			IPAddress address;
			return host == "." || string.Equals(host, "(local)", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
				|| (IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address));
		}
	}

	/// <summary>
	/// A connection to a SQL Server as a whole (its default database).
	/// </summary>
	public class ServerRawSqlWrapper : IDisposable
	{
		readonly SqlConnectionStringBuilder mBuilder;
		SqlConnection mConnection;

		public ServerRawSqlWrapper(SqlConnectionStringBuilder builder)
		{
			mBuilder = builder;
		}

		public void Connect()
		{
			mConnection = new SqlConnection(mBuilder.ToString());
			mConnection.Open();
		}

		public IUrl GetDefaultDataPath()
		{
			return new Url((string)new SqlCommand("SHOW data_directory", mConnection).ExecuteScalar());
		}

		public List<string> GetDatabaseNames()
		{
			List<string> names = new List<string>();
			using (SqlDataReader reader = new SqlCommand("SELECT datname FROM pg_database WHERE NOT datistemplate ORDER BY datname", mConnection).ExecuteReader())
			{
				while (reader.Read())
				{
					names.Add(reader.GetString(0));
				}
			}
			return names;
		}

		/// <summary>
		/// True when the login may administer the server (create databases and logins); a refused login throws.
		/// </summary>
		public static bool VerifyLogin(string server, string user, string password)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = server;
			builder.UserID = user;
			builder.Password = password;
			builder.Pooling = false;
			using (SqlConnection connection = new SqlConnection(builder.ToString()))
			{
				connection.Open();
				return (bool)new SqlCommand("SELECT rolsuper FROM pg_roles WHERE rolname = current_user", connection).ExecuteScalar();
			}
		}

		/// <summary>
		/// Asks the SQL Server Browser services at SQL_BROWSER_ADDRESS (a broadcast on a real network) for their instances.
		/// </summary>
		public static List<SqlServerInfo> GetAllSqlServers()
		{
			List<SqlServerInfo> servers = new List<SqlServerInfo>();
			IPAddress address = IPAddress.Parse(Environment.GetEnvironmentVariable("SQL_BROWSER_ADDRESS") ?? "255.255.255.255");
			int port = int.Parse(Environment.GetEnvironmentVariable("SQL_BROWSER_PORT") ?? "1434");
			using (UdpClient udp = new UdpClient())
			{
				udp.EnableBroadcast = true;
				udp.Client.ReceiveTimeout = 2000;
				udp.Send(new byte[] { 0x03 }, 1, new IPEndPoint(address, port));
				try
				{
					while (true)
					{
						IPEndPoint sender = null;
						byte[] reply = udp.Receive(ref sender);
						if (reply.Length > 3 && reply[0] == 0x05)
						{
							AddInstances(servers, Encoding.ASCII.GetString(reply, 3, reply.Length - 3));
						}
						udp.Client.ReceiveTimeout = 300;
					}
				}
				catch (SocketException)
				{
					// no more answers
				}
			}
			return servers;
		}

		static void AddInstances(List<SqlServerInfo> servers, string reply)
		{
			foreach (string instance in reply.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = instance.Split(';');
				Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i + 1 < parts.Length; i += 2)
				{
					values[parts[i]] = parts[i + 1];
				}
				string name = values["InstanceName"] == "MSSQLSERVER" ? values["ServerName"] : values["ServerName"] + "\\" + values["InstanceName"];
				servers.Add(new SqlServerInfo(name));
			}
		}

		public void Dispose()
		{
			if (mConnection != null)
			{
				mConnection.Dispose();
			}
		}
	}

	/// <summary>
	/// A connection to one database; Windows authentication when no user is given.
	/// </summary>
	public class DatabaseWrapper : IDisposable
	{
		readonly SqlConnectionStringBuilder mBuilder = new SqlConnectionStringBuilder();
		SqlConnection mConnection;

		public DatabaseWrapper(string server, string database, string user, string password)
		{
			mBuilder.DataSource = server;
			if (!string.IsNullOrEmpty(database))
			{
				mBuilder.InitialCatalog = database;
			}
			if (string.IsNullOrEmpty(user))
			{
				mBuilder.IntegratedSecurity = true;
			}
			else
			{
				mBuilder.UserID = user;
				mBuilder.Password = password;
			}
			mBuilder.Pooling = false;
		}

		public void Connect()
		{
			mConnection = new SqlConnection(mBuilder.ToString());
			mConnection.Open();
		}

		/// <summary>
		/// Runs the statement with the values as parameters @p0, @p1, ...; returns the rows it touched.
		/// </summary>
		internal int Execute(string sql, params object[] values)
		{
			using (SqlCommand command = Command(sql, values))
			{
				return command.ExecuteNonQuery();
			}
		}

		internal object Scalar(string sql, params object[] values)
		{
			using (SqlCommand command = Command(sql, values))
			{
				return command.ExecuteScalar();
			}
		}

		internal List<object[]> Query(string sql, params object[] values)
		{
			List<object[]> rows = new List<object[]>();
			using (SqlCommand command = Command(sql, values))
			using (SqlDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					object[] row = new object[reader.FieldCount];
					reader.GetValues(row);
					rows.Add(row);
				}
			}
			return rows;
		}

		SqlCommand Command(string sql, object[] values)
		{
			SqlCommand command = new SqlCommand(sql, mConnection);
			for (int i = 0; i < values.Length; i++)
			{
				command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
			}
			return command;
		}

		public void Dispose()
		{
			if (mConnection != null)
			{
				mConnection.Dispose();
			}
		}
	}
}
