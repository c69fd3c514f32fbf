/*
 * Startup logic for the WPF app. It picks Japanese or invariant culture and makes WPF use it. It
 * lets only one process run, using a named mutex. It reports unhandled exceptions from any thread
 * in a message box, points native DLL loading at a bitness-specific folder, and reads command-line
 * switches. All of this happens before the main window is shown modally. The steps run in a fixed
 * order inside Application_Startup, and the instance fields carry the parsed switches into the
 * MainWindow constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Globalization;
using System.Resources;
using TdDataPicker.Properties;
using PELBEVAN.TD;

namespace TdDataPicker
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// Any process that opens a mutex under this name sees it as already created, which is how
		/// a second instance detects the first.
		/// </summary>
		private const string MutexName = "TdDataPicker";
		private static readonly CultureInfo JapaneseCultureInfo = CultureInfo.GetCultureInfo("ja-JP");

		/// <summary>
		/// Holding the mutex in a field keeps it referenced for the application's lifetime, so the
		/// name stays claimed while this instance runs.
		/// </summary>
		private Mutex mutex;
		private bool isDummyDeviceMode;
		private bool testMode;

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// Only an exact "ja-JP" tag keeps the user's culture; for example "ja" alone or
			// "en-US" both switch to the invariant culture.
			if (CultureInfo.CurrentCulture.IetfLanguageTag != JapaneseCultureInfo.IetfLanguageTag)
			{
				// 日本語以外はすべて英語にしています。
				SetCulture(CultureInfo.InvariantCulture);
			}
			// Runs after the culture choice so the WPF Language reflects it, and before any window
			// is created.
			SetWpfLaunguage();
			if (IsPrecedingProcessExist)
			{
				// すでにプロセスが存在する場合は、起動しない
				MessageBox.Show("There is application which has started already.", "Error",
					MessageBoxButton.OK, MessageBoxImage.Hand);
				// Shutdown does not stop this handler, so the return is what keeps the main window
				// from opening.
				this.Shutdown();
				return;
			}
			// Hooked only after the single-instance check, so a refused second launch installs
			// nothing.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			// Must precede MainWindow creation so native DLLs loaded from there resolve to the
			// correct-bitness folder.
			SetDllPath();

			AnalyzeCommandLine(e);
			// ShowDialog blocks here until the main window closes.
			new MainWindow(this.isDummyDeviceMode, this.testMode).ShowDialog();
		}
		private static void SetWpfLaunguage()
		{
			// WPF elements default to en-US for formatting regardless of the thread culture.
			// Overriding the Language metadata for FrameworkElement and TextElement makes bindings
			// format dates and numbers with the current culture. OverrideMetadata may only be
			// applied once per type, so this must run once per process.
			var xmlLang = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
			var ciMeta = new FrameworkPropertyMetadata(xmlLang);
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), ciMeta);
			var ceMeta = new FrameworkPropertyMetadata(xmlLang);
			FrameworkContentElement.LanguageProperty.OverrideMetadata(typeof(System.Windows.Documents.TextElement), ceMeta);
		}

		/// <summary>
		/// 先行プロセスが存在するか
		/// </summary>
		/// <value><c>true</c> if this instance is exist preceding process; otherwise, <c>false</c>.</value>
		private bool IsPrecedingProcessExist
		{
			get
			{
				bool createdNew;
				// initiallyOwned is false, so the mutex is never acquired. createdNew alone tells
				// whether another process already created the name.
				this.mutex = new Mutex(false, MutexName, out createdNew);
				return (!createdNew);
			}
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// This event can fire on a non-UI thread, so the report is marshalled to the
			// dispatcher because the message box is a WPF window.
			this.Dispatcher.Invoke(() => this.ReportUnhandledException(e.ExceptionObject as Exception));
		}

		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) // UI Thread Exception
		{
			ReportUnhandledException(e.Exception);
			// Marking it handled keeps the dispatcher running, so the app continues after a
			// UI-thread exception instead of terminating.
			e.Handled = true; // don't allow the crash anymore
		}

		private void ReportUnhandledException(Exception ex)
		{
			Trace.WriteLine("UnhandledException:" + ex);
			new PELBEVAN.Wpf.CustomMessageBox(null) {
				Message = ex.Message,
				Caption = "Unhandled Exception Error",
				Button = MessageBoxButton.OK,
				Image = MessageBoxImage.Hand
			}.ShowDialog();
		}

		/// <summary>
		/// Case-insensitive prefix match. For example arg "/mode:a" with splitter "/MODE:" returns
		/// true with option "a". On a mismatch option is null.
		/// </summary>
		private bool CheckArg(string arg, string splitter, out string option)
		{
			if (!arg.StartsWith(splitter, true, null))
			{
				option = null;
				return false;
			}
			option = arg.Remove(0, splitter.Length);
			return true;
		}

		private void AnalyzeCommandLine(StartupEventArgs e)
		{
			// Matching is exact and case-sensitive, and unrecognised arguments are ignored;
			// "/nodevice" does not set dummy-device mode.
			foreach (var arg in e.Args)
			{
				if (arg == "/NoDevice")
				{
					this.isDummyDeviceMode = true;
					continue;
				}
				if (arg == "/Test")
				{
					this.testMode = true;
					continue;
				}
			}
		}

		/// <summary>
		/// Conditional("DEBUG") removes every call to this method from non-debug builds.
		/// </summary>
		[Conditional("DEBUG")]
		private static void SelectCulture()
		{
			// デバッグ時にユーザと同じ条件で動作を確認したい場合のみシフトキーを押します。
			if (Keyboard.Modifiers == ModifierKeys.Shift)
			{
				SetCulture(CultureInfo.InvariantCulture);
			}
		}

		private static void SetCulture(CultureInfo culture)
		{
			// Sets the defaults that apply to threads without an explicitly assigned culture, not
			// just the current thread.
			CultureInfo.DefaultThreadCurrentUICulture = culture;
			CultureInfo.DefaultThreadCurrentCulture = culture;
		}

		[Conditional("DEBUG")]
		private static void ExportStringResources()
		{
			SetCulture(CultureInfo.CurrentCulture);
		}
		[Conditional("DEBUG")]
		private static void _ExportStringResources(CultureInfo culture)
		{
			SetCulture(culture);
			// Writes one "key,\"value\"" line per public static string property of Resources,
			// sorted by key, overwriting any earlier file of the same name.
			using (var writer = new StreamWriter($"resources.{culture.Name}.csv", false, Encoding.UTF8))
			{
				Type t = typeof(Properties.Resources);
				foreach (var pair in t.GetProperties(BindingFlags.Public | BindingFlags.Static)
					.Where(x => x.PropertyType == typeof(string))
					.Select(x => new { Key = x.Name, Value = x.GetValue(t) })
					.OrderBy(x => x.Key)
				)
				{
					writer.WriteLine($"{pair.Key},\"{pair.Value}\"");
				}
			}
		}
		private static string GetExeFilePath()
		{
			// 実行ファイルのあるディレクトリパスを取得
			return System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
		}

		/// <summary>
		/// Environment.Is64BitProcess とビット幅が違うDLLを使うとBadImageFormatExceptionが発生するのを回避する。
		/// </summary>
		private static void SetDllPath()
		{
			// The folder name follows the process bitness: an exe in C:\App that runs as 64-bit
			// loads native DLLs from C:\App\x64.
			string platform = Environment.Is64BitProcess ? "x64" : "x32";
			NativeMethods.SetDllDirectory(Path.Combine(GetExeFilePath(), platform));
		}

		private static class NativeMethods
		{
			[DllImport("kernel32.dll", SetLastError = true)]
			internal static extern bool SetDllDirectory(string pathName);
		}
	}
}
