// Stand-in for the maker's TELTATRO.CoreKit (Url): only the members this project calls.
using System;
using System.IO;

namespace TELTATRO.CoreKit
{
	public interface IUrl
	{
		string ToFileSystemPath();
		bool DoesFileExist();
		IUrl ToFolder();
	}

	/// <summary>
	/// A file system path or a web address. Both '\' and '/' separate its parts.
	/// </summary>
	public class Url : IUrl
	{
		string mPath;

		public Url(string path)
		{
			mPath = (path ?? string.Empty).Replace('\\', '/');
		}

		public Url(string parent, string relative)
			: this(Combine(parent, relative))
		{
		}

		public Url(IUrl parent, string relative)
			: this(parent.ToFileSystemPath(), relative)
		{
		}

		public static Url StartupPath
		{
			get { return new Url(AppDomain.CurrentDomain.BaseDirectory); }
		}

		public static Url ProgramFilesPath
		{
			get { return new Url(Environment.GetEnvironmentVariable("ProgramFiles")); }
		}

		public static Url ProgramFilesX86Path
		{
			get { return new Url(Environment.GetEnvironmentVariable("ProgramFiles(x86)")); }
		}

		public string NormalizedFolderPath
		{
			get { return mPath.TrimEnd('/') + "/"; }
		}

		bool IsWebAddress
		{
			get { return mPath.Contains("://"); }
		}

		public Url AddFolder(string folder)
		{
			return new Url(this, folder);
		}

		public IUrl AddFile(string file)
		{
			return new Url(this, file);
		}

		public IUrl ToFolder()
		{
			return new Url(Path.GetDirectoryName(ToFileSystemPath().TrimEnd(Path.DirectorySeparatorChar)));
		}

		public bool DoesFileExist()
		{
			return File.Exists(ToFileSystemPath());
		}

		public bool DoesDirectoryExist()
		{
			return Directory.Exists(ToFileSystemPath());
		}

		public string ToFileSystemPath()
		{
			return IsWebAddress ? mPath : mPath.Replace('/', Path.DirectorySeparatorChar);
		}

		public override string ToString()
		{
			return ToFileSystemPath();
		}

		static string Combine(string parent, string relative)
		{
			string left = (parent ?? string.Empty).Replace('\\', '/').TrimEnd('/');
			return left + "/" + (relative ?? string.Empty).Replace('\\', '/').TrimStart('/');
		}
	}
}
