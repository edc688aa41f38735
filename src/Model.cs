/*
 * Builds the installer's state from the Burn bootstrapper it runs under and exposes it to the rest
 * of the UI. The constructor stores the bootstrapper, creates an empty Bundle and runs Initialize.
 * Initialize reads BootstrapperApplicationData.xml from the assembly's folder. It fills the
 * package dictionary, leaving out managed-host prerequisites, and attaches payload and feature
 * data, conditions and overridable variables. It then applies name=value command-line overrides
 * and picks the starting culture. Most other properties are thin views over engine string
 * variables, where a variable that is not defined reads as null.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace RPA.ManagedBA
{
    public class Model
    {
        /// <summary>
        /// Bootstrapper must be set before Initialize, because Command and Engine read through it.
        /// Bundle must exist first too, because Initialize fills BundlePackages, which is
        /// Bundle.Packages.
        /// </summary>
        public Model(BootstrapperApplication bootstrapper)
        {
            this.Bootstrapper = bootstrapper;
            this.Bundle = new Bundle();
            this.Initialize();
        }

        /// <summary>
        /// Gets the bootstrapper application this model is running under.
        /// </summary>
        public BootstrapperApplication Bootstrapper
        {
            get;
            private set;
        }

        public Command Command
        {
            get
            {
                return this.Bootstrapper.Command;
            }
        }

        public Engine Engine
        {
            get
            {
                return this.Bootstrapper.Engine;
            }
        }

        public Bundle Bundle
        {
            get;
            private set;
        }

        /// <summary>
        /// FailureMessage treats this as a Win32 error code when no explicit message has been set.
        /// </summary>
        public int Result
        {
            get;
            set;
        }

        public ApplyRestart RestartResult
        {
            get;
            set;
        }

        public List<CultureInfo> SupportedCultures
        {
            get;
            private set;
        }

        /// <summary>
        /// Fixed at 1 and passed to every PackageFeature that Initialize builds.
        /// </summary>
        public int InstallLevel
        {
            get { return 1; }
        }


        /// <summary>
        /// Reads the engine indexer directly, skipping the Contains check that
        /// GetBundleStringVariable performs, so this gets no null fallback.
        /// </summary>
        public string BundleOriginalSourceFolder
        {
            get { return this.Engine.StringVariables[BurnBundleOriginalSourceFolderVariable]; }
        }

        /// <summary>
        /// True only when apply reported a restart (RestartResult is not None) and the command
        /// line's Restart value ranks above Never.
        /// </summary>
        public bool RestartRequired
        {
            get
            {
                return this.RestartResult != ApplyRestart.None && this.Command.Restart > Restart.Never;
            }
        }

        private bool? restartAllowed;
        /// <summary>
        /// A value set explicitly always wins. Otherwise, with Full or higher display, a required
        /// restart is allowed only if the command's Restart ranks above Prompt. With lower display
        /// it is allowed, and with no required restart it is false.
        /// </summary>
        public bool RestartAllowed
        {
            get
            {
                if (this.restartAllowed != null)
                {
                    return this.restartAllowed.Value;
                }

                if (this.RestartRequired)
                {
                    if (this.Command.Display >= Display.Full)
                    {
                        return this.Command.Restart > Restart.Prompt;
                    }

                    // If the engine will prompt we'll always let it prompt.
                    return true;
                }

                return false;
            }

            set
            {
                this.restartAllowed = value;
            }
        }

        private string failureMessage;
        /// <summary>
        /// If no message was set, the fallback is the system text for the Win32 code in Result. For
        /// example, a Result of 5 yields the OS description of error 5.
        /// </summary>
        public string FailureMessage
        {
            get
            {
                if (String.IsNullOrEmpty(this.failureMessage))
                {
                    return (new System.ComponentModel.Win32Exception(this.Result)).Message;
                }

                return this.failureMessage;
            }

            set
            {
                this.failureMessage = value;
            }
        }

        /// <summary>
        /// Shares the dictionary owned by Bundle and is keyed by package Id, so anything added here
        /// also appears in Bundle.Packages.
        /// </summary>
        public Dictionary<string, BundlePackage> BundlePackages
        {
            get
            {
                return this.Bundle.Packages;
            }
        }

        private Version version;
        /// <summary>
        /// Read from the engine only on first access and cached in the field from then on.
        /// </summary>
        public Version Version
        {
            get
            {
                if (null == this.version)
                {
                    this.version = this.Engine.VersionVariables[BurnBundleVersionVariable];
                }

                return version;
            }
        }

        public bool Elevated
        {
            get
            {
                // A variable that is missing comes back as null, so it compares unequal to "1" and
                // reads as not elevated.
                return this.GetBundleStringVariable(BurnBundleElevated) == "1";
            }
        }

        public string InstallDirectory
        {
            get { return this.GetBundleStringVariable(BundleInstallDirectoryVariable); }
            set { this.SetBundleStringVariable(BundleInstallDirectoryVariable, value); }
        }

        public string InstallConfig
        {
            get { return this.GetBundleStringVariable(BundleInstallConfigVariable); }
            set { this.SetBundleStringVariable(BundleInstallConfigVariable, value); }
        }

        public InstallationType InstallationType { get; set; }

        public string LayoutDirectory
        {
            get { return this.GetBundleStringVariable(BurnBundleLayoutDirectoryVariable); }
            set { this.SetBundleStringVariable(BurnBundleLayoutDirectoryVariable, value); }
        }

        public bool LaunchRequested
        {
            get
            {
                // Per UX guidelines, the default state of the Launch action is checked, so that the program will start after installing.
                // However, by setting the variable, the user can pass in a command line argument to adjust the default state.
                // The "/passive" command line argument will suppress the user interface as if it was set to unchecked (meaning don't launch the app).
                // For example: start /wait .\RPASetup.exe /passive LAUNCH=1, start /wait .\RPASetup.exe /passive LAUNCH=0
                var value = this.GetBundleStringVariable(BundleLaunchVariable);
                // && binds tighter than ||. So "1" launches at any display level, a missing or
                // empty value launches only with Full display, and "0" or any other text never
                // launches.
                return "1" == value || String.IsNullOrEmpty(value) && Display.Full == Command.Display;
            }
            set
            {
                this.SetBundleStringVariable(BundleLaunchVariable, value ? "1" : "0");
            }
        }

        private CultureInfo currentCulture;
        /// <summary>
        /// The setter ignores a value that equals the current one, is not in SupportedCultures, or
        /// is rejected by SetCulture. Only an accepted culture updates the field and the LANG
        /// variable, so the two stay in step.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return this.currentCulture; }
            set
            {
                if (this.currentCulture != value && this.SupportedCultures.Contains(value) && LocalizationUtility.SetCulture(value))
                {
                    this.currentCulture = value;
                    this.SetBundleStringVariable(BundleLanguageVariable, value.Name);
                }
            }
        }

        public string LaunchProduct
        {
            get
            {
                var arg = this.GetBundleStringVariable(BundleProductLauncherVariable);

                // Non-empty values are passed through the engine's FormatString, which expands
                // variable references inside them. A null or empty value is returned unchanged.
                if (!string.IsNullOrEmpty(arg))
                    return this.Engine.FormatString(arg);

                return arg;
            }
        }

        public string RPAPackageLogPath
        {
            get
            {
                return this.GetBundleStringVariable(BurnBundleRPAPackageLog);
            }
        }

        public LaunchAction PlannedAction { get; set; }

        /// <summary>
        /// Reads the manifest and builds packages, payloads, features, conditions and overridable
        /// variables, then handles the command line and culture. The order matters, because later
        /// steps depend on data loaded by earlier ones.
        /// </summary>
        public void Initialize()
        {
            XElement data = this.GetApplicationData(BootstrapperApplicationDataFile);

            // Requires a WixBundleProperties element with DisplayName and Id attributes. The
            // Element and Attribute calls return null when these are absent, and .Value then
            // throws.
            this.Bundle.Name = data.Element(this.ManifestNamespace + "WixBundleProperties").Attribute("DisplayName").Value;
            this.Bundle.Id = data.Element(this.ManifestNamespace + "WixBundleProperties").Attribute("Id").Value;
            // Prerequisite ids are gathered first so that the package query below can drop any
            // package sharing an id with one of them.
            var mbaPrereqs = data.Descendants(this.ManifestNamespace + "WixMbaPrereqInformation")
                                .Select(x => new MBAPrereqPackage(x)).ToList();

            // Get package information.
            var bundlePkgs = data.Descendants(this.ManifestNamespace + "WixPackageProperties")
                                .Select(x => new BundlePackage(x))
                                .Where(pkg => !mbaPrereqs.Any(preReq => preReq.Id == pkg.Id));
            // Dictionary.Add throws on a duplicate key, so two WixPackageProperties entries with
            // the same Id abort Initialize.
            foreach (BundlePackage pkg in bundlePkgs)
            {
                this.BundlePackages.Add(pkg.Id, pkg);
            }

            // Add payload information.
            foreach (XElement payload in data.Descendants(this.ManifestNamespace + "WixPayloadProperties"))
            {
                // The payload's Payload attribute is matched against package ids. Payloads without
                // a matching package, including those of filtered-out prerequisites, are skipped.
                string packageId = payload.Attribute("Payload").Value;
                BundlePackage package;
                if (this.BundlePackages.TryGetValue(packageId, out package))
                {
                    package.Source = payload.Attribute("Name").Value;
                    package.PackageSize = long.Parse(payload.Attribute("Size").Value);
                    // DownloadUrl is optional, so it is read only when present.
                    if (payload.Attribute("DownloadUrl") != null)
                    {
                        package.DownloadUrl = payload.Attribute("DownloadUrl").Value;
                    }
                }
            }

            // Add feature information
            foreach (XElement featureInfo in data.Descendants(this.ManifestNamespace + "WixPackageFeatureInfo"))
            {
                PackageFeature feature = new PackageFeature(featureInfo, this.InstallLevel);
                // The indexer throws if a feature names a package that is not in the dictionary,
                // for instance one removed as a prerequisite.
                BundlePackage package = BundlePackages[feature.PackageId];
                package.Features.Add(feature.Id, feature);
            }

            // Get conditions
            this.Bundle.Conditions.AddRange(data.Descendants(this.ManifestNamespace + "WixBalCondition").Select(x => new BundleCondition(x)));

            // Get overridable variables
            this.Bundle.OverridableVariables.AddRange(
                data.Descendants(this.ManifestNamespace + "WixStdbaOverridableVariable").Select(x => x.Attribute("Name").Value));

            // Must follow the overridable-variable load, because ProcessCommandLine accepts only
            // names already in that list.
            this.ProcessCommandLine();

            // Loaded before CurrentCulture is assigned, because the setter checks
            // SupportedCultures.Contains.
            this.SupportedCultures = LocalizationUtility.GetSupportedCultures();
            // LANG may already have been changed by a command-line override a few lines above, so
            // that override feeds into the initial choice.
            this.CurrentCulture = LocalizationUtility.GetInitialCulture(this.GetBundleStringVariable(BundleLanguageVariable), this.SupportedCultures);
        }

        /// <summary>
        /// Resolves the file against the folder of this assembly, not the working directory. It
        /// reads the whole file, parses it and returns the root element.
        /// </summary>
        public XElement GetApplicationData(string xmlFile)
        {
            string mbaDirectory = Path.GetDirectoryName(this.GetType().Assembly.Location);
            string filePath = Path.Combine(mbaDirectory, xmlFile);

            using (var reader = new StreamReader(filePath))
            {
                string content = reader.ReadToEnd();
                XDocument document = XDocument.Parse(content);
                return document.Root;
            }
        }

        private void ProcessCommandLine()
        {
            Logger.Info("Processing command line arguments.");

            var commandLineArgs = this.Command.GetCommandLineArgs();
            foreach (var arg in commandLineArgs)
            {
                // The name is everything before the first '=' and the value is a non-empty rest.
                // "A=b=c" gives name A and value "b=c", while "LAUNCH=" does not match.
                Match opt = Regex.Match(arg, @"^(?<name>[^=]+)=(?<value>.+)$");
                // Arguments that do not match, or whose name is not overridable, are ignored
                // without any message.
                if (opt.Success && this.Bundle.OverridableVariables.Contains(opt.Groups["name"].Value))
                {
                    this.Engine.StringVariables[opt.Groups["name"].Value] = opt.Groups["value"].Value;
                }
            }
        }

        /// <summary>
        /// Runs only when CONFIG is empty. It copies rpa_config.ini from the related bundle's
        /// install folder into rpa_update.ini in this bundle's source folder, repointing the
        /// certificate and nginx paths, and makes that copy the CONFIG. Any exception, including a
        /// missing related bundle, is logged and swallowed.
        /// </summary>
        public void GetConfigurationFromRelatedBundle()
        {
            var relatedBundle = this.Bundle.RelatedBundle;
            try
            {
                if (string.IsNullOrEmpty(this.InstallConfig))
                {
                    string configFile = Path.Combine(relatedBundle.InstallDirectory, "rpa_config.ini");
                    if (File.Exists(configFile))
                    {
                        var updateConfig = Path.Combine(this.BundleOriginalSourceFolder, "rpa_update.ini");
                        Logger.Info("Custom BA - get configuration '{0}' from related bundle to '{1}'", configFile, updateConfig);
                        var txt = File.ReadAllText(configFile);

                        // fix certificate path
                        InstallConfigUtility.WriteIniValue(ref txt, "certs_path", CustomBA.Model.BundleOriginalSourceFolder, true);
                        InstallConfigUtility.WriteIniValue(ref txt, "nginx_config_path", Path.Combine(CustomBA.Model.BundleOriginalSourceFolder,"nginx.conf"), true);

                        // Overwrites any existing rpa_update.ini in the source folder with the
                        // rewritten text.
                        File.WriteAllText(updateConfig, txt);

                        this.InstallConfig = updateConfig;
                    }
                    else
                    {
                        Logger.Info("Custom BA - cannot find configuration file '{0}' from related bundle", configFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Custom BA - get configuration from related bundle was failed");
            }
        }

        /// <summary>
        /// Returns null for an undefined variable, which is why callers test with IsNullOrEmpty
        /// rather than catching an error.
        /// </summary>
        private string GetBundleStringVariable(string variableName)
        {
            if (this.Engine.StringVariables.Contains(variableName))
            {
                return this.Engine.StringVariables[variableName];
            }
            return null;
        }

        private void SetBundleStringVariable(string variableName, string value)
        {
            this.Engine.StringVariables[variableName] = value;
        }

        private const string BootstrapperApplicationDataFile = "BootstrapperApplicationData.xml";

        // Burn variables
        internal const string BundleInstallDirectoryVariable = "INSTALLDIR";
        private const string BundleLaunchVariable = "LAUNCH";
        internal const string BundleLanguageVariable = "LANG";
        private const string BundleInstallConfigVariable = "CONFIG";
        private const string BundleProductLauncherVariable = "ProductLauncher";
        private const string BurnBundleLayoutDirectoryVariable = "WixBundleLayoutDirectory";
        private const string BurnBundleOriginalSourceFolderVariable = "WixBundleOriginalSourceFolder";
        private const string BurnBundleOriginalSourceVariable = "WixBundleOriginalSource";
        private const string BurnBundleVersionVariable = "WixBundleVersion";
        private const string BurnBundleElevated = "WixBundleElevated";
        private const string BurnBundleRPAPackageLog = "WixBundleLog_RPA";

        /// <summary>
        /// Every element lookup in Initialize is qualified with this namespace, so elements outside
        /// it are not found.
        /// </summary>
        public XNamespace ManifestNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
    }
}
