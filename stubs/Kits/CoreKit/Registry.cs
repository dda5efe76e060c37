// Stand-in for the maker's TELTATRO.CoreKit (Registry, ReadOnlyRegistry, WindowsServiceHelpers):
// only the members this project calls, over Microsoft.Win32.Registry (Mono keeps it in the folder MONO_REGISTRY_PATH names).
using System;
using Microsoft.Win32;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// A writable registry key. Value names may hold '/': the part before the last one is a subkey.
	/// </summary>
	public class Registry
	{
		readonly string mKeyPath;

		Registry(string keyPath)
		{
			mKeyPath = keyPath;
		}

		public static Registry TorbeTraSharedLocalMachine
		{
			get { return new Registry(@"SOFTWARE\TorbeTra\Shared"); }
		}

		public string GetString(string name, string defaultValue)
		{
			string subKey;
			string valueName = Split(name, out subKey);
			using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey))
			{
				object value = key == null ? null : key.GetValue(valueName);
				return value == null ? defaultValue : value.ToString();
			}
		}

		public bool GetBool(string name, bool defaultValue)
		{
			bool result;
			return bool.TryParse(GetString(name, null), out result) ? result : defaultValue;
		}

		public void Set(string name, string value)
		{
			string subKey;
			string valueName = Split(name, out subKey);
			using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(subKey))
			{
				if (value == null)
				{
					key.DeleteValue(valueName, false);
				}
				else
				{
					key.SetValue(valueName, value);
				}
			}
		}

		public void SetAttribute(string name, string value)
		{
			Set(name, value);
		}

		string Split(string name, out string subKey)
		{
			int slash = name.LastIndexOf('/');
			subKey = slash < 0 ? mKeyPath : mKeyPath + "\\" + name.Substring(0, slash).Replace('/', '\\');
			return name.Substring(slash + 1);
		}
	}

	/// <summary>
	/// Reads a key named as "LocalMachine/Software/..." or "HKEY_LOCAL_MACHINE\SOFTWARE\...".
	/// </summary>
	public class ReadOnlyRegistry : IDisposable
	{
		readonly RegistryKey mRootKey;

		public ReadOnlyRegistry(string path)
		{
			string[] parts = path.Split(new[] { '/', '\\' }, 2);
			RegistryKey hive;
			switch (parts[0].ToUpperInvariant())
			{
				case "LOCALMACHINE":
				case "HKEY_LOCAL_MACHINE":
					hive = Microsoft.Win32.Registry.LocalMachine;
					break;
				case "CURRENTUSER":
				case "HKEY_CURRENT_USER":
					hive = Microsoft.Win32.Registry.CurrentUser;
					break;
				default:
					throw new ArgumentException("Unknown registry hive: " + parts[0]);
			}
			string subKey = parts.Length > 1 ? parts[1].Replace('/', '\\').Trim('\\') : string.Empty;
			mRootKey = hive.OpenSubKey(subKey);
		}

		public RegistryKey RootKey
		{
			get { return mRootKey; }
		}

		public int GetInt(string name, int defaultValue)
		{
			object value = mRootKey == null ? null : mRootKey.GetValue(name);
			return value == null ? defaultValue : Convert.ToInt32(value);
		}

		public void Dispose()
		{
			if (mRootKey != null)
			{
				mRootKey.Close();
			}
		}
	}

	public static class WindowsServiceHelpers
	{
		/// <summary>
		/// Windows records each installed service under this key.
		/// </summary>
		public const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

		public static bool DoesServiceExist(string name)
		{
			using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ServicesKey + name))
			{
				return key != null;
			}
		}
	}
}
