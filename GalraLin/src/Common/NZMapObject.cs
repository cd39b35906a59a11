/*
 * Wraps a string-keyed dictionary of loosely typed values. Typed reads go through GetAs extension
 * methods, subclasses write through setAttribute, and ToString serializes the dictionary to JSON.
 */
using System;
using System.Collections.Generic;

namespace GalraLin.Common
{
public class NZMapObject
{
	protected	Dictionary<string,object>	m_dic;
	public NZMapObject()					{ m_dic = new Dictionary<string,object>(); }
	public NZMapObject(Dictionary<string,object> dic)
	{
		// The given dictionary is stored, not copied, so changes through either reference show in
		// both. Null is replaced by an empty dictionary.
		if (dic != null)	m_dic = dic;
		else				m_dic = new Dictionary<string, object>();
	}

	/// <summary>
	/// Returns the live inner dictionary, not a copy.
	/// </summary>
	public Dictionary<string,object> dictionary 
	{ 
		get 
		{ 
			return m_dic;
		} 
	}

	public object	getAttribute(string key)
	{
		try
		{
			// A null key makes ContainsKey throw. That exception is logged and null is returned. A
			// missing key also returns null, so null can't tell a missing key from a stored null.
			if (m_dic.ContainsKey(key))	return m_dic[key];
		}
		catch (Exception e)
		{
			NZDebug.Exception(e);
		}
		return null;
	}
	
	/// <summary>
	/// Each typed overload returns the bool from the matching GetAs extension on the inner
	/// dictionary.
	/// </summary>
	public bool		getAttribute(string key, ref int attribute)			{ return m_dic.GetAsInt32(key, ref attribute); }
	public bool		getAttribute(string key, ref string attribute)		{ return m_dic.GetAsString(key, ref attribute); }
	public bool		getAttribute(string key, ref long attribute)		{ return m_dic.GetAsLong(key, ref attribute); }
	public bool		getAttribute(string key, ref float attribute)		{ return m_dic.GetAsFloat(key, ref attribute); }
	public bool		getAttribute(string key, ref double attribute)		{ return m_dic.GetAsDouble(key, ref attribute); }
	public bool		getAttribute(string key, out int[] attribute)		{ return m_dic.GetAsIntArray(key, out attribute); }
	public bool		getAttribute(string key, out string[] attribute)	{ return m_dic.GetAsStringArray(key, out attribute); }
	public bool		getAttribute(string key, out Dictionary<string,object> attribute)		{ return m_dic.GetAsDictionary(key, out attribute); }
	public bool		getAttribute(string key, out Dictionary<string,object>[] attribute)		{ return m_dic.GetAsArrDictionary(key, out attribute); }		
	protected bool	setAttribute(string key, object attribute)
	{
		try
		{
			// The indexer adds a new key or replaces an existing value, so repeated keys keep only
			// the last value.
			m_dic[key] = attribute;
			return true;
		}
		catch (Exception e)
		{
			NZDebug.Exception(e);
		}
		return false;
	}
	public override string ToString()
	{
		return NZJson.ObjectToJson(dictionary);
	}
}
}
