/*
 * A wrapper around one dictionary. A null argument gets an empty one, and GetDictionary hands back
 * that same instance, so writes through either side are seen by both. The indexer throws
 * KeyNotFoundException on a missing key; TryGetValue does not.
 */
using System;
using System.Collections.Generic;

namespace GalraLin.SDK
{
	/// <summary>
	/// Base of every model: a typed view over one dictionary, kept by reference.
	/// </summary>
	[Serializable]
	public class NZObject<TKey, TValue>
	{
		protected Dictionary<TKey, TValue> _dictionary;

		public NZObject()
		{
			_dictionary = new Dictionary<TKey, TValue>();
		}

		public NZObject(Dictionary<TKey, TValue> dic)
		{
			_dictionary = dic ?? new Dictionary<TKey, TValue>();
		}

		public TValue this[TKey key]
		{
			get { return _dictionary[key]; }
			set { _dictionary[key] = value; }
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return _dictionary.TryGetValue(key, out value);
		}

		public bool ContainsKey(TKey key)
		{
			return _dictionary.ContainsKey(key);
		}

		public virtual Dictionary<TKey, TValue> GetDictionary()
		{
			return _dictionary;
		}
	}
}
