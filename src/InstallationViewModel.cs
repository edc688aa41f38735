/*
 * Burn's callbacks arrive as DetectBegin, DetectRelatedBundle and DetectComplete, then
 * PlanComplete, ApplyBegin and ApplyComplete after a Plan, with Error whenever the engine reports
 * one. Each handler writes into the shared RootViewModel or CustomBA.Model. Detection fills
 * DetectState and Bundle.RelatedBundle. DetectComplete checks the status and the bundle
 * conditions, loads the saved configuration and picks PlannedAction. Plan stops while programs run
 * from the install folder, and PlanComplete starts Apply. Every end goes through Finish, and the
 * Result and FailureMessage left in the Model are what CustomBA.Run hands to Engine.Quit and what
 * the failure page shows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace RPA.ManagedBA
{
    /// <summary>
    /// Answers Burn's detect, plan and apply and moves RootViewModel.InstallState along. With the
    /// full UI the wizard decides what is planned; with any other display the command line's action
    /// is planned as soon as detection is done, and the run ends by itself. Every subscription is
    /// made in the constructor.
    /// </summary>
    public class InstallationViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// ERROR_INSTALL_FAILURE, the exit code when the bundle's conditions or running programs
        /// stop the setup before anything was applied.
        /// </summary>
        private const int ErrorInstallFailure = 1603;

        /// <summary>
        /// The shared view model whose InstallState, DetectState, PlannedAction and
        /// InstallDirectory this class drives.
        /// </summary>
        private RootViewModel root;
        /// <summary>
        /// Each command is created on first read and cached, so bindings always get the same
        /// instance.
        /// </summary>
        private ICommand installCommand;
        private ICommand uninstallCommand;
        private ICommand tryAgainCommand;

        public InstallationViewModel(RootViewModel root)
        {
            this.root = root;

            // These handlers must be attached before Engine.Detect is called, since events raised
            // earlier would not reach them.
            CustomBA.Model.Bootstrapper.DetectBegin += this.DetectBegin;
            CustomBA.Model.Bootstrapper.DetectRelatedBundle += this.DetectRelatedBundle;
            CustomBA.Model.Bootstrapper.DetectComplete += this.DetectComplete;
            CustomBA.Model.Bootstrapper.PlanComplete += this.PlanComplete;
            CustomBA.Model.Bootstrapper.ApplyBegin += this.ApplyBegin;
            CustomBA.Model.Bootstrapper.Error += this.Error;
            CustomBA.Model.Bootstrapper.ApplyComplete += this.ApplyComplete;
        }

        /// <summary>
        /// The message of the failure page.
        /// </summary>
        public string FailureMessage
        {
            get { return CustomBA.Model.FailureMessage; }
        }

        /// <summary>
        /// Validates the wizard, writes rpa_config.ini and plans the install.
        /// </summary>
        public ICommand InstallCommand
        {
            get
            {
                if (this.installCommand == null)
                {
                    this.installCommand = new RelayCommand(
                        param =>
                        {
                            // The three checks run in this order, and any failure returns before
                            // Plan. No config is written for an invalid form, and nothing is
                            // planned when the save fails.
                            if (!Validator.Validate(CustomBA.View))
                            {
                                return;
                            }

                            string message = null;
                            // ValidateInstallation fills message with the text for the error box
                            // when it returns false.
                            if (!this.root.ValidateInstallation(ref message))
                            {
                                ShowError(message);
                                return;
                            }

                            if (!InstallConfigUtility.SaveConfigValues(CustomBA.Model, this.root))
                            {
                                ShowError(Application.Current.Resources["ConfigSaveFailedText"].ToString());
                                return;
                            }

                            this.Plan(LaunchAction.Install);
                        }
                    );
                }
                return this.installCommand;
            }
        }

        public ICommand UninstallCommand
        {
            get
            {
                if (this.uninstallCommand == null)
                {
                    this.uninstallCommand = new RelayCommand(param => this.Plan(LaunchAction.Uninstall));
                }
                return this.uninstallCommand;
            }
        }

        /// <summary>
        /// Checks the install folder for running programs again and goes on with the planned action.
        /// </summary>
        public ICommand TryAgainCommand
        {
            get
            {
                if (this.tryAgainCommand == null)
                {
                    this.tryAgainCommand = new RelayCommand(param => this.Plan(this.root.PlannedAction));
                }
                return this.tryAgainCommand;
            }
        }

        private void DetectBegin(object sender, DetectBeginEventArgs e)
        {
            this.root.InstallState = InstallationState.Detecting;
            // Installed refers to this bundle itself; DetectRelatedBundle, which Burn raises after
            // this, may replace the state.
            this.root.DetectState = e.Installed ? DetectionState.Present : DetectionState.Absent;
        }

        private void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // Only upgrade relations count; other relation types leave RelatedBundle and
            // DetectState as they are.
            if (e.RelationType != RelationType.Upgrade)
            {
                return;
            }

            // If Burn reports several upgrade bundles, each call overwrites RelatedBundle and
            // DetectState, so the last one reported wins.
            CustomBA.Model.Bundle.RelatedBundle = new RelatedBundle(e.ProductCode, e.Version);
            // System.Version compares part by part, so an installed 1.9 against this bundle's 1.10
            // gives Older; Newer means the installed bundle is ahead of this one.
            if (e.Version < CustomBA.Model.Version)
            {
                this.root.DetectState = DetectionState.Older;
            }
            else if (e.Version > CustomBA.Model.Version)
            {
                this.root.DetectState = DetectionState.Newer;
            }
            else
            {
                this.root.DetectState = DetectionState.Same;
            }
        }

        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            var model = CustomBA.Model;
            // A negative status is a failing HRESULT, and it becomes the exit code unchanged.
            if (e.Status < 0)
            {
                model.Result = e.Status;
                this.Finish(InstallationState.Failed);
                return;
            }

            // Conditions are evaluated in list order and the search stops at the first false one,
            // so only its message reaches the failure page; an empty list never fails.
            BundleCondition failedCondition = model.Bundle.Conditions.FirstOrDefault(c => !model.Engine.EvaluateCondition(c.Condition));
            if (failedCondition != null)
            {
                Logger.Info("Bundle condition '{0}' is false.", failedCondition.Condition);
                model.Result = ErrorInstallFailure;
                model.FailureMessage = failedCondition.Message;
                this.Finish(InstallationState.Failed);
                return;
            }

            // Help stops after the condition checks, before any configuration is loaded.
            if (model.Command.Action == LaunchAction.Help)
            {
                this.Finish(InstallationState.Help);
                return;
            }

            // An update carries the settings of the installed version over.
            if (this.root.IsUpdate)
            {
                model.GetConfigurationFromRelatedBundle();
            }
            // For an update this runs after GetConfigurationFromRelatedBundle, so it works on the
            // Model as that call left it.
            InstallConfigUtility.LoadConfigValues(model, this.root);
            // When the Model still has no install folder, the previous one from the registry is
            // used; AppUtilityTests expects null there when the stored value is blank.
            if (String.IsNullOrEmpty(model.InstallDirectory))
            {
                this.root.InstallDirectory = AppUtility.GetPrevInstallDirectory();
            }

            // This is the default action: Uninstall if this bundle is already installed, otherwise
            // Install. The full UI offers it, while other displays pass the command line's action
            // to Plan, which overwrites it.
            this.root.PlannedAction = this.root.DetectState == DetectionState.Present ? LaunchAction.Uninstall : LaunchAction.Install;
            if (model.Command.Display == Display.Full)
            {
                this.root.InstallState = InstallationState.Waiting;
            }
            else
            {
                this.Plan(model.Command.Action);
            }
        }

        private void Plan(LaunchAction action)
        {
            // PlannedAction is stored before the running-program check so TryAgainCommand can
            // repeat the same action after a FileInUse stop.
            this.root.PlannedAction = action;
            // This check covers every action, uninstall included. It stops the run before the
            // engine is asked to plan, so the result is 1603 with nothing applied.
            if (AppUtility.DetectProcessInPath(this.root.InstallDirectory))
            {
                Logger.Info("Programs are running from '{0}'.", this.root.InstallDirectory);
                CustomBA.Model.Result = ErrorInstallFailure;
                this.Finish(InstallationState.FileInUse);
                return;
            }

            this.root.InstallState = InstallationState.Planning;
            // Burn answers with PlanComplete, which continues the flow.
            CustomBA.Model.Engine.Plan(action);
        }

        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status >= 0)
            {
                // The handle comes from RootView.OnSourceInitialized, which runs only when the
                // window is shown, that is with Full or Passive display.
                CustomBA.Model.Engine.Apply(this.root.ViewWindowHandle);
            }
            else
            {
                CustomBA.Model.Result = e.Status;
                this.Finish(InstallationState.Failed);
            }
        }

        private void ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            this.root.InstallState = InstallationState.Applying;
        }

        private void Error(object sender, ErrorEventArgs e)
        {
            // Only a non-empty message replaces FailureMessage, so a later error without text
            // keeps the earlier one.
            if (!String.IsNullOrEmpty(e.ErrorMessage))
            {
                CustomBA.Model.FailureMessage = e.ErrorMessage;
            }
        }

        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // The status becomes the exit code, and RestartResult records the restart state Burn
            // reports.
            CustomBA.Model.Result = e.Status;
            CustomBA.Model.RestartResult = e.Restart;
            this.Finish(e.Status >= 0 ? InstallationState.Applied : InstallationState.Failed);
        }

        /// <summary>
        /// Sets the state the flow stops in. Only the full UI waits there for the user; any other
        /// display ends the dispatcher loop, so CustomBA.Run quits.
        /// </summary>
        private void Finish(InstallationState state)
        {
            this.root.InstallState = state;
            // FailureMessage only reads the Model, so the page learns of a new message only
            // through this notification.
            this.OnPropertyChanged("FailureMessage");
            if (CustomBA.Model.Command.Display != Display.Full)
            {
                CustomBA.Dispatcher.InvokeShutdown();
            }
        }

        private static void ShowError(string message)
        {
            // MessageCaption is a format string, and the bundle name fills its {0}.
            string caption = string.Format(Application.Current.Resources["MessageCaption"].ToString(), CustomBA.Model.Bundle.Name);
            // The box is owned by the setup window so it stays in front of it.
            MessageBox.Show(CustomBA.View, message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
