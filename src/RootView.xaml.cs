using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;

namespace RPA.ManagedBA
{
    /// <summary>
    /// The setup window. It shows the page or state of its RootViewModel, hands the view model its
    /// handle and its closing, and ends the dispatcher loop once closed so CustomBA.Run can quit.
    /// </summary>
    public partial class RootView : Window
    {
        private readonly RootViewModel root;

        public RootView(RootViewModel root)
        {
            this.InitializeComponent();
            this.root = root;
            this.DataContext = root;
            this.Closing += root.WindowClosing;
            root.PropertyChanged += this.RootPropertyChanged;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.root.ViewWindowHandle = new WindowInteropHelper(this).Handle;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.Dispatcher.InvokeShutdown();
        }

        private void RootPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A cancel confirmed in the wizard closes the window; WindowClosing lets it close then.
            // A cancel confirmed while closing finds the window already gone.
            if ("Canceled" == e.PropertyName)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.IsVisible && this.root.Canceled && this.root.InstallState == InstallationState.Waiting)
                    {
                        this.Close();
                    }
                }));
            }
        }
    }
}
