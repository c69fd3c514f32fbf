using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using PELBEVAN.Utilities;

namespace PELBEVAN.Windows
{
	/// <summary>
	/// Windowsのウィンドウに対する操作を行うクラスです。
	/// <para>Win32APIのwrapperクラスです。</para>
	/// </summary>
	public class NativeWindow : IEquatable<NativeWindow>
	{
		#region 定数
		/// <summary>
		/// P/Invoke declarations for this class. Only imports marked SetLastError = true leave an
		/// error code that Marshal.GetLastWin32Error can read afterwards.
		/// </summary>
		private static class NativeMethods
		{
			/// <summary>
			/// Passing this value as the parent to FindWindowEx makes it search message-only
			/// windows instead of the desktop's children. EnumMessageOnlyWindowHandles depends on
			/// this.
			/// </summary>
			internal static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

			/// <summary>
			/// Signature shared by EnumWindows, EnumChildWindows and EnumThreadWindows. Returning
			/// false stops the enumeration. lParam is passed back to the callback unchanged.
			/// </summary>
			internal delegate bool EnumWindowsCallbackDelegate(IntPtr currentWindowHandle, IntPtr lParam);

			#region user32.dll
			/// <summary>
			/// トップレベルの全ウィンドウを列挙し、列挙したウィンドウをコールバック関数に引き渡します。
			/// </summary>
			/// <param name="callback">Pointer to an application-defined callback function.</param>
			/// <param name="lParam">Application-defined value to be passed to the callback function.</param>
			/// <returns>戻り値</returns>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern bool EnumWindows(EnumWindowsCallbackDelegate callback, IntPtr lParam);

			/// <summary>
			/// 特定の子ウィンドウを列挙し、列挙したウィンドウをコールバック関数に引き渡します。
			/// </summary>
			/// <param name="parentWindowHandle">子ウィンドウの親のウィンドウハンドル</param>
			/// <param name="callback">Pointer to an application-defined callback function.</param>
			/// <param name="lParam">Application-defined value to be passed to the callback function.</param>
			/// <returns>戻り値</returns>
			/// <remarks>
			/// https://msdn.microsoft.com/en-us/library/windows/desktop/ms633494.aspx
			/// </remarks>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern bool EnumChildWindows(IntPtr parentWindowHandle, EnumWindowsCallbackDelegate callback, IntPtr lParam);

			/// <summary>
			/// 指定されたスレッドに属するすべての最上位レベルのウィンドウへのハンドルを取得します。
			/// (for Windows Vista and later)
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern bool EnumThreadWindows(uint threadId, EnumWindowsCallbackDelegate callback, IntPtr lParam);

			/// <summary>
			/// 指定されたウィンドウを作成したスレッドの識別子と、(オプションの)ウィンドウを作成したプロセスの識別子を取得します。
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern uint GetWindowThreadProcessId(IntPtr windowHandle, out int processId);

			/// <summary>
			/// 指定されたウィンドウを作成したスレッドの識別子と、(オプションの)ウィンドウを作成したプロセスの識別子を取得します。
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern uint GetWindowThreadProcessId(IntPtr windowHandle, [In] IntPtr processId);

			/// <summary>
			/// 指定されたウィンドウが属するクラスの名前を取得します。
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern int GetClassName(IntPtr windowHandle, StringBuilder className, int maxCount);

			/// <remarks>
			/// hwndParent == null
			///   →指定された文字列に一致するデスクトップウィンドウを検索する。
			///    デスクトップウィンドウのすべての子ウィンドウも検索する。
			///                       
			/// hwndParent != null
			///   →子ウィンドウのみを検索します。 トップレベルのウィンドウは検索しません。
			/// 
			/// 
			/// hwndChildAfter == null  →指定した親ウィンドウの最初の子ウィンドウを検索します。
			/// hwndChildAfter != null  →指定した親ウィンドウの前にZオーダーを持つ次の子ウィンドウを検索します。
			///                     子ウィンドウは、Zオーダーの変更を反映するためにウィンドウマネージャによってソートされます。
			/// 
			/// lpszClass != null  →windowのClassを指定
			/// lpszWindow != null →windowのCaptionを指定
			/// </remarks>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

