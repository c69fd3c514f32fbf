/*
 * Returns the size a string would take when drawn in the given typeface and size, using the
 * current culture and left-to-right flow. The brush is only required by the FormattedText
 * constructor and does not affect the measurement.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// FormattedTextヘルパー
    /// </summary>
    public static class FormattedTextHelper
    {
        /// <summary>
        /// 与えられた文字列を描画する場合のサイズを計算する
        /// </summary>
        /// <param name="text">文字列</param>
        /// <param name="typeface">フォント</param>
        /// <param name="fontSize">フォントサイズ</param>
        /// <returns>描画サイズ</returns>
        public static Size MeasureStringSize(string text, Typeface typeface, double fontSize)
        {
            var ft = new FormattedText(
                        text,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        typeface,
                        fontSize,
                        Brushes.White);

            // FormattedText.Width excludes trailing whitespace. Height covers every line when the
            // text contains line breaks.
            return new Size(ft.Width, ft.Height);
        }
    }
}
