/*
 * Drives TdCommandExecuter through an in-memory host port whose far end is played by
 * TdDeviceSimulator on its own thread. The simulator records each request and answers from a
 * script. The tests cover request framing, switching the baud rate, which bad replies are retried,
 * YModem download and upload, and the old three-command update. Each test gets a new instance with
 * its own ports, and Dispose stops the device thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using PELBEVAN.TD;
using Tests.Support;
using Xunit;

namespace Tests.TD
{
    public class TdCommandExecuterTests : IDisposable
    {
        private readonly InMemoryPort host = new InMemoryPort();
        private readonly TdDeviceSimulator device;
        private readonly TdCommandExecuter executer;

        public TdCommandExecuterTests()
        {
            // The device port is built on the host port so the two are joined ends. The host's 100
            // ms read timeout bounds each wait for a reply, and the silent case relies on it.
            this.device = new TdDeviceSimulator(new InMemoryPort(this.host));
            this.executer = new TdCommandExecuter(this.host);
            this.host.ReadTimeout = 100;
        }

        public void Dispose() => this.device.Dispose();

        /// <summary>
        /// Deterministic bytes, (i * 31 + seed) truncated to a byte. Seed 1 gives 1, 32, 63 and so
        /// on, so files built with different seeds differ.
        /// </summary>
        private static byte[] Bytes(int count, int seed) => Enumerable.Range(0, count).Select(i => (byte)(i * 31 + seed)).ToArray();

        [Fact]
        public void Execute_FramesTheRequest_AndReturnsTheReplyData()
        {
            this.device.Reply = (command, data) => command == CommandId.Model ? "TD-01P" : "";
            var response = this.executer.Execute(CommandId.Model, "AB");

            // "01" + "7001" + "AB": byte sum 428, low byte 0xAC.
            Assert.Equal("#017001ABAC", this.device.Requests.Single().Line);
            Assert.Equal((CommandId.Model, 1, "TD-01P"), (response.CommandNumber, response.Id, response.DataString));
        }

        [Fact]
        public void BaudRate_IsSentAsItsParameterDigit_AndUsedFromTheNextExchange()
        {
            // 57600 is refused. 230400 goes out as command 9201 with data "2", and the host port
            // itself is switched afterwards. SetIntValue pads 42 to six digits.
            Assert.Throws<ArgumentException>(() => this.executer.BaudRate = 57600);
            this.executer.BaudRate = 230400;
            this.executer.SetIntValue(CommandId.KeyLock, 42);

            Assert.Equal(new[] { "9201:2", "5204:000042" }, this.device.Requests.Select(r => $"{(int)r.Command}:{r.Data}"));
            Assert.Equal(230400, this.host.BaudRate);
        }

        [Theory]
        [InlineData("nak", 2, null)]
        [InlineData("checksum", 3, typeof(TdCommandResponseException))]
        [InlineData("command", 1, typeof(TdCommandException))]
        [InlineData("silent", 3, typeof(TdCommandTimeoutException))]
        public void FaultyReplies_AreRetriedOnlyWhenTheReplyItselfIsBad(string fault, int requests, Type inner)
        {
            var good = TdDeviceSimulator.Frame(TdDeviceSimulator.Ack, 1, 7001, "X");
            for (var i = 0; i < 3; i++)
            {
                // nak queues a single NAK and then stops, so the retry gets the default ACK with
                // empty data: 2 requests. checksum flips the last hex digit on all three attempts:
                // 3 requests. command answers 7001 with 7002 and is not retried: 1 request. silent
                // queues nulls, so the device writes nothing three times.
                this.device.RawReplies.Enqueue(
                    fault == "nak" ? TdDeviceSimulator.Frame(TdDeviceSimulator.Nak, 1, 7001, "") :
                    fault == "checksum" ? good.Substring(0, good.Length - 1) + (good.EndsWith("0") ? "1" : "0") :
                    fault == "command" ? TdDeviceSimulator.Frame(TdDeviceSimulator.Ack, 1, 7002, "X") :
                    null);
                if (fault == "nak") break;
            }

            // No expected inner exception means the exchange must succeed after the retry.
            if (inner == null)
            {
                Assert.Equal("", this.executer.Execute(CommandId.Model).DataString);
            }
            else
            {
                var ex = Assert.Throws<TdCommandException>(() => this.executer.Execute(CommandId.Model));
                Assert.IsType(inner, ex.InnerException);
            }
            Assert.Equal(requests, this.device.Requests.Count);
        }

        [Fact]
        public void MemoryDownload_AsGetAllMemoDatas_ReturnsTheFilesWholeInOrder()
        {
            // 2500 bytes is not a whole number of 1024-byte blocks, while 1024 is exactly one.
            // Equal contents prove that sizes come back exact rather than rounded up to whole
            // blocks.
            var files = new[]
            {
                new KeyValuePair<string, byte[]>("FG-500_1234_IndicatorValue.csv", Bytes(10, 1)),
                new KeyValuePair<string, byte[]>("FG-500_1234_Graph-00001.csv", Bytes(2500, 2)),
                new KeyValuePair<string, byte[]>("FG-500_1234_Graph-00002.csv", Bytes(1024, 3)),
            };
            this.device.Downloads[CommandId.GetAllMemo] = files;

            // TdDevice.GetAllMemoDatas: the command, then the YModem batch.
            this.executer.Execute(CommandId.GetAllMemo);
            var received = this.executer.RecieveFileToStream(CancellationToken.None, null);

            Assert.Equal(files.Select(f => f.Key), received.Select(r => r.Property.Name));
            Assert.Equal(files.Select(f => f.Value), received.Select(r => ((MemoryStream)r.Stream).ToArray()));
            // Null means the device thread caught no exception while serving the batch.
            Assert.Null(this.device.Error);
        }

        [Fact]
        public void SendFile_ArrivesWhole_CompressedWithRawDeflateWhenAsked()
        {
            // Every ACK to CpldBinaryDownload is followed by the simulator receiving a YModem
            // batch. Both uploads below rely on this.
            this.device.Uploads.Add(CommandId.CpldBinaryDownload);
            var plain = Bytes(1500, 4);
            var firmware = Bytes(3000, 5);

            this.executer.Execute(CommandId.CpldBinaryDownload, "0");
            this.executer.SendFile(plain, "IEA.tbf", false);
            this.executer.Execute(CommandId.CpldBinaryDownload, "1");
            // Only the file name arrives, without the folder part. The compressed flag yields raw
            // deflate, which a DeflateStream with no zlib header can inflate.
            this.executer.SendFile(firmware, @"dir/Firm.tbf", true);
            this.device.Dispose(); // waits until the device has stored the last batch

            Assert.Equal(new[] { "IEA.tbf", "Firm.tbf" }, this.device.Received.Select(f => f.Key));
            Assert.Equal(plain, this.device.Received[0].Value);
            var inflated = new MemoryStream();
            using (var deflate = new DeflateStream(new MemoryStream(this.device.Received[1].Value), CompressionMode.Decompress))
                deflate.CopyTo(inflated);
            Assert.Equal(firmware, inflated.ToArray());
        }

        [Fact]
        public void OldUpdate_SendsHeaderWithSizeAndSum4_ThenDataThenExecute()
        {
            // 300 bytes of 0x11, so the expected sum is 300 * 0x11 = 5100.
            var data = Enumerable.Repeat((byte)0x11, 300).ToArray();
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, data);
                this.executer.OldUpdate(path, null);
            }
            finally { File.Delete(path); }

            Assert.Equal(new[] { CommandId.PanaHeaderRecieve, CommandId.PanaBinaryRecieve, CommandId.PanaExecuteUpdate }, this.device.Commands);
            var wire = this.device.Wire.ToArray();
            // The 64-byte header follows the 9901 request on the wire; + 8 is that request's
            // length including the carriage return. Size is read at 0x2C and the sum at 0x3C.
            var start = Encoding.ASCII.GetString(wire).IndexOf("#019901\r") + 8;
            var header = wire.Skip(start).Take(64).ToArray();
            Assert.Equal("TBF", Encoding.ASCII.GetString(header, 0, 3));
            Assert.Equal(300, BitConverter.ToInt32(header, 0x2C));
            Assert.Equal(300u * 0x11, BitConverter.ToUInt32(header, 0x3C));
        }
    }
}
