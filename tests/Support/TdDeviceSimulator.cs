// Test stand-in for the TD device on the far end of an InMemoryPort (the USB device is not rebuilt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PELBEVAN.IO.Ports;
using PELBEVAN.TD;

namespace Tests.Support
{
    /// <summary>
    /// Plays the TD device on the device end of an in-memory port: answers each
    /// "#&lt;id&gt;&lt;command&gt;&lt;data&gt;&lt;checksum&gt;\r" request with an ACK reply and records it; after the
    /// commands in <see cref="Downloads"/> it serves files by YModem, after those in <see cref="Uploads"/>
    /// it receives a YModem batch into <see cref="Received"/>.
    /// </summary>
    public sealed class TdDeviceSimulator : IDisposable
    {
        public const char Ack = '\x06', Nak = '\x15';
        private const byte Soh = 0x01, Stx = 0x02, Eot = 0x04, AckByte = 0x06, NakByte = 0x15, Can = 0x18, C = (byte)'C';
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(5);

        public sealed class Request
        {
            public string Line;
            public int Id;
            public CommandId4 Command;
            public string Data;
        }

        private readonly ISerialPort port;
        private readonly Thread thread;
        private readonly StringBuilder line = new StringBuilder();
        private volatile bool stopped;

        public TdDeviceSimulator(ISerialPort devicePort)
        {
            this.port = devicePort;
            this.port.ReadTimeout = 20;
            this.thread = new Thread(this.Run) { IsBackground = true, Name = "TD device" };
            this.thread.Start();
        }

        /// <summary>Requests in arrival order.</summary>
        public List<Request> Requests { get; } = new List<Request>();

        /// <summary>Data part of the ACK reply to a command and its data.</summary>
        public Func<CommandId4, string, string> Reply { get; set; } = (command, data) => "";

        /// <summary>Whole reply lines (without "\r") used, one per request, before <see cref="Reply"/>; null stays silent.</summary>
        public Queue<string> RawReplies { get; } = new Queue<string>();

        /// <summary>Files (name, content) sent by YModem after the ACK to the command.</summary>
        public Dictionary<CommandId4, IList<KeyValuePair<string, byte[]>>> Downloads { get; } = new Dictionary<CommandId4, IList<KeyValuePair<string, byte[]>>>();

        /// <summary>Commands after whose ACK a YModem batch is received.</summary>
        public HashSet<CommandId4> Uploads { get; } = new HashSet<CommandId4>();

        /// <summary>Files received by YModem, in order.</summary>
        public List<KeyValuePair<string, byte[]>> Received { get; } = new List<KeyValuePair<string, byte[]>>();

        /// <summary>Every byte the device has read, raw data included.</summary>
        public List<byte> Wire { get; } = new List<byte>();

        /// <summary>The last fault of the device side, if any.</summary>
        public Exception Error { get; private set; }

        public CommandId4[] Commands
        {
            get { lock (this.Requests) return this.Requests.Select(r => r.Command).ToArray(); }
        }

        /// <summary>A reply line: mark, two-digit id, four-digit command, data, two hex digits of the byte sum.</summary>
        public static string Frame(char mark, int id, int command, string data)
        {
            var body = id.ToString("D2") + command.ToString("D4") + data;
            var sum = Encoding.ASCII.GetBytes(body).Aggregate(0, (s, b) => s + b) & 0xFF;
            return mark + body + sum.ToString("X2");
        }

        public void Dispose()
        {
            this.stopped = true;
            this.thread.Join();
        }

        private void Run()
        {
            while (!this.stopped)
            {
                try
                {
                    var b = this.ReadByte();
                    if (b == '#') this.line.Clear();
                    if (b != '\r') { this.line.Append((char)b); continue; }
                    if (this.line.Length == 0 || this.line[0] != '#') continue;
                    this.Answer(this.line.ToString());
                    this.line.Clear();
                }
                catch (SerialReadTimeoutException) { }
                catch (Exception ex) { this.Error = ex; }
            }
        }

        private void Answer(string text)
        {
            var request = new Request { Line = text, Id = int.Parse(text.Substring(1, 2)), Command = (CommandId4)ushort.Parse(text.Substring(3, 4)) };
            var rest = text.Substring(7);
            var hasSum = rest.Length >= 2 && Frame(Ack, request.Id, (int)request.Command, rest.Substring(0, rest.Length - 2)) == Ack + text.Substring(1);
            request.Data = hasSum ? rest.Substring(0, rest.Length - 2) : rest;
            lock (this.Requests) this.Requests.Add(request);

            string raw = null;
            var scripted = false;
            lock (this.RawReplies)
            {
                if (this.RawReplies.Count > 0) { raw = this.RawReplies.Dequeue(); scripted = true; }
            }
            if (scripted)
            {
                if (raw != null) this.Write(raw + "\r");
                return;
            }

            this.Write(Frame(Ack, request.Id, (int)request.Command, this.Reply(request.Command, request.Data)) + "\r");
            if (this.Downloads.TryGetValue(request.Command, out var files)) this.SendBatch(files);
            if (this.Uploads.Contains(request.Command)) this.ReceiveBatch();
        }

