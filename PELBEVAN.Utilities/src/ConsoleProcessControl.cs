using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace PELBEVAN.Utilities
{
  /// <summary>
  /// 外部プロセス実行と標準入出力の制御
  /// </summary>
  public class ConsoleProcessControl : IDisposable
  {
    bool disposed = false;

    public ConsoleProcessControl(string fileName) : this(fileName, default(string)) { }

    public ConsoleProcessControl(string fileName, string arguments)
      : this(fileName, CurrentFolder, arguments, Path.GetFileNameWithoutExtension(fileName))
    { }

    public ConsoleProcessControl(string fileName, string folder, string arguments, string title)
    {
      this.FileName = fileName;
      this.Folder = folder;
      this.Arguments = arguments;
      this.Title = title;
    }

    /// <summary>
    /// プロセス設定
    /// </summary>
    public static string CurrentFolder
    {
      get { return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location); }
    }

    /// <summary>
    /// プロセス設定
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// プロセス設定
    /// </summary>
    public string Folder { get; set; }

    /// <summary>
    /// プロセス設定
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    /// プロセス設定
    /// </summary>
    public string Arguments { get; set; }

    private Task consoleOutLoggingTask;

    private CancellationTokenSource cancellationTokenSource;

    private Task<string> errorReadingTask;

    /// <summary>
    /// 子プロセス終了時のエラー文字列
    /// </summary>
    public string ErrorString { get; private set; }

    /// <summary>
    /// 子プロセス開始
    /// </summary>
    private void CreateChildProcess()
    {
      this.Process = new Process();

      // If FileName is an absolute path, Path.Combine returns it and Folder is ignored.
      Process.StartInfo.FileName = Path.Combine(Folder, FileName);
      Process.StartInfo.Arguments = Arguments;
      Process.StartInfo.CreateNoWindow = true;
      // Redirecting the standard streams requires UseShellExecute to be false.
      Process.StartInfo.UseShellExecute = false;
      Process.StartInfo.RedirectStandardInput = true;
      Process.StartInfo.RedirectStandardOutput = true;
      Process.StartInfo.RedirectStandardError = true;

      // The handler is attached and EnableRaisingEvents set before Start, because Exited fires
      // only with EnableRaisingEvents on.
      Process.Exited += this.process_Exited;

      Process.EnableRaisingEvents = true;

      this.IsProcessAlive = Process.Start();
      // Standard error is read while the child runs, so a child that writes more than the pipe
      // holds is not blocked.
      this.errorReadingTask = Process.StandardError.ReadToEndAsync();

      if (this.IsProcessAlive)
      {
        Common.logger.DebugFormat("[{0}:CreateChildProcess] Success", Title);
      }
      else
      {
        Common.logger.DebugFormat("[{0}:CreateChildProcess] Failure", Title);
      }
    }

    /// <summary>
    /// 子プロセス
    /// </summary>
    public System.Diagnostics.Process Process { get; private set; }

    /// <summary>
    /// 子プロセスの状態
    /// 終了コードがゼロ以外であることを ConsoleOut を見て判断した場合に利用する。
    /// </summary>
    public bool IsProcessAlive { get; private set; }

    private void process_Exited(object sender, EventArgs e)
    {
      Common.logger.DebugFormat("[{0}] Child process has exited.", Title);

      // The text read from standard error since the start is collected here; the read ends once
      // the child's error stream closes.
      ErrorString = this.errorReadingTask.Result;

      if (!string.IsNullOrEmpty(ErrorString))
      {
        Common.logger.ErrorFormat("[{0}:Exit] {1}", Title, ErrorString);
      }

      // This is cleared before the events are raised, so Exited and ExitedOnError handlers already
      // see the process as not alive.
      IsProcessAlive = false;

      // Any exit code of zero or more raises Exited, so an exit code of 1 counts as a normal end;
      // only a negative code such as -1 goes to ExitedOnError.
      if (0 <= Process.ExitCode)
      {
        Exited();
      }
      else
      {
        ExitedOnError(Process.ExitCode);
      }
    }

    /// <summary>
    /// 子プロセスを起動し、標準出力を取得するための準備動作を行なう
    /// </summary>
    public void Create()
    {
      Common.logger.DebugFormat("[{0}:Create] 開始", Title);

      this.CreateChildProcess();

      // The monitor needs the redirected StandardOutput, which exists only after the process has
      // started.
      this.StartProcessOutputMonitor();

      Common.logger.DebugFormat("[{0}:Create] 完了", Title);
    }

    /// <summary>
    /// 子プロセスの終了待ち
    /// </summary>
    public void WaitForExit()
    {
      // ここで待たないと、キャンセルしたときに loggingTask がおかしくなる。
      this.Process.WaitForExit();
    }

    /// <summary>
    /// 子プロセスの終了待ち
    /// </summary>
    /// <param name="cancellationToken">cancellationToken</param>
    public void WaitForExit(CancellationToken cancellationToken)
    {
      // The wait polls every 100 ms, so a cancellation is noticed within about that time. The
      // thrown OperationCanceledException leaves the child running.
      while (!this.Process.WaitForExit(100))
      {
        cancellationToken.ThrowIfCancellationRequested();
      }
    }

    /// <summary>
    /// 標準出力を取得するための準備動作を行なう
    /// </summary>
    private void StartProcessOutputMonitor()
    {
      this.cancellationTokenSource = new CancellationTokenSource();
      this.consoleOutLoggingTask = this.CreateStreamLogger(this.Process.StandardOutput, "ConsoleOut");
    }

    /// <summary>
    /// StreamReader バッファに格納された内容を log4net へ転送
    /// </summary>
    private Task CreateStreamLogger(StreamReader reader, string subTitle)
    {
      // タスクを作成する。
      return Task.Factory.StartNew(
        () =>
        {
          if (this.Process == null)
          {
            throw new InvalidOperationException();
          }

          for (; ; )
          {
            var line = Process.StandardOutput.ReadLine();
            // ReadLine returns null only once the child closes its standard output, which ends
            // this task.
            if (line == null)
            {
              break;
            }
            else
            {
              Common.logger.DebugFormat("[{0}:{1}] {2}", this.Title, subTitle, line);
            }
          }
        },
        // 監視は確実に終わるからこの場合キャンセルは必要ないようにも思えるが
        // Promise パターンの実装として採用。
        this.cancellationTokenSource.Token);
    }

    /// <summary>
    /// IDisposable
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// デストラクタ
    /// </summary>
    ~ConsoleProcessControl()
    {
      // Finalization also kills a still-running child.
      Dispose(false);
    }

    /// <summary>
    /// 子プロセスが生きていたら kill する。
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      // A second Dispose returns quietly.
      if (this.disposed)
      {
        return;
      }

      // Kill throws InvalidOperationException if the child ends between this check and the call.
      if (this.IsProcessAlive)
      {
        try
        {
          Process.Kill();
          Process.WaitForExit();
        }
        catch (InvalidOperationException)
        {
          Common.logger.DebugFormat("[{0}:Kill] The child process is already finished.", this.Title);
        }
      }

      this.disposed = true;
    }

    /// <summary>
    /// 子プロセスの終了
    /// </summary>
    public event Action Exited = () => { };

    /// <summary>
    /// 子プロセスのエラー終了
    /// </summary>
    public event Action<int> ExitedOnError = (_) => { };
  }
}
