/*
 * Splits one line of text into fields with the VB TextFieldParser, which keeps separators inside
 * double-quoted fields; only the first line of the text is read.
 */
using System.Runtime.CompilerServices;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using System.Text;

namespace PELBEVAN.Utilities.StringHelper
{
	public static class StringExtension
	{
		/// <summary>
		/// 文字列を、指定した文字列で区切られた部分文字列に分割する。
		/// ダブルクォーテーションでクォートされた部分は、全体を、ひとつの文字列と認識するので、
		/// 区切り文字としては扱わない。
		/// </summary>
		public static string[] SplitWithQuotation(this string text, string[] separator)
		{
			using (var parser = new TextFieldParser(new MemoryStream(Encoding.UTF8.GetBytes(text))))
			{
				parser.Delimiters = separator;
				return parser.ReadFields();
			}
		}
	}
}
