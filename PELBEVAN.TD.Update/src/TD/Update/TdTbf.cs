/*
 * Wraps the Tbf reader so that a file path, byte array or stream can be read either in full or
 * header only, and exposes the revision and OEM code as typed values. Each constructor sets an
 * empty memory stream as DataStream, then calls Load or LoadHeaderOnly according to dataLoad.
 */
using System.IO;
using System.Security.Cryptography;
using PELBEVAN.Utilities;

namespace PELBEVAN.TD.Update
{
    public class TdTbf : Tbf
    {
        /// <summary>ヘッダのみ取得する場合は dataLoad=false を指定</summary>
        public TdTbf(string filePath) : this(filePath, false)
        {}
        /// <summary>ヘッダのみ取得する場合は dataLoad=false を指定</summary>
        public TdTbf(byte[] array) : this(array, false)
        {}
        /// <summary>ヘッダのみ取得する場合は dataLoad=false を指定</summary>
        public TdTbf(Stream inputStream) : this(inputStream, false)
        {}
        /// <summary>
        /// The one-argument constructors pass false here, so by default only the header is read.
        /// </summary>
        public TdTbf(string filePath, bool dataLoad)
        {
            DataStream = new MemoryStream();

            if (dataLoad) Load(filePath);
            else LoadHeaderOnly(filePath);
        }
        public TdTbf(byte[] array, bool dataLoad)
        {
            DataStream = new MemoryStream();

            if (dataLoad) Load(array);
            else LoadHeaderOnly(array);
        }
        public TdTbf(Stream inputStream, bool dataLoad)
        {
            DataStream = new MemoryStream();

            if (dataLoad) Load(inputStream);
            else LoadHeaderOnly(inputStream);
        }

        /// <summary>
        /// Hides the base Revision and parses it through TdVersion.Parse on every get, so nothing
        /// is cached.
        /// </summary>
        public new TdVersion Revision { get { return TdVersion.Parse(base.Revision); } }
        /// <summary>
        /// Hides the base member of the same name and returns its value cast to OemCode.
        /// </summary>
        public new OemCode OemCode { get { return (OemCode)base.OemCode; } }
    }
}
