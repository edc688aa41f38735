/*
 * Enumerations shared by the installer UI: installation progress states, detection results for an
 * existing install, development or production installation type, wizard pages, and native
 * message-box results numbered from None = 0.
 */
namespace RPA.ManagedBA
{
    public enum InstallationState
    {
        Initializing,
        Help,
        Detecting,
        Waiting,
        Planning,
        Applying,
        Applied,
        Failed,
        FileInUse
    }
    /// <summary>
    /// RootViewModel opens on the Uninstall page only for Present, and treats Older as an update.
    /// </summary>
    public enum DetectionState
    {
        Absent,
        Present,
        Older,
        Same,
        Newer
    }
    public enum NativeMessageBoxResult : uint
    {
        None = 0,
        Ok,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No,
        Close,
        Help,
        TryAgain,
        Continue
    }
    public enum InstallationType
    {
        /// <summary>
        /// Any value but Prod goes from the InstallationType page straight to BotsConfiguration.
        /// </summary>
        Dev,
        Prod
    }
    /// <summary>
    /// None is the default, so the first read of RootViewModel.WizardPage picks the start page.
    /// </summary>
    public enum WizardPage
    {
        None,
        Welcome,
        LicenseAgreement,
        InstallDir,
        InstallationType,
        Certificates,
        NetworkConfiguration,
        BotsConfiguration,
        MaintenanceWelcome,
        Uninstall
    }
}
