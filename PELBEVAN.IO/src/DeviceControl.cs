/*
 * Holds one device's identifying name and a connected flag that the manager toggles on arrival and
 * removal. Subclasses react through the two overridable hooks and can release resources by
 * overriding Dispose(bool). The serial number is parsed from the name each time it is read rather
 * than stored.
 */
using System;

namespace PELBEVAN.IO
{
    /// <summary>
    /// デバイス制御管理の汎用クラスです。
    /// 
    /// 本クラスは厳密な物理層を制御することを目的とした管理クラスではありません
    /// 現在接続可否だけを判断するのが目的です
    /// 
    /// 実装には、WM_DEVICECHANGE:DBT_DEVICEARRIVAL、DBT_DEVICEREMOVECOMPLETEにより
    /// 現在の接続し管理制御を行います
    /// 
    /// </summary>
    public class DeviceControl : IDisposable
    {
        protected string deviceName;

        public DeviceControl() { }
        public DeviceControl(string deviceName)
        {
            this.DeviceName = deviceName;
        }
        ~DeviceControl()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // do nothing
        }


        /// <summary>
        /// 識別用のデバイス名
        /// </summary>
        public virtual string DeviceName
        {
            get { return deviceName; }
            internal set { deviceName = value; }
        }

        /// <summary>
        /// 型定義検証
        /// 
        /// デバイス名に含まれるシリアル番号を抽出する
        /// </summary>
        /// <example>"\\?\USB#VID_0A69&PID_0202#820731#{4D36E967-E325-11CE-BFC1-08002BE10318}"</example>
        public int SerialNumber
        {
            get
            {
                if (this.DeviceName == null)
                    return -1;

                // Example: the documented name splits on '#' into "\\?\USB", "VID_0A69&PID_0202",
                // "820731" and the GUID part, so index 2 yields 820731. A non-numeric third
                // segment makes Convert throw instead of returning -1.
                string[] splitText = this.DeviceName.Split('#');
                if (splitText.Length < 3)
                    return -1;

                return Convert.ToInt32(splitText[2]);
            }
        }
        /// <summary>
        /// (Readonly) 接続済みかどうか
        /// 
        /// 本プロパティは、setter は public では外部から書き込みを許可していません。
        /// 
        /// また本プロパティは、デバイスの存在を確認するものであり、
        /// デバイス接続のやり取りの成功を保証するものではありませんのでご承知置きください。
        /// </summary>
        internal bool Attached
        {
            get;
            set;
        }

        /// <summary>
        /// The manager calls these after it has set Attached, to true for the attach hook or false
        /// for the detach hook, and before the user handlers run.
        /// </summary>
        internal virtual void OnAttachment() { }
        internal virtual void OnDettachment() { }

    }
}
