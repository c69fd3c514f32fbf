/*
 * Runs TdUpdate against TdDeviceSimulator. The simulator answers the PLD version query with a
 * settable revision, answers progress polls alternately with 50 and 100, and receives a YModem
 * batch after either download command. Progress reports pass through an inline
 * SynchronizationContext, so they are recorded in order. The tests check the command sequence
 * after the first three requests, the bytes received and the order of the reports.
 */
namespace Tests.Update
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading;
    using PELBEVAN.TD;
    using PELBEVAN.TD.Update;
    using Tests.Support;
    using Xunit;

    public class TdUpdateTests : IDisposable
    {
        private readonly InMemoryPort host = new InMemoryPort();
        private readonly TdDeviceSimulator simulator;
        private readonly List<(int Step, double Total)> reports = new List<(int, double)>();
        /// <summary>
        /// 3000 bytes from i * i + i / 7 truncated to a byte, so the payload does not repeat in
        /// short runs.
        /// </summary>
        private readonly byte[] firmware = TbfImage.Build(ProductIds.MainBinary, "2.0.0",
            Enumerable.Range(0, 3000).Select(i => (byte)(i * i + i / 7)).ToArray());
        /// <summary>
        /// 1.2.0 differs from the 1.3.0 images, so the logic images are sent unless a test changes
        /// this value.
        /// </summary>
        private string deviceCpld = "1.2.0";

        /// <summary>Runs the Progress&lt;T&gt; callbacks of TdUpdate on the reporting thread, so every report is seen in order.</summary>
        private class InlineContext : SynchronizationContext
        {
            /// <summary>
            /// Runs the callback at once, on the reporting thread, instead of queueing it.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }

        private class Recorder : IProgress<MultiStepProgress>
        {
            public Action<MultiStepProgress> OnReport;
            public void Report(MultiStepProgress value) => this.OnReport(value);
        }

        public TdUpdateTests()
        {
            this.simulator = new TdDeviceSimulator(new InMemoryPort(this.host));
            var polls = 0;
            this.simulator.Reply = (command, data) =>
                command == CommandId.VendPldVer ? this.deviceCpld :
                command == CommandId.UpdateProgress ? (polls = polls % 2 + 1) * 50 + "" : "";
            this.simulator.Uploads.Add(CommandId.CpldBinaryDownload);
            this.simulator.Uploads.Add(CommandId.BinaryDownload);
        }

        public void Dispose() => this.simulator.Dispose();

        private void Update(string iea, string ied)
        {
            var updater = new TdUpdate(new TestTdDevice(this.host));
            var previous = SynchronizationContext.Current;
            // Installed before Update, so any Progress<T> created inside captures it. The previous
            // context is restored in finally.
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            try
            {
                updater.Update(TbfImage.Build(ProductIds.CpldIea, iea, new byte[] { 1, 2, 3 }),
                    TbfImage.Build(ProductIds.CpldIed, ied, new byte[] { 4, 5, 6, 7 }), this.firmware,
                    new Recorder { OnReport = p => this.reports.Add((p.CurrentStep, p.TotalProgress)) });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Requests after the first three, written as enum name and data, so that expected
        /// sequences read as text.
        /// </summary>
        private string[] Sent => this.simulator.Requests.Skip(3).Select(r => $"{r.Command}:{r.Data}").ToArray();

        private static byte[] Inflate(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var deflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
                {
                    deflate.CopyTo(output);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// The firmware part of the expected sequence. Both successful update tests end with it.
        /// </summary>
        private static readonly string[] FirmwareCommands =
        {
            "CpuCoreClock:1", "BaudRate:2", "BinaryDownload:1", "BinaryFlash:", "UpdateProgress:", "UpdateProgress:", "KeyLock:000000",
        };

        [Fact]
        public void UpdateSendsLogicImagesThenFirmware()
        {
            this.Update("1.3.0", "1.3.0");

            Assert.Null(this.simulator.Error);
            // With the device on 1.2.0, both logic images are downloaded and flashed before the
            // firmware commands.
            Assert.Equal(new[] { "KeyLock:000001", "CpldBinaryDownload:0", "CpldBinaryDownload:1", "CpldBinaryFlush:",
                "UpdateProgress:", "UpdateProgress:" }.Concat(FirmwareCommands), this.Sent);

            var received = this.simulator.Received;
            // The logic images arrive unchanged, equal to a fresh build because TbfImage is
            // deterministic. The firmware arrives deflated.
            Assert.Equal(new[] { "TD-01P_IEA.tbf", "TD-01P_IED.tbf", "TD-01P_Firm.tbf" }, received.Select(f => f.Key));
            Assert.Equal(TbfImage.Build(ProductIds.CpldIea, "1.3.0", new byte[] { 1, 2, 3 }), received[0].Value);
            Assert.Equal(TbfImage.Build(ProductIds.CpldIed, "1.3.0", new byte[] { 4, 5, 6, 7 }), received[1].Value);
            Assert.Equal(this.firmware, Inflate(received[2].Value));

            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, this.reports.Select(r => r.Step).Distinct());
            // Sorting by total must not reorder the reports, so the totals never decrease, and the
            // last one is 100.
            Assert.Equal(this.reports.Select(r => r.Total).OrderBy(t => t), this.reports.Select(r => r.Total));
            Assert.Equal(100d, this.reports.Last().Total);
        }

        [Fact]
        public void LogicImagesAreSkippedWhenTheDeviceHasThatRevision()
        {
            // The device already reports 1.3.0, so both logic images are skipped and only the
            // firmware is sent.
            this.deviceCpld = "1.3.0";
            this.Update("1.3.0", "1.3.0");

            Assert.Equal(new[] { "KeyLock:000001" }.Concat(FirmwareCommands), this.Sent);
            Assert.Equal(new[] { "TD-01P_Firm.tbf" }, this.simulator.Received.Select(f => f.Key));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, this.reports.Select(r => r.Step).Distinct());
            Assert.Equal(100d, this.reports.Last().Total);
        }

        [Fact]
        public void DifferentIeaAndIedRevisionsAreRefused()
        {
            Assert.ThrowsAny<Exception>(() => this.Update("1.3.0", "1.4.0"));

            // The mismatch is refused after the first KeyLock. The second KeyLock is sent and no
            // file is transferred.
            Assert.Equal(new[] { "KeyLock:000001", "KeyLock:000000" }, this.Sent);
            Assert.Empty(this.simulator.Received);
        }
    }
}
