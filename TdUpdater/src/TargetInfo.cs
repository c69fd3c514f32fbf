/*
 * Wraps one detected device for display, passing its model, IDs and versions straight through. It
 * also carries per-update state: ProgressInfo, which holds the text of the latest progress report.
 * MainWindow assigns a fresh cancellation source to each TargetInfo before every update run.
 */
using System;
using System.Threading;
using Reactive.Bindings;
using PELBEVAN.TD;

namespace TdUpdater
{
    internal class TargetInfo
    {
        public ReactiveProperty<string> ProgressInfo { get; } = new ReactiveProperty<string>();

        internal TargetInfo(ITdDevice tdDevice)
        {
            Device = tdDevice;
            // Progress<T> captures the constructing thread's context; DetectDevices builds these
            // on the UI thread, so reports post there.
            Progress = new Progress<MultiStepProgress>(x => { ProgressHandler(x); });
            // Starts as an empty string rather than null before any report arrives.
            ProgressInfo.Value = string.Empty;
        }

        public string Model
        {
            get { return Device.Model; }
        }

        public string UnitId
        {
            get { return Device.UnitId; }
        }

        public string Firmware
        {
            get { return Device.FirmwareVersionString; }
        }

        public string Cpld
        {
            get { return Device.CpldVersionString; }
        }

        public string UsbSerial
        {
            get { return Device.UsbSerial; }
        }

        public ITdDevice Device { get; }

        public CancellationTokenSource CancellationTokenSource { get; set; }

        public IProgress<MultiStepProgress> Progress { get; }

        private void ProgressHandler(MultiStepProgress info)
        {
            ProgressInfo.Value = info.ToString();
        }
    }
}
