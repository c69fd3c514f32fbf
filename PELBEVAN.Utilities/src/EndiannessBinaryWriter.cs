/*
 * Writes numbers to a stream in a byte order chosen when the writer is built, by subclassing
 * BinaryWriter. Each constructor records an EndiannessBitConverter.Endian value, either the
 * machine's own order or one passed in. Each overridden numeric Write asks
 * EndiannessBitConverter.GetBytes for that value's bytes in the stored order, then hands the array
 * to the inherited Write(byte[]). Byte and sbyte writes are not overridden either, so they go
 * straight to BinaryWriter.
 */
namespace PELBEVAN.Utilities
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// エンディアンを意識することができる <c>BinaryWriter</c> を提供します。<para/>
    /// 各メソッドで参照するエンディアンを、<see cref="EndiannessBitConverter.Endian"/> で指定します。
    /// </summary>
    public class EndiannessBinaryWriter : BinaryWriter
    {

        /// <summary>
        /// Without an explicit byte order, the writer follows the machine's order.
        /// </summary>
        public EndiannessBinaryWriter(Stream output)
            : base(output)
        {
            // BitConverter.IsLittleEndian is read once here, so the order is fixed when the writer
            // is built.
            this.endian = BitConverter.IsLittleEndian ? EndiannessBitConverter.Endian.little : EndiannessBitConverter.Endian.big;
        }

        public EndiannessBinaryWriter(Stream output, Encoding encoding)
            : base(output, encoding)
        {
            this.endian = BitConverter.IsLittleEndian ? EndiannessBitConverter.Endian.little : EndiannessBitConverter.Endian.big;
        }

        /// <summary>
        /// leaveOpen is passed on to BinaryWriter; when true, disposing this writer leaves the
        /// output stream open.
        /// </summary>
        public EndiannessBinaryWriter(Stream output, Encoding encoding, bool leaveOpen)
            : base(output, encoding, leaveOpen)
        {
            this.endian = BitConverter.IsLittleEndian ? EndiannessBitConverter.Endian.little : EndiannessBitConverter.Endian.big;
        }


        /// <summary>
        /// With an explicit order, every overridden numeric Write emits its bytes in that order.
        /// </summary>
        public EndiannessBinaryWriter(EndiannessBitConverter.Endian endian, Stream output)
            : base(output)
        {
            this.endian = endian;
        }

        public EndiannessBinaryWriter(EndiannessBitConverter.Endian endian, Stream output, Encoding encoding)
            : base(output, encoding)
        {
            this.endian = endian;
        }

        public EndiannessBinaryWriter(EndiannessBitConverter.Endian endian, Stream output, Encoding encoding, bool leaveOpen)
            : base(output, encoding, leaveOpen)
        {
            this.endian = endian;
        }


        #region

        /// <summary>
        /// Only the constructors assign this private property, so the byte order cannot change
        /// while the writer is in use.
        /// </summary>
        private EndiannessBitConverter.Endian endian { get; set; }

        #endregion

        #region オーバーライドメソッド

        public override void Write(float value)
        {
            // The stored order goes with every call, so all overridden writes on one writer share
            // the same order.
            var bytes = EndiannessBitConverter.GetBytes(value, this.endian);
            // Writing the converted bytes goes through Write(byte[]), so nothing is byte-swapped a
            // second time.
            this.Write(bytes);
        }

        public override void Write(double value)
        {
            var bytes = EndiannessBitConverter.GetBytes(value, this.endian);
            this.Write(bytes);
        }


        /// <summary>
        /// decimal, char, bool and string writes are not overridden and keep BinaryWriter's own
        /// format.
        /// </summary>
        public override void Write(short value)
        {
            // The integer overloads follow the same pattern as float and double, differing only in
            // which GetBytes overload is picked.
            var bytes = EndiannessBitConverter.GetBytes(value, this.endian);
            this.Write(bytes);
        }

        public override void Write(int value)
        {
            var bytes = EndiannessBitConverter.GetBytes(value, this.endian);
            this.Write(bytes);
        }

        public override void Write(long value)
        {
            var bytes = EndiannessBitConverter.GetBytes(value, this.endian);
            this.Write(bytes);
        }


        /// <summary>
        /// Unsigned values need their own overrides; without them BinaryWriter's own Write(ushort),
        /// Write(uint) and Write(ulong) would run and ignore the stored order.
        /// </summary>
        public override void Write(ushort value)
        {
            var bytes = EndiannessBitConverter.GetBytes(value, this.endian);
            this.Write(bytes);
        }

        public override void Write(uint value)
        {
            var bytes = EndiannessBitConverter.GetBytes(value, this.endian);
            this.Write(bytes);
        }

        public override void Write(ulong value)
        {
            var bytes = EndiannessBitConverter.GetBytes(value, this.endian);
            this.Write(bytes);
        }

        #endregion
    }
}
