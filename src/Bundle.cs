using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RPA.ManagedBA
{
    /// <summary>
    /// The bundle as described by BootstrapperApplicationData.xml. Model.Initialize fills it.
    /// </summary>
    public class Bundle
    {
        public Bundle()
        {
            this.Packages = new Dictionary<string, BundlePackage>();
            this.Conditions = new List<BundleCondition>();
            this.OverridableVariables = new List<string>();
        }

        public string Name { get; set; }

        public string Id { get; set; }

        public Dictionary<string, BundlePackage> Packages { get; private set; }

        public List<BundleCondition> Conditions { get; private set; }

        public List<string> OverridableVariables { get; private set; }

        /// <summary>
        /// Null until detection finds an upgrade-related bundle.
        /// </summary>
        public RelatedBundle RelatedBundle { get; set; }

        /// <summary>
        /// Returns the space the packages take once installed, in gigabytes as
        /// ComputerUtility.GetFreeDiskSpaceInGigabytes gives the free space.
        /// </summary>
        public double GetRequredDiskSpace()
        {
            return this.Packages.Values.Sum(package => package.InstalledSize) / 1024.0 / 1024.0 / 1024.0;
        }
    }

    /// <summary>
    /// A package of the bundle, from a WixPackageProperties element.
    /// </summary>
    public class BundlePackage
    {
        public BundlePackage(XElement element)
        {
            this.Id = element.Attribute("Package").Value;
            this.Name = (string)element.Attribute("DisplayName");
            this.DisplayInternalUI = (string)element.Attribute("DisplayInternalUI") == "yes";
            this.InstalledSize = (long?)element.Attribute("InstalledSize") ?? 0;
            this.Features = new Dictionary<string, PackageFeature>();
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public bool DisplayInternalUI { get; private set; }

        /// <summary>
        /// The installed size in bytes.
        /// </summary>
        public long InstalledSize { get; private set; }

        public string Source { get; set; }

        public long PackageSize { get; set; }

        public string DownloadUrl { get; set; }

        public Dictionary<string, PackageFeature> Features { get; private set; }

        /// <summary>
        /// Set once the package has run during apply.
        /// </summary>
        public bool Executed { get; set; }
    }

    /// <summary>
    /// A package that the managed BA host installs before the BA runs, from a
    /// WixMbaPrereqInformation element.
    /// </summary>
    public class MBAPrereqPackage
    {
        public MBAPrereqPackage(XElement element)
        {
            this.Id = element.Attribute("PackageId").Value;
        }

        public string Id { get; private set; }
    }

    /// <summary>
    /// A feature of an MSI package, from a WixPackageFeatureInfo element.
    /// </summary>
    public class PackageFeature
    {
        /// <param name="element">The WixPackageFeatureInfo element</param>
        /// <param name="installLevel">The install level of the bundle (Model.InstallLevel)</param>
        public PackageFeature(XElement element, int installLevel)
        {
            this.Id = element.Attribute("Feature").Value;
            this.PackageId = element.Attribute("Package").Value;
        }

        public string Id { get; private set; }

        public string PackageId { get; private set; }
    }

    /// <summary>
    /// A condition the bundle must meet, from a WixBalCondition element; the install flow
    /// evaluates it after detection and shows the message when it is false.
    /// </summary>
    public class BundleCondition
    {
        public BundleCondition(XElement element)
        {
            this.Condition = element.Attribute("Condition").Value;
            this.Message = element.Attribute("Message").Value;
        }

        public string Condition { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// An installed bundle that this one upgrades, as detection reports it.
    /// </summary>
    public class RelatedBundle
    {
        public RelatedBundle(string id, Version version)
        {
            this.Id = id;
            this.Version = version;
        }

        /// <summary>
        /// The related bundle's product code, also the id Burn reports when it removes that bundle.
        /// </summary>
        public string Id { get; private set; }

        public Version Version { get; private set; }

        /// <summary>
        /// The folder the related bundle was installed to, from its persisted INSTALLDIR.
        /// </summary>
        public string InstallDirectory
        {
            get { return BundleUtility.GetBundlePersistedVariable(this.Id, Model.BundleInstallDirectoryVariable); }
        }
    }
}
