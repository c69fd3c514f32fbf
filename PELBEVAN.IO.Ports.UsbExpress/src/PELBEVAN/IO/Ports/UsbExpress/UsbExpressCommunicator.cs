namespace PELBEVAN.IO.Ports.UsbExpress
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using SIUSBXP_DLL;

    /// <summary>
    /// <see cref="UsbExpressDevice"/> を <see cref="ISerialPort"/> として扱う
    /// </summary>
    /// <remarks>
    /// ライン設定は保持しておき，Open のたびにデバイスへ設定し直す．
    /// </remarks>
    public class UsbExpressCommunicator : ISerialPort
    {
        /// <summary>
        /// These defaults are kept here and pushed to the device on Open. While the device is
        /// closed, the setters only store the value.
        /// </summary>
        private int baudRate = 115200;
        private int dataBits = 8;
        private StopBits stopBits = StopBits.One;
        private Parity parity = Parity.None;

        /// <summary>
        /// 接続されているデバイスごとに 1 つ (列挙するまでデバイスには触れない)
        /// </summary>
        public static IEnumerable<UsbExpressCommunicator> EnumDevices()
        {
            // The device count is read once, when this is called. The Select is lazy, so each
            // enumeration of the result builds new communicator instances over the same device
            // numbers.
            return Enumerable.Range(0, UsbExpressDevice.GetNumDevices())
                .Select(number => new UsbExpressCommunicator(new UsbExpressDevice(number)));
        }

        public UsbExpressCommunicator(UsbExpressDevice device)
        {
            this.RawDevice = device;
        }

        public UsbExpressDevice RawDevice { get; private set; }

        public int BaudRate
        {
            get { return this.baudRate; }
            set
            {
                this.baudRate = value;
                // While the device is closed, the value is only stored here; Open sends it to the
                // device later.
                if (this.RawDevice.IsOpen) { this.RawDevice.SetBaudRate(value); }
            }
        }

        public int DataBits
        {
            get { return this.dataBits; }
            set { this.dataBits = value; this.ApplyLineControlIfOpen(); }
        }

        public StopBits StopBits
        {
            get { return this.stopBits; }
            set { this.stopBits = value; this.ApplyLineControlIfOpen(); }
        }

        public Parity Parity
        {
            get { return this.parity; }
            set { this.parity = value; this.ApplyLineControlIfOpen(); }
        }

        public string NewLine { get; set; } = "\r";

        public int ReadTimeout
        {
            get { return this.RawDevice.ReadTimeout; }
            set { this.RawDevice.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return this.RawDevice.WriteTimeout; }
            set { this.RawDevice.WriteTimeout = value; }
        }

        public void Open()
        {
            this.RawDevice.Open();
            // Baud rate and line control are sent again after every Open. Values set while the
            // device was closed exist only in these fields until this point.
            this.RawDevice.SetBaudRate(this.baudRate);
            this.ApplyLineControlIfOpen();
        }

        public void Close()
        {
            if (this.RawDevice.IsOpen) { this.RawDevice.Close(); }
        }

        private void ApplyLineControlIfOpen()
        {
            // Closed device: nothing is sent now, and the stored values are applied by the next
            // Open.
            if (!this.RawDevice.IsOpen) { return; }
            // The chip numbers stop bits 0 = 1, 1 = 1.5, 2 = 2; its parity numbers match Parity.
            int chipStopBits;
            switch (this.stopBits)
            {
                case StopBits.One: chipStopBits = 0; break;
                case StopBits.OnePointFive: chipStopBits = 1; break;
                case StopBits.Two: chipStopBits = 2; break;
                // StopBits.None, or any other value, has no chip code. Because this runs only
                // while open, a bad value set while closed throws at Open instead.
                default: throw new ArgumentOutOfRangeException(nameof(this.StopBits));
            }
            this.RawDevice.SetLineControl(chipStopBits, (int)this.parity, this.dataBits);
        }

        public void Write(byte data)
        {
            this.Write(new[] { data });
        }

        /// <summary>
        /// デバイスが受け付ける 4096 バイトずつに分けて送出する
        /// </summary>
        public void Write(byte[] data)
        {
            var offset = 0;
            while (offset < data.Length)
            {
                // Each pass slices from the current offset, so a partial write resends only the
                // bytes not yet accepted.
                var chunk = data.Skip(offset).Take(SIUSBXP.SI_MAX_WRITE_SIZE).ToArray();
                int sent;
                try
                {
                    sent = this.RawDevice.Write(chunk);
                }
                catch (UsbExpressDeviceException ex) when (ex.ErrorCode == SIUSBXP.SI_ERROR_CODE.WriteTimedOut)
                {
                    throw new TimeoutException(ex.Message, ex);
                }
                // If the device accepts zero bytes, this is treated as a timeout; otherwise the
                // offset would never advance and the loop would not end.
                if (sent == 0) { throw new TimeoutException(); }
                offset += sent;
            }
        }

        public void WriteLine(string text)
        {
            // Encoding.ASCII turns characters outside ASCII into '?'.
            this.Write(Encoding.ASCII.GetBytes(text + this.NewLine));
        }

        public int ReadByte()
        {
            // This throws SerialReadTimeoutException, which YModemBase.RecieveControl maps to NAK.
            // ReadLineBytes throws TimeoutException instead.
            if (!this.RawDevice.TryGetByte(out var data)) { throw new SerialReadTimeoutException(); }
            return data;
        }

        public byte[] ReadBytes(int count)
        {
            byte[] data;
            try
            {
                data = this.RawDevice.Read(count);
            }
            catch (UsbExpressDeviceException ex) when (ex.ErrorCode == SIUSBXP.SI_ERROR_CODE.ReadTimedOut)
            {
                throw new SerialReadTimeoutException();
            }
            // An empty read also counts as a timeout, so callers never receive a zero-length
            // array.
            if (data.Length == 0) { throw new SerialReadTimeoutException(); }
            return data;
        }

        public byte[] ReadLineBytes()
        {
            var terminator = Encoding.ASCII.GetBytes(this.NewLine);
            var line = new List<byte>();
            // Reads until the last terminator-length bytes equal NewLine. Example: with "\r\n",
            // the bytes 'O','K','\r','\n' stop after four reads and "OK" is returned. If NewLine
            // is empty, nothing is read and an empty array comes back.
            while (line.Count < terminator.Length || !line.Skip(line.Count - terminator.Length).SequenceEqual(terminator))
            {
                if (!this.RawDevice.TryGetByte(out var data)) { throw new TimeoutException(); }
                line.Add(data);
            }
            line.RemoveRange(line.Count - terminator.Length, terminator.Length);
            return line.ToArray();
        }

        public void DiscardInBuffer()
        {
            this.RawDevice.FlushBuffers(false, true);
        }

        public void DiscardOutBuffer()
        {
            this.RawDevice.FlushBuffers(true, false);
        }
    }
}
