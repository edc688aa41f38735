/*
 * Unit tests that pin the text-editing behaviour of InstallConfigUtility on INI strings. Each test
 * edits a local string through a ref parameter and compares it with an exact expected string. The
 * tests cover how a key's value is replaced or appended, how a key's line is removed, and how key
 * matching ignores case.
 */
using Xunit;

namespace RPA.ManagedBA.Tests
{
    public class InstallConfigUtilityTests
    {
        [Fact]
        public void WriteIniValueReplacesTheValueInPlace()
        {
            string config = "[general]\r\ninstall_dir = C:\\Old\\\r\ninstallation_type=Dev\r\n";

            // The key and the spaces before '=' are kept, the old value and the space after '='
            // are dropped, and the other lines keep their CRLF endings.
            InstallConfigUtility.WriteIniValue(ref config, "install_dir", "D:\\RPA\\");

            Assert.Equal("[general]\r\ninstall_dir =D:\\RPA\\\r\ninstallation_type=Dev\r\n", config);
        }

        [Fact]
        public void WriteIniValueKeepsDigitsAndDollarsLiteral()
        {
            string config = "[general]\nrpa_hostname=old";

            InstallConfigUtility.WriteIniValue(ref config, "rpa_hostname", "8080");
            Assert.Equal("[general]\nrpa_hostname=8080", config);

            // The expected strings show that the value is written exactly as passed, including
            // "$1" and "$$".
            InstallConfigUtility.WriteIniValue(ref config, "rpa_hostname", "a$1b$$");
            Assert.Equal("[general]\nrpa_hostname=a$1b$$", config);
        }

        [Fact]
        public void WriteIniValueAppendsAMissingKeyUnlessOnlyUpdating()
        {
            string config = "[general]";

            // With the trailing true, a key that is missing leaves the text unchanged.
            InstallConfigUtility.WriteIniValue(ref config, "certs_path", "C:\\certs", true);
            Assert.Equal("[general]", config);

            InstallConfigUtility.WriteIniValue(ref config, "certs_path", "C:\\certs");
            // Without the flag, the missing key is appended as "key=value" after
            // Environment.NewLine, whatever line endings the text already uses.
            Assert.Equal("[general]" + System.Environment.NewLine + "certs_path=C:\\certs", config);
        }

        [Fact]
        public void WriteIniValueMatchesTheKeyWhateverItsCase()
        {
            string config = "[general]\nINSTALLATION_TYPE=Dev";

            InstallConfigUtility.WriteIniValue(ref config, "installation_type", "Prod");

            // Only the value changes; the key keeps its stored upper case.
            Assert.Equal("[general]\nINSTALLATION_TYPE=Prod", config);
        }

        [Fact]
        public void RemoveIniKeyTakesTheWholeLine()
        {
            string config = "[general]\r\n  zookeeper2_url = zk2:2181\r\nzookeeper3_url=zk3:2181\r\nbot_master=10000;;user;";

            InstallConfigUtility.RemoveIniKey(ref config, "zookeeper2_url");
            InstallConfigUtility.RemoveIniKey(ref config, "ZOOKEEPER3_URL");

            // Indented keys are removed as well, together with their line breaks, and the last
            // line stays as it was.
            Assert.Equal("[general]\r\nbot_master=10000;;user;", config);
        }
    }
}
