/*
 * Sends one or more files, or a single stream, to a YModem receiver. For each file, SendStream
 * waits for the receiver's 'C' and sends a 128-byte header, block 0, holding name and size. It
 * then waits for 'C' again and sends the content as 1024-byte blocks numbered from 1. SendBlock
 * frames each block with CreateBlock and retries on NAK. Every file ends with the EOT, NAK, EOT,
 * ACK exchange, and after the last file an all-zero header tells the receiver the batch is over.
 * blockCount, shared with the base class, supplies each block's number.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Text;

using PELBEVAN.Security;
using PELBEVAN.Utilities;

using PELBEVAN.Utilities.MathHelper;

namespace PELBEVAN.IO.Ports
{
    public class YModemSender : YModemBase
    {
        /// <summary>
        /// Sends allowed per block before SendBlock gives up with XModemRetryOverException.
        /// </summary>
        private const int MaxTryCount = 10;

        public YModemSender(ISerialPort iSerialWriterReader, IProgress<XModemProgressInfo> iProgress = null) : base(iSerialWriterReader, iProgress) { }

        public void Start(string filePath)
        {
            this.Start(new[] { filePath }, CancellationToken.None);
        }
        public void Start(string filePath, CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
            this.DoWork(new[] { filePath });
        }
        public void Start(string[] filePaths)
        {
            this.Start(filePaths, CancellationToken.None);
        }
        public void Start(string[] filePaths, CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
            this.DoWork(filePaths);
        }
        public void Start(Stream stream, string fileName)
        {
            this.Start(stream, fileName, CancellationToken.None);
        }
        public void Start(Stream stream, string fileName, CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
            this.DoWork(stream, fileName);
        }

        /// <summary>
        /// Frames the data as start byte, block number, its complement, the data, and a big-endian
        /// CRC-16 of the data, so the array is 5 bytes longer than the data. Only an exact 128-byte
        /// payload gets SOH; every other length gets STX, which is why content blocks are padded to
        /// 1024.
        /// </summary>
        private byte[] CreateBlock(byte[] data)
        {
            var array = new byte[data.Length + 5];
            using (var ms = new MemoryStream(array))
            {
                using (var bw = new BinaryWriter(ms, Encoding.ASCII, true))
                {
                    if (data.Length == YModemBase.SmallBlockDataSize)
                    {
                        bw.Write((byte)Control.SOH);
                    }
                    else
                    {
                        bw.Write((byte)Control.STX);
                    }
                    bw.Write(this.PositiveBlockNumber);
                    bw.Write(this.NegativeBlockNumber);
                    bw.Write(data);
                    var crc = XModemCrc.Get(data);
                    bw.Write((byte)(crc >> 8));
                    bw.Write((byte)(crc));
                }
            }
            return array;
        }

        /// <summary>
        /// Sends a block, reads one reply, and resends while the reply is NAK; a timeout also reads
        /// as NAK. The attempt counter lets ten sends through and throws on the eleventh attempt.
        /// CAN throws XModemCanceledException. Any other byte, such as 'C', ends the loop and is
        /// returned cast to TransferResult.
        /// </summary>
        public TransferResult SendBlock(byte[] data)
        {
            var block = this.CreateBlock(data);
            TransferResult result;
            int tryCount = 0;
            do
            {
                if (tryCount++ == MaxTryCount) throw new XModemRetryOverException();
                this.CheckCancel();
                this.Send(block);
                var reply = this.RecieveControl();
                if (reply == Control.CAN)
                {
                    throw new XModemCanceledException();
                }
                result = (TransferResult)reply;
                Trace.WriteLine($"SendBlock() : Block={this.blockCount}, Length={block.Length}, Result={result}, TryCount={tryCount}");
            }
            while (result == TransferResult.Nak);
            return result;
        }

        /// <summary>
        /// Sends each file in order, then closes the batch once the receiver asks again with 'C'.
        /// </summary>
        private void DoWork(string[] filePaths)
        {
            Trace.WriteLine($"YModem.Sender:Start");
            foreach (var filePath in filePaths) 
            {
                this.SendFile(filePath);
            }
            this.WaitUntilTheReceiverIsReady();

            Trace.WriteLine($"YModem.Sender: Reciever is ready.(before finish)");
            this.SendDummyHeader();
            Trace.WriteLine($"YModem.Sender:Done");
        }

        /// <summary>
        /// Sets a 10-second read timeout. The stream length must fit in an int because the header
        /// and progress use int sizes.
        /// </summary>
        private void DoWork(Stream stream, string fileName)
        {
            this.iSerialWriterReader.ReadTimeout = 10000;
            Trace.WriteLine($"YModem.Sender:Start");
            if (Int32.MaxValue < stream.Length) throw new ArgumentOutOfRangeException();

            var header = this.CreateHeader(fileName, (int)stream.Length);
            this.SendStream(stream, header);
            this.WaitUntilTheReceiverIsReady();

            Trace.WriteLine($"YModem.Sender: Reciever is ready.(before finish)");
            this.SendDummyHeader();
            Trace.WriteLine($"YModem.Sender:Done");
        }

        /// <summary>
        /// Sends the all-zero 128-byte block 0 that ends the batch; the receiver reads its empty
        /// name and acknowledges it.
        /// </summary>
        private void SendDummyHeader()
        {
            this.blockCount = 0;
            byte[] dummyHeader = new byte[YModemBase.SmallBlockDataSize];
            TransferResult result;
            do
            {
                this.CheckCancel();
                result = this.SendBlock(dummyHeader);
            }
            while (result != TransferResult.Ack && result != TransferResult.Can);
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing path; the header carries the file's name and
        /// length.
        /// </summary>
        private void SendFile(string filePath)
        {
            if (!File.Exists(filePath)) throw new FileNotFoundException();
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var header = this.CreateHeader(new FileInfo(filePath));
                this.SendStream(fs, header);
            }
        }

        /// <summary>
        /// Sends one file. The header step repeats until it is acknowledged, resetting the block
        /// counter and rewinding the stream each time.
        /// </summary>
        private void SendStream(Stream stream, byte[] headerBlockData)
        {
            using (var br = new BinaryReader(stream, Encoding.ASCII, true))
            {
                Trace.WriteLine($"YModem.Sender: Sending file is Started.");
                this.progressInfo.TotalBlockCount = (int)MathExtentions.DivCeil(stream.Length, YModemBase.LargeBlockDataSize);
                int loopCount = 0;
                while (true)
                {
                    Trace.WriteLine($"LoopCount={loopCount++}");
                    this.CheckCancel();
                    this.blockCount = 0;
                    stream.Position = 0;
                    Trace.WriteLine($"YModem.Sender: Waiting for the ready of Reciever.");
                    this.WaitUntilTheReceiverIsReady();
                    Trace.WriteLine($"YModem.Sender: Reciever is ready.");
                    Trace.WriteLine($"YModem.Sender: Send header.");
                    if (this.SendBlock(headerBlockData) == TransferResult.Ack)
                    {
                        break;
                    }
                    Trace.WriteLine($"YModem.Sender: Response is not Ack.");
                }
                Trace.WriteLine($"YModem.Sender: Response is Ack.");
                // Data blocks are numbered from 1. The receiver follows its header ACK with
                // another 'C' before it wants data.
                this.blockCount++;
                Trace.WriteLine($"YModem.Sender: Waiting for the ready of Reciever.2");
                this.WaitUntilTheReceiverIsReady();
                Trace.WriteLine($"YModem.Sender: Reciever is ready.");

                this.ReportProgress();
                while (true)
                {
                    Thread.Sleep(10);
                    var sendData = br.ReadBytes(YModemBase.LargeBlockDataSize);
                    if (sendData.Length == 0) break;
                    // The last partial block is padded with zeros to 1024 bytes: a 1500-byte file
                    // sends 1024 bytes, then 476 data bytes and 548 zeros. The receiver trims the
                    // padding using the header size.
                    if (sendData.Length < YModemBase.LargeBlockDataSize)
                    {
                        Array.Resize(ref sendData, YModemBase.LargeBlockDataSize);
                    }
                    Trace.WriteLine($"YModem.Sender: Send block.");
                    // Only ACK is accepted here; any other reply that is not NAK stops the
                    // transfer with a sequence error.
                    if (this.SendBlock(sendData) != TransferResult.Ack) throw new XModemSequnceErrorException();
                    // Progress counts data blocks sent, so the last block sets it equal to
                    // TotalBlockCount and stamps the end time.
                    this.progressInfo.CurrentBlockCount = this.blockCount;
                    this.ReportProgress();
                    Trace.WriteLine($"YModem.Sender: Send block complete.");
                    this.blockCount++;
                }
                Trace.WriteLine($"YModem.Sender: Send EOT.");
                // End of file is signalled twice: the first EOT should draw a NAK and the second
                // an ACK. Other replies and timeouts are read and ignored until each expected
                // reply arrives.
                this.Send(Control.EOT);
                Control result;
                do
                {
                    result = this.RecieveControl();
                }
                while (result != Control.NAK);
                Trace.WriteLine($"YModem.Sender: Send EOT(2).");
                this.Send(Control.EOT);
                do
                {
                    result = this.RecieveControl();
                }
                while (result != Control.ACK);
                Trace.WriteLine($"YModem.Sender: Sending file is Completed.");
            }
        }

        /// <summary>
        /// The header data is the file name in UTF-8, a NUL, then the length as decimal digits; the
        /// rest of the 128 bytes stays zero. The fixed-size MemoryStream cannot grow, so a header
        /// longer than 128 bytes throws.
        /// </summary>
        private byte[] CreateHeader(FileInfo fileInfo)
        {
            var array = new byte[YModemBase.SmallBlockDataSize];
            using (var ms = new MemoryStream(array))
            {
                using (var bw = new BinaryWriter(ms, Encoding.ASCII, true))
                {
                    var fileName = Path.GetFileName(fileInfo.Name);
                    var fileNameBytes = Encoding.UTF8.GetBytes(fileName);
                    var fileSize = Encoding.UTF8.GetBytes(fileInfo.Length.ToString());
                    bw.Write(fileNameBytes);
                    bw.Write((byte)0);
                    bw.Write(fileSize);
                }
            }
            return array;
        }

        /// <summary>
        /// Same layout as the FileInfo overload, for a stream named by fileName with the given
        /// length.
        /// </summary>
        private byte[] CreateHeader(string filePath, int fileLength)
        {
            var array = new byte[YModemBase.SmallBlockDataSize];
            using (var ms = new MemoryStream(array))
            {
                using (var bw = new BinaryWriter(ms, Encoding.ASCII, true))
                {
                    var fileName = Path.GetFileName(filePath);
                    var fileNameBytes = Encoding.UTF8.GetBytes(fileName);
                    var fileSize = Encoding.UTF8.GetBytes(fileLength.ToString());
                    bw.Write(fileNameBytes);
                    bw.Write((byte)0);
                    bw.Write(fileSize);
                }
            }
            return array;
        }

        /// <summary>
        /// Reads control bytes until the receiver sends 'C', checking for cancellation before each
        /// read. A CAN throws XModemCanceledException; every other byte is skipped, including the
        /// NAK that a timeout yields.
        /// </summary>
        private void WaitUntilTheReceiverIsReady()
        {
            Control data = default(Control);
            do
            {
                try
                {
                    this.CheckCancel();
                    data = this.RecieveControl();
                }
                catch (SerialReadTimeoutException)
                {
                    Trace.WriteLine($"WaitUntilTheReceiverIsReady():Timeout");
                    continue;
                }
                if (data == Control.CAN) throw new XModemCanceledException();
            }
            while (data != Control.C);
            Trace.WriteLine($"Reciever is ready.");
        }
    }
}
