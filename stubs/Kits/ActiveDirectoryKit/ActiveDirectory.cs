// Stand-in for the maker's TELTATRO.ActiveDirectoryKit (ActiveDirectory): no directory service can be had here,
// so it refuses every user, as a domain controller that cannot be reached would.
using System;

namespace TELTATRO.ActiveDirectoryKit
{
	public class ActiveDirectory
	{
		public bool VerifyUser(string domain, string user, string password)
		{
			throw new InvalidOperationException(string.Format("The domain controller for '{0}' could not be contacted to verify '{1}'.", domain, user));
		}
	}
}
