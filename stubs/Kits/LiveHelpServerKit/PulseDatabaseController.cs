// Stand-in for the maker's TELTATRO.LiveHelpServerKit (PulseDatabaseController and its helpers): only the members this project calls.
using System;
using System.Collections.Generic;
using TELTATRO.SqlKit;

namespace TELTATRO.LiveHelpServerKit
{
	public class PulseUser
	{
		public string FirstName
		{
			get;
			set;
		}

		public string LastName
		{
			get;
			set;
		}

		public string EmailAddress
		{
			get;
			set;
		}
	}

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
		public PulseDatabaseController(string server, string pulseDatabase, string user, string password)
		{
			throw new NotImplementedException();
		}

		public PulseDatabaseController(string server, string feedbackDatabase, string pulseDatabase, string user, string password)
		{
			throw new NotImplementedException();
		}

		public static void GenerateAuthenticationKeys(ref string publicKey, ref string privateKey)
		{
			throw new NotImplementedException();
		}

		public void UpdatePulseSetting(Guid setting, string value)
		{
			throw new NotImplementedException();
		}

		public void UpdateLoginPassword(string login, string passwordHash)
		{
			throw new NotImplementedException();
		}

		public List<PulseUser> GetPulseUsers()
		{
			throw new NotImplementedException();
		}

		public List<string> GetPulseSystemNames()
		{
			throw new NotImplementedException();
		}
	}

	public static class PulseEmailController
	{
		public static string Hash(string value, PulseDatabaseController controller)
		{
			throw new NotImplementedException();
		}
	}

	public static class LiveHelpServerController
	{
		public static void InsertRegistrationEmail(DatabaseWrapper database)
		{
			throw new NotImplementedException();
		}
	}

	public static class PasswordUtility
	{
		public static string OneWayEncrypt(string password)
		{
			throw new NotImplementedException();
		}
	}
}
