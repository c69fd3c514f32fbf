using System.IO;

namespace PELBEVAN.Security
{
    /// <summary>
    /// ファイル単位で StreamCryptography を呼び出します。
    /// </summary>
    public static class FileCryptography
    {
        /// <summary>
        /// 暗号化ファイルを復号化して出力ファイルに書き込みます。
        /// </summary>
        public static void Decrypt(string inPath, string outPath, string passphrase)
        {
            using (var input = new FileStream(inPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var output = new FileStream(outPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                StreamCryptography.Decrypt(input, output, passphrase);
            }
        }
    }
}
