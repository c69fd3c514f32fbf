using System.IO.Ports;

namespace PELBEVAN.IO.Ports
{
    /// <summary>
    /// シリアルポートとして扱える通信路
    /// </summary>
    /// <remarks>
    /// ReadByte/ReadBytes は時間内に何も読めなければ <see cref="SerialReadTimeoutException"/>、
    /// ReadLineBytes は <see cref="System.TimeoutException"/> をスローする．
    /// </remarks>
    public interface ISerialPort
    {
        int BaudRate { get; set; }
        int DataBits { get; set; }
        StopBits StopBits { get; set; }
        Parity Parity { get; set; }
        string NewLine { get; set; }

        /// <summary>読み込みタイムアウト (ミリ秒)</summary>
        int ReadTimeout { get; set; }

        /// <summary>書き込みタイムアウト (ミリ秒)</summary>
        int WriteTimeout { get; set; }

        void Open();
        void Close();

        void Write(byte data);
        void Write(byte[] data);

        /// <summary>文字列に NewLine を付けて送出する</summary>
        void WriteLine(string text);

        int ReadByte();

        /// <summary>最大 <paramref name="count"/> バイト読み込む (少ないこともある)</summary>
        byte[] ReadBytes(int count);

        /// <summary>NewLine までの 1 行を、NewLine を除いて読み込む</summary>
        byte[] ReadLineBytes();

        void DiscardInBuffer();
        void DiscardOutBuffer();
    }
}
