// Stand-in for the maker's TELTATRO.CustomInstallerKit: only the members this project calls.
using System;
using System.Collections;
using System.Configuration.Install;
using TELTATRO.CoreKit;

namespace TELTATRO.CustomInstallerKit
{
	public abstract class CustomInstaller : Installer
	{
		protected CustomInstaller()
		{
		}

		public abstract string ProductRegistryRoot { get; }
		public abstract string RegistryRoot { get; }
		public abstract string Title { get; }
		public abstract string ApplicationExecutable { get; }

		public bool Verbose { get; set; }

		public ExecContext ExecContext
		{
			get { throw new NotImplementedException(); }
		}

		protected virtual void DoInstall(IDictionary savedState)
		{
		}

		protected virtual void DoCommit(IDictionary savedState)
		{
		}

		protected virtual void DoRollback(IDictionary savedState)
		{
		}

		protected virtual void DoUninstall(IDictionary savedState)
		{
		}

		public void Log(string format, params object[] args)
		{
			throw new NotImplementedException();
		}

		public void LogLine(string line)
		{
			throw new NotImplementedException();
		}
	}
}
