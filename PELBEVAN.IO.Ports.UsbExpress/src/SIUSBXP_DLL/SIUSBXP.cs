/*
 * Exposes the native SiUSBXp library to managed code as public static externs, along with the
 * error codes, string selectors and byte constants that those calls take. A caller counts devices,
 * reads per-index strings, opens an index with SI_Open to get a handle, passes that handle to the
 * read, write, control and status calls, and closes it with SI_Close. Each call returns an
 * SI_ERROR_CODE instead of throwing, and every import uses the StdCall convention.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SIUSBXP_DLL
{
    public static class SIUSBXP
    {
        #region 列挙型

        /// <summary>
        /// Returned by every extern here; it matches CP210x_STATUS on 0x00, 0x01 and 0xFF but not
        /// on the codes in between (0x02 is ReadError here and INVALID_PARAMETER there), so the two
        /// enums cannot be cast into each other.
        /// </summary>
        public enum SI_ERROR_CODE
        {
            Success = 0x00,
            DeviceNotFound = 0xFF,
            InvalidHandle = 0x01,
            ReadError = 0x02,
            RxQueueNotReady = 0x03,
            WriteError = 0x04,
            ResetError = 0x05,
            Invalid_Parameter = 0x06,
            Invalid_RequestLength = 0x07,
            DeviceIoFailed = 0x08,
            InvalidBaudrate = 0x09,
            FunctionNotSupported = 0x0A,
            GlobalDataError = 0x0B,
            SystemErrorCode = 0x0C,
            ReadTimedOut = 0x0D,
            WriteTimedOut = 0x0E,
            IoPending = 0x0F
        }

        /// <summary>
        /// Byte-sized, so it marshals as one byte into the dwFlags of SI_GetProductString, unlike
        /// the int-sized ProductStringType of the manufacturing bindings.
        /// </summary>
        public enum SI_RETURN : byte
        {
            SerialNumber = 0x00,
            Description = 0x01,
            LinkName = 0x02,
            Vid = 0x03,
            Pid = 0x04
        }
        #endregion

        #region 定数
        /// <summary>
        /// SI_RX_NO_OVERRUN and SI_RX_EMPTY share 0x00, so a zero status reads as both, while
        /// SI_RX_OVERRUN and SI_RX_READY use the separate bits 0x01 and 0x02.
        /// </summary>
        public const byte SI_RX_NO_OVERRUN = 0x00;
        public const byte SI_RX_EMPTY = 0x00;
        public const byte SI_RX_OVERRUN = 0x01;
        public const byte SI_RX_READY = 0x02;

        /// <summary>
        /// SI_MAX_DEVICE_STRLEN suits the StringBuilder capacity for SI_GetProductString; the read
        /// and write sizes are the named ceilings for the byte counts passed to SI_Read and
        /// SI_Write.
        /// </summary>
        public const int SI_MAX_DEVICE_STRLEN = 256;
        public const int SI_MAX_READ_SIZE = 65536;
        public const int SI_MAX_WRITE_SIZE = 4096;

        /// <summary>
        /// SI_FIRMWARE_CONTROLLED and SI_RECEIVE_FLOW_CONTROL are both 0x02, so a value of 2 has no
        /// single meaning by itself; which meaning applies depends on the argument it is passed in.
        /// </summary>
        public const byte SI_HELD_INACTIVE = 0x00;
        public const byte SI_HELD_ACTIVE = 0x01;
        public const byte SI_FIRMWARE_CONTROLLED = 0x02;
        public const byte SI_RECEIVE_FLOW_CONTROL = 0x02;
        public const byte SI_TRANSMIT_ACTIVE_SIGNAL = 0x03;

        public const byte SI_STATUS_INPUT = 0x00;
        public const byte SI_HANDSHAKE_LINE = 0x01;

        /// <summary>
        /// One bit each within a byte, combined with |, as in SI_GPIO_0 | SI_GPIO_2 = 0x05, which
        /// fits the byte bMask and bLatch parameters of SI_WriteLatch.
        /// </summary>
        public const byte SI_GPIO_0 = 0x01;
        public const byte SI_GPIO_1 = 0x02;
        public const byte SI_GPIO_2 = 0x04;
        public const byte SI_GPIO_3 = 0x08;

        /// <summary>
        /// Same numbers as the CP2101 to CP2104 members of PartNumber in the manufacturing
        /// bindings, in the byte form that SI_GetPartNumber returns.
        /// </summary>
        public const byte SI_CP2101_VERSION = 0x01;
        public const byte SI_CP2102_VERSION = 0x02;
        public const byte SI_CP2103_VERSION = 0x03;
        public const byte SI_CP2104_VERSION = 0x04;
        #endregion

        #region 外部関数宣言
        /// <summary>
        /// The library name has no extension; on Windows the runtime appends .dll when it searches
        /// for it.
        /// </summary>
        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_GetNumDevices(out UInt32 lpdwNumDevices);

        /// <summary>
        /// The StringBuilder's capacity, such as SI_MAX_DEVICE_STRLEN, must be set before the call,
        /// because the native side writes only into space that already exists.
        /// </summary>
        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_GetProductString(UInt32 dwDeviceNum, StringBuilder lpvDeviceString, SI_RETURN dwFlags);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_Open(UInt32 dwDevice, out IntPtr cyHandle);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_Close(IntPtr cyHandle);

        /// <summary>
        /// The IntPtr form lets a caller pass IntPtr.Zero as the last argument without unsafe code;
        /// lpBuffer is pinned for the call, so dwBytesToRead must not exceed lpBuffer.Length.
        /// </summary>
        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_Read(IntPtr cyHandle, byte[] lpBuffer, UInt32 dwBytesToRead, out UInt32 lpdwBytesReturned, IntPtr o);

        /// <summary>
        /// Needs an unsafe context, and the NativeOverlapped pointer has to stay valid for as long
        /// as the native side uses it.
        /// </summary>
        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        unsafe public extern static SI_ERROR_CODE SI_Read(IntPtr cyHandle, byte[] lpBuffer, UInt32 dwBytesToRead, out UInt32 lpdwBytesReturned, System.Threading.NativeOverlapped* o);

        /// <summary>
        /// As with SI_Read, dwBytesToWrite must not exceed lpBuffer.Length, because the native side
        /// reads that many bytes from the pinned array.
        /// </summary>
        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_Write(IntPtr cyHandle, byte[] lpBuffer, UInt32 dwBytesToWrite, out UInt32 lpdwBytesWritten, IntPtr o);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        unsafe public extern static SI_ERROR_CODE SI_Write(IntPtr cyHandle, byte[] lpBuffer, UInt32 dwBytesToWrite, out UInt32 lpdwBytesWritten, System.Threading.NativeOverlapped* o);

        /// <summary>
        /// The parameter names pair lpInBuffer with dwBytesToRead and lpOutBuffer with
        /// dwBytesToWrite, so each length goes with the buffer just before it.
        /// </summary>
        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_DeviceIOControl(IntPtr cyHandle, UInt32 dwIoControlCode, byte[] lpInBuffer, UInt32 dwBytesToRead, byte[] lpOutBuffer, UInt32 dwBytesToWrite, out UInt32 lpdwBytesSucceeded);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_FlushBuffers(IntPtr cyHandle, byte FlushTransmit, byte FlushReceive);

        /// <summary>
        /// Takes no handle, so these timeouts are not tied to one opened device; SI_GetTimeouts
        /// reads them back the same way.
        /// </summary>
        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_SetTimeouts(UInt32 dwReadTimeout, UInt32 dwWriteTimeout);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_GetTimeouts(out UInt32 lpdwReadTimeout, out UInt32 lpdwWriteTimeout);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_CheckRXQueue(IntPtr cyHandle, out UInt32 lpdwNumBytesInQueue, out UInt32 lpdwQueueStatus);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_SetBaudRate(IntPtr cyHandle, UInt32 dwBaudRate);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_SetBaudDivisor(IntPtr cyHandle, UInt16 wBaudDivisor);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_SetLineControl(IntPtr cyHandle, UInt16 wLineControl);

        /// <summary>
        /// bFlowXonXoff has no MarshalAs attribute and marshals by default as a 4-byte BOOL, and
        /// each mask code is a single byte.
        /// </summary>
        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_SetFlowControl(IntPtr cyHandle, byte bCTS_MaskCode, byte bRTS_MaskCode, byte bDTR_MaskCode, byte bDSR_MaskCode, byte bDCD_MaskCode, bool bFlowXonXoff);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_GetModemStatus(IntPtr cyHandle, out byte ModemStatus);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_SetBreak(IntPtr cyHandle, UInt16 wBreakState);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_ReadLatch(IntPtr cyHandle, out byte lpbLatch);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_WriteLatch(IntPtr cyHandle, byte bMask, byte bLatch);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_GetPartNumber(IntPtr cyHandle, out byte lpbPartNum);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_GetDeviceProductString(IntPtr cyHandle, StringBuilder lpProduct, out byte lpbLength, bool bConvertToASCII);

        /// <summary>
        /// Each version arrives split across two 32-bit outputs, one high and one low, and the same
        /// applies to SI_GetDriverVersion.
        /// </summary>
        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_GetDLLVersion(out UInt32 HighVersion, out UInt32 LowVersion);

        [DllImport(@"SiUSBXp", CallingConvention = CallingConvention.StdCall)]
        public extern static SI_ERROR_CODE SI_GetDriverVersion(out UInt32 HighVersion, out UInt32 LowVersion);
        #endregion
    }
}
