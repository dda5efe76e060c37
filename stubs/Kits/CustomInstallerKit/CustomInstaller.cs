// Stand-in for the maker's TELTATRO.CustomInstallerKit (CustomInstaller): only the members this project calls.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using TELTATRO.CoreKit;

namespace TELTATRO.CustomInstallerKit
{
	/// <summary>
	/// A custom action of a product's MSI: Windows Installer calls Install, Commit, Rollback and Uninstall, which do
	/// the Installer's own work and then the product's. Everything logged goes to the install context's log file.
	/// </summary>
	public abstract class CustomInstaller : Installer
	{
		readonly ExecContext mExecContext = new ExecContext();

		protected CustomInstaller()
		{
			mExecContext.MessageLogged += LogLine;
		}

		public abstract string ProductRegistryRoot { get; }
		public abstract string RegistryRoot { get; }
		public abstract string Title { get; }
		public abstract string ApplicationExecutable { get; }

		public bool Verbose { get; set; }

		public ExecContext ExecContext
		{
			get { return mExecContext; }
		}

		public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);
			DoInstall(stateSaver);
		}

		public override void Commit(IDictionary savedState)
		{
			base.Commit(savedState);
			DoCommit(savedState);
		}

		public override void Rollback(IDictionary savedState)
		{
			base.Rollback(savedState);
			DoRollback(savedState);
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);
			DoUninstall(savedState);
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
			LogLine(args.Length == 0 ? format : string.Format(format, args));
		}

		/// <summary>
		/// Appends the line to the log file that the install context names (its "logfile" parameter).
		/// </summary>
		public void LogLine(string line)
		{
			string logFile = Context == null ? null : Context.Parameters["logfile"];
			if (!string.IsNullOrEmpty(logFile))
			{
				File.AppendAllText(logFile, line + Environment.NewLine);
			}
			if (Verbose)
			{
				Console.WriteLine(line);
			}
		}
	}
}
