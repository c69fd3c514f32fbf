/*
 * Exceptions raised by the YModem transfer code. A base type carries a message, and three subtypes
 * carry fixed messages: running out of send retries, an out-of-order block number, and a CAN from
 * the other side.
 */
using System;

namespace PELBEVAN.IO.Ports
{
    public class XModemException : Exception
    {
        public XModemException(string message) : base(message)
        {
        }
    }

    public class XModemRetryOverException : XModemException
    {
        private static string message = "リトライ上限超過";
        public XModemRetryOverException() : base(message)
        {
        }
    }

    public class XModemSequnceErrorException : XModemException
    {
        private static string message = "シーケンスエラー";
        public XModemSequnceErrorException() : base(message)
        {
        }
    }

    public class XModemCanceledException : XModemException
    {
        private static string message = "CAN受信";
        public XModemCanceledException() : base(message)
        {
        }
    }
}
