/*
 * Static front for device facts, mostly read straight from NZSystemInternal. languageCode prefers
 * a value saved in PlayerPrefs by UpdateLanguageCode. After a successful update, the error message
 * classes, which test for "ko", switch language without waiting on the device setting.
 */
using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.Internal;

namespace GalraLin.SDK {

	public sealed class NZSystem {
		private const string languageCodeKey = "languageCode";

		public static string deviceId {
			get { return NZSystemInternal.instance.deviceId; }
		}

		public static string networkType {
			get { return NZSystemInternal.instance.networkType; }
		}

		public static string countryCode {
			get { return NZSystemInternal.instance.countryCode; }
		}

		public static string languageCode {
			get {
				// Returns languageCode stored on the device, if its player's set, coz its most immediate.
				string code = PlayerPrefs.GetString(languageCodeKey, null);
				if (string.IsNullOrEmpty(code))
					return NZSystemInternal.instance.languageCode;
				else
					return code;
			}
		}

		public static string deviceModel {
			get { return NZSystemInternal.instance.deviceModel; }
		}

		[ResponseId("networkConnected")]
		public static bool isNetworkConnected {
			get { return NZSystemInternal.instance.isNetworkConnected; }
		}

		public static void UpdateLanguageCode(string languageCode, Action<NZResult> callback) {
			// Fails with NotAuthorized, without sending a request, when the player is not
			// authorized.
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback))
				return;

			NZSessionRequest request = NZSessionRequest.SetLanguageCodeRequest(NZCore.instance.authData, languageCode);
			NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
				try {
					if (result.isSuccess) {
						// Both the player record and PlayerPrefs change only on success; a failed
						// request leaves the previous language in effect.
						NZLocalPlayer.currentPlayer["lang"] = languageCode;

						PlayerPrefs.SetString(languageCodeKey, languageCode);

						NZDebug.Debug("NZSystem::UpdateLanguageCode result : " + result);
					} else
						NZDebug.Error("NZSystem::UpdateLanguageCode result : " + result);
				} catch (System.Exception e) {
					NZDebug.Exception(e);
					// An exception in the success branch turns a server success into a
					// ClientException result for the callback.
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}
				if (callback != null)
					callback(result);
			});
		}
	}

}
