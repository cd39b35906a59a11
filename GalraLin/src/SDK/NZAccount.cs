/*
 * Holds one login credential as a string-keyed dictionary of values for one identity provider,
 * read through typed properties and built by per-provider factory methods that refuse empty
 * required arguments. IsValid decides from idpCode which fields a credential needs, and ToString
 * renders a provider-specific JSON-like text. The same dictionary is saved as JSON to PlayerPrefs
 * under a key built from the current server zone, server type and app id, and
 * LoadFromPersistentStorage returns a stored credential only if it passes IsValid. Saving and
 * loading both do nothing when the editor configuration enables a custom device key.
 */
using System;
using System.Collections.Generic;
using GalraLin.SDK;
using GalraLin.Internal;
using GalraLin.Common;

namespace GalraLin.SDK
{
    [Serializable]
    public sealed class NZAccount : NZObject<String, object>
    {
        /// <summary>
        /// Provider codes stored under the idpCode key. IsValid and ToString compare against them
        /// with a case-sensitive Equals, so a stored code that differs only in case falls into
        /// their generic branch.
        /// </summary>
        public sealed class NZIdpCode
        {
            public static readonly String Device = "zd3";
            public static readonly String Facebook = "facebook";
            public static readonly String AppleGameCenter = "agc";
            public static readonly String GSP = "s";
            public static readonly String Steam = "steam";
            public static readonly String Oculus = "oculus";
        }

        /// <summary>
        /// Starts an empty account for the factory methods below, which then fill in the keys
        /// through the indexer.
        /// </summary>
        internal NZAccount()
            : base()
        {
        }

        /// <summary>
        /// Wraps an already-built dictionary, as LoadFromPersistentStorage does with parsed JSON.
        /// Nothing is checked here; LoadFromPersistentStorage calls IsValid afterwards.
        /// </summary>
        public NZAccount(Dictionary<String, object> dic)
            : base(dic)
        {
        }

        /// <summary>
        /// Dictionary keys for every stored field. A saved login is read back by these same
        /// strings, so renaming one leaves values saved under the old name unread by the getters.
        /// </summary>
        private static readonly String keyIdpCode = "idpCode";
        private static readonly String keyUserId = "userId";
        private static readonly String keyAccessToken = "accessToken";
        private static readonly String keyPublicKeyUrl = "publicKeyUrl";
        private static readonly String keySignature = "signature";
        private static readonly String keySalt = "salt";
        private static readonly String keyTimestamp = "timestamp";
        private static readonly String keyGspAppId = "gspAppId";
        private static readonly String keyGspAppSecret = "gspAppSecret";
        private static readonly String keyNonce = "nonce";
        private static readonly String keyOculusAppId = "oculusAppId";
        private static readonly String keyOculusAppSecret = "oculusAppSecret";

