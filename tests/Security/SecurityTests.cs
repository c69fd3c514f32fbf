/*
 * Checks CRC-32 over a slice of a stream, and RSA signature verification with SHA-256 and PKCS#1
 * padding.
 */
namespace Tests.Security
{
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using PELBEVAN.Security;
    using Xunit;

    public class SecurityTests
    {
        [Fact]
        public void Crc32ReadsLengthBytesFromCurrentPosition()
        {
            var stream = new MemoryStream(Encoding.ASCII.GetBytes("xx123456789yy")) { Position = 2 };
            // From position 2 the nine bytes are "123456789", whose standard CRC-32 is 0xCBF43926;
            // the trailing "yy" is excluded.
            Assert.Equal(0xCBF43926u, Crc32.Get(stream, 9));
        }

        [Fact]
        public void VerifyAcceptsSignedDataAndRejectsChangedData()
        {
            var data = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var signature = rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // Only the public part of the key is exported.
                var publicKey = rsa.ExportCspBlob(false);
                // The signature follows the data. Verify reads only data.Length bytes and leaves
                // the stream just after them.
                var stream = new MemoryStream(data.Concat(signature).ToArray());

                Assert.True(StreamCryptography.Verify(stream, data.Length, signature, publicKey));
                Assert.Equal(data.Length, stream.Position);

                // One flipped bit makes verification fail.
                data[500] ^= 1;
                Assert.False(StreamCryptography.Verify(new MemoryStream(data), data.Length, signature, publicKey));
            }
        }
    }
}
