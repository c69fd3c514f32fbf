/*
 * Base window that, once its native handle exists, stores the handle, hooks the window's message
 * stream and applies the system menu and startup placement settings. Messages go to an overridable
 * WndProc. When SupressMassResizing is set, WndProc swallows WM_SIZE messages that arrive during
 * an interactive move or size drag. It re-posts one of them when no newer size message has come
 * for 250 ms, and again when the drag ends. The resize fields are per-instance state, and the
 * delayed continuation runs on the synchronization context that was current when the message was
 * handled.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// 各プロジェクト向けのウインドウ基底クラスです
    /// </summary>
    public class BaseWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BaseWindow()
        {
        }

        /// <summary>
        /// SourceInitializedイベントの処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The HWND exists only after the source is initialized, so everything below must run
            // after the base call.
            base.OnSourceInitialized(e);

            // The handle is read once here; HookWndProc and the placement helpers below rely on
            // it.
            WindowHandle = new WindowInteropHelper(this).Handle;
            HookWndProc();

            // NoSysMenu is read only at this point and its metadata has no change callback, so
            // setting it after the window is shown has no effect.
            if (NoSysMenu)
            {
                this.HideSystemMenu();
            }

            // Manual, which is also the registered default, uses the plain ApplyStartupLocation
            // without offsets. Every other value passes both offsets to ApplyStartupLocationEx.
            if (WindowStartupLocationEx == WindowExtension.WindowStartupLocationEx.Manual)
            {
                // 画面の中央に表示
                this.ApplyStartupLocation();
            }
            else
            {
                // 指定された場所に表示
                this.ApplyStartupLocationEx(WindowStartupLocationEx, LeftOffsetOfStartupLocation, TopOffsetOfStartupLocation);
            }
        }

        /// <summary>
        /// ウインドウハンドル
        /// </summary>
        public IntPtr WindowHandle { get; private set; }

        /// <summary>
        /// DPI
        /// </summary>
        public DpiScale DpiScale => this.GetDpiScale();

        /// <summary>
        /// 大量に発生するリサイズメッセージの抑制
        /// </summary>
        public bool SupressMassResizing { get; set; }

        /// <summary>
        /// システムメニュー非表示
        /// </summary>
        public bool NoSysMenu { get => (bool)GetValue(NoSysMenuProperty); set => SetValue(NoSysMenuProperty, value); }
        /// <summary>
        /// Registered as a dependency property so it can be set from XAML or styles before the
        /// source is initialized; the default is false.
        /// </summary>
        public static DependencyProperty NoSysMenuProperty = DependencyProperty.Register("NoSysMenu", typeof(bool), typeof(BaseWindow), new PropertyMetadata(false));

        /// <summary>
        /// ウインドウの表示場所
        /// </summary>
        public WindowExtension.WindowStartupLocationEx WindowStartupLocationEx { get => (WindowExtension.WindowStartupLocationEx)GetValue(WindowStartupLocationExProperty); set => SetValue(WindowStartupLocationExProperty, value); }
        /// <summary>
        /// The default of Manual sends a window that never sets this property down the
        /// ApplyStartupLocation path.
        /// </summary>
        public static DependencyProperty WindowStartupLocationExProperty = DependencyProperty.Register("WindowStartupLocationEx", typeof(WindowExtension.WindowStartupLocationEx), typeof(BaseWindow), new PropertyMetadata(WindowExtension.WindowStartupLocationEx.Manual));

        /// <summary>
        /// ウインドウの水平オフセット
        /// </summary>
        public double LeftOffsetOfStartupLocation { get => (double)GetValue(LeftOffsetOfStartupLocationProperty); set => SetValue(LeftOffsetOfStartupLocationProperty, value); }
        /// <summary>
        /// The horizontal offset defaults to 0.0 and is read only on the ApplyStartupLocationEx
        /// path.
        /// </summary>
        public static DependencyProperty LeftOffsetOfStartupLocationProperty = DependencyProperty.Register("LeftOffsetOfStartupLocation", typeof(double), typeof(BaseWindow), new PropertyMetadata(0.0));

        /// <summary>
        /// ウインドウの垂直オフセット
        /// </summary>
        public double TopOffsetOfStartupLocation { get => (double)GetValue(TopOffsetOfStartupLocationProperty); set => SetValue(TopOffsetOfStartupLocationProperty, value); }
        /// <summary>
        /// The vertical offset defaults to 0.0 and, like the horizontal one, matters only on the
        /// ApplyStartupLocationEx path.
        /// </summary>
        public static DependencyProperty TopOffsetOfStartupLocationProperty = DependencyProperty.Register("TopOffsetOfStartupLocation", typeof(double), typeof(BaseWindow), new PropertyMetadata(0.0));

        /// <summary>
        /// WndProcをフックします
        /// </summary>
        private void HookWndProc()
        {
            // Gets the HwndSource that WPF created for this window's handle.
            var source = HwndSource.FromHwnd(WindowHandle);
            wndProcDelegate = new WndProcDelegate(WndProc);
            // The GCHandle keeps the delegate alive while the window is open and is freed when it
            // closes, so a closed window can be collected.
            var wndProcHandle = GCHandle.Alloc(wndProcDelegate, GCHandleType.Normal);
            Closed += (sender, e) => wndProcHandle.Free();
            // When a hook sets handled to true, WPF does not process the message further, which is
            // how swallowed WM_SIZE messages are kept from layout.
            source.AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// WndProcDelegate
        /// </summary>
        public delegate IntPtr WndProcDelegate(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);
        private WndProcDelegate wndProcDelegate;

        /// <summary>
        /// Window procedure
        /// </summary>
        /// <param name="hwnd">ウインドウハンドル</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="wParam">WPARAM値</param>
        /// <param name="lParam">LPARAM値</param>
        /// <param name="handled">メッセージ処理済みフラグ</param>
        /// <returns></returns>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // With suppression off, every message passes through with handled left false.
            // Overrides should call this base method to keep the suppression working.
            if (SupressMassResizing)
            {
                CheckResizeMessages(hwnd, msg, wParam, lParam, ref handled);
                if (handled)
                {
                    return IntPtr.Zero;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Each window keeps its own resize state.
        /// </summary>
        bool inResizing = false;
        /// <summary>
        /// These hold the most recently swallowed WM_SIZE parameters. An lParam of zero means no
        /// size is waiting to be replayed.
        /// </summary>
        IntPtr lastWParam = IntPtr.Zero;
        IntPtr lastLParam = IntPtr.Zero;
        /// <summary>
        /// Incremented for each swallowed WM_SIZE. A delayed re-post fires only if the count is
        /// still the one it captured, which gives a 250 ms debounce.
        /// </summary>
        long resizeSequenceCount = 0;
        /// <summary>
        /// Set just before a re-post so the next WM_SIZE passes through. It is cleared when that
        /// message arrives.
        /// </summary>
        bool forcedResizing = false;

        protected virtual IntPtr CheckResizeMessages(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case NativeMethods.WM_ENTERSIZEMOVE:
                    inResizing = true;
                    break;
                case NativeMethods.WM_EXITSIZEMOVE:
                    inResizing = false;
                    // Replays the last WM_SIZE swallowed in this drag, if any, so the final size is
                    // applied when the drag ends; a plain move posts nothing.
                    if (lastLParam != IntPtr.Zero)
                    {
                        NativeMethods.PostMessage(hwnd, NativeMethods.WM_SIZE, lastWParam, lastLParam);
                        lastLParam = IntPtr.Zero;
                    }
                    break;
                case NativeMethods.WM_SIZE:
                    // Example: size messages at 0, 100 and 200 ms take counts 1, 2 and 3. Their
                    // checks run at 250, 350 and 450 ms, and only the last one still sees 3, so it
                    // posts that message's size once.
                    if (!forcedResizing && inResizing)
                    {
                        handled = true;
                        lastWParam = wParam;
                        lastLParam = lParam;

                        var myCount = Interlocked.Increment(ref resizeSequenceCount);
                        // FromCurrentSynchronizationContext captures the dispatcher context of the
                        // UI thread handling the message, so the flag change and the post run on
                        // that thread.
                        _ = Task.Delay(250).ContinueWith(_ =>
                        {
                            if (Interlocked.Read(ref resizeSequenceCount) == myCount)
                            {
                                forcedResizing = true;
                                // Posts the parameters captured by this closure. lastLParam stays
                                // set, so the end of the drag replays the same size again.
                                NativeMethods.PostMessage(hwnd, NativeMethods.WM_SIZE, wParam, lParam);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        // Any size message outside a drag, or the re-posted one, clears the flag
                        // and is left for WPF to handle.
                        forcedResizing = false;
                    }
                    break;
                default:
                    break;
            }
            // The return value is not used by WndProc; only the handled flag decides whether a
            // message is swallowed.
            return IntPtr.Zero;
        }

        /// <summary>
        /// ネイティブメソッド群
        /// </summary>
        internal class NativeMethods
        {
            /// <summary>
            /// WM_SIZE
            /// </summary>
            internal const int WM_SIZE = 0x0005;

            /// <summary>
            /// WM_ENTERSIZEMOVE
            /// </summary>
            internal const int WM_ENTERSIZEMOVE = 561;

            /// <summary>
            /// WM_EXITSIZEMOVE
            /// </summary>
            internal const int WM_EXITSIZEMOVE = 562;

            /// <summary>
            /// WM_DPICHANGED
            /// </summary>
            internal const int WM_DPICHANGED = 736;

            /// <summary>
            /// PostMessage
            /// </summary>
            /// <param name="hWnd"></param>
            /// <param name="Msg"></param>
            /// <param name="wParam"></param>
            /// <param name="lParam"></param>
            /// <returns></returns>
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        }
    }
}
