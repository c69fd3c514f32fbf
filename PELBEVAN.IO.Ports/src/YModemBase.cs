/*
 * Holds what the YModem sender and receiver share: the serial port, the running block counter,
 * progress reporting and cancellation. Every byte sent or read goes through the Send and Recieve
 * helpers, which also trace it. Subclasses set cancellationToken before a transfer and bump
 * blockCount as blocks go through. The block number properties derive the wire numbers from
 * blockCount.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

using PELBEVAN.Security;
using PELBEVAN.Utilities;

namespace PELBEVAN.IO.Ports
{
    public abstract class YModemBase
    {
        protected CancellationToken cancellationToken;
        protected IProgress<XModemProgressInfo> iProgress;

        public const int SmallBlockDataSize = 128;
        public const int LargeBlockDataSize = 1024;
        public const int HeaderSize = 128;
        public const int BlockSize = 1024;

        protected ISerialPort iSerialWriterReader;

        /// <summary>
        /// Next block number to send or expect; the header is 0 and data blocks follow from 1.
        /// </summary>
        internal int blockCount;
        protected XModemProgressInfo progressInfo = new XModemProgressInfo();

        protected YModemBase(ISerialPort iSerialWriterReader, IProgress<XModemProgressInfo> iProgress)
        {
            this.iSerialWriterReader = iSerialWriterReader;
            this.iProgress = iProgress;
        }

        internal void Send(Control data)
        {
            Trace.WriteLine($"YModem:SendControl:{data}");
            this.iSerialWriterReader.Write((byte)data);
        }

        internal void Send(byte data)
        {
            Trace.WriteLine($"YModem:SendByte:0x{data:X2}");
            this.iSerialWriterReader.Write(data);
        }

        internal void Send(byte[] data)
        {
            Trace.WriteLine($"YModem:SendBytes:Length={data.Length}\n{DebugUtility.Dump(data,"\n",16)}");
            this.iSerialWriterReader.Write(data);
        }

        /// <summary>
        /// Reads one control byte. A read timeout is returned as NAK, so callers treat silence the
        /// same as a rejected block.
        /// </summary>
        internal Control RecieveControl()
        {
            try
            {
                var data = (Control)(byte)(this.iSerialWriterReader.ReadByte());
                Trace.WriteLine($"YModem:RecieveControl:{data}");
                return data;
            }
            catch (SerialReadTimeoutException)
            {
                Trace.WriteLine($"YModem:RecieveControl:Timeout");
                return Control.NAK;
            }
        }

        internal byte RecieveByte()
        {
            var data = (byte)this.iSerialWriterReader.ReadByte();
            Trace.WriteLine($"YModem:RecieveByte:0x{data:X2}");
            return data;
        }

        /// <summary>
        /// Keeps reading until exactly bytesCount bytes have arrived, appending each partial read
        /// to what came before.
        /// </summary>
        internal byte[] RecieveBytes(int bytesCount)
        {
            var result = this.iSerialWriterReader.ReadBytes(bytesCount);
            while(result.Length < bytesCount)
            {
                var restDataCount = bytesCount - result.Length;
                var data = this.iSerialWriterReader.ReadBytes(restDataCount);
                result = Enumerable.ToArray(Enumerable.Concat(result, data));
            }
            Trace.WriteLine($"YModem:RecieveBytes:Length={result.Length}\n{DebugUtility.Dump(result,"\n",144)}");
            return result;
        }

        internal void Send(string data)
        {
            Trace.WriteLine($"YModem:SendString:{data}");
            // Strings go out as UTF-8 bytes.
            var bytes = Encoding.UTF8.GetBytes(data);
            this.Send(bytes);
        }

        /// <summary>
        /// All three numbers are blockCount truncated to a byte, so they wrap: blockCount 0 gives a
        /// previous number of 255, and blockCount 256 gives 0. The negative number is the bitwise
        /// complement; for example, 1 gives 0xFE.
        /// </summary>
        public byte PreviousBlockNumber { get { return (byte)(this.blockCount - 1); } }
        public byte PositiveBlockNumber { get { return (byte)(this.blockCount); } }
        public byte NegativeBlockNumber { get { return (byte)~this.PositiveBlockNumber; } }

        internal enum Control : byte
        {
            C = (byte)'C',
            G = (byte)'G',
            SOH = 0x01,
            STX = 0x02,
            EOT = 0x04,
            ACK = 0x06,
            NAK = 0x15,
            CAN = 0x18
        }

        /// <summary>
        /// The values match the Control bytes, so a received reply can be cast straight to a
        /// result.
        /// </summary>
        public enum TransferResult
        {
            Ack = 0x06,
            Nak = 0x15,
            Can = 0x18,
            TimeOut = -1
        }

        /// <summary>
        /// Does nothing when no progress sink was given.
        /// </summary>
        protected void ReportProgress()
        {
            if (iProgress is null) return;
            this.iProgress.Report(this.progressInfo);
        }

        /// <summary>
        /// When a real token is cancelled, sends CAN to the other side before throwing
        /// OperationCanceledException. CancellationToken.None is never checked.
        /// </summary>
        protected void CheckCancel()
        {
            if (this.cancellationToken != CancellationToken.None)
            {
                if (this.cancellationToken.IsCancellationRequested)
                {
                    this.Send(Control.CAN);
                    throw new OperationCanceledException(this.cancellationToken);
                }
            }
        }
    }
}
