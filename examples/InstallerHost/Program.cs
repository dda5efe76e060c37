// The host's part of the Pulse MSI's custom action, as Windows Installer plays it, and no more: it loads the
// installer class from the install folder, sets Context with /AssemblyPath=<install folder>\TELTATRO.InstallFeedbackServerKit.exe
// and the log file <install folder>.log, and calls Install then Commit, or Rollback, or Uninstall.
// Mono's InstallContext parses no command line, so the parameters are set one by one.
// Usage: InstallerHost.exe install|rollback|uninstall <install folder>
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstallerHost
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 2 || !new[] { "install", "rollback", "uninstall" }.Contains(args[0]))
			{
				Console.Error.WriteLine("Usage: InstallerHost.exe install|rollback|uninstall <install folder>");
				return 2;
			}
			string assemblyPath = Path.Combine(Path.GetFullPath(args[1]), "TELTATRO.InstallFeedbackServerKit.exe");
			Type installerType = Assembly.LoadFrom(assemblyPath).GetTypes()
				.Single(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller));
			Installer installer = (Installer)Activator.CreateInstance(installerType);
			installer.Context = new InstallContext();
			installer.Context.Parameters["AssemblyPath"] = assemblyPath;
			installer.Context.Parameters["logfile"] = Path.GetFullPath(args[1]).TrimEnd(Path.DirectorySeparatorChar) + ".log";

			IDictionary state = new Hashtable();
			try
			{
				if (args[0] == "install")
				{
					installer.Install(state);
					installer.Commit(state);
				}
				else if (args[0] == "rollback")
					installer.Rollback(state);
				else
					installer.Uninstall(state);
			}
			catch (InstallException ex)
			{
				Console.Error.WriteLine("{0} failed: {1}", args[0], ex.Message);
				return 1;
			}
			Console.WriteLine("{0} done", args[0]);
			return 0;
		}
	}
}
