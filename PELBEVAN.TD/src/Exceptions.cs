/*
 * Defines a layered exception hierarchy for TD command communication, so callers can catch errors
 * at the depth they need. TdException is the abstract root, TdCommandException covers command
 * execution, and TdCommandResponseException covers bad responses, with the NAK and timeout
 * exceptions both deriving from it. Each constructor passes its message and inner exception on to
 * System.Exception, and the overloads that omit a message supply a default text for their class.
 */
using System;

namespace PELBEVAN.TD
{
    #region TdException

    /// <summary>
    /// TD-500系の通信に関する例外
    /// </summary>
    public abstract class TdException : Exception
    {
        /// <summary>
        /// Abstract, so only the derived command exceptions can be thrown, and a catch on this type
        /// handles every exception defined in the file.
        /// </summary>
        public TdException(string message) : base(message) { }

        public TdException(string message, Exception ex) : base(message, ex) { }
    }

    #endregion


    #region TdCommandException

    /// <summary>
    /// TDコマンド実行時の通信に関する例外
    /// </summary>
    public class TdCommandException : TdException
    {

        #region コンストラクタ

        public TdCommandException(string message) : base(message) { }

        public TdCommandException(string message, Exception ex) : base(message, ex) { }

        public TdCommandException(Exception ex) : this("TDコマンド実行時に例外が発生しました。", ex) { }

        #endregion

    }

    #endregion


    #region TdCommandResponseException

    /// <summary>
    /// TDコマンドのレスポンスに関する例外
    /// </summary>
    public class TdCommandResponseException : TdCommandException
    {
        /// <summary>
        /// Private, so the derived classes cannot see it, and each of them declares its own default
        /// text.
        /// </summary>
        private const string defaultMessage = "TDコマンドのレスポンスが不正です。";

        #region コンストラクタ

        public TdCommandResponseException(string message) : base(message) { }

        public TdCommandResponseException(string message, Exception ex) : base(message, ex) { }

        public TdCommandResponseException(Exception ex) : this(defaultMessage, ex) { }

        #endregion
    }

    #endregion


    #region TdCommandNakException

    /// <summary>
    /// TD-500/1000との通信中にNAKを受信した場合の例外
    /// </summary>
    public class TdCommandNakException : TdCommandResponseException
    {
        private const string defaultMessage = "TDコマンド実行時にNAKを受信しました。";

        #region コンストラクタ

        public TdCommandNakException() : base(defaultMessage) { }

        public TdCommandNakException(string message) : base(message) { }

        public TdCommandNakException(string message, Exception ex) : base(message, ex) { }

        public TdCommandNakException(Exception ex) : this(defaultMessage, ex) { }

        #endregion

    }

    #endregion


    #region TdCommandTimeoutException

    /// <summary>
    /// Derives from the response exception, so a handler for TdCommandResponseException catches
    /// timeouts just as it catches NAKs.
    /// </summary>
    public class TdCommandTimeoutException : TdCommandResponseException
    {
        private const string defaultMessage = "TDコマンド実行がタイムアウトしました。";

        #region コンストラクタ

        public TdCommandTimeoutException() : base(defaultMessage) { }

        public TdCommandTimeoutException(string message) : base(message) { }

        public TdCommandTimeoutException(string message, Exception ex) : base(message, ex) { }

        public TdCommandTimeoutException(Exception ex) : this(defaultMessage, ex) { }

        #endregion
    }

    #endregion
}
