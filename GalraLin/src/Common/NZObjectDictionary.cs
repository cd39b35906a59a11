/*
 * Exposes the public fields of the runtime type as a non-generic IDictionary through reflection.
 * Keys are field names and values are the current field values. Keys, Values, Count and
 * enumeration each call GetFields again, so they all see the same field set. Only the read members
 * shown use reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace GalraLin.Common
{
	internal class NZObjectDictionary : IDictionary
	{
		#region Implementation of Single Thread

		public NZObjectDictionary()
		{}

		public void									Clear()												{}
		public void									Add(object key, object value)						{}
		public bool									Contains(object key)								{ return false; }
		public void									Remove(object key)									{}

		public bool									IsReadOnly									{ get { return false; } }
		public bool									IsFixedSize									{ get { return false; } }
		
		public object								this[object key]
		{
			get 
			{ 
				// Casts the key to string, so a key that is not a string throws
				// InvalidCastException. A name with no matching public field gets a null FieldInfo
				// and throws NullReferenceException.
				return this.GetType().GetField((string)key).GetValue(this); 
			} 
			set 
			{

			} 
		}
		
		public ICollection							Keys
		{
			get 
			{
				List<string> result = new List<string>();
				// GetFields() returns every public field, static ones included, and each becomes a
				// key.
				foreach (var field in this.GetType().GetFields())
				{
					result.Add(field.Name);
				}
				return result; 
			}
		}
		
		public ICollection							Values
		{
			get
			{
				List<object> result = new List<object>();
				foreach (var field in this.GetType().GetFields())
				{
					result.Add(field.GetValue(this));
				}
				return result;
			}
		}
		
		public bool									IsSynchronized								{ get { return false; } }
		public object								SyncRoot													{ get { throw new NotSupportedException (); } }
		public int									Count										{ get { return this.GetType().GetFields().Length; } }
		public void									CopyTo(Array array, int index)						{ throw new NotSupportedException (); }
		IEnumerator									IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		public IDictionaryEnumerator				GetEnumerator()
		{
			return new PropertyEnumerator(this);
		}
		/// <summary>
		/// Copies every field's name and value when it is built. Field changes made after that
		/// don't show in the enumeration.
		/// </summary>
		private class								PropertyEnumerator : IDictionaryEnumerator
		{
			/// <summary>
			/// -1 means before the first item, so MoveNext must be called before Current, Key or
			/// Value.
			/// </summary>
			private		int							position = -1;
			private		DictionaryEntry[]			items;

		public PropertyEnumerator(object obj)
		{
			FieldInfo[] propertyInfos = obj.GetType().GetFields();
			int count = propertyInfos.Length;
			items = new DictionaryEntry[count];
			for(int i = 0; i < count; ++i)
			{
				items[i] = new DictionaryEntry(propertyInfos[i].Name, propertyInfos[i].GetValue(obj));
			}
		}

			public DictionaryEntry						Entry		{ get { return (DictionaryEntry)this.Current; } }
			public object								Key			{ get { return items[position].Key; } }
			public object								Value		{ get { return items[position].Value; } }

			/// <summary>
			/// Out-of-range access is turned into InvalidOperationException. Key and Value have no
			/// such catch and throw IndexOutOfRangeException.
			/// </summary>
			public object									Current
													{
														get
														{
															try
															{
																return items[position];
															}
															catch (IndexOutOfRangeException)
															{
																throw new InvalidOperationException();
															}
														}
													}
			/// <summary>
			/// Moves forward past the end on every call and then keeps returning false. Reset goes
			/// back to -1.
			/// </summary>
			public bool									MoveNext()	{ ++position; return (position < items.Length); }
			public void									Reset()		{ position = -1; }
			object										IEnumerator.Current		{ get { return this.Current; } }
		}
		#endregion Implementation of Single Thread
	}
}