        /// <summary>
        /// Every credential needs a non-empty idpCode, userId and accessToken. The AppleGameCenter
        /// code also needs publicKeyUrl, signature and salt, and the GSP code also needs gspAppId
        /// and gspAppSecret. Any other code, Oculus included, passes on the three common fields
        /// alone, and timestamp and nonce are never checked. For example, a GSP account with an
        /// empty gspAppSecret fails, while the same fields under the Steam code pass.
        /// </summary>
        internal bool IsValid()
        {
            if (!String.IsNullOrEmpty(idpCode) && !String.IsNullOrEmpty(userId) && !String.IsNullOrEmpty(accessToken))
            {
                if (idpCode.Equals(NZIdpCode.AppleGameCenter))
                {
                    if (!String.IsNullOrEmpty(publicKeyUrl) && !String.IsNullOrEmpty(signature) && !String.IsNullOrEmpty(salt))
                        return true;
                }
                else if (idpCode.Equals(NZIdpCode.GSP))
                {
                    if (!String.IsNullOrEmpty(gspAppId) && !String.IsNullOrEmpty(gspAppSecret))
                        return true;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        public String idpCode
        {
            get { return this.GetValueOrDefault<String, String>(keyIdpCode, null); }
        }

        public String userId
        {
            get { return this.GetValueOrDefault<String, String>(keyUserId, null); }
            set { this[keyUserId] = value; }
        }

        public String accessToken
        {
            get { return this.GetValueOrDefault<String, String>(keyAccessToken, null); }
        }

        public String publicKeyUrl
        {
            get { return this.GetValueOrDefault<String, String>(keyPublicKeyUrl, null); }
        }

        public String signature
        {
            get { return this.GetValueOrDefault<String, String>(keySignature, null); }
        }

        public String salt
        {
            get { return this.GetValueOrDefault<String, String>(keySalt, null); }
        }

        public String gspAppId
        {
            get { return this.GetValueOrDefault<String, String>(keyGspAppId, null); }
        }

        public String gspAppSecret
        {
            get { return this.GetValueOrDefault<String, String>(keyGspAppSecret, null); }
        }

        public String nonce
        {
            get { return this.GetValueOrDefault<String, String>(keyNonce, null); }
            set { this[keyNonce] = value; }
        }

        public String oculusAppId
        {
            get { return this.GetValueOrDefault<String, String>(keyOculusAppId, null); }
            set { this[keyOculusAppId] = value; }
        }

        public String oculusAppSecret
        {
            get { return this.GetValueOrDefault<String, String>(keyOculusAppSecret, null); }
            set { this[keyOculusAppSecret] = value; }
        }

        /// <summary>
        /// Convert.ToUInt64 accepts whichever numeric form the stored value has, such as the UInt64
        /// put there by CreateAppleGameCenterAccount or a number read back from saved JSON. A null
        /// value gives 0, and any conversion failure, for example a stored -5 that overflows, is
        /// logged and also reported as 0, so 0 can mean a bad value.
        /// </summary>
        public UInt64 timestamp
        {
            get
            {
                try
                {
                    return Convert.ToUInt64(this[keyTimestamp]);
                }
                catch (Exception e)
                {
                    NZDebug.Exception(e);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Builds the JSON-like text by hand, with fields chosen per provider. AppleGameCenter
        /// shows its signature fields and an unquoted numeric timestamp but no accessToken, GSP
        /// adds its app id and secret, and every other code, Oculus included, shows only idpCode,
        /// userId and accessToken.
        /// </summary>
        public override String ToString()
        {
            if (idpCode.Equals(NZIdpCode.AppleGameCenter))
            {
                return "{" +
                    String.Format("\"idpCode\":\"{0}\",\"userId\":\"{1}\",\"publicKeyUrl\":\"{2}\",\"signature\":\"{3}\",\"salt\":\"{4}\",\"timestamp\":{5}", idpCode, userId, publicKeyUrl, signature, salt, timestamp)
                    + "}";
            }
            else if (idpCode.Equals(NZIdpCode.GSP))
            {
                return "{" +
                    String.Format("\"idpCode\":\"{0}\",\"userId\":\"{1}\",\"accessToken\":\"{2}\",\"gspAppId\":\"{3}\",\"gspAppSecret\":\"{4}\"", idpCode, userId, accessToken, gspAppId, gspAppSecret)
                    + "}";
            }
            else
            {
                return "{" +
                    String.Format("\"idpCode\":\"{0}\",\"userId\":\"{1}\",\"accessToken\":\"{2}\"", idpCode, userId, accessToken)
                    + "}";
            }
        }

        /// <summary>
        /// Returns null for each way a stored login can be unusable: custom device key mode,
        /// nothing saved, JSON that does not parse to a dictionary, or a credential that fails
        /// IsValid.
        /// </summary>
        internal static NZAccount LoadFromPersistentStorage()
        {
            if (NZEditorSDKConfiguration.instance.useCustomDeviceKey)
            {
                NZDebug.Warning("NZAccount::LoadFromPersistentStorage - Auto-login is disabled in customDeviceKey mode. Operation will be ignored.");
                return null;
            }
            // The storage key must be built exactly as in RemovePersistentStorage and
            // SaveToPersistentStorage. For example, zone "global", type Beta and app id "app1"
            // give "VALRINOR_UNITY_ACCOUNT_V2_global_BETA_app1". Each environment therefore keeps
            // its own saved login.
            String prefix_server_zone = NZCore.instance.configuration.serverZone;
            String prefix_server_type = "LIVE";
            if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Beta)
                prefix_server_type = "BETA";
            else if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Alpha)
                prefix_server_type = "ALPHA";
            String prefix_app_id = NZCore.instance.configuration.appId;
            String prefix = "VALRINOR_UNITY_ACCOUNT_V2_" + prefix_server_zone + "_" + prefix_server_type + "_" + prefix_app_id;

            // An empty stored string counts as no saved login, the same as a missing key.
            String json = PlayerPrefs.GetString(prefix, null);
            if (String.IsNullOrEmpty(json))
                return null;

            Dictionary<String, object> dic = NZJson.JsonToObject<Dictionary<String, object>>(json);
            if (dic == null)
                return null;

            NZAccount acc = new NZAccount(dic);
            if (acc.IsValid())
                return acc;

            return null;
        }

        /// <summary>
        /// Writes to the same key that the save and load methods build, so it only affects the
        /// login saved for the current zone, server type and app id. Unlike them, it runs even in
        /// custom device key mode.
        /// </summary>
        internal static void RemovePersistentStorage()
        {
            String prefix_server_zone = NZCore.instance.configuration.serverZone;
            String prefix_server_type = "LIVE";
            if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Beta)
                prefix_server_type = "BETA";
            else if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Alpha)
                prefix_server_type = "ALPHA";
            String prefix_app_id = NZCore.instance.configuration.appId;
            String prefix = "VALRINOR_UNITY_ACCOUNT_V2_" + prefix_server_zone + "_" + prefix_server_type + "_" + prefix_app_id;

            PlayerPrefs.SetString(prefix, null);
        }

        /// <summary>
        /// Returns true only after the JSON is written. False means nothing was written: custom
        /// device key mode is on, the dictionary is missing, or serialization gave an empty string.
        /// </summary>
        internal bool SaveToPersistentStorage()
        {
            if (NZEditorSDKConfiguration.instance.useCustomDeviceKey)
            {
                NZDebug.Warning("NZAccount::SaveToPersistentStorage - Auto-login is disabled in customDeviceKey mode. Operation will be ignored.");
                return false;
            }
            String prefix_server_zone = NZCore.instance.configuration.serverZone;
            String prefix_server_type = "LIVE";
            if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Beta)
                prefix_server_type = "BETA";
            else if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Alpha)
                prefix_server_type = "ALPHA";
            String prefix_app_id = NZCore.instance.configuration.appId;
            String prefix = "VALRINOR_UNITY_ACCOUNT_V2_" + prefix_server_zone + "_" + prefix_server_type + "_" + prefix_app_id;

            Dictionary<String, object> dic = GetDictionary();
            if (dic == null)
                return false;

            String json = NZJson.ObjectToJson(dic);
            if (String.IsNullOrEmpty(json))
                return false;

            PlayerPrefs.SetString(prefix, json);
            return true;
        }

