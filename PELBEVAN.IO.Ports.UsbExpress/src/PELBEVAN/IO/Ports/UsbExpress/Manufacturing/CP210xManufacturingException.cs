/*
 * Turns a native CP210x status code into an exception that keeps the code and names it in the
 * message.
 */
namespace PELBEVAN.IO.Ports.UsbExpress.Manufacturing
{
    using System;

    /// <summary>
    /// CP210xManufacturing例外クラス
    /// </summary>
    internal class CP210xManufacturingException : Exception
    {
        internal CP210xManufacturingException(NativeMethods.CP210x_STATUS errorCode)
            : base(GetMessage(errorCode))
        {
            this.ErrorCode = errorCode;
        }

        static string GetMessage(NativeMethods.CP210x_STATUS errorCode)
        {
            // IsDefined matches the numeric value against the declared members, so any other value
            // falls through to the generic text.
            if (Enum.IsDefined(typeof(NativeMethods.CP210x_STATUS), errorCode)) { return errorCode.ToString(); }
            return string.Format("Unknown ErrorCode({0})", errorCode);
        }

        /// <summary>
        /// エラーコードを取得
        /// </summary>
        internal NativeMethods.CP210x_STATUS ErrorCode { get; private set; }
    }
}
