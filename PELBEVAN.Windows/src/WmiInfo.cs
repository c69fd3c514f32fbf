/*
 * Holds the constant strings, WMI-style enums and disk-geometry interop structs used around the
 * Windows layer, plus WmiInfo, which renders every instance of a named WMI class as text. Control
 * runs one way: DumpWmiInfo writes a "[class]" header line, opens the class, fetches its instances
 * and hands the collection to DumpManagementObjectCollection. That method calls
 * DumpManagementObject once per object, and each property becomes a Name=Value line. Both the
 * class and the collection are disposed by nested using blocks once the text has been built.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace PELBEVAN.Windows
{
	/// <remarks>
	/// ・wmi.msc
	/// ・wmimgmt.msc
	/// </remarks>
	public static class MediaTypeString
	{
		#region Disk
		/// <summary>
		/// 固定ディスク
		/// </summary>
		public const string FixedHardDisk = "Fixed hard disk media";
		/// <summary>
		/// 外付けハードディスク
		/// </summary>
		public const string ExternalHardDisk = "External hard disk media";
		/// <summary>
		/// リムーバブル
		/// </summary>
		public const string Removable = "Removable Media";
		#endregion Disk
	};
	/// <summary>
	/// Values are not contiguous (4, 7 and 8 are absent), so casting an unlisted raw ushort still
	/// succeeds but yields a value with no name; ToString then prints the number.
	/// </summary>
	public enum Architecture : ushort
	{
		x86 = 0,
		MIPS = 1,
		Alpha = 2,
		PowerPC = 3,
		ARM = 5,
		ia64 = 6,
		x64 = 9,
	}
	public enum Availability : ushort
	{
		Other = 1,
		Unknown = 2,
		RunningOrFullPower = 3,
		Warning = 4,
		InTest = 5,
		NotApplicable = 6,
		PowerOff = 7,
		OffLine = 8,
		OffDuty = 9,
		Degraded = 10,
		NotInstalled = 11,
		InstallError = 12,
		PowerSave_Unknown = 13,
		PowerSave_LowPowerMode = 14,
		PowerSave_Standby = 15,
		PowerCycle = 16,
		PowerSave_Warning = 17
	}
	/// <summary>
	/// 特権設定
	/// </summary>
	/// <see cref="http://msdn.microsoft.com/ja-jp/library/cc480388.aspx#fluus_topic6"/>
	public static class PrivilegeName
	{
		/// <summary>
		/// These strings are compared as written, so keep each spelling and casing exactly as it
		/// stands when editing.
		/// </summary>
		public const string CreateToken = "SeCreateTokenPrivilege";
		public const string AssignPrimaryToken = "SeAssignPrimaryTokenPrivilege";
		public const string LockMemory = "SeLockMemoryPrivilege";
		public const string IncreaseQuota = "SeIncreaseQuotaPrivilege";
		public const string UnsolicitedInput = "SeUnsolicitedInputPrivilege";
		public const string MachineAccount = "SeMachineAccountPrivilege";
		public const string Tcb = "SeTcbPrivilege";
		public const string Security = "SeSecurityPrivilege";
		public const string TakeOwnership = "SeTakeOwnershipPrivilege";
		public const string LoadDriver = "SeLoadDriverPrivilege";
		public const string SystemProfile = "SeSystemProfilePrivilege";
		public const string SystemTime = "SeSystemtimePrivilege";
		public const string ProfileSingleProcess = "SeProfileSingleProcessPrivilege";
		public const string IncreaseBasePriority = "SeIncreaseBasePriorityPrivilege";
		public const string CreatePageFile = "SeCreatePagefilePrivilege";
		public const string CreatePermanent = "SeCreatePermanentPrivilege";
		public const string Backup = "SeBackupPrivilege";
		public const string Restore = "SeRestorePrivilege";
		public const string Shutdown = "SeShutdownPrivilege";
		public const string Debug = "SeDebugPrivilege";
		public const string Audit = "SeAuditPrivilege";
		public const string SystemEnvironment = "SeSystemEnvironmentPrivilege";
		public const string ChangeNotify = "SeChangeNotifyPrivilege";
		public const string RemoteShutdown = "SeRemoteShutdownPrivilege";
		public const string CreateGlobal = "SeCreateGlobalPrivilege";
		public const string Undock = "SeUndockPrivilege";
		public const string ManageVolume = "SeManageVolumePrivilege";
		public const string Impersonate = "SeImpersonatePrivilege";
		public const string EnableDelegation = "SeEnableDelegationPrivilege";
		public const string SyncAgent = "SeSyncAgentPrivilege";
		public const string TrustedCredManAccess = "SeTrustedCredManAccessPrivilege";
		public const string Relabel = "SeRelabelPrivilege";
		public const string IncreaseWorkingSet = "SeIncreaseWorkingSetPrivilege";
		public const string TimeZone = "SeTimeZonePrivilege";
		public const string CreateSymbolicLink = "SeCreateSymbolicLinkPrivilege";
	}
	public enum ProcessorType : ushort
	{
		Other = 1,
		Unknown = 2,
		CentralProcessor = 3,
		MathProcessor = 4,
		DspProcessor = 5,
		VideoProcessor = 6
	}
	public enum UpgradeMethod : ushort
	{
		Other = 1,
		Unknown = 2,
		DaughterBoard = 3,
		ZIFSocket = 4,
		ReplacementOrPiggyBack = 5,
		None = 6,
		LIFSocket = 7,
		Slot1 = 8,
		Slot2 = 9,
		/// <summary>
		/// The leading underscore is only there because a C# identifier cannot start with a digit;
		/// the numeric value 10 is what matters.
		/// </summary>
		_370PinSocket = 10,
		SlotA = 11,
		SlotM = 12,
		Socket423 = 13,
		SocketA_Socket462 = 14,
		Socket478 = 15,
		Socket754 = 16,
		Socket940 = 17,
		Socket939 = 18
	}
	public enum CpuStatus : ushort
	{
		Unknown = 0,
		CpuEnabled = 1,
		CpuDisabledByuserViaBiosSetup = 2,
		CpuDisabledByBios_PostError = 3,
		CpuIsIdle = 4,
		Other = 7
	}
	public enum PowerManagementCapabilities : ushort
	{
		Unknown = 0,
		NotSupported = 1,
		Disabled = 2,
		Enabled = 3,
		PowerSavingModesEnteredAutomatically = 4,
		PowerStateSettable = 5,
		PowerCyclingSupported = 6,
		TimedPowerOnSupported = 7,
	}
	public enum PowerState : ushort
	{
		FullPower = 1,
		PowerSave_LowPowerMode = 2,
		PowerSave_Standby = 3,
		PowerSave_Other = 4,
		PowerCycle = 5,
		PowerOff = 6
	}

	public enum StatusInfo : ushort
	{
		Other = 1,
		Unknown = 2,
		Enabled = 3,
		Disabled = 4,
		NotApplicable = 5
	}
	public enum PowerPlan
	{
		/// <summary>
		/// Each member carries two Description attributes, a default text and a ja-JP text, so
		/// adding a member means supplying both.
		/// </summary>
		[PELBEVAN.Utilities.EnumHelper.Description("Balanced")]
		[PELBEVAN.Utilities.EnumHelper.Description("バランス", "ja-JP")]
		Balanced = 0,
		[PELBEVAN.Utilities.EnumHelper.Description("High Performance")]
		[PELBEVAN.Utilities.EnumHelper.Description("高パフォーマンス", "ja-JP")]
		HighPerformance = 1,
		[PELBEVAN.Utilities.EnumHelper.Description("Power Saver")]
		[PELBEVAN.Utilities.EnumHelper.Description("省電力", "ja-JP")]
		PowerSaver = 2,
	}

	/// <summary>
	/// Only Unknown is set explicitly; the rest count up from it, so NTFS is 1, FAT 2 and so on up
	/// to exFAT at 6. Inserting a member in the middle shifts every later value.
	/// </summary>
	public enum FileSystemType
	{
		Unknown = 0,
		NTFS,
		FAT,
		VFAT,
		FAT16,
		FAT32,
		exFAT
	}
	/// <summary>
	/// Sequential layout means the field order is the memory order: one long followed by four ints.
	/// Reordering or retyping a field changes how native data maps onto it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct DiskGeometry
	{
		public long Cylinders;
		public int MediaType;
		public int TracksPerCylinder;
		public int SectorsPerTrack;
		public int BytesPerSector;
	}
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct DiskGeometryEx
	{
		public DiskGeometry Geometry;
		public long DiskSize;
		/// <summary>
		/// With ByValArray and SizeConst 1, the array is marshaled inline as exactly one byte after
		/// DiskSize, so the marshaled size of the struct counts only that single byte of trailing
		/// data.
		/// </summary>
		[System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
		public byte[] Data;
	}
	public class WmiInfo
	{
		public static string DumpWmiInfo(string wmiClassName)
		{
			StringBuilder strBuilder = new StringBuilder();
			strBuilder.AppendFormat("[{0}]", wmiClassName);
			strBuilder.AppendLine();
			// The using blocks release the WMI class and its instance collection even if the dump
			// throws part way through.
			using (ManagementClass managementClass = new ManagementClass(wmiClassName))
			using (ManagementObjectCollection managementObjCollection = managementClass.GetInstances())
			{
				strBuilder.Append(DumpManagementObjectCollection(managementObjCollection));
			}
			return strBuilder.ToString();
		}
		protected static string DumpManagementObjectCollection(ManagementObjectCollection managementObjectCollection)
		{
			StringBuilder strBuilder = new StringBuilder();
			// DumpManagementObject's text already ends in a newline, so AppendLine here leaves a
			// blank line between objects. An object with no non-null properties shows up as that
			// blank line alone.
			foreach (ManagementBaseObject managementObject in managementObjectCollection)
			{
				strBuilder.AppendLine(DumpManagementObject(managementObject));
			}
			return strBuilder.ToString();
		}
		protected static string DumpManagementObject(ManagementBaseObject managementObject)
		{
			StringBuilder strBuilder = new StringBuilder();
			foreach (PropertyData data in managementObject.Properties)
			{
				// Properties whose value is null are left out entirely, so an absent line means a
				// null value, not a missing property.
				if (data.Value != null)
				{
					// AppendFormat renders the value with ToString, giving, for example,
					// "Name=CPU0". Array-valued properties therefore print as their type name
					// rather than their elements.
					strBuilder.AppendFormat("{0}={1}", data.Name, data.Value);
					strBuilder.AppendLine();
				}
			}
			return strBuilder.ToString();
		}
	}
}
