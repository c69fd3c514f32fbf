/*
 * Converts SIUSBXP return codes into exceptions whose message is the type name and the code, for
 * example "UsbExpressDeviceException : ReadTimedOut". Test accepts only Success. TestForAsync also
 * accepts IoPending and returns false for it, so an overlapped call can tell a pending operation
 * from a finished one.
 */
namespace PELBEVAN.IO.Ports.UsbExpress
{
    using SIUSBXP_DLL;

    /// <summary>
    /// UsbExpressDevice例外
    /// </summary>
    public class UsbExpressDeviceException : SerialException
    {
        public UsbExpressDeviceException(SIUSBXP.SI_ERROR_CODE errorCode)
            : base(string.Format("{0} : {1}", typeof(UsbExpressDeviceException).Name, errorCode))
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// エラーコードを取得
        /// </summary>
        public SIUSBXP.SI_ERROR_CODE ErrorCode { get; private set; }

        public static void Test(SIUSBXP.SI_ERROR_CODE errorCode)
        {
            // Every code other than Success becomes an exception that carries the code.
            if (errorCode != SIUSBXP.SI_ERROR_CODE.Success) { throw new UsbExpressDeviceException(errorCode); }
        }

        public static bool TestForAsync(SIUSBXP.SI_ERROR_CODE errorCode)
        {
            if (errorCode == SIUSBXP.SI_ERROR_CODE.Success) { return true; }
            // IoPending returns false instead of throwing, and every other code reaches the throw
            // below.
            if (errorCode == SIUSBXP.SI_ERROR_CODE.IoPending) { return false; }

            throw new UsbExpressDeviceException(errorCode);
        }
    }
}
