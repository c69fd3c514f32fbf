/*
 * Starts the updater and shows its main window. At startup it registers an unhandled-exception
 * reporter, switches to the invariant culture unless the current culture is ja-JP, and refuses to
 * run a second copy by checking a named mutex. It then stores the command-line arguments and
 * points native DLL loading at an x64 or x32 subfolder beside the executable. Only after all that
 * does it open MainWindow modally. Exceptions from any thread end up on the UI dispatcher and are
 * shown in a message box. The culture override and the resource export helpers exist only in DEBUG
 * builds.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using PELBEVAN.Wpf;

namespace TdUpdater
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Compared by IETF tag in Application_Startup, so only an exact "ja-JP" keeps the OS
        /// culture.
        /// </summary>
        private static readonly CultureInfo JapaneseCultureInfo = CultureInfo.GetCultureInfo("ja-JP");

        /// <summary>
        /// コマンドライン引数
        /// </summary>
        internal static string[] CommandLineArgs { get; private set; }

        /// <summary>
        /// In DEBUG builds, holding Shift while the app starts forces the invariant culture
        /// regardless of the OS setting; release builds drop the call entirely.
        /// </summary>
        [Conditional("DEBUG")]
        private static void SelectCulture()
        {
            if (Keyboard.Modifiers == ModifierKeys.Shift)
                SetCulture(CultureInfo.InvariantCulture);
        }

        private static void SetCulture(CultureInfo culture)
        {
            // Sets the process-wide defaults for both resource lookup (UI culture) and formatting,
            // so the two always match.
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }

        /// <summary>
        /// リソース文字列を現在のカルチャーで CSV ファイルにエクスポートします。
        /// </summary>
        [Conditional("DEBUG")]
        private static void ExportStringResources()
        {
            // Exports with whatever culture is current, then reapplies that same culture as the
            // process default.
            var culture = CultureInfo.CurrentCulture;
            _ExportStringResources(culture);
            SetCulture(culture);
        }

        [Conditional("DEBUG")]
        private static void _ExportStringResources(CultureInfo culture)
        {
            SetCulture(culture);
            // The CSV is written to the working directory, named after the culture and overwritten
            // each time, in UTF-8.
            using (var sw = new StreamWriter(string.Format("resources.{0}.csv", culture.Name), false, Encoding.UTF8))
            {
                var type = typeof(Properties.Resources);
                // Collects every public static string property of Resources; each getter resolves
                // through ResourceManager using the culture set above, sorted by key name.
                var strs = type.GetProperties(BindingFlags.Public | BindingFlags.Static)
                    .Where(x => x.PropertyType == typeof(string))
                    .Select(x => new { x.Name, Value = x.GetValue(type) })
                    .OrderBy(x => x.Name);

                foreach (var str in strs)
                {
                    // One row per key: the name, then the value in double quotes.
                    var line = string.Format("{0},\"{1}\"", str.Name, str.Value);
                    sw.WriteLine(line);
                }
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // UnHandlede Exception 処理
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Any other culture falls back to invariant; e.g. en-US gives "en-US", and a neutral
            // "ja" gives "ja", neither equal to "ja-JP".
            if (!CultureInfo.CurrentCulture.IetfLanguageTag.Equals(JapaneseCultureInfo.IetfLanguageTag))
            {
                SetCulture(CultureInfo.InvariantCulture);
            }
            // Runs after the automatic choice so the DEBUG Shift override wins.
            SelectCulture();

            // Checked before the arguments are stored or the window is built, so a second instance
            // creates nothing.
            if (IsPrecedingProcessExist)
            {
                MessageBox.Show("There is application which has started already.",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                // Shutdown is requested and the return skips window creation.
                Shutdown();
                return;
            }

            // Must be stored before MainWindow is constructed, because its constructor reads these
            // arguments.
            CommandLineArgs = e.Args;

            //DLLのロードパスをセットする
            //※予め x32 には32bit用ネイティブDLLが
            // x64には64bit用ネイティブDLLが格納されていることが必要
            SetDllPath();

            // Kept in a field so error dialogs have an owner; ShowDialog blocks this handler until
            // the window closes.
            mainWindow = new MainWindow();
            mainWindow.ShowDialog();
        }

        private static void SetDllPath()
        {
            // The subfolder is chosen by the process bitness, not the OS; e.g. a 32-bit process on
            // 64-bit Windows uses "x32".
            var platform = Environment.Is64BitProcess ? "x64" : "x32";
            // Affects native DLLs loaded from now on, which is why this runs before MainWindow is
            // created; the Boolean result is not checked.
            NativeMethods.SetDllDirectory(Path.Combine(GetExeFilePath(), platform));
        }

        private Window mainWindow;

        #region Handling UnHandled Exception

        /// <summary>
        /// Machine-wide name, so instances started by any user on the same session namespace see
        /// the same object.
        /// </summary>
        private const string MutexName = "TdUpdate";
        /// <summary>
        /// Held in a field so the Mutex stays referenced for the life of the app; it is never
        /// owned, only its existence signals a running instance.
        /// </summary>
        private Mutex mutex;

        private bool IsPrecedingProcessExist
        {
            get
            {
                // ミューテックスの所有権を要求する
                //.NET の ミューテックスは CreateMutex を直接使用する
                //Win32API よりも安全性が確保されている
                //https://msdn.microsoft.com/ja-jp/library/f44ctwfs(v=vs.110).aspx

                // 名前付きMutex（同PC上のアプリケーション間で排他可能）

                bool createdNew;
                // createdNew is false when another process already created the mutex under this
                // name, meaning an instance is running.
                mutex = new Mutex(false, MutexName, out createdNew);
                return !createdNew;
            }
        }

        /// <summary>
        /// Returns the folder of the entry assembly, used as the base for the native DLL
        /// subfolders.
        /// </summary>
        private static string GetExeFilePath()
        {
            // ロケーション（&typeof(App).Assembly.Location;)
            // Actual assembly.location value will indicate where actual assembly file was
            // loaded from. Usually it is in application folder, but not in these two cases:
            //    This assembly was loaded from the global assembly cache.
            //    The assembly was loaded from a location other than the application directory;
            //      for example, when an assembly name is passed to Assembly.LoadFrom.

            var location = Assembly.GetEntryAssembly().Location;
            return Path.GetDirectoryName(location);
        }


        /// <summary>
        /// This event can be raised on any thread, so Invoke runs the report synchronously on the
        /// UI dispatcher before the runtime proceeds with termination.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Dispatcher.Invoke(() => ReportUnhandledException(e.ExceptionObject as Exception));
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            ReportUnhandledException(e.Exception);
            // Marking it handled keeps the application running after an exception on the UI
            // thread.
            e.Handled = true;
        }

        private void ReportUnhandledException(Exception ex)
        {
            // The trace gets the full exception text including stack; the dialog below shows only
            // Message.
            System.Diagnostics.Trace.WriteLine(string.Format("UnhandledException:{0}", ex));
            var messageBox = new CustomMessageBox(mainWindow)
            {
                Message = ex.Message,
                Caption = "Unhandled Exception Error",
                Button = MessageBoxButton.OK,
                Image = MessageBoxImage.Hand
            };
            messageBox.ShowDialog();
        }

        #endregion

        /// <summary>
        /// SetLastError lets a failure code be read through Marshal.GetLastWin32Error after a false
        /// return.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// <c>Kernel32.dll</c> の DLL 検索パスを追加する
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool SetDllDirectory(string pathName);
        }
    }
}
