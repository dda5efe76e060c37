/*
 * Makes sure ASP.NET MVC 2 and 3 are present. For each version it first looks for
 * System.Web.Mvc.dll in the 32-bit Program Files folder. Otherwise it runs the bundled msi from
 * Tools\Mvc\ under the startup folder quietly through msiexec, and on success it writes a flag to
 * the registry.
 */
using System;
using TELTATRO.CoreKit;

namespace TELTATRO.InstallFeedbackServerKit
{
	public class MvcInstallerController : Controller
	{
		Url mMvcPath;
		public Url MvcPath
		{
			get
			{
				if (mMvcPath == null)
				{
					// Built on first use and then reused.
					mMvcPath = new Url(Url.StartupPath, "Tools\\Mvc\\");
				}
				return mMvcPath;
			}
		}

		public MvcInstallerController(ExecContext context)
			: base(context)
		{
		}

		public bool Run()
		{
			// InstallMvc returns true on every path, so both versions are always attempted and Run
			// returns true.
			return InstallMvc(2) && InstallMvc(3);
		}

		bool InstallMvc(int version)
		{
			if (IsMvcInstalled(version))
			{
				ExecContext.LogStandard(string.Format("MVC {0} found", version));
				return true;
			}

			IUrl mvcExeUrl = MvcPath.AddFile(string.Format("aspnetmvc{0}.msi", version));
			IUrl mvcLogUrl = MvcPath.AddFile(string.Format("mvc{0}.log", version));
			if (mvcExeUrl.DoesFileExist())
			{
				ExecContext.LogStandard(string.Format("Installing MVC {0}", version));
				// /i installs, /q suppresses all UI, and /l*v writes a verbose log. For version 2
				// this runs aspnetmvc2.msi and logs to mvc2.log in the same folder.
				string arguments = string.Format("/i \"{0}\" /q /l*v \"{1}\"", mvcExeUrl.ToFileSystemPath(), mvcLogUrl.ToFileSystemPath());
				bool success = ProcessHelper.RunProcess(ExecContext, new Url("msiexec"), false, arguments);
				ExecContext.LogStandard(string.Format("MVC {0} install status: {1}", version, success));

				// Mark MVC installed
				if (success)
				{
					// The flag is written only after msiexec succeeds. Its value is "True" and its
					// name carries the version, such as PulseInstalledMVC3.
					Registry.TorbeTraSharedLocalMachine.SetAttribute(string.Format("PulseInstalledMVC{0}", version), true.ToString());
				}
			}
			else
			{
				ExecContext.LogStandard(string.Format("MVC {0} installer path not found: {1}", version, mvcExeUrl.ToFileSystemPath()));
			}

			return true;
		}

		public static bool IsMvc2Installed()
		{
			return IsMvcInstalled(2);
		}

		public static bool IsMvc3Installed()
		{
			return IsMvcInstalled(3);
		}

		static bool IsMvcInstalled(int version)
		{
			// On a 64-bit machine the 32-bit Program Files folder is searched.
			Url programFiles = GlobalVariables.Is64BitMachine ? Url.ProgramFilesX86Path : Url.ProgramFilesPath;
			string assembly = string.Format(@"Microsoft ASP.NET\ASP.NET MVC {0}\Assemblies\System.Web.Mvc.dll", version);
			return new Url(programFiles, assembly).DoesFileExist();
		}
	}
}
