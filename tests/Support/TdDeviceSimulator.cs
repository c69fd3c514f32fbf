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

        public sealed class Request
        {
            public string Line;
            public int Id;
            public CommandId Command;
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
        public Func<CommandId, string, string> Reply { get; set; } = (command, data) => "";

        /// <summary>Whole reply lines (without "\r") used, one per request, before <see cref="Reply"/>; null stays silent.</summary>
        public Queue<string> RawReplies { get; } = new Queue<string>();

        /// <summary>Files (name, content) sent by YModem after the ACK to the command.</summary>
        public Dictionary<CommandId, IList<KeyValuePair<string, byte[]>>> Downloads { get; } = new Dictionary<CommandId, IList<KeyValuePair<string, byte[]>>>();

        /// <summary>Commands after whose ACK a YModem batch is received.</summary>
        public HashSet<CommandId> Uploads { get; } = new HashSet<CommandId>();

        /// <summary>Files received by YModem, in order.</summary>
        public List<KeyValuePair<string, byte[]>> Received { get; } = new List<KeyValuePair<string, byte[]>>();

        /// <summary>Every byte the device has read, raw data included.</summary>
        public List<byte> Wire { get; } = new List<byte>();

        /// <summary>The last fault of the device side, if any.</summary>
        public Exception Error { get; private set; }

        public CommandId[] Commands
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
            var request = new Request { Line = text, Id = int.Parse(text.Substring(1, 2)), Command = (CommandId)ushort.Parse(text.Substring(3, 4)) };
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

        #region YModem (the project's own sender and receiver play the device's side)

        private void SendBatch(IEnumerable<KeyValuePair<string, byte[]>> files)
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                var paths = files.Select(f => Path.Combine(folder, f.Key)).ToArray();
                foreach (var file in files) File.WriteAllBytes(Path.Combine(folder, file.Key), file.Value);
                new YModemSender(this.port).Start(paths);
            }
            finally
            {
                this.port.ReadTimeout = 20;
                Directory.Delete(folder, true);
            }
        }

        private void ReceiveBatch()
        {
            var files = new YModemReciever(this.port).Start();
            lock (this.Received)
            {
                this.Received.AddRange(files.Select(f => new KeyValuePair<string, byte[]>(f.Property.Name, ((MemoryStream)f.Stream).ToArray())));
            }
        }

        #endregion
    }
}
