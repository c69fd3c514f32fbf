namespace PELBEVAN.Wpf
{
    /// <summary>
    /// TextBoxのカーソル位置の特別な値です
    /// </summary>
    public enum CursorPosition
    {
        /// <summary>
        /// テキストの末尾 (インデックスとしては使えない値)
        /// </summary>
        AppendToEnd = -1,
    }
}