			/// <summary>
			/// Returns a 32-bit value. The index is one of the negative offsets defined in
			/// IndexOfGetWindowLong.
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern int GetWindowLong(IntPtr windowHandle, IndexOfGetWindowLong index);

			/// <summary>
			/// Offsets are negative because they select system fields rather than extra window
			/// bytes. The values must stay as the OS defines them.
			/// </summary>
			internal enum IndexOfGetWindowLong
			{
				GWL_EXSTYLE = -20,
				GWL_HINSTANCE = -6,
				GWL_HWNDPARENT = -8,
				GWL_ID = -12,
				GWL_STYLE = -16,
				GWL_USERDATA = -21,
				GWL_WNDPROC = -4
			}

			/// <summary>
			/// 指定された子ウィンドウの親ウィンドウのハンドルを取得します。
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			public static extern IntPtr GetParent(IntPtr windowHandle);

			/// <summary>
			/// 指定されたウィンドウが指定された親ウィンドウの子ウィンドウ又はその子孫のウィンドウであるかどうかを判定します。
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			public static extern bool IsChild(IntPtr parentWindowHandle, IntPtr windowHandle);

			/// <summary>
			/// 指定されたウィンドウが最小化（アイコン化）されているかどうかを判定します。
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			public static extern bool IsIconic(IntPtr windowHandle);

			/// <summary>
			/// 指定されたウィンドウが最大化されているかどうかを判定します。
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			public static extern bool IsZoomed(IntPtr windowHandle);

			/// <summary>
			/// 指定されたウィンドウの可視状態を判定します。
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			public static extern bool IsWindowVisible(IntPtr windowHandle);

			/// <summary>
			/// 指定されたウィンドウが他のウィンドウによるユーザーの入力を受け付けるかどうかを判定します。
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			public static extern bool IsWindowEnabled(IntPtr windowHandle);

			/// <summary>
			/// 指定されたウィンドウのウィンドウプロシージャがUnicode文字列を直接受取るかどうかを調べます。(WindowsNT以降)
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			public static extern bool IsWindowUnicode(IntPtr windowHandle);

			/// <summary>
			/// 指定されたウィンドウハンドルが既存のウィンドウを特定しているかどうかを判定します。
			/// </summary>
			/// <returns>
			/// 指定されたウィンドウハンドルが有効ならば、TRUEを返します。
			/// それ以外はFALSEを返します。
			/// </returns>
			[DllImport("user32.dll", SetLastError = true)]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			public static extern bool IsWindow(IntPtr windowHandle);
			#endregion user32.dll

			#region user32.dll forewradGround
			/// <summary>
			/// The imports in this region do not set SetLastError, so no error code can be read
			/// after they fail.
			/// </summary>
			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern IntPtr GetForegroundWindow();

