/*
 * Byte values for carriage return, line feed, acknowledge and negative acknowledge.
 */
namespace PELBEVAN.IO.Ports
{
    public enum ControlChar : byte
    {
        CR = 0x0D,
        LF = 0x0A,
        ACK = 0x06,
        NAK = 0x15,
    }
}
