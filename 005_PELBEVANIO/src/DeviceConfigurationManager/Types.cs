using System;
using System.Runtime.InteropServices;

namespace PELBEVAN.IO.DeviceConfigurationManager
{
    /// <summary>
    /// CfgMgr32 の戻り値 (CR_*, cfgmgr32.h)。名前のない値は数値のまま Code に入ります
    /// </summary>
    public enum CONFIGRET : uint
    {
        CR_SUCCESS = 0x00000000,
    }

    /// <summary>
    /// デバイスプロパティのキー (DEVPROPKEY, devpropdef.h)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DEVPROPKEY
    {
        public Guid fmtid;
        public uint pid;
    }

    /// <summary>
    /// デバイスプロパティの型 (DEVPROP_TYPE_*, devpropdef.h)。CM_Get_DevNode_Property の各オーバーロードに対応する型です
    /// </summary>
    public enum DevPropType : uint
    {
        Empty = 0x00000000,
        SByte = 0x00000002,
        Byte = 0x00000003,
        Int16 = 0x00000004,
        UInt16 = 0x00000005,
        Int32 = 0x00000006,
        UInt32 = 0x00000007,
        Int64 = 0x00000008,
        UInt64 = 0x00000009,
        Float = 0x0000000A,
        Double = 0x0000000B,
        Decimal = 0x0000000C,
        Guid = 0x0000000D,
        Boolean = 0x00000011,
        String = 0x00000012,
        Binary = 0x00001003,
    }
}
