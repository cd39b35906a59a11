/*
 * Represents the signed-in player and saves custom key/value properties to the server. The
 * single-property call validates and wraps its pair into a one-entry dictionary for the bulk call,
 * which sends the request and, on success, merges the saved values into the current player's
 * customProperty.
 */
#region Imports

using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.Internal;

#endregion

namespace GalraLin.SDK {
	#region NZLocalPlayer

	[Serializable]
	public sealed class NZLocalPlayer : NZPlayer {
		public NZLocalPlayer(){
		}

        public NZLocalPlayer(Dictionary<string, object> dic) : base(dic) {
        }

		#region Methods

		[ResponseId("player")]
		public static NZLocalPlayer currentPlayer {
			get {
                return NZCore.instance.localPlayer;
			}
		}

		#endregion

        #region API

		public void SaveCustomProperty(string key, string value, Action<NZResult> callback) {
			// Each check passes the condition that must hold; when AssertCallback returns true the
			// method stops here without sending anything.
			if (NZCore.instance.AssertCallback (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), callback))
				return;
			if (NZCore.instance.AssertCallback (!string.IsNullOrEmpty (key), new NZResult (NZResult.NZResultCode.InvalidParameter, "key is invalid"), callback))
				return;
			if (NZCore.instance.AssertCallback (!string.IsNullOrEmpty (value), new NZResult (NZResult.NZResultCode.InvalidParameter, "value is invalid"), callback))
				return;

			var customProperties = new Dictionary<string, string> ();
			customProperties.Add (key, value);

			SaveCustomProperties (customProperties, callback);
		}

		public void SaveCustomProperties (Dictionary<string, string> properties, Action<NZResult> callback) {
            if (NZCore.instance.AssertCallback (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), callback))
				return;
			// Only null is rejected here, so an empty dictionary is still passed on to the
			// request.
			if (NZCore.instance.AssertCallback (properties != null, new NZResult (NZResult.NZResultCode.InvalidParameter, "customProperties is invalid"), callback))
				return;

            var request = NZSessionRequest.SaveCustomPropertiesRequest(NZCore.instance.authData, properties);

			NZCore.instance.SendRequest (request, (result, content) => {
				try {
					if (result.isSuccess == true) {
						// The merge copies the existing properties into a new dictionary and then
						// overwrites the saved keys; for example {a:1, b:2} saved with {b:3}
						// becomes {a:1, b:3}. It reads properties when the response arrives, so
						// changes the caller makes to that dictionary in the meantime are
						// included.
						Dictionary<string, object> cp = null;
						if (currentPlayer.customProperty != null)
							cp = new Dictionary<string, object>(currentPlayer.customProperty);
						else
							cp = new Dictionary<string, object> ();
						foreach(KeyValuePair<string, string> property in properties) {
							// Add throws on an existing key, so the old entry is removed first.
							if(cp.ContainsKey(property.Key))
								cp.Remove(property.Key);
							cp.Add (property.Key, property.Value);
						}
						currentPlayer.customProperty = cp;
						NZDebug.Debug ("NZLocalPlayer::SaveCustomProperties result : " + result.ToString ());
					} else {
						NZDebug.Error ("NZLocalPlayer::SaveCustomProperties result : " + result.ToString ());
					}
				} catch (Exception exp) {
					NZDebug.Exception (exp);
					result = new NZResult (NZResult.NZResultCode.ClientException, exp.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}
		#endregion

    }

	#endregion
}
