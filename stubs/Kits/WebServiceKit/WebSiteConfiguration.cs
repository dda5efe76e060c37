// Stand-in for the maker's TELTATRO.WebServiceKit (WebSiteConfiguration): only the members this project calls.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TELTATRO.ActiveDirectoryKit;
using TELTATRO.CoreKit;

namespace TELTATRO.WebServiceKit
{
	/// <summary>
	/// The web.config of an IIS application, in the physical folder that IIS maps its path to.
	/// </summary>
	public class WebSiteConfiguration
	{
		readonly Url mFilePath;
		readonly XDocument mDocument;

		public WebSiteConfiguration(string webSite, string path)
		{
			mFilePath = new Url(IisHelpers.GetPhysicalPath(webSite, path), "web.config");
			mDocument = mFilePath.DoesFileExist() ? XDocument.Load(mFilePath.ToFileSystemPath()) : new XDocument(new XElement("configuration"));
		}

		public IUrl FilePath
		{
			get { return mFilePath; }
		}

		public void SetImpersonation(bool impersonate)
		{
			IisHelpers.Section(mDocument.Root, "system.web", "identity").SetAttributeValue("impersonate", impersonate ? "true" : "false");
		}

		public void Save()
		{
			Directory.CreateDirectory(mFilePath.ToFolder().ToFileSystemPath());
			mDocument.Save(mFilePath.ToFileSystemPath());
		}

		protected string GetAppSetting(string key)
		{
			XElement setting = AppSettings.Elements("add").FirstOrDefault(a => (string)a.Attribute("key") == key);
			return setting == null ? null : (string)setting.Attribute("value");
		}

		protected void SetAppSetting(string key, string value)
		{
			AppSettings.Elements("add").Where(a => (string)a.Attribute("key") == key).Remove();
			if (value != null)
			{
				AppSettings.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value)));
			}
		}

		XElement AppSettings
		{
			get { return IisHelpers.Section(mDocument.Root, "appSettings"); }
		}
	}
}
