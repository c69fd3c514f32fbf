using System.Collections;
using System.Collections.Generic;

namespace PELBEVAN.Utilities.EnumeratorHelper
{
	public static class EnumeratorExtension
	{
		/// <summary>
		/// ジェネリック列挙子用に、
		/// この列挙子で列挙するジェネリック Enumerableを作っています。
		/// foreach文などで使えるようになります。
		/// </summary>
		public static IEnumerable<T> ToIEnumerable<T>(this IEnumerator<T> enumerator)
		{
			// Consumes the enumerator it is given, so the sequence can only be walked once.
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}
		
		
		/// <summary>
		/// 非ジェネリック列挙子用、
		/// この列挙子で列挙するジェネリック Enumerableを作っています。
		/// foreach文などで使えるようになります。
		/// </summary>
		public static IEnumerable<T> ToIEnumerable<T>(this IEnumerator enumerator)
		{
			while (enumerator.MoveNext())
			{
				yield return (T)enumerator.Current;
			}
		}
		
		
		/// <summary>
		/// 非ジェネリック Enumerable用、
		/// この列挙子で列挙するジェネリック Enumerableを作っています。
		/// foreach文等で使えます。
		/// </summary>
		public static IEnumerable<T> ToIEnumerable<T>(this IEnumerable enumerable)
		{
			// Every enumeration of the result shares one enumerator, so it can also be walked only
			// once.
			return enumerable.GetEnumerator().ToIEnumerable<T>();
		}
	}
}
