/*
 * Builds bracketed, comma-separated text from each element's ToString. A list gives "[1,2]", a
 * dictionary gives "{"a":1}", and null input gives "".
 */
using System.Collections.Generic;


using System.Security.Cryptography;

namespace GalraLin.Common
{
	internal class NZString
	{
	public static string GetStringFromList<T>(List<T> fromList)
	{
		if (fromList == null) return "";
		string result = "";
		foreach (var element in fromList)
		{
			if (string.IsNullOrEmpty(result)) result += element.ToString();
			else  result = result + ',' + element.ToString();
		}
		return '[' + result + ']';
	}
	public static string GetStringFromDictionary<T1, T2>(Dictionary<T1, T2> fromDic)
	{
		if (fromDic == null) return "";
		string result = "";
		foreach (var element in fromDic)
		{
			// Keys are wrapped in double quotes and values are not, so {a→1, b→2} becomes
			// "a":1,"b":2 before the braces are added.
			string pair = '"' + element.Key.ToString() + '"' + ':' + element.Value.ToString();
			if (string.IsNullOrEmpty(result)) result += pair;
			else result = result + ',' + pair;
		}
		return '{' + result + '}';
	}
	}
}
