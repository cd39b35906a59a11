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
					// Every value must be a string, or the cast throws. The new value is then not
					// saved.
					conf = json.ToDictionary (x => x.Key, y => (string)y.Value);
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
				var conf = json.ToDictionary (x => x.Key, y => (string)y.Value);
				// A missing key, a bad file or a non-string value all return def.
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