        private int ReadByte()
        {
            var b = this.port.ReadByte();
            lock (this.Wire) this.Wire.Add((byte)b);
            return b;
        }

        private void Write(string text) => this.port.Write(Encoding.ASCII.GetBytes(text));

        private void Write(byte b) => this.port.Write(b);

        #region YModem

        private byte ReadControl()
        {
            var deadline = DateTime.UtcNow + Patience;
            while (true)
            {
                try { return (byte)this.ReadByte(); }
                catch (SerialReadTimeoutException)
                {
                    if (this.stopped || DateTime.UtcNow > deadline) throw new TimeoutException("YModem: no answer");
                }
            }
        }

        private void WaitFor(byte control)
        {
            while (this.ReadControl() != control) { }
        }

        private void Expect(byte control)
        {
            var got = this.ReadControl();
            if (got == Can) throw new OperationCanceledException("YModem: CAN");
            if (got != control) throw new InvalidDataException($"YModem: 0x{got:X2} instead of 0x{control:X2}");
        }

        private static ushort Crc16(byte[] data, int offset, int count)
        {
            int crc = 0;
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= data[i] << 8;
                for (var bit = 0; bit < 8; bit++) crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1;
            }
            return (ushort)crc;
        }

        private void SendBlock(int number, byte[] data)
        {
            var block = new byte[data.Length + 5];
            block[0] = data.Length == 128 ? Soh : Stx;
            block[1] = (byte)number;
            block[2] = (byte)~number;
            data.CopyTo(block, 3);
            var crc = Crc16(data, 0, data.Length);
            block[block.Length - 2] = (byte)(crc >> 8);
            block[block.Length - 1] = (byte)crc;
            this.port.Write(block);
            this.Expect(AckByte);
        }

        private void SendBatch(IEnumerable<KeyValuePair<string, byte[]>> files)
        {
            foreach (var file in files)
            {
                var header = new byte[128];
                Encoding.UTF8.GetBytes(file.Key + "\0" + file.Value.Length).CopyTo(header, 0);
                this.WaitFor(C);
                this.SendBlock(0, header);
                this.WaitFor(C);
                for (int offset = 0, number = 1; offset < file.Value.Length; offset += 1024, number++)
                {
                    var data = Enumerable.Repeat((byte)0x1A, 1024).ToArray();
                    Array.Copy(file.Value, offset, data, 0, Math.Min(1024, file.Value.Length - offset));
                    this.SendBlock(number, data);
                }
                this.Write(Eot);
                this.Expect(NakByte);
                this.Write(Eot);
                this.Expect(AckByte);
            }
            this.WaitFor(C);
            this.SendBlock(0, new byte[128]);
        }

        /// <summary>Reads one block after its first byte; null when the block is damaged.</summary>
        private byte[] ReadBlock(byte first, out int number)
        {
            var length = first == Soh ? 128 : 1024;
            var block = new byte[length + 4];
            for (var i = 0; i < block.Length; i++) block[i] = this.ReadControl();
            number = block[0];
            var ok = block[0] == (byte)~block[1] && (block[length + 2] << 8 | block[length + 3]) == Crc16(block, 2, length);
            return ok ? block.Skip(2).Take(length).ToArray() : null;
        }

        private void ReceiveBatch()
        {
            while (true)
            {
                this.Write(C);
                byte first;
                while ((first = this.ReadControl()) != Soh && first != Stx) { }
                var header = this.ReadBlock(first, out _);
                if (header == null) { this.Write(NakByte); continue; }
                var fields = Encoding.UTF8.GetString(header).Split('\0');
                this.Write(AckByte);
                if (fields[0].Length == 0) return;
                var size = int.Parse(fields[1].Split(' ')[0]);

                this.Write(C);
                var content = new MemoryStream();
                var expected = 1;
                while ((first = this.ReadControl()) != Eot)
                {
                    if (first != Soh && first != Stx) continue;
                    var data = this.ReadBlock(first, out var number);
                    if (data == null) { this.Write(NakByte); continue; }
                    if (number == (byte)expected) { content.Write(data, 0, data.Length); expected++; }
                    this.Write(AckByte);
                }
                this.Write(NakByte);
                this.Expect(Eot);
                this.Write(AckByte);
                lock (this.Received) this.Received.Add(new KeyValuePair<string, byte[]>(fields[0], content.ToArray().Take(size).ToArray()));
            }
        }

        #endregion
    }
}
