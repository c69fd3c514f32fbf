/*
 * Declares the ANSI entry points of the kernel32 INI-profile functions used by IniFile; with
 * CharSet.Ansi, every string and the StringBuilder buffer are marshalled as ANSI text.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace PELBEVAN.Utilities
{
    class IniFileInterop
    {
        [DllImport("kernel32.DLL", EntryPoint = "WritePrivateProfileStringA", CharSet = CharSet.Ansi)]
        public static extern uint WritePrivateProfileString(
            string sectionName, string keyName, string value, string fileName);

        /// <summary>
        /// nSize is the buffer size in characters, and the return value is the number of characters
        /// copied into returnedString.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA", CharSet = CharSet.Ansi)]
        public static extern uint GetPrivateProfileString(
            string sectionName, string keyName, string defaultValue, StringBuilder returnedString, uint nSize, string fileName);

        [DllImport("kernel32.DLL", EntryPoint = "GetPrivateProfileIntA", CharSet = CharSet.Ansi)]
        public static extern uint GetPrivateProfileInt(
            string sectionName, string keyName, int defaultValue, string fileName);
    }
}
