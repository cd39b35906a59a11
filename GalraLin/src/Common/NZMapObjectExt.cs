/*
 * Typed getters over a string-keyed dictionary of loosely typed values, such as the MiniJSON
 * output of long, double, string, bool, List<object> and nested dictionaries. The scalar getters
 * take ref, so on failure the caller's own default survives. The array getters go through AsList
 * and need every element to pass the type test.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalraLin.Common
{
	/// <summary>
	/// Typed reads for NZMapObject: false when the key is missing or holds another type, and the
	/// value is then left as it was (out values become default).
	/// </summary>
	public static class NZMapObjectExt
	{
		public static bool GetAsInt32(this Dictionary<string, object> dic, string key, ref int value)
		{
			object v;
			// Only int, long and short count as integers, so a double such as 3.0 is refused
			// rather than rounded. A long outside int range, such as 3000000000, makes
			// Convert.ToInt32 throw OverflowException.
			if (!dic.TryGetValue(key, out v) || !(v is int || v is long || v is short)) return false;
			value = Convert.ToInt32(v);
			return true;
		}

		public static bool GetAsLong(this Dictionary<string, object> dic, string key, ref long value)
		{
			object v;
			if (!dic.TryGetValue(key, out v) || !(v is int || v is long || v is short)) return false;
			value = Convert.ToInt64(v);
			return true;
		}

		public static bool GetAsFloat(this Dictionary<string, object> dic, string key, ref float value)
		{
			object v;
			// IsNumber also admits the integer types, so a long 5 reads as 5f. A numeric string
			// such as "1.5" is refused.
			if (!dic.TryGetValue(key, out v) || !IsNumber(v)) return false;
			value = Convert.ToSingle(v);
			return true;
		}

		public static bool GetAsDouble(this Dictionary<string, object> dic, string key, ref double value)
		{
			object v;
			if (!dic.TryGetValue(key, out v) || !IsNumber(v)) return false;
			value = Convert.ToDouble(v);
			return true;
		}

		public static bool GetAsString(this Dictionary<string, object> dic, string key, ref string value)
		{
			object v;
			// A null value is refused too, because null is not a string.
			if (!dic.TryGetValue(key, out v) || !(v is string)) return false;
			value = (string)v;
			return true;
		}

		public static bool GetAsIntArray(this Dictionary<string, object> dic, string key, out int[] value)
		{
			value = null;
			var list = AsList(dic, key);
			// An empty list passes All and gives an empty array and true.
			if (list == null || !list.All(x => x is int || x is long || x is short)) return false;
			value = list.Select(x => Convert.ToInt32(x)).ToArray();
			return true;
		}

		public static bool GetAsStringArray(this Dictionary<string, object> dic, string key, out string[] value)
		{
			value = null;
			var list = AsList(dic, key);
			// A null element fails the test, since null is not a string, so the whole read fails.
			if (list == null || !list.All(x => x is string)) return false;
			value = list.Cast<string>().ToArray();
			return true;
		}

		public static bool GetAsDictionary(this Dictionary<string, object> dic, string key, out Dictionary<string, object> value)
		{
			object v;
			// The result of TryGetValue is not checked: a missing key leaves v null, so the
			// as-cast gives null and the method returns false.
			dic.TryGetValue(key, out v);
			value = v as Dictionary<string, object>;
			return value != null;
		}

		public static bool GetAsArrDictionary(this Dictionary<string, object> dic, string key, out Dictionary<string, object>[] value)
		{
			value = null;
			var list = AsList(dic, key);
			if (list == null || !list.All(x => x is Dictionary<string, object>)) return false;
			value = list.Cast<Dictionary<string, object>>().ToArray();
			return true;
		}

		private static bool IsNumber(object v)
		{
			return v is int || v is long || v is short || v is float || v is double || v is decimal;
		}

		private static IEnumerable<object> AsList(Dictionary<string, object> dic, string key)
		{
			object v;
			if (!dic.TryGetValue(key, out v)) return null;
			// A List<object> qualifies, and through covariance so does a List<string>. A string
			// value or a List<long> gives null, because value-type elements do not take part in
			// covariance.
			return v as IEnumerable<object>;
		}
	}
}
