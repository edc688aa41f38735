/*
 * Turns engine apply events into a single Progress percentage and a status Message for the
 * progress view. The constructor subscribes to engine events on the shared CustomBA.Model
 * bootstrapper. Most handlers lock on this instance and set e.Result to Cancel once the root view
 * model reports Canceled, which is how a user cancel reaches the engine. Cache and execute
 * percentages are combined by GetOverallProgress, weighted by the phase count received from
 * ApplyPhaseCount. ProgressEnabled follows the root's InstallState.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace RPA.ManagedBA
{
    public class ProgressViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// The root is subscribed before the engine events so that InstallState changes are relayed
        /// from the start.
        /// </summary>
        public ProgressViewModel(RootViewModel root)
        {
            this.root = root;
            this.root.PropertyChanged += this.RootPropertyChanged;

            CustomBA.Model.Bootstrapper.ExecuteMsiMessage += this.ExecuteMsiMessage;
            CustomBA.Model.Bootstrapper.ExecutePackageBegin += this.ExecutePackageBegin;
            CustomBA.Model.Bootstrapper.ExecutePackageComplete += this.ExecutePackageComplete;
            CustomBA.Model.Bootstrapper.ExecuteProgress += this.ApplyExecuteProgress;
            CustomBA.Model.Bootstrapper.ApplyPhaseCount += this.ApplyPhaseCount;
            CustomBA.Model.Bootstrapper.PlanBegin += this.PlanBegin;
            CustomBA.Model.Bootstrapper.Progress += this.ApplyProgress;
            CustomBA.Model.Bootstrapper.CacheBegin += this.CacheBegin;
            CustomBA.Model.Bootstrapper.CacheAcquireProgress += this.CacheAcquireProgress;
            CustomBA.Model.Bootstrapper.CacheComplete += this.CacheComplete;
        }

        /// <summary>
        /// Change notices for this value come from RootPropertyChanged, since it has no setter.
        /// </summary>
        public bool ProgressEnabled
        {
            get { return this.root.InstallState == InstallationState.Applying; }
        }

        /// <summary>
        /// PropertyChanged is raised only on a real change, so repeated identical percentages cause
        /// no UI refresh.
        /// </summary>
        public int Progress
        {
            get { return this.progress; }
            set
            {
                if (this.progress != value)
                {
                    this.progress = value;
                    this.OnPropertyChanged("Progress");
                }
            }
        }

        public string Message
        {
            get 
            {
                return this.message;
            }
            set
            {
                if (message != value)
                {
                    this.message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        private void RootPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("InstallState" == e.PropertyName)
            {
                this.OnPropertyChanged("ProgressEnabled");
            }
        }

        private void PlanBegin(object sender, PlanBeginEventArgs e)
        {
            lock (this)
            {
                this.Message = Application.Current.Resources["OverallProgressPackageText"].ToString();
            }
        }

        /// <summary>
        /// With the full UI, warning and user messages are shown in a message box unless the
        /// package shows its own UI. Otherwise the engine's result is kept, or replaced by Cancel
        /// after a user cancel.
        /// </summary>
        private void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            lock (this)
            {
                if (Display.Full == CustomBA.Model.Command.Display)
                {
                    // With the full UI, show warning and user messages of the package to the user,
                    // unless the package shows its own UI.
                    switch (e.MessageType)
                    {
                        case InstallMessage.Warning:
                        case InstallMessage.User:
                            if (!root.ShowInternalUIForCurrentPackage)
                            {
                                // Uses the current package's name, or the bundle's name if none is
                                // running. The optional MessageCaption resource is a format string
                                // that wraps it as {0}.
                                string caption = root.CurrentPackage != null ? root.CurrentPackage.Name : CustomBA.Model.Bundle.Name;
                                if (Application.Current.Resources.Contains("MessageCaption"))
                                {
                                    caption = string.Format(Application.Current.Resources["MessageCaption"].ToString(), caption);
                                }

                                // Invoke blocks until the box closes, so the button the user picks
                                // becomes e.Result.
                                CustomBA.View.Dispatcher.Invoke(
                                    new System.Action(() =>
                                        {
                                            e.Result = NativeMethods.MessageBox(this.root.ViewWindowHandle, e.Message, caption, (int)e.DisplayParameters);
                                        }
                                    )
                                );
                                // Returning here skips the cancel check below, so the user's
                                // answer is not overridden.
                                return;
                            }
                            break;
                    }
                }

                e.Result = this.root.Canceled ? Result.Cancel : e.Result;
            }
        }

        /// <summary>
        /// The message is the package name for a known package, the bundle name plus the related
        /// version for the related bundle, or else the raw package id. Only the known-package case
        /// sets CurrentPackage.
        /// </summary>
        private void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            lock (this)
            {
                BundlePackage package;
                if (CustomBA.Model.BundlePackages.TryGetValue(e.PackageId, out package) && package != null)
                {
                    this.root.CurrentPackage = package;
                    this.Message = package.Name;
                }
                else if (CustomBA.Model.Bundle.RelatedBundle != null && CustomBA.Model.Bundle.RelatedBundle.Id == e.PackageId)
                {
                    root.CancelEnabled = false;
                    this.Message = CustomBA.Model.Bundle.Name + " " + CustomBA.Model.Bundle.RelatedBundle.Version;
                }
                else
                {
                    this.Message = e.PackageId;
                }

                // If we're not executing, we must be rolling back.
                if (!e.ShouldExecute)
                {
                    this.root.CancelEnabled = false;

                    // Rollback is set here and not cleared anywhere in this class.
                    root.Rollback = true;
                }

                e.Result = this.root.Canceled ? Result.Cancel : Result.None;
            }
        }

        /// <summary>
        /// Marks the finished package as executed, then clears CurrentPackage in every case.
        /// </summary>
        private void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            lock (this)
            {
                if (this.root.CurrentPackage != null)
                {
                    this.root.CurrentPackage.Executed = true;
                    
                }
                this.root.CurrentPackage = null;

                e.Result = this.root.Canceled ? Result.Cancel : e.Result;
            }
        }

        /// <summary>
        /// Stores the phase count used as the divisor in GetOverallProgress, and resets the
        /// display. Unlike the other handlers, this one takes no lock.
        /// </summary>
        private void ApplyPhaseCount(object sender, ApplyPhaseCountArgs e)
        {
            this.progressPhases = e.PhaseCount;
            this.Progress = 0;
            this.Message = String.Empty;
        }

        /// <summary>
        /// Only passes a user cancel on to the engine, and leaves Progress unchanged.
        /// </summary>
        private void ApplyProgress(object sender, ProgressEventArgs e)
        {
            lock (this)
            {
                // Record whether the been canceled during apply.
                e.Result = this.root.Canceled ? Result.Cancel : Result.None;
            }
        }

        private void CacheBegin(object sender, CacheBeginEventArgs e)
        {
            lock (this)
            {
                this.Progress = 0;
                this.Message = Application.Current.Resources["ProgressViewCacheBegin"].ToString();
                e.Result = this.root.Canceled ? Result.Cancel : Result.None;
            }
        }

        private void CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            lock (this)
            {
                this.cacheProgress = e.OverallPercentage;
                this.Progress = this.GetOverallProgress();
                e.Result = this.root.Canceled ? Result.Cancel : Result.None;
            }
        }

        /// <summary>
        /// Forces the cache share to 100 so that later execute progress builds on a full cache
        /// share. It does not set e.Result.
        /// </summary>
        private void CacheComplete(object sender, CacheCompleteEventArgs e)
        {
            lock (this)
            {
                this.cacheProgress = 100;
                this.Progress = this.GetOverallProgress();
                this.Message = Application.Current.Resources["ProgressViewCacheComplete"].ToString();
            }
        }

        private void ApplyExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            lock (this)
            {
                this.executeProgress = e.OverallPercentage;
                this.Progress = this.GetOverallProgress();

                if (Display.Embedded == CustomBA.Model.Command.Display)
                {
                    // Sends both the per-package percentage and the combined value to the parent
                    // process.
                    CustomBA.Model.Engine.SendEmbeddedProgress(e.ProgressPercentage, this.Progress);
                }

                // When canceling, stop execution unless an install over an older version is running.
                if (root.Canceled && !(LaunchAction.Install == CustomBA.Model.PlannedAction && DetectionState.Older == root.DetectState))
                {
                    e.Result = Result.Cancel;
                }
            }
        }

        /// <summary>
        /// The execute share weighs four times the cache share, and integer division truncates.
        /// With 2 phases, cache 100 and execute 50, the result is (100 + 200) / 5 = 60. With both
        /// at 100 it is 500 / 5 = 100.
        /// </summary>
        private int GetOverallProgress()
        {
            return (this.cacheProgress + this.executeProgress * 4) / (this.progressPhases + 3);
        }

        private int progress;
        private int progressPhases;
        /// <summary>
        /// Both percentages hold the engine's OverallPercentage for their phase.
        /// </summary>
        private int cacheProgress;
        private int executeProgress;
        private RootViewModel root;
        private string message;
    }
}
