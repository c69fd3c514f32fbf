/*
 * Pairs a stream holding a transferred file's bytes with its name, optional size and timestamp.
 * The name-only constructor leaves the size unset.
 */
using System.IO;

using PELBEVAN.Utilities;

using PELBEVAN.Security;

namespace PELBEVAN.IO.Ports
{
    public class YModemData
    {
        public YModemData(Stream stream, string fileName)
        {
            this.Stream = stream;
            this.Property = new YModemDataInfo { Name = fileName};
        }

        public YModemData(Stream stream, YModemDataInfo dataInfo)
        {
            this.Stream = stream;
            this.Property = dataInfo;
        }

        public Stream Stream { get; }
        public YModemDataInfo Property { get; }
    }
}
