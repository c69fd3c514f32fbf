/*
 * Sends a firmware image to the first USB device found. Update creates an instance, whose
 * constructor picks the device, then the file overload of _Update checks the "TBF" mark, strips
 * the file's own header and passes the body to the byte overload. That overload builds a fresh
 * 64-byte header, opens the port, writes header then body in 4096-byte chunks and closes the port.
 * ReportProgress first gets the total chunk count, then a running chunk number that restarts at 1
 * for the body.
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
    public partial class AnotherLegacyUpdater
    {
        /// <summary>
        /// Runs before any file is read, so with no device attached Update throws here and the file
        /// is never touched.
        /// </summary>
        private AnotherLegacyUpdater()
        {
            var devices = UsbExpressCommunicator.EnumDevices();

            device = devices.FirstOrDefault();
            if (device == null)
            {
                throw new Exception("Device not found.");
            }
        }

        private readonly ISerialPort device;
        private IProgress<int> progress;
        private int maxTimes;

        private const int OldHeaderLength = 64;
        private const int NewHeaderLength = 128;


        /// <summary>
        /// Builds a 64-byte header: "TBF" at offset 0, the header length at 12, "TD01P" at 16,
        /// "0.00r00" at 32, the body length as a little-endian int at 44 and the Sum4 result at 60;
        /// bytes not written stay zero.
        /// </summary>
        private byte[] MakeUpdateHeader(byte[] data)
        {
            var sum = Sum4(data);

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
                bw.Write(data.Length);

                bw.Seek(60, SeekOrigin.Begin);
                bw.Write(sum);
            }
            return bytes;
        }

        private void SendBinaryData(byte[] data)
        {
            device.DiscardInBuffer();
            device.DiscardOutBuffer();

            int count = 0;
            using (var ms = new MemoryStream(data, false))
            using (var br = new BinaryReader(ms, Encoding.Default, false))
            {
                while (ms.Position != ms.Length)
                {
                    count++;
                    // The last chunk is shorter when the length is not a multiple of 4096; the
                    // loop ends once the stream position reaches its length.
                    var writeData = br.ReadBytes(0x1000);
                    device.Write(writeData);

                    ReportProgress(count);
                }
            }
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
            if (bodyBytes == null || bodyBytes.Length == 0)
            {
                throw new InvalidDataException();
            }

            progress = iProgress;

            var headerBytes = MakeUpdateHeader(bodyBytes);

            // Ceiling division: a 10000-byte body gives (10000 + 4095) / 4096 = 3 chunks of 4096,
            // 4096 and 1808 bytes; this total is reported once before any data is sent.
            maxTimes = (bodyBytes.Length + 4096 - 1) / 4096;
            ReportProgress(maxTimes);

            // Opened outside the try, so Close in the finally runs only once Open has succeeded.
            device.Open();

            try
            {
                device.BaudRate = 115200;
                device.ReadTimeout = 10000;
                device.WriteTimeout = 10000;

                //////////////////////
                //Header

                SendBinaryData(headerBytes);

                Trace.WriteLine("Send header");
                Thread.Sleep(3000);

                //////////////////////
                //Body

                SendBinaryData(bodyBytes);

                Trace.WriteLine("Send body");
            }
            finally
            {
                device.Close();
            }
        }

        private void _Update(string filePath, IProgress<int> iProgress)
        {
            var fileBytes = File.ReadAllBytes(filePath);
            if (fileBytes[0] != (byte)'T' || fileBytes[1] != (byte)'B' || fileBytes[2] != (byte)'F')
            {
                throw new InvalidDataException();
            }

            // A '2' as fourth byte marks a 128-byte header, anything else is taken as 64; if the
            // file is not longer than that, the body is empty and the byte overload throws
            // InvalidDataException.
            var headerLength = (fileBytes[3] == (byte)'2') ? NewHeaderLength : OldHeaderLength;

            var bodyBytes = fileBytes.Skip(headerLength).ToArray();

            _Update(bodyBytes, iProgress);
        }


        public static void Update(string filePath, IProgress<int> iProgress)
        {
            var updater = new AnotherLegacyUpdater();
            updater._Update(filePath, iProgress);
        }
    }
}
