// Stand-in for the maker's TELTATRO.ActiveDirectoryKit (IisHelpers): only the members this project calls.
// IIS here is %SystemRoot%\system32\inetsrv\config\applicationHost.config, read and written as IIS does;
// what Windows records elsewhere (IIS version, IIS 6 metabase compatibility) stands in its <windowsFeatures> element.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TELTATRO.CoreKit;

namespace TELTATRO.ActiveDirectoryKit
{
	public class IisHelpers
	{
		public enum WebServiceExtension
		{
			ASPNET
		}

		public enum NETFrameworkVersion
		{
			Version4
		}

		public enum IdentityType
		{
			ApplicationPoolIdentity
		}

		public enum AppPoolMode
		{
			Classic,
			Integrated
		}

		const string AspNet4Group = "ASP.NET v4.0.30319";
		const string AspNet4Isapi = @"%windir%\Microsoft.NET\Framework\v4.0.30319\aspnet_isapi.dll";

		#region Installation

		public static bool IsIISInstalled()
		{
			return TryGetIISVersion().Major > 0;
		}

		public static Version TryGetIISVersion()
		{
			XDocument config = Load();
			XElement features = config == null ? null : config.Root.Element("windowsFeatures");
			Version version;
			if (features == null || !Version.TryParse((string)features.Attribute("iisVersion"), out version))
			{
				return new Version(0, 0);
			}
			return version;
		}

		public static bool IsIIS6CompatibilityInstalled()
		{
			XDocument config = Load();
			XElement features = config == null ? null : config.Root.Element("windowsFeatures");
			return features != null && (bool?)features.Attribute("iis6MetabaseCompatibility") == true;
		}

		public static void RegisterAspNet(NETFrameworkVersion version, string arguments)
		{
			Change(delegate(XDocument config)
			{
				XElement restrictions = Section(config.Root, "system.webServer", "security", "isapiCgiRestriction");
				if (!restrictions.Elements("add").Any(a => (string)a.Attribute("groupId") == AspNet4Group))
				{
					restrictions.Add(new XElement("add", new XAttribute("path", AspNet4Isapi), new XAttribute("allowed", "true"),
						new XAttribute("groupId", AspNet4Group), new XAttribute("description", AspNet4Group)));
				}
			});
		}

		public static void EnableWebServiceExtension(WebServiceExtension extension)
		{
			Change(delegate(XDocument config)
			{
				foreach (XElement add in Section(config.Root, "system.webServer", "security", "isapiCgiRestriction").Elements("add"))
				{
					if (((string)add.Attribute("groupId") ?? string.Empty).StartsWith("ASP.NET"))
					{
						add.SetAttributeValue("allowed", "true");
					}
				}
			});
		}

		#endregion

		#region Web Sites

		public static List<string> GetWebSites()
		{
			XDocument config = Load();
			return config == null ? new List<string>() : Sites(config).Select(s => (string)s.Attribute("name")).ToList();
		}

		public static bool DoesWebSiteExist(string webSite)
		{
			XDocument config = Load();
			return config != null && FindSite(config, webSite) != null;
		}

		public static List<string> GetWebSiteBindings(string webSite)
		{
			List<string> result = new List<string>();
			XDocument config = Load();
			XElement site = config == null ? null : FindSite(config, webSite);
			if (site != null)
			{
				foreach (XElement binding in site.Elements("bindings").Elements("binding"))
				{
					string[] information = ((string)binding.Attribute("bindingInformation")).Split(':');
					string host = information[2].Length > 0 ? information[2] : information[0] == "*" ? Environment.MachineName.ToLowerInvariant() : information[0];
					result.Add(string.Format("{0}://{1}:{2}/", binding.Attribute("protocol").Value, host, information[1]));
				}
			}
			return result;
		}

		public static string GetWebsiteUrl(string webSite)
		{
			List<string> bindings = GetWebSiteBindings(webSite);
			return bindings.Count == 0 ? string.Empty : bindings[0].TrimEnd('/');
		}

		#endregion

		#region Virtual Directories

		public static bool DoesVirtualDirectoryExist(string webSite, string name, string webPath)
		{
			XDocument config = Load();
			XElement site = config == null ? null : FindSite(config, webSite);
			return site != null && VirtualDirectories(site).Any(v => SamePath(VirtualPath(v), FullPath(name, webPath)));
		}

