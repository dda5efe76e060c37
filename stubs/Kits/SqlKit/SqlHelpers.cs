// Stand-in for the maker's TELTATRO.SqlKit: only the members this project calls.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TELTATRO.CoreKit;

namespace TELTATRO.SqlKit
{
	public class SqlHelpers
	{
		public enum SqlAuthenticationType
		{
			WindowsAuthentication,
			SqlServer,
			Windows = WindowsAuthentication,
			SqlAuthentication = SqlServer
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
			ServerLocation = SqlServerLocation.Remote;
		}
	}

	public class ServerRawSqlWrapper : IDisposable
	{
		public ServerRawSqlWrapper(SqlConnectionStringBuilder builder)
		{
			throw new NotImplementedException();
		}

		public void Connect()
		{
			throw new NotImplementedException();
		}

		public IUrl GetDefaultDataPath()
		{
			throw new NotImplementedException();
		}

		public List<string> GetDatabaseNames()
		{
			throw new NotImplementedException();
		}

		public static bool VerifyLogin(string server, string user, string password)
		{
			throw new NotImplementedException();
		}

		public static List<SqlServerInfo> GetAllSqlServers()
		{
			throw new NotImplementedException();
		}

		public void Dispose()
		{
		}
	}

	public class DatabaseWrapper : IDisposable
	{
		public DatabaseWrapper(string server, string database, string user, string password)
		{
			throw new NotImplementedException();
		}

		public void Connect()
		{
			throw new NotImplementedException();
		}

		public void Dispose()
		{
		}
	}
}
