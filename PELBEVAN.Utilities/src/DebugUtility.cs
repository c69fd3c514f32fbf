namespace PELBEVAN.Utilities
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// テスト・デバッグ作業を助けるためのメソッドを提供します。
    /// </summary>
    public class DebugUtility
    {
        /// <summary>
        /// バイト データを ` XX` (` ` 付き 16 進 2 桁) の連続したテキスト形式に変換します。
        /// </summary>
        /// <param name="byteBuffer">変換するバイト データ</param>
        /// <param name="separator">
        /// [区切り値] 
        ///     > 1. <c>null</c> → 区切らない
        ///     > 2. <c>""</c> → 任意のタイミングで区切る (=1)
        ///     > 3. <c>"\n"</c> → 16個ごとに改行する
        ///     > 4. <c>"\n\n"</c> → 16個ごとに改行する + 空行も挿入する
        /// </param>
        /// <param name="limit">最大有効バイト数（既定値 0<para/>0 以下の場合は制限をかけません。）</param>
        /// <returns>` XX` (` ` 付き 16 進 2 桁) の連続したテキスト形式</returns>
        public static string Dump(byte[] byteBuffer, string separator, int limit = 0)
        {
            var sb = new StringBuilder();

            // A limit of 0 or less, or one not below the buffer length, means no truncation and no
            // trailing " ...".
            var over = 0 < limit && limit < byteBuffer.Length;
            if (over)
            {
                byteBuffer = byteBuffer.Take(limit).ToArray();
            }
            for (int i = 0; i < byteBuffer.Count(); i++)
            {
                // The separator goes in before every 16th byte except the first, so lines start at
                // offsets 16, 32 and so on; an empty string adds nothing.
                if (separator != null && i != 0 && i % 16 == 0)
                {
                    sb.Append(separator);
                }
                sb.AppendFormat(" {0:X2}", byteBuffer[i]);
            }
            if (over)
            {
                sb.Append(" ...");
            }
            return sb.ToString();
        }

        /// <summary>
        /// オフセット値付きの、バイト データのテキスト形式を生成します。
        /// </summary>
        /// <param name="byteBuffer">変換するバイト データ</param>
        /// <param name="separator">
        /// [区切り値] 
        ///     > 1. <c>null</c> → 区切らない
        ///     > 2. <c>""</c> → 任意のタイミングで区切る (=1)
        ///     > 3. <c>"\n"</c> → 16個ごとに改行する
        ///     > 4. <c>"\n\n"</c> → 16個ごとに改行する + 空行も挿入する
        /// </param>
        /// <returns>オフセット値付きの、バイト データのテキスト形式</returns>
        public static string DumpWithOffset(byte[] byteBuffer, string separator)
        {
            var sb = new StringBuilder();

            sb.AppendLine("          +0 +1 +2 +3 +4 +5 +6 +7   +8 +9 +A +B +C +D +E +F");

            for (int i = 0; i < byteBuffer.Count(); i++)
            {
                // At the middle of each row " -" is added, splitting the 16 columns 8 and 8 to
                // match the header.
                if (i % 16 == 8)
                {
                    sb.AppendFormat(" -");
                }
                if (separator != null && i != 0 && i % 16 == 0)
                {
                    sb.Append(separator);
                }
                if (i % 16 == 0)
                {
                    // Each row starts with its offset as eight hex digits, for example 00000010
                    // for the second row.
                    sb.AppendFormat("{0:X8} ", i);
                }
                sb.AppendFormat(" {0:X2}", byteBuffer[i]);
            }

            return sb.ToString();
        }
    }
}
