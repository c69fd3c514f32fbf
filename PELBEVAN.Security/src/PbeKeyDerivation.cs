/*
 * Turns a passphrase and an optional salt into a key and IV by chaining hashes, or fills both with
 * random bytes, and holds them encrypted in process memory. A derive method must run before Key or
 * Iv is read. Each run replaces the key and IV, and passphrase runs also replace Salt. The hash
 * algorithm is kept for the object's whole life and is disposed with it.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PELBEVAN.Security
{
    public class PbeKeyDerivation : IDisposable
    {
        private bool disposed;

        private const int minimumSaltLength = 8;

        private const int defaultKeyLength = 32;

        private const int defaultIvLength = 16;

        /// <summary>
        /// Used for every chained hash round and released by Dispose(true).
        /// </summary>
        private HashAlgorithm hashAlgorithm;

        /// <summary>
        /// Held in ProtectedMemory-encrypted form, so only the copies returned by the getter are
        /// plain. ProtectedMemory needs lengths that are multiples of 16 bytes, which the defaults
        /// of 32 and 16 meet.
        /// </summary>
        private byte[] key;

        private byte[] iv;

        public int KeyLength { get; private set; }

        public int IvLength { get; private set; }

        public bool NoSalt { get; set; }

        public PbeKeyDerivation()
            : this(defaultKeyLength, defaultIvLength)
        {
        }

        public PbeKeyDerivation(int keyLength, int ivLength)
            : this(keyLength, ivLength, new SHA256Cng())
        {
        }

        public PbeKeyDerivation(int keyLength, int ivLength, HashAlgorithm hashAlgorithm)
        {
            this.KeyLength = keyLength;
            this.IvLength = ivLength;
            this.hashAlgorithm = hashAlgorithm;
        }

        ~PbeKeyDerivation()
        {
            this.Dispose(false);
        }

        public byte[] Salt { get; private set; }

        public byte[] Key
        {
            get
            {
                // Decrypting a copy leaves the stored field encrypted. Reading before a derive
                // method has run fails because the field is still null.
                var copy = this.key.Take(this.key.Length).ToArray();
                ProtectedMemory.Unprotect(copy, MemoryProtectionScope.SameProcess);
                return copy;
            }

            private set
            {
                // The caller's array itself is encrypted in place, not a copy of it.
                this.key = value;
                ProtectedMemory.Protect(this.key, MemoryProtectionScope.SameProcess);
            }
        }

        public byte[] Iv
        {
            get
            {
                var copy = this.iv.Take(this.iv.Length).ToArray();
                ProtectedMemory.Unprotect(copy, MemoryProtectionScope.SameProcess);
                return copy;
            }

            private set
            {
                this.iv = value;
                ProtectedMemory.Protect(this.iv, MemoryProtectionScope.SameProcess);
            }
        }

        public byte[] GenerateSalt()
        {
            // Always 8 random bytes, the shortest salt the derive method accepts.
            var salt = new byte[minimumSaltLength];

            using (var randomNumberGenerator = RandomNumberGenerator.Create())
            {
                randomNumberGenerator.GetBytes(salt);
            }

            return salt;
        }

        /// <summary>
        /// Sets a random key and IV with no passphrase, and leaves Salt as it was.
        /// </summary>
        internal void DeriveKeyAndIvWithoutPassphase()
        {
            using (var randomNumberGenerator = RandomNumberGenerator.Create())
            {
                var key = new byte[this.KeyLength];
                var iv = new byte[this.IvLength];

                randomNumberGenerator.GetBytes(key);
                randomNumberGenerator.GetBytes(iv);

                this.Key = key;
                this.Iv = iv;
            }
        }

        public void DeriveKeyAndIv(string passphase)
        {
            // With NoSalt set, the salt is null, which the overload below treats as empty.
            var salt = this.NoSalt ? null : this.GenerateSalt();
            this.DeriveKeyAndIv(passphase, salt);
        }

        public void DeriveKeyAndIv(string passphase, byte[] salt)
        {
            // A non-null salt shorter than 8 bytes is rejected, and a null salt becomes an empty
            // array.
            if (salt != null
             && salt.Length < minimumSaltLength)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (salt == null)
            {
                salt = new byte[0];
            }

            var passphaseBytes = Encoding.UTF8.GetBytes(passphase);
            var result = new byte[0].AsEnumerable();
            var preresult = new byte[0];
            var required = this.KeyLength + this.IvLength;

            // Each round hashes the previous digest, the passphrase bytes and the salt, then
            // appends the new digest until enough bytes exist. With SHA-256 (32 bytes per digest)
            // and the default 32+16=48 bytes required, two rounds give 64 bytes. The key is bytes
            // 0–31, the IV is bytes 32–47, and the rest is dropped.
            while (result.Count() < required)
            {
                var data = preresult.Concat(passphaseBytes).Concat(salt).ToArray();
                preresult = this.hashAlgorithm.ComputeHash(data);

                result = result.Concat(preresult);
            }

            this.Key = result.Skip(0).Take(this.KeyLength).ToArray();
            this.Iv = result.Skip(this.KeyLength).Take(this.IvLength).ToArray();
            this.Salt = salt;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            // Only when called from Dispose is the hash object released; the finalizer path just
            // marks the object disposed.
            if (disposing)
            {
                this.hashAlgorithm.Dispose();
            }

            this.disposed = true;
        }
    }
}
