/*
 * Turns WM_DEVICECHANGE messages received by a window hook into .NET events, logging each one with
 * a readable device name. The window is either created here and hooked to WindowHookProc, or
 * supplied by the caller, and its handle is registered for notifications of one interface GUID.
 * OnDeviceEvent first raises the catch-all event, then one specific event chosen by type. For
 * arrival and removal it passes data decoded by header type into a structure object. Dispose
 * closes a window of the hidden type and ends the registration.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using PELBEVAN.Utilities.EnumHelper;

#pragma warning disable CS0067

namespace PELBEVAN.IO
{
    /// <summary>
    /// WndProc からのメッセージを直接検知するクラス
    /// 
    /// </summary>
    public class DeviceEventManager : IDisposable
    {
        #region メッセージループ検知
        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action<DeviceChange, IntPtr> OnDeviceEventAction = (e, lp) => { };
        public event Action<object> OnDeviceArrivalAction = (e) => { };
        public event Action<object> OnDeviceRemoveCompletAction = (e) => { };

        public event Action<IntPtr> OnDevNodesChangedAction = (lParam) => { };
        public event Action<DeviceChange, IntPtr> OnUnknownDeviceEventAction = (e, lp) => { };
        #endregion



        //---------------------------------------------------
        // Window Event Message
        //---------------------------------------------------
        /// <summary>
        /// 実際には利用される機会はありませんが、
        /// 本クラスにてウィンドウを作成しフックできるように実装してあります
        /// </summary>
        [Obsolete()]
        public DeviceEventManager()
        {
            // Creates and hooks the hidden window but registers for no interface GUID, so the
            // notification handle stays zero.
            window = new DeviceEventWindow(new HwndSourceHook(WindowHookProc));
            this.window.Show();
        }

        /// <summary>
        /// 本クラスにてウィンドウを作成しフックできるように実装してあります
        /// </summary>
        /// <param name="deviceInterfaceGuid"></param>
        public DeviceEventManager(Guid deviceInterfaceGuid)
        {
            // The window is shown before Register reads its handle, because WindowInteropHelper
            // gives zero for a window without a native handle.
            window = new DeviceEventWindow(new HwndSourceHook(WindowHookProc));
            this.window.Show();

            this.Register(window, deviceInterfaceGuid);
        }

        /// <summary>
        /// 任意のウィンドウをフックすることが可能です
        /// </summary>
        /// <param name="window"></param>
        /// <param name="deviceInterfaceGuid"></param>
        public DeviceEventManager(Window window, Guid deviceInterfaceGuid)
        {
            // No hook is added to a caller's window, so the caller must route that window's
            // messages to WindowHookProc for any event to fire.
            this.window = window;
            this.Register(window, deviceInterfaceGuid);
        }



        ~DeviceEventManager()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            // Both steps run only on an explicit Dispose; the finalizer path does nothing.
            if (disposing)
            {
                // Only a window of the hidden type is closed, including one passed in by the
                // caller. The close runs on the application's dispatcher thread.
                if (window is DeviceEventWindow)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        window.Close();
                    });
                }
                this.Unregister();
            }
        }


        private void Register(Window window, Guid deviceInterfaceGuid)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            DeviceManagement.RegisterForDeviceNotifications(null, handle, DeviceNotifyHandleType.Window, deviceInterfaceGuid, ref deviceNotificationHandle);

        }


        private void Unregister()
        {
            // A zero handle means no registration is held, as with the parameterless constructor,
            // so there is nothing to stop.
            if (deviceNotificationHandle != IntPtr.Zero)
            {
                DeviceManagement.StopReceivingDeviceNotifications(deviceNotificationHandle);
            }
        }



        private Window window;
        private IntPtr deviceNotificationHandle;


        public IntPtr WindowHookProc(IntPtr windowHandle, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            if (message == Constants.WM_DEVICECHANGE)
            {
                this.OnDeviceEvent((DeviceChange)wParam.ToInt32() , lParam);
                handled = true;
            }

            return IntPtr.Zero;
        }


        public void OnDeviceEvent(DeviceChange eventType, IntPtr eventData)
        {
            // The name is read once up front, only for the log lines. The catch-all event fires
            // before the type-specific one for every message.
            string deviceName = PickupDeviceName(eventData);
            OnDeviceEventAction(eventType, eventData);

            if (eventType == DeviceChange.DeviceArrival)
            {
                PELBEVAN.Utilities.Common.logger.InfoFormat("[WM_DEVICECHANGE] DeviceArrival : Device={0}", deviceName);
                // Example: an interface arrival yields a DEV_BROADCAST_DEVICEINTERFACE, a volume
                // arrival yields a DEV_BROADCAST_VOLUME, and any other device type yields null.
                var deviceInfo = PickupDeviceInfo(eventData);
                OnDeviceArrivalAction(deviceInfo);
            }
            else if (eventType == DeviceChange.DeviceRemoveComplete)
            {
                PELBEVAN.Utilities.Common.logger.InfoFormat("[WM_DEVICECHANGE] DeviceRemoveComplete : Device={0}", deviceName);
                var deviceInfo = PickupDeviceInfo(eventData);
                OnDeviceRemoveCompletAction(deviceInfo);
            }
            else if (eventType == DeviceChange.DevNodes_Changed)
            {
                PELBEVAN.Utilities.Common.logger.InfoFormat("[WM_DEVICECHANGE] DevNodes_Changed : Device={0}", deviceName);
                // The raw lParam is passed through undecoded. For this event type Windows sends
                // zero, which PickupDeviceName reports as "(NoData)".
                OnDevNodesChangedAction(eventData);
            }
            else
            {
                PELBEVAN.Utilities.Common.logger.InfoFormat("[WM_DEVICECHANGE] UnknownEvent:{0} : Device={1}", eventType.ToString(), deviceName);
                OnUnknownDeviceEventAction(eventType, eventData);
            }

        }

        public object PickupDeviceInfo(IntPtr lParam)
        {
            var hdr = new DEV_BROADCAST_HDR();
            // The common header is read first to learn which structure the pointer really holds.
            // Each PtrToStructure call fills the given object in place.
            System.Runtime.InteropServices.Marshal.PtrToStructure<DEV_BROADCAST_HDR>(lParam, hdr);
            var deviceType = hdr.deviceType;

            switch (deviceType)
            {

                case DeviceType.DeviceInterface:
                    var deviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
                    System.Runtime.InteropServices.Marshal.PtrToStructure<DEV_BROADCAST_DEVICEINTERFACE>(lParam, deviceInterface);
                    return deviceInterface;

                case DeviceType.Volume:
                    var volume = new DEV_BROADCAST_VOLUME();
                    System.Runtime.InteropServices.Marshal.PtrToStructure<DEV_BROADCAST_VOLUME>(lParam, volume);
                    return volume;

                case DeviceType.Port:
                    var port = new DEV_BROADCAST_PORT();
                    System.Runtime.InteropServices.Marshal.PtrToStructure<DEV_BROADCAST_PORT>(lParam, port);
                    return port;

                default:
                    return null;
            }
        }

        [Obsolete()]
        public static string PickupDeviceName(IntPtr lParam)
        {
            // A zero pointer gives the placeholder "(NoData)" instead of being read.
            if (lParam == IntPtr.Zero)
                return "(NoData)";

            try
            {
                var hdr = new DEV_BROADCAST_HDR();
                System.Runtime.InteropServices.Marshal.PtrToStructure<DEV_BROADCAST_HDR>(lParam, hdr);
                var deviceType = hdr.deviceType;
                switch (deviceType)
                {
                    case DeviceType.Volume:
                        var volume = new DEV_BROADCAST_VOLUME();
                        System.Runtime.InteropServices.Marshal.PtrToStructure<DEV_BROADCAST_VOLUME>(lParam, volume);
                        if (volume != null)
                        {
                            // Volume events give the description of the unit mask rather than a
                            // device path.
                            return volume.unitMask.GetDescription();
                        }
                        return (null);

                    case DeviceType.DeviceInterface:
                        var deviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
                        System.Runtime.InteropServices.Marshal.PtrToStructure<DEV_BROADCAST_DEVICEINTERFACE>(lParam, deviceInterface);
                        return deviceInterface.name;

                }

                // Other device types, such as ports, yield the type name in parentheses, e.g.
                // "(Port)". The manager's GUID suffix check then rejects such names.
                return "(" + deviceType.ToString() + ")";
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