			[DllImport("kernel32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern uint GetCurrentThreadId();

			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attachFlag);

			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern bool SetForegroundWindow(IntPtr windowHandle);

			[DllImport("user32.dll")]
			[System.Security.SuppressUnmanagedCodeSecurity()]
			internal static extern bool ShowWindowAsync(IntPtr hWnd, ShowWindowCommands nCmdShow);
			#endregion user32.dll forewradGround

			private const int ERROR_NOT_ALL_ASSIGNED = 1300;
			/// <summary>
			/// FindWindowHandle treats this code as an ordinary end of a search and does not log
			/// it.
			/// </summary>
			internal const int ERROR_INVALID_PARAMETER = 87;
			/// <summary>
			/// Values are the OS message numbers and must not be renumbered.
			/// </summary>
			internal enum WindowMessage : uint
			{
				WM_GETTEXT = 0x000D,
				WM_GETTEXTLENGTH = 0x000E
			}

			[DllImport("user32.dll", SetLastError = true)]
			internal static extern IntPtr SendMessage(IntPtr windowHandle, WindowMessage windowMessage, IntPtr wParam, IntPtr lParam);

			/// <summary>
			/// Overload that lets the marshaler hand a writable character buffer to WM_GETTEXT.
			/// wParam carries the buffer size, including the terminating null.
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			internal static extern IntPtr SendMessage(IntPtr windowHandle, WindowMessage windowMessage, IntPtr capacityOfstringBuilder, StringBuilder stringBuilder);
		}
		#endregion 定数
		#region プロパティ
		/// Windowハンドル (一意な識別子)
		public IntPtr Handle
		{
			// Set only by the constructor, so the handle never changes for an instance. The window
			// itself may still be destroyed later.
			get;
			private set;
		}
		#endregion プロパティ
		#region publicメソッド(プロパティ)
		/// <summary>
		/// The instance properties below query the OS on every read and cache nothing. Results
		/// follow the window's current state, or fail once it is gone.
		/// </summary>
		public int ProcessId
		{
			get
			{
				return NativeWindow.GetProcessId(this.Handle);
			}
		}
		public uint ThreadId
		{
			get
			{
				return NativeWindow.GetThreadId(this.Handle);
			}
		}
		public string ClassName
		{
			get
			{
				return NativeWindow.GetClassName(this.Handle);
			}
		}
		public string Caption
		{
			get
			{
				return NativeWindow.GetText(this.Handle);
			}
		}
		/// <summary>
		/// ウィンドウの親ウィンドウを取得します。
		/// 親を持っていないウィンドウ(トップレベルのウィンドウの場合)はnullが返ります。
		/// <see cref="http://msdn.microsoft.com/ja-jp/library/windows/desktop/ms633510.aspx"/>
		/// </summary>
		public NativeWindow Parent
		{
			// The constructor checks IsWindow, so this can throw ArgumentException if the parent
			// is destroyed between the two calls.
			get
			{
				// 親のウィンドウハンドルを取得
				IntPtr parent = NativeWindow.GetParentWindowHandle(this.Handle);
				if (parent == IntPtr.Zero)
				{
					// トップレベルウィンドウの場合は親は取れないるのでnullを返します。(仕様)
					return null;
				}

				return new NativeWindow(parent);
			}
		}
		/// <summary>
		/// 現在のウィンドウの全ての子ウィンドウを取得します。
		/// </summary>
		public IEnumerable<NativeWindow> Children
		{
			get
			{
				// Lazy. Each enumeration walks the children again through FindWindowEx, which
				// returns only direct children of a non-zero parent. A child closed during the
				// walk makes the constructor throw.
				foreach (var childWindowHandle in NativeWindow.EnumChildWindowHandles(this.Handle))
				{
					yield return new NativeWindow(childWindowHandle);
				}
			}
		}
		/// <summary>
		/// このウィンドウの子ウィンドウ(孫ウィンドウ含む)をすべて取得する
		/// </summary>
		[Obsolete]
		public IEnumerable<NativeWindow> AllChildren
		{
			get
			{
				// Unlike Children, EnumChildWindows also returns descendants below the direct
				// children.
				foreach (var childWindowHandle in NativeWindow.EnumAllChildWindowHandles(this.Handle))
				{
					yield return new NativeWindow(childWindowHandle);
				}
			}
		}
		#endregion publicメソッド(プロパティ)
		#region コンストラクタ
		/// <summary>
		/// Protected, so outside code gets instances only from the static factories or a subclass.
		/// The handle is guaranteed valid only at construction time.
		/// </summary>
		protected NativeWindow(IntPtr windowHandle)
		{
			// 無効なWindowハンドルを指定された場合は例外を発生させます。
			if (NativeWindow.IsWindow(windowHandle) == false)
			{
				throw new ArgumentException("Invalid window handle");
			}

			this.Handle = windowHandle;
		}
		#endregion コンストラクタ
		#region 比較
		/// <summary>
		/// Two instances are equal when they wrap the same handle. A null argument is never equal.
		/// </summary>
		public bool Equals(NativeWindow other)
		{
			if (other == null)
			{
				return false;
			}
			return this.Handle == other.Handle;
		}
		/// <summary>
		/// Hashes the handle so the result agrees with Equals(NativeWindow).
		/// </summary>
		public override int GetHashCode()
		{
			return this.Handle.GetHashCode();
		}
		#endregion 比較
		#region public static メソッド
		/// <summary>
		/// 指定されたプロセスに属するトップレベルウィンドウを取得します。
		/// 見つからない場合はnullが返ります。
		/// </summary>
		public static NativeWindow FindWindow(Process process)
		{
			// A null process throws NullReferenceException. Returns the first matching top-level
			// window in the search order, visible or not.
			return NativeWindow.FindWindowFromProcessId(process.Id);
		}
		private static NativeWindow FindWindowFromProcessId(int processId)
		{
			// FirstOrDefault over IntPtr yields IntPtr.Zero when nothing matches. The next check
			// relies on that.
			IntPtr windowHandle = NativeWindow.EnumTopLevelWindowHandles().FirstOrDefault(x => NativeWindow.GetProcessId(x) == processId);
			if (windowHandle == IntPtr.Zero)
			{
				return null;
			}
			return new NativeWindow(windowHandle);
		}
		/// <summary>
		/// 全トップレベルウィンドウを取得します。
		/// </summary>
		public static IEnumerable<NativeWindow> GetTopLevelWindows()
		{
			// Deferred. Each enumeration searches again, and a window closed mid-walk makes the
			// constructor throw.
			return NativeWindow.EnumTopLevelWindowHandles().Select(x => new NativeWindow(x));
		}
		private static IEnumerable<NativeWindow> GetWindowsFromThread(uint threadId)
		{
			return NativeWindow.EnumThreadWindowHandles(threadId).Select(x => new NativeWindow(x));
		}
		#endregion public static メソッド
		#region protected static メソッド
		/// <summary>
		/// ウィンドウの所属するプロセスIDを取得します。
		/// </summary>
		/// <remarks>
		/// よくある誤解はx64マシンでWOW64プロセスからは他のプラットフォームのプロセスIDを取得できない、という事です。
		/// GetWindowThreadProcessIdはプロセスIDを常に32bit値で返します。
		/// 
		/// http://blogs.msdn.com/b/oldnewthing/archive/2011/02/21/10131943.aspx
		/// </remarks>
		private static int GetProcessId(IntPtr windowHandle)
		{
			int processId;
			NativeWindow.NativeMethods.GetWindowThreadProcessId(windowHandle, out processId);
			return processId;
		}
		private static uint GetThreadId(IntPtr windowHandle)
		{
			// Passing IntPtr.Zero skips the process-id output. The return value is the creating
			// thread's id.
			return NativeWindow.NativeMethods.GetWindowThreadProcessId(windowHandle, IntPtr.Zero);
		}
		/// <summary>
		/// 親のウィンドウを取得します。
		/// 親を持っていないウィンドウ(トップレベルのウィンドウの場合)は0が返ります。
		/// <see cref="http://msdn.microsoft.com/ja-jp/library/windows/desktop/ms633510.aspx"/>
		/// </summary>
		/// <remarks>
		/// user32.dll GetParentのラップ
		/// </remarks>
		private static IntPtr GetParentWindowHandle(IntPtr windowHandle)
		{
			return NativeWindow.NativeMethods.GetParent(windowHandle);
		}
		/// <summary>
		/// ウィンドウハンドルを取得する
		/// </summary>
		/// <param name="parentWindowHandle">親となるウィンドウのハンドル。IntPtr.Zeroの場合はトップレベルのウィンドウが対象。</param>
		/// <param name="windowAfter">指定ウィンドウ以前かチェック。IntPtr.Zeroの場合はすべてのウィンドウが対象。</param>
		/// <param name="className">取得対象のウィンドウのクラス名</param>
		/// <param name="windowText">取得対象のウィンドウのウィンドウ名(タイトル)</param>
		/// <returns>指定した条件のウィンドウのハンドル。見つからない場合は、IntPtr.Zero。</returns>
		/// <remarks>
		/// 非表示のタブ コントロールまたは最小化されたボタンを持つタブ コントロールもサポートしています。
		/// Windows NT、Windows Vista以降は、クライアント スレッドを使用してタブ コントロールの子ウィンドウを取得できません。
		/// </remarks>
		private static IntPtr FindWindowHandle(IntPtr parentWindowHandle, IntPtr windowAfter, string className, string windowText)
		{

			// Null class and title match any window, so this returns the next window after
			// windowAfter.
			IntPtr result = NativeWindow.NativeMethods.FindWindowEx(parentWindowHandle, windowAfter, className, windowText);
			if (result == IntPtr.Zero)
			{
				// なんらかのエラーです。
				int lastError = Marshal.GetLastWin32Error();
				// Codes other than ERROR_INVALID_PARAMETER are logged. Both paths return Zero, so
				// callers end their loop either way.
				if (lastError != NativeMethods.ERROR_INVALID_PARAMETER)
				{
					Common.logger.WarnFormat("[NativeWindow:FindWindowHandle] Unknown error : ErrorCode={0}", lastError);
				}
				return IntPtr.Zero;
			}
			return result;
		}
		private static bool EnumWindowsCallback(IntPtr currentWindowHandle, IntPtr lParam)
		{
			// lParam must come from GCHandle.ToIntPtr on a List<IntPtr>. Any other target makes
			// the as-cast null, and the Add throws.
			GCHandle gHandle = GCHandle.FromIntPtr(lParam);
			List<IntPtr> handleList = gHandle.Target as List<IntPtr>;

			handleList.Add(currentWindowHandle);
			return true;	// 列挙を終了したくない場合はtrue
		}

