/*
 * Generic ordered-dictionary contract that adds typed add, insert-at-position and by-index value
 * access to the non-generic IOrderedDictionary.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace PELBEVAN.Utilities.Collections
{
	interface IOrderedDictionary<TKey, TValue>
		: IOrderedDictionary, IDictionary<TKey, TValue>
	{
		void Add(TKey key, TValue value);
		void Insert(int index, TKey key, TValue value);
		new TValue this[int index] { get; set; }
	}
}
