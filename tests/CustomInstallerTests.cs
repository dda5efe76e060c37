/*
 * Drives FeedbackServerCustomInstaller through Install, Commit, Rollback and Uninstall as Windows
 * Installer calls them, and checks the outcome in the installer's log file, the registry and the
 * install folder. Installer builds each installer over a new temporary folder, with or without
 * copies of the Erlang and RabbitMQ tools, and sets the AssemblyPath and logfile parameters.
 * InstallAndCommit passes one state dictionary to both calls so Commit sees what Install saved.
 * The WIF step follows the WINDOWS_VERSION variable, which one test sets and restores.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using TELTATRO.CoreKit;
using Registry = Microsoft.Win32.Registry;
using Xunit;

namespace TELTATRO.InstallFeedbackServerKit.Tests
{
	public class CustomInstallerTests
	{
		/// <summary>
		/// The Erlang registry key; after Rollback or Uninstall it must be gone.
		/// </summary>
		const string ErlangKey = @"SOFTWARE\Ericsson\Erlang\5.9.1";

		/// <summary>
		/// The custom action as Windows Installer sets it up, for an install folder (its name holds a space, as under Program
		/// Files) holding the build's Tools, or nothing.
		/// </summary>
		static FeedbackServerCustomInstaller Installer(bool withTools, out string folder, out string log)
		{
			TestHost.ResetWindows();
			// Removing this tree means each test starts with no Erlang registered, whatever an
			// earlier test installed.
			Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ericsson", false);
			// A new Guid gives every call its own folder, and the space in the name exercises
			// paths that need quoting.
			folder = Path.Combine(Path.GetTempPath(), "Pulse Server " + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			if (withTools)
			{
				foreach (string tool in new[] { @"Erlang/otp_win32_R15B01.exe", @"RabbitMQ/rabbitmq_server-3.0.1/sbin/rabbitmq-service.bat" })
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, "Tools", tool)));
					// The tools are copied from the test output folder, so the Tools tree must sit
					// next to the test assembly.
					File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools", tool), Path.Combine(folder, "Tools", tool));
				}
			}
			// The log lies beside the folder, not in it, so it can still be read after Rollback or
			// Uninstall deletes the folder.
			log = folder + ".log";
			FeedbackServerCustomInstaller installer = new FeedbackServerCustomInstaller();
			installer.Context = new InstallContext();
			installer.Context.Parameters["AssemblyPath"] = Path.Combine(folder, "TELTATRO.InstallFeedbackServerKit.exe");
			installer.Context.Parameters["logfile"] = log;
			return installer;
		}

		/// <summary>
		/// Install, then Commit with the state Install saved, as Windows Installer runs an install.
		/// </summary>
		static IDictionary InstallAndCommit(FeedbackServerCustomInstaller installer)
		{
			IDictionary state = new Hashtable();
			installer.Install(state);
			installer.Commit(state);
			return state;
		}

		[Fact]
		public void CommitInstallsErlangAndLeavesWifToWindowsFeaturesOnWindows81()
		{
			string folder, log;
			FeedbackServerCustomInstaller installer = Installer(true, out folder, out log);

			InstallAndCommit(installer);
			// A second install and commit on the same machine must find Erlang already there
			// ("Erlang found") instead of failing.
			InstallAndCommit(installer);

			string logged = File.ReadAllText(log);
			Assert.Contains("Erlang install status: True", logged);
			Assert.Contains("Erlang found", logged);
			Assert.Contains("WIF can not be installed by the installer.", logged);
			Assert.True(File.Exists(Path.Combine(folder, "Tools", "Erlang", "Uninstall.exe")));
		}

		[Fact]
		public void CommitFailsWithoutTheErlangInstaller()
		{
			string folder, log;
			FeedbackServerCustomInstaller installer = Installer(false, out folder, out log);

			// Without Tools, Commit cannot find the Erlang installer and throws, and the log still
			// names the path it looked for.
			InstallException error = Assert.Throws<InstallException>(() => InstallAndCommit(installer));

			Assert.Equal("Error installing Erlang", error.Message);
			Assert.Contains("Erlang path not found: ", File.ReadAllText(log));
		}

		/// <summary>
		/// Both take back what the install and the wizard set up: RabbitMQ, Erlang, the licence and the folder; only
		/// Uninstall also removes the services of both databases.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void RollbackAndUninstallRemoveRabbitMQAndErlangLogTheRefusedDeactivationAndDeleteTheFolder(bool uninstall)
		{
			string folder, log;
			FeedbackServerCustomInstaller installer = Installer(true, out folder, out log);
			IDictionary state = InstallAndCommit(installer);
			// RabbitMQ and the two service keys are added after the install, as the setup wizard
			// would, so the test can see which of them each action removes.
			new RabbitMQInstallerController(new ExecContext()).Run();
			Registry.LocalMachine.CreateSubKey(WindowsServiceHelpers.ServicesKey + "PulseFeedbackServer").Close();
			Registry.LocalMachine.CreateSubKey(WindowsServiceHelpers.ServicesKey + "PulseServer").Close();

			if (uninstall)
				installer.Uninstall(state);
			else
				installer.Rollback(state);

			string logged = File.ReadAllText(log);
			Assert.False(WindowsServiceHelpers.DoesServiceExist("RabbitMQ"));
			// After Rollback both database services must still exist; after Uninstall neither may.
			Assert.Equal(!uninstall, WindowsServiceHelpers.DoesServiceExist("PulseFeedbackServer"));
			Assert.Equal(!uninstall, WindowsServiceHelpers.DoesServiceExist("PulseServer"));
			Assert.Contains("The licence server refused to release the activation of TorbeTra Pulse", logged);
			Assert.Contains("Uninstall Erlang status: True", logged);
			Assert.Null(Registry.LocalMachine.OpenSubKey(ErlangKey));
			Assert.False(Directory.Exists(folder));
		}

		[Theory]
		[InlineData("6.3", true, "WIF can not be installed by the installer.")]
		[InlineData("6.1", false, "WIF installer not found: ")]
		[InlineData("5.1", false, "WIF can not be installed on this platform")]
		public void WifFollowsTheWindowsVersion(string windowsVersion, bool wifResult, string wifLog)
		{
			string folder, log;
			FeedbackServerCustomInstaller installer = Installer(true, out folder, out log);
			// The old value is restored in finally so a failed assertion does not carry the chosen
			// version into later tests.
			string saved = Environment.GetEnvironmentVariable("WINDOWS_VERSION");
			Environment.SetEnvironmentVariable("WINDOWS_VERSION", windowsVersion);
			try
			{
				Assert.Equal(wifResult, installer.InstallWIF());
			}
			finally
			{
				Environment.SetEnvironmentVariable("WINDOWS_VERSION", saved);
			}

			// Version 6.3 expects WIF to be left to Windows features, 6.1 expects a WIF installer
			// in Tools, which holds only Erlang and RabbitMQ here, and 5.1 expects a refusal for
			// the platform.
			Assert.Contains(wifLog, File.ReadAllText(log));
		}
	}
}
