/*
 * Describes a connected device as callers see it. It covers identity and version strings,
 * OEM-based availability checks, and a settable unit ID, product serial, clock and locks. It also
 * covers vendor-mode switches and bulk memory retrieval with transfer progress. CommandExecuter
 * exposes the underlying command channel for operations no member covers.
 */
using System;
using System.Collections.Generic;
using PELBEVAN.IO.Ports;
using PELBEVAN.IO.Ports.UsbExpress;

namespace PELBEVAN.TD
{
	public interface ITdDevice
	{
		int ReadTimeout { get; set; }
		string DisplayName { get; }
		string ShortName { get; }
		string Model { get; }
		OemCode OemCode { get; }
		string ProductSerial { get; set; }
		string UnitId { get; set; }
		UsbExpressDevice Usb { get; }
		string UsbSerial { get; }
		bool VendorMode { get; set; }
		Version Version { get; }
		string CpldVersionString { get; }
		string FirmwareVersionString { get; }
		TdVersion VersionOfFirmware { get; }
		TdVersion VersionOfCpld { get; }
		string ToString();
		IReadOnlyList<YModemData> GetAllMemoDatas( IProgress<XModemProgressInfo> iProgress );
		void DownloadLoopTest( IProgress<double> iProgress );
		DateTime RtcDayTime { get; set; }
		TdCommandExecuter CommandExecuter { get; }
		VersionInfo VersionInfo { get; }
		bool IsUnknown { get; }
		bool IsAvailable { get; }
		bool IsCpldUpdateAvailable { get; }
		bool IsManufacturerAvailable { get; }
		bool OemChange { get; set; }
		bool KeyLock { get; set; }
		bool BodyLock { get; set; }
	}
}
