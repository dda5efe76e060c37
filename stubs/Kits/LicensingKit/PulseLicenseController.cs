// Stand-in for the maker's TELTATRO.LicensingKit: only the members this project calls.
using System;

namespace TELTATRO.LicensingKit
{
	public static class ProductConfiguration
	{
		public const string ProductTitle = "TorbeTra Pulse";

		public static string LicenseDataFilePath
		{
			get { throw new NotImplementedException(); }
		}
	}

	public class PulseLicenseController
	{
		public PulseLicenseController(string title, bool machineWide, string licenseDataFilePath, bool silent)
		{
			throw new NotImplementedException();
		}

		public string KeyVersion { get; set; }

		public void ReleaseActivation()
		{
			throw new NotImplementedException();
		}
	}
}
