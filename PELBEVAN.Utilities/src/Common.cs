namespace PELBEVAN.Utilities
{
    /// <summary>
    /// Common クラスはユーティリティが扱う共通の値を保持します。
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// ロガーです。
        /// </summary>
        public static readonly Logger logger = new Logger("Common", Logger.LogLevels.All, Logger.LogLevels.Warn);
    }
}
