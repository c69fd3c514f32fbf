/*
 * Parses the fixed-layout header of a headered binary image and, when asked, copies and checks its
 * payload. ReadHeader reads the fields in order as little-endian integers, rejects a
 * parameter-list length other than 120, and verifies a CRC-32 over every byte before the stored
 * header CRC. Load also requires DataStream to be set beforehand, copies the rest of the input
 * into it, and checks its length and CRC against the header. The path and byte-array overloads all
 * end in the stream versions.
 */
using System;
using System.IO;
using System.Text;

namespace PELBEVAN.Utilities
{
    [Flags]
    public enum TbfFeatures : byte
    {
        OemCodeChangeEnable = 0x80,
        BootStrapChangeEnable = 0x40,
        RevisionMaskEnable = 0x01
    }

    public class Tbf
    {
        private const int tbfIdLength = 4;
        private const ushort parameterListLength = 120;
        private const int vendorIdMaxLength = 8;
        private const int productIdMaxLength = 16;
        private const ushort downloadSequenceCount = 0;
        private const int revisionMaxLength = 8;
        /// <summary>
        /// Added to each revision byte when RevisionMaskEnable is set; byte addition wraps, so 200
        /// + 122 = 322 is stored as 66.
        /// </summary>
        private const int revisionBytesShift = 122;

        public const int DisplayStringMaxLength = 24;

        public Tbf()
        {
        }

        /// <summary>
        /// ファイルの実データを格納するStream。
        /// この変数を設定しないとLoadは失敗する。
        /// </summary>
        public Stream DataStream { get; set; }

        public byte[] TbfIdBytes { get; private set; }
        public string TbfId
        {
            get { return Encoding.ASCII.GetString(TbfIdBytes); }
        }

        public uint DataLength { get; set; }

        public uint DataCrc { get; set; }

        public uint DataLengthPerCommand { get; set; }

        public byte DeviceType { get; set; }

        public byte IfType { get; set; }

        /// <summary>
        /// Pads with spaces, then cuts to exactly length: ("AB", 4) gives "AB  " and ("ABCDEF", 4)
        /// gives "ABCD". Characters outside ASCII become '?'.
        /// </summary>
        private byte[] StringToAcsiiBytes(string str, int length)
        {
            str = str.PadRight(length, ' ');
            str = str.Substring(0, length);
            return Encoding.ASCII.GetBytes(str);
        }

        public byte[] VendorIdBytes { get; protected set; }
        public string VendorId
        {
            get { return Encoding.ASCII.GetString(VendorIdBytes); }
        }

        public byte[] ProductIdBytes { get; protected set; }
        public string ProductId
        {
            get { return Encoding.ASCII.GetString(ProductIdBytes); }
        }

        public byte[] RevisionBytes { get; protected set; }
        public string Revision
        {
            get
            {
                // Works on a copy, so RevisionBytes keeps the stored bytes and repeated reads
                // return the same string.
                var clone = (byte[])RevisionBytes.Clone();
                if (Features.HasFlag(TbfFeatures.RevisionMaskEnable))
                {
                    for (int i = 0; i < clone.Length; i++)
                    {
                        clone[i] += revisionBytesShift;
                    }
                }

                return Encoding.ASCII.GetString(clone);
            }
        }

        public ushort DriveCode { get; set; }

        public ushort OemCode { get; set; }

        public byte[] DateCodeMonth { get; set; }
        public byte[] DateCodeDay { get; set; }
        public byte[] DateCodeYear { get; set; }

        public TbfFeatures Features { get; set; }

        public string DisplayString { get; set; }

        public ushort SignatureLength { get; set; }

