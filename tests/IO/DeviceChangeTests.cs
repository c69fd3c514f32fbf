/*
 * Places WM_DEVICECHANGE lParam buffers in unmanaged memory and decodes them with the library's
 * marshalled structures. Each buffer is read as the header first, then as the structure its device
 * type names. Every buffer is freed in finally, so a failed assertion does not leak it.
 */
namespace Tests.IO
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using PELBEVAN.IO;
    using PELBEVAN.Utilities.EnumHelper;
    using Xunit;

    /// <summary>
    /// WM_DEVICECHANGE の lParam を dbt.h のレイアウトどおりにアンマネージドメモリへ置き、
    /// DeviceEventManager.PickupDeviceInfo / PickupDeviceName と同じ手順 (ヘッダで種類を読み、その型で読み直す) で解読する。
    /// DeviceEventManager 自体は Window 型のフィールドを持ち、Mono には PresentationFramework がないため読み込めない。
    /// </summary>
    public class DeviceChangeTests
    {
        // DEV_BROADCAST_HDR (size, devicetype, reserved) and the type's own fields; the buffer is as
        // long as the widest marshalled layout (a 255-character name after a GUID).
        static IntPtr Broadcast(int deviceType, int size, Action<IntPtr> body)
        {
            // A 12-byte header, a 16-byte GUID and 255 UTF-16 characters (510 bytes) make 538
            // bytes.
            const int length = 12 + 16 + 255 * 2;
            IntPtr p = Marshal.AllocHGlobal(length);
            // The buffer is zeroed first, so the reserved field and everything after the written
            // data read as zero.
            Marshal.Copy(new byte[length], 0, p, length);
            Marshal.WriteInt32(p, 0, size);
            Marshal.WriteInt32(p, 4, deviceType);
            body(p);
            return p;
        }

        [Fact]
        public void DeviceInterfaceArrivalDecodesToItsKindAndDevicePath()
        {
            var classGuid = new Guid("{4D36E967-E325-11CE-BFC1-08002BE10318}");
            var path = @"\\?\USB#VID_0A69&PID_0202#820731#{4D36E967-E325-11CE-BFC1-08002BE10318}";
            var name = Encoding.Unicode.GetBytes(path + "\0");
            // Device type 5 is DBT_DEVTYP_DEVICEINTERFACE. The size counts the header, the GUID
            // and the null-terminated name: 28 + 2 × (path length + 1).
            IntPtr lParam = Broadcast(5, 28 + name.Length, p =>
            {
                // The class GUID follows the 12-byte header, and the name starts at offset 28.
                Marshal.Copy(classGuid.ToByteArray(), 0, p + 12, 16);
                Marshal.Copy(name, 0, p + 28, name.Length);
            });
            try
            {
                var hdr = new DEV_BROADCAST_HDR();
                // The PtrToStructure overload that fills an existing object works only on
                // formatted classes, which these structure types are.
                Marshal.PtrToStructure(lParam, hdr);
                Assert.Equal(DeviceType.DeviceInterface, hdr.deviceType);

                var deviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
                // The same pointer is read again, this time as the type the header names.
                Marshal.PtrToStructure(lParam, deviceInterface);
                Assert.Equal(DeviceType.DeviceInterface, deviceInterface.deviceType);
                Assert.Equal(classGuid, deviceInterface.classGuid);
                Assert.Equal(path, deviceInterface.name);
            }
            finally { Marshal.FreeHGlobal(lParam); }
        }

        /// <summary>
        /// Device type 2 is DBT_DEVTYP_VOLUME, and size 18 is the 12-byte header plus a 4-byte unit
        /// mask and 2 bytes of flags.
        /// </summary>
        [Fact]
        public void VolumeArrivalDecodesToItsDriveLetter()
        {
            // dbcv_unitmask bit 4 = drive E
            IntPtr lParam = Broadcast(2, 18, p => Marshal.WriteInt32(p, 12, 1 << 4));
            try
            {
                var hdr = new DEV_BROADCAST_HDR();
                Marshal.PtrToStructure(lParam, hdr);
                Assert.Equal(DeviceType.Volume, hdr.deviceType);

                var volume = new DEV_BROADCAST_VOLUME();
                Marshal.PtrToStructure(lParam, volume);
                // GetDescription turns the unit-mask value into the drive name.
                Assert.Equal("E:", volume.unitMask.GetDescription());
            }
            finally { Marshal.FreeHGlobal(lParam); }
        }
    }
}
