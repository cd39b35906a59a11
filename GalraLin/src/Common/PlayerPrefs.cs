using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace GalraLin.Common 
{
	public class PlayerPrefs
	{
		private static readonly string confPath = "valrinor.conf";
		private static object prefLock = new object();

		private static void _SetString(string key, string value)
		{
			NZDebug.Verbose("PlayerPrefs::SetString ("+key+", "+ value + ")");
			try
			{
				var conf = new Dictionary<string, string> ();
				if (File.Exists (confPath))
				{
					string data = File.ReadAllText (confPath);
					NZDebug.Verbose (data);
					var json = NZJson.JsonToObject<Dictionary<string,object>> (data);
					// An empty or corrupt file starts afresh, and a value that is not a string reads
					// as null, so the new value is still saved.
					if (json != null) conf = json.ToDictionary (x => x.Key, y => y.Value as string);
					NZDebug.Verbose ((conf == null).ToString ());
				}
				conf [key] = value;
				File.WriteAllText (confPath, NZJson.ObjectToJson (conf));
			}
			catch (Exception e)
			{
				NZDebug.Exception (e);
			}
		}

		private static string _GetString(string key, string def)
		{
			if (File.Exists (confPath) == false)
				return def;

			try
			{
				string data = File.ReadAllText (confPath);
				var json = NZJson.JsonToObject<Dictionary<string,object>> (data);
				var conf = json.ToDictionary (x => x.Key, y => y.Value as string);
				// A missing key or a bad file returns def; a value that is not a string reads as null.
				return conf [key];
			}
			catch (Exception)
			{
				return def;
			}
		}

		public static void SetString (string key, string value)
		{
			// The lock only orders callers within this process; the file has no lock.
			lock (prefLock) {
				_SetString (key, value);
			}
		}

		public static string GetString (string key, string def)
		{
			lock (prefLock) {
				return _GetString(key, def);
			}
		}
	}
}
