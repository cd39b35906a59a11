using System;
using System.Collections.Generic;
using GalraLin.Common;

namespace GalraLin.SDK
{
    /// <summary>
    /// Typed reads from an object dictionary that log and return the default instead of throwing on
    /// a missing key or a bad cast.
    /// </summary>
    public static class SKObjectExt
	{
        public static TReturn GetValueOrDefault<TKey, TReturn>(this NZObject<TKey, object> dictionary, TKey key, TReturn defaultValue = default)
        {
			// Enum 일 경우
			if (typeof(TReturn).IsEnum)
			{
				return GetEnumValueOrDefault(dictionary, key, defaultValue);
			}
			// 그 나머지 
			else
			{
				object value;
				if (dictionary.TryGetValue(key, out value))
				{
					try
					{
						// long, int 일 경우만 예외처리 해주자 long, int 는 .. 여간 귀찮으므로..
						TReturn result;
						// Numeric values often arrive boxed as another integer type (for example
						// long from JSON), which a direct unbox would reject; Convert handles
						// that. Convert can still throw OverflowException or FormatException,
						// which are not caught here.
						// A key that holds null, as a null JSON field does, reads as the default.
						if (value == null)
							result = defaultValue;
						else if (typeof(TReturn) == typeof(System.Int64))
							result = (TReturn)(object)Convert.ToInt64(value);
						else if (typeof(TReturn) == typeof(System.Int32))
							result = (TReturn)(object)Convert.ToInt32(value);
						else
							result = (TReturn)value;

						return result;
					}
					catch (InvalidCastException)
					{
						NZDebug.Debug("InvalidCasting : " + key.ToString() + " / " + value.ToString() + " / " + value.GetType().Name + " -> " + typeof(TReturn).Name);
						return defaultValue;
					}
				}
				else
				{
					NZDebug.Debug("KeyNotFound : " + key.ToString());
					return defaultValue;
				}
			}
        }

		/// <summary>
		/// Matches the stored string against enum member names case-insensitively, so "RED" maps to
		/// Red; a missing key, or a value that is not a string, yields an empty string, which
		/// matches nothing and returns the default.
		/// </summary>
		public static TReturn GetEnumValueOrDefault<TKey, TReturn>(this NZObject<TKey, object> dictionary, TKey key, TReturn defaultValue)
		{
			string enumString = dictionary.GetValueOrDefault<TKey, string>(key, string.Empty);
			foreach (TReturn enumValue in Enum.GetValues(typeof(TReturn)))
			{
				if (enumValue.ToString().ToLower() == enumString.ToLower())
					return enumValue;
			}
			return defaultValue;
		}
    }
}
