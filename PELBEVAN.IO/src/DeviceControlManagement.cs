/*
 * Keeps one control object per device interface path of a single interface GUID and turns
 * device-change messages into attach and detach calls on those objects. Start enumerates the
 * devices already present, then registers for notifications on either a caller-supplied handle or
 * a hidden window created in the constructor, whose hook is CheckMessage. Arrival and removal
 * messages pass through OnDeviceEvent, which filters by GUID suffix and finds or creates the
 * control in a dictionary keyed by the upper-cased name. It then sets Attached, calls the
 * control's hook and finally the user's handler. Stop and Dispose end the registration.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace PELBEVAN.IO
{
    /// <summary>
    /// デバイス管理の汎用クラスです。
    /// 
    /// 本クラスは厳密な物理層を制御することを目的とした管理クラスではありません
    /// 現在接続可否だけを判断するのが目的です
    /// 
    /// 実装には、WM_DEVICECHANGE:DBT_DEVICEARRIVAL、DBT_DEVICEREMOVECOMPLETEにより
    /// 現在の接続し管理制御を行います
    /// 
    /// </summary>
    public class DeviceControlManagement<TDeviceControl>
        where TDeviceControl : DeviceControl, new()
    {
        //-------------------------------------------
        // Constructor
        //-------------------------------------------
        public DeviceControlManagement(string deviceInterfaceGuidString)
            : this(deviceInterfaceGuidString, System.IntPtr.Zero, DeviceNotifyHandleType.Window)
        {
        }
        /// <summary>
        /// 
        /// pairentHandle に IntPtr.Zero を渡すと、DeviceEventMessageWindow にフックする
        /// </summary>
        /// <param name="deviceInterfaceGuidString"></param>
        /// <param name="pairentHandle"></param>
        /// <param name="pairentType"></param>
        public DeviceControlManagement(string deviceInterfaceGuidString, IntPtr pairentHandle, DeviceNotifyHandleType pairentType)
        {
            // A zero handle means there is no host window, so a hidden window is created with
            // CheckMessage as its hook. It is shown before its handle is read below, because
            // WindowInteropHelper yields a zero handle for a window that has no native handle yet.
            if (pairentHandle == IntPtr.Zero)
            {
                deviceEventWindow = new DeviceEventWindow(new HwndSourceHook(CheckMessage));
                deviceEventWindow.Show();
            }

            this.deviceInterfaceGuidString = deviceInterfaceGuidString;
            // This throws FormatException if the string is not a GUID. The text itself is also
            // kept, because arrival names are matched against it by suffix.
            this.deviceInterfaceGuid = new System.Guid(deviceInterfaceGuidString);
            // With no parent handle, notifications are registered for the window created above.
            this.pairentHandle = (deviceEventWindow != null) ? new WindowInteropHelper(deviceEventWindow).Handle : pairentHandle;
            this.pairentHandleType = pairentType;
        }

        //-------------------------------------------
        // Destructor
        //-------------------------------------------
        ~DeviceControlManagement() { Dispose(false); }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the explicit Dispose path stops notifications, disposes every control and closes
        /// the hidden window. A finalizer call just marks the object disposed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // A second call to Dispose does nothing.
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                // managed resources
                this.Stop();

                foreach (TDeviceControl deviceControl in deviceControls.Values)
                {
                    deviceControl.Dispose();
                }

                if (deviceEventWindow != null)
                {
                    // The close runs on the application's dispatcher thread even when Dispose is
                    // called from another thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        deviceEventWindow.Close();
                    });
                }

            }
            // unmanaged resources

            this.disposed = true;
        }


        //===============================================
        // 
        // Public Properties
        //
        //===============================================

        #region public void Start() / public void Stop()
        public void Start()
        {
            // Stopping first ends any earlier registration before its handle is overwritten by the
            // new one. Enumeration runs before registering so that devices already present get
            // controls.
            this.Stop();
            this.DetectDevices();
            DeviceManagement.RegisterForDeviceNotifications(null, // null
                                                            pairentHandle,
                                                            pairentHandleType,
                                                            deviceInterfaceGuid,
                                                            ref deviceNotificationHandle);
        }
        public void Stop()
        {
            // Stop Monitoring
            DeviceManagement.StopReceivingDeviceNotifications(deviceNotificationHandle);
        }
        #endregion


        /// <summary>
        /// 新規接続されたデバイスの追跡が可能か
        /// </summary>
        public bool FollowNewDevice { get; set; }


        /// <summary>
        /// 接続済みのデバイスの追跡が可能か
        /// </summary>
        /// <remarks>DeviceControlManagement.Start() の段階でデバイスの列挙を行った場合の実装を行います</remarks>
        public bool FollowConnectedDevice { get; set; }


        #region ハンドラー定義
        /// <summary>
        /// The handlers are write-only and each holds a single delegate. Setting one replaces the
        /// previous one, and null disables it.
        /// </summary>
        public delegate void PnpHandler(TDeviceControl deviceControl);
        public PnpHandler AttachmentHandler
        {
            set { this.attachmentHandler = value; }
        }
        public PnpHandler DettachmentHandler
        {
            set { this.dettachmentHandler = value; }
        }
        #endregion





        /// <summary>
        /// 新しく認識したデバイスをコントロールします
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public TDeviceControl CreateControl(string deviceName)
        {
            var deviceController = new TDeviceControl();
            deviceController.DeviceName = deviceName;

            // Keys are upper-cased so lookups ignore case. Dictionary.Add throws ArgumentException
            // if a control for the same name already exists, which is why callers look up with
            // GetControl first.
            deviceControls.Add(deviceName.ToUpper(), deviceController);
            return deviceController;
        }

        /// <summary>
        /// Deviceに割り当てたコントローラーを返す
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public TDeviceControl GetControl(string deviceName)
        {
            try
            {
                // A missing key is turned into a null return. A null deviceName throws
                // NullReferenceException here, which the catch does not cover.
                return deviceControls[deviceName.ToUpper()];
            }
            catch (KeyNotFoundException)
            { }
            return null;
        }


        /// <summary>
        /// GUID文字列で終わっていることを、指定されたGUIDで終わっているかを確かめる
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        private bool HasValidDeviceInterfaceGuid(string deviceName)
        {
            if (deviceName == null)
                return false;

            // The comparison is textual and case-insensitive under the current culture, so the
            // constructor string must be written in the same form as the tail of the interface
            // path, e.g. with braces when paths end in "{...}". Placeholder names such as
            // "(NoData)" or "(Port)" never end with a GUID and are rejected.
            return deviceName.EndsWith(deviceInterfaceGuidString, true, null);
        }






        //===============================================
        // 
        // Private Members
        // 
        //===============================================




        private IntPtr pairentHandle;

        private string deviceInterfaceGuidString;
        private System.Guid deviceInterfaceGuid;

        private DeviceNotifyHandleType pairentHandleType;
        private IntPtr deviceNotificationHandle;


        private PnpHandler firstAttachmentHandler;
        private PnpHandler attachmentHandler;
        private PnpHandler dettachmentHandler;

        private DeviceEventWindow deviceEventWindow;
        private bool disposed;


        /// <summary>
        /// デバイスコントローラー
        /// 
        /// メッセージから抽出されるデバイスの一意な名称からコントローラーを識別しています
        /// 
        /// 一のデバイスに付き 1 の制御を必要すると思います。
        /// 
        /// ただし、明示的に接続中のデバイスは制御対象外としますが、
        /// プロパティアクセスにより制御することも可能です
        /// 
        /// </summary>
        private Dictionary<string, TDeviceControl> deviceControls = new Dictionary<string, TDeviceControl>();



        /// <summary>
        /// このアプリケーションが先に認識した既接続済み分も含めて、
        /// 指定した GUID のデバイスを接続済みかを検出します
        /// </summary>
        internal int DetectDevices()
        {
            List<string> detectedDeviceNames;
            DeviceManagement.FindDeviceFromGuid(deviceInterfaceGuid, out detectedDeviceNames);

            // 全デバイスの接続状態を false にする
            foreach (TDeviceControl deviceControl in deviceControls.Values)
            {
                // Every known control is first marked detached, so any not found in this
                // enumeration stays detached. No detach hook or handler runs for them.
                deviceControl.Attached = false;
            }

            foreach (string deviceName in detectedDeviceNames)
            {
                var deviceControl = this.GetControl(deviceName);
                if (deviceControl == null)
                {
                    // Controls are created here for every detected device, regardless of
                    // FollowNewDevice.
                    deviceControl = CreateControl(deviceName);
                }
                deviceControl.Attached = true;

                // An already present device goes through the attach hook and handler only when
                // FollowConnectedDevice is set. Otherwise it is just flagged as attached.
                if (FollowConnectedDevice)
                {
                    OnAttachment(deviceControl);
                }
            }

            // 該当デバイス数
            return detectedDeviceNames.Count;

        }







        /// <summary>
        /// 指定デバイスのが接続済みかを検出します
        /// </summary>
        /// <param name="targetDeviceName"></param>
        /// <returns></returns>
        public bool FindDevice(string targetDeviceName)
        {
            // Returns true for any name that has a control, including controls whose Attached flag
            // is now false.
            return this.deviceControls.ContainsKey(targetDeviceName.ToUpper());
        }






        /// <summary>
        /// WM_DEVICECHANGEに基づくデバイスの検知を行います
        /// </summary>
        /// <param name="windowHandle"></param>
        /// <param name="message"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        public IntPtr CheckMessage(IntPtr windowHandle, int message, IntPtr wParam, IntPtr lParam , ref bool handled)
        {

            if (message == Constants.WM_DEVICECHANGE)
            {
                this.OnDeviceEvent((DeviceChange)wParam.ToInt32(), lParam);
                // Every WM_DEVICECHANGE is marked handled, whatever its event type, and the hook
                // always returns zero.
                handled = true;
            }

            return IntPtr.Zero;
        }
        public void OnDeviceEvent(DeviceChange eventType, IntPtr eventData)
        {
            if (eventType == DeviceChange.DeviceArrival)
            {
                string deviceName = DeviceEventManager.PickupDeviceName(eventData);

                // 受信したGUIDの一致確認
                if (!HasValidDeviceInterfaceGuid(deviceName))
                    return;

                // A device with no control yet is adopted only when FollowNewDevice is set.
                // Otherwise only devices seen at Start, or adopted earlier, are tracked.
                TDeviceControl deviceControl = this.GetControl(deviceName);
                if (deviceControl == null)
                {
                    // 既接続デバイスのみ
                    if (!FollowNewDevice)
                        return;

                    deviceControl = CreateControl(deviceName);
                }
                this.OnAttachment(deviceControl);
            }
            else if (eventType == DeviceChange.DeviceRemoveComplete)
            {
                string deviceName = DeviceEventManager.PickupDeviceName(eventData);

                // 受信したGUIDの一致確認
                if (!HasValidDeviceInterfaceGuid(deviceName))
                    return;

                // Removal of a device that never got a control is ignored. After detaching, the
                // control stays in the dictionary, so a later arrival reuses it.
                TDeviceControl deviceControl = this.GetControl(deviceName);
                if (deviceControl != null)
                {
                    this.OnDettachment(deviceControl);
                }
            }
        }
        private void OnAttachment(TDeviceControl deviceControl)
        {
            // Attached is set before the control's hook and the user handler run, so both already
            // see the new state.
            deviceControl.Attached = true;
            deviceControl.OnAttachment();

            if (attachmentHandler != null)
                attachmentHandler(deviceControl);
        }
        private void OnDettachment(TDeviceControl deviceControl)
        {
            deviceControl.Attached = false;
            deviceControl.OnDettachment();

            if (dettachmentHandler != null)
                dettachmentHandler(deviceControl);
        }
    }



}
