/*
 * Receives one or more files over a serial link using the YModem batch protocol, writing them
 * either into files under a folder or into memory streams. Both kinds of Start hand DoWork two
 * callbacks: one builds a YModemData for each header received, and the other finishes its stream
 * once the file body is read. _DoWork loops once per file: it requests the header with 'C', parses
 * name and size, then requests data. RecieveFileToStream then reads blocks through RecieveBlock
 * until a double EOT arrives. An empty header name ends the batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Text;

using PELBEVAN.Security;
using PELBEVAN.Utilities;

using System.Diagnostics;
using PELBEVAN.Utilities.MathHelper;

namespace PELBEVAN.IO.Ports
{
    public class YModemReciever : YModemBase
    {
        public YModemReciever(ISerialPort iSerialWriterReader, IProgress<XModemProgressInfo> iProgress = null) : base(iSerialWriterReader, iProgress) { }

        public void Start(string filePathBase)
        {
            this.Start(filePathBase, CancellationToken.None);
        }

        /// <summary>
        /// Each received name is resolved under filePathBase. The disposer closes the file once its
        /// body is written, even when reading fails.
        /// </summary>
        public void Start(string filePathBase, CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
            this.DoWork(
                (dataInfo) =>
                {
                    var filePath = this.GetFilePathInBase(filePathBase, dataInfo.Name);
                    return new YModemData(this.CreateFileStream(filePath), dataInfo);
                },
                (data) =>
                {
                    this.DisposeFileStream(data.Stream);
                });
        }

        /// <summary>
        /// Resolves a received name to a full path inside the base folder. A trailing separator is
        /// added so the prefix test cannot match a sibling folder: base /data/in/ rejects
        /// /data/inbox/x. A name that resolves outside the base, such as ../x, or to the base
        /// itself, as an empty name would, makes it send CAN and throw IOException. The prefix test
        /// ignores case.
        /// </summary>
        private string GetFilePathInBase(string filePathBase, string fileName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(filePathBase) ? "." : filePathBase);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            var filePath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || filePath.Length == basePath.Length)
            {
                this.Send(Control.CAN);
                throw new IOException("The received file name points outside the destination folder.");
            }
            return filePath;
        }

        /// <summary>
        /// Deletes any existing file first so that CreateNew succeeds; the stream is opened
        /// write-only.
        /// </summary>
        private Stream CreateFileStream(string filePath, int? fileSize = null)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                Trace.WriteLine("file deleted.");
            }
            return new FileStream(filePath, FileMode.CreateNew, FileAccess.Write);
        }

        private void DisposeFileStream(Stream stream)
        {
            stream.Dispose();
        }

        public IReadOnlyList<YModemData> Start()
        {
            return this.Start(CancellationToken.None);
        }

        /// <summary>
        /// Collects each file into a MemoryStream. The disposer rewinds each stream to position 0
        /// and keeps it open in the list, so callers can read it from the start.
        /// </summary>
        public IReadOnlyList<YModemData> Start(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
            var streamList = new List<YModemData>();
            this.DoWork(
                (dataInfo) =>
                {
                    return new YModemData(new MemoryStream(), dataInfo);
                },
                (data) =>
                {
                    ((MemoryStream)data.Stream).Seek(0, SeekOrigin.Begin);
                    streamList.Add(data);
                });
            return streamList;
        }

        /// <summary>
        /// Maps a block's start byte to its data length: SOH gives 128 and STX gives 1024. Any
        /// other value throws NotSupportedException.
        /// </summary>
        private int GetBLockLengthFromControl(Control control)
        {
            switch (control)
            {
                case Control.SOH:
                    return YModemBase.SmallBlockDataSize;
                case Control.STX:
                    return YModemBase.LargeBlockDataSize;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reads one block and reports the outcome through its return value and out parameters. On
        /// EOT it returns true with null data. On a good block it returns true with the data and
        /// block number. On anything else it returns false, including a timeout, which
        /// RecieveControl reports as NAK. A CAN is acknowledged and then raised as
        /// XModemCanceledException.
        /// </summary>
        public bool RecieveBlock(out byte[] blockData, out int blockNumber)
        {
            blockData = null;
            blockNumber = -1;

            var data = this.RecieveControl();
            if (data == Control.EOT)
            {
                Trace.WriteLine("Recieve:EOT");
                return true;
            }

            if (data == Control.CAN)
            {
                this.Send(Control.ACK);
                throw new XModemCanceledException();
            }

            if (data != Control.SOH && data != Control.STX) return false;

            var blockLength = this.GetBLockLengthFromControl(data);
            // After the start byte, the packet holds the block number, its complement, the data
            // and a two-byte CRC: 132 bytes for SOH and 1028 for STX.
            var packetLength = blockLength + 4;
            var packet = RecieveBytes(packetLength);
            if (packet.Length != packetLength) return false;
            // The second byte must be the bitwise complement of the first, for example 0x01 paired
            // with 0xFE.
            if (packet[0] != (byte)~packet[1]) return false;
            var crcOffset = packet.Length - 2;

            // The CRC arrives high byte first and covers only the data bytes, starting at offset
            // 2.
            if ((packet[crcOffset] << 8 | packet[crcOffset + 1]) != XModemCrc.Get(packet, 2, blockLength)) return false;

            blockData = new byte[blockLength];
            blockNumber = packet[0];
            Array.Copy(packet, 2, blockData, 0, blockLength);
            return true;
        }

        private void RecieveFile(string filePath, int? fileSize = null)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                Trace.WriteLine("file deleted.");
            }
            using (var fs = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write))
            {
                this.RecieveFileToStream(fs, fileSize);
            }
        }

        /// <summary>
        /// Reads data blocks into the stream until the sender's end of file. With a known size, the
        /// total block count for progress is the size divided by 1024, rounded up; for example,
        /// 1500 bytes gives 2.
        /// </summary>
        private void RecieveFileToStream(Stream stream, int? fileSize = null)
        {
            if (fileSize.HasValue)
            {
                this.progressInfo.TotalBlockCount = MathExtentions.DivCeil(fileSize.Value, YModemBase.LargeBlockDataSize);
            }

            // The writer leaves the stream open, so the caller's disposer or result list still
            // owns it.
            using (var bw = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                var loopCount = 0;
                // Set after a first EOT. A file ends with EOT, NAK, EOT, ACK, so the first EOT is
                // answered with NAK and only a second consecutive EOT is accepted.
                var startWithZero = false;
                while (true)
                {
                    Trace.WriteLine($"LoopCount={loopCount++}");
                    this.CheckCancel();
                    var result = this.RecieveBlock(out var blockData, out var blockNumber);
                    if (!result)
                    {
                        // On a bad or missing block it waits, drops whatever is left in the input
                        // buffer so the next read starts on a fresh block, asks for a resend, and
                        // forgets any earlier EOT.
                        Thread.Sleep(YModemWait);
                        this.iSerialWriterReader.DiscardInBuffer();
                        this.Send(Control.NAK);
                        startWithZero = false;
                        continue;
                    }

                    if (blockData is null)
                    {
                        if (!startWithZero)
                        {
                            this.Send(Control.NAK);
                            startWithZero = true;
                            continue;
                        }
                        else
                        {
                            // Blocks are padded to full length, so the stream is cut back to the
                            // header's size: 1500 bytes arrive as 2048 and are trimmed to 1500.
                            if (fileSize.HasValue)
                                bw.BaseStream.SetLength(fileSize.Value);
                            this.Send(Control.ACK);
                            break;
                        }
                    }

                    startWithZero = false;
                    // A repeat of the last accepted block means the sender missed our ACK, so it
                    // is acknowledged again without being written. blockCount is the next expected
                    // number; after the header and first data block (blockCount 2), block 1 counts
                    // as a repeat.
                    if (blockNumber == this.PreviousBlockNumber)
                    {
                        Trace.WriteLine("Ymodem_RecieveFile: Same block number");
                        this.Send(Control.ACK);
                        continue;
                    }
                    else if (blockNumber != this.PositiveBlockNumber)
                    {
                        // Any other number is out of order, so the transfer is cancelled with CAN
                        // and a sequence error is thrown.
                        Trace.WriteLine("Ymodem_RecieveFile: SequenceError");
                        this.Send(Control.CAN);
                        throw new XModemSequnceErrorException();
                    }

                    Trace.WriteLine("Ymodem_RecieveFile: ReadBlock : Normal completed");
                    bw.Write(blockData);
                    // Block numbers are compared as bytes, so after 255 the expected number wraps
                    // to 0.
                    this.blockCount++;
                    this.Send(Control.ACK);
                    // blockCount also counts the header, so the number of data blocks received is
                    // blockCount minus one.
                    this.progressInfo.CurrentBlockCount = this.blockCount - 1;
                    this.ReportProgress();
                    continue;
                }
            }
            if (fileSize.HasValue)
                stream.SetLength(fileSize.Value);
        }
        /// <summary>
        /// Loops once per file in the batch. blockCount is reset to 0 on each pass, so each header
        /// must carry block number 0.
        /// </summary>
        private void _DoWork(Func<YModemDataInfo, YModemData> fileCreater, Action<YModemData> fileDisposer)
        {
            this.iSerialWriterReader.DiscardInBuffer();
            var startTime = DateTime.Now;
            var index = 0;
            while (true)
            {
                this.blockCount = 0;

                // 'C' asks the sender for a CRC-checked transfer. Sending it at the top of the
                // loop also restarts the header exchange after any failed attempt.
                this.Send(Control.C);
                var result = this.RecieveBlock(out var blockData, out var blockNumber);
                if (!result)
                {
                    Thread.Sleep(YModemWait);
                    this.iSerialWriterReader.DiscardInBuffer();
                    continue;
                }

                // A header must be block 0. Otherwise CAN is sent; a block carrying data then
                // raises a sequence error, while EOT falls through to end the batch.
                if (blockNumber != 0)
                {
                    this.Send(Control.CAN);
                    if (blockData != null) throw new XModemSequnceErrorException();
                }
                if (blockData is null)
                {
                    this.Send(Control.ACK);
                    break;
                }
                // The header holds the name, a NUL, then the size in decimal, padded with zeros.
                // Splitting on space and NUL turns "a.bin\01500\0..." into name "a.bin" and size
                // field "1500".
                var headerFields = Encoding.UTF8.GetString(blockData).Split(new char[] { ' ', '\0' });

                var fileName = headerFields[0];
                // An empty name, as in the all-zero header the sender uses to close a batch, ends
                // the loop.
                if (string.IsNullOrEmpty(fileName))
                {
                    this.Send(Control.ACK);
                    break;
                }

                // A missing or empty size field leaves the size unknown; a non-numeric one makes
                // int.Parse throw FormatException.
                int? fileSize = (2 > headerFields.Length || headerFields[1].Length == 0)
                		? default(int?) : int.Parse(headerFields[1]);

                // Acknowledges the header, expects block 1 next, and sends 'C' again to start the
                // data blocks.
                this.Send(Control.ACK);
                this.blockCount++;
                this.Send(Control.C);

                var dataInfo = new YModemDataInfo { Name = fileName, Size = fileSize };

                var data = fileCreater(dataInfo);
                try
                {
                    this.RecieveFileToStream(data.Stream, data.Property.Size);
                }
                finally
                {
                    fileDisposer(data);
                }
                Trace.WriteLine($"YModemRecieve:FileEnd({++index}):{(DateTime.Now - startTime).TotalMilliseconds:g0}[msec]");
                startTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Raises the read timeout to 30 seconds for the whole receive and restores the caller's
        /// value afterwards, even when the transfer throws.
        /// </summary>
        private void DoWork(Func<YModemDataInfo, YModemData> fileCreater, Action<YModemData> fileDisposer)
        {
            var oldReadTimeout = this.iSerialWriterReader.ReadTimeout;
            this.iSerialWriterReader.ReadTimeout = 30000;
            Trace.WriteLine($"YModem.Reciever:Start");
            try
            {
                this._DoWork(fileCreater, fileDisposer);
            }
            finally
            {
                this.iSerialWriterReader.ReadTimeout = oldReadTimeout;
            }
            Trace.WriteLine($"YModem.Reciever:Done");
        }

        /// <summary>
        /// Pause taken after a failed block or header, before the input buffer is discarded.
        /// </summary>
        private static readonly TimeSpan YModemWait = TimeSpan.FromMilliseconds(250);
    }
}
