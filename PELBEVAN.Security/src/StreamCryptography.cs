using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PELBEVAN.Security
{
    /// <summary>
    /// ストリームの署名検証 (RSA, SHA-256) と復号化 (AES-256-CBC, PbeKeyDerivation) を行います。
    /// </summary>
    public static class StreamCryptography
    {
        private static readonly byte[] saltMagic = Encoding.ASCII.GetBytes("Salted__");

        private const int saltLength = 8;

        /// <summary>
        /// ストリームの現在位置から length バイトの署名を公開鍵 (CSP BLOB) で検証します。ストリームは閉じません。
        /// </summary>
        public static bool Verify(Stream stream, long length, byte[] signature, byte[] publicKeyBlob)
        {
            byte[] hash;
            using (var sha256 = SHA256.Create())
            {
                var buffer = new byte[4096];
                while (length > 0)
                {
                    var read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
                    if (read <= 0)
                    {
                        return false;
                    }
                    sha256.TransformBlock(buffer, 0, read, null, 0);
                    length -= read;
                }
                sha256.TransformFinalBlock(buffer, 0, 0);
                hash = sha256.Hash;
            }

            using (var rsa = new RSACryptoServiceProvider())
            {
                try
                {
                    rsa.ImportCspBlob(publicKeyBlob);
                    return rsa.VerifyHash(hash, CryptoConfig.MapNameToOID("SHA256"), signature);
                }
                catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// "Salted__" とソルト 8 バイトに続く暗号文を復号化し、出力ストリームに書き込みます。出力ストリームは閉じません。
        /// </summary>
        public static void Decrypt(Stream input, Stream output, string passphrase)
        {
            var header = new byte[saltMagic.Length + saltLength];
            if (input.Read(header, 0, header.Length) != header.Length
             || !header.Take(saltMagic.Length).SequenceEqual(saltMagic))
            {
                throw new InvalidDataException();
            }

            using (var keyDerivation = new PbeKeyDerivation())
            using (var aes = Aes.Create())
            {
                keyDerivation.DeriveKeyAndIv(passphrase, header.Skip(saltMagic.Length).ToArray());
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = keyDerivation.Key;
                aes.IV = keyDerivation.Iv;

                using (var decryptor = aes.CreateDecryptor())
                using (var cryptoStream = new CryptoStream(input, decryptor, CryptoStreamMode.Read, true))
                {
                    cryptoStream.CopyTo(output);
                }
            }
        }
    }
}
