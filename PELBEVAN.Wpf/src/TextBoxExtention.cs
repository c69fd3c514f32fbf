/*
 * Places the caret at a given index with an empty selection. The integer value of AppendToEnd is
 * read as a request to go to the end of the current text.
 */
using System.Windows.Controls;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// TextBoxの拡張
    /// </summary>
    public static class TextBoxExtention
    {
        public static void SetCursorPosition(this TextBox textBox, CursorPosition cursorPosition)
        {
            SetCursorPosition(textBox, (int)cursorPosition);
        }
        public static void SetCursorPosition(this TextBox textBox, int cursorPosition)
        {
            int end;
            // Any other value, including other CursorPosition members, is used as the character
            // index as it is.
            if (cursorPosition != (int)CursorPosition.AppendToEnd)
            {
                end = cursorPosition;
            }
            else
            {
                end = textBox.Text.Length;
            }
            var start = end;
            textBox.Select(start, 0);
            textBox.CaretIndex = start;
        }
    }
}
