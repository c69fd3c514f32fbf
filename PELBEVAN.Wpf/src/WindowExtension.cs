/*
 * Extension methods for a WPF Window. One hides the system menu by handing the native window
 * handle to WindowControl. The others place a window inside the primary screen's work area.
 * ApplyStartupLocation acts only on Manual windows, which WPF does not place itself, and forwards
 * to ApplyStartupLocationEx with zero offsets. That method centres the window using its set size,
 * or its rendered size when no size is set.
 */
using System.Windows;
using System.Windows.Interop;
using PELBEVAN.Windows;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// Windowの拡張
    /// </summary>
    public static class WindowExtension
    {
        /// <summary>
        /// ウインドウの表示場所
        /// </summary>
        public enum WindowStartupLocationEx
        {
            /// <summary>
            /// 場所を指定しない (WindowStartupLocationがManualなら画面の中央)
            /// </summary>
            Manual,

            /// <summary>
            /// 画面の中央
            /// </summary>
            CenterScreen,
        }

        /// <summary>
        /// システムメニュー(クローズボタン)を非表示にします。ウインドウハンドルの作成後に呼び出します。
        /// </summary>
        /// <param name="window">ウインドウ</param>
        public static void HideSystemMenu(this Window window)
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the native window exists, so this
            // must run after handle creation, for example in SourceInitialized or after Show.
            WindowControl.HideSystemMenu(new WindowInteropHelper(window).Handle);
        }

        /// <summary>
        /// WindowStartupLocationがManualのウインドウを画面の中央に表示します。
        /// CenterScreenとCenterOwnerはWPFが配置するので何もしません。
        /// </summary>
        /// <param name="window">ウインドウ</param>
        public static void ApplyStartupLocation(this Window window)
        {
            if (window.WindowStartupLocation == WindowStartupLocation.Manual)
            {
                window.ApplyStartupLocationEx(WindowStartupLocationEx.CenterScreen, 0.0, 0.0);
            }
        }

        /// <summary>
        /// ウインドウをプライマリ画面の作業領域の指定された場所に表示します。
        /// オフセットは中央からの右下方向への移動量です。
        /// </summary>
        /// <param name="window">ウインドウ</param>
        /// <param name="location">表示場所 (Manualなら何もしない)</param>
        /// <param name="leftOffset">水平オフセット</param>
        /// <param name="topOffset">垂直オフセット</param>
        public static void ApplyStartupLocationEx(this Window window, WindowStartupLocationEx location, double leftOffset, double topOffset)
        {
            var area = SystemParameters.WorkArea;
            // Width and Height are NaN when the window sizes to its content. The rendered
            // ActualWidth and ActualHeight are used instead, and those are 0 until layout has run.
            var width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
            var height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;

            switch (location)
            {
                case WindowStartupLocationEx.CenterScreen:
                    // Example: a work area at 0,0 sized 1920 by 1040 and a window of 800 by 600
                    // with no offsets give Left = (1920 - 800) / 2 = 560 and Top = (1040 - 600) /
                    // 2 = 220.
                    window.Left = area.Left + (area.Width - width) / 2 + leftOffset;
                    window.Top = area.Top + (area.Height - height) / 2 + topOffset;
                    break;
                // Manual leaves Left and Top as they are.
                default:
                    break;
            }
        }
    }
}
