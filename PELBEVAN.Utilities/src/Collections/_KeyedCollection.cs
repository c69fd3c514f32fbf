/*
 * Stores key/value pairs in order and indexes them by each pair's own Key, giving both positional
 * and keyed access.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;


namespace PELBEVAN.Utilities.Collections
{
	class _KeyedCollection<TKey, TValue>
		: KeyedCollection<TKey, KeyValuePair<TKey, TValue>>
	{
		protected override TKey GetKeyForItem(KeyValuePair<TKey, TValue> item)
		{
			return item.Key;
		}
	}
}