		/// <summary>
		/// 全トップレベルウィンドウのハンドル一覧を取得する
		/// <see msdn cref="https://msdn.microsoft.com/en-us/library/cc410734.aspx"/>
		/// </summary>
		/// <returns>トップレベルウィンドウのハンドル一覧</returns>
		[Obsolete]
		private static IEnumerable<IntPtr> EnumTopLevelWindowHandlesByEnumWindows()
		{
			// Whatever was collected is returned, even if an exception occurred part way, because
			// exceptions are swallowed below.
			List<IntPtr> resultList = new List<IntPtr>();
			try
			{
				// unmanagedコード側からのリスト追加をできるようにしておく。
				GCHandle resultHandle = GCHandle.Alloc(resultList);

				if (NativeMethods.EnumWindows(EnumWindowsCallback, GCHandle.ToIntPtr(resultHandle)) == false)
				{
					Marshal.GetLastWin32Error();
				}

				resultHandle.Free();
			}
			catch (Exception)
			{
				// 特に対処すべき例外はありません。
			}

			return resultList;
		}

		private static IEnumerable<IntPtr> EnumTopLevelWindowHandles()
		{
			// Each found handle is fed back as hwndChildAfter, which walks the windows in order.
			// Starting from Zero begins at the first one.
			IntPtr currentChildWindowHandle = IntPtr.Zero;
			for (; ; )
			{
				// 検索範囲となる親はなく、検索開始位置もなくすべてのウィンドウが対象
				currentChildWindowHandle = NativeWindow.FindWindowHandle(IntPtr.Zero, currentChildWindowHandle, null, null);
				if (currentChildWindowHandle == IntPtr.Zero)
				{
					break;	// 次の子ウィンドウが見つからなかったので終了
				}
				// Yielded lazily, so every new enumeration repeats the whole search.
				yield return currentChildWindowHandle;
			}
		}

