/*
 * Defines the numeric codes and small enumerations shared with the device protocol. CommandId
 * values are the 16-bit command numbers that TdDevice hands to TdCommandExecuter.Execute, grouped
 * by numeric range. St1 and St2 name the bits of two status bytes. The byte-backed enums name
 * single-byte field values, and OemCode selects entries in TdVersionDefinition's tables.
 */
using System;

namespace PELBEVAN.TD
{
	/// <summary>
	/// Backed by ushort, so every code fits in 16 bits. TdDevice passes these members rather than
	/// raw numbers, so renumbering a member changes what is sent to the device.
	/// </summary>
	public enum CommandId : ushort
	{
		// Polling.
		Polling = 0x0001,
		PollingStatus = 0x0002,
		PollingDisplay = 0x0003,

		// Display.
		CalLock = 0x1451,
		SetLock = 0x1452,
		BodyLock = 0x1453,
		KeyLock = 0x1454,

		BackLight = 0x14B5,
		PowerSave = 0x14B6,
		Language = 0x14B7,
		HomeScreen = 0x14B8,

		UnitId = 0x1519,

		// TEDS.
		TedsSerial = 0x1771,
		TedsSpan = 0x1772,
		TedsOutput = 0x1773,
		TedsImpedance = 0x1774,
		TedsBridgeMax = 0x1775,
		TedsCalDay = 0x1776,

		Model = 0x1B59,
		ProductSerial = 0x1B5A,
		Version = 0x1B5B,
		OemCode = 0x1B5C,
		RtcDayTime = 0x1BBC,

		GetAllMemo = 0x1F40,
		GetMemoValues = 0x1F41,
		GetMemoGraphList = 0x1F42,
		GetMemoGraph = 0x1F43,

		TestYmodemDownload = 0x1FA4,

		VendFirmVer = 0x2329,
		VendPldVer = 0x232A,
		VendorMode = 0x238C,
		ForceChangeBcc = 0x238D,

		CpuCoreClock = 0x23F0,
		BaudRate = 0x23F1,
		PowerOff = 0x23F2,

		BinaryDownloadFlash = 0x2440,
		BinaryDownload = 0x2441,
		BinaryFlash = 0x2442,

		CpldBinaryDownload = 0x244A,
		CpldBinaryFlush = 0x244B,

		UpdateProgress = 0x244E,

		GetDisplayFrame = 0x2454,
		GetDisplayFrame2 = 0x2455,
		GetDisplayFrame3 = 0x2456,
		GetDisplayFrame4 = 0x2457,
		GetDisplayFrame5 = 0x2458,
		GetDisplayFrame6 = 0x2459,

		PanaVersion = 0x26AC,
		PanaHeaderRecieve = 0x26AD,
		PanaBinaryRecieve = 0x26AE,
		PanaExecuteUpdate = 0x26AF,
	}

	/// <summary>
	/// Command state.
	/// </summary>
	[Flags]
	internal enum St1
	{
		/// <summary>
		/// Each member is a single bit of an 8-bit status value, so several can be set at once and
		/// are tested with a bitwise AND rather than equality.
		/// </summary>
		CommandStateLower = 1,
		CommandStateUpper = 2,
		NearZeroOutput = 4,
		HoldOutput = 8,
		ZeroTracking = 0x10,
		SettingMemoryLower = 0x20,
		SettingMemoryUpper = 0x40,
		Reserved = 0x80,
	}

	/// <summary>
	/// Command state 2.
	/// </summary>
	[Flags]
	internal enum St2
	{
		StableOutput = 1,
		OkOutput = 2,
		UpperJudgementOutput = 4,
		LowerJudgementOutput = 8,
		IndicatedValueOver = 0x10,
		UpperUpperJudgementOutput = 0x20,
		LowerLowerJudgementOutput = 0x40,
		Reserved = 0x80,
	}

	public enum RecMode : byte
	{
		None=0,
		Key=1,
		Auto=2,
		Zone=3,
	}

	public enum HoldStatus : byte
	{
		Off=0,
		Sample=1,
		Peak=2,
		Bottom=3,
	}

	/// <summary>
	/// AllGraph ORs the five graph codes and All adds Memo, so a combined value is tested bit by
	/// bit rather than compared for equality.
	/// </summary>
	[Flags]
	public enum DataType : int
	{
		Memo=1,
		Graph1=0x80,
		Graph2=0x81,
		Graph3=0x82,
		Graph4=0x84,
		Graph5=0x88,
		AllGraph=Graph1 | Graph2 | Graph3 | Graph4 | Graph5,
		All=Memo | AllGraph
	}

	public enum TriggerMode : byte
	{
		OFF = 0,
		ON = 1,
	}


	public enum TriggerSlope : byte
	{
		Up = 0,
		Down = 1,
	}

	public enum CompSts : byte
	{
		OK = 0,
		NG = 1,
	}

	public enum Over : byte
	{
		No = 0,
		Span = 1,
		AD = 2,
	}

	/// <summary>
	/// Only one code is named. Values the device reports that have no member are still stored by
	/// the cast in TdDevice.GetOemCode; they are simply not found in the version tables.
	/// </summary>
	public enum OemCode : ushort
	{
		Avionics = 0x0046,
	}
}
