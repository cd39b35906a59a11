/*
 * Holds an editor-side SDK configuration as a string-keyed dictionary and exposes whether a custom
 * device key is used, along with that key. The parameterless constructor parses the shared
 * platform data as JSON and keeps its "editorSDKConfiguration" entry. On any exception it falls
 * back to a dictionary holding only useCustomDeviceKey set to false. The instance getter builds
 * that object lazily on first read, and the setter can replace it.
 */
using System;
using System.Collections.Generic;
using GalraLin;
using GalraLin.Common;
using GalraLin.Internal;
using GalraLin.SDK;

namespace GalraLin
{
    [Serializable]
    internal class NZEditorSDKConfiguration : NZObject<string, object>
    {
		static readonly string keyDeviceKey = "deviceKey";
		static readonly string keyUseCustomDeviceKey = "useCustomDeviceKey";

		static NZEditorSDKConfiguration _instance = null;
		internal static NZEditorSDKConfiguration instance 
		{
			get 
			{
				if(_instance == null)
					_instance = new NZEditorSDKConfiguration ();
				return _instance;
			}
			set
			{
				_instance = value;
			}
		}

		internal bool useCustomDeviceKey
		{
			get{ return this.GetValueOrDefault(keyUseCustomDeviceKey, false); }
		}
		internal string deviceKey
		{
			get{ return this.GetValueOrDefault(keyDeviceKey, ""); }
		}	

		internal NZEditorSDKConfiguration()
		{
			try
            {
                string dicStr = NZPlatform.SharedData;

                NZDebug.Verbose(dicStr);
				Dictionary<string, object> content = NZJson.JsonToObject<Dictionary<string, object>>(dicStr);
				// The cast throws if the entry is absent or is not a dictionary, and the catch
				// below then installs the fallback, so deviceKey reads as "" in that case.
				this._dictionary = (Dictionary<string, object>)content ["editorSDKConfiguration"];
			}	
				
			catch(Exception e)
			{
                NZDebug.Exception(e);
                this._dictionary = new Dictionary<string, object>{
					{"useCustomDeviceKey", false}
				};
			}

		}

		internal NZEditorSDKConfiguration(Dictionary<string, object> dic)
            : base(dic)
        {
			string serverZone = NZApplication.configuration.serverZone;
			NZConfiguration.NZServerType serverType = NZApplication.configuration.serverType;
        }
    }
}