		/// <summary>
		/// 全子ウィンドウのハンドル一覧を取得する
		/// <see msdn cref="https://msdn.microsoft.com/en-us/library/cc410734.aspx"/>
		/// </summary>
		/// <returns>全子ウィンドウのハンドル一覧</returns>
		private static IEnumerable<IntPtr> EnumChildWindowHandles(IntPtr parentWindowHandle)
		{
			IntPtr currentChildWindowHandle = IntPtr.Zero;
			for (; ; )
			{
				currentChildWindowHandle = NativeWindow.FindWindowHandle(parentWindowHandle, currentChildWindowHandle, null, null);
				if (currentChildWindowHandle == IntPtr.Zero)
				{
					break;	// 次の子ウィンドウが見つからなかったので終了
				}
				yield return currentChildWindowHandle;
			}
		}
		private static IEnumerable<IntPtr> EnumMessageOnlyWindowHandles()
		{
			IntPtr currentChildWindowHandle = IntPtr.Zero;
			for (; ; )
			{
				// Same walk as the loops above, but over message-only windows.
				currentChildWindowHandle = NativeWindow.FindWindowHandle(NativeWindow.NativeMethods.HWND_MESSAGE, currentChildWindowHandle, null, null);
				if (currentChildWindowHandle == IntPtr.Zero)
				{
					break;  // 次の子ウィンドウが見つからなかったので終了
				}
				yield return currentChildWindowHandle;
			}
		}

