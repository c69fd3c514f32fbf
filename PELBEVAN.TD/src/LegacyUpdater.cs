/*
 * Sends a firmware image to the first USB Express device as three commands: header-receive with a
 * 64-byte header, binary-receive with the body, then execute-update. Each command is answered by
 * one reply line. Update reads a TBF file, strips its 64- or 128-byte header, and passes the body
 * to _Update, which builds a new header from the body and then opens the port. Progress first
 * reports the total block count, then a running block count that restarts at 1 for each send. The
 * Bcc flag is shared by every request and response.
 */
#region Using ディレクティブ

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PELBEVAN.IO.Ports;
using PELBEVAN.IO.Ports.UsbExpress;

#endregion

namespace PELBEVAN.TD
{
    public partial class LegacyUpdater
    {
        /// <summary>
        /// Passed to every request and response so both sides use the same BCC setting.
        /// </summary>
        public bool Bcc { get; set; } = true;

        /// <summary>
        /// With no device attached this throws before any file is read, since Update constructs the
        /// updater first.
        /// </summary>
        private LegacyUpdater()
        {
            var devices = UsbExpressCommunicator.EnumDevices();

            this.device = devices.FirstOrDefault();
            if (this.device == null)
            {
                throw new Exception("Device not found.");
            }
        }

        private readonly ISerialPort device;
        /// <summary>
        /// Set on each _Update call; while it is null, nothing is reported.
        /// </summary>
        private IProgress<int> progress;
        private int maxTimes;

        private const int OldHeaderLength = 64;
        private const int NewHeaderLength = 128;
        

        /// <summary>
        /// Lays out "TBF" at 0, the header length as one byte at 12, "TD01P" at 16, "0.00r00" at
        /// 32, the body length at 44 and the Sum4 value of the body at 60; all other bytes stay
        /// zero.
        /// </summary>
        private byte[] MakeUpdateHeader(byte[] data)
        {
            var sum = Sum4(data);

            // Always the 64-byte layout, even when the source file had a 128-byte header.
            var bytes = new byte[OldHeaderLength]; //64;

            using (var ms = new MemoryStream(bytes))
            using (var bw = new BinaryWriter(ms, Encoding.ASCII, true))
            {
                bw.Write(Encoding.ASCII.GetBytes("TBF"));

                bw.Seek(12, SeekOrigin.Begin);
                bw.Write((byte)OldHeaderLength);

                bw.Seek(16, SeekOrigin.Begin);
                bw.Write(Encoding.ASCII.GetBytes("TD01P"));

                bw.Seek(32, SeekOrigin.Begin);
                bw.Write(Encoding.ASCII.GetBytes("0.00r00"));

                bw.Seek(44, SeekOrigin.Begin);
                // BinaryWriter writes the int little-endian, e.g. a length of 10000 becomes bytes
                // 10 27 00 00.
                bw.Write(data.Length);

                bw.Seek(60, SeekOrigin.Begin);
                bw.Write(sum);
            }
            return bytes;
        }
        
        /// <summary>
        /// Sends a command line, waits 500 ms, streams the data in 4096-byte blocks, then blocks
        /// until the device sends its reply line.
        /// </summary>
        private TdCommandResponse SendBinaryData(CommandId commandCode, byte[] data)
        {
            // Discards stale bytes so the reply line read at the end belongs to this command.
            device.DiscardInBuffer();
            device.DiscardOutBuffer();

            // Command number 1 with empty data text, using the instance's Bcc setting.
            var commandRequest = new TdCommandRequest(1, commandCode, string.Empty, this.Bcc);
            device.WriteLine(commandRequest.RequestString);
            // Gives the device 500 ms to act on the command before the binary data follows, since
            // no acknowledgement is read in between.
            Thread.Sleep(500);

            int count = 0;
            using (var ms = new MemoryStream(data, false))
            using (var br = new BinaryReader(ms, Encoding.Default, false))
            {
                while (ms.Position != ms.Length)
                {
                    count++;
                    // ReadBytes returns fewer bytes at the end of the stream, e.g. 8193 bytes go
                    // out as 4096, 4096 and 1.
                    var writeData = br.ReadBytes(0x1000);
                    device.Write(writeData);

                    ReportProgress(count);
                }
            }

            // Blocks until a line arrives or ReadTimeout expires; that timeout is 10000 ms during
            // the header and body sends.
            return new TdCommandResponse(device.ReadLineBytes(), this.Bcc);
        }

