using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using TELTATRO.CoreKit;
using Registry = Microsoft.Win32.Registry;
using Xunit;

namespace TELTATRO.InstallFeedbackServerKit.Tests
{
	public class CustomInstallerTests
	{
		const string ErlangKey = @"SOFTWARE\Ericsson\Erlang\5.9.1";

		/// <summary>
		/// The custom action as Windows Installer sets it up, for an install folder (its name holds a space, as under Program
		/// Files) holding the build's Tools, or nothing.
		/// </summary>
		static FeedbackServerCustomInstaller Installer(bool withTools, out string folder, out string log)
		{
			TestHost.ResetWindows();
			Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ericsson", false);
			folder = Path.Combine(Path.GetTempPath(), "Pulse Server " + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			if (withTools)
			{
				foreach (string tool in new[] { @"Erlang/otp_win32_R15B01.exe", @"RabbitMQ/rabbitmq_server-3.0.1/sbin/rabbitmq-service.bat" })
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, "Tools", tool)));
					File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools", tool), Path.Combine(folder, "Tools", tool));
				}
			}
			log = folder + ".log";
			FeedbackServerCustomInstaller installer = new FeedbackServerCustomInstaller();
			installer.Context = new InstallContext();
			installer.Context.Parameters["AssemblyPath"] = Path.Combine(folder, "TELTATRO.InstallFeedbackServerKit.exe");
			installer.Context.Parameters["logfile"] = log;
			return installer;
		}

		[Fact]
		public void CommitInstallsErlangAndLeavesWifToWindowsFeaturesOnWindows81()
		{
			string folder, log;
			FeedbackServerCustomInstaller installer = Installer(true, out folder, out log);

			installer.Commit(new Hashtable());
			installer.Commit(new Hashtable());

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

			InstallException error = Assert.Throws<InstallException>(() => installer.Commit(new Hashtable()));

			Assert.Equal("Error installing Erlang", error.Message);
			Assert.Contains("Erlang path not found: ", File.ReadAllText(log));
		}

		[Fact]
		public void UninstallRemovesTheServicesAndErlangLogsTheRefusedDeactivationAndDeletesTheFolder()
		{
			string folder, log;
			FeedbackServerCustomInstaller installer = Installer(true, out folder, out log);
			installer.Commit(new Hashtable());
			new RabbitMQInstallerController(new ExecContext()).Run();
			Registry.LocalMachine.CreateSubKey(WindowsServiceHelpers.ServicesKey + "PulseFeedbackServer").Close();
			Registry.LocalMachine.CreateSubKey(WindowsServiceHelpers.ServicesKey + "PulseServer").Close();

			installer.Uninstall(new Hashtable());

			string logged = File.ReadAllText(log);
			Assert.False(WindowsServiceHelpers.DoesServiceExist("RabbitMQ"));
			Assert.False(WindowsServiceHelpers.DoesServiceExist("PulseFeedbackServer"));
			Assert.False(WindowsServiceHelpers.DoesServiceExist("PulseServer"));
			Assert.Contains("The licence server refused to release the activation of TorbeTra Pulse", logged);
			Assert.Contains("Uninstall Erlang status: True", logged);
			Assert.Null(Registry.LocalMachine.OpenSubKey(ErlangKey));
			Assert.False(Directory.Exists(folder));
		}

		[Theory]
		[InlineData("6.3", true, "WIF can not be installed by the installer.")]
		[InlineData("6.1", false, "WIF installer not found: ")]
		[InlineData("5.1", false, "WIF can not be installed on this platform")]
		public void WifAndVisualCppFollowTheWindowsVersionAndTheRegistry(string windowsVersion, bool wifResult, string wifLog)
		{
			string folder, log;
			FeedbackServerCustomInstaller installer = Installer(true, out folder, out log);
			string vcRedist = @"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x86";
			Registry.LocalMachine.DeleteSubKeyTree(vcRedist, false);
			bool vcBefore = installer.IsVc2k10Installed();
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(vcRedist))
				key.SetValue("Installed", 1);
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

			Assert.Contains(wifLog, File.ReadAllText(log));
			Assert.False(vcBefore);
			Assert.True(installer.IsVc2k10Installed());
		}
	}
}
