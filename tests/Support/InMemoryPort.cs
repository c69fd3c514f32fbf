// Test stand-in for the wire: one end of a pair of connected in-memory serial ports.
namespace Tests.Support
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using PELBEVAN.IO.Ports;

    /// <summary>
    /// What one end writes, the other end reads. Reads block for ReadTimeout (-1 = forever) and
    /// then throw as a real port does: SerialReadTimeoutException from ReadByte/ReadBytes,
    /// TimeoutException from ReadLineBytes. Every write goes through Write(byte[]).
    /// </summary>
    public class InMemoryPort : ISerialPort
    {
        private readonly BlockingCollection<byte> incoming = new BlockingCollection<byte>();

        public InMemoryPort() { }

        /// <summary>Creates the other end of <paramref name="peer"/>.</summary>
        public InMemoryPort(InMemoryPort peer)
        {
            this.Peer = peer;
            peer.Peer = this;
        }

        public InMemoryPort Peer { get; private set; }

        public int BaudRate { get; set; } = 9600;
        public int DataBits { get; set; } = 8;
        public StopBits StopBits { get; set; } = StopBits.One;
        public Parity Parity { get; set; } = Parity.None;
        public string NewLine { get; set; } = "\n";
        public int ReadTimeout { get; set; } = -1;
        public int WriteTimeout { get; set; } = -1;

        public void Open() { }
        public void Close() { }

        public void Write(byte data) => this.Write(new[] { data });

        public virtual void Write(byte[] data)
        {
            foreach (var b in data) { this.Peer.incoming.Add(b); }
        }

        public void WriteLine(string text) => this.Write(Encoding.ASCII.GetBytes(text + this.NewLine));

        public int ReadByte()
        {
            if (!this.incoming.TryTake(out var b, this.ReadTimeout)) { throw new SerialReadTimeoutException(); }
            return b;
        }

        public byte[] ReadBytes(int count)
        {
            var result = new List<byte> { (byte)this.ReadByte() };
            while (result.Count < count && this.incoming.TryTake(out var b)) { result.Add(b); }
            return result.ToArray();
        }

        public byte[] ReadLineBytes()
        {
            var terminator = Encoding.ASCII.GetBytes(this.NewLine);
            var line = new List<byte>();
            while (line.Count < terminator.Length || !line.Skip(line.Count - terminator.Length).SequenceEqual(terminator))
            {
                if (!this.incoming.TryTake(out var b, this.ReadTimeout)) { throw new TimeoutException(); }
                line.Add(b);
            }
            return line.Take(line.Count - terminator.Length).ToArray();
        }

        public void DiscardInBuffer()
        {
            while (this.incoming.TryTake(out _)) { }
        }

        public void DiscardOutBuffer() { }
    }
}
