/*
 * Stands in for a TD device in update tests by passing only vendor mode, the CPLD and firmware
 * version strings and the key lock through a TdCommandExecuter on a given port. Every other member
 * throws NotSupportedException, so a test that touches one fails at once.
 */
namespace Tests.Update
{
    using System;
    using System.Collections.Generic;
    using PELBEVAN.IO.Ports;
    using PELBEVAN.IO.Ports.UsbExpress;
    using PELBEVAN.TD;

    /// <summary>
    /// ITdDevice over a TdCommandExecuter (the real TdDevice needs USB): vendor mode, the logic
    /// version and the key lock go through the executer as TdDevice sends them.
    /// </summary>
    internal class TestTdDevice : ITdDevice
    {
        /// <summary>
        /// Only remembers the last value given; the getter never asks the device.
        /// </summary>
        private bool vendorMode;

        /// <summary>
        /// One executer over the given port serves every command sent below, in the order the
        /// properties send them.
        /// </summary>
        public TestTdDevice(ISerialPort port)
        {
            this.CommandExecuter = new TdCommandExecuter(port);
        }

        public TdCommandExecuter CommandExecuter { get; }
        /// <summary>
        /// Fixed at true, with no check against the device.
        /// </summary>
        public bool IsCpldUpdateAvailable => true;
        public string CpldVersionString { get; private set; }
        public string FirmwareVersionString { get; private set; }
        /// <summary>
        /// Parses the string stored by the VendorMode setter; CpldVersionString stays null until
        /// that setter has run.
        /// </summary>
        public TdVersion VersionOfCpld => TdVersion.Parse(this.CpldVersionString);

        public bool VendorMode
        {
            get => this.vendorMode;
            // Whatever value is given, the same VendorMode command goes out, and the two version
            // strings are read only after it, so both reflect the state that command leaves. The
            // value is stored last, so if any command throws, the getter keeps its old answer.
            set
            {
                this.CommandExecuter.Execute(CommandId.VendorMode, "1");
                this.FirmwareVersionString = this.CommandExecuter.Execute(CommandId.VendFirmVer).DataString;
                this.CpldVersionString = this.CommandExecuter.Execute(CommandId.VendPldVer).DataString;
                this.vendorMode = value;
            }
        }

        public bool KeyLock
        {
            // Nothing is cached: each read and write is a command round trip on the port.
            get => this.CommandExecuter.GetBoolValue(CommandId.KeyLock);
            set => this.CommandExecuter.SetBoolValue(CommandId.KeyLock, value);
        }

        public int ReadTimeout { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public string DisplayName => throw new NotSupportedException();
        public string ShortName => throw new NotSupportedException();
        public string Model => throw new NotSupportedException();
        public OemCode OemCode => throw new NotSupportedException();
        public string ProductSerial { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public string UnitId { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public UsbExpressDevice Usb => throw new NotSupportedException();
        public string UsbSerial => throw new NotSupportedException();
        public Version Version => throw new NotSupportedException();
        public TdVersion VersionOfFirmware => throw new NotSupportedException();
        public IReadOnlyList<YModemData> GetAllMemoDatas(IProgress<XModemProgressInfo> iProgress) => throw new NotSupportedException();
        public void DownloadLoopTest(IProgress<double> iProgress) => throw new NotSupportedException();
        public DateTime RtcDayTime { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public VersionInfo VersionInfo => throw new NotSupportedException();
        public bool IsUnknown => throw new NotSupportedException();
        public bool IsAvailable => throw new NotSupportedException();
        public bool IsManufacturerAvailable => throw new NotSupportedException();
        public bool OemChange { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public bool BodyLock { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    }
}
