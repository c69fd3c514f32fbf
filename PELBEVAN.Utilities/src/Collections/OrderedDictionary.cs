/*
 * Keeps key/value pairs in insertion order and still allows lookup by key, backed by a keyed
 * collection that holds each pair once, indexed by its key. Generic members act on that collection
 * directly. The explicit non-generic IDictionary and IOrderedDictionary members cast their object
 * arguments and forward to the generic ones, and their enumerators wrap the generic enumerator.
 * Add appends, Insert places a pair at a position, and replacing a value by key or index leaves
 * the pair where it is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

namespace PELBEVAN.Utilities.Collections
{
	/// <summary>
	/// 文書順序保証つきディクショナリ。
	/// </summary>
	public class OrderedDictionary<TKey, TValue>
		: IOrderedDictionary<TKey, TValue>, IOrderedDictionary
	{
		private _KeyedCollection<TKey, TValue> keyedCollection
			= new _KeyedCollection<TKey, TValue>();

		public OrderedDictionary()
		{
		}

		/// <summary>
		/// Copies the source's pairs in the source's order; a null source yields an empty
		/// dictionary. Reference-type keys and values are shared with the source, not cloned.
		/// </summary>
		public OrderedDictionary(OrderedDictionary<TKey, TValue> source)
		{
			if (source != null)
			{
				foreach (var pair in source.keyedCollection)
				{
					this.Add(pair);
				}
			}
		}


		public void Clear()
		{
			keyedCollection.Clear();
		}

		public int Count { get { return keyedCollection.Count; } }
		public bool IsSynchronized { get { return false; } }
		public bool IsFixedSize { get { return false; } }
		public bool IsReadOnly { get { return false; } }


		/// <summary>
		/// Matches on both key and value, so a present key with a different value returns false.
		/// </summary>
		public bool Contains(KeyValuePair<TKey, TValue> pair)
		{
			return keyedCollection.Contains(pair);
		}


		public bool ContainsKey(TKey key)
		{
			return keyedCollection.Contains(key);
		}


		public ICollection<TKey> Keys
		{
			// Returns a snapshot array in order; later changes to the dictionary do not show in
			// it.
			get { return keyedCollection.Select(x => x.Key).ToArray(); }
		}


		public ICollection<TValue> Values
		{
			get { return keyedCollection.Select(x => x.Value).ToArray(); }
		}


		public bool TryGetValue(TKey key, out TValue value)
		{
			if (keyedCollection.Contains(key))
			{
				value = keyedCollection[key].Value;
				return true;
			}

			value = default(TValue);
			return false;
		}


		public void Add(TKey key, TValue value)
		{
			this.Add(new KeyValuePair<TKey, TValue>(key, value));
		}


		/// <summary>
		/// A key already present makes the keyed collection throw ArgumentException, so duplicate
		/// keys are never stored.
		/// </summary>
		public void Add(KeyValuePair<TKey, TValue> pair)
		{
			this.keyedCollection.Add(pair);
		}


		public bool Remove(TKey key)
		{
			return keyedCollection.Remove(key);
		}


		public bool Remove(KeyValuePair<TKey, TValue> pair)
		{
			return keyedCollection.Remove(pair);
		}


		/// <summary>
		/// Reads the pair at the index and removes it by value equality; since keys are unique, the
		/// matching pair is the one at that index.
		/// </summary>
		public void RemoveAt(int index)
		{
			var pair = keyedCollection[index];
			this.Remove(pair);
		}


		public void Insert(int index, TKey key, TValue value)
		{
			var pair = new KeyValuePair<TKey, TValue>(key, value);
			keyedCollection.Insert(index, pair);
		}


		public TValue this[TKey key]
		{
			get
			{
				return this.keyedCollection[key].Value;
			}

			set
			{
				// Unlike Dictionary, a missing key is not added but throws KeyNotFoundException;
				// an existing key is replaced in place, its position found with IndexOf, which is
				// a linear scan.
				int index = keyedCollection.Contains(key) ? keyedCollection.IndexOf(keyedCollection[key]) : -1;
				if (index < 0) throw new KeyNotFoundException();
				keyedCollection[index] = new KeyValuePair<TKey, TValue>(key, value);
			}
		}


		public TValue this[int index]
		{
			get
			{
				return this.keyedCollection[index].Value;
			}

			set
			{
				// Keeps the existing key at that index and swaps only the value, so the order does
				// not change.
				this.keyedCollection[index] = new KeyValuePair<TKey, TValue>(this.keyedCollection[index].Key, value);
			}
		}


		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] pairs, int index)
		{
			keyedCollection.CopyTo(pairs, index);
		}


		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)keyedCollection).CopyTo(array, index);
		}

		object ICollection.SyncRoot
		{
			get { return ((ICollection)keyedCollection).SyncRoot; }
		}

		object IOrderedDictionary.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				this[index] = (TValue)value;
			}
		}

		void IOrderedDictionary.Insert(int index, object key, object value)
		{
			this.Insert(index, (TKey)key, (TValue)value);
		}

		void IOrderedDictionary.RemoveAt(int index)
		{
			this.RemoveAt(index);
		}

		IDictionaryEnumerator IOrderedDictionary.GetEnumerator()
		{
			return new DictionaryEnumerator(this.GetEnumerator());
		}

		IDictionaryEnumerator IDictionary.GetEnumerator()
		{
			return new DictionaryEnumerator(this.GetEnumerator());
		}

		bool IDictionary.Contains(object key)
		{
			// A null key, or one of another type, returns false instead of throwing.
			return key is TKey && this.ContainsKey((TKey)key);
		}

		ICollection IDictionary.Keys
		{
			get { return keyedCollection.Select(x => x.Key).ToArray(); }
		}

		ICollection IDictionary.Values
		{
			get { return keyedCollection.Select(x => x.Value).ToArray(); }
		}

		object IDictionary.this[object key]
		{
			get
			{
				// Object arguments are cast straight to TKey and TValue, so a mismatched type
				// throws InvalidCastException.
				return this[(TKey)key];
			}
			set
			{
				this[(TKey)key] = (TValue)value;
			}
		}

		void IDictionary.Add(object key, object value)
		{
			this.Add((TKey)key, (TValue)value);
		}

		void IDictionary.Remove(object key)
		{
			this.Remove((TKey)key);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return keyedCollection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}


		/// <summary>
		/// Adapts the generic pair enumerator to IDictionaryEnumerator; Entry, Key and Value all
		/// read the wrapped Current, so they are valid only after MoveNext returns true.
		/// </summary>
		private class DictionaryEnumerator : IDictionaryEnumerator
		{
			private readonly IEnumerator<KeyValuePair<TKey, TValue>> enumerator;

			public DictionaryEnumerator(IEnumerator<KeyValuePair<TKey, TValue>> enumerator)
			{
				this.enumerator = enumerator;
			}

			public DictionaryEntry Entry
			{
				get { return new DictionaryEntry(enumerator.Current.Key, enumerator.Current.Value); }
			}

			public object Key { get { return enumerator.Current.Key; } }
			public object Value { get { return enumerator.Current.Value; } }
			public object Current { get { return this.Entry; } }

			public bool MoveNext()
			{
				return enumerator.MoveNext();
			}

			public void Reset()
			{
				enumerator.Reset();
			}
		}
	}
}
