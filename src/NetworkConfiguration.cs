/*
 * Holds the network page's fields as bindable properties. Each setter stores the value and raises
 * PropertyChanged under the property's own name, even when the value is unchanged. Two fields
 * start with computed defaults; the rest stay null or zero until loaded or typed.
 */
using System.IO;

namespace RPA.ManagedBA
{
    /// <summary>
    /// The settings of the network page. InstallConfigUtility loads and saves them, and the nginx
    /// dialog of RootViewModel sets the config path.
    /// </summary>
    public class NetworkConfiguration : PropertyNotifyBase
    {
        /// <summary>
        /// This is evaluated when the instance is built, so CustomBA.Model must already exist; the
        /// default is nginx.conf in the bundle's original source folder.
        /// </summary>
        private string nginxConfigPath = Path.Combine(CustomBA.Model.BundleOriginalSourceFolder, "nginx.conf");
        /// <summary>
        /// Filled once at construction from ComputerUtility.GetFQDN; later edits replace it.
        /// </summary>
        private string machineHostname = ComputerUtility.GetFQDN();
        private string zookeeperHostname;
        /// <summary>
        /// The ports stay 0 until a value is loaded or entered.
        /// </summary>
        private int zookeeperPort;
        private bool highlyAvailableSetup;
        private string zookeeperHostname2;
        private int zookeeperPort2;
        private string zookeeperHostname3;
        private int zookeeperPort3;

        /// <summary>
        /// The name passed to OnPropertyChanged must match the property name exactly, or bindings
        /// will not refresh.
        /// </summary>
        public string NginxConfigPath
        {
            get { return this.nginxConfigPath; }
            set
            {
                this.nginxConfigPath = value;
                this.OnPropertyChanged("NginxConfigPath");
            }
        }

        public string MachineHostname
        {
            get { return this.machineHostname; }
            set
            {
                this.machineHostname = value;
                this.OnPropertyChanged("MachineHostname");
            }
        }

        public string ZookeeperHostname
        {
            get { return this.zookeeperHostname; }
            set
            {
                this.zookeeperHostname = value;
                this.OnPropertyChanged("ZookeeperHostname");
            }
        }

        public int ZookeeperPort
        {
            get { return this.zookeeperPort; }
            set
            {
                this.zookeeperPort = value;
                this.OnPropertyChanged("ZookeeperPort");
            }
        }

        /// <summary>
        /// With a highly available setup, the second and third ZooKeeper servers are used too.
        /// </summary>
        public bool HighlyAvailableSetup
        {
            get { return this.highlyAvailableSetup; }
            set
            {
                this.highlyAvailableSetup = value;
                this.OnPropertyChanged("HighlyAvailableSetup");
            }
        }

        public string ZookeeperHostname2
        {
            get { return this.zookeeperHostname2; }
            set
            {
                this.zookeeperHostname2 = value;
                this.OnPropertyChanged("ZookeeperHostname2");
            }
        }

        public int ZookeeperPort2
        {
            get { return this.zookeeperPort2; }
            set
            {
                this.zookeeperPort2 = value;
                this.OnPropertyChanged("ZookeeperPort2");
            }
        }

        public string ZookeeperHostname3
        {
            get { return this.zookeeperHostname3; }
            set
            {
                this.zookeeperHostname3 = value;
                this.OnPropertyChanged("ZookeeperHostname3");
            }
        }

        public int ZookeeperPort3
        {
            get { return this.zookeeperPort3; }
            set
            {
                this.zookeeperPort3 = value;
                this.OnPropertyChanged("ZookeeperPort3");
            }
        }
    }
}
