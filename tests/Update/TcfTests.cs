/*
 * Builds TCF packages as TBF images whose payload is a content block followed by its RSA-SHA256
 * signature. The tests check that extraction refuses a signature that does not verify. Each
 * instance gets its own temporary file, deleted in Dispose.
 */
namespace Tests.Update
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using PELBEVAN.TD.Update;
    using PELBEVAN.Utilities;
    using Xunit;

    public class TcfTests : IDisposable
    {
        private readonly string path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(path);
        }

        /// <summary>Writes a TCF: encrypted-looking content followed by a 256-byte RSA-SHA256 signature made with signer.</summary>
        private void WritePackage(RSACryptoServiceProvider signer)
        {
            // An 8-byte marker followed by the bytes 0 to 39.
            var content = TbfImage.Ascii("Salted__", 8).Concat(Enumerable.Range(0, 40).Select(i => (byte)i)).ToArray();
            // A 2048-bit key gives a 256-byte signature, which matches the signature length
            // written into the header.
            var signature = signer.SignData(content, "SHA256");
            File.WriteAllBytes(path, TbfImage.Build(ProductIds.Tcf, 0x46, TbfImage.Ascii("1.0.0", 8),
                content.Concat(signature).ToArray(), 256));
        }

        [Fact]
        public void SignatureThatDoesNotVerifyIsRefused()
        {
            using (var key = new RSACryptoServiceProvider(2048))
            using (var otherKey = new RSACryptoServiceProvider(2048))
            {
                WritePackage(otherKey);
                // ExportCspBlob(false) exports only the public half of key, which cannot verify a
                // signature made by otherKey.
                var ex = Assert.Throws<InvalidDataException>(() => Tcf.Extract(path, "pass", key.ExportCspBlob(false)));
                Assert.Equal("電子証明検証エラー", ex.Message);
            }
        }

        [Fact]
        public void StandInKeyRefusesEveryPackage()
        {
            // Init is called before the TdTcf constructor reads the package.
            TdTcf.Init();
            using (var key = new RSACryptoServiceProvider(2048))
            {
                WritePackage(key);
                // The stand-in holds no key blob, so verification cannot succeed for any package.
                var ex = Assert.Throws<InvalidDataException>(() => new TdTcf(path));
                // Same message as in the mismatched-key case.
                Assert.Equal("電子証明検証エラー", ex.Message);
            }
        }
    }
}
