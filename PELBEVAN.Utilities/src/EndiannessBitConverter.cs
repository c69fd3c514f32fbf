using System;

namespace PELBEVAN.Utilities
{
    /// <summary>
    /// Bit Converter 拡張クラス
    /// </summary>
    public static class EndiannessBitConverter
    {
        /// <summary>エンディアンの種類</summary>
        public enum Endian : byte
        {
            /// <summary>
            /// The numeric values matter only to IsSameEndian, which tests big by comparing the raw
            /// byte to zero; renumbering the members changes which requests get reversed.
            /// </summary>
            little = 0x1,
            big = 0x0
        }

        /// <summary>引数で指定したエンディアンが .NET Framework デフォルトであるか判定します。</summary>
        /// <param name="endian">対象とすべきエンディアン</param>
        private static bool IsSameEndian(Endian endian)
        {
            // On a little-endian host, any value other than little reverses; on a big-endian host,
            // any nonzero value reverses, so the two branches agree only while big is zero.
            if (BitConverter.IsLittleEndian && endian != Endian.little)
                return false;
            else if (!BitConverter.IsLittleEndian && (byte)endian != 0)
                return false;

            // Reaching here means the requested order equals the host order, and callers skip the
            // reverse.
            return true;
        }

        /// <summary>
        /// <para>エンディアンを指定して <see cref="bool"/> をバイト配列に変換します。</para>
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static byte[] GetBytes(bool value, Endian endian)
        {
            // The bool form is a single byte, so reversing it never changes the result.
            byte[] binary = System.BitConverter.GetBytes(value);
            if (EndiannessBitConverter.IsSameEndian(endian) != true)
                Array.Reverse(binary);

            return binary;
        }

        /// <summary>
        /// <para>エンディアンを指定して <see cref="char"/> をバイト配列に変換します。</para>
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static byte[] GetBytes(char value, Endian endian)
        {
            // A char gives two bytes; for 'A' a little-endian host yields 41-00, and a big request
            // yields 00-41.
            byte[] binary = System.BitConverter.GetBytes(value);
            if (EndiannessBitConverter.IsSameEndian(endian) != true)
                Array.Reverse(binary);

            return binary;
        }

        /// <summary>
        /// <para>エンディアンを指定して <see cref="double"/> をバイト配列に変換します。</para>
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static byte[] GetBytes(double value, Endian endian)
        {
            // Reversing all eight bytes swaps the whole IEEE 754 image, not each half separately.
            byte[] binary = System.BitConverter.GetBytes(value);
            if (EndiannessBitConverter.IsSameEndian(endian) != true)
                Array.Reverse(binary);

            return binary;
        }

        /// <summary>
        /// <para>エンディアンを指定して <see cref="float"/> をバイト配列に変換します。</para>
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static byte[] GetBytes(float value, Endian endian)
        {
            byte[] binary = System.BitConverter.GetBytes(value);
            if (EndiannessBitConverter.IsSameEndian(endian) != true)
                Array.Reverse(binary);

            return binary;
        }

        /// <summary>
        /// <para>エンディアンを指定して <see cref="int"/> をバイト配列に変換します。</para>
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static byte[] GetBytes(int value, Endian endian)
        {
            // Example: 0x12345678 with big on a little-endian host yields 12-34-56-78.
            byte[] binary = System.BitConverter.GetBytes(value);
            if (EndiannessBitConverter.IsSameEndian(endian) != true)
                Array.Reverse(binary);

            return binary;
        }

        /// <summary>
        /// <para>エンディアンを指定して <see cref="long"/> をバイト配列に変換します。</para>
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static byte[] GetBytes(long value, Endian endian)
        {
            byte[] binary = System.BitConverter.GetBytes(value);
            if (EndiannessBitConverter.IsSameEndian(endian) != true)
                Array.Reverse(binary);

            return binary;
        }

        /// <summary>
        /// <para>エンディアンを指定して <see cref="short"/> をバイト配列に変換します。</para>
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static byte[] GetBytes(short value, Endian endian)
        {
            byte[] binary = System.BitConverter.GetBytes(value);
            if (EndiannessBitConverter.IsSameEndian(endian) != true)
                Array.Reverse(binary);

            return binary;
        }

        /// <summary>
        /// <para>エンディアンを指定して <see cref="uint"/> をバイト配列に変換します。</para>
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static byte[] GetBytes(uint value, Endian endian)
        {
            byte[] binary = System.BitConverter.GetBytes(value);
            if (EndiannessBitConverter.IsSameEndian(endian) != true)
                Array.Reverse(binary);

            return binary;
        }

