/*
 * Checks the YModem sender and receiver against each other over two connected in-memory ports, and
 * checks the receiver alone against scripted byte streams. AssertTransfer runs the sender on a
 * worker task and the receiver on the test thread, because each blocks waiting for the other. It
 * then compares the names and contents. A port subclass alters the first large data block to force
 * a resend. Temporary files live in a per-instance folder that Dispose removes.
 */
namespace Tests.Ports
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using PELBEVAN.IO.Ports;
    using PELBEVAN.Security;
    using Tests.Support;
    using Xunit;

    public class YModemTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(this.folder, true);

        private string MakeFile(string name, int size)
        {
            var path = Path.Combine(this.folder, name);
            // Each byte depends on its index and on the file size, so files differ, and a block
            // that is lost, repeated or out of order changes the content.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7 + size)).ToArray());
            return path;
        }

        private static void AssertTransfer(InMemoryPort senderEnd, InMemoryPort recieverEnd, params string[] paths)
        {
            // The sender's reads give up after 2000 ms instead of waiting forever.
            senderEnd.ReadTimeout = 2000;
            var sending = Task.Run(() => new YModemSender(senderEnd).Start(paths));
            var received = new YModemReciever(recieverEnd).Start();
            sending.Wait();
            // Received names carry no folder, so they are compared with the file names only.
            Assert.Equal(paths.Select(Path.GetFileName), received.Select(d => d.Property.Name));
            for (var i = 0; i < paths.Length; i++)
            {
                // Start without a folder yields MemoryStreams, which this cast relies on.
                Assert.Equal(File.ReadAllBytes(paths[i]), ((MemoryStream)received[i].Stream).ToArray());
            }
        }

        [Fact]
        public void BatchArrivesWholeWithNames()
        {
            var senderEnd = new InMemoryPort();
            // A non-ASCII name checks that names survive the transfer's encoding.
            AssertTransfer(senderEnd, new InMemoryPort(senderEnd), this.MakeFile("測定データ.csv", 3000), this.MakeFile("list.csv", 1000));
        }

        private class CorruptingPort : InMemoryPort
        {
            public int DataBlockWrites;

            public override void Write(byte[] data)
            {
                // A frame is 3 header bytes, the large data block and a 2-byte CRC. The counter
                // rises on every such write, but only the first one is altered.
                if (data.Length == 3 + YModemBase.LargeBlockDataSize + 2 && this.DataBlockWrites++ == 0)
                {
                    data = (byte[])data.Clone();
                    // The copy leaves the caller's buffer intact for the resend. Byte 100 lies
                    // inside the data, so the CRC no longer matches.
                    data[100] ^= 0xFF;
                }
                base.Write(data);
            }
        }

        [Fact]
        public void CorruptedBlockIsAnsweredWithNakAndResent()
        {
            var senderEnd = new CorruptingPort();
            AssertTransfer(senderEnd, new InMemoryPort(senderEnd), this.MakeFile("a.bin", 1500));
            // Three large-block writes were made: the altered first one, its resend after the NAK,
            // and one more.
            Assert.Equal(3, senderEnd.DataBlockWrites);
        }

        [Fact]
        public void SilentRecieverEndsInRetryOver()
        {
            var senderEnd = new InMemoryPort { ReadTimeout = 10 };
            var recieverEnd = new InMemoryPort(senderEnd);
            // A queued 'C' starts the sender. Nothing answers after that, so each wait for a reply
            // times out after 10 ms.
            recieverEnd.Write((byte)'C');
            Assert.Throws<XModemRetryOverException>(() => new YModemSender(senderEnd).Start(this.MakeFile("a.bin", 10)));
            // ReadBytes with int.MaxValue drains the queue. It holds ten small frames: the same
            // block sent ten times before XModemRetryOverException.
            Assert.Equal(10 * (3 + YModemBase.SmallBlockDataSize + 2), recieverEnd.ReadBytes(int.MaxValue).Length);
        }

        [Fact]
        public void CancellationSendsCan()
        {
            var senderEnd = new InMemoryPort();
            var recieverEnd = new InMemoryPort(senderEnd);
            // With an already-cancelled token, the sender throws OperationCanceledException after
            // writing CAN (0x18).
            Assert.Throws<OperationCanceledException>(() => new YModemSender(senderEnd).Start(this.MakeFile("a.bin", 10), new CancellationToken(true)));
            Assert.Equal(0x18, recieverEnd.ReadByte());
        }

        /// <summary>
        /// EOT, the byte that ends a file's data.
        /// </summary>
        private static readonly byte[] Eot = { 0x04 };

        /// <summary>
        /// Builds a frame: SOH (0x01) for a small block or STX (0x02) for a large one, then the
        /// block number and its complement, the text zero-padded to size, and the CRC with its high
        /// byte first.
        /// </summary>
        private static byte[] Block(byte number, string text, int size = YModemBase.SmallBlockDataSize)
        {
            var data = new byte[size];
            Encoding.UTF8.GetBytes(text).CopyTo(data, 0);
            var crc = XModemCrc.Get(data);
            return new[] { (byte)(size == YModemBase.SmallBlockDataSize ? 0x01 : 0x02), number, (byte)~number }
                .Concat(data).Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
        }

        /// <summary>The sender's side is written in one go once the reciever asks with 'C'.</summary>
        private static YModemReciever ScriptedReciever(params byte[][] script)
        {
            var senderEnd = new InMemoryPort();
            var recieverEnd = new InMemoryPort(senderEnd);
            // The task waits for the receiver's first byte, then queues the whole script at once.
            Task.Run(() => { senderEnd.ReadByte(); senderEnd.Write(script.SelectMany(x => x).ToArray()); });
            return new YModemReciever(recieverEnd);
        }

        [Fact]
        public void HeaderWithOnlyTheNameIsTaken()
        {
            // The script is a name-only header, one large data block, EOT twice, then an empty
            // block 0 that ends the batch. With no size given, the stream keeps the whole padded
            // block.
            var file = Assert.Single(ScriptedReciever(Block(0, "a.bin"), Block(1, "data", YModemBase.LargeBlockDataSize), Eot, Eot, Block(0, "")).Start());
            Assert.Equal(("a.bin", (int?)null, (long)YModemBase.LargeBlockDataSize), (file.Property.Name, file.Property.Size, file.Stream.Length));
        }

        [Fact]
        public void DataBlockInPlaceOfTheHeaderIsRefused()
        {
            // Block 1 arrives where block 0, the one carrying the file name, is due.
            Assert.Throws<XModemSequnceErrorException>(() => ScriptedReciever(Block(1, "a.bin 4"), Eot, Eot, Block(0, "")).Start());
        }

        [Fact]
        public void CanceledRecieveToFolderClosesTheFile()
        {
            // A header with size 2000, one data block, then CAN (0x18) in mid-file.
            var reciever = ScriptedReciever(Block(0, "a.bin 2000"), Block(1, "data", YModemBase.LargeBlockDataSize), new byte[] { 0x18 });
            Assert.Throws<XModemCanceledException>(() => reciever.Start(this.folder));
            // Opening with FileShare.None succeeds only if the receiver left no handle open on
            // a.bin.
            new FileStream(Path.Combine(this.folder, "a.bin"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void XModemCrcGivesCheckValue()
        {
            // 0x31C3 is the standard CRC-16/XMODEM check value of the ASCII string "123456789".
            Assert.Equal(0x31C3, XModemCrc.Get(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