        private void ReportProgress(int i)
        {
            if (progress != null)
            {
                progress.Report(i);
            }
        }

        private void _Update(byte[] bodyBytes, IProgress<int> iProgress)
        {
            // An empty body throws here, before the port is opened.
            if (bodyBytes == null || bodyBytes.Length == 0)
            {
                throw new InvalidDataException();
            }

            progress = iProgress;

            var headerBytes = MakeUpdateHeader(bodyBytes);

            // Rounded up to whole 4096-byte blocks, the unit counted by SendBinaryData, e.g. 8193
            // bytes gives 3.
            this.maxTimes = (bodyBytes.Length + 4096 - 1) / 4096;
            ReportProgress(maxTimes);

            this.device.Open();

            try
            {
                // Port settings are applied after Open.
                device.BaudRate = 115200;
                device.ReadTimeout = 10000;
                device.WriteTimeout = 10000;

                //////////////////////
                //Header

                var headerResponse = this.SendBinaryData(CommandId.PanaHeaderRecieve, headerBytes);

                Trace.WriteLine(headerResponse.CommandNumber.ToString() + headerResponse.DataString);
                // A one-second pause separates each step from the next command.
                Thread.Sleep(1000);

                //////////////////////
                //Body

                var bodyResponse = this.SendBinaryData(CommandId.PanaBinaryRecieve, bodyBytes);

                Trace.WriteLine(bodyResponse.CommandNumber.ToString() + bodyResponse.DataString);
                Thread.Sleep(1000);

                //////////////////////
                //End

                device.ReadTimeout = 900000;
                // The final command may run long, so the read timeout is raised to 900000 ms (15
                // minutes) just before it is sent.
                var commandRequestEnd = new TdCommandRequest(1, CommandId.PanaExecuteUpdate, string.Empty,this.Bcc);
                device.WriteLine(commandRequestEnd.RequestString);

                // Can wait up to the 15-minute timeout for the update result.
                var endResponse = new TdCommandResponse(device.ReadLineBytes(), this.Bcc);

                Trace.WriteLine(endResponse.CommandNumber.ToString() + endResponse.DataString);
            }
            finally
            {
                // Runs even when a send or read throws, so the port is not left open.
                device.Close();
            }
        }

        private void _Update(string filePath, IProgress<int> iProgress)
        {
            var fileBytes = File.ReadAllBytes(filePath);
            // Files shorter than four bytes throw IndexOutOfRangeException here.
            if (fileBytes[0] != (byte)'T' || fileBytes[1] != (byte)'B' || fileBytes[2] != (byte)'F')
            {
                throw new InvalidDataException();
            }

            // A '2' after the "TBF" marker selects the 128-byte header, otherwise 64; the body is
            // sent without the header.
            var headerLength = (fileBytes[3] == (byte)'2') ? NewHeaderLength : OldHeaderLength;

            // A file no longer than its header gives an empty body, which _Update rejects with
            // InvalidDataException.
            var bodyBytes = fileBytes.Skip(headerLength).ToArray();

            _Update(bodyBytes, iProgress);
        }


        /// <summary>
        /// The bcc argument is set on the new instance before _Update runs, so all three commands
        /// and their replies use it.
        /// </summary>
        public static void Update(string filePath, IProgress<int> iProgress, bool bcc)
        {
            new LegacyUpdater
            {
                Bcc = bcc
            }._Update(filePath, iProgress);
        }
    }
}