        /// <summary>
        /// Like every factory here, this returns null instead of an account when a required
        /// argument is null or empty, so callers must expect null.
        /// </summary>
        internal static NZAccount CreateDeviceAccount(String userId, String accessToken)
        {
            if (String.IsNullOrEmpty(userId))
                return null;
            if (String.IsNullOrEmpty(accessToken))
                return null;

            NZAccount acc = new NZAccount();

            acc[keyIdpCode] = NZIdpCode.Device;
            acc[keyUserId] = userId;
            acc[keyAccessToken] = accessToken;

            return acc;
        }

        /// <summary>
        /// Only userId and accessToken are required. nonce, appId and appSecret are stored even
        /// when null or empty, and IsValid does not look at them.
        /// </summary>
        internal static NZAccount CreateOculusAccount(String userId, String accessToken, String nonce, String appId, String appSecret)
        {
            if (String.IsNullOrEmpty(userId))
                return null;
            if (String.IsNullOrEmpty(accessToken))
                return null;

            NZAccount acc = new NZAccount();

            acc[keyIdpCode] = NZIdpCode.Oculus;
            acc[keyUserId] = userId;
            acc[keyAccessToken] = accessToken;
            acc[keyNonce] = nonce;
            acc[keyOculusAppId] = appId;
            acc[keyOculusAppSecret] = appSecret;

            return acc;
        }

