/*
 * Adds items to a window's native system menu and runs a callback when one is chosen. The
 * constructor gets the menu handle and hooks the window's HwndSource. That source must already
 * exist, so construction has to come after the window's source is initialized. AppendMenu gives
 * each item the next id from a counter and records its action. The hook runs the matching action
 * when a WM_SYSCOMMAND carries that id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Interop;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// SystemMenu
    /// https://code.msdn.microsoft.com/windowsapps/SilverGlass-bc4d8fed
    /// </summary>
    public class SystemMenu
    {
        /// <summary>
        /// MenuFlags
        /// </summary>
        [Flags]
        internal enum MenuFlags : uint
        {
            MF_STRING = 0x00000000,
            MF_BYPOSITION = 0x00000400,
            MF_SEPARATOR = 0x00000800,
            MF_REMOVE = 0x00001000,
        }

        /// <summary>
        /// WindowMessage
        /// </summary>
        internal enum WindowMessage
        {
            WM_SYSCOMMAND = 274
        }

        /// <summary>
        /// WM_APP
        /// </summary>
        private const int WM_APP = 0x8000;

        /// <summary>
        /// NativeMethods
        /// </summary>
        internal class NativeMethods
        {
            /// <summary>
            /// GetSystemMenu
            /// </summary>
            /// <param name="hWnd"></param>
            /// <param name="bRevert"></param>
            /// <returns></returns>
            [DllImport("user32.dll")]
            [SuppressUnmanagedCodeSecurity]
            internal static extern IntPtr GetSystemMenu([In] IntPtr hWnd, [In] bool bRevert);

            /// <summary>
            /// AppendMenu
            /// </summary>
            /// <param name="hMenu"></param>
            /// <param name="uFlags"></param>
            /// <param name="uIDNewItem"></param>
            /// <param name="lpNewItem"></param>
            /// <returns></returns>
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool AppendMenu([In] IntPtr hMenu, MenuFlags uFlags, int uIDNewItem, [In] string lpNewItem);
        }

        /// <summary>
        /// The first item gets 0x8000, the next 0x8001, and so on, one per appended item.
        /// </summary>
        private int currentMenuId = WM_APP;
        private IntPtr hMenu;
        /// <summary>
        /// Keyed by IntPtr so the WM_SYSCOMMAND wParam can be looked up directly.
        /// </summary>
        private Dictionary<IntPtr, Action> menuActions = new Dictionary<IntPtr, Action>();

        public SystemMenu(System.Windows.Window window)
        {
            var source = (PresentationSource.FromVisual(window) as HwndSource);
            // Passing false returns the window's own modifiable copy of the system menu rather
            // than resetting it.
            hMenu = NativeMethods.GetSystemMenu(source.Handle, false);
            source.AddHook(this.Procedure);
        }

        private IntPtr Procedure(IntPtr hwnd, int messsage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only ids appended by this instance are handled. Other system commands fall through
            // to normal processing.
            if (messsage == (int)WindowMessage.WM_SYSCOMMAND && menuActions.ContainsKey(wParam))
            {
                menuActions[wParam].Invoke();
                handled = true;
            }

            return IntPtr.Zero;
        }

        public void AppendSeparator()
        {
            // Separators get id 0 and no entry in the action map.
            NativeMethods.AppendMenu(hMenu, MenuFlags.MF_SEPARATOR, 0, string.Empty);
        }
        public void AppendMenu(string menuText, Action action)
        {
            var menuId = currentMenuId++;
            NativeMethods.AppendMenu(hMenu, MenuFlags.MF_STRING, menuId, menuText);
            // The counter only increases, so each id is added to the map once.
            menuActions.Add(new IntPtr(menuId), action);
        }
    }
}
