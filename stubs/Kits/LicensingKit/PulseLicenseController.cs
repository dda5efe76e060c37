// Stand-in for the maker's TELTATRO.LicensingKit: only the members this project calls. There is no licence server
// here: PulseLicenseController is a plain stand-in whose server refuses every request.
using System;
using System.IO;

namespace TELTATRO.LicensingKit
{
	public static class ProductConfiguration
	{
		public const string ProductTitle = "TorbeTra Pulse";

		public static string LicenseDataFilePath
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorbeTra", "Pulse", "License.dat"); }
		}
	}

	public class PulseLicenseController
	{
		readonly string mTitle;

		public PulseLicenseController(string title, bool machineWide, string licenseDataFilePath, bool silent)
		{
			mTitle = title;
		}

		public string KeyVersion { get; set; }

		/// <summary>
		/// Asks the licence server to release this machine's activation: it always refuses.
		/// </summary>
		public void ReleaseActivation()
		{
			throw new InvalidOperationException(string.Format("The licence server refused to release the activation of {0} (key version {1}).", mTitle, KeyVersion));
		}
	}
}
