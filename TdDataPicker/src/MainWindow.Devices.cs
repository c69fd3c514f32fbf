/*
 * Manages the device side of the main window: picking a TD device, loading its data into a memo
 * for the views, and reacting to USB arrival and removal notifications. Choosing a device through
 * TargetDevice sets the availability flags, and clearing a flag clears the ones below it
 * (selection, then device, then data), which enables or disables the matching controls. When the
 * selection changes or reload is pressed, Reload is called. Device events are parsed into
 * DeviceInterface objects and lead to DetectDevices unless the window is offline or busy.
 */
using Microsoft.Expression.Shapes;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using PELBEVAN.TD;
using PELBEVAN.Utilities;
using PELBEVAN.Wpf;
using PELBEVAN.IO;
using System.Windows.Shell;
using TdDataPicker.Properties;
using System.Reflection;

namespace TdDataPicker
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Set in mainWindow_Loaded, where it adds the version item to the window's system menu.
        /// </summary>
        private SystemMenu systemMenu;
        /// <summary>
        /// True only when the current target is non-null and reports IsAvailable; it is recomputed
        /// each time TargetDevice is assigned.
        /// </summary>
        private bool VersionCheckResult;
        private ITdDevice targetDevice;
        /// <summary>
        /// Kept apart from targetDevice so a removal notification can be matched by serial against
        /// the chosen device.
        /// </summary>
        private string usbSerialOfTargetDevice;
        private TdMemo memo;
        private Progress<double> progress;
        private PELBEVAN.TD.TdDataPicker dataPicker;
        private bool deviceSelectionIsAvailable;
        private bool deviceIsAvailable;
        private bool dataIsAvailable;
        // テストモード用のダミー装置
        private bool isDummyDeviceMode;
        /// <summary>
        /// Created in mainWindow_Loaded and disposed in mainWindow_Closed.
        /// </summary>
        private DeviceEventManager deviceEventManager;
        /// <summary>
        /// Captured on the UI thread in mainWindow_Loaded so device-event handlers can run UI work
        /// on that thread.
        /// </summary>
        private TaskScheduler uiTaskScheduler;
        public bool offlineMode;

        private void PrepareTestMode()
        {
            testButton.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Returns false for a null device or one whose IsAvailable is false, and true otherwise.
        /// </summary>
        private static bool CheckVersion(ITdDevice device)
        {
            if (device == null) {
                return false;
            }
            if (device.IsAvailable == false) {
                return false;
            }

            return true;
        }

        public ITdDevice[] Devices { get; private set; }

        /// <summary>
        /// Assigning a device also stores its serial and the check result, then drives
        /// DeviceIsAvailable. Assigning null clears both and disables the device and data controls.
        /// </summary>
        private ITdDevice TargetDevice {
            get { return this.targetDevice; }
            set {
                this.targetDevice = value;
                if (value != null) {
                    this.VersionCheckResult = CheckVersion(value);
                    this.usbSerialOfTargetDevice = value.UsbSerial;
                }
                else {
                    this.VersionCheckResult = false;
                    this.usbSerialOfTargetDevice = null;
                }

                this.DeviceIsAvailable = this.VersionCheckResult;
            }
        }

        /// <summary>
        /// The setter passes the same memo to the indicator list, graph and file-target views so
        /// all three show one data set.
        /// </summary>
        public TdMemo Memo
        {
            get { return this.memo; }
            private set {
                this.memo = value;
                indicatorValueListView.Memo = value;
                graphView.Memo = value;
                fileTargetView.Memo = value;
            }
        }

        /// <summary>
        /// Returns null when no target is selected. Otherwise it replaces dataPicker with a new one
        /// for the target, loads it synchronously with progress reports, and builds the memo from
        /// the unit id, indicator values and graph data. Exceptions from the load or the TdMemo
        /// constructor reach the caller.
        /// </summary>
        private TdMemo UpdateMemo()
        {
            if (TargetDevice == null) {
                return null;
            }

            this.dataPicker = new PELBEVAN.TD.TdDataPicker(this.TargetDevice);
            this.dataPicker.Load(this.progress);

            try {
                return new TdMemo(this.TargetDevice.UnitId, this.dataPicker.IndicatorValues, this.dataPicker.GraphDatas);
            }
            catch {
                throw;
            }
        }

        // 装置の一覧を更新
        private void detectDevicesButton_Click(object sender, RoutedEventArgs e)
        {
            this.DetectDevices();
        }

        /// <summary>
        /// Setting false also sets DeviceIsAvailable to false, and through it DataIsAvailable.
        /// Setting true re-enables only the combo box and leaves the lower flags unchanged.
        /// </summary>
        private bool DeviceSelectionIsAvailable {
            get { return this.deviceSelectionIsAvailable; }
            set {
                this.deviceSelectionIsAvailable = value;
                if (value == false) {
                    this.DeviceIsAvailable = false;
                }
                devicesComboBox.IsEnabled = value;
            }
        }

        /// <summary>
        /// Controls the reload button. A false value clears DataIsAvailable as well, so data
        /// controls are never enabled without a usable device.
        /// </summary>
        private bool DeviceIsAvailable {
            get { return this.deviceIsAvailable; }
            set {
                this.deviceIsAvailable = value;
                reloadButton.IsEnabled = value;
                if (value == false) {
                    this.DataIsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Enables the tabs and the save-all button, which both depend on loaded data.
        /// </summary>
        private bool DataIsAvailable {
            get { return this.dataIsAvailable; }
            set {
                this.dataIsAvailable = value;
                tabControl.IsEnabled = value;
                allSaveButton.IsEnabled = value;
            }
        }

        private async void devicesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The device is assigned before the check below, so VersionCheckResult already
            // describes the new selection.
            this.TargetDevice = (ITdDevice)((ComboBox)sender).SelectedItem;

            // While selection is disabled, a change comes from filling the list, not from the
            // user. It only warns about an unusable device and does not start a reload.
            if (this.DeviceSelectionIsAvailable == false) { //初期選択の処理中
                if (this.targetDevice != null && this.VersionCheckResult == false) {
                    CustomMessageBox.Show(
                        Properties.Resources.VerionTooOld,
                        "Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand
                    );
                }
                return;
            }

            await Reload();
        }

        private async void reloadButton_Click(object sender, RoutedEventArgs e)
        {
            await Reload();
        }

        private void allSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes through the dataPicker made by the last UpdateMemo call into the current
            // working directory. The button is enabled only while DataIsAvailable is true.
            this.dataPicker.SaveToFiles(".");
        }

        enum TargetType
        {
            Indicator,
            Graph
        }

        /// <summary>
        /// Index 0 maps to Indicator. Any other index, including -1 for no selection, maps to
        /// Graph.
        /// </summary>
        private TargetType TabTarget {
            get {
                if (tabControl.SelectedIndex == 0) {
                    return TargetType.Indicator;
                }
                return TargetType.Graph;
            }
        }

        private void saveFolderSelectButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // This must run on the UI thread before any device event is handled, because the
            // removal handler posts its message box to this scheduler.
            uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();


            this.systemMenu = new SystemMenu(this);
            systemMenu.AppendSeparator();
            systemMenu.AppendMenu(Properties.Resources.AboutVersion + "(&V)", () => {
                ShowVersionDialog();
            });

            // Subscribes to arrival and removal notifications for the TD device interface class
            // only.
            this.deviceEventManager = new DeviceEventManager(TdDevice.DeviceInterfaceGuid);
            this.deviceEventManager.OnDeviceArrivalAction += DeviceEventManager_OnDeviceArrivalAction;
            this.deviceEventManager.OnDeviceRemoveCompletAction += DeviceEventManager_OnDeviceRemoveCompletAction;
        }

        private void mainWindow_Closed(object sender, EventArgs e)
        {
            this.deviceEventManager.Dispose();
        }

        private string GetAppVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            return $"Ver. {version.Major}.{version.Minor}.{version.Build}";
        }


        /// <summary>
        /// Busy state is read back from MainGrid.IsEnabled, so any code that disables MainGrid also
        /// makes the window count as busy.
        /// </summary>
        private bool InBusy {
            get { return !MainGrid.IsEnabled; }
            set {
                // Setting true shows the wait cursor, disables the grid, hides the views' forms
                // parts and shows watingGrid. Setting false reverses all four.
                this.Cursor = value ? System.Windows.Input.Cursors.Wait : null;
                MainGrid.IsEnabled = !value;

                graphView.FormsPartsVisible = !value;
                indicatorValueListView.FormsPartsVisible = !value;
                watingGrid.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        public class DeviceInterface
        {
            public string Class { get; private set; }
            public string Vid { get; private set; }
            public string Pid { get; private set; }
            public string Serial { get; private set; }
            public Guid Guid { get; private set; }

            public DEV_BROADCAST_DEVICEINTERFACE Raw { get; private set; }

            protected DeviceInterface()
            {
            }

            public DeviceInterface(DEV_BROADCAST_DEVICEINTERFACE rawDeviceInterface)
            {
                this.Raw = rawDeviceInterface;
                this._Parse(rawDeviceInterface.name);
            }

            /// <summary>
            /// Splits a device path such as "\\?\USB#VID_1234&amp;PID_5678#ABC#{guid}" on '#' and
            /// then '&amp;', giving Class "USB", Vid "VID_1234", Pid "PID_5678", Serial "ABC". If
            /// there are fewer than four '#' parts or two '&amp;' parts, an
            /// IndexOutOfRangeException is thrown; a malformed last part makes the Guid constructor
            /// throw.
            /// </summary>
            void _Parse(string text)
            {
                var components = text.Split(new char[] { '#' });
                var ids = components[1].Split(new char[] { '&' });

                this.Class = components[0].TrimStart(new char[] { '\\', '?' });
                this.Vid = ids[0];
                this.Pid = ids[1];
                this.Serial = components[2];
                this.Guid = new Guid(components[3]);
            }
            /// <summary>
            /// Builds an instance from a path string alone, so Raw stays null.
            /// </summary>
            public static DeviceInterface Parse(string text)
            {
                DeviceInterface instance = new DeviceInterface();
                instance._Parse(text);
                return instance;
            }

            public override string ToString()
            {
                return $"Class={Class}, Vid={Vid}, Pid={Pid}, Serial={Serial}, Guid={Guid}";
            }

        }

        private void DeviceEventManager_OnDeviceArrivalAction(object obj)
        {
            // Events whose payload is not a device-interface broadcast are ignored.
            var rawDeviceInterface = obj as DEV_BROADCAST_DEVICEINTERFACE;
            if (rawDeviceInterface == null) {
                return;
            }

            var deviceInterface = new DeviceInterface(rawDeviceInterface);
            Trace.WriteLine($"DeviceArrival:{deviceInterface}");

            OnDeviceChange(deviceInterface);
        }

        private async void DeviceEventManager_OnDeviceRemoveCompletAction(object obj)
        {
            var rawDeviceInterface = obj as DEV_BROADCAST_DEVICEINTERFACE;
            if (rawDeviceInterface == null) {
                return;
            }

            var deviceInterface = new DeviceInterface(rawDeviceInterface);
            Trace.WriteLine($"DeviceRemoveComplet:{deviceInterface}");

            // If the removed device is the one in use while a load is running, the handler reports
            // an error and returns without redetecting, so the busy operation is not interrupted
            // by a list refresh.
            if ((deviceInterface.Serial == this.usbSerialOfTargetDevice)) {
                if (InBusy) {
                    // The message box and taskbar change run on uiTaskScheduler, so they happen on
                    // the UI thread even if this handler does not.
                    var task = new Task(() => {
                        CustomMessageBox.Show(
                            Properties.Resources.TargetInUseDisconnected,
                            "Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand
                        );
                        taskBarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                    });
                    task.Start(uiTaskScheduler);

                    await task;
                    return;
                }
            }

            OnDeviceChange(deviceInterface);
        }

        private void OnDeviceChange(DeviceInterface deviceInterface)
        {
            Trace.WriteLine($"classGuid:{deviceInterface.Raw.classGuid}");
            Trace.WriteLine($"deviceType:{deviceInterface.Raw.deviceType}");
            Trace.WriteLine($"name:{deviceInterface.Raw.name}");

            // In offline mode or while busy, device changes are ignored, so the device list is not
            // refreshed during a load or when offline.
            if (this.OfflineMode) {
                return;
            }
            if (InBusy) {
                return;
            }
            this.DetectDevices();
        }

        private async void testButton_Click(object sender, RoutedEventArgs e)
        {
            // The loop only ends through an exception, after which finally clears InBusy and
            // re-enables the window.
            InBusy = true;

            try {
                await Task.Run(() => {
                    while (true) {
                        TargetDevice.DownloadLoopTest(progress);
                    }
                });
            }
            finally {
                InBusy = false;
            }
        }

        /// <summary>
        /// Stores the flag first, then calls ChangeOfflineMode with the new value.
        /// </summary>
        public bool OfflineMode {
            get {
                return offlineMode;
            }
            set {
                this.offlineMode = value;
                ChangeOfflineMode(value);
            }
        }

        private void offlineCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox == null) {
                return;
            }
            // An indeterminate (null) check state counts as not offline.
            OfflineMode = checkBox.IsChecked == true;
        }

    }
}
