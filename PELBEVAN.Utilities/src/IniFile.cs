/*
 * Reads and writes string, int and bool settings in a Windows INI file through the kernel32
 * profile functions, using either a given path or a file beside the executable. Strings are
 * written inside double quotes, while ints and bools are written as plain text. The int and bool
 * readers both go through the string reader and fall back to the default value when the text does
 * not parse.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace PELBEVAN.Utilities
{
    public class IniFile
    {
        string fileName;
        readonly int StringBuilderSize = 1024;

        public IniFile()
        {
            // Uses the executable's folder and name with the extension replaced, so Tool.exe gives
            // Tool.ini in the same folder.
            fileName = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath),
                Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath)) + ".ini";
        }

        public IniFile(string fileName)
        {
            this.fileName = fileName;
        }

        // StringTypedSettings
        public void SetValue(string sectionName, string keyName, string value)
        {
            string valueString = "";
            // A null value writes an empty string with no quotes; any other value is wrapped in
            // double quotes, which GetPrivateProfileString removes again when reading.
            if (value != null)
                valueString = "\"" + value + "\"";

            IniFileInterop.WritePrivateProfileString(sectionName, keyName, valueString, fileName);
        }

        public string GetValue(string sectionName, string keyName, string defaultValue)
        {
            // Values are read into a buffer of 1024 characters, so a longer value comes back cut
            // to fit the buffer.
            StringBuilder returnedString = new StringBuilder(this.StringBuilderSize);
            IniFileInterop.GetPrivateProfileString(sectionName, keyName, defaultValue, returnedString, (uint)returnedString.Capacity, fileName);
            return returnedString.ToString();
        }

        // IntTypedSettings
        public void SetValue(string sectionName, string keyName, int value)
        {
            IniFileInterop.WritePrivateProfileString(sectionName, keyName, value.ToString(), fileName);
        }

        public int GetValue(string sectionName, string keyName, int defaultValue)
        {
            // GetPrivateProfileInt returns zero for negative numbers, so the text is parsed here.
            int value;
            return int.TryParse(GetValue(sectionName, keyName, defaultValue.ToString()), out value) ? value : defaultValue;
        }

        // BoolTypedSettings
        public void SetValue(string sectionName, string keyName, bool value)
        {
            IniFileInterop.WritePrivateProfileString(sectionName, keyName, value.ToString(), fileName);
        }

        public bool GetValue(string sectionName, string keyName, bool defaultValue)
        {
            string valueInIni = GetValue(sectionName, keyName, defaultValue.ToString());

            bool returnValue;
            // Text other than "True" or "False" is tried as an integer, where 0 gives false and
            // any other number true, so "1" reads as true; anything else returns the default.
            if (!bool.TryParse(valueInIni, out returnValue))
            {
                int valueInIniInt;
                if (int.TryParse(valueInIni, out valueInIniInt))
                    returnValue = System.Convert.ToBoolean(valueInIniInt);
                else
                    returnValue = defaultValue;
            }

            return returnValue;
        }
    }
}