		/// <summary>
		/// すべての子ウィンドウのハンドル一覧を取得する
		/// <see msdn cref="https://msdn.microsoft.com/en-us/library/cc410734.aspx"/>
		/// </summary>
		/// <returns>子ウィンドウのハンドル一覧</returns>
		[Obsolete]
		private static IEnumerable<IntPtr> EnumAllChildWindowHandles(IntPtr parentWindowHandle)
		{
			List<IntPtr> resultList = new List<IntPtr>();
			try
			{
				// unmanagedコード側からのリスト追加をできるようにしておく。
				GCHandle resultHandle = GCHandle.Alloc(resultList);

				if (NativeMethods.EnumChildWindows(parentWindowHandle, EnumWindowsCallback, GCHandle.ToIntPtr(resultHandle)) == false)
				{
					Marshal.GetLastWin32Error();
				}

				resultHandle.Free();
			}
			catch (Exception)
			{
				// 特に対処すべき例外はありません。
			}

			return resultList;
		}

		/// <summary>
		/// 指定されたスレッドに属するウィンドウのハンドル一覧を取得する
		/// </summary>
		/// <returns>スレッドに属するウィンドウのハンドル一覧</returns>
		private static IEnumerable<IntPtr> EnumThreadWindowHandles(uint threadId)
		{
			// Collects the windows of one thread through the shared callback. An unknown thread id
			// gives an empty list.
			List<IntPtr> resultList = new List<IntPtr>();
			try
			{
				// unmanagedコード側からのリスト追加をできるようにしておく。
				GCHandle resultHandle = GCHandle.Alloc(resultList);

				if (NativeMethods.EnumThreadWindows(threadId, EnumWindowsCallback, GCHandle.ToIntPtr(resultHandle)) == false)
				{
					Marshal.GetLastWin32Error();
				}

				resultHandle.Free();
			}
			catch (Exception)
			{
				// 特に対処すべき例外はありません。
			}

			return resultList;
		}

