/*
 * Drives the installer's wizard window. It holds the current wizard page and a stack of earlier
 * pages for Back, and it exposes lazily created commands for navigation, cancel, restart, log and
 * link opening, folder and file pickers, and bot list editing. It also reports validation errors
 * by property name. Install directory, installation type, planned action, culture and launch
 * request are read from and written to CustomBA.Model, while the certificates path, bot lists,
 * license acceptance and rollback flag live in fields here. Setters also announce dependent
 * properties such as CloseDisabled, ShowNextButton and ShowInstallButton so that bindings refresh,
 * and NextCommand checks the view's validator before it changes page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
namespace RPA.ManagedBA
{
    public class RootViewModel : PropertyNotifyBase, IDataErrorInfo
    {
        private IRelayCommand cancelCommand;
        private ICommand restartCommand;
        private ICommand closeCommand;
        private ICommand openLogCommand;
        private ICommand openUrlCommand;
        private ICommand selectInstallFolderCommand;
        private ICommand selectCertificatesCommand;
        private ICommand selectNginxConfigCommand;
        private ICommand toggleLicenseCommand;
        private ICommand nextCommand;
        private ICommand backCommand;
        private ICommand addBotCommand;
        private ICommand removeBotCommand;
        private bool cancelEnabled = true;
        private bool canceled;
        private bool rollback;
        private bool licenseAccepted;
        /// <summary>
        /// Starts at the bundle's original source folder until the user picks another folder.
        /// </summary>
        private string certificatesPath = CustomBA.Model.BundleOriginalSourceFolder;
        private List<Issue> issues;
        /// <summary>
        /// Holds the pages left through Next or the license link, not the current page; BackCommand
        /// pops the top entry to return to it.
        /// </summary>
        private Stack<WizardPage> pageChain = new Stack<WizardPage>();
        private InstallationState installState;
        private DetectionState detectState;
        private WizardPage wizardPage;
        private NetworkConfiguration networkConfiguration = new NetworkConfiguration();
        /// <summary>
        /// Two separate bot lists: Bots returns serverProdBots for a multi-bot install and devBots
        /// otherwise, so switching installation type changes the list shown while the other list
        /// keeps its edits.
        /// </summary>
        private ObservableCollection<Bot> serverProdBots;
        private ObservableCollection<Bot> devBots;
        /// <summary>
        /// Built and lower-cased once, when the view model is created.
        /// </summary>
        private List<string> users = UserUtility.GetUsers(true).Select(x => x.ToLower()).ToList();
        /// <summary>
        /// Read once; together with a Prod installation type it turns on multi-bot editing.
        /// </summary>
        private bool multipleBotSupport = ComputerUtility.IsWindowsServer();
        /// <summary>
        /// Seeds both bot lists. The dev list gets one bot for the current user with the start
        /// agent and worker ports and the default fleet. The server list gets a first bot for the
        /// current user with only the start agent port, then a second bot on agent port 10001 with
        /// the start worker port and the default fleet, which meets the two-bot minimum that Bots
        /// validation asks for.
        /// </summary>
        public RootViewModel()
        {
            InstallationViewModel = new InstallationViewModel(this);
            ProgressViewModel = new ProgressViewModel(this);
            LicenseAgreementDocument = GetLicenseAgreementDocument();
            devBots = new ObservableCollection<Bot>();
            devBots.Add(new Bot { AgentPort = Bot.AGENT_START_PORT, WorkerPort = Bot.WORKER_START_PORT, Username = UserUtility.GetCurrentUserName().ToLower(), Fleet = Bot.DEFAULT_FLEET });
            serverProdBots = new ObservableCollection<Bot>();
            serverProdBots.Add(new Bot { AgentPort = Bot.AGENT_START_PORT, Username = UserUtility.GetCurrentUserName().ToLower() });
            serverProdBots.Add(new Bot { AgentPort = 10001, WorkerPort = Bot.WORKER_START_PORT, Fleet = Bot.DEFAULT_FLEET });
        }
        public InstallationViewModel InstallationViewModel { get; private set; }
        public ProgressViewModel ProgressViewModel { get; private set; }
        public IntPtr ViewWindowHandle { get; set; }
        public BundlePackage CurrentPackage { get; set; }
        public FlowDocument LicenseAgreementDocument { get; private set; }
        /// <summary>
        /// True only when a package is current, it asks for its own UI, and the planned action is
        /// neither uninstall nor repair.
        /// </summary>
        public bool ShowInternalUIForCurrentPackage
        {
            get
            {
                return CurrentPackage != null && CurrentPackage.DisplayInternalUI &&
                    CustomBA.Model.PlannedAction != LaunchAction.Uninstall && CustomBA.Model.PlannedAction != LaunchAction.Repair;
            }
        }
        /// <summary>
        /// Handles the window's Closing event. When CloseDisabled is true, the close is refused
        /// outright. While waiting, planning or applying, the cancel prompt runs if the command
        /// allows it, and the window stays open unless the run is canceled and the state is
        /// Waiting. For example, confirming during Applying sets Canceled but keeps the window
        /// open, while confirming during Waiting lets it close. In any other state the close goes
        /// through.
        /// </summary>
        public void WindowClosing(object sender, CancelEventArgs e)
        {
            if (CloseDisabled)
            {
                e.Cancel = true;
            }
            else if (InstallState == InstallationState.Waiting || InstallState == InstallationState.Planning || InstallState == InstallationState.Applying)
            {
                if (CancelCommand.CanExecute(null))
                {
                    CancelCommand.Execute(null);
                }
                e.Cancel = !Canceled || InstallState != InstallationState.Waiting;
            }
        }
        public string Version { get { return CustomBA.Model.Version.ToString(); } }
        /// <summary>
        /// Culture choice is offered only when more than one culture is supported and the state is
        /// Waiting or Help.
        /// </summary>
        public bool LocalizationEnable { get { return this.SupportedCultures.Count > 1 && (InstallState == InstallationState.Waiting || InstallState == InstallationState.Help); } }
        public List<System.Globalization.CultureInfo> SupportedCultures { get { return CustomBA.Model.SupportedCultures; } }
        public System.Globalization.CultureInfo CurrentCulture
        {
            get { return CustomBA.Model.CurrentCulture; }
            set
            {
                if (value != CustomBA.Model.CurrentCulture)
                {
                    CustomBA.Model.CurrentCulture = value;
                    OnPropertyChanged("CurrentCulture");
                }
            }
        }
        public ICommand CloseCommand
        {
            get
            {
                if (this.closeCommand == null)
                {
                    this.closeCommand = new RelayCommand(param => CustomBA.View.Close());
                }
                return this.closeCommand;
            }
        }
        public bool CloseDisabled
        {
            // True during Planning or Applying once the user has canceled or cancel has been
            // disabled; WindowClosing then refuses the close.
            get { return (canceled || !cancelEnabled) && (InstallState == InstallationState.Planning || InstallState == InstallationState.Applying); }
        }
        public IRelayCommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    // Shows a Yes/No confirmation and sets Canceled on Yes. The command can run
                    // only while cancel is enabled and nothing is canceled yet, so after a Yes the
                    // prompt is not offered again.
                    this.cancelCommand = new RelayCommand(
                        param =>
                        {
                            // The Canceled getter takes the same lock, so a read of Canceled on
                            // another thread waits until the user answers the prompt and the flag
                            // is set.
                            lock (this)
                            {
                                string message = Application.Current.Resources["ApplicationCancelConfirm"].ToString();
                                string caption = string.Format(Application.Current.Resources["MessageCaption"].ToString(), CustomBA.Model.Bundle.Name);
                                if (MessageBoxResult.Yes == System.Windows.MessageBox.Show(CustomBA.View, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
                                {
                                    Canceled = true;
                                    Logger.Info("Custom BA: user canceled execution.");
                                }
                            }
                        },
                        param => this.CancelEnabled && !this.Canceled
                    );
                }
                return this.cancelCommand;
            }
        }
        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set
            {
                if (this.cancelEnabled != value)
                {
                    this.cancelEnabled = value;
                    OnPropertyChanged("CancelEnabled");
                    OnPropertyChanged("CloseDisabled");
                    // The can-execute refresh goes through CustomBA.Dispatcher.Invoke, so it runs
                    // on that dispatcher's thread whichever thread sets CancelEnabled.
                    CustomBA.Dispatcher.Invoke(() => CancelCommand.UpdateCanExecuteState());
                }
            }
        }
        public bool Canceled
        {
            get { lock (this) { return this.canceled; } }
            set
            {
                if (this.canceled != value)
                {
                    this.canceled = value;
                    OnPropertyChanged("Canceled");
                    OnPropertyChanged("CloseDisabled");
                }
            }
        }
        public ICommand RestartCommand
        {
            get
            {
                if (this.restartCommand == null)
                {
                    // Marks restart as allowed on the model before closing the view; offered only
                    // when a restart is required and the command's restart mode is Prompt.
                    this.restartCommand = new RelayCommand(
                        param =>
                        {
                            CustomBA.Model.RestartAllowed = true;
                            CustomBA.View.Close();
                        },
                        param => CustomBA.Model.RestartRequired && CustomBA.Model.Command.Restart == Restart.Prompt
                    );
                }
                return this.restartCommand;
            }
        }
        /// <summary>
        /// Evaluates the restart command's can-execute rule on each read; nothing in this class
        /// raises a change notification for it.
        /// </summary>
        public bool RestartEnabled { get { return RestartCommand.CanExecute(this); } }
        public ICommand OpenLogCommand
        {
            get
            {
                if (this.openLogCommand == null)
                {
                    this.openLogCommand = new RelayCommand(
                        param => CustomBA.OpenLog()
                    );
                }
                return this.openLogCommand;
            }
        }
        public ICommand OpenUrlCommand
        {
            get
            {
                if (this.openUrlCommand == null)
                {
                    this.openUrlCommand = new RelayCommand(
                        param => CustomBA.LaunchProcess(((Uri)param).ToString())
                    );
                }
                return this.openUrlCommand;
            }
        }
        public ICommand SelectInstallFolderCommand
        {
            get
            {
                if (this.selectInstallFolderCommand == null)
                {
                    this.selectInstallFolderCommand = new RelayCommand(
                        param =>
                        {
                            // A WinForms folder dialog owned by the WPF window through a
                            // WindowWrapper on ViewWindowHandle; it opens on the current directory
                            // only if that directory exists.
                            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                            {
                                dialog.RootFolder = Environment.SpecialFolder.MyComputer;
                                if (Directory.Exists(InstallDirectory))
                                {
                                    dialog.SelectedPath = InstallDirectory;
                                }
                                if (dialog.ShowDialog(new WindowWrapper(this.ViewWindowHandle)) == System.Windows.Forms.DialogResult.OK)
                                {
                                    // Goes through the InstallDirectory setter, which normalizes
                                    // the path and announces the disk space change.
                                    InstallDirectory = dialog.SelectedPath;
                                }
                            }
                        }
                    );
                }
                return this.selectInstallFolderCommand;
            }
        }
        public ICommand SelectCertificatesCommand
        {
            get
            {
                if (this.selectCertificatesCommand == null)
                {
                    this.selectCertificatesCommand = new RelayCommand(
                        param =>
                        {
                            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                            {
                                dialog.RootFolder = Environment.SpecialFolder.MyComputer;
                                dialog.ShowNewFolderButton = false;
                                if (Directory.Exists(CertificatesPath))
                                {
                                    dialog.SelectedPath = CertificatesPath;
                                }
                                if (dialog.ShowDialog(new WindowWrapper(this.ViewWindowHandle)) == System.Windows.Forms.DialogResult.OK)
                                {
                                    CertificatesPath = dialog.SelectedPath;
                                }
                            }
                        }
                    );
                }
                return this.selectCertificatesCommand;
            }
        }
        public ICommand SelectNginxConfigCommand
        {
            get
            {
                if (this.selectNginxConfigCommand == null)
                {
                    this.selectNginxConfigCommand = new RelayCommand(
                        param =>
                        {
                            using (var dialog = new System.Windows.Forms.OpenFileDialog())
                            {
                                // The Path helpers can throw on a malformed NginxConfigPath; a
                                // failure just leaves the dialog without a preselected file and
                                // folder.
                                try
                                {
                                    dialog.FileName = Path.GetFileName(NetworkConfiguration.NginxConfigPath);
                                    dialog.InitialDirectory = Path.GetDirectoryName(NetworkConfiguration.NginxConfigPath);
                                }
                                catch
                                {
                                }
                                if (dialog.ShowDialog(new WindowWrapper(this.ViewWindowHandle)) == System.Windows.Forms.DialogResult.OK)
                                {
                                    NetworkConfiguration.NginxConfigPath = dialog.FileName;
                                }
                            }
                        }
                    );
                }
                return this.selectNginxConfigCommand;
            }
        }
        public ICommand NextCommand
        {
            get
            {
                if (this.nextCommand == null)
                {
                    // Moves only after the view validates, and pushes the current page so that
                    // Back can return to it. The command can run only where GetNextWizardPage
                    // gives a real page.
                    this.nextCommand = new RelayCommand(
                        param =>
                        {
                            if (!Validator.Validate(CustomBA.View))
                            {
                                return;
                            }
                            WizardPage nextWizardPage = GetNextWizardPage(WizardPage);
                            if (nextWizardPage != WizardPage.None)
                            {
                                pageChain.Push(WizardPage);
                                WizardPage = nextWizardPage;
                            }
                        },
                        param => GetNextWizardPage(WizardPage) != WizardPage.None
                    );
                }
                return this.nextCommand;
            }
        }
        public ICommand BackCommand
        {
            get
            {
                if (this.backCommand == null)
                {
                    this.backCommand = new RelayCommand(
                        param =>
                        {
                            // Pops only when the top entry is a real page; the can-execute rule
                            // checks only that the stack is not empty.
                            if (pageChain.Count > 0 && pageChain.Peek() != WizardPage.None)
                            {
                                WizardPage = pageChain.Pop();
                            }
                        },
                        param => pageChain.Count > 0
                    );
                }
                return this.backCommand;
            }
        }
        /// <summary>
        /// Present opens on Uninstall; every other detection state, Older included, opens on
        /// Welcome.
        /// </summary>
        private WizardPage GetFirstWizardPage()
        {
            if (DetectState == DetectionState.Present)
            {
                return WizardPage.Uninstall;
            }

            return WizardPage.Welcome;
        }
        /// <summary>
        /// Fixed page order. Dev goes Welcome, InstallDir, InstallationType, BotsConfiguration.
        /// Prod goes Welcome, InstallDir, InstallationType, Certificates, NetworkConfiguration,
        /// BotsConfiguration. MaintenanceWelcome leads to Uninstall only for a planned uninstall.
        /// Any page without a case, such as BotsConfiguration, LicenseAgreement or Uninstall,
        /// returns None, which hides and disables Next.
        /// </summary>
        private WizardPage GetNextWizardPage(WizardPage wizardPage)
        {
            switch (wizardPage)
            {
                case WizardPage.Welcome:
                    return WizardPage.InstallDir;
                case WizardPage.InstallDir:
                    return WizardPage.InstallationType;
                case WizardPage.InstallationType:
                    if (InstallationType != RPA.ManagedBA.InstallationType.Prod)
                    {
                        return WizardPage.BotsConfiguration;
                    }
                    else
                    {
                        return WizardPage.Certificates;
                    }
                case WizardPage.Certificates:
                    return WizardPage.NetworkConfiguration;
                case WizardPage.NetworkConfiguration:
                    return WizardPage.BotsConfiguration;
                case WizardPage.MaintenanceWelcome:
                    if (PlannedAction == LaunchAction.Uninstall)
                    {
                        return WizardPage.Uninstall;
                    }
                    break;
            }

            return WizardPage.None;
        }
        public bool ShowNextButton { get { return GetNextWizardPage(WizardPage) != WizardPage.None; } }
        /// <summary>
        /// The install button replaces Next on the last page of a planned install, such as
        /// BotsConfiguration.
        /// </summary>
        public bool ShowInstallButton { get { return this.PlannedAction == LaunchAction.Install && !this.ShowNextButton; } }
        public DetectionState DetectState
        {
            get { return this.detectState; }
            set
            {
                if (this.detectState != value)
                {
                    this.detectState = value;
                    this.OnPropertyChanged("DetectState");
                }
            }
        }
        public bool IsUpdate { get { return this.DetectState == RPA.ManagedBA.DetectionState.Older; } }
        public RelatedBundle RelatedBundle { get { return CustomBA.Model.Bundle.RelatedBundle; } }
        public InstallationState InstallState
        {
            get { return this.installState; }
            // CloseDisabled and LocalizationEnable are computed from the state, so they are
            // announced with it.
            set
            {
                if (this.installState != value)
                {
                    this.installState = value;
                    OnPropertyChanged("InstallState");
                    OnPropertyChanged("CloseDisabled");
                    OnPropertyChanged("LocalizationEnable");
                }
            }
        }
        public LaunchAction PlannedAction
        {
            get { return CustomBA.Model.PlannedAction; }
            // Writes the model without raising a change notification.
            set
            {
                if (value != CustomBA.Model.PlannedAction)
                {
                    CustomBA.Model.PlannedAction = value;
                }
            }
        }
        public WizardPage WizardPage
        {
            // The start page is fixed on the first read. None is replaced by GetFirstWizardPage
            // using DetectState at that moment, so a read made while DetectState still holds its
            // default, Absent, stores Welcome for good.
            get
            {
                if (this.wizardPage == WizardPage.None)
                {
                    this.wizardPage = GetFirstWizardPage();
                }
                return this.wizardPage;
            }
            // Private, so pages change only through the commands; the button visibility properties
            // depend on the page and are announced with it.
            private set
            {
                if (this.wizardPage != value)
                {
                    this.wizardPage = value;
                    OnPropertyChanged("WizardPage");
                    OnPropertyChanged("ShowNextButton");
                    OnPropertyChanged("ShowInstallButton");
                }
            }
        }
        public string InstallDirectory
        {
            get { return CustomBA.Model.InstallDirectory; }
            // Normalizes every value and always raises changes, even for the same path. A blank
            // value becomes RPA on the system drive, so C:\Windows\system32 gives C:\RPA\. A bare
            // drive such as D: becomes D:\RPA\. Any other path gets a trailing separator, so
            // D:\Apps becomes D:\Apps\. DiskSpaceAvailable is announced because it is read from
            // this directory.
            set
            {
                var path = value;

                if (String.IsNullOrWhiteSpace(path))
                {
                    path = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), @"RPA\");
                }
                else if (ComputerUtility.IsLogicalDrive(path))
                {
                    path = Path.Combine(new DriveInfo(path).Name, @"RPA\");
                }
                else if (!ComputerUtility.IsPathEndsWithDirectorySeparator(path))
                {
                    path += Path.DirectorySeparatorChar;
                }

                CustomBA.Model.InstallDirectory = path;
                OnPropertyChanged("InstallDirectory");
                OnPropertyChanged("DiskSpaceAvailable");
            }
        }
        public InstallationType InstallationType
        {
            get { return CustomBA.Model.InstallationType; }
            // The page after InstallationType depends on this value, so both button properties are
            // announced.
            set
            {
                CustomBA.Model.InstallationType = value;
                OnPropertyChanged("InstallationType");
                OnPropertyChanged("ShowInstallButton");
                OnPropertyChanged("ShowNextButton");
            }
        }
        public string CertificatesPath
        {
            get { return certificatesPath;  }
            set {
                certificatesPath = value;
                OnPropertyChanged("CertificatesPath");
            }
        }
        public NetworkConfiguration NetworkConfiguration
        {
            get { return networkConfiguration; }
        }
        /// <summary>
        /// Multi-bot editing needs both a Prod installation and a Windows Server machine.
        /// </summary>
        public bool MultipleBotInstall { get { return this.InstallationType == InstallationType.Prod && multipleBotSupport; } }
        public ObservableCollection<Bot> Bots
        {
            get
            {
                if (MultipleBotInstall)
                {
                    return serverProdBots;
                }
                else
                {
                    return devBots;
                }
            }
        }
        public ICommand AddBotCommand
        {
            get
            {
                if (this.addBotCommand == null)
                {
                    this.addBotCommand = new RelayCommand(
                        param =>
                        {
                            // New ports continue from the last bot. The agent port is the last
                            // agent port plus one; the worker port is the start port when only one
                            // bot exists, and otherwise the last worker port plus one. For
                            // example, with the seeded server list, a third bot gets agent 10002
                            // and worker WORKER_START_PORT + 1. Adding is allowed only in a
                            // multi-bot install.
                            Bots.Add(new Bot { AgentPort = Bots.Last().AgentPort + 1, WorkerPort = Bots.Count == 1 ? Bot.WORKER_START_PORT : Bots.Last().WorkerPort + 1, Fleet = Bot.DEFAULT_FLEET });
                            OnPropertyChanged("Bots");
                        }, param => MultipleBotInstall && Bots.Count <= Bot.MAX_BOT_COUNT
                    );
                }
                return this.addBotCommand;
            }
        }
        public ICommand RemoveBotCommand
        {
            get
            {
                if (this.removeBotCommand == null)
                {
                    this.removeBotCommand = new RelayCommand(
                        param =>
                        {
                            // The first bot can never be removed, because the can-execute rule
                            // needs an index above zero; a bot that is not in the list gives -1
                            // and is refused too.
                            Bots.Remove((Bot)param);
                            OnPropertyChanged("Bots");
                        }, param => Bots.IndexOf((Bot)param) > 0
                    );
                }
                return this.removeBotCommand;
            }
        }
        public List<string> Users
        {
            get { return this.users; }
        }
        /// <summary>
        /// Loaded on the first access that finds the field null, from an XML file next to the
        /// package log with the same name and an .xml extension, taking the deserialized Issues
        /// items. A missing file leaves an empty list, and any read or parse error is logged and
        /// also leaves the list empty.
        /// </summary>
        public List<Issue> Issues
        {
            get
            {
                if (this.issues == null)
                {
                    issues = new List<Issue>();

                    try
                    {
                        var issuesPath = Path.ChangeExtension(CustomBA.Model.RPAPackageLogPath, ".xml");
                        if (File.Exists(issuesPath))
                        {
                            using (StreamReader reader = new StreamReader(issuesPath))
                            {
                                var serializer = new XmlSerializer(typeof(Issues));
                                issues = ((Issues)serializer.Deserialize(reader)).Items;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Cannot read installation issues file");
                    }
                }

                return this.issues;
            }
        }
        public bool LicenseAccepted
        {
            get { return licenseAccepted; }
            set
            {
                if (licenseAccepted != value)
                {
                    licenseAccepted = value;
                    OnPropertyChanged("LicenseAccepted");
                }
            }
        }
        public ICommand ToggleLicenseCommand
        {
            get
            {
                if (this.toggleLicenseCommand == null)
                {
                    // Opens the license page as a side trip: the current page is pushed so Back
                    // returns to it, and LicenseAgreement has no next page.
                    this.toggleLicenseCommand = new RelayCommand(
                        param =>
                        {
                            pageChain.Push(WizardPage);
                            WizardPage = WizardPage.LicenseAgreement;
                        }
                    );
                }
                return this.toggleLicenseCommand;
            }
        }
        /// <summary>
        /// Launch is offered only after an install or modify has been applied, and only when a
        /// product to launch is set.
        /// </summary>
        public bool LaunchEnabled { get { return !String.IsNullOrWhiteSpace(CustomBA.Model.LaunchProduct) && InstallState == InstallationState.Applied && (CustomBA.Model.PlannedAction == LaunchAction.Install || CustomBA.Model.PlannedAction == LaunchAction.Modify); } }
        public bool LaunchRequested
        {
            get { return CustomBA.Model.LaunchRequested; }
            set
            {
                if (CustomBA.Model.LaunchRequested != value)
                {
                    CustomBA.Model.LaunchRequested = value;
                    OnPropertyChanged("LaunchRequested");
                }
            }
        }
        public bool Rollback
        {
            get { return rollback; }
            set
            {
                if (rollback != value)
                {
                    rollback = value;
                    OnPropertyChanged("Rollback");
                }
            }
        }
        /// <summary>
        /// Recomputed from the current install directory on every read, in gigabytes, and compared
        /// with DiskSpaceRequired during validation.
        /// </summary>
        public double DiskSpaceAvailable { get { return ComputerUtility.GetFreeDiskSpaceInGigabytes(InstallDirectory); } }
        public double DiskSpaceRequired { get { return CustomBA.Model.Bundle.GetRequredDiskSpace(); } }
        private FlowDocument GetLicenseAgreementDocument()
        {
            FlowDocument document = new FlowDocument();
            TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
            using (Stream stream = System.Windows.Application.GetResourceStream(new Uri(@"Resources/Copyright.rtf", UriKind.Relative)).Stream)
            {
                range.Load(stream, DataFormats.Rtf);
            }
            return document;
        }
        #region IDataErrorInfo members
        /// <summary>
        /// Always empty; errors are reported only per property through the indexer.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }
        /// <summary>
        /// Returns the error for a bound property name, or an empty string. InstallDirectory and
        /// CertificatesPath use ValidateUtility's message. DiskSpaceAvailable fails when required
        /// space exceeds free space, for example 2.5 GB needed with 1.8 GB free. Bots fails in a
        /// multi-bot install with fewer than two bots. Other names never fail.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string validationMessage = string.Empty;

                switch (columnName)
                {
                    case "InstallDirectory":
                        ValidateUtility.IsInstallDirectoryValid(InstallDirectory, out validationMessage);
                        break;
                    case "DiskSpaceAvailable":
                        if (DiskSpaceRequired > DiskSpaceAvailable)
                        {
                            validationMessage = Application.Current.Resources["InstallDirNotEnoughSpaceText"].ToString();
                        }
                        break;
                    case "CertificatesPath":
                        ValidateUtility.IsCertificatesPathValid(CertificatesPath, out validationMessage);
                        break;
                    case "Bots":
                        if (MultipleBotInstall && Bots.Count < 2)
                        {
                            validationMessage = Application.Current.Resources["BotsNumberErrorText"].ToString();
                        }
                        break;
                    default:
                        break;
                }

                return validationMessage;
            }
        }
        public bool ValidateInstallation(ref string message)
        {
            string validationMessage = "";
            
            if (!String.IsNullOrEmpty(validationMessage))
            {
                Logger.Info("Validation failed: " + validationMessage);
                message = validationMessage;
                return false;
            }

            return true;
        }
        #endregion
    }
}
