// Stand-in for the maker's TELTATRO.LiveHelpServerKit (FeedbackServerWebSiteConfiguration): only the members this project calls.
using TELTATRO.WebServiceKit;

namespace TELTATRO.LiveHelpServerKit
{
	/// <summary>
	/// The Pulse server's settings, kept as appSettings in the web.config of its web site.
	/// </summary>
	public class FeedbackServerWebSiteConfiguration : WebSiteConfiguration
	{
		public FeedbackServerWebSiteConfiguration(string webSite, string virtualPath)
			: base(webSite, virtualPath)
		{
		}

		public string SQLServer
		{
			get { return GetAppSetting("SQLServer"); }
			set { SetAppSetting("SQLServer", value); }
		}

		public string DatabaseName
		{
			get { return GetAppSetting("DatabaseName"); }
			set { SetAppSetting("DatabaseName", value); }
		}

		public string PulseDatabaseName
		{
			get { return GetAppSetting("PulseDatabaseName"); }
			set { SetAppSetting("PulseDatabaseName", value); }
		}

		public string PulseServer
		{
			get { return GetAppSetting("PulseServer"); }
			set { SetAppSetting("PulseServer", value); }
		}

		public string SQLUsername
		{
			get { return GetAppSetting("SQLUsername"); }
			set { SetAppSetting("SQLUsername", value); }
		}

		public string SQLPassword
		{
			get { return GetAppSetting("SQLPassword"); }
			set { SetAppSetting("SQLPassword", value); }
		}

		public string SmtpServer
		{
			get { return GetAppSetting("SmtpServer"); }
			set { SetAppSetting("SmtpServer", value); }
		}

		public string SmtpUserName
		{
			get { return GetAppSetting("SmtpUserName"); }
			set { SetAppSetting("SmtpUserName", value); }
		}

		public string SmtpPassword
		{
			get { return GetAppSetting("SmtpPassword"); }
			set { SetAppSetting("SmtpPassword", value); }
		}

		public string SmtpFromAddress
		{
			get { return GetAppSetting("SmtpFromAddress"); }
			set { SetAppSetting("SmtpFromAddress", value); }
		}
	}
}
