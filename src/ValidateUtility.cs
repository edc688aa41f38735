using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace RPA.ManagedBA
{
	using SysDir = System.IO.Directory;
	using SysFile = System.IO.File;

	/// <summary>
	/// Configuration value validation
	/// </summary>
	public static class ValidateUtility
	{
		/// <summary>
		/// Installation path validation.
		/// Validation rules are the same as WordPress (except URL length).
		/// See http://wordpress.stackexchange.com/questions/11616/wordpress-installation-path-validation for details.
		/// </summary>
		/// <param name="path">Installation path</param>
		/// <param name="errorMessage">Error message</param>
		/// <returns>true if the installation path is valid</returns>
		public static bool IsInstallDirectoryValid(String path, out String errorMessage)
		{
			errorMessage = String.Empty;
			try
			{
				// Checks run in order and stop at the first failure, so only one message is
				// reported.
				if (String.IsNullOrWhiteSpace(path))
				{
					errorMessage = Application.Current.Resources["PathShouldNotBeEmpty"].ToString();
				}
				else if ((path.IndexOfAny(Path.GetInvalidPathChars().Concat(new[] { '*', '?' }).ToArray()) >= 0) || (path.IndexOf(':', 2) > 1))
				{
					// This is hit by invalid path characters, '*', '?', or a ':' at index 2 or
					// later. "C:\a" passes and "C:\a:b" fails. A one-character path makes IndexOf
					// throw and ends in the catch.
					errorMessage = Application.Current.Resources["PathHasInvalidCharacter"].ToString();
				}
				else if (!Path.IsPathRooted(path))
				{
					errorMessage = Application.Current.Resources["PathShouldNotBeRelative"].ToString();
				}
				else if (ComputerUtility.IsPathStartsWithDirectorySeparator(path))
				{
					errorMessage = Application.Current.Resources["PathIsNotValid"].ToString();
				}
				else if (path.Length > 80)
				{
					errorMessage = Application.Current.Resources["PathIsTooLong"].ToString();
				}
				else
				{
					// Only fixed or removable drives are accepted. Network and optical drives,
					// among others, are rejected.
					DriveInfo drive = new DriveInfo(Path.GetPathRoot(path));
					if (drive.DriveType != DriveType.Fixed && drive.DriveType != DriveType.Removable)
					{
						errorMessage = Application.Current.Resources["DriveShouldBeLocal"].ToString();
					}
					else
					{
						// This is called only for its exceptions. Any throw lands in the catch as
						// PathIsNotValid.
						Path.GetFullPath(path);
					}
				}
			}
			catch
			{
				errorMessage = Application.Current.Resources["PathIsNotValid"].ToString();
			}
			// The path is valid exactly when no message was set.
			return errorMessage == String.Empty;
		}

		/// <summary>
		/// Certificate path validation.
		/// In the folder should be 6 certificates:
		/// rpa.crt - Master certificate
		/// rpa.key - Private key for master certificate
		/// ca.crt - CA certificate
		/// vault_fenvalio.p12 - Vault certificate
		/// mtls-client.crt - mtls certificate
		/// mtls-client.key - mtls private key
		/// </summary>
		/// <param name="path">Certificate path</param>
		/// <param name="errorMessage">Error message</param>
		/// <returns>true if the certificate path is valid</returns>
		public static bool IsCertificatesPathValid(String path, out String errorMessage)
		{
			errorMessage = String.Empty;
			try
			{
				if (String.IsNullOrWhiteSpace(path))
				{
					errorMessage = Application.Current.Resources["PathShouldNotBeEmpty"].ToString();
				}
				else if (!SysDir.Exists(path))
				{
					errorMessage = Application.Current.Resources["PathNotExist"].ToString();
				}
				else
				{
					// All six files must sit directly in the folder. The message lists the missing
					// names, comma-separated.
					String[] certFilenames = new String[] { "rpa.crt", "rpa.key", "ca.crt", "vault_fenvalio.p12", "mtls-client.crt", "mtls-client.key" };
					var missedCertificates = certFilenames.Where(file => !SysFile.Exists(Path.Combine(path, file)));
					if (missedCertificates.Count() > 0)
					{
						errorMessage = Application.Current.Resources["CertificatesNotExist"].ToString() + " " + String.Join(", ", missedCertificates);
					}
				}
			}
			catch
			{
				errorMessage = Application.Current.Resources["PathIsNotValid"].ToString();
			}

			return String.IsNullOrEmpty(errorMessage);
		}


		/// <summary>
		/// Check if bot username is exists
		/// </summary>
		/// <param name="username">Bot username</param>
		/// <returns>true if the username is exists</returns>
		public static bool IsBotUsernameIsExists(String username)
		{
			try
			{
				// If the view model cannot be reached, this returns true so validation does not
				// block. The lookup ignores case.
				var users = (CustomBA.View.DataContext as RootViewModel).Users;
				return users.Contains(username, StringComparer.OrdinalIgnoreCase);
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Check username unique across all bots.
		/// Can be used to validate the field when changing the value in it.
		/// </summary>
		/// <param name="username">The username to check</param>
		/// <returns>true if the bot username is unique</returns>
		public static bool IsBotUsernameIsUnique(String username)
		{
			try
			{
				var bots = (CustomBA.View.DataContext as RootViewModel).Bots;
				// The bot being edited is itself in the list, so unique means exactly one match.
				// The comparison is case-sensitive, while ParseBot lowercases loaded names.
				return bots.Where(bot => bot.Username == username).Count() == 1;
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Check port unique across all bots (agent and worker ports).
		/// Can be used to validate the field when changing the value in it.
		/// </summary>
		/// <param name="port">The port to check</param>
		/// <returns>true if bot ports are unique</returns>
		public static bool IsBotPortIsUnique(int port)
		{
			try
			{
				var bots = (CustomBA.View.DataContext as RootViewModel).Bots;
				// A bot counts once even when its agent and worker ports are equal. A null
				// WorkerPort never matches.
				return bots.Where(bot => (bot.AgentPort == port) || (bot.WorkerPort == port)).Count() == 1;
			}
			catch
			{
			}
			return true;
		}
	}
}
