using System;
using System.Runtime.InteropServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace RPA.ManagedBA
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Shows the Win32 message box. Its return codes are those of Burn's Result, so the answer
        /// can be handed back to the engine as it is.
        /// </summary>
        public static Result MessageBox(IntPtr owner, string text, string caption, int type)
        {
            return (Result)MessageBoxW(owner, text, caption, type);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern NativeMessageBoxResult MessageBoxW(IntPtr hWnd, string text, string caption, int type);
    }
}
