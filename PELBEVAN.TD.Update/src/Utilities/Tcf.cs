/*
 * Verifies and decrypts a container. The container is loaded as a Tbf whose payload goes to a
 * scratch stream, and the last 256 payload bytes are treated as a signature over the bytes before
 * them. After verification against publicKeyBlob, the signature is cut off and the rest is
 * decrypted with the passphrase. One overload writes through a temporary file to outputFilePath;
 * the other works in memory and returns the decrypted MemoryStream.
 */
using System.IO;

namespace PELBEVAN.Utilities
{
    public static class Tcf
    {
        private const int SignatureByteLength = 256;
        private const int SaltHeaderLength = 16;

        public static void Extract(string inputFilePath, string outputFilePath,
            string passphase, byte[] publicKeyBlob)
        {
            // 署名検証のために、一旦復号化先ファイルは作らずに直接復号化ファイルにストリームを書き込む
            string outputTemporalFile = Path.GetTempFileName();
            try
            {
                // TBF部分を抜き出して署名検証する
                var tbf = new Tbf();
                using (var dataStream = new FileStream(outputTemporalFile,
                    FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    tbf.DataStream = dataStream;
                    // Load has already checked the header CRC, data length and data CRC before the
                    // signature is examined.
                    tbf.Load(inputFilePath);
                }

                // 署名検証
                if (tbf.SignatureLength != SignatureByteLength)
                {
                    throw new InvalidDataException("追加情報長エラー");
                }

                using (var dataStream = new FileStream(outputTemporalFile,
                    FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // For a 10,256-byte payload, tbfLength is 10,000 and the signature occupies
                    // bytes 10,000 to 10,255.
                    var tbfLength = dataStream.Length - SignatureByteLength;
                    var sign = new byte[SignatureByteLength];
                    dataStream.Seek(tbfLength, SeekOrigin.Begin);
                    dataStream.Read(sign, 0, SignatureByteLength);
                    dataStream.Seek(0, SeekOrigin.Begin);

                    if (!Security.StreamCryptography.Verify(dataStream, tbfLength, sign, publicKeyBlob))
                    {
                        throw new InvalidDataException("電子証明検証エラー");
                    }
                    // Truncating removes the signature, so Decrypt sees only the signed bytes.
                    dataStream.SetLength(tbfLength);
                }

                // 署名検証が終わったので、復号後TBFファイルを出力する
                Security.FileCryptography.Decrypt(outputTemporalFile, outputFilePath, passphase);
            }
            finally
            {
                // Runs whether or not verification or decryption throws.
                File.Delete(outputTemporalFile);
            }
        }

        /// <summary>
        /// tcfファイルを複合化して、TBFファイルを抜き出す
        /// </summary>
        public static MemoryStream Extract(string inputFilePath,
            string passphase, byte[] publicKeyBlob)
        {

            // dataStream is disposed on return; the returned decryptedStream is not, so the caller
            // owns it.
            using (var dataStream = new MemoryStream())
            {
                // TBF部分を抜き出して署名検証する
                var tbf = new Tbf()
                {
                    DataStream = dataStream,
                };
                tbf.Load(inputFilePath);

                // 署名検証
                if (tbf.SignatureLength != SignatureByteLength)
                {
                    throw new InvalidDataException("追加情報長エラー");
                }

                var tbfLength = dataStream.Length - SignatureByteLength;
                var sign = new byte[SignatureByteLength];
                dataStream.Seek(tbfLength, SeekOrigin.Begin);
                dataStream.Read(sign, 0, SignatureByteLength);
                dataStream.Seek(0, SeekOrigin.Begin);

                if (!Security.StreamCryptography.Verify(dataStream, tbfLength, sign, publicKeyBlob))
                {
                    throw new InvalidDataException("電子証明検証エラー");
                }
                dataStream.SetLength(tbfLength);
                dataStream.Seek(0, SeekOrigin.Begin);

                var decryptedStream = new MemoryStream();
                Security.StreamCryptography.Decrypt(dataStream, decryptedStream, passphase);
                return decryptedStream;
            }
        }

        /// <summary>
        /// Reads and CRC-checks only the header; no payload, signature or decryption step runs.
        /// </summary>
        public static Tbf GetTbfHeader(string inputFilePath)
        {
            var tbf = new Tbf();
            tbf.LoadHeaderOnly(inputFilePath);
            return tbf;
        }
    }
}
