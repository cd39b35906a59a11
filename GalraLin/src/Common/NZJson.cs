/*
 * Parses JSON text with MiniJSON and serializes objects with Newtonsoft.Json. Exceptions go to
 * NZDebug.Exception and the call returns null.
 */
using System;

using GalraLin.Common.MiniJSON;

using Newtonsoft.Json;

namespace GalraLin.Common
{
public class NZJson
{
	public static Type JsonToObject<Type>(string json) where Type : class
	{
		try
		{
			// If the parsed result is not a Type, this returns null without logging anything.
			return Json.Deserialize(json) as Type;
		}
		catch (Exception e)
		{
			NZDebug.Exception(e);
			return default(Type);
		}
	}

	public static string ObjectToJson(object obj)
	{
		try
		{
			return JsonConvert.SerializeObject(obj);
		}
		catch (Exception e)
		{
			NZDebug.Exception(e);
			return null;
		}
	}
}
}
