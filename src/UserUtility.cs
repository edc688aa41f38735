using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace RPA.ManagedBA
{
	/// <summary>
	/// Utility class for loading a list of local users
	/// </summary>
	public static class UserUtility
	{
		/// <summary>
		/// Get the list of local users
		/// </summary>
		/// <param name="includeCurrentUser">Include the current user in the list</param>
		/// <returns>The list of local users</returns>
		public static List<String> GetUsers(bool includeCurrentUser = true)
		{
			// Any failure yields an empty list rather than an exception.
			try
			{
				// See http://stackoverflow.com/a/1296950 for details
				using (Microsoft.Win32.RegistryKey profileList = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList"))
				{
					if (profileList != null)
					{
						// Sids will be suffixed, so we need to make general "starts with" comparison
						String curentUser = GetCurrentUserSid();
						// Only ProfileList subkeys starting with S-1-5-21- are considered. The
						// current-user check is an exact match ignoring case, and SIDs that cannot
						// be translated are dropped.
						return profileList.GetSubKeyNames()
							// local users SID starts with 21. See https://support.microsoft.com/en-us/kb/243330
							.Where(k => k.StartsWith("S-1-5-21-", StringComparison.InvariantCultureIgnoreCase))
							.Where(k => includeCurrentUser || !k.Equals(curentUser, StringComparison.InvariantCultureIgnoreCase))
							.Select(sid => GetNameBySid(sid))
							.Where(name => name != null)
							.ToList();
					}
				}
			}
			catch
			{

			}
			return new List<String>();
		}

		public static String GetCurrentUserName()
		{
			// The result is in DOMAIN\name form, the same form GetUsers returns.
			return WindowsIdentity.GetCurrent().Name;
		}

		private static String GetCurrentUserSid()
		{
			return WindowsIdentity.GetCurrent().User.ToString();
		}

		private static String GetNameBySid(String sid)
		{
			try
			{
				// A failed translation returns null, which GetUsers filters out.
				return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
			}
			catch { }

			return null;
		}
	}
}
