using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(RPA.ManagedBA.CustomBA))]

namespace RPA.ManagedBA
{
    /// <summary>
    /// The class Burn's managed host creates. Run builds the model, the view model and the window,
    /// starts detection and runs the dispatcher loop until the window or the install flow ends it.
    /// </summary>
    public class CustomBA : BootstrapperApplication
    {
        private const string BurnBundleLogVariable = "WixBundleLog";

        public static Model Model { get; private set; }

        public static RootView View { get; private set; }

        public static Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Opens the bundle's log file.
        /// </summary>
        public static void OpenLog()
        {
            LaunchProcess(Model.Engine.StringVariables[BurnBundleLogVariable]);
        }

        /// <summary>
        /// Starts a program or opens a URL or file through the shell. A failure is only logged.
        /// </summary>
        public static void LaunchProcess(string target)
        {
            try
            {
                Logger.Info("Custom BA: launching '{0}'.", target);
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Custom BA: cannot launch '" + target + "'");
            }
        }

        protected override void Run()
        {
            // The Model's constructor already logs.
            Logger.Engine = this.Engine;
            Logger.Info("Custom BA: running.");

            // Burn's process has no managed entry assembly, so relative resource URIs such as
            // Localization/Resources.en.xaml must be resolved against this one.
            Application.ResourceAssembly = typeof(CustomBA).Assembly;
            new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };

            Model = new Model(this);
            Dispatcher = Dispatcher.CurrentDispatcher;
            var root = new RootViewModel();
            View = new RootView(root);
            if (this.Command.Display == Display.Full || this.Command.Display == Display.Passive)
            {
                View.Show();
            }

            this.Engine.Detect();
            Dispatcher.Run();

            if (root.LaunchEnabled && Model.LaunchRequested)
            {
                LaunchProcess(Model.LaunchProduct);
            }

            Logger.Info("Custom BA: quitting with {0}.", Model.Result);
            this.Engine.Quit(Model.Result);
        }

        /// <summary>
        /// Asks Burn for a restart exactly when the model allows one.
        /// </summary>
        protected override void OnShutdown(ShutdownEventArgs args)
        {
            base.OnShutdown(args);
            if (Model.RestartAllowed)
            {
                args.Result = Result.Restart;
            }
        }
    }
}