        /// <summary>
        /// <para>エンディアンを指定して <see cref="ulong"/> をバイト配列に変換します。</para>
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static byte[] GetBytes(ulong value, Endian endian)
        {
            byte[] binary = System.BitConverter.GetBytes(value);
            if (EndiannessBitConverter.IsSameEndian(endian) != true)
                Array.Reverse(binary);

            return binary;
        }

        /// <summary>
        /// <para>エンディアンを指定して <see cref="ushort"/> をバイト配列に変換します。</para>
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static byte[] GetBytes(ushort value, Endian endian)
        {
            byte[] binary = System.BitConverter.GetBytes(value);
            if (EndiannessBitConverter.IsSameEndian(endian) != true)
                Array.Reverse(binary);

            return binary;
        }

        /// <summary>
        /// バイト配列を Single (float) 型に変換します。
        /// </summary>
        /// <param name="value">データを含むバイト配列</param>
        /// <param name="startIndex">変換の開始位置</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        /// <returns>指定位置から始まる 32 ビット浮動小数点数</returns>
        public static float ToSingle(byte[] value, int startIndex, Endian endian)
        {
            // The fast path leaves range checking to BitConverter, while the reverse path below
            // relies on Array.Copy to throw when fewer than four bytes remain.
            if (EndiannessBitConverter.IsSameEndian(endian))
                return BitConverter.ToSingle(value, startIndex);

            // The copy keeps the caller's array unchanged; reversing in place would corrupt the
            // source buffer.
            byte[] binary = new byte[4];
            Array.Copy(value, startIndex, binary, 0, 4);
            Array.Reverse(binary);

            return System.BitConverter.ToSingle(binary, 0);
        }

        /// <summary>
        /// バイト配列を Double (double) 型に変換します。
        /// </summary>
        /// <param name="value">データを含むバイト配列</param>
        /// <param name="startIndex">変換の開始位置</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        /// <returns>指定位置から始まる 64 ビット浮動小数点数</returns>
        public static double ToDouble(byte[] value, int startIndex, Endian endian)
        {
            if (EndiannessBitConverter.IsSameEndian(endian))
                return BitConverter.ToDouble(value, startIndex);

            // Eight bytes are copied and reversed as one unit, so the whole double swaps order.
            byte[] array = new byte[8];
            Array.Copy(value, startIndex, array, 0, 8);
            Array.Reverse(array);

            return System.BitConverter.ToDouble(array, 0);
        }

        /// <summary>
        /// バイト配列を Int16 (short) 型に変換します。
        /// </summary>
        /// <param name="value">データを含むバイト配列</param>
        /// <param name="startIndex">変換の開始位置</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        /// <returns>指定位置から始まる 16 ビット符号付き整数</returns>
        public static short ToInt16(byte[] value, int startIndex, Endian endian)
        {
            if (EndiannessBitConverter.IsSameEndian(endian))
                return System.BitConverter.ToInt16(value, startIndex);

            // Example: bytes 01-02 read as big on a little-endian host give 0x0102, which is 258.
            byte[] binary = new byte[2];
            Array.Copy(value, startIndex, binary, 0, 2);
            Array.Reverse(binary);

            return System.BitConverter.ToInt16(binary, 0);
        }

        /// <summary>
        /// バイト配列を Int32 (int) 型に変換します。
        /// </summary>
        /// <param name="value">データを含むバイト配列</param>
        /// <param name="startIndex">変換の開始位置</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        /// <returns>指定位置から始まる 32 ビット符号付き整数</returns>
        public static int ToInt32(byte[] value, int startIndex, Endian endian)
        {
            if (EndiannessBitConverter.IsSameEndian(endian))
                return System.BitConverter.ToInt32(value, startIndex);

            // The byte range must hold four bytes from startIndex, or Array.Copy throws
            // ArgumentException.
            byte[] binary = new byte[4];
            Array.Copy(value, startIndex, binary, 0, 4);
            Array.Reverse(binary);

            return BitConverter.ToInt32(binary, 0);
        }

        /// <summary>
        /// バイト配列を Int64 (long) 型に変換します。
        /// </summary>
        /// <param name="value">データを含むバイト配列</param>
        /// <param name="startIndex">変換の開始位置</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        /// <returns>指定位置から始まる 64 ビット符号付き整数</returns>
        public static long ToInt64(byte[] value, int startIndex, Endian endian)
        {
            if (EndiannessBitConverter.IsSameEndian(endian))
                return BitConverter.ToInt64(value, startIndex);

            byte[] array = new byte[8];
            Array.Copy(value, startIndex, array, 0, 8);
            Array.Reverse(array);

            return BitConverter.ToInt64(array, 0);
        }

