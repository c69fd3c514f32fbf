/*
 * Metadata for one transferred file: name, optional size, timestamp.
 */
using System;

namespace PELBEVAN.IO.Ports
{
    public class YModemDataInfo
    {
        public string Name { get; set; }
        public int? Size { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