		public static void CreateVirtualDirectory(string webSite, string name, string physicalPath, bool isApplication, string webPath = null)
		{
			string path = FullPath(name, webPath);
			Change(delegate(XDocument config)
			{
				XElement site = RequireSite(config, webSite);
				XElement directory = new XElement("virtualDirectory", new XAttribute("physicalPath", physicalPath));
				if (isApplication)
				{
					directory.SetAttributeValue("path", "/");
					site.Elements("application").Last().AddAfterSelf(new XElement("application", new XAttribute("path", path), directory));
				}
				else
				{
					XElement parent = ParentApplication(site, path);
					directory.SetAttributeValue("path", path.Substring(((string)parent.Attribute("path")).TrimEnd('/').Length));
					parent.Add(directory);
				}
			});
		}

		public static void DeleteVirtualDirectory(string webSite, string name, string webPath = null)
		{
			string path = FullPath(name, webPath);
			Change(delegate(XDocument config)
			{
				XElement site = FindSite(config, webSite);
				if (site == null)
				{
					return;
				}
				site.Elements("application").Where(a => IsSameOrBelow((string)a.Attribute("path"), path)).Remove();
				VirtualDirectories(site).Where(v => IsSameOrBelow(VirtualPath(v), path)).Remove();
			});
		}

		public static void InstallScriptMaps(string webSite, string name, string webPath)
		{
			Change(delegate(XDocument config)
			{
				XElement handlers = Section(Location(config, webSite, name, webPath), "system.webServer", "handlers");
				foreach (string extension in new[] { "svc", "aspx" })
				{
					string handlerName = extension + "-ISAPI-4.0";
					if (!handlers.Elements("add").Any(a => (string)a.Attribute("name") == handlerName))
					{
						handlers.Add(new XElement("add", new XAttribute("name", handlerName), new XAttribute("path", "*." + extension),
							new XAttribute("verb", "*"), new XAttribute("modules", "IsapiModule"), new XAttribute("scriptProcessor", AspNet4Isapi)));
					}
				}
			});
		}

		public static void SetAnonymousAuthentication(string webSite, string name, bool enabled, string webPath)
		{
			Change(delegate(XDocument config)
			{
				AnonymousAuthentication(config, webSite, name, webPath).SetAttributeValue("enabled", enabled ? "true" : "false");
			});
		}

		public static void SetAnonymousUserIdentity(string webSite, string name, string user, string password, string webPath)
		{
			Change(delegate(XDocument config)
			{
				XElement anonymous = AnonymousAuthentication(config, webSite, name, webPath);
				anonymous.SetAttributeValue("userName", user);
				anonymous.SetAttributeValue("password", password);
			});
		}

		#endregion

		#region Application Pools

		public static void AcquireAppPool(string appPool, AppPoolMode mode, List<Tuple<string, object>> properties)
		{
			Change(delegate(XDocument config)
			{
				XElement pools = Section(config.Root, "system.applicationHost", "applicationPools");
				XElement pool = FindAppPool(config, appPool);
				if (pool == null)
				{
					pool = new XElement("add", new XAttribute("name", appPool), new XAttribute("managedPipelineMode", mode.ToString()));
					pools.Add(pool);
				}
				foreach (Tuple<string, object> property in properties ?? new List<Tuple<string, object>>())
				{
					string value = property.Item2 is bool ? property.Item2.ToString().ToLowerInvariant() : property.Item2.ToString();
					if (property.Item1 == "AppPoolIdentityType")
					{
						Section(pool, "processModel").SetAttributeValue("identityType", value);
					}
					else
					{
						pool.SetAttributeValue(char.ToLowerInvariant(property.Item1[0]) + property.Item1.Substring(1), value);
					}
				}
			});
		}

		public static void AssignAppPool(string webSite, string name, string appPool, string webPath)
		{
			string path = FullPath(name, webPath);
			Change(delegate(XDocument config)
			{
				XElement application = RequireSite(config, webSite).Elements("application").FirstOrDefault(a => SamePath((string)a.Attribute("path"), path));
				if (application == null)
				{
					throw new InvalidOperationException("Application does not exist: " + webSite + path);
				}
				application.SetAttributeValue("applicationPool", appPool);
			});
		}

		public static void DeleteAppPool(string appPool)
		{
			Change(delegate(XDocument config)
			{
				XElement pool = FindAppPool(config, appPool);
				if (pool != null)
				{
					pool.Remove();
				}
			});
		}

		#endregion

		#region Helpers

