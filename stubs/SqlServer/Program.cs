// Stand-in for Microsoft SQL Server and the SQL Server Browser service. It speaks TDS 7.4 as Mono's
// System.Data.SqlClient needs it and hands every login's work to PostgreSQL: each TDS login opens a
// PostgreSQL connection with the login's user name and password, batches and sp_executesql calls run there,
// and rows, row counts and errors come back as TDS tokens.
// Settings: SQL_SERVER_ADDRESS/SQL_SERVER_PORT (TDS, 127.0.0.1:1433), SQL_BROWSER_ADDRESS/SQL_BROWSER_PORT
// (Browser, 127.0.0.1:1434), SQL_SERVER_HOSTNAME (the host name the Browser hands out: this machine's name),
// SQL_SERVER_INSTANCE (MSSQLSERVER), PGHOST/PGPORT (127.0.0.1:5432).
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
	static class Program
	{
		public static string Setting(string name, string defaultValue)
		{
			return Environment.GetEnvironmentVariable(name) ?? defaultValue;
		}

		static void Main()
		{
			IPAddress address = IPAddress.Parse(Setting("SQL_SERVER_ADDRESS", "127.0.0.1"));
			int port = int.Parse(Setting("SQL_SERVER_PORT", "1433"));
			TcpListener listener = new TcpListener(address, port);
			listener.Start();
			new Thread(() => RunBrowser(port)) { IsBackground = true }.Start();
			Console.WriteLine("SQL Server stand-in listening on {0}:{1}", address, port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => new TdsSession(client).Run()) { IsBackground = true }.Start();
			}
		}

		/// <summary>
		/// Answers SQL Server Browser requests (MC-SQLR): enumeration (CLNT_BCAST_EX, CLNT_UCAST_EX) and one instance (CLNT_UCAST_INST).
		/// </summary>
		static void RunBrowser(int tdsPort)
		{
			IPAddress address = IPAddress.Parse(Setting("SQL_BROWSER_ADDRESS", "127.0.0.1"));
			string instance = Setting("SQL_SERVER_INSTANCE", "MSSQLSERVER");
			using (UdpClient udp = new UdpClient(new IPEndPoint(address, int.Parse(Setting("SQL_BROWSER_PORT", "1434")))))
			{
				while (true)
				{
					IPEndPoint sender = null;
					byte[] request = udp.Receive(ref sender);
					bool enumerate = request.Length > 0 && (request[0] == 0x02 || request[0] == 0x03);
					bool asksForUs = request.Length > 1 && request[0] == 0x04
						&& string.Equals(Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0'), instance, StringComparison.OrdinalIgnoreCase);
					if (enumerate || asksForUs)
					{
						byte[] text = Encoding.ASCII.GetBytes(string.Format("ServerName;{0};InstanceName;{1};IsClustered;No;Version;15.0.2000.5;tcp;{2};;",
							Setting("SQL_SERVER_HOSTNAME", Environment.MachineName), instance, tdsPort));
						byte[] reply = new byte[3 + text.Length];
						reply[0] = 0x05;
						reply[1] = (byte)text.Length;
						reply[2] = (byte)(text.Length >> 8);
						text.CopyTo(reply, 3);
						udp.Send(reply, reply.Length, sender);
					}
				}
			}
		}
	}
}
