/*
 * Declares managed bindings to the native CP210xManufacturing.dll library, together with the flag
 * enums, status and part codes, size limits and sequential structs that its functions exchange,
 * plus a public value type that holds one device's USB settings. CP210x_GetNumDevices and
 * CP210x_GetProductString work on device indexes, CP210x_Open turns an index into a handle, the
 * other calls take that handle, and CP210x_Close releases it. Each call reports through a
 * CP210x_STATUS value instead of throwing, and SetLastError lets Marshal.GetLastWin32Error be read
 * afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PELBEVAN.IO.Ports.UsbExpress.Manufacturing
{
    static class NativeMethods
    {
        #region 列挙型

        /// <summary>
        /// Each member is one bit of a 16-bit word, so values combine with |: DTR_ON | RTS_ON gives
        /// 0x0044, and [Flags] makes ToString print "DTR_ON, RTS_ON" instead of the number.
        /// </summary>
        [Flags]
        internal enum PortBit : ushort
        {
            RI_ON = 0x0001,
            DCD_ON = 0x0002,
            DTR_ON = 0x0004,
            DSR_ON = 0x0008,

            TXD_ON = 0x0010,
            RXD_ON = 0x0020,
            RTS_ON = 0x0040,
            CTS_ON = 0x0080,

            GPIO_0_ON = 0x0100,
            GPIO_1_ON = 0x0200,
            GPIO_2_ON = 0x0400,
            GPIO_3_ON = 0x0800,

            _Reserved1 = 0x1000,
            _Reserved2 = 0x2000,

            SUSPEND_ON = 0x4000,
            SUSPEND_BAR_ON = 0x8000
        };

        /// <summary>
        /// Passed as the dwFlags argument of CP210x_GetProductString to pick which string is
        /// returned for a device index; as an int-sized enum it marshals as a 4-byte value.
        /// </summary>
        internal enum ProductStringType
        {
            SERIAL_NUMBER = 0,
            DESCRIPTION = 1,
            FULL_PATH = 2
        }

        /// <summary>
        /// Single-bit values in one byte that can be OR-ed together, but without [Flags] a combined
        /// value such as GPIO_0_TXLED | GPIO_1_RXLED (0x03) prints as "3".
        /// </summary>
        internal enum EnhancedFxn : byte
        {
            GPIO_0_TXLED = 0x01,
            GPIO_1_RXLED = 0x02,
            GPIO_2_RS485 = 0x04,
            RS485_INVERT = 0x08,
            WEAKPULLUP = 0x10,
            RESERVED_1 = 0x20,
            SERIAL_DYNAMIC_SUSPEND = 0x40,
            GPIO_DYNAMIC_SUSPEND = 0x80
        }

        /// <summary>
        /// Every extern here returns one of these, and only SUCCESS (0) means the call worked; a
        /// native code with no member here, such as 7, still arrives as an unnamed enum value
        /// rather than failing the cast.
        /// </summary>
        internal enum CP210x_STATUS
        {
            SUCCESS = 0x00,
            DEVICE_NOT_FOUND = 0xFF,
            INVALID_HANDLE = 0x01,
            INVALID_PARAMETER = 0x02,
            DEVICE_IO_FAILED = 0x03,
            FUNCTION_NOT_SUPPORTED = 0x04,
            GLOBAL_DATA_ERROR = 0x05,
            FILE_ERROR = 0x06,
            COMMAND_FAILED = 0x08,
            INVALID_ACCESS_TYPE = 0x09
        }

        /// <summary>
        /// Read as one byte through CP210x_GetPartNumber; a byte with no member comes back as an
        /// unnamed value, so a switch over it needs a default branch.
        /// </summary>
        internal enum PartNumber : byte
        {
            CP2101 = 0x01,
            CP2102 = 0x02,
            CP2103 = 0x03,
            CP2104 = 0x04,
            CP2105 = 0x05,
            CP2108 = 0x08,
            CP2109 = 0x09,
            CP2102N_QFN28 = 0x20,
            CP2102N_QFN24 = 0x21,
            CP2102N_QFN20 = 0x22
        }
        #endregion

        #region 定数
        /// <summary>
        /// Size of the StringBuilder capacity to set before calling CP210x_GetProductString,
        /// because the marshaller offers the native side only the capacity that already exists.
        /// </summary>
        internal const int CP210x_MAX_DEVICE_STRLEN = 256;
        internal const int CP210x_MAX_PRODUCT_STRLEN = 126;
        internal const int CP210x_MAX_MANUFACTURER_STRLEN = 45;
        internal const int CP210x_MAX_SERIAL_STRLEN = 63;
        /// <summary>
        /// Upper limit for CP210x_SetMaxPower; its byte parameter alone would accept up to 255, so
        /// larger values have to be rejected before the call.
        /// </summary>
        internal const int CP210x_MAX_MAXPOWER = 250;
        /// <summary>
        /// Entry count of the baud table: the array or raw block given to either baud-rate overload
        /// holds this many BAUD_CONFIG entries, 32 * 10 = 320 bytes.
        /// </summary>
        internal const int NUM_BAUD_CONFIGS = 32;
        #endregion

        #region 構造体

        /// <summary>
        /// Laid out in declaration order: the three PortBit words sit at offsets 0, 2 and 4 and the
        /// EnhancedFxn byte at 6, with padding to 8 bytes, so reordering or retyping a field shifts
        /// what the native side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct PORT_CONFIG
        {
            internal PortBit Mode;
            internal PortBit ResetLatch;
            internal PortBit SuspendLatch;
            internal EnhancedFxn EnhancedFxn;
        }

        /// <summary>
        /// Pack = 2 places BaudRate at offset 6 and makes each entry 10 bytes; with default packing
        /// it would sit at offset 8 and each entry would take 12, so a 32-entry array would no
        /// longer line up with this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        internal struct BAUD_CONFIG
        {
            internal ushort BaudGen;
            internal ushort Timer0Reload;
            internal byte Prescaler;
            internal uint BaudRate;
        }

        #endregion

        #region 外部関数宣言

        /// <summary>
        /// Needs no handle, so it can run before any device is opened.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetNumDevices(out uint lpdwNumDevices);

        /// <summary>
        /// The StringBuilder is marshalled as an ANSI string into space owned by the caller, and
        /// its capacity must be set, for example to CP210x_MAX_DEVICE_STRLEN, before the call.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetProductString(uint dwDeviceNum, [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpvDeviceString, ProductStringType dwFlags);

        /// <summary>
        /// On SUCCESS the out handle feeds every handle-taking call below; pairing it with
        /// CP210x_Close in try/finally releases it even when a later call fails.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_Open(uint dwDevice, out IntPtr cyHandle);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_Close([In] IntPtr cyHandle);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetPartNumber(IntPtr cyHandle, out PartNumber lpbPartNum);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetVid(IntPtr cyHandle, ushort wVid);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetPid(IntPtr cyHandle, ushort wPid);

        /// <summary>
        /// The string marshals as ANSI, the DllImport default; bLength is a byte, so lengths above
        /// 255 cannot be expressed and CP210x_MAX_PRODUCT_STRLEN is the limit to check; an omitted
        /// bConvertToUnicode becomes true through the C# default.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetProductString(IntPtr cyHandle, string lpvProduct, byte bLength, [In] bool bConvertToUnicode = true);

        /// <summary>
        /// Marshals the same way as CP210x_SetProductString, with CP210x_MAX_SERIAL_STRLEN as the
        /// length to check before filling bLength.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetSerialNumber(IntPtr cyHandle, string lpvSerialNumber, byte bLength, [In] bool bConvertToUnicode = true);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetSelfPower(IntPtr cyHandle, [MarshalAs(UnmanagedType.Bool)] bool bSelfPower);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetMaxPower(IntPtr cyHandle, byte bMaxPower);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetDeviceVersion(IntPtr cyHandle, ushort wVersion);

        /// <summary>
        /// The array overload passes a pointer to the entries themselves; the IntPtr overload takes
        /// a raw block of 32 entries.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetBaudRateConfig(IntPtr cyHandle, [In] BAUD_CONFIG[] baudConfigData);

        /// <summary>
        /// Raw form: the pointer must reach NUM_BAUD_CONFIGS * Marshal.SizeOf(typeof(BAUD_CONFIG))
        /// bytes, 320, which the caller allocates and frees, for instance with Marshal.AllocHGlobal
        /// and Marshal.FreeHGlobal.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetBaudRateConfig(IntPtr cyHandle, IntPtr baudConfigData);

        /// <summary>
        /// Passed by reference and marked [In], so the native side reads the caller's struct and no
        /// change is copied back.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetPortConfig(IntPtr cyHandle, [In] ref PORT_CONFIG PortConfig);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_SetLockValue(IntPtr cyHandle);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetDeviceVid(IntPtr cyHandle, out ushort lpwVid);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetDevicePid(IntPtr cyHandle, out ushort lpwPid);

        /// <summary>
        /// The StringBuilder needs its capacity, for example CP210x_MAX_PRODUCT_STRLEN, set before
        /// the call, lpbLength receives the length the library reports, and bConvertToASCII is true
        /// when omitted.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetDeviceProductString([In] IntPtr cyHandle, StringBuilder lpProduct, out byte lpbLength, [In] Boolean bConvertToASCII = true);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetDeviceSerialNumber([In] IntPtr cyHandle, StringBuilder lpSerialNumber, out byte lpbLength, [In] Boolean bConvertToASCII = true);

        /// <summary>
        /// The out bool marshals by default as a 4-byte Win32 BOOL, the same form that
        /// CP210x_SetSelfPower asks for explicitly with UnmanagedType.Bool.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetSelfPower([In] IntPtr cyHandle, out bool lpbSelfPower);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetMaxPower([In] IntPtr cyHandle, out byte lpbPower);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetDeviceVersion([In] IntPtr cyHandle, out ushort lpwVersion);

        /// <summary>
        /// BAUD_CONFIG is blittable, so the array is pinned and filled in place; allocate it with
        /// NUM_BAUD_CONFIGS entries before the call.
        /// </summary>
        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetBaudRateConfig([In] IntPtr cyHandle, [Out] BAUD_CONFIG[] baudConfigData);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetBaudRateConfig([In] IntPtr cyHandle, IntPtr baudConfigData);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetPortConfig([In] IntPtr cyHandle, out PORT_CONFIG PortConfig);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_GetLockValue(IntPtr cyHandle, out byte lpbLockValue);

        [DllImport("CP210xManufacturing.dll", SetLastError = true)]
        internal static extern CP210x_STATUS CP210x_Reset(IntPtr cyHandle);

        #endregion
    }

    /// <summary>
    /// Plain value type whose Vid, Pid, MaxPower and ReleaseVersion match the out types of the
    /// corresponding getters; as a struct it is copied on assignment, so editing a copy leaves the
    /// original unchanged, and both strings stay null until set.
    /// </summary>
    public struct UsbDeviceInfo
    {
        public ushort Vid;
        public ushort Pid;
        public string SerialNumber;
        public string ProductDescription;
        public bool SelfPower;
        public byte MaxPower;
        public ushort ReleaseVersion;
        public bool IsLocked;
        public bool IsWriteOnce;
    }
}
