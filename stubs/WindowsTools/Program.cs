// Stand-in for the Windows-side tools that the installer runs. One program that acts as the tool it was started as:
// RabbitMQ's rabbitmq-service.bat (install, start, stop, remove the RabbitMQ service), IIS's appcmd.exe
// (unlock config), the Erlang R15B01 installer otp_win32_R15B01.exe (/S /D=folder) and its Uninstall.exe (/S). Services live where Windows records them (HKLM\SYSTEM\CurrentControlSet\Services), IIS in
// %SystemRoot%\system32\inetsrv\config\applicationHost.config. Exit code 0 on success.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Win32;

namespace WindowsTools
{
	static class Program
	{
		const string RabbitMQService = @"SYSTEM\CurrentControlSet\Services\RabbitMQ";
		const string RabbitMQErlSrv = @"SOFTWARE\Ericsson\Erlang\ErlSrv\1.1\RabbitMQ";
		const string Erlang = @"SOFTWARE\Ericsson\Erlang\5.9.1";
		static readonly string[] msSections =
		{
			"system.webServer/security/authentication/anonymousAuthentication",
			"system.webServer/security/authentication/windowsAuthentication",
		};

		static int Main(string[] args)
		{
			string name = Path.GetFileName(Assembly.GetEntryAssembly().Location).ToLowerInvariant();
			switch (name)
			{
				case "rabbitmq-service.bat":
					return RabbitMQ(args.Length > 0 ? args[0] : string.Empty);
				case "appcmd.exe":
					return AppCmd(args);
				case "otp_win32_r15b01.exe":
					return InstallErlang(args);
				case "uninstall.exe":
					return UninstallErlang(args);
				default:
					return Fail("Unknown tool: " + name);
			}
		}

		static int RabbitMQ(string verb)
		{
			using (RegistryKey service = Registry.LocalMachine.OpenSubKey(RabbitMQService, true))
			{
				string state = service == null ? null : service.GetValue("State") as string;
				switch (verb)
				{
					case "install":
						if (service != null)
							return Fail("Service RabbitMQ already exists");
						// No service is created: install only writes the key, and its ImagePath is
						// this program.
						using (RegistryKey created = Registry.LocalMachine.CreateSubKey(RabbitMQService))
						{
							created.SetValue("DisplayName", "RabbitMQ");
							created.SetValue("ImagePath", Assembly.GetEntryAssembly().Location);
							created.SetValue("State", "Stopped");
							created.Flush();
						}
						Registry.LocalMachine.CreateSubKey(RabbitMQErlSrv).Close();
						break;
					case "start":
					case "stop":
						string wanted = verb == "start" ? "Running" : "Stopped";
						if (service == null || state == wanted)
							return Fail(string.Format("Service RabbitMQ can not {0}: it is {1}", verb, service == null ? "not installed" : state));
						// Start and stop only set a State value; Windows keeps a service's state
						// in its service manager, not under this key, and nothing runs.
						service.SetValue("State", wanted);
						service.Flush();
						break;
					case "remove":
						if (service == null)
							return Fail("Service RabbitMQ does not exist");
						Registry.LocalMachine.DeleteSubKeyTree(RabbitMQService);
						Registry.LocalMachine.DeleteSubKeyTree(RabbitMQErlSrv, false);
						break;
					default:
						return Fail("Usage: rabbitmq-service.bat install|start|stop|remove");
				}
			}
			Console.WriteLine("RabbitMQ: {0} done", verb);
			return 0;
		}

		/// <summary>
		/// Records Erlang 5.9.1 and its folder where Erlang's installer does, and leaves Uninstall.exe in that folder.
		/// As in every NSIS installer, /D= comes last, unquoted: all that follows it, spaces included, is the folder.
		/// </summary>
		static int InstallErlang(string[] args)
		{
			int at = Array.FindIndex(args, a => a.StartsWith("/D="));
			string folder = at < 0 ? null : string.Join(" ", args.Skip(at)).Substring(3);
			if (!args.Contains("/S") || folder == null)
				return Fail("Usage: otp_win32_R15B01.exe /S /D=folder");
			// Only the folder, Uninstall.exe and the registry value are made; no Erlang files are
			// installed.
			Directory.CreateDirectory(folder);
			File.Copy(Assembly.GetEntryAssembly().Location, Path.Combine(folder, "Uninstall.exe"), true);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Erlang))
			{
				key.SetValue(string.Empty, folder);
				key.Flush();
			}
			Console.WriteLine("Erlang R15B01 installed in {0}", folder);
			return 0;
		}

		static int UninstallErlang(string[] args)
		{
			if (!args.Contains("/S"))
				return Fail("Usage: Uninstall.exe /S");
			if (Registry.LocalMachine.OpenSubKey(Erlang) == null)
				return Fail("Erlang R15B01 is not installed");
			// Only the registry key is removed; the folder and Uninstall.exe stay, unlike Erlang's
			// uninstaller, which deletes its files.
			Registry.LocalMachine.DeleteSubKeyTree(Erlang);
			Console.WriteLine("Erlang R15B01 uninstalled");
			return 0;
		}

		/// <summary>
		/// appcmd unlock config ["site"] /section:name /commit:apphost
		/// </summary>
		static int AppCmd(string[] args)
		{
			if (args.Length < 2 || args[0] != "unlock" || args[1] != "config")
				return Fail("Usage: appcmd unlock config [\"site\"] /section:name /commit:apphost");
			string site = args.Length > 2 && !args[2].StartsWith("/") ? args[2] : null;
			string section = args.Where(a => a.StartsWith("/section:")).Select(a => a.Substring(9)).FirstOrDefault() ?? string.Empty;
			// Only these two sections are known here; appcmd itself unlocks any section.
			string path = msSections.FirstOrDefault(s => string.Equals(s, section, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(s.Substring(s.LastIndexOf('/') + 1), section, StringComparison.OrdinalIgnoreCase));
			if (path == null)
				return Fail(string.Format("ERROR ( message:Unknown config section \"{0}\". )", section));

			string file = Path.Combine(Environment.GetEnvironmentVariable("SystemRoot") ?? string.Empty, "system32", "inetsrv", "config", "applicationHost.config");
			XDocument config = XDocument.Load(file);
			if (site != null && !config.Root.Elements("system.applicationHost").Elements("sites").Elements("site")
				.Any(s => string.Equals((string)s.Attribute("name"), site, StringComparison.OrdinalIgnoreCase)))
				return Fail(string.Format("ERROR ( message:Cannot find SITE object with identifier \"{0}\". )", site));

			XElement location = config.Root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == (site ?? string.Empty) && (string)l.Attribute("overrideMode") == "Allow");
			if (location == null)
			{
				location = new XElement("location", new XAttribute("path", site ?? string.Empty), new XAttribute("overrideMode", "Allow"));
				config.Root.Add(location);
			}
			XElement parent = location;
			foreach (string part in path.Split('/'))
			{
				XElement child = parent.Element(part);
				if (child == null)
				{
					child = new XElement(part);
					parent.Add(child);
				}
				parent = child;
			}
			config.Save(file);
			Console.WriteLine("Unlocked section \"{0}\" at configuration path \"MACHINE/WEBROOT/APPHOST{1}\".", path, site == null ? string.Empty : "/" + site);
			return 0;
		}

		static int Fail(string message)
		{
			Console.Error.WriteLine(message);
			return 1;
		}
	}
}
