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
    }
}
