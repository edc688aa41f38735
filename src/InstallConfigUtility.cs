using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace RPA.ManagedBA
{
	/// <summary>
	/// Utility for reading and saving RPA configuration
	/// </summary>
	public class InstallConfigUtility
	{
		#region Settings Names
		private const String INSTALL_DIR = "install_dir";
		private const String INSTALLATION_TYPE = "installation_type";

		public const String CERTS_PATH = "certs_path";
		public const String NGINX_CONFIG_PATH = "nginx_config_path";
		private const String RPA_HOSTNAME = "rpa_hostname";

		private const String HIGHLY_AVAILABLE_SETUP = "highly_available_setup";
		private const String ZOOKEEPER_URL = "zookeeper_url";
		private const String ZOOKEEPER2_URL = "zookeeper2_url";
		private const String ZOOKEEPER3_URL = "zookeeper3_url";

		private const String BOT_MASTER = "bot_master";
		private const String BOT_UNIT = "bot_unit_";
		#endregion

		/// <summary>
		/// The default name of the config file.
		/// Will be used when "install_config" property is not set.
		/// </summary>
		public const String DEFAULT_CONFIG = "rpa_config.ini";

		/// <summary>
		/// Load parameters from "rpa_config.ini" if it exists.
		/// </summary>
		/// <param name="model">Front-end configuration model</param>
		/// <param name="rootViewModel">Inner configuration model</param>
		public static void LoadConfigValues(Model model, RootViewModel rootViewModel)
		{
			// Any exception is logged and swallowed. Values assigned before the failure stay in
			// the models, and the remaining keys are skipped.
			try
			{
				// The file is looked up relative to the bundle's original source folder. If
				// InstallConfig is rooted, Path.Combine returns it unchanged.
				String configPath = String.IsNullOrEmpty(model.InstallConfig) ? DEFAULT_CONFIG : model.InstallConfig;
				configPath = Path.Combine(model.BundleOriginalSourceFolder, configPath);
				Logger.Info("Load parameters from config file '{0}'", configPath);

				if (!File.Exists(configPath))
				{
					Logger.Info("Config file '{0}' does not exist.", configPath);
					return;
				}

				String iniConfig = File.ReadAllText(configPath);
				Hashtable configValues = ParseIniFile(iniConfig);

				// General
				model.InstallDirectory = (String)configValues[INSTALL_DIR] ?? model.InstallDirectory;
				InstallationType installationType = model.InstallationType;
				// The type name is matched ignoring case, so "prod" and "Prod" both parse. A missing
				// or unparsable value keeps the model's type.
				if (Enum.TryParse((String)configValues[INSTALLATION_TYPE], true, out installationType))
				{
					model.InstallationType = installationType;
				}

				// Network and Zookeeper keys are read only for Prod installs. For other types they
				// are ignored even if they are present in the file.
				if (model.InstallationType == InstallationType.Prod)
				{
					NetworkConfiguration networkConfig = rootViewModel.NetworkConfiguration;

					// Network
					rootViewModel.CertificatesPath = (String)configValues[CERTS_PATH] ?? rootViewModel.CertificatesPath;
					networkConfig.NginxConfigPath = (String)configValues[NGINX_CONFIG_PATH] ?? networkConfig.NginxConfigPath;
					networkConfig.MachineHostname = (String)configValues[RPA_HOSTNAME] ?? networkConfig.MachineHostname;

					// Zookeeper
					String hostname;
					int port;
					// Hostname and port are applied only as a pair. A value with no numeric port
					// leaves both fields unchanged.
					if (TryParseZookeeperUrl((String)configValues[ZOOKEEPER_URL], out hostname, out port))
					{
						networkConfig.ZookeeperHostname = hostname;
						networkConfig.ZookeeperPort = port;
					}

					bool haSetup;
					// Only a parsable "true" turns HA on and reads the second and third servers.
					// "false" or a missing key leaves HighlyAvailableSetup as it was.
					if (Boolean.TryParse((String)configValues[HIGHLY_AVAILABLE_SETUP], out haSetup))
					{
						if (haSetup)
						{
							networkConfig.HighlyAvailableSetup = haSetup;
							if (TryParseZookeeperUrl((String)configValues[ZOOKEEPER2_URL], out hostname, out port))
							{
								networkConfig.ZookeeperHostname2 = hostname;
								networkConfig.ZookeeperPort2 = port;
							}
							if (TryParseZookeeperUrl((String)configValues[ZOOKEEPER3_URL], out hostname, out port))
							{
								networkConfig.ZookeeperHostname3 = hostname;
								networkConfig.ZookeeperPort3 = port;
							}
						}
					}
				}

				// Bots
				var bots = rootViewModel.Bots;

				// The master is always slot 0 under bot_master. A missing or unparsable value
				// keeps the existing bots[0], so the list must already hold one entry.
				bots[0] = ParseBot(BOT_MASTER, (String)configValues[BOT_MASTER], true) ?? bots[0];

				if (rootViewModel.MultipleBotInstall)
				{
					// Workers are read from bot_unit_1 to bot_unit_99, stopping at the first
					// missing or unparsable entry. For example, if bot_unit_3 is absent,
					// bot_unit_4 and later are never read.
					for (int i = 1; i <= Bot.MAX_BOT_COUNT; i++)
					{
						Bot worker = ParseBot(BOT_UNIT + i, (String)configValues[BOT_UNIT + i], false);
						if (worker == null)
							break;

						// Existing slots are overwritten in place and extra units are appended.
						// Bots beyond the last unit read are kept.
						if (i < bots.Count)
							bots[i] = worker;
						else
							bots.Add(worker);
					}
				}
			}
			catch (Exception e)
			{
				Logger.Info("Cannot load configuration. Exception: {0}", e.ToString());
			}
		}

		/// <summary>
		/// Save common installation parameters to the configuration file "rpa_config.ini".
		/// </summary>
		/// <param name="model">Front-end configuration model</param>
		/// <param name="rootViewModel">Inner configuration model</param>
		/// <returns>true if the file was successfully saved</returns>
		public static bool SaveConfigValues(Model model, RootViewModel rootViewModel)
		{
			try
			{
				// This updates the model itself, so later loads and saves use the same file name.
				if (String.IsNullOrEmpty(model.InstallConfig))
				{
					model.InstallConfig = DEFAULT_CONFIG;
				}

				String iniConfig;
				String configPath = Path.Combine(model.BundleOriginalSourceFolder, model.InstallConfig);

				// An existing file is edited in place, so unknown keys and other lines survive.
				// Otherwise a new file starts with a [general] header.
				bool keepBotsSection = File.Exists(configPath);

				// Load file or create default config if not exist
				if (keepBotsSection)
				{
					Logger.Info("Update parameters in config file '{0}'", configPath);
					// Trailing newlines are trimmed because WriteIniValue prepends a newline to
					// each appended key, which would otherwise leave blank lines.
					iniConfig = File.ReadAllText(configPath).TrimEnd('\n', '\r', ' ');
				}
				else
				{
					Logger.Info("Save parameters to config file '{0}'", configPath);
					iniConfig = "[general]";
				}

				// General
				WriteIniValue(ref iniConfig, INSTALL_DIR, model.InstallDirectory);
				WriteIniValue(ref iniConfig, INSTALLATION_TYPE, model.InstallationType.ToString());

				// Network
				if (model.InstallationType == InstallationType.Prod)
				{
					var networkConfig = rootViewModel.NetworkConfiguration;

					WriteIniValue(ref iniConfig, CERTS_PATH, rootViewModel.CertificatesPath);
					WriteIniValue(ref iniConfig, NGINX_CONFIG_PATH, networkConfig.NginxConfigPath);
					WriteIniValue(ref iniConfig, RPA_HOSTNAME, networkConfig.MachineHostname);

					// Written as "host:port", for example "zk1:2181", the form
					// TryParseZookeeperUrl reads back.
					WriteIniValue(ref iniConfig, ZOOKEEPER_URL, networkConfig.ZookeeperHostname + ':' + networkConfig.ZookeeperPort);
					if (networkConfig.HighlyAvailableSetup)
					{
						WriteIniValue(ref iniConfig, HIGHLY_AVAILABLE_SETUP, "true");
						WriteIniValue(ref iniConfig, ZOOKEEPER2_URL, networkConfig.ZookeeperHostname2 + ':' + networkConfig.ZookeeperPort2);
						WriteIniValue(ref iniConfig, ZOOKEEPER3_URL, networkConfig.ZookeeperHostname3 + ':' + networkConfig.ZookeeperPort3);
					}
					else
					{
						// HA off is stored by removing the keys rather than writing false. On
						// load, an absent key has the same effect.
						RemoveIniKey(ref iniConfig, HIGHLY_AVAILABLE_SETUP);
						RemoveIniKey(ref iniConfig, ZOOKEEPER2_URL);
						RemoveIniKey(ref iniConfig, ZOOKEEPER3_URL);
					}
				}
				else
				{
					// Non-Prod saves strip every network key, so the file carries no network
					// values from an earlier Prod setup.
					RemoveIniKey(ref iniConfig, CERTS_PATH);
					RemoveIniKey(ref iniConfig, NGINX_CONFIG_PATH);
					RemoveIniKey(ref iniConfig, RPA_HOSTNAME);
					RemoveIniKey(ref iniConfig, ZOOKEEPER_URL);
					RemoveIniKey(ref iniConfig, HIGHLY_AVAILABLE_SETUP);
					RemoveIniKey(ref iniConfig, ZOOKEEPER2_URL);
					RemoveIniKey(ref iniConfig, ZOOKEEPER3_URL);
				}
				
				// Bots
				var bots = rootViewModel.Bots;
				for (int i = 0; i < bots.Count; i++)
				{
					String configKey = i == 0 ? BOT_MASTER : BOT_UNIT + i;
					// The field order must match ParseBot. A null WorkerPort or Fleet becomes an
					// empty field, for example "5000;;robot;".
					String configValue = String.Format("{0};{1};{2};{3}", bots[i].AgentPort, bots[i].WorkerPort, bots[i].Username, bots[i].Fleet);
					WriteIniValue(ref iniConfig, configKey, configValue);
				}

				// Delete old bots if needed
				if (keepBotsSection)
				{
					// Unit keys from bots.Count up to 99 are removed. Otherwise, after the list
					// shrinks, the next load would read the old units back.
					for (int i = bots.Count; i <= Bot.MAX_BOT_COUNT; i++)
					{
						RemoveIniKey(ref iniConfig, BOT_UNIT + i);
					}
				}

				File.WriteAllText(configPath, iniConfig.TrimEnd('\n', '\r', ' '));
				return true;
			}
			catch (Exception e)
			{
				Logger.Info("Cannot save configuration. Exception: {0}", e.ToString());
				return false;
			}
		}


		/// <summary>
		/// Replace "key" value in the INI-config to the new "value".
		/// If value for the "key" there is no, add key-value pair into the end of the config. 
		/// </summary>
		/// <param name="config">Config where the value will be replaced or added</param>
		/// <param name="key">Key name</param>
		/// <param name="value">New key value</param>
		/// <param name="onlyUpdate">Set true if need to replace value only (without adding new value)</param>
		public static void WriteIniValue(ref String config, String key, String value, bool onlyUpdate = false)
		{
			const int keyGroup = 1;

			// The key goes into the pattern as is and matches ignoring case, anywhere in the file
			// and in any section. Group 1 keeps the key, "=" and its spacing. Group 3 keeps a
			// trailing \r so CRLF line endings survive.
			String pattern = String.Format(@"^([ \t]*{0}[ \t]*=)([ \t]*.*?[ \t]*)(\r?)$", key);

			// Replace only value group
			if (Regex.IsMatch(config, pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase))
			{
				// "${1}" is braced so a value starting with a digit is not read as a group number
				// ("$1" + "8080" would be "$18080"). "$" is doubled so it stays literal, and null
				// is written as empty. Every matching line is replaced.
				config = Regex.Replace(config, pattern, "${" + keyGroup + "}" + (value ?? String.Empty).Replace("$", "$$") + "$3", RegexOptions.Multiline | RegexOptions.IgnoreCase);
			}
			else if (!onlyUpdate)
			{
				// Appending at the end places the key in whatever section comes last. A null value
				// writes "key=".
				config += Environment.NewLine + key + "=" + value;
			}
		}

		/// <summary>
		/// Remove key-value pair from the INI-config.
		/// If there is no key in the config - do nothing
		/// </summary>
		/// <param name="config">Config to remove</param>
		/// <param name="key">Key name to remove</param>
		public static void RemoveIniKey(ref String config, String key)
		{
			// The whole line, including its \n, is removed so no blank line is left. Every
			// matching line in any section goes.
			String pattern = String.Format(@"^[ \t]*{0}[ \t]*=[^\n]*\n?", key);
			config = Regex.Replace(config, pattern, "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
		}


		/// <summary>
		/// Convert INI-config to the key-value tables
		/// </summary>
		/// <param name="iniConfig">INI-config string</param>
		/// <returns>Map with key-value pairs presented in the config</returns>
		private static Hashtable ParseIniFile(String iniConfig)
		{
			Hashtable keyValueConfig = new Hashtable();

			// Section headers and lines without "=" are ignored. The key ends at the first "=", so
			// "a=b=c" gives key "a" and value "b=c". The value is trimmed, and a later duplicate
			// key overwrites an earlier one.
			MatchCollection keyValueMatches = Regex.Matches(
				iniConfig,
				@"^[ \t]*(\S+?)[ \t]*=[ \t]*(.*?)[ \t]*\r?$",
				RegexOptions.Multiline
			);
			foreach (Match match in keyValueMatches)
			{
				// Keys are lowercased so lookups by the lowercase constants work whatever the case
				// in the file. An absent key reads as null.
				keyValueConfig[match.Groups[1].Value.ToLower()] = match.Groups[2].Value;
			}
			return keyValueConfig;
		}


		/// <summary>
		/// Convert bot config from the string format
		/// to the bot config with master/worker ports, username and fleet
		/// </summary>
		/// <param name="configKey">Config key. Used for meaningful logging</param>
		/// <param name="configValue">Config value</param>
		/// <param name="master">true if there is only "master port"</param>
		/// <returns>Converted config value</returns>
		private static Bot ParseBot(String configKey, String configValue, bool master)
		{
			// Null means the key is absent, which ends the worker loop.
			if (configValue == null)
				return null;

			try
			{
				// The limit of 4 keeps any ';' inside the fleet. Fewer than 4 fields, or a
				// non-numeric port, throws and yields null. Only the master may leave worker port
				// and fleet empty. For example, "5000;5001;Bot1;main" gives 5000, 5001, "bot1",
				// "main".
				String[] parameters = configValue.Split(new[] { ';' }, 4);

				Bot bot = new Bot()
				{
					AgentPort = Int32.Parse(parameters[0]),
					WorkerPort = master && parameters[1] == string.Empty ? (int?)null : Int32.Parse(parameters[1]),
					Username = parameters[2].ToLower(),
					Fleet = master && parameters[3] == string.Empty ? null : parameters[3],
				};
				return bot;
			}
			catch (Exception e)
			{
				Logger.Info("Cannot pasre '{0}' configuration '{1}'. Exception: {2}", configKey, configValue, e.ToString());
				return null;
			}
		}


		/// <summary>
		/// Parse the hostname & port for the string in format "&lt;hostname&gt;:&lt;port&gt;"
		/// </summary>
		/// <param name="value">The value to parse</param>
		/// <param name="hostname">Parsed hostname</param>
		/// <param name="port">Parsed port</param>
		/// <returns>Returns false if parsing is failed, otherwise - true</returns>
		private static bool TryParseZookeeperUrl(String value, out String hostname, out int port)
		{
			hostname = String.Empty;
			port = 0;

			if (String.IsNullOrEmpty(value))
				return false;

			// The value is split at the first colon only: "zk:2181" gives "zk" and 2181, while
			// "zk" alone fails. On failure the hostname is still set, but callers ignore it.
			string[] parameters = value.Split(new[] { ':' }, 2);
			hostname = parameters[0];
			if ((parameters.Length == 2) && (int.TryParse(parameters[1], out port)))
				return true;

			Logger.Info("Cannot parse Zookeeper Url value '{0}'.", value);
			return false;
		}
	}
}