        /// <summary>
        /// バイト配列を UInt16 (ushort) 型に変換します。
        /// </summary>
        /// <param name="value">データを含むバイト配列</param>
        /// <param name="startIndex">変換の開始位置</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        /// <returns>指定位置から始まる 16 ビット符号無し整数</returns>
        public static ushort ToUInt16(byte[] value, int startIndex, Endian endian)
        {
            if (EndiannessBitConverter.IsSameEndian(endian))
                return BitConverter.ToUInt16(value, startIndex);

            byte[] binary = new byte[2];
            Array.Copy(value, startIndex, binary, 0, 2);
            Array.Reverse(binary);

            return System.BitConverter.ToUInt16(binary, 0);
        }

        /// <summary>
        /// バイト配列を UInt32 (uint) 型に変換します。
        /// </summary>
        /// <param name="value">データを含むバイト配列</param>
        /// <param name="startIndex">変換の開始位置</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        /// <returns>指定位置から始まる 32 ビット符号無し整数</returns>
        public static uint ToUInt32(byte[] value, int startIndex, Endian endian)
        {
            if (EndiannessBitConverter.IsSameEndian(endian))
                return System.BitConverter.ToUInt32(value, startIndex);

            byte[] binary = new byte[4];
            Array.Copy(value, startIndex, binary, 0, 4);
            Array.Reverse(binary);

            return System.BitConverter.ToUInt32(binary, 0);
        }

        /// <summary>
        /// バイト配列を UInt64 (ulong) 型に変換します。
        /// </summary>
        /// <param name="value">データを含むバイト配列</param>
        /// <param name="startIndex">変換の開始位置</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        /// <returns>指定位置から始まる 64 ビット符号無し整数</returns>
        public static ulong ToUInt64(byte[] value, int startIndex, Endian endian)
        {
            if (EndiannessBitConverter.IsSameEndian(endian))
                return System.BitConverter.ToUInt64(value, startIndex);

            byte[] array = new byte[8];
            Array.Copy(value, startIndex, array, 0, 8);
            Array.Reverse(array);

            return System.BitConverter.ToUInt64(array, 0);
        }

        /// <summary>
        /// 指定したバイト配列の各要素の数値を、それと等価な 16 進表記の文字列に変換します。
        /// </summary>
        /// <param name="value">変換するバイト配列。</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static string ToString(byte[] value, Endian endian)
        {
            if (EndiannessBitConverter.IsSameEndian(endian))
                return BitConverter.ToString(value);

            // The clone is required because Array.Reverse works in place and would otherwise
            // reorder the caller's data.
            var binary = (byte[])value.Clone();
            Array.Reverse(binary);

            return BitConverter.ToString(binary);
        }

        /// <summary>
        /// 指定したバイト配列の各要素の数値を、それと等価な 16 進表記の文字列に変換します。
        /// 指定した位置から配列の末尾までが変換されます。
        /// </summary>
        /// <param name="value">変換するバイト配列。</param>
        /// <param name="startIndex">変換の開始位置</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static string ToString(byte[] value, int startIndex, Endian endian)
        {
            if (EndiannessBitConverter.IsSameEndian(endian))
                return BitConverter.ToString(value, startIndex);

            // An empty tail throws here, while the same-order branch above defers that case to
            // BitConverter.
            int length = value.Length - startIndex;
            if (length <= 0)
                throw new ArgumentOutOfRangeException();

            var binary = new byte[length];
            Array.Copy(value, startIndex, binary, 0, length);

            // The recursive call does the reversing, so this overload does not reverse the bytes
            // itself.
            return EndiannessBitConverter.ToString(binary, endian);
        }

        /// <summary>
        /// 指定したバイト配列の各要素の数値を、それと等価な 16 進表記の文字列に変換します。
        /// 指定した位置から指定した長さ分が変換されます。
        /// </summary>
        /// <param name="value">変換するバイト配列。</param>
        /// <param name="startIndex">変換の開始位置</param>
        /// <param name="length">変換する配列の長さ</param>
        /// <param name="endian">データの終端位置 ( <see cref="Endian.big"/> は先端、 <see cref="Endian.little"/> の場合は末尾)</param>
        public static string ToString(byte[] value, int startIndex, int length, Endian endian)
        {
            if (EndiannessBitConverter.IsSameEndian(endian))
                return BitConverter.ToString(value, startIndex, length);

            // A zero length produces an empty array; the whole span is reversed, not each value
            // inside it.
            var binary = new byte[length];
            Array.Copy(value, startIndex, binary, 0, length);
            Array.Reverse(binary);

            return BitConverter.ToString(binary);
        }
    }
}
