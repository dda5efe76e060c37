// Stand-in for the maker's TELTATRO.CoreKit (GlobalVariables, string extensions, Branding): only the members this project calls.
using System;
using System.Globalization;

namespace TELTATRO.CoreKit
{
	public static class GlobalVariables
	{
		/// <summary>
		/// The Windows version this machine reports, from the setting WINDOWS_VERSION (e.g. "6.3").
		/// </summary>
		static Version WindowsVersion
		{
			get { return new Version(Environment.GetEnvironmentVariable("WINDOWS_VERSION") ?? "6.3"); }
		}

		public static bool IsTorbeTraMode
		{
			get { return Registry.TorbeTraSharedLocalMachine.GetBool("TorbeTraMode", false); }
		}

		public static bool IsWindowsServer2003OrUp
		{
			get { return WindowsVersion >= new Version(5, 2); }
		}

		public static bool IsWindowsVistaOrUp
		{
			get { return WindowsVersion >= new Version(6, 0); }
		}

		public static bool IsWindows7OrUp
		{
			get { return WindowsVersion >= new Version(6, 1); }
		}

		public static bool IsWindows8OrUp
		{
			get { return WindowsVersion >= new Version(6, 2); }
		}

		public static bool Is64BitMachine
		{
			get { return Environment.Is64BitOperatingSystem; }
		}

		public static string ProgramVersion
		{
			get;
			set;
		}

		public static string ProgramTitle
		{
			get;
			set;
		}

		/// <summary>
		/// No directory service here to ask for group membership: nobody is an administrator.
		/// </summary>
		public static bool IsUserAnAdministrator(string domain, string user, string password)
		{
			return false;
		}
	}

	public static class StringExtensions
	{
		public static bool IsNullOrWhiteSpace(this string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}
	}

	public enum Brand
	{
		Pulse
	}

	public static class Branding
	{
		public static Brand Name
		{
			get;
			set;
		}
	}
}