        public static NZAccount CreateFacebookAccount(String userId, String accessToken)
        {
            if (String.IsNullOrEmpty(userId))
                return null;
            if (String.IsNullOrEmpty(accessToken))
                return null;

            NZAccount acc = new NZAccount();

            acc[keyIdpCode] = NZIdpCode.Facebook;
            acc[keyUserId] = userId;
            acc[keyAccessToken] = accessToken;

            return acc;
        }

        /// <summary>
        /// No accessToken is passed in, so one is built by joining publicKeyUrl, signature, salt
        /// and the decimal timestamp with '^'. For example, "u", "s", "a" and 42 give "u^s^a^42".
        /// This satisfies the common non-empty accessToken check in IsValid. The parts are also
        /// kept under their own keys for ToString and the IsValid checks. The timestamp is not
        /// range-checked, so 0 is accepted.
        /// </summary>
        public static NZAccount CreateAppleGameCenterAccount(String userId, String publicKeyUrl, String signature, String salt, UInt64 timestamp)
        {
            if (String.IsNullOrEmpty(userId))
                return null;
            if (String.IsNullOrEmpty(publicKeyUrl))
                return null;
            if (String.IsNullOrEmpty(signature))
                return null;
            if (String.IsNullOrEmpty(salt))
                return null;

            String accessToken = publicKeyUrl + '^' + signature + '^' + salt + '^' + timestamp.ToString();

            NZAccount acc = new NZAccount();

            acc[keyIdpCode] = NZIdpCode.AppleGameCenter;
            acc[keyUserId] = userId;
            acc[keyAccessToken] = accessToken;
            acc[keyPublicKeyUrl] = publicKeyUrl;
            acc[keySignature] = signature;
            acc[keySalt] = salt;
            acc[keyTimestamp] = timestamp;
            return acc;
        }

        /// <summary>
        /// All four arguments are required, matching the GSP rule in IsValid that needs gspAppId
        /// and gspAppSecret.
        /// </summary>
        public static NZAccount CreateGSPAccount(String userId, String accessToken, String gspAppId, String gspAppSecret)
        {
            if (String.IsNullOrEmpty(userId))
                return null;
            if (String.IsNullOrEmpty(accessToken))
                return null;
            if (String.IsNullOrEmpty(gspAppId))
                return null;
            if (String.IsNullOrEmpty(gspAppSecret))
                return null;

            NZAccount acc = new NZAccount();

            acc[keyIdpCode] = NZIdpCode.GSP;
            acc[keyUserId] = userId;
            acc[keyAccessToken] = accessToken;
            acc[keyGspAppId] = gspAppId;
            acc[keyGspAppSecret] = gspAppSecret;
            return acc;
        }

        /// <summary>
        /// Same shape as CreateFacebookAccount except for the stored provider code. IsValid handles
        /// the Steam code through its generic branch.
        /// </summary>
        public static NZAccount CreateSteamAccount(String userId, string accessToken)
        {
            if (String.IsNullOrEmpty(userId))
                return null;

            if (String.IsNullOrEmpty(accessToken))
                return null;

            NZAccount acc = new NZAccount();

            acc[keyIdpCode] = NZIdpCode.Steam;
            acc[keyUserId] = userId;
            acc[keyAccessToken] = accessToken;

            return acc;
        }
    }
}
