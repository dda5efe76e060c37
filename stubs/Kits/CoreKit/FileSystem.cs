// Stand-in for the maker's TELTATRO.CoreKit (FileSystem, ProcessHelper): only the members this project calls.
using System;
using System.Diagnostics;
using System.IO;

namespace TELTATRO.CoreKit
{
	public class FileSystem
	{
		static readonly FileSystem msShared = new FileSystem();

		public static FileSystem Shared
		{
			get { return msShared; }
		}

		public void SetReadOnly(IUrl url, bool readOnly)
		{
			FileInfo file = new FileInfo(url.ToFileSystemPath());
			file.IsReadOnly = readOnly;
		}

		public bool DoesDirectoryExist(IUrl url)
		{
			return Directory.Exists(url.ToFileSystemPath());
		}

		public bool TryDeleteFolder(IUrl url)
		{
			try
			{
				Directory.Delete(url.ToFileSystemPath(), true);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}

	public static class ProcessHelper
	{
		/// <summary>
		/// Starts the program, waits for it and tells whether it ran and exited with 0.
		/// </summary>
		public static bool RunProcess(ExecContext context, IUrl exe, bool hideWindow, string arguments)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(exe.ToFileSystemPath(), arguments);
			startInfo.UseShellExecute = false;
			startInfo.CreateNoWindow = hideWindow;
			try
			{
				using (Process process = Process.Start(startInfo))
				{
					process.WaitForExit();
					return process.ExitCode == 0;
				}
			}
			catch (Exception ex)
			{
				context.LogException("Unable to run {0}: {1}", exe.ToFileSystemPath(), ex.Message);
				return false;
			}
		}
	}
}