        // 指定Readerからヘッダー部分を読み込む
        private void ReadHeader(RestrictableBinaryReader reader)
        {
            TbfIdBytes = reader.ReadBytes(tbfIdLength);
            // The second field must equal 120; otherwise InvalidDataException is thrown before any
            // later field is read.
            if (parameterListLength != reader.ReadUInt16())
            {
                throw new InvalidDataException();
            }

            reader.ReadBytes(2); // ダウンロードシーケンス使用本数, (96:3000), (120:TD-01P)
            DataLength = reader.ReadUInt32();
            DataCrc = reader.ReadUInt32();
            DataLengthPerCommand = reader.ReadUInt32();
            DeviceType = reader.ReadByte();
            IfType = reader.ReadByte();
            reader.ReadBytes(2); // アライメント
            VendorIdBytes = reader.ReadBytes(vendorIdMaxLength);
            ProductIdBytes = reader.ReadBytes(productIdMaxLength);
            RevisionBytes = reader.ReadBytes(revisionMaxLength);
            if (RevisionBytes.Length < revisionMaxLength)
            {
                var lacked = revisionMaxLength - RevisionBytes.Length;
                reader.ReadBytes(lacked);
            }
            DriveCode = reader.ReadUInt16();
            OemCode = reader.ReadUInt16();
            DateCodeMonth = reader.ReadBytes(2);
            DateCodeDay = reader.ReadBytes(2);
            DateCodeYear = reader.ReadBytes(2);
            reader.ReadBytes(2); // スロット番号、アライメント（3000のみ）
            // The 32-bit value is cast to a byte-based enum, so in the default unchecked context
            // only its low 8 bits are kept.
            this.Features = (TbfFeatures)reader.ReadUInt32();
            DisplayString = reader.ReadString(DisplayStringMaxLength);
            reader.ReadBytes(26); // アライメント、拡張領域
            SignatureLength = reader.ReadUInt16();

            // ヘッダーのCRCを検証する
            var headerLength = reader.BaseStream.Position;
            // headerLength is the offset of this CRC field, so the CRC covers bytes 0 to
            // headerLength - 1, which requires a seekable stream whose header starts at position
            // 0. The position is then restored just past the CRC, so the data read begins there.
            var headerCrc = reader.ReadUInt32();
            var dataPosition = reader.BaseStream.Position;
            reader.BaseStream.Position = 0;
            var calcedHeaderCrc = Security.Crc32.Get(reader.BaseStream, headerLength);
            if (headerCrc != calcedHeaderCrc)
            {
                throw new InvalidDataException();
            }
            reader.BaseStream.Position = dataPosition;
        }

        // 指定Readerからデータ部分を読み込む
        private void ReadData(Stream inputStream)
        {
            // Everything after the header is copied, and the check uses DataStream.Length, so
            // DataStream must start empty or its earlier bytes count toward DataLength.
            inputStream.CopyTo(DataStream);
            if (DataStream.Length != DataLength)
            {
                throw new InvalidDataException("データ長不一致");
            }

            // The CRC is computed over DataLength bytes from the start, and the stream is rewound
            // afterwards so the caller reads from offset 0.
            DataStream.Seek(0, SeekOrigin.Begin);
            var calcedCrc = Security.Crc32.Get(DataStream, DataLength);
            if (DataCrc != calcedCrc)
            {
                throw new InvalidDataException("CRC不一致");
            }
            DataStream.Seek(0, SeekOrigin.Begin);
        }

        public void LoadHeaderOnly(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open,
                FileAccess.Read, FileShare.Read))
            {
                LoadHeaderOnly(stream);
            }
        }

        public void LoadHeaderOnly(byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer))
            {
                LoadHeaderOnly(stream);
            }
        }

        public void LoadHeaderOnly(Stream inputStream)
        {
            // restrictedブロックより外では入力ストリーム(inputStream)を閉じない
            using (var reader = new RestrictableBinaryReader(inputStream))
            {
                ReadHeader(reader);
            }
        }

        public void Load(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open,
                FileAccess.Read, FileShare.Read))
            {
                Load(stream);
            }
        }

        public void Load(byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer))
            {
                Load(stream);
            }
        }


        public void Load(Stream inputStream)
        {
            // Checked before any read, so a missing DataStream fails without consuming input.
            if (DataStream == null)
            {
                throw new InvalidOperationException();
            }

            // restrictedブロックより外では入力ストリーム(inputStream)を閉じない
            using (var reader = new RestrictableBinaryReader(inputStream))
            {
                ReadHeader(reader);
                using (var dataReader = new BinaryReader(inputStream))
                {
                    // The payload is read from inputStream directly, continuing from where
                    // ReadHeader left the position.
                    ReadData(inputStream);
                    return;
                }
            }
        }
    }
}
