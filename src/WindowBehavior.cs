/*
 * Adds an attached DisableCloseButton property for WPF windows that greys out or restores the
 * Close item in the window's system menu through the user32 GetSystemMenu and EnableMenuItem
 * calls. Setting it to true disables the item and setting it to false enables it again. The change
 * callback applies the value at once when the native handle exists, and otherwise waits for
 * SourceInitialized.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
namespace RPA.ManagedBA
{
    public class WindowBehavior
    {
        /// <summary>
        /// With MF_BYCOMMAND, which is zero, SC_CLOSE is read as a menu command id rather than a
        /// position; MF_ENABLED is zero too, so enabling passes no flags.
        /// </summary>
        private const int MF_BYCOMMAND = 0x00000000;

        private const int MF_ENABLED = 0x00000000;
        private const int MF_DISABLED = 0x00000002;

        private const int SC_CLOSE = 0xF060;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        private static readonly Type OwnerType = typeof(WindowBehavior);

        /// <summary>
        /// Defaults to false; the change callback ignores any target that is not a Window.
        /// </summary>
        public static readonly DependencyProperty DisableCloseButtonProperty = DependencyProperty.RegisterAttached
            (
                "DisableCloseButton",
                typeof(bool),
                OwnerType,
                new FrameworkPropertyMetadata(false, DisableCloseButtonChangedCallback)
            );

        [AttachedPropertyBrowsableForType(typeof(Window))]
        public static bool GetDisableCloseButton(Window obj)
        {
            return (bool)obj.GetValue(DisableCloseButtonProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(Window))]
        public static void SetDisableCloseButton(Window obj, bool value)
        {
            obj.SetValue(DisableCloseButtonProperty, value);
        }

        private static void DisableCloseButtonChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;

            if (window == null)
            {
                return;
            }

            // The handle is zero until the window's source is created, as when the property is
            // set in markup, so the value is applied once the source exists.
            if (new WindowInteropHelper(window).Handle == IntPtr.Zero)
            {
                // The handler keeps the original event arguments, so the deferred call applies
                // that change's new value; each deferred change adds its own handler.
                window.SourceInitialized += (sender, args) => DisableCloseButtonChangedCallback(window, e);
                return;
            }

            var result = (bool)e.NewValue;

            if (result)
            {
                DisableCloseButton(window);
            }
            else
            {
                EnableCloseButton(window);
            }
        }

        private static void DisableCloseButton(Window w)
        {
            // Called only once the window's source exists, so the handle is set.
            var hwnd = new WindowInteropHelper(w).Handle;

            // With bRevert set to false, the call returns the window's existing system menu
            // instead of resetting it to the default.
            var sysMenu = GetSystemMenu(hwnd, false);

            EnableMenuItem(sysMenu, SC_CLOSE, MF_DISABLED);
        }

        private static void EnableCloseButton(Window w)
        {
            var hwnd = new WindowInteropHelper(w).Handle;

            var sysMenu = GetSystemMenu(hwnd, false);

            EnableMenuItem(sysMenu, SC_CLOSE, MF_ENABLED);
        }
    }
}
