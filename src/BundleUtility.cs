using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace RPA.ManagedBA
{
	/// <summary>
	/// Reads values stored by an earlier install of a bundle, via its uninstall registry entry and
	/// cached state file.
	/// </summary>
	public class BundleUtility
	{
		private const string UNINSTALL_REGKEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
		private const string BUNDLE_CACHE_PATH_KEY = "BundleCachePath";

		/// <summary>
		/// Get persisted variable value using bundle id.
		/// Save/Restore state feature will be used.
		/// See https://github.com/wixtoolset/issues/issues/3841#issuecomment-167838422
		/// See https://github.com/wixtoolset/issues/issues/4301#issuecomment-203258412
		/// </summary>
		/// <param name="bundleId">Bundle id to get data from</param>
		/// <param name="name">Variable name</param>
		/// <returns>Variable value or null if it's not found</returns>
		public static string GetBundlePersistedVariable(string bundleId, string name)
		{
			String cachePath = GetBundleRegistryValue(bundleId, BUNDLE_CACHE_PATH_KEY);
			if (!String.IsNullOrEmpty(cachePath))
			{
				// state.rsm is looked for in the same folder as the cached bundle file.
				String statePath = Path.Combine(Path.GetDirectoryName(cachePath), "state.rsm");
				if (File.Exists(statePath))
				{
					// The file is read as UTF-16, so the pattern works on two-byte characters.
					String content = File.ReadAllText(statePath, Encoding.Unicode);
					// The name is used as a regex, four characters after it are skipped, and the
					// value runs up to the first NUL. The first occurrence wins, even one inside a
					// longer name.
					Match match = Regex.Match(content, name + @".{4}(?<value>.*?)\00", RegexOptions.Singleline);
					if (match.Success)
					{
						return match.Groups["value"].Value;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Read value from bundle registry section
		/// </summary>
		/// <param name="bundleId">Bundle id to get data from</param>
		/// <param name="name">Variable name</param>
		/// <returns>Value from the bundle registry section or null if it's not found</returns>
		private static String GetBundleRegistryValue(String bundleId, String name)
		{
			String regSectionPath = String.Format(@"{0}\{1}", UNINSTALL_REGKEY, bundleId);
			// The 32-bit registry view is used whatever the bitness of the process, so on 64-bit
			// Windows the read goes to the redirected node.
			using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(regSectionPath))
			{
				if (regKey != null)
				{
					// A missing value returns null. A non-string value makes the cast throw.
					return (String)regKey.GetValue(name);
				}
			}
			return null;
		}
	}
}
