using System;
using System.Windows;
using System.Windows.Interop;

namespace PELBEVAN.IO
{
    /// <summary>
    /// WM_DEVICECHANGE を受け取るための見えないウィンドウ
    /// 
    /// Show() の中でネイティブウィンドウが作られ (ハンドルは Show() の直後から有効)、そのメッセージが hook に渡されます
    /// </summary>
    public class DeviceEventWindow : Window
    {
        private readonly HwndSourceHook hook;

        public DeviceEventWindow(HwndSourceHook hook)
        {
            this.hook = hook;

            // 枠なし・大きさ 0・タスクバーなし・非アクティブで表示し、画面には現れない
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
            this.Width = 0;
            this.Height = 0;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(this.hook);
        }
    }
}
