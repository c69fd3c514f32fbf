/*
 * Base exception for serial port errors, with read and write timeout subtypes that carry no
 * message.
 */
using System;

namespace PELBEVAN.IO.Ports
{
    public class SerialException : Exception
    {
        [Obsolete]
        protected SerialException(){}
        protected SerialException(string message) : base(message) { }
    }

    public class SerialReadTimeoutException : SerialException
    {
    }

    public class SerialWriteTimeoutException : SerialException
    {
    }
}
