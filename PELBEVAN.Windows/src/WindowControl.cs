using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PELBEVAN.Windows
{
	/// <summary>
	/// Static helpers that take a raw handle. No handle validation is done here.
	/// </summary>
	public class WindowControl
	{

		[Obsolete]
		public static void SetForeground(IntPtr windowHandle)
		{
			// Gets the thread that owns the current foreground window, so this thread's input can
			// be attached to it.
			uint foreThread = NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), IntPtr.Zero);
			// While input is attached, SetForegroundWindow runs with the foreground thread's input
			// state. The attach must come before the call below.
			NativeMethods.AttachThreadInput(NativeMethods.GetCurrentThreadId(), foreThread, true);
			NativeMethods.SetForegroundWindow(windowHandle);
			// Detaches again afterwards. Without this, the two threads would keep sharing input
			// state.
			NativeMethods.AttachThreadInput(NativeMethods.GetCurrentThreadId(), foreThread, false);
		}

		public static WindowPlacement GetPlacement(IntPtr windowHandle)
		{
			// The API needs the structure's length set before the call. Its return value is
			// ignored. The structure is returned as filled.
			var windowPlacement = new WindowPlacement { length = Marshal.SizeOf(typeof(WindowPlacement)) };
			NativeMethods.GetWindowPlacement(windowHandle, ref windowPlacement);
			return windowPlacement;
		}

		public static void SetPlacement(IntPtr windowHandle, WindowPlacement windowPlacement)
		{
			NativeMethods.SetWindowPlacement(windowHandle, ref windowPlacement);
		}
		/// <summary>
		/// ウィンドウからシステムメニュー(クローズボタン)を除去します。
		/// </summary>
		/// <param name="windowHandle"></param>
		public static void HideSystemMenu(IntPtr windowHandle)
		{
			// Read-modify-write that clears only the WS_SYSMENU bit and leaves every other style
			// bit unchanged.
			int windowStyle = NativeMethods.GetWindowLong(windowHandle, NativeMethods.GWL_STYLE);
			windowStyle &= ~NativeMethods.WS_SYSMENU;
			// The new style is written back to the same GWL_STYLE slot that was read.
			NativeMethods.SetWindowLong(windowHandle, NativeMethods.GWL_STYLE, windowStyle);
		}
		#region constants
		internal static class NativeMethods
		{
			#region user32.dll
			#region user32.dll forewradGround
			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern IntPtr GetForegroundWindow();

			[DllImport("kernel32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern uint GetCurrentThreadId();

			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern uint GetWindowThreadProcessId(IntPtr windowHandle, IntPtr processId);

			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attachFlag);

			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern bool SetForegroundWindow(IntPtr windowHandle);
			#endregion user32.dll forewradGround

			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WindowPlacement pWindowPlacement);
			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern bool GetWindowPlacement(IntPtr hWnd, ref WindowPlacement pWindowPlacement);

			/// <summary>
			/// -16 selects the window style, the same value as IndexOfGetWindowLong.GWL_STYLE in
			/// NativeWindow.
			/// </summary>
			public const int GWL_STYLE = (-16);
			/// <summary>
			/// The style bit that gives the window a system menu and close button.
			/// </summary>
			public const int WS_SYSMENU = 0x00080000;
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
			#endregion user32.dll
		}
		#endregion constants
		#region structure
		/// <summary>
		/// 追加のSHOWWINDOWオプションを以下に示します。
		/// </summary>
		public enum ShowCommand : int
		{
			/// <summary>
			///  Hides the window and activates another window.
			/// </summary>
			Hide = 0,
			/// <summary>
			/// Activates and displays a window. If the window is minimized or 
			/// maximized, the system restores it to its original size and position.
			/// An application should specify this flag when displaying the window 
			/// for the first time.
			/// </summary>
			ShowNormal = 1,
			/// <summary>
			/// Alias of ShowNormal. Both map to the same SW value.
			/// </summary>
			Normal = 1,
			/// <summary>
			/// Activates the window and displays it as a minimized window.
			/// </summary>
			ShowMinimized = 2,
			/// <summary>
			/// Maximizes the specified window.
			/// </summary>
			ShowMaximized = 3,
			/// <summary>
			/// Alias of ShowMaximized.
			/// </summary>
			Maximize = 3,
			/// <summary>
			/// Displays a window in its most recent size and position. This value 
			/// is similar to <see cref="ShowCommand.Normal"/>, except 
			/// the window is not activated.
			/// </summary>
			ShowNoActivate = 4,
			/// <summary>
			/// Activates the window and displays it in its current size and position.
			/// </summary>
			Show = 5,
			/// <summary>
			/// Minimizes the specified window and activates the next top-level 
			/// window in the Z order.
			/// </summary>
			Minimize = 6,
			/// <summary>
			/// Displays the window as a minimized window. This value is similar to
			/// <see cref="ShowCommand.ShowMinimized"/>, except the 
			/// window is not activated.
			/// </summary>
			ShowMinNoActive = 7,
			/// <summary>
			/// Displays the window in its current size and position. This value is 
			/// similar to <see cref="ShowCommand.Show"/>, except the 
			/// window is not activated.
			/// </summary>
			ShowNa = 8,
			/// <summary>
			/// Activates and displays the window. If the window is minimized or 
			/// maximized, the system restores it to its original size and position.
			/// An application should specify this flag when restoring a minimized window.
			/// </summary>
			Restore = 9
		}

		/// <summary>
		/// ウィンドウの状態
		/// </summary>
		[Serializable]
		public struct WindowPlacement
		{
			/// <summary>
			/// Marshalled field by field as the OS WINDOWPLACEMENT structure. Do not reorder or
			/// retype the fields.
			/// </summary>
			public int length;
			/// 作業セットが誤った位置にマップされた場合に最小化ウィンドウが現れる座標を指定する。
			/// このメンバは、この構造体がGetWindowPlacementで返された場合のみ有効である。
			public int flags;
			/// 最初にShowWindowが呼び出されたときに使うSW_*の値を指定する
			public ShowCommand showCommand;
			/// 作業セットが誤った位置にマップされたときに最小化ウィンドウが出現する位置、最小化されているウィンドウの今の位置を指定する。
			public POINT minPosition;
			/// 作業セットが誤った位置にマップされたときに最大化ウィンドウが出現する位置、最大化されているウィンドウの今の位置を指定する。
			public POINT maxPosition;
			/// 最小化、最大化されていないウィンドウの位置を指定する。
			public RECT normalPosition;
		}

		/// <summary>
		/// 座標を構造体、POINTを定義して指定し、アプリケーションに渡します。
		/// </summary>
		[Serializable]
		public struct POINT
		{
			/// <summary>
			/// 座標X
			/// </summary>
			public int X;
			/// <summary>
			/// 座標Y
			/// </summary>
			public int Y;
			/// <summary>
			/// Field order X, Y must match the native POINT layout.
			/// </summary>
			public POINT(int x, int y)
			{
				this.X = x;
				this.Y = y;
			}
		}
		/// <summary>
		/// 領域を構造体、RECTを定義して指定し、アプリケーションに渡します。
		/// </summary>
		[Serializable]
		public struct RECT
		{
			/// <summary>
			/// 左上端のX座標値を指定する
			/// </summary>
			public int Left;
			/// <summary>
			/// 左上端のY座標値を指定する
			/// </summary>
			public int Top;
			/// <summary>
			/// 右下端のX座標値を指定する
			/// </summary>
			public int Right;
			/// <summary>
			/// 右下端のY座標値を指定する
			/// </summary>
			public int Bottom;
			/// <summary>
			/// Field order Left, Top, Right, Bottom must match the native RECT layout.
			/// </summary>
			public RECT(int left, int top, int right, int bottom)
			{
				this.Left = left;
				this.Top = top;
				this.Right = right;
				this.Bottom = bottom;
			}
		}
		#endregion structure
	}
}
