/*
 * Lets a WPF Window own a Windows Forms dialog by exposing its native handle through IWin32Window.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// WPFのウインドウをWindows Formsのダイアログのオーナーとして渡すためのアダプターです
    /// </summary>
    public class Win32WindowAdapter : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Handle is read from this window on each access, so it is zero until the window's native
        /// handle exists.
        /// </summary>
        private readonly Window window;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="window">オーナーにするウインドウ</param>
        public Win32WindowAdapter(Window window)
        {
            this.window = window;
        }

        /// <summary>
        /// ウインドウハンドル
        /// </summary>
        public IntPtr Handle => new WindowInteropHelper(this.window).Handle;
    }
}
