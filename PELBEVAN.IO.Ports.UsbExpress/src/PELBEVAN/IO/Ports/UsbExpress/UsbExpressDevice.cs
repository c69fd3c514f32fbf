namespace PELBEVAN.IO.Ports.UsbExpress
{
    using System;
    using System.Linq;
    using System.Text;
    using SIUSBXP_DLL;

    /// <summary>
    /// UsbExpressDevice
    /// </summary>
    public class UsbExpressDevice
    {
        /// <summary>
        /// タイムアウト (ミリ秒)
        /// </summary>
        private uint readTimeout;

        /// <summary>
        /// タイムアウト (ミリ秒)
        /// </summary>
        private uint writeTimeout;
        private IntPtr handle;

        /// <summary>
        /// Gets the number of attached devices.
        /// </summary>
        /// <returns>The number of attached devices.</returns>
        /// <remarks>接続されているデバイスの数</remarks>
        public static int GetNumDevices()
        {
            uint value;
            // The driver's count is a uint and is cast to int for callers.
            Test(SIUSBXP.SI_GetNumDevices(out value));
            return (int)value;
        }

        /// <summary>
        /// Gets the product string.
        /// </summary>
        /// <param name="deviceNumber">Device index (0 to [GetNumDevices()]).</param>
        /// <param name="flags">デバイスの指定方法</param>
        static string GetProductString(int deviceNumber, SIUSBXP.SI_RETURN flags)
        {
            // Room for 256 characters is reserved before the driver fills the buffer.
            StringBuilder value = new StringBuilder(SIUSBXP.SI_MAX_DEVICE_STRLEN);
            Test(SIUSBXP.SI_GetProductString((uint)deviceNumber, value, flags));
            return value.ToString();
        }

        /// <summary>
        /// Gets the DLL version.
        /// </summary>
        public static string GetDllVersion()
        {
            uint high;
            uint low;
            Test(SIUSBXP.SI_GetDLLVersion(out high, out low));
            // Joins the two parts with a dot, so high 3 and low 2 give "3.2".
            return string.Format("{0}.{1}", high, low);
        }

        [Obsolete]
        public static string GetDriverVersion()
        {
            // This always throws; callers get no version from it.
            throw new NotSupportedException();
        }

        static void Test(SIUSBXP.SI_ERROR_CODE returnCode)
        {
            UsbExpressDeviceException.Test(returnCode);
        }

        static bool TestForAsync(SIUSBXP.SI_ERROR_CODE returnCode)
        {
            return UsbExpressDeviceException.TestForAsync(returnCode);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UsbExpressDevice"/> class.
        /// </summary>
        /// <param name="deviceNumber">Device index (0 to [GetNumDevices()]).</param>
        public UsbExpressDevice(int deviceNumber)
        {
            this.Number = deviceNumber;
            // Timeouts are read from the driver at construction, so the properties start with the
            // driver's current values rather than zero.
            this.LoadTimeout();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Description=\"{0}\"", this.Description);
            builder.AppendFormat(", Vid=\"{0:X4}\"", this.Vid);
            builder.AppendFormat(", Pid=\"{0:X4}\"", this.Pid);
            builder.AppendFormat(", SerialNumber=\"{0}\"", this.SerialNumber);
            builder.AppendFormat(", LinkName=\"{0}\"", this.LinkName);
            return builder.ToString();
        }

        /// <summary>
        /// 読み込みタイムアウト (ミリ秒)
        /// </summary>
        public int ReadTimeout
        {
            get { return (int)this.readTimeout; }
            set
            {
                // The value is cast to uint, so for example -1 becomes 4294967295.
                this.readTimeout = (uint)value;
                // Each assignment pushes both timeouts to the driver at once.
                this.ApplyTimeout();
            }
        }

        /// <summary>
        /// 書き込みタイムアウト (ミリ秒)
        /// </summary>
        public int WriteTimeout
        {
            get { return (int)this.writeTimeout; }
            set
            {
                this.writeTimeout = (uint)value;
                this.ApplyTimeout();
            }
        }

        void LoadTimeout()
        {
            // No handle is passed, so these timeout calls are not bound to this instance's handle.
            Test(SIUSBXP.SI_GetTimeouts(out this.readTimeout, out this.writeTimeout));
        }

        void ApplyTimeout()
        {
            Test(SIUSBXP.SI_SetTimeouts(this.readTimeout, this.writeTimeout));
        }

        /// <summary>
        /// Device index (0 to [GetNumDevices()]).
        /// </summary>
        public int Number { get; private set; }

        /// <summary>
        /// デバイスが接続されているか
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// シリアル番号を取得
        /// </summary>
        public string SerialNumber
        {
            get { return GetProductString(this.Number, SIUSBXP.SI_RETURN.SerialNumber); }
        }

        /// <summary>
        /// デバイス名を取得
        /// </summary>
        public string Description
        {
            get { return GetProductString(this.Number, SIUSBXP.SI_RETURN.Description); }
        }

        /// <summary>
        /// リンク名を取得
        /// </summary>
        public string LinkName
        {
            get { return GetProductString(this.Number, SIUSBXP.SI_RETURN.LinkName); }
        }

        /// <summary>
        /// Vid
        /// </summary>
        public int Vid
        {
            // The driver returns the ID as hex text, so "10C4" parses to 4292.
            get { return Convert.ToInt32(GetProductString(this.Number, SIUSBXP.SI_RETURN.Vid), 16); }
        }

        /// <summary>
        /// Pid
        /// </summary>
        public int Pid
        {
            get { return Convert.ToInt32(GetProductString(this.Number, SIUSBXP.SI_RETURN.Pid), 16); }
        }

        /// <summary>
        /// デバイスをオープン
        /// </summary>
        public void Open()
        {
            // IsOpen is set only after Test succeeds; a failed open throws and leaves it
            // unchanged.
            Test(SIUSBXP.SI_Open((uint)this.Number, out this.handle));
            this.IsOpen = true;
        }

        /// <summary>
        /// デバイスをクローズ
        /// </summary>
        public void Close()
        {
            Test(SIUSBXP.SI_Close(this.handle));
            // IsOpen is cleared only when the close call succeeds.
            this.IsOpen = false;
        }

        /// <summary>
        /// Reads data from instrument's device
        /// </summary>
        /// <param name="bytesToRead">The number of bytes to read.</param>
        /// <returns>
        /// The Data buffer read.
        /// </returns>
        public byte[] Read(int bytesToRead)
        {
            // Requests above 65536 bytes are rejected before any buffer is allocated or the driver
            // is called.
            if (SIUSBXP.SI_MAX_READ_SIZE < bytesToRead) { throw new ArgumentOutOfRangeException(); }
            byte[] buffer = new byte[bytesToRead];
            uint rxd;
            Test(SIUSBXP.SI_Read(this.handle, buffer, (uint)bytesToRead, out rxd, IntPtr.Zero));
            // Trims the result to the bytes actually received, so a request for 100 that yields 40
            // returns a 40-byte array.
            Array.Resize(ref buffer, (int)rxd);
            return buffer;
        }

        /// <summary>
        /// 一定時間待って，読み込めなかつたら <see langword="false"/> を返す．
        /// その他のエラーが発生した場合，<see cref="UsbExpressDeviceException"/> をスローする．
        /// </summary>
        /// <param name="byteData">取得した値</param>
        /// <returns>一定時間内に値が取得できた場合，<see langword="true"/></returns>
        public bool TryGetByte(out byte byteData)
        {
            int bytesToRead = 1;
            byte[] buffer = new byte[bytesToRead];
            uint rxd;
            // The return code is checked here instead of through Test, so that a read timeout can
            // be told apart from other errors.
            SIUSBXP.SI_ERROR_CODE returnCode = SIUSBXP.SI_Read(this.handle, buffer, (uint)bytesToRead, out rxd, IntPtr.Zero);
            if (returnCode == SIUSBXP.SI_ERROR_CODE.Success)
            {
                byteData = buffer[0];
                return true;
            }
            else if (returnCode == SIUSBXP.SI_ERROR_CODE.ReadTimedOut)
            {
                byteData = 0;
                return false;
            }

            // Any code other than success or read timeout is raised as an exception.
            throw new UsbExpressDeviceException(returnCode);
        }

        /// <summary>
        /// Write data from a buffer
        /// </summary>
        /// <param name="buffer">送出する値</param>
        /// <returns>送出したバイト数</returns>
        public int Write(byte[] buffer)
        {
            // Writes longer than 4096 bytes are rejected before the driver call.
            if (SIUSBXP.SI_MAX_WRITE_SIZE < buffer.Length) { throw new ArgumentOutOfRangeException(); }
            uint numTx;
            Test(SIUSBXP.SI_Write(this.handle, buffer, (uint)buffer.Length, out numTx, IntPtr.Zero));
            // This is the count the driver reports as sent, which can differ from buffer.Length.
            return (int)numTx;
        }

        /// <summary>
        /// デバイスのボーレートを設定する
        /// </summary>
        /// <param name="value">Baud rate</param>
        public void SetBaudRate(int value)
        {
            Test(SIUSBXP.SI_SetBaudRate(this.handle, (uint)value));
        }

        /// <summary>
        /// デバイスラインの設定
        /// </summary>
        public void SetLineControl(int stopBits, int parity, int dataBits)
        {
            // Packs data bits into the high byte, parity into bits 4 to 7 and stop bits into the
            // low bits; for example 8 data bits, parity 0 and stop 0 give 0x0800.
            ushort lineControl = (ushort)((dataBits << 8) | (parity << 4) | stopBits);
            Test(SIUSBXP.SI_SetLineControl(this.handle, lineControl));
        }

        /// <summary>
        /// Buffers フラッシュ
        /// </summary>
        /// <param name="flushTransmit">送ローカルポートを新鮮に</param>
        /// <param name="flushReceive">新鮮なローカルポートの受信</param>
        public void FlushBuffers(bool flushTransmit, bool flushReceive)
        {
            // Convert.ToByte maps true to 1 and false to 0.
            Test(SIUSBXP.SI_FlushBuffers(this.handle, Convert.ToByte(flushTransmit), Convert.ToByte(flushReceive)));
        }

        /// <summary>
        /// デバイスの番号を取得する
        /// </summary>
        public byte GetPartNumber()
        {
            byte value;
            Test(SIUSBXP.SI_GetPartNumber(this.handle, out value));
            return value;
        }

        /// <summary>
        /// 製品文字列を取得する
        /// </summary>
        public string GetDeviceProductString()
        {
            StringBuilder lpvDeviceString = new StringBuilder(SIUSBXP.SI_MAX_DEVICE_STRLEN);
            byte numBytesReturn;
            Test(SIUSBXP.SI_GetDeviceProductString(this.handle, lpvDeviceString, out numBytesReturn, true));
            return lpvDeviceString.ToString();
        }
    }
}
