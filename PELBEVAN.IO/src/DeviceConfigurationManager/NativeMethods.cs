/*
 * Wraps the Windows Configuration Manager API in CfgMgr32.dll so that device nodes can be found by
 * instance ID, walked up to their parents, and queried for typed properties. Every native call
 * returns a CONFIGRET status instead of throwing. DeviceConfigurationManagerException.Test turns
 * any status other than CR_SUCCESS into an exception that carries that code. The property calls
 * need a DEVPROPKEY passed by reference, and they report the stored type through a DevPropType out
 * value alongside the buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace PELBEVAN.IO.DeviceConfigurationManager
{
    /// <summary>
    /// Carries the failing CONFIGRET in Code, so callers can branch on the exact status instead of
    /// parsing a message.
    /// </summary>
    public class DeviceConfigurationManagerException : Exception
    {
        public DeviceConfigurationManagerException(CONFIGRET code)
        {
            Code = code;
        }

        public CONFIGRET Code { get; private set; }

        /// <summary>
        /// Meant to wrap native calls, as in Test(NativeMethods.CM_Get_Parent(...)). It returns
        /// only on CR_SUCCESS, and any other status, including CR_BUFFER_SMALL, throws with that
        /// status as Code.
        /// </summary>
        public static void Test(CONFIGRET code)
        {
            if (code == CONFIGRET.CR_SUCCESS)
            {
                return;
            }
            else
            {
                throw new DeviceConfigurationManagerException(code);
            }
        }
    }

    public sealed class NativeMethods
    {
        /// <summary>
        /// Resolves a device instance ID string into the devnode handle written to pdnDevInst. The
        /// other calls here take that handle as input. CharSet.Unicode binds the wide-character
        /// entry point, so the ID is passed as UTF-16.
        /// </summary>
        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Locate_DevNode(out Int32 pdnDevInst, string pDeviceID, UInt32 ulFlags);

        /// <summary>
        /// Writes the parent devnode of dnDevInst to pdnDevInst. Repeating the call with each
        /// result walks up the device tree until a failure status is returned.
        /// </summary>
        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_Parent(out Int32 pdnDevInst, Int32 dnDevInst, UInt32 flags);

        /// <summary>
        /// Byte-array overload for variable-length data. propertyBufferSize is in bytes and is
        /// passed by reference. Passing a null buffer with size 0 yields CR_BUFFER_SMALL, and the
        /// needed size is written back, so a caller can allocate that many bytes and call again.
        /// </summary>
        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, [Out] Byte[] propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        /// <summary>
        /// This and the following scalar overloads marshal the out value as a pointer to one value
        /// of that type. propertyBufferSize must first be set to that type's byte size, for example
        /// 4 for Int32 or 16 for Guid, and the returned propertyType should be checked against the
        /// expected type.
        /// </summary>
        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out sbyte propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out byte propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out Int16 propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out UInt16 propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out Int32 propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out UInt32 propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out Int64 propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out UInt64 propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out Single propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out Double propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out decimal propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, out Guid propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        /// <summary>
        /// MarshalAs I1 marshals the value as a single byte, so propertyBufferSize should be 1 for
        /// this overload.
        /// </summary>
        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, [MarshalAs(UnmanagedType.I1)] out bool propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);

        /// <summary>
        /// The StringBuilder receives UTF-16 text, but propertyBufferSize still counts bytes rather
        /// than characters. For example, a builder with a capacity of 128 characters corresponds to
        /// a size of 256.
        /// </summary>
        [DllImport("CfgMgr32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        public static extern CONFIGRET CM_Get_DevNode_Property(Int32 dnDevInst, [In] ref DEVPROPKEY propertyKey, out DevPropType propertyType, StringBuilder propertyBuffer, ref Int32 propertyBufferSize, UInt32 flags);
    }
}
