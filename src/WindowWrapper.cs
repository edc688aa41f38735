using System;

namespace RPA.ManagedBA
{
    /// <summary>
    /// Hands the WPF window's handle to the Windows Forms dialogs as their owner.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            this.Handle = handle;
        }

        public IntPtr Handle
        {
            get;
            private set;
        }
    }
}
