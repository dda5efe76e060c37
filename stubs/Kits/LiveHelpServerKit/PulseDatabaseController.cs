// Stand-in for the maker's TELTATRO.LiveHelpServerKit (PulseDatabaseController and its helpers): only the members this
// project calls, on the Pulse database that PulseDatabaseCreator makes.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using TELTATRO.SqlKit;

namespace TELTATRO.LiveHelpServerKit
{
	public class PulseUser
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string EmailAddress { get; set; }
	}

	/// <summary>
	/// The keys of the Pulse database's settings.
	/// </summary>
	public static class PulseGuids
	{
		public static readonly Guid smPulseUrl = new Guid("6c4a1d0e-2f6b-4a55-9d3e-0b1f7a2c9e01");
		public static readonly Guid smPulseAuthenticationKey = new Guid("6c4a1d0e-2f6b-4a55-9d3e-0b1f7a2c9e02");
		public static readonly Guid smPulseAuthenticationPrivateKey = new Guid("6c4a1d0e-2f6b-4a55-9d3e-0b1f7a2c9e03");
		public static readonly Guid smPulseSmtpServer = new Guid("6c4a1d0e-2f6b-4a55-9d3e-0b1f7a2c9e04");
		public static readonly Guid smPulseSmtpPort = new Guid("6c4a1d0e-2f6b-4a55-9d3e-0b1f7a2c9e05");
		public static readonly Guid smPulseSmtpEnableSsl = new Guid("6c4a1d0e-2f6b-4a55-9d3e-0b1f7a2c9e06");
		public static readonly Guid smPulseSmtpUsername = new Guid("6c4a1d0e-2f6b-4a55-9d3e-0b1f7a2c9e07");
		public static readonly Guid smPulseSmtpPassword = new Guid("6c4a1d0e-2f6b-4a55-9d3e-0b1f7a2c9e08");
		public static readonly Guid smPulseEmailNotificationConfig = new Guid("6c4a1d0e-2f6b-4a55-9d3e-0b1f7a2c9e09");
	}

	public class PulseDatabaseController
	{
		readonly string mServer;
		readonly string mPulseDatabase;
		readonly string mUser;
		readonly string mPassword;

		public PulseDatabaseController(string server, string pulseDatabase, string user, string password)
		{
			mServer = server;
			mPulseDatabase = pulseDatabase;
			mUser = user;
			mPassword = password;
		}

		public PulseDatabaseController(string server, string feedbackDatabase, string pulseDatabase, string user, string password)
			: this(server, pulseDatabase, user, password)
		{
		}

		/// <summary>
		/// A new RSA key pair, as XML: the public key, and the private key that holds both.
		/// </summary>
		public static void GenerateAuthenticationKeys(ref string publicKey, ref string privateKey)
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
			{
				publicKey = rsa.ToXmlString(false);
				privateKey = rsa.ToXmlString(true);
			}
		}

		public void UpdatePulseSetting(Guid setting, string value)
		{
			using (DatabaseWrapper database = Open())
			{
				database.Execute("INSERT INTO \"Settings\" (\"Id\", \"Value\") VALUES (@p0, @p1) ON CONFLICT (\"Id\") DO UPDATE SET \"Value\" = excluded.\"Value\"",
					setting.ToString(), value);
			}
		}

		internal string GetPulseSetting(Guid setting)
		{
			using (DatabaseWrapper database = Open())
			{
				return database.Scalar("SELECT \"Value\" FROM \"Settings\" WHERE \"Id\" = @p0", setting.ToString()) as string;
			}
		}

		public void UpdateLoginPassword(string login, string passwordHash)
		{
			using (DatabaseWrapper database = Open())
			{
				if (database.Execute("UPDATE \"Logins\" SET \"PasswordHash\" = @p1 WHERE \"Name\" = @p0", login, passwordHash) == 0)
				{
					throw new InvalidOperationException("Login not found: " + login);
				}
			}
		}

		public List<PulseUser> GetPulseUsers()
		{
			List<PulseUser> users = new List<PulseUser>();
			using (DatabaseWrapper database = Open())
			{
				foreach (object[] row in database.Query("SELECT \"FirstName\", \"LastName\", \"EmailAddress\" FROM \"Logins\" ORDER BY \"LastName\", \"FirstName\""))
				{
					users.Add(new PulseUser { FirstName = row[0] as string, LastName = row[1] as string, EmailAddress = row[2] as string });
				}
			}
			return users;
		}

		public List<string> GetPulseSystemNames()
		{
			List<string> names = new List<string>();
			using (DatabaseWrapper database = Open())
			{
				foreach (object[] row in database.Query("SELECT \"Name\" FROM \"Communities\" ORDER BY \"Name\""))
				{
					names.Add((string)row[0]);
				}
			}
			return names;
		}

		DatabaseWrapper Open()
		{
			DatabaseWrapper database = new DatabaseWrapper(mServer, mPulseDatabase, mUser, mPassword);
			database.Connect();
			return database;
		}
	}

	public static class PulseEmailController
	{
		/// <summary>
		/// Seals the value with the Pulse database's public authentication key: only the private key reads it back.
		/// </summary>
		public static string Hash(string value, PulseDatabaseController controller)
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.FromXmlString(controller.GetPulseSetting(PulseGuids.smPulseAuthenticationKey));
				return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(value ?? string.Empty), true));
			}
		}
	}

	public static class LiveHelpServerController
	{
		public static void InsertRegistrationEmail(DatabaseWrapper database)
		{
			database.Execute("INSERT INTO \"EmailTemplates\" (\"Name\", \"Subject\", \"Body\") VALUES (@p0, @p1, @p2) ON CONFLICT (\"Name\") DO NOTHING",
				"Registration", "Welcome to TorbeTra Pulse",
				"Hello {FirstName},\r\n\r\nYour TorbeTra Pulse account is ready. Sign in at {PulseUrl} with your email address {EmailAddress}.");
		}
	}

	public static class PasswordUtility
	{
		/// <summary>
		/// A salted PBKDF2 hash: "salt:hash", both Base64.
		/// </summary>
		public static string OneWayEncrypt(string password)
		{
			using (Rfc2898DeriveBytes hash = new Rfc2898DeriveBytes(password, 16, 10000))
			{
				return Convert.ToBase64String(hash.Salt) + ":" + Convert.ToBase64String(hash.GetBytes(32));
			}
		}
	}
}
