using System;
using System.Reflection;

namespace PELBEVAN.Utilities
{
    public static class ParseHelper
    {
        /// <summary>TimeSpanに変換できない場合は、defaultValueを返す。</summary>
        /// <param name="s">TimeSpanに変換する文字列</param>
        /// <param name="defaultValue">変換できない場合の既定値</param>
        /// <returns>変換後のTimeSpan値</returns>
        public static TimeSpan ParseTimeSpan(string s, TimeSpan defaultValue)
        {
            TimeSpan returnValue;
            if (s != null && TimeSpan.TryParse(s, out returnValue))
                return returnValue;
            else
                return defaultValue;
        }

        // 型の TryParse メソッドで変換する。変換できない場合は defaultValue を返す。
        public static T SafeParse<T>(string s, T defaultValue = default(T))
        {
            //Parameter of TryParse ( string s => arg1, T* result => arg2 )
            var arguments = new object[] { s, null };
            // T must have a public static TryParse(string, out T); otherwise GetMethod returns
            // null and the call throws NullReferenceException.
            bool result = (bool)typeof(T).GetMethod("TryParse", new[] { typeof(string), typeof(T).MakeByRefType() }).Invoke(null, arguments);
            if (!result)
            {
                return defaultValue;
            }
            // Reflection writes the out value back into arguments[1] after Invoke returns.
            return (T)arguments[1];
        }

        public static T SafeParse<T, U>(string s, IFormatProvider formatProvider, U stypes, T defaultValue = default(T))
        {
            //Parameter of TryParse ( string s => arg1, IFormatProvider formatProvider => arg2, DateTimeStyles styles => arg3, T* result => arg4 )
            var arguments = new object[] { s, formatProvider, stypes, null };
            // The type U picks the overload, and a mismatched order finds nothing and throws.
            bool result = (bool)typeof(T).GetMethod("TryParse", new[] { typeof(string), typeof(IFormatProvider), typeof(U), typeof(T).MakeByRefType() }).Invoke(null, arguments);
            if (!result)
            {
                return defaultValue;
            }
            return (T)arguments[3];
        }


        public static T SafeParse<T, U>(string s, U stypes, IFormatProvider formatProvider, T defaultValue = default(T))
        {
            //Parameter of TryParse ( string s => arg1, NumberStyles styles => arg2, IFormatProvider formatProvider => arg3, T* result => arg4 )
            var arguments = new object[] { s, stypes, formatProvider, null };
            // This overload differs only in argument order, with the styles coming before the
            // provider.
            bool result = (bool)typeof(T).GetMethod("TryParse", new[] { typeof(string), typeof(U), typeof(IFormatProvider), typeof(T).MakeByRefType() }).Invoke(null, arguments);
            if (!result)
            {
                return defaultValue;
            }
            return (T)arguments[3];
        }
    }
}
