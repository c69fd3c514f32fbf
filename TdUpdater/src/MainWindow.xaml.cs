/*
 * Lets the user choose a firmware .tcf file and update a single connected device. The file can
 * come from the first command-line argument, a file dialog, or drag and drop; UpdateFilePath
 * validates it and always re-runs CheckReady. Device arrival and removal notifications trigger
 * DetectDevices, which enumerates devices off the UI thread and rebuilds the TargetInfo list.
 * _CheckReady then decides the guidance text and whether Start is enabled. A static semaphore
 * keeps detection and updating from overlapping, and disableDeviceDetection makes detection a
 * no-op while an update runs. Progress reports arrive on worker threads and are marshalled to the
 * UI through uiTaskContext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using PELBEVAN.IO;
using PELBEVAN.TD;
using PELBEVAN.TD.Update;
using PELBEVAN.Utilities;
using PELBEVAN.Wpf;
using Application = System.Windows.Application;

namespace TdUpdater
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Shared by all instances with a count of 1, so it works as an async lock around
        /// DetectDevices and startButton_Click.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// InitializeComponent must precede AnalyzeCommandLineArgs, because the UpdateFilePath
        /// setter writes filePathTextBox and calls CheckReady on the named controls.
        /// </summary>
        public MainWindow()
        {
            TdTcf.Init();
            InitializeComponent();
            AnalyzeCommandLineArgs();

            DataContext = this;

            DetectDevices();

            // Captured here on the UI thread so updateProgressChanged can schedule control updates
            // back onto it.
            uiTaskContext = TaskScheduler.FromCurrentSynchronizationContext();
        }

        private void AnalyzeCommandLineArgs()
        {
            var args = App.CommandLineArgs;
            // Only the first argument is used; any further arguments are ignored, and a missing
            // file triggers the setter's "File not found." box.
            if (1 <= args.Length)
            {
                UpdateFilePath = args[0];
            }
        }

        private static string GetTargetDeviceInfo(ITdDevice device)
        {
            return device == null
                ? null
                : device.ToString();
        }

        /// <summary>
        /// Always the first enumerated device; _CheckReady disables Start unless exactly one device
        /// is present.
        /// </summary>
        private ITdDevice TargetDevice
        {
            get { return Devices.FirstOrDefault(); }
        }

        private async void DetectDevices()
        {
            // Device notifications during an update are dropped here rather than queued on the
            // semaphore.
            if (disableDeviceDetection)
                return;

            // Waits for any running detection or update, so bursts of device events run one after
            // another.
            await semaphore.WaitAsync();
            try
            {
                Cursor = Cursors.Wait;
                MainGrid.IsEnabled = false;

                // Enumeration runs on a thread-pool thread; the UI stays disabled meanwhile.
                await Task.Run(() =>
                {
                    ITdDevice[] devices = TdDeviceEnumerator.Enumerate().ToArray();
                    Devices = devices;
                    return devices;
                });

                // Back on the UI thread after the await, so each new TargetInfo builds its
                // Progress callback against the UI context.
                updateTargetInfos = Devices.Select(x => new TargetInfo(x)).ToArray();

                targetTextBox.Text = GetTargetDeviceInfo(TargetDevice);
                CheckReady();
                // Runs after CheckReady so the progress bars and labels are reset for the newly
                // detected set.
                ClearProgress();
            }
            finally
            {
                // Restores the UI and releases the lock even if enumeration throws; such an
                // exception then surfaces through the dispatcher handler in App.
                MainGrid.IsEnabled = true;
                Cursor = null;

                semaphore.Release();
            }
        }

        private string GetAppTitle()
        {
            return (Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute)) as
                AssemblyTitleAttribute).Title;
        }

        private string GetAppVersion()
        {
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("Ver. {0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
        }

        private string GetAppCopyright()
        {
            return (Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute)) as
                AssemblyCopyrightAttribute).Copyright;
        }

        private void ShowVersionDialog()
        {
            var messageBox = new CustomMessageBox(this)
            {
                Caption = Properties.Resources.AboutVersion,
                Button = MessageBoxButton.OK,
                Image = MessageBoxImage.None
            };
            messageBox.MessageInlines.Clear();
            var aboutTitle = new Run { Text = GetAppTitle(), FontSize = 32.0 };
            messageBox.MessageInlines.Add(new Bold(aboutTitle));
            messageBox.MessageInlines.Add(Environment.NewLine);
            var aboutVersion = new Run { Text = GetAppVersion() };
            messageBox.MessageInlines.Add(aboutVersion);
            messageBox.MessageInlines.Add(Environment.NewLine);
            messageBox.MessageInlines.Add(Environment.NewLine);
            var aboutCopyright = new Run { Text = GetAppCopyright() };
            messageBox.MessageInlines.Add(new Italic(aboutCopyright));
            messageBox.ShowDialog();
        }

        public ITdDevice[] Devices { get; private set; }

        private SystemMenu systemMenu;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            systemMenu = new SystemMenu(this);
            systemMenu.AppendSeparator();
            // "(&V)" makes V the access key of the added system-menu item.
            systemMenu.AppendMenu(Properties.Resources.AboutVersion + "(&V)", () => { ShowVersionDialog(); });

            // Registered after the window loads; both arrival and removal of this device interface
            // lead to a full re-detection.
            deviceEventManager = new DeviceEventManager(TdDevice.DeviceInterfaceGuid);
            deviceEventManager.OnDeviceArrivalAction += DeviceEventManager_OnDeviceArrivalAction;
            deviceEventManager.OnDeviceRemoveCompletAction += DeviceEventManager_OnDeviceRemoveCompletAction;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Disposing stops further device notifications once the window is closed.
            deviceEventManager.Dispose();
        }

        private DeviceEventManager deviceEventManager;

        private void DeviceEventManager_OnDeviceArrivalAction(object obj)
        {
            OnDeviceChange(obj);
        }

        private void DeviceEventManager_OnDeviceRemoveCompletAction(object obj)
        {
            OnDeviceChange(obj);
        }

        /// <summary>
        /// The event argument is ignored; every change re-enumerates all devices.
        /// </summary>
        private void OnDeviceChange(object obj)
        {
            DetectDevices();
        }

        private void SetGuidance(Color color, string message)
        {
            guidanceTextBlock.Text = message;
            guidanceTextBlock.Foreground = new SolidColorBrush(color);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure sets the guidance and returns false.
        /// The order is: no device, several devices, unsupported device, missing file, OEM
        /// mismatch, file too new. For example, with two devices connected the ManyDevices message
        /// appears whatever file is selected.
        /// </summary>
        private bool _CheckReady()
        {
            if (Devices == null || Devices.Length == 0)
            {
                SetGuidance(Colors.Black, Properties.Resources.Message_NoDevice);
                return false;
            }

            if (2 <= Devices.Length)
            {
                SetGuidance(Colors.Orange, Properties.Resources.Message_ManyDevices);
                return false;
            }

            if (!TargetDevice.IsAvailable)
            {
                SetGuidance(Colors.Orange, Properties.Resources.Message_NotSupportedDevice);
                return false;
            }

            // Current device version, formatted into the NoFile and UpdateReady messages.
            var version = new TdVersion(TargetDevice.Version);

            // UpdateFilePath is null after a rejected file, and File.Exists(null) returns false,
            // so this branch also covers that case.
            if (!File.Exists(UpdateFilePath))
            {
                var noFileMessage = string.Format(Properties.Resources.Message_NoFile,
                    version.SimpleString);
                SetGuidance(Colors.Black, noFileMessage);
                SetForcus(fileSelectButton);
                return false;
            }

            // Parses the chosen file to get the new revision and OEM code for the checks below.
            var tbf = new TdTbf(UpdateFilePath);
            var newVersoin = tbf.Revision;

            // The file's OEM code must equal the device's, otherwise it is reported as invalid.
            if (tbf.OemCode != TargetDevice.OemCode)
            {
                SetGuidance(Colors.Orange, Properties.Resources.Message_InvalidFile);
                SetForcus(fileSelectButton);
                return false;
            }

            // A device that cannot take a CPLD update only accepts revisions up to
            // MinimumVersionForCpldUpdate; an equal revision still passes, a greater one is
            // rejected.
            if (!TargetDevice.IsCpldUpdateAvailable && TargetDevice.VersionInfo.MinimumVersionForCpldUpdate < tbf.Revision)
            {
                SetGuidance(Colors.Orange, Properties.Resources.Message_TooNewFile);
                SetForcus(fileSelectButton);
                return false;
            }

            var readyMessage = string.Format(Properties.Resources.Message_UpdateReady,
                version.SimpleString,
                newVersoin.SimpleString);
            SetGuidance(Colors.Black, readyMessage);
            SetForcus(startButton);
            return true;
        }

        private void SetForcus(Control control)
        {
            // Sets logical focus, keyboard focus and the focus scope's focused element so the
            // control ends up focused by all three mechanisms.
            control.Focus();
            Keyboard.Focus(control);
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), control);
        }

        private void CheckReady()
        {
            startButton.IsEnabled = _CheckReady();
        }

        private TargetInfo[] updateTargetInfos;
        private TaskScheduler uiTaskContext;

        private async void startButton_Click(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(UpdateFilePath))
            {
                // Thrown before the semaphore is taken, so nothing needs releasing; the dispatcher
                // handler reports it.
                throw new FileNotFoundException(UpdateFilePath);
            }

            await semaphore.WaitAsync();

            // Start is not re-enabled in the finally block; it stays off until the next CheckReady
            // from detection or a file change.
            startButton.IsEnabled = false;
            fileSelectButton.IsEnabled = false;
            progressGroupBox.IsEnabled = true;

            SetGuidance(Colors.OrangeRed, Properties.Resources.Message_UpdateProgress);
            // Set before the work starts so device events raised while the device is being updated
            // do not re-enumerate.
            disableDeviceDetection = true;

            try
            {
                // Captured before the update to choose the final message afterwards.
                var isCpldUpdateAvailable = TargetDevice.IsCpldUpdateAvailable;

                // A worker starts one long-running task per TargetInfo and blocks in WaitAll.
                // Because Start needs exactly one device, this is normally a single task.
                await Task.Factory.StartNew(() =>
                {
                    var tasks = new List<Task>();
                    foreach (var x in updateTargetInfos)
                    {
                        x.CancellationTokenSource = new CancellationTokenSource();
                        // The token is checked before the task starts; each TargetInfo gets a
                        // fresh source per run.
                        var task = new Task(Update, x, x.CancellationTokenSource.Token, TaskCreationOptions.LongRunning);
                        tasks.Add(task);
                    }
                    foreach (var x in tasks)
                    {
                        x.Start();
                    }
                    // Any faulted task makes WaitAll throw an AggregateException, which reaches
                    // the catch below through the await.
                    Task.WaitAll(tasks.ToArray());
                });

                if (isCpldUpdateAvailable)
                {
                    SetGuidance(Colors.Green, Properties.Resources.Message_UpdateComple);
                }
                else
                {
                    // Devices without CPLD update support get this message instead of the
                    // completion message.
                    SetGuidance(Colors.OrangeRed, Properties.Resources.Message_OldUpdateProgress);
                }
            }
            catch (Exception)
            {
                SetGuidance(Colors.Red, "Update failed.");
            }
            finally
            {
                progressGroupBox.IsEnabled = false;
                fileSelectButton.IsEnabled = true;
                disableDeviceDetection = false;

                semaphore.Release();
            }
        }

        private bool disableDeviceDetection;
        private string updateFilePath;

        public string UpdateFilePath
        {
            get { return updateFilePath; }
            set
            {
                // Cleared first, so any rejected value leaves no file selected and Start disabled
                // after CheckReady.
                updateFilePath = null;
                filePathTextBox.Text = null;

                if (!File.Exists(value))
                {
                    MessageBox.Show("File not found.",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    CheckReady();
                    return;
                }

                // Only the header is read to check the product ID.
                if (!CheckTcfEasily(value))
                {
                    MessageBox.Show("Invalid file.",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    CheckReady();
                    return;
                }

                updateFilePath = value;
                // The box shows just the file name, while the full path is kept in the field.
                filePathTextBox.Text = Path.GetFileName(value);
                CheckReady();
            }
        }

        /// <summary>
        /// Used as the dialog's starting folder; null leaves the choice to the dialog.
        /// </summary>
        private string UpdateFileDirectory
        {
            get
            {
                return UpdateFilePath == null
                    ? null
                    : Path.GetDirectoryName(UpdateFilePath);
            }
        }

        /// <summary>
        /// Runs on a worker thread and updates TargetDevice. The argument passed by
        /// startButton_Click is not used.
        /// </summary>
        private void Update(object _targetInfo)
        {
            // Progress<T> created on a worker thread has no UI context to post to, so its
            // callbacks run on the thread pool; updateProgressChanged re-dispatches them.
            var progress = new Progress<MultiStepProgress>(x => { updateProgressChanged(x); });
            var updater = new TdUpdate(TargetDevice);
            updater.Update(UpdateFilePath, progress, true, true);
        }

        private async void updateProgressChanged(MultiStepProgress progress)
        {
            // Scheduling on uiTaskContext makes the body run on the UI thread, where the controls
            // may be touched.
            await Task.Factory.StartNew(() =>
            {
                currentStepLabel.Content = string.Format("{0} {1}", Properties.Resources.Step,
                    progress.CurrentStep);
                totalProgressBar.IsIndeterminate = progress.IsIndeterminate;
                stepProgressBar.IsIndeterminate = progress.IsIndeterminate;
                // While indeterminate the bars animate and both labels read "--- %"; the previous
                // numeric values are left in the bars.
                if (progress.IsIndeterminate)
                {
                    stepProgressLabel.Content = "--- %";
                    totalProgressLabel.Content = "--- %";
                }
                else
                {
                    stepProgressBar.Value = progress.StepProgress;
                    // The cast truncates, e.g. 42.7 shows as "42 %".
                    stepProgressLabel.Content = string.Format("{0:N0} %", (int)progress.StepProgress);
                    totalProgressBar.Value = progress.TotalProgress;
                    totalProgressLabel.Content = string.Format("{0:N0} %", (int)progress.TotalProgress);
                }
            }, CancellationToken.None, TaskCreationOptions.None, uiTaskContext);
        }

        private void ClearProgress()
        {
            // Resets the display through the same UI-scheduled path as real progress reports.
            updateProgressChanged(new MultiStepProgress(0));
        }

        private void fileSelectButton_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Filter = "TCF File(*.tcf)|*.tcf|All Files(*.*)|*.*",
                InitialDirectory = UpdateFileDirectory
            };

            // Cancelling leaves the current file untouched; a chosen file goes through the
            // validating setter.
            if (ofd.ShowDialog() != true)
                return;

            UpdateFilePath = ofd.FileName;
        }

        private static bool CheckDraggedFiles(string[] fileNames)
        {
            // Exactly one file may be dropped; two or more are refused.
            if (fileNames == null || fileNames.Length != 1)
            {
                return false;
            }

            var fileName = fileNames[0];
            // Case-insensitive extension check, e.g. "fw.Tcf" passes.
            if (Path.GetExtension(fileName).ToUpper() != ".TCF")
            {
                return false;
            }

            if (!CheckTcfEasily(fileName))
                return false;

            return true;
        }

        private static bool CheckTcfEasily(string filePath)
        {
            var tbf = new Tbf();
            tbf.LoadHeaderOnly(filePath);

            // Trailing padding is trimmed before the exact comparison of the product ID.
            if (tbf.ProductId.TrimEnd() != "TD-01 Portable")
            {
                return false;
            }

            return true;
        }

        private void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true)
                && CheckDraggedFiles(e.Data.GetData(DataFormats.FileDrop) as String[]))
            {
                // Copy shows the drop as allowed; Handled keeps the chosen effect from being
                // overridden.
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            // Takes the first dropped file and relies on the UpdateFilePath setter for validation.
            var files = e.Data.GetData(DataFormats.FileDrop) as String[];
            if (files == null)
            {
                return;
            }

            UpdateFilePath = files[0];
        }
    }
}
