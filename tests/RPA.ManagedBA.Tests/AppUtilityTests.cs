/*
 * Checks that GetPrevInstallDirectory reads InstallDir from the 32-bit HKLM view and treats a
 * blank value as absent.
 */
using Microsoft.Win32;
using Xunit;

namespace RPA.ManagedBA.Tests
{
    public class AppUtilityTests
    {
        private const string KeyPath = @"Software\FenvalioRPA";

        [Fact]
        public void PreviousInstallDirectoryComesFromTheRegistry()
        {
            // Writing under HKLM needs the tests to run with administrator rights.
            RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            try
            {
                using (RegistryKey key = hive.CreateSubKey(KeyPath))
                {
                    key.SetValue("InstallDir", "   ");
                }
                Assert.Null(AppUtility.GetPrevInstallDirectory());

                using (RegistryKey key = hive.CreateSubKey(KeyPath))
                {
                    key.SetValue("InstallDir", @"E:\RPA\");
                }
                Assert.Equal(@"E:\RPA\", AppUtility.GetPrevInstallDirectory());
            }
            finally
            {
                // Deletes the key even if an assert failed; false means a missing key raises no
                // error.
                hive.DeleteSubKeyTree(KeyPath, false);
            }
        }
    }
}