		/// <summary>
		/// ウィンドウのクラス名
		/// 
		/// hwndは、クラス名を取得するウィンドウのハンドルです。
		/// また、dialog boxの内部のコントロールを含みます。
		/// これは32bit値を保持することに注意してください。
		/// </summary>
		private static string GetClassName(IntPtr windowHandle)
		{
			// ※ API仕様上、文字列長は256を超えてはいけないので。
			StringBuilder strBuilder = new StringBuilder(256);
			// The length the API returns is ignored. When the call fails, nothing is written and
			// an empty string comes back.
			NativeWindow.NativeMethods.GetClassName(windowHandle, strBuilder, strBuilder.Capacity);

			return strBuilder.ToString();
		}

		/// <summary>
		/// ウィンドウのテキスト(タイトル)を取得します。
		/// </summary>
		/// <remarks>
		/// 文字列の長さを取得する時に、GetWindowTextLengthではエラーになることがあるので、
		/// WM_GETTEXTLENGTHメッセージを送り調査するようにしています。
		/// http://www.codeproject.com/Articles/1413/How-to-get-info-on-a-window-using-Spy
		/// </remarks>
		private static string GetText(IntPtr windowHandle)
		{
			// まずウィンドウテキスト長を取得
			IntPtr textLengthPtr = NativeMethods.SendMessage(windowHandle, NativeMethods.WindowMessage.WM_GETTEXTLENGTH, IntPtr.Zero, IntPtr.Zero);
			// WM_GETTEXTLENGTH returns the length in characters, without the terminating null.
			int textLength = (int)textLengthPtr;

			// Zero or a negative value returns an empty string without sending WM_GETTEXT.
			if (textLength <= 0)
			{
				// 取得できなかった場合、空文字列を返します。
				return string.Empty;
			}

			// ヌル文字を含めるため+1した長さでバッファを確保
			StringBuilder strBuilder = new StringBuilder(textLength + 1);
			// Example: a length of 5 gives a capacity of 6, and 6 is sent as wParam. SendMessage
			// waits until the target thread handles the message.
			NativeMethods.SendMessage(windowHandle, NativeMethods.WindowMessage.WM_GETTEXT, new IntPtr(strBuilder.Capacity), strBuilder);

			return strBuilder.ToString();
		}
		/// <summary>
		/// windowsがparentWindowの子ウィンドウであるかを調査する。
		/// </summary>
		/// <returns>windowsがparentWindowの子ウィンドウ(孫ウィンドウ含む)ならばTrue。それ以外ならFalse。</returns>
		public static bool IsChild(NativeWindow parentWindow, NativeWindow window)
		{
			// True for direct children and deeper descendants. False when both arguments are the
			// same window.
			return NativeWindow.NativeMethods.IsChild(parentWindow.Handle, window.Handle);
		}
		/// <summary>
		/// このウィンドウがparentWindowの子ウィンドウであるかを調査する。
		/// </summary>
		/// <returns>このウィンドウがparentWindowの子ウィンドウ(孫ウィンドウ含む)ならばTrue。それ以外ならFalse。</returns>
		public bool IsChild(NativeWindow parentWindow)
		{
			return NativeWindow.IsChild(parentWindow, this);
		}

		/// <summary>
		/// 指定されたウィンドウが最小化（アイコン化）されているかどうかを判定します。
		/// </summary>
		public bool IsIconic
		{
			get
			{
				return NativeWindow.NativeMethods.IsIconic(this.Handle);
			}
		}

		/// <summary>
		/// 指定されたウィンドウが最大化されているかどうかを判定します。
		/// </summary>
		public bool IsZoomed
		{
			get
			{
				return NativeWindow.NativeMethods.IsZoomed(this.Handle);
			}
		}

		/// <summary>
		/// 指定されたウィンドウの可視状態を判定します。
		/// </summary>
		public bool IsWindowVisible
		{
			get
			{
				return NativeWindow.NativeMethods.IsWindowVisible(this.Handle);
			}
		}

		/// <summary>
		/// 指定されたウィンドウが他のウィンドウによるユーザーの入力を受け付けるかどうかを判定します。
		/// </summary>
		public bool IsWindowEnabled
		{
			get
			{
				return NativeWindow.NativeMethods.IsWindowEnabled(this.Handle);
			}
		}

