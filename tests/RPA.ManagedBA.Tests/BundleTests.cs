/*
 * Checks the disk-space sum over the packages, and reading a related bundle's install folder from
 * its cached state through the registry.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace RPA.ManagedBA.Tests
{
    public class BundleTests
    {
        /// <summary>
        /// The elements are built in the BootstrapperApplicationData namespace, as that XML uses
        /// it.
        /// </summary>
        private static readonly XNamespace Data = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        private static BundlePackage Package(string id, string installedSize)
        {
            return new BundlePackage(new XElement(Data + "WixPackageProperties",
                new XAttribute("Package", id), new XAttribute("DisplayName", id), new XAttribute("InstalledSize", installedSize)));
        }

        [Fact]
        public void RequiredDiskSpaceIsTheInstalledSizesInGigabytes()
        {
            var bundle = new Bundle();
            // 1073741824 bytes is 1 GiB and 536870912 is 0.5 GiB, so dividing the 1610612736-byte
            // sum by 1024 three times gives exactly 1.5.
            bundle.Packages.Add("RPA", Package("RPA", "1073741824"));
            bundle.Packages.Add("Agent", Package("Agent", "536870912"));

            Assert.Equal(1.5, bundle.GetRequredDiskSpace());
        }

        [Fact]
        public void RelatedBundleInstallDirectoryIsReadFromItsPersistedState()
        {
            // A fresh braced GUID keeps the uninstall key and the cache folder from clashing with
            // a real bundle.
            string id = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            string keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + id;
            string cache = Path.Combine(Path.GetTempPath(), id);
            Directory.CreateDirectory(cache);
            RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            try
            {
                // With no uninstall key yet, InstallDirectory is null.
                Assert.Null(new RelatedBundle(id, new Version(1, 0)).InstallDirectory);

                File.WriteAllText(Path.Combine(cache, "state.rsm"), "\u0003\u0000LANG\u0001\u0000\u0001\u0000en\u0000INSTALLDIR\u0001\u0000\u0001\u0000D:\\RPA\\\u0000", Encoding.Unicode);
                using (RegistryKey key = hive.CreateSubKey(keyPath))
                {
                    // BundleCachePath names an executable inside the cache folder, and the
                    // state.rsm beside it supplies the expected folder.
                    key.SetValue("BundleCachePath", Path.Combine(cache, "RPASetup.exe"));
                }

                Assert.Equal("D:\\RPA\\", new RelatedBundle(id, new Version(1, 0)).InstallDirectory);
            }
            finally
            {
                // Both the key and the folder are removed even when an assert fails.
                hive.DeleteSubKeyTree(keyPath, false);
                Directory.Delete(cache, true);
            }
        }
    }
}
