/*
 * Implements ITdDevice without hardware. Identity comes from TdVersionDefinition.ForAvionics,
 * which Model, ShortName, OemCode and Version read, plus a fixed unit id and USB serial; memo data
 * are CSV files looked up by relative name in the current directory. Members that would need a
 * real connection throw NotImplementedException or NotSupportedException, and the capability flags
 * all report true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELBEVAN.IO.Ports;
using PELBEVAN.IO.Ports.UsbExpress;

namespace PELBEVAN.TD
{
    public class DummyTdDevice : ITdDevice
    {
        /// <summary>
        /// The device list of the /NoDevice mode: one dummy device.
        /// </summary>
        public static ITdDevice[] EnumerateDevices()
        {
            return new ITdDevice[] { new DummyTdDevice() };
        }

        public int ReadTimeout { get; set; }
        public override string ToString()
        {
            return this.DisplayName;
        }

        /// <summary>
        /// With the fixed unit id this reads as the model name followed by " (1234)"; ToString
        /// returns the same text.
        /// </summary>
        public string DisplayName
        {
            get { return this.Model + " (" + this.UnitId + ")"; }
        }

        public string ShortName
        {
            get { return this.VersionInfo.ShortName; }
        }

        public string Model
        {
            get { return this.VersionInfo.Name; }
        }

        public OemCode OemCode
        {
            get { return this.VersionInfo.OemCode; }
        }

        public string ProductSerial
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public string UnitId
        {
            get { return "1234"; }
            set { throw new NotImplementedException(); }
        }

        public UsbExpressDevice Usb
        {
            get { throw new NotImplementedException(); }
        }

        public string UsbSerial
        {
            get { return "123456789"; }
        }

        private bool vendorMode;
        public bool VendorMode
        {
            get { return this.vendorMode; }
            set { this.vendorMode = value; }
        }

        public System.Version Version
        {
            get { return (Version)this.VersionInfo.MinimumVersion; }
        }

        public string CpldVersionString
        {
            get { throw new NotImplementedException(); }
        }

        public string FirmwareVersionString
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Reads FirmwareVersionString, whose getter throws, so this throws NotImplementedException
        /// before parsing; VersionOfCpld does the same through CpldVersionString.
        /// </summary>
        public TdVersion VersionOfFirmware
        {
            get { return TdVersion.ParseByDetailVersion(this.FirmwareVersionString); }
        }

        public TdVersion VersionOfCpld
        {
            get { return TdVersion.Parse(this.CpldVersionString); }
        }

        /// <summary>
        /// A missing file is skipped without error. The opened stream goes into the YModemData and
        /// is not closed here, and FileShare.Read lets other readers open the file meanwhile.
        /// </summary>
        private void AppendList(List<YModemData> list, string fileName)
        {
            if (File.Exists(fileName) == false)
            {
                return;
            }
            list.Add(new YModemData(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read), fileName));
        }

        /// <summary>
        /// Looks for up to ten files named ShortName_1234_&lt;part&gt;.csv: the indicator values,
        /// the graph list, then graphs 00001 to 00008, in that order; any that are absent are left
        /// out, so the list may be empty.
        /// </summary>
        public IReadOnlyList<YModemData> GetAllMemoDatas(IProgress<XModemProgressInfo> iProgress)
        {
            var list = new List<YModemData>();
            AppendList(list, ShortName + "_" + UnitId + "_IndicatorValue.csv");
            AppendList(list, ShortName + "_" + UnitId + "_GraphList.csv");
            AppendList(list, ShortName + "_" + UnitId + "_Graph-00001.csv");
            AppendList(list, ShortName + "_" + UnitId + "_Graph-00002.csv");
            AppendList(list, ShortName + "_" + UnitId + "_Graph-00003.csv");
            AppendList(list, ShortName + "_" + UnitId + "_Graph-00004.csv");
            AppendList(list, ShortName + "_" + UnitId + "_Graph-00005.csv");
            AppendList(list, ShortName + "_" + UnitId + "_Graph-00006.csv");
            AppendList(list, ShortName + "_" + UnitId + "_Graph-00007.csv");
            AppendList(list, ShortName + "_" + UnitId + "_Graph-00008.csv");

            return list;
        }

        public void DownloadLoopTest(IProgress<double> iProgress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The getter returns the current local time with its kind set to Unspecified; the setter
        /// discards the value.
        /// </summary>
        public DateTime RtcDayTime
        {
            get { return new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified); }
            set 
            {
            }
        }

        public TdCommandExecuter CommandExecuter
        {
            get { throw new NotSupportedException(); }
        }

        public VersionInfo VersionInfo
        {
            get { return TdVersionDefinition.ForAvionics; }
        }

        public bool IsUnknown
        {
            get { return false; }
        }

        public bool IsAvailable
        {
            get { return true; }
        }

        public bool IsCpldUpdateAvailable
        {
            get { return true; }
        }

        public bool IsManufacturerAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// These flags, like VendorMode, only store and return what is set.
        /// </summary>
        public bool OemChange { get; set; }

        public bool KeyLock { get; set; }


        public bool BodyLock { get; set; }

    }
}
