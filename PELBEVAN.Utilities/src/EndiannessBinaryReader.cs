/*
 * A BinaryReader whose 16-, 32- and 64-bit integer and floating-point reads take raw bytes with
 * ReadBytes and convert them through EndiannessBitConverter in a fixed byte order. The order is
 * chosen at construction and kept for the reader's lifetime. Reads not overridden here, such as
 * ReadByte, ReadChar, ReadDecimal or ReadString, keep BinaryReader's own handling.
 */
namespace PELBEVAN.Utilities
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// エンディアンを意識することができる <c>BinaryReader</c> を提供します。<para/>
    /// 各メソッドで参照するエンディアンを、<see cref="EndiannessBitConverter.Endian"/> で指定します。
    /// </summary>
    public class EndiannessBinaryReader : BinaryReader
    {
        public EndiannessBinaryReader(Stream input)
            : base(input)
        {
            // Without an explicit order, the machine's own byte order is used, as reported by
            // BitConverter.IsLittleEndian.
            this.endian = BitConverter.IsLittleEndian ? EndiannessBitConverter.Endian.little : EndiannessBitConverter.Endian.big;
        }

        public EndiannessBinaryReader(Stream input, Encoding encoding)
            : base(input, encoding)
        {
            this.endian = BitConverter.IsLittleEndian ? EndiannessBitConverter.Endian.little : EndiannessBitConverter.Endian.big;
        }

        public EndiannessBinaryReader(Stream input, Encoding encoding, bool leaveOpen)
            : base(input, encoding, leaveOpen)
        {
            this.endian = BitConverter.IsLittleEndian ? EndiannessBitConverter.Endian.little : EndiannessBitConverter.Endian.big;
        }


        public EndiannessBinaryReader(EndiannessBitConverter.Endian endian, Stream input)
            : base(input)
        {
            this.endian = endian;
        }

        public EndiannessBinaryReader(EndiannessBitConverter.Endian endian, Stream input, Encoding encoding)
            : base(input, encoding)
        {
            this.endian = endian;
        }

        public EndiannessBinaryReader(EndiannessBitConverter.Endian endian, Stream input, Encoding encoding, bool leaveOpen)
            : base(input, encoding, leaveOpen)
        {
            this.endian = endian;
        }


        #region

        /// <summary>
        /// Private and set only in the constructors, so every overridden read of one instance uses
        /// the same order.
        /// </summary>
        private EndiannessBitConverter.Endian endian { get; set; }

        #endregion

        #region オーバーライドメソッド

        public override float ReadSingle()
        {
            // Each read requests exactly the size of its type from the stream (4 bytes here) and
            // converts the bytes starting at offset 0, so the stream position advances as it does
            // for the base reader.
            return EndiannessBitConverter.ToSingle(this.ReadBytes(4), 0, this.endian);
        }

        public override double ReadDouble()
        {
            return EndiannessBitConverter.ToDouble(this.ReadBytes(8), 0, this.endian);
        }

        public override short ReadInt16()
        {
            return EndiannessBitConverter.ToInt16(this.ReadBytes(2), 0, this.endian);
        }

        public override int ReadInt32()
        {
            return EndiannessBitConverter.ToInt32(this.ReadBytes(4), 0, this.endian);
        }

        public override long ReadInt64()
        {
            return EndiannessBitConverter.ToInt64(this.ReadBytes(8), 0, this.endian);
        }

        public override ushort ReadUInt16()
        {
            return EndiannessBitConverter.ToUInt16(this.ReadBytes(2), 0, this.endian);
        }

        public override uint ReadUInt32()
        {
            return EndiannessBitConverter.ToUInt32(this.ReadBytes(4), 0, this.endian);
        }

        public override ulong ReadUInt64()
        {
            return EndiannessBitConverter.ToUInt64(this.ReadBytes(8), 0, this.endian);
        }

        #endregion
    }
}
