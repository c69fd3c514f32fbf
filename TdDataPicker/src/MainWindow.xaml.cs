/*
 * Code-behind for the main window: it lists connected TD devices (or dummy ones), loads a memo of
 * data from the selected device on a background task, and refreshes the indicator list, graph and
 * file views when loading ends. In offline mode it instead swaps in an empty memo and lets that
 * memo's Cleared, ListLoaded and GraphLoaded events drive the tab updates as CSV files are loaded.
 * DetectDevices feeds Reload, and the InBusy, DeviceSelectionIsAvailable and DataIsAvailable flags
 * they set gate the UI in between. Property changes go through a helper that moves them onto the
 * application dispatcher, so worker threads can set bound properties.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;

using PELBEVAN.TD;
using PELBEVAN.Wpf;
using PELBEVAN.IO;

using Tdd = PELBEVAN.TD;
using Trace = System.Diagnostics.Trace;

namespace TdDataPicker {
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : BaseWindow, INotifyPropertyChanged {
        /// <summary>
        /// Both factors start at 1.0, the WPF scale for 96 DPI, and are replaced by the monitor's
        /// DPI scale in mainWindow_DpiChanged.
        /// </summary>
        double scaleX = 1.0;
        double scaleY = 1.0;

        public MainWindow(bool isDummyDeviceMode, bool testMode) {
            InitializeComponent();

            Title = GetAppTitle();

            this.isDummyDeviceMode = isDummyDeviceMode;

            // Setting DataContext to the window itself lets the XAML bindings reach the window's
            // own properties.
            DataContext = this;

            // DetectDevices is async void, so it runs only up to its first await and then returns;
            // the constructor goes on before the device list is filled.
            DetectDevices();

            // タスクバーのプログレスオブジェクト
            progress = new System.Progress<double>(x => {
                taskBarItemInfo.ProgressValue = x;
            });

            if (testMode)
                PrepareTestMode();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses object.Equals, so assigning a value equal to the stored one (ScaleX 1.0 onto 1.0)
        /// changes nothing and raises no event.
        /// </summary>
        protected void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null) {
            if (Equals(storage, value))
                return;

            storage = value;

            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Routed through Invoke so a setter called from a worker thread, such as the Memo
        /// assignment inside Task.Run in Reload, raises PropertyChanged on the UI thread.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) {
            Invoke(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        /// <summary>
        /// Runs the action at once when there is no Application, no dispatcher, or the caller is
        /// already on the dispatcher thread; otherwise it queues it with InvokeAsync and returns
        /// without waiting, so a worker-thread caller goes on before the handlers have run.
        /// </summary>
        protected void Invoke(Action action) {

            if (Application.Current == null) {
                action.Invoke();
                return;
            }

            var dispatcher = Application.Current.Dispatcher;

            if (dispatcher == null || dispatcher.CheckAccess()) {
                action.Invoke();
                return;
            }

            dispatcher.InvokeAsync(action);
        }

        #endregion

        /// <summary>
        /// Calls to this method are compiled out unless DEBUG is defined, so release builds keep
        /// the panel at its XAML visibility.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        void EnableHiddenButtons() {
            debugButtonsStackPanel.Visibility = System.Windows.Visibility.Visible;
        }

        private async void DetectDevices() {
            try {
                InBusy = true;

                devicesComboBox.IsEnabled = false;
                DeviceSelectionIsAvailable = false;

                // Captured before enumeration so the same device can be kept selected, and its
                // data kept without a reload, if it is still connected.
                var previousTargetDevice = TargetDevice;

                if (isDummyDeviceMode) {
                    await Task.Run(() => {
                        return Devices = DummyTdDevice.EnumerateDevices();
                    });
                } else {
                    // Real enumeration drops devices reported as unknown; both branches run on the
                    // thread pool so the window stays responsive.
                    await Task.Run(() => {
                        return Devices = TdDeviceEnumerator.Enumerate().Where(x => !x.IsUnknown).ToArray();
                    });
                }

                // ここは必要
                // これがないとComboBoxのItemを更新しない
                // UpdateTargetしないと
                devicesComboBox.GetBindingExpression(ComboBox.ItemsSourceProperty).UpdateTarget();

                // With no devices neither branch runs, DeviceSelectionIsAvailable stays false, and
                // Reload below runs only if DeviceIsAvailable still allows it.
                if (Devices.Length > 0) {
                    // 前と同じ機器であればあえてすげ変えなくても良い
                    if (Devices.Contains(previousTargetDevice)) {
                        devicesComboBox.SelectedItem = previousTargetDevice;
                        DeviceSelectionIsAvailable = true;
                        DataIsAvailable = true;
                        // The early return still runs the finally block, which clears InBusy, but
                        // it skips Reload, so DataIsAvailable is set true on the memo loaded
                        // earlier.
                        return;
                    } else {
                        devicesComboBox.SelectedIndex = 0;
                        DeviceSelectionIsAvailable = true;
                    }
                }
            } finally {
                InBusy = false;
            }

            // Placed after the finally block because Reload sets InBusy again itself and clears it
            // only in its continuation.
            if (DeviceIsAvailable)
                await Reload();
        }

        /// <summary>
        /// UpdateMemo runs on the thread pool and its result is assigned to Memo there; the
        /// continuation runs on the scheduler of the calling thread, so Reload must be called from
        /// the UI thread.
        /// </summary>
        private Task Reload() {
            InBusy = true;
            DataIsAvailable = false;
            taskBarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;

            return Task.Run(() => Memo = UpdateMemo()).ContinueWith((task) => {
                if (task.Status == TaskStatus.Faulted) {
                    taskBarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                    Trace.WriteLine(task.Exception.Flatten().ToString() ?? "");

                    // Shows the first inner exception's message and, if present, its own inner
                    // message on an indented second line: an inner "read failed" wrapping
                    // "timeout" gives "read failed\r\n  timeout".
                    var e = task.Exception.InnerException;
                    var message = e.Message;
                    if (e.InnerException != null)
                        message += "\r\n  " + e.InnerException.Message;
                    CustomMessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                } else {
                    indicatorValueListView.Update();
                    graphView.Update();
                    fileTargetView.Update();

                    taskBarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                }

                // タブの表示更新
                if (Memo != null)
                    DataIsAvailable = true;

                InBusy = false;

            }, TaskScheduler.FromCurrentSynchronizationContext());

        }

        /// <summary>
        /// Only the first and last selected indicators name the range, formatted to five digits:
        /// Ids 12 and 340 give "_IndicatorValue_00012-00340.csv". First throws
        /// InvalidOperationException if nothing is selected.
        /// </summary>
        string GetSelectedIndicatorValueFileName() {
            // 指定範囲のCSVファイルの保存

            var fromId = Memo.Indicator.First(x => x.IsSelected.Value).Id;
            var toId = Memo.Indicator.Last(x => x.IsSelected.Value).Id;

            // 範囲がしっかり選択されていることを後段でチェックしている
            return $"{TargetDevice.ShortName}_{TargetDevice.UnitId}_IndicatorValue_{fromId:D5}-{toId:D5}.csv";
        }

        /// <summary>
        /// Each of these three readers returns null when the executing assembly lacks the
        /// attribute.
        /// </summary>
        private string GetAppTitle() {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var attributes = Attribute.GetCustomAttribute(assembly, typeof(System.Reflection.AssemblyTitleAttribute));
            return (attributes as System.Reflection.AssemblyTitleAttribute)?.Title;
        }

        private string GetAppCompany() {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var attributes = Attribute.GetCustomAttribute(assembly, typeof(System.Reflection.AssemblyCompanyAttribute));
            return (attributes as System.Reflection.AssemblyCompanyAttribute)?.Company;
        }

        private string GetAppCopyright() {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var attributes = Attribute.GetCustomAttribute(assembly, typeof(System.Reflection.AssemblyCopyrightAttribute));
            return (attributes as System.Reflection.AssemblyCopyrightAttribute)?.Copyright;
        }

        private void ShowVersionDialog() {
            var caption = TdDataPicker.Properties.Resources.AboutVersion;

            var bitmapImage = new BitmapImage(new Uri("/Resources/TD-01_256.png", UriKind.Relative));

            var dialog = new CustomMessageBox(this) {
                Caption = caption,
                Button = MessageBoxButton.OK,
                Image = MessageBoxImage.None,
                CustomIcon = bitmapImage,
            };
            dialog.MessageInlines.Clear();

            {
                var run = new Run { Text = GetAppTitle(), FontSize = 32 };
                dialog.MessageInlines.Add(new Bold(run));
                dialog.MessageInlines.Add(Environment.NewLine);
            }

            {
                var run = new Run {
                    Text = GetAppVersion(),
                };
                dialog.MessageInlines.Add(run);
                dialog.MessageInlines.Add(Environment.NewLine);
            }

            {
                dialog.MessageInlines.Add(Environment.NewLine);
            }

            {
                var run = new Run {
                    Text = GetAppCopyright(),
                };
                dialog.MessageInlines.Add(new Italic(run));
            }

            dialog.ShowDialog();
        }


        /// <summary>
        /// Setting these through SetProperty raises PropertyChanged, so bindings on the window's
        /// scale follow DPI changes.
        /// </summary>
        public double ScaleX {
            get => scaleX;
            set => SetProperty(ref scaleX, value);
        }

        public double ScaleY {
            get => scaleY;
            set => SetProperty(ref scaleY, value);
        }

        /// <summary>
        /// Both data tabs are disabled first in either mode; in offline mode they are enabled again
        /// only by the ListLoaded and GraphLoaded handlers.
        /// </summary>
        private void ChangeOfflineMode(bool offlineMode) {
            indicatorListTab.IsEnabled = false;
            graphTab.IsEnabled = false;

            // Hidden keeps the offline panel's layout space, while Collapsed takes the file tab
            // out of the layout.
            stackPanelForOffline.Visibility = offlineMode ? Visibility.Visible : Visibility.Hidden;
            fileTab.Visibility = offlineMode ? Visibility.Collapsed : Visibility.Visible;

            if (offlineMode) {
                // 装置選択は無効
                DeviceSelectionIsAvailable = false;
                devicesComboBox.SelectedIndex = -1;

                // The empty memo replaces any device data, and the three handlers are attached to
                // this instance.
                Memo = TdMemo.Empty;

                tabControl.IsEnabled = true;
                fileTargetView.OfflineMode = true;
                groupBox.IsEnabled = false;
                tabControl.SelectedIndex = -1;

                Memo.Cleared += Memo_Cleared;
                Memo.ListLoaded += Memo_ListLoaded;
                Memo.GraphLoaded += Memo_GraphLoaded;

            } else {
                // The handlers are detached before DetectDevices because a later Reload assigns a
                // new Memo; detaching afterwards would target the new object and leave them on the
                // old one.
                Memo.Cleared -= Memo_Cleared;
                Memo.ListLoaded -= Memo_ListLoaded;
                Memo.GraphLoaded -= Memo_GraphLoaded;

                tabControl.IsEnabled = false;
                fileTargetView.OfflineMode = false;
                indicatorListTab.IsEnabled = true;
                graphTab.IsEnabled = true;
                groupBox.IsEnabled = true;

                DetectDevices();
            }
        }

        /// <summary>
        /// The file view is always refreshed, the list and graph only in offline mode, and both
        /// tabs stay disabled until the next load.
        /// </summary>
        private void Memo_Cleared() {
            fileTargetView.Update();

            if (OfflineMode) {
                indicatorValueListView.Update();
                graphView.Update();
            }

            indicatorListTab.IsEnabled = false;
            graphTab.IsEnabled = false;
        }

        /// <summary>
        /// A loaded list refreshes its view and both selects and enables its tab.
        /// </summary>
        private void Memo_ListLoaded() {
            indicatorValueListView.Update();
            indicatorListTab.IsSelected = true;
            indicatorListTab.IsEnabled = true;
        }

        private void Memo_GraphLoaded() {
            graphView.Update();
            graphTab.IsSelected = true;
            graphTab.IsEnabled = true;
        }

        /// <summary>
        /// Exceptions from LoadIndicatorFile only show a message box; any view update comes through
        /// the memo's events.
        /// </summary>
        private void loadListButton_Click(object sender, RoutedEventArgs e) {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog {
                Filter = "CSV File (*.csv)|*.csv|All File (*.*)|*.*",
                Title = TdDataPicker.Properties.Resources.LoadListDialog,
                Multiselect = false,
                CheckFileExists = true,
                RestoreDirectory = true,
            };

            var result = openFileDialog.ShowDialog();
            if (result != true)
                return;

            // CSVファイルを読み込む
            try {

                Memo.LoadIndicatorFile(openFileDialog.FileName);

            } catch (Exception err) {
                // (ファイル形式・サイズ・在不明であれば、警告)
                CustomMessageBox.Show(
                    err.Message, 
                    "Error", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Hand
                );


            }

        }

        private void loadGraphButton_Click(object sender, RoutedEventArgs e) {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog {
                Filter = "CSV File (*.csv)|*.csv|All File (*.*)|*.*",
                Title = TdDataPicker.Properties.Resources.LoadGraphDialog,
                Multiselect = true,
                CheckFileExists = true,
                RestoreDirectory = true,
            };

            var result = openFileDialog.ShowDialog();
            if (result != true)
                return;

            // CSVファイルを読み込む
            try {

                // Files load in selection order, and the first failure ends the loop: files before
                // it stay loaded and later ones are not tried.
                foreach(var x in openFileDialog.FileNames)
                    Memo.LoadGraphFile(x); 


            } catch (Exception err) {
                // (ファイル形式・サイズ・在不明であれば、警告)
                CustomMessageBox.Show(
                    err.Message, 
                    "Error", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Hand
                );
            }

        }

        private void clearButton_Click(object sender, RoutedEventArgs e) {
            // Nothing here refreshes the views directly; that happens only through handlers on
            // Memo's events such as Memo_Cleared.
            Memo.Clear();
        }

        private void mainWindow_DpiChanged(object sender, DpiChangedEventArgs e) {

            // Logs old and new scale factors, for example ScaleX:1=>1.5 when moving to a 150%
            // monitor.
            Trace.WriteLine($"[DPI Changed] ScaleX:{e.OldDpi.DpiScaleX}=>{e.NewDpi.DpiScaleX}, ScaleY:{e.OldDpi.DpiScaleY}=>{e.NewDpi.DpiScaleY}");

            ScaleX = e.NewDpi.DpiScaleX;
            ScaleY = e.NewDpi.DpiScaleY;
        }
    }
}
