/*
 * Installs and removes the prerequisites that a server setup bundles under a Tools folder next to
 * the installer assembly: Erlang, Windows Identity Foundation, the Visual C++ 2010 runtime,
 * ASP.NET MVC 2 and 3, and a RabbitMQ service. Each component follows the same pattern: a
 * detection check, then a bundled installer run through ProcessHelper, with the outcome logged.
 * The installer framework drives the class. DoInstall only sets the shared Application, DoCommit
 * runs RunInstallScript (Erlang, then WIF), and DoUninstall removes the databases before the
 * programs. DoRollback runs the same program removal. Every tool path is resolved lazily from
 * InstallDirectory, which in turn comes from the installer Context.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using TELTATRO.ActiveDirectoryKit;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LicensingKit;
using TELTATRO.LiveHelpInstallerKit;
using TELTATRO.LiveHelpServerKit;
using TELTATRO.SqlKit;
using TELTATRO.WebServiceKit;
using System.ComponentModel;
using System.Configuration.Install;

namespace TELTATRO.InstallFeedbackServerKit
{
    using CustomInstallerKit;

    /// <summary>
    /// The installer framework discovers this class through RunInstaller(true) when the assembly is
    /// run as an installer.
    /// </summary>
    [RunInstaller(true)]
    public class FeedbackServerCustomInstaller : CustomInstaller
    {
        // WIF paths
        private Url mWIFPath;
        public Url WIFPath
        {
            get
            {
                // The path is built once and cached, so InstallDirectory must already be
                // resolvable on the first access.
                if (mWIFPath == null)
                {
                    mWIFPath = new Url(InstallDirectory, @"Tools\Windows Identity Foundation\");
                }
                return mWIFPath;
            }
        }
        /// <summary>
        /// Returns true when WIF is already present or cannot be installed from here (Windows 8 and
        /// later), and false when no package suits the platform or the package file is missing.
        /// Otherwise it returns the result of running wusa.exe.
        /// </summary>
        public bool InstallWIF()
        {
            if (IsWIFInstalled())
            {
                Log("WIF is already installed");
                return true;
            }

            // Checked before the Windows 7 test because a Windows 8 machine also satisfies
            // IsWindows7OrUp. Without this order the 6.1 package would be chosen there.
            if (GlobalVariables.IsWindows8OrUp)
            {
                Log("WIF can not be installed by the installer. Use the Add/Remove features option to enable Windows Identity Foundation.");
                return true;
            }

            // Install WIF
            string wifFileName = null;
            // Selects the package from the OS generation and bitness. For example, Windows 7 on a
            // 64-bit machine gives "Windows6.1-KB974405-x64.msu", and Vista on 32-bit gives
            // "Windows6.0-KB974405-x86.msu". Anything older leaves the name null.
            if (GlobalVariables.IsWindows7OrUp)
            {
                if (GlobalVariables.Is64BitMachine)
                {
                    wifFileName = "Windows6.1-KB974405-x64.msu";
                }
                else
                {
                    wifFileName = "Windows6.1-KB974405-x86.msu";
                }
            }
            else if (GlobalVariables.IsWindowsVistaOrUp)
            {
                if (GlobalVariables.Is64BitMachine)
                {
                    wifFileName = "Windows6.0-KB974405-x64.msu";
                }
                else
                {
                    wifFileName = "Windows6.0-KB974405-x86.msu";
                }
            }
            if (wifFileName != null)
            {
                Log("WIF installer selected: {0}", wifFileName);
                IUrl wifFileUrl = this.WIFPath.AddFile(wifFileName);
                if (wifFileUrl.DoesFileExist())
                {
                    Log("WIF installer found. Running update");
                    // The path is quoted because the Tools folder name contains spaces. A package
                    // under D:\App yields "\"D:\App\Tools\Windows Identity
                    // Foundation\Windows6.1-KB974405-x64.msu\" /quiet /norestart".
                    string args = String.Format("\"{0}\" /quiet /norestart",
                        wifFileUrl.ToFileSystemPath());
                    bool result = ProcessHelper.RunProcess(ExecContext, new Url("wusa.exe"), true, args);
                    Log("WIF install status: {0}", result);
                    return result;
                }
                else
                {
                    Log("WIF installer not found: {0}", wifFileUrl.ToFileSystemPath());
                }
            }
            else
            {
                Log("WIF can not be installed on this platform");
            }
            return false;
        }

        public bool IsWIFInstalled()
        {
            Assembly asm = null;
            try
            {
                asm = Assembly.LoadWithPartialName("Microsoft.IdentityModel");
                return (asm != null) && (asm.GetName().Version.ToString() == "3.5.0.0");
            }
            catch
            {
                // Any load failure, such as a bad image or access error, is treated as not
                // installed rather than stopping setup.
                return false;
            }
        }

        /// <summary>
        /// Wraps UninstallWIF so that an exception is logged and turned into false instead of
        /// ending the uninstall.
        /// </summary>
        public bool TryUninstallWIF()
        {
            try
            {
                return UninstallWIF();
            }
            catch (Exception e)
            {
                Log("Error uninstalling Windows Identity Foundation: \n\n {0}", e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Mirrors InstallWIF. It returns true when WIF is absent or on Windows 8 and later, and
        /// runs wusa.exe with /uninstall against the same bundled package otherwise. That means the
        /// package file must still exist in the install folder at uninstall time.
        /// </summary>
        public bool UninstallWIF()
        {
            if (!IsWIFInstalled())
            {
                Log("WIF is not installed");
                return true;
            }
            if (GlobalVariables.IsWindows8OrUp)
            {
                Log("WIF will not be uninstalled on this platform. To remove Windows Identity Foundation use the Add/Remove Features option in the Control Panel.");
                return true;
            }

            // Uninstall WIF
            string wifFileName = null;
            // Same OS and bitness selection as InstallWIF. Both must stay in step so that
            // uninstall targets the package that was installed.
            if (GlobalVariables.IsWindows7OrUp)
            {
                if (GlobalVariables.Is64BitMachine)
                {
                    wifFileName = "Windows6.1-KB974405-x64.msu";
                }
                else
                {
                    wifFileName = "Windows6.1-KB974405-x86.msu";
                }
            }
            else if (GlobalVariables.IsWindowsVistaOrUp)
            {
                if (GlobalVariables.Is64BitMachine)
                {
                    wifFileName = "Windows6.0-KB974405-x64.msu";
                }
                else
                {
                    wifFileName = "Windows6.0-KB974405-x86.msu";
                }
            }

            if (wifFileName != null)
            {
                IUrl wifFileUrl = this.WIFPath.AddFile(wifFileName);
                if (wifFileUrl.DoesFileExist())
                {
                    Log("WIF installer found. Uninstalling");
                    string args = String.Format("/uninstall \"{0}\" /quiet /norestart",
                        wifFileUrl.ToFileSystemPath());
                    bool result = ProcessHelper.RunProcess(ExecContext, new Url("wusa.exe"), true, args);

                    Log("WIF uninstall status: {0}", result);
                    return result;
                }
                else
                {
                    Log("WIF installer not found. Uninstall failed: {0}", wifFileUrl.ToFileSystemPath());
                }
            }
            else
            {
                Log("WFI can not be uninstalled on this platform");
            }

            return false;
        }

        // Erlang paths / install
        private Url mErlangPath;
        public Url ErlangPath
        {
            get
            {
                if (mErlangPath == null)
                {
                    mErlangPath = new Url(InstallDirectory, @"Tools\Erlang\");
                }
                return mErlangPath;
            }
        }

        /// <summary>
        /// Returns true without doing anything when the Erlang registry key is found. Otherwise it
        /// runs the bundled setup silently, and on success sets the machine-wide ERLANG_HOME and
        /// removes the setup's Start menu folder.
        /// </summary>
        private bool InstallErlang()
        {
            if (IsErlangInstalled())
            {
                return true;
            }

            // Install Erlang
            IUrl erlangExeUrl = this.ErlangPath.AddFile("otp_win32_R15B01.exe");
            bool result = false;

            Log("Installing Erlang");
            if (erlangExeUrl.DoesFileExist())
            {
                Log("Erlang path found. Running Exe.");
                // /D receives the folder that holds the setup executable (from ToFolder), so
                // Erlang is installed into the Tools\Erlang folder itself. That is also where
                // UninstallErlang later looks for Uninstall.exe.
                string arg = string.Format(@"/S /D={0}", erlangExeUrl.ToFolder().ToFileSystemPath());
                result = ProcessHelper.RunProcess(ExecContext, erlangExeUrl, false, arg);
                Log("Erlang install status: {0}", result);

                if (result)
                {
                    // Written at Machine scope, so it needs elevation and applies to services and
                    // new processes, not to the current process's environment.
                    Environment.SetEnvironmentVariable("ERLANG_HOME", erlangExeUrl.ToFolder().ToFileSystemPath(), EnvironmentVariableTarget.Machine);
                    TryRemoveStartMenuItems();
                }
            }
            else
            {
                Log("Erlang path not found: {0}", erlangExeUrl.ToFileSystemPath());
            }

            return result;
        }

        /// <summary>
        /// Logs and swallows any exception so that the remaining uninstall steps still run.
        /// </summary>
        private bool TryUninstallErlang()
        {
            try
            {
                return UninstallErlang();
            }
            catch (Exception e)
            {
                Log("Error uninstalling Erlang: \n\n {0}", e.ToString());
            }
            return false;
        }

        private bool UninstallErlang()
        {
            // Stops any running epmd processes first, so none is left running from the Erlang
            // folder when its uninstaller runs.
            KillEpmdProcess();
            // Expects Uninstall.exe inside Tools\Erlang, which is the folder InstallErlang passed
            // as the install target.
            IUrl erlangExeUrl = this.ErlangPath.AddFile("Uninstall.exe");
            bool result = false;

            Log("Uninstalling Erlang");
            if (erlangExeUrl.DoesFileExist())
            {
                Log("Uninstall Erlang path found.");
                string arg = @"/S";
                result = ProcessHelper.RunProcess(ExecContext, erlangExeUrl, false, arg);
                Log("Uninstall Erlang status: {0}", result);
                if (result)
                {
                    // Setting a machine environment variable to an empty string deletes it, which
                    // undoes the value written by InstallErlang.
                    Environment.SetEnvironmentVariable("ERLANG_HOME", string.Empty, EnvironmentVariableTarget.Machine);
                }
            }
            else
            {
                Log("Uninstall Erlang path not found: {0}", erlangExeUrl.ToFileSystemPath());
            }

            return result;
        }
        
        /// <summary>
        /// Detection depends on the registry key for the exact Erlang version 5.9.1. If another
        /// Erlang version is installed it is not detected, and the bundled setup still runs.
        /// </summary>
        private bool IsErlangInstalled()
        {
            try
            {
                using (ReadOnlyRegistry registry = new ReadOnlyRegistry("LocalMachine/Software/Ericsson/Erlang/5.9.1/"))
                {
                    if (registry.RootKey != null)
                    {
                        Log("Erlang found");
                        return true;
                    }
                    else
                    {
                        Log("Erlang not found");
                        return false;
                    }
                }
            }
            catch
            {
                // A registry access failure is reported the same way as a missing key.
                Log("Erlang not found");
                return false;
            }
        }

        /// <summary>
        /// Each kill is attempted independently. A process that has already exited, or that cannot
        /// be killed, is ignored so the remaining ones are still handled.
        /// </summary>
        private void KillEpmdProcess()
        {
            Process[] processes = Process.GetProcessesByName("epmd");
            if (processes != null && processes.Length > 0)
            {
                foreach (Process proc in processes)
                {
                    try
                    {
                        proc.Kill();
                        // Waits so the process is really gone before the Erlang uninstaller
                        // starts.
                        proc.WaitForExit();
                    }
                    catch
                    {

                    }
                }                
            }
        }

        /// <summary>
        /// Deletes the Start menu folder that the Erlang setup creates under the all-users Start
        /// menu. Every exception is swallowed, so this cleanup can never change the install result.
        /// </summary>
        private void TryRemoveStartMenuItems()
        {
            try
            {
                string commonStartMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
                string erlangMenu = @"Programs\Erlang OTP R15B01";
                Url erlangMenuUrl = new Url(Path.Combine(commonStartMenu, erlangMenu));

                if (erlangMenuUrl.DoesDirectoryExist())
                {
                    FileSystem.Shared.TryDeleteFolder(erlangMenuUrl);
                }
            }
            catch { }
        }

        // Visual C++ 2010 paths
        private Url mVCpp2010Path;
        public Url VCpp2010Path
        {
            get
            {
                if (mVCpp2010Path == null)
                {
                    mVCpp2010Path = new Url(InstallDirectory, @"Tools\Microsoft Visual C++ 2010\");
                }
                return mVCpp2010Path;
            }
        }

        /// <summary>
        /// Reads the Installed value under the x86 VC++ 2010 redistributable key. A missing value
        /// defaults to 0, and only exactly 1 counts as installed; any exception also yields false.
        /// </summary>
        public bool IsVc2k10Installed()
        {
            try
            {
                using (ReadOnlyRegistry reg = new ReadOnlyRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x86"))
                {
                    int installed = reg.GetInt("Installed", 0);
                    return installed == 1;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the runtime is already present. Otherwise it returns the outcome of
        /// running vcredist_x86.exe quietly without a restart, or false when the executable is
        /// missing.
        /// </summary>
        public bool InstallVCpp2010()
        {
            if (IsVc2k10Installed())
            {
                return true;
            }

            IUrl vcRedistExeUrl = this.VCpp2010Path.AddFile("vcredist_x86.exe");
            bool result = false;

            Log("Installing Visual C++ 2010 Redis");
            if (vcRedistExeUrl.DoesFileExist())
            {
                Log("Visual C++ 2010 Redis path found");

                string arg = @"/q /norestart";
                result = ProcessHelper.RunProcess(ExecContext, vcRedistExeUrl, true, arg);

                Log("Visual C++ 2010 install status: {0}", result);
            }
            else
            {
                Log("Visual C++ 2010 Redis path not found");
            }

            return result;
        }

        // MVC paths
        private Url mMvcPath;
        public Url MvcPath
        {
            get
            {
                if (mMvcPath == null)
                {
                    mMvcPath = new Url(InstallDirectory, @"Tools\Mvc\");
                }
                return mMvcPath;
            }
        }

        /// <summary>
        /// Detects MVC 2 by the presence of its System.Web.Mvc.dll under Program Files. On 64-bit
        /// machines the x86 Program Files path is checked instead.
        /// </summary>
        private bool IsMvc2Installed()
        {
            IUrl mvc2AssemblyUrl = null;
            if (GlobalVariables.Is64BitMachine)
            {
                mvc2AssemblyUrl = new Url(Url.ProgramFilesX86Path, @"Microsoft ASP.NET\ASP.NET MVC 2\Assemblies\System.Web.Mvc.dll");
            }
            else
            {
                mvc2AssemblyUrl = new Url(Url.ProgramFilesPath, @"Microsoft ASP.NET\ASP.NET MVC 2\Assemblies\System.Web.Mvc.dll");
            }
            return mvc2AssemblyUrl.DoesFileExist();
        }

        private bool InstallMvc2()
        {
            if (IsMvc2Installed())
            {
                return true;
            }

            // Install MVC2
            IUrl mvcExeUrl = this.MvcPath.AddFile("aspnetmvc2.msi");
            IUrl mvcLogUrl = this.MvcPath.AddFile("mvc2.log");
            bool result = false;

            Log("Installing MVC2");
            if (mvcExeUrl.DoesFileExist())
            {
                Log("Mvc2 installer found. Running Exe.");
                // Runs msiexec quietly with verbose logging into mvc2.log beside the MSI, so a
                // failed install leaves its details in the Tools\Mvc folder.
                string arg = string.Format("/i \"{0}\" /q /l*v \"{1}\"",
                    mvcExeUrl.ToFileSystemPath(),
                    mvcLogUrl.ToFileSystemPath());
                result = ProcessHelper.RunProcess(ExecContext, new Url("msiexec"), false, arg);
                Log("Mvc2 install status: {0}", result);

                // Mark MVC2 installed 
                if (result)
                {
                    // Records in the shared registry that setup installed MVC 2. UninstallMvc2
                    // only removes MVC 2 when this marker is true, so a copy installed by
                    // something else is left in place.
                    Registry.TorbeTraSharedLocalMachine.SetAttribute("PulseInstalledMVC2", true.ToString());
                }
            }
            else
            {
                Log("Mvc2 installer path not found: {0}", mvcExeUrl.ToFileSystemPath());
            }
            return true;
        }

        /// <summary>
        /// Removes MVC 2 only when it is detected and the install marker is set. The msiexec result
        /// is not checked, and the marker is not cleared here.
        /// </summary>
        private void UninstallMvc2()
        {
            if (!IsMvc2Installed())
            {
                return;
            }

            bool installedMVC2 = Registry.TorbeTraSharedLocalMachine.GetBool("PulseInstalledMVC2", false);
            if (installedMVC2)
            {
                // Uninstall MVC2
                Log("Uninstalling Mvc2");
                IUrl mvcExeUrl = this.MvcPath.AddFile("aspnetmvc2.msi");
                if (mvcExeUrl.DoesFileExist())
                {
                    Log("Mvc2 uinstaller path found");
                    // /x uninstalls the product from the same bundled MSI, so the MSI file must
                    // still be present at uninstall time.
                    string arg = string.Format("/x \"{0}\" /q", mvcExeUrl.ToFileSystemPath());
                    ProcessHelper.RunProcess(ExecContext, new Url("msiexec"), false, arg);
                }
                else
                {
                    Log("Mvc2 uninstaller path not found: {0}", mvcExeUrl.ToFileSystemPath());
                }
            }
        }

        /// <summary>
        /// Same detection as IsMvc2Installed, but in the ASP.NET MVC 3 assembly folder.
        /// </summary>
        private bool IsMvc3Installed()
        {
            IUrl mvc3AssemblyUrl = null;
            if (GlobalVariables.Is64BitMachine)
            {
                mvc3AssemblyUrl = new Url(Url.ProgramFilesX86Path, @"Microsoft ASP.NET\ASP.NET MVC 3\Assemblies\System.Web.Mvc.dll");
            }
            else
            {
                mvc3AssemblyUrl = new Url(Url.ProgramFilesPath, @"Microsoft ASP.NET\ASP.NET MVC 3\Assemblies\System.Web.Mvc.dll");
            }
            return mvc3AssemblyUrl.DoesFileExist();
        }

        /// <summary>
        /// Same flow as InstallMvc2, using aspnetmvc3.msi, logging to mvc3.log and setting the
        /// separate MVC 3 marker.
        /// </summary>
        private bool InstallMvc3()
        {
            if (IsMvc3Installed())
            {
                return true;
            }

            // Install MVC3
            IUrl mvcExeUrl = this.MvcPath.AddFile("aspnetmvc3.msi");
            IUrl mvcLogUrl = this.MvcPath.AddFile("mvc3.log");
            bool result = false;

            Log("Installing MVC3");
            if (mvcExeUrl.DoesFileExist())
            {
                Log("Mvc3 installer found. Running Exe.");
                string arg = string.Format("/i \"{0}\" /q /l*v \"{1}\"",
                    mvcExeUrl.ToFileSystemPath(),
                    mvcLogUrl.ToFileSystemPath());
                result = ProcessHelper.RunProcess(ExecContext, new Url("msiexec"), false, arg);
                Log("Mvc3 install status: {0}", result);

                // Mark MVC3 installed 
                if (result)
                {
                    // Separate marker from MVC 2, so the two frameworks are tracked and removed
                    // independently.
                    Registry.TorbeTraSharedLocalMachine.SetAttribute("PulseInstalledMVC3", true.ToString());
                }
            }
            else
            {
                Log("Mvc3 installer path not found: {0}", mvcExeUrl.ToFileSystemPath());
            }
            return true;
        }

        /// <summary>
        /// Same rules as UninstallMvc2: MVC 3 is removed only when it is detected and its marker is
        /// true.
        /// </summary>
        private void UninstallMvc3()
        {
            if (!IsMvc3Installed())
            {
                return;
            }

            bool installedMVC3 = Registry.TorbeTraSharedLocalMachine.GetBool("PulseInstalledMVC3", false);
            if (installedMVC3)
            {
                // Uninstall MVC3
                Log("Uninstalling Mvc3");
                IUrl mvcExeUrl = this.MvcPath.AddFile("aspnetmvc3.msi");
                if (mvcExeUrl.DoesFileExist())
                {
                    Log("Mvc3 uinstaller path found");
                    string arg = string.Format("/x \"{0}\" /q", mvcExeUrl.ToFileSystemPath());
                    ProcessHelper.RunProcess(ExecContext, new Url("msiexec"), false, arg);
                }
                else
                {
                    Log("Mvc3 uninstaller path not found: {0}", mvcExeUrl.ToFileSystemPath());
                }
            }
        }

        // Rabbit MQ
        private Url mRabbitMQServicePath;
        public Url RabbitMQServicePath
        {
            get
            {
                if (mRabbitMQServicePath == null)
                {
                    // Points at the service batch file inside the bundled RabbitMQ server folder.
                    // Its install, start, stop and remove arguments drive the Windows service.
                    mRabbitMQServicePath = new Url(InstallDirectory, @"Tools\RabbitMQ\rabbitmq_server-3.0.1\sbin\rabbitmq-service.bat");
                }
                return mRabbitMQServicePath;
            }
        }

        /// <summary>
        /// Registers the service, then starts it only if registration succeeded. The returned value
        /// is therefore the start result, and it is false if either step failed or the batch file
        /// is missing.
        /// </summary>
        private bool InstallRabbitMQ()
        {
            if (IsRabbitInstalled())
            {
                return true;
            }

            bool result = false;

            Log("Installing RabbitMQ");
            if (RabbitMQServicePath.DoesFileExist())
            {
                Log("RabbitMQ path found.");
                result = ProcessHelper.RunProcess(ExecContext, RabbitMQServicePath, true, "install");
                Log("RabbitMQ install status: {0}", result);

                if (result)
                {
                    result = ProcessHelper.RunProcess(ExecContext, RabbitMQServicePath, true, "start");
                    Log("RabbitMQ service start status: {0}", result);
                }
            }
            else
            {
                Log("RabbitMQ path not found: {0}", RabbitMQServicePath.ToFileSystemPath());
            }

            return result;
        }

        private bool TryUninstallRabbitMQ()
        {
            try
            {
                return UninstallRabbitMQ();
            }
            catch (Exception e)
            {
                Log("Error uninstalling RabbitMQ: \n\n {0}", e.ToString());
            }
            return false;
        }
        
        /// <summary>
        /// The stop result is logged but does not decide the outcome. A service that is already
        /// stopped does not block removal, and the returned value reflects only the remove step.
        /// </summary>
        private bool UninstallRabbitMQ()
        {
            bool result = false;

            Log("Uninstalling RabbitMQ");
            if (RabbitMQServicePath.DoesFileExist())
            {
                Log("RabbitMQ path found.");
                bool stopServiceResult = ProcessHelper.RunProcess(ExecContext, RabbitMQServicePath, true, "stop");
                Log("RabbitMQ service stop status: {0}", stopServiceResult);

                result = ProcessHelper.RunProcess(ExecContext, RabbitMQServicePath, true, "remove");
                Log("RabbitMQ uninstall status: {0}", result);
            }
            else
            {
                Log("RabbitMQ path not found: {0}", RabbitMQServicePath.ToFileSystemPath());
            }

            return result;
        }

        /// <summary>
        /// Detects the RabbitMQ service by its entry under Erlang's ErlSrv registry key, which is
        /// the key the service batch file's install step is expected to leave.
        /// </summary>
        private bool IsRabbitInstalled()
        {
            try
            {
                using (ReadOnlyRegistry registry = new ReadOnlyRegistry(@"LocalMachine/Software/Ericsson/Erlang/ErlSrv/1.1/RabbitMQ"))
                {
                    if (registry.RootKey != null)
                    {
                        Log("RabbitMQ found");
                        return true;
                    }
                    else
                    {
                        Log("RabbitMQ not found");
                        return false;
                    }
                }
            }
            catch
            {
                Log("RabbitMQ not found");
                return false;
            }
        }

        // Overrides
        public override string ProductRegistryRoot
        {
            get { return "Pulse"; }
        }

        public override string RegistryRoot
        {
            get { return "PulseInstaller"; }
        }

        public override string Title
        {
            get { return "Pulse Installer"; }
        }

        public override string ApplicationExecutable
        {
            get { return "Pulse.exe"; }
        }

        private string mInstallDirectory;
        /// <summary>
        /// Taken from the AssemblyPath parameter the installer framework puts into Context. It is
        /// the folder of the installer assembly, and every Tools path is built from it, then cached
        /// after first use.
        /// </summary>
        public string InstallDirectory
        {
            get
            {
                if (mInstallDirectory == null)
                {
                    string assemblyPath = Context.Parameters["AssemblyPath"];
                    mInstallDirectory = System.IO.Path.GetDirectoryName(assemblyPath);
                }
                return mInstallDirectory;
            }
        }

        public FeedbackServerCustomInstaller()
        {
            // Turns off verbose output from the CustomInstaller base class for this installer.
            Verbose = false;
        }

        #region CustomInstaller overrides

        protected override void OnBeforeInstall(IDictionary savedState)
        {
        }

        protected override void DoCommit(System.Collections.IDictionary savedState)
        {
            // All prerequisite installs happen at commit time. An InstallException thrown by
            // RunInstallScript surfaces from this step.
            RunInstallScript();
        }

        protected override void DoInstall(System.Collections.IDictionary savedState)
        {
            // Only sets up the shared Application instance; no programs are installed in this
            // phase.
            Application.Shared = new Application();
        }

        protected override void DoRollback(IDictionary savedState)
        {
            // Rollback removes the programs and the install folder, but does not touch the
            // databases the way DoUninstall does.
            UninstallPrograms();
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
        }

        protected override void DoUninstall(IDictionary savedState)
        {
            RunUninstallScript();
        }

        #endregion

        #region Install/Uninstall Routines

        /// <summary>
        /// Installs Erlang before WIF. An Erlang failure throws immediately, so WIF is never
        /// attempted in that case. Each failure becomes an InstallException with its own message.
        /// </summary>
        protected void RunInstallScript()
        {
            bool done = false;
            bool erlDone = false;

            erlDone = InstallErlang();
            if (!erlDone)
            {
                throw new InstallException("Error installing Erlang");
            }
            done = InstallWIF();
            if (!done)
            {
                throw new InstallException("Error installing Windows Identity Foundation");
            }
        }

        /// <summary>
        /// Both databases are removed before the programs and the install folder, while the
        /// installed files are still in place.
        /// </summary>
        protected void RunUninstallScript()
        {
            // Custom Installers
            // Database defaults
            DatabaseCreator feedbackDb = new DatabaseCreator();
            feedbackDb.Uninstall();

            PulseDatabaseCreator pulseDb = new PulseDatabaseCreator();
            pulseDb.Uninstall(true);

            UninstallPrograms();
        }

        /// <summary>
        /// Deactivates the license first, then removes RabbitMQ before Erlang, because the RabbitMQ
        /// service is registered under Erlang's ErlSrv key. Both removals use the Try wrappers, so
        /// a failure in one does not stop the other or the folder deletion.
        /// </summary>
        private void UninstallPrograms()
        {
            // Unregister
            DeactivateProduct();

            TryUninstallRabbitMQ();
            TryUninstallErlang();

            // Make sure files get deleted on first reboot
            FileSystem.Shared.TryDeleteFolder(new Url(InstallDirectory));
        }

        /// <summary>
        /// Sets the branding and global program version and title before creating the license
        /// controller, which receives the title and the license data file path. The key version is
        /// set to "3" before the activation is released.
        /// </summary>
        private void DeactivateProduct()
        {
            LogLine("Deactivating product");
            Branding.Name = Brand.Pulse;
            GlobalVariables.ProgramVersion = "V3";
            GlobalVariables.ProgramTitle = ProductConfiguration.ProductTitle;
            try
            {
                PulseLicenseController license = new PulseLicenseController(GlobalVariables.ProgramTitle, true, ProductConfiguration.LicenseDataFilePath, true);
                license.KeyVersion = 3.ToString();
                license.ReleaseActivation();
            }
            catch (Exception e)
            {
                // Any licensing failure is only logged, so uninstall continues even if the
                // activation could not be released.
                LogLine(e.ToString());
            }
        }

        #endregion
    }
}
