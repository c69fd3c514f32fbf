using System;
using System.Runtime.InteropServices;
using PELBEVAN.Utilities.EnumHelper;

namespace PELBEVAN.IO
{
    /// <summary>
    /// ウィンドウメッセージ (winuser.h)
    /// </summary>
    public static class Constants
    {
        public const int WM_DEVICECHANGE = 0x0219;
    }

    /// <summary>
    /// RegisterDeviceNotification の通知先ハンドルの種類 (DEVICE_NOTIFY_*)
    /// </summary>
    public enum DeviceNotifyHandleType : int
    {
        Window = 0x00000000,
    }

    /// <summary>
    /// WM_DEVICECHANGE の wParam (DBT_*, dbt.h)
    /// </summary>
    public enum DeviceChange : int
    {
        DevNodes_Changed = 0x0007,
        DeviceArrival = 0x8000,
        DeviceRemoveComplete = 0x8004,
    }

    /// <summary>
    /// DEV_BROADCAST_HDR.dbch_devicetype (DBT_DEVTYP_*, dbt.h)
    /// </summary>
    public enum DeviceType : int
    {
        Volume = 0x00000002,
        Port = 0x00000003,
        DeviceInterface = 0x00000005,
    }

    /// <summary>
    /// DEV_BROADCAST_VOLUME.dbcv_unitmask: bit 0 がドライブ A、bit 1 が B … を表します
    /// </summary>
    [Flags]
    public enum VolumeUnitMask : uint
    {
        [Description("A:")] A = 1u << 0,
        [Description("B:")] B = 1u << 1,
        [Description("C:")] C = 1u << 2,
        [Description("D:")] D = 1u << 3,
        [Description("E:")] E = 1u << 4,
        [Description("F:")] F = 1u << 5,
        [Description("G:")] G = 1u << 6,
        [Description("H:")] H = 1u << 7,
        [Description("I:")] I = 1u << 8,
        [Description("J:")] J = 1u << 9,
        [Description("K:")] K = 1u << 10,
        [Description("L:")] L = 1u << 11,
        [Description("M:")] M = 1u << 12,
        [Description("N:")] N = 1u << 13,
        [Description("O:")] O = 1u << 14,
        [Description("P:")] P = 1u << 15,
        [Description("Q:")] Q = 1u << 16,
        [Description("R:")] R = 1u << 17,
        [Description("S:")] S = 1u << 18,
        [Description("T:")] T = 1u << 19,
        [Description("U:")] U = 1u << 20,
        [Description("V:")] V = 1u << 21,
        [Description("W:")] W = 1u << 22,
        [Description("X:")] X = 1u << 23,
        [Description("Y:")] Y = 1u << 24,
        [Description("Z:")] Z = 1u << 25,
    }

    /// <summary>
    /// DEV_BROADCAST_HDR (dbt.h): WM_DEVICECHANGE の lParam の先頭。deviceType で続く構造体が決まります
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DEV_BROADCAST_HDR
    {
        public int size;
        public DeviceType deviceType;
        public int reserved;
    }

    /// <summary>
    /// DEV_BROADCAST_DEVICEINTERFACE_W (dbt.h)。name はデバイスパス (例 "\\?\USB#VID_xxxx&amp;PID_yyyy#serial#{guid}")
    /// 
    /// RegisterDeviceNotification のフィルタにも使います
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DEV_BROADCAST_DEVICEINTERFACE
    {
        public int size;
        public DeviceType deviceType;
        public int reserved;
        public Guid classGuid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string name;
    }

    /// <summary>
    /// DEV_BROADCAST_VOLUME (dbt.h)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DEV_BROADCAST_VOLUME
    {
        public int size;
        public DeviceType deviceType;
        public int reserved;
        public VolumeUnitMask unitMask;
        public ushort flags;
    }

    /// <summary>
    /// DEV_BROADCAST_PORT_W (dbt.h)。name はポート名 (例 "COM3")
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DEV_BROADCAST_PORT
    {
        public int size;
        public DeviceType deviceType;
        public int reserved;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string name;
    }
}