		/// <summary>
		/// The physical folder behind a path of a web site, as its applications and virtual directories map it.
		/// </summary>
		internal static string GetPhysicalPath(string webSite, string path)
		{
			XDocument config = Load();
			XElement site = config == null ? null : RequireSite(config, webSite);
			string webPath = "/" + path.Replace('\\', '/').Trim('/');
			XElement directory = VirtualDirectories(site).Where(v => IsSameOrBelow(webPath, VirtualPath(v)))
				.OrderByDescending(v => VirtualPath(v).Length).First();
			string rest = webPath.Substring(VirtualPath(directory).TrimEnd('/').Length);
			return new Url(Environment.ExpandEnvironmentVariables((string)directory.Attribute("physicalPath")), rest).ToFileSystemPath();
		}

		static string ConfigPath
		{
			get { return new Url(Environment.GetEnvironmentVariable("SystemRoot") ?? string.Empty, @"system32\inetsrv\config\applicationHost.config").ToFileSystemPath(); }
		}

		static XDocument Load()
		{
			return File.Exists(ConfigPath) ? XDocument.Load(ConfigPath) : null;
		}

		static void Change(Action<XDocument> change)
		{
			XDocument config = Load();
			if (config == null)
			{
				throw new InvalidOperationException("IIS is not installed.");
			}
			change(config);
			config.Save(ConfigPath);
		}

		static IEnumerable<XElement> Sites(XDocument config)
		{
			return config.Root.Elements("system.applicationHost").Elements("sites").Elements("site");
		}

		static XElement FindSite(XDocument config, string webSite)
		{
			return Sites(config).FirstOrDefault(s => string.Equals((string)s.Attribute("name"), webSite, StringComparison.OrdinalIgnoreCase));
		}

		static XElement RequireSite(XDocument config, string webSite)
		{
			XElement site = FindSite(config, webSite);
			if (site == null)
			{
				throw new InvalidOperationException("Web site does not exist: " + webSite);
			}
			return site;
		}

		static XElement FindAppPool(XDocument config, string appPool)
		{
			return config.Root.Elements("system.applicationHost").Elements("applicationPools").Elements("add")
				.FirstOrDefault(p => string.Equals((string)p.Attribute("name"), appPool, StringComparison.OrdinalIgnoreCase));
		}

		static IEnumerable<XElement> VirtualDirectories(XElement site)
		{
			return site.Elements("application").Elements("virtualDirectory");
		}

		/// <summary>
		/// The path of a virtual directory within its web site: its application's path and its own.
		/// </summary>
		static string VirtualPath(XElement directory)
		{
			string application = ((string)directory.Parent.Attribute("path")).TrimEnd('/');
			string path = (string)directory.Attribute("path");
			return path == "/" ? (application.Length == 0 ? "/" : application) : application + path;
		}

		static XElement ParentApplication(XElement site, string path)
		{
			return site.Elements("application").Where(a => IsSameOrBelow(path, (string)a.Attribute("path")))
				.OrderByDescending(a => ((string)a.Attribute("path")).Length).First();
		}

		static string FullPath(string name, string webPath)
		{
			string parent = webPath == null ? string.Empty : "/" + webPath.Replace('\\', '/').Trim('/');
			return parent + "/" + name;
		}

		static bool SamePath(string a, string b)
		{
			return string.Equals(a.TrimEnd('/'), b.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
		}

		static bool IsSameOrBelow(string path, string parent)
		{
			string folder = parent.TrimEnd('/') + "/";
			return SamePath(path, parent) || path.StartsWith(folder, StringComparison.OrdinalIgnoreCase);
		}

		static XElement Location(XDocument config, string webSite, string name, string webPath)
		{
			string path = RequireSite(config, webSite).Attribute("name").Value + FullPath(name, webPath);
			XElement location = config.Root.Elements("location").FirstOrDefault(l => SamePath((string)l.Attribute("path"), path));
			if (location == null)
			{
				location = new XElement("location", new XAttribute("path", path));
				config.Root.Add(location);
			}
			return location;
		}

		static XElement AnonymousAuthentication(XDocument config, string webSite, string name, string webPath)
		{
			return Section(Location(config, webSite, name, webPath), "system.webServer", "security", "authentication", "anonymousAuthentication");
		}

		/// <summary>
		/// The element at the end of the path of names below the parent, made where missing.
		/// </summary>
		internal static XElement Section(XElement parent, params string[] names)
		{
			foreach (string name in names)
			{
				XElement child = parent.Element(name);
				if (child == null)
				{
					child = new XElement(name);
					parent.Add(child);
				}
				parent = child;
			}
			return parent;
		}

		#endregion
	}
}