		/// <summary>
		/// 指定されたウィンドウのウィンドウプロシージャがUnicode文字列を直接受取るかどうかを調べます。(WindowsNT以降)
		/// </summary>
		public bool IsWindowUnicode
		{
			get
			{
				return NativeWindow.NativeMethods.IsWindowUnicode(this.Handle);
			}
		}

		/// <summary>
		/// 指定されたウィンドウハンドルが既存のウィンドウを特定しているかどうかを判定します。
		/// </summary>
		/// <returns>
		/// 指定されたウィンドウハンドルが有効ならば、TRUEを返します。
		/// それ以外はFALSEを返します。
		/// </returns>
		private static bool IsWindow(IntPtr windowHandle)
		{
			return NativeWindow.NativeMethods.IsWindow(windowHandle);
		}
		#endregion

		#region publicメソッド
		/// <summary>
		/// ウィンドウをアクティブにして、初期位置へのハンドルを開きます。
		/// </summary>
		public void SetForeground()
		{
			// The system may refuse to change the foreground window. The result is ignored, so
			// this does not report a refusal.
			NativeWindow.NativeMethods.SetForegroundWindow(this.Handle);
		}


		/// <summary>
		/// ウィンドウの表示状態を変更します。
		/// </summary>
		/// <param name="windowHandle">ウィンドウハンドル</param>
		/// <param name="command">表示状態</param>
		private static void ShowWindow(IntPtr windowHandle, ShowWindowCommands command)
		{
			// The async form posts the request and returns without waiting, so the window state
			// may not have changed yet when this returns.
			NativeWindow.NativeMethods.ShowWindowAsync(windowHandle, command);
		}

		/// <summary>
		/// ウィンドウの表示状態を変更します。
		/// </summary>
		/// <param name="command">表示状態</param>
		public void ShowWindow(ShowWindowCommands command)
		{
			NativeWindow.ShowWindow(this.Handle, command);
		}
		#endregion publicメソッド

		/// <summary>
		/// Values are the SW_* show commands passed straight to ShowWindowAsync. Maximize and
		/// ShowMaximized share the value 3.
		/// </summary>
		public enum ShowWindowCommands : int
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
			Normal = 1,
			/// <summary>
			/// Activates the window and displays it as a minimized window.
			/// </summary>
			ShowMinimized = 2,
			/// <summary>
			/// Maximizes the specified window.
			/// </summary>
			Maximize = 3,
			/// <summary>
			/// Activates the window and displays it as a maximized window.
			/// </summary>
			ShowMaximized = 3,
			/// <summary>
			/// Displays a window in its most recent size and position. This value 
			/// is similar to <see cref="ShowWindowCommands.Normal"/>, except 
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
			/// <see cref="ShowWindowCommands.ShowMinimized"/>, except the 
			/// window is not activated.
			/// </summary>
			ShowMinNoActive = 7,
			/// <summary>
			/// Displays the window in its current size and position. This value is 
			/// similar to <see cref="ShowWindowCommands.Show"/>, except the 
			/// window is not activated.
			/// </summary>
			ShowNA = 8,
			/// <summary>
			/// Activates and displays the window. If the window is minimized or 
			/// maximized, the system restores it to its original size and position.
			/// An application should specify this flag when restoring a minimized window.
			/// </summary>
			Restore = 9,
			/// <summary>
			/// Sets the show state based on the SW_* value specified in the 
			/// STARTUPINFO structure passed to the CreateProcess function by the 
			/// program that started the application.
			/// </summary>
			ShowDefault = 10,
			/// <summary>
			///  <b>Windows 2000/XP:</b> Minimizes a window, even if the thread
			/// that owns the window is not responding. This flag should only be
			/// used when minimizing windows from a different thread.
			/// </summary>
			ForceMinimize = 11
		}
	}
}
