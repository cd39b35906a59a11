using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.SDK;

namespace GalraLin.Internal
{
    /// <summary>
    /// Internal 클래스. 인증 정보를 관리하는 NZAuthData.
    /// </summary>
    [Serializable]
    public sealed class NZAuthData :
        NZObject<string, object>
    {
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="playerId"> 플레이어 Id </param>
        /// <param name="valrinorAccessToken"> Valrinor Access Token </param>
        /// <param name="expiryTime"> 만료 시간 (밀리초. milisecond UTC) </param>
        internal NZAuthData(string playerId, string valrinorAccessToken, long expiryTime)
        {
            // Each value is stored under its fixed key in the base map, so the typed properties
            // below and the saved JSON both read these same entries.
            this[keyPlayerId] = playerId;
            this[keyValrinorAccessToken] = valrinorAccessToken;
            this[keyExpiryTime] = expiryTime;
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="playerId"> 플레이어 Id </param>
        /// <param name="valrinorAccessToken"> Valrinor Access Token </param>
        /// <param name="expiryTime"> 만료 시간 (밀리초. milisecond UTC) </param>
        /// <param name="nonce"> (사용 안함) Nonce </param>
        /// <param name="appId"> (사용 안함) APP Id </param>
        /// <param name="appSecret"> (사용 안함) APP Secret </param>
        internal NZAuthData(string playerId, string valrinorAccessToken, long expiryTime,
            string nonce, string appId, string appSecret)
        {
            // The nonce, appId and appSecret arguments are accepted but never stored, so the
            // resulting object matches the three-argument constructor.
            this[keyPlayerId] = playerId;
            this[keyValrinorAccessToken] = valrinorAccessToken;
            this[keyExpiryTime] = expiryTime;
        }

        /// <summary>
        /// 생성자
        /// </summary>
        internal NZAuthData(Dictionary<string, object> dic) :
            base(dic)
        {
        }

        /// <summary>
        /// 유효성 검사
        /// </summary>
        internal bool IsValid()
        {
            // Expiry is compared in UTC milliseconds, the same unit that the constructors document
            // for expiryTime.
            long nowTime = NZDateTime.GetMilliSeconds(DateTime.UtcNow);

            // All three conditions must hold. A missing expiryTime reads as the default 0, which
            // is never later than now, so such data is always invalid.
            if (string.IsNullOrEmpty(playerId) == false &&
                string.IsNullOrEmpty(valrinorAccessToken) == false &&
                expiryTime > nowTime)
                return true;

            return false;
        }

        /// <summary>
        /// Store 로 부턴 플레이어 Id
        /// </summary>
        public string playerId => this.GetValueOrDefault<string, string>(keyPlayerId);

        /// <summary>
        /// Valrinor 인증 토큰
        /// </summary>
        public string valrinorAccessToken
        {
            get => this.GetValueOrDefault<string, string>(keyValrinorAccessToken);
            set => this[keyValrinorAccessToken] = value;
        }

        /// <summary>
        /// 토큰 만료 시간
        /// </summary>
        public long expiryTime
        {
            get => this.GetValueOrDefault<string, long>(keyExpiryTime);
            set => this[keyExpiryTime] = value;
        }

        /// <summary>
        /// 마지막 로그인 인증 정보를 로컬에서 가져옵니다.
        /// </summary>
        internal static NZAuthData LoadFromPersistentStorage()
        {
            // In custom device key mode nothing is ever loaded, so auto-login cannot start from a
            // stored token.
            if (NZEditorSDKConfiguration.instance.useCustomDeviceKey)
            {
                NZDebug.Warning("NZAuthData::LoadFromPersistentStorage - Auto-login is disabled in customDeviceKey mode. Operation will be ignored.");
                return null;
            }

            string zone = NZCore.instance.configuration.serverZone;
            string serverType = "LIVE";
            if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Beta)
                serverType = "BETA";
            else if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Alpha)
                serverType = "ALPHA";
            string appId = NZCore.instance.configuration.appId;
            // The key holds zone, environment and appId, so each combination keeps its own token.
            // The save and remove methods must build this string the same way, or they will miss
            // each other's entry.
            string key = "VALRINOR_UNITY_AUTHDATA" + "_" + zone + "_" + serverType + "_" + appId;

            // Passing null as the default makes a missing entry fall into the empty check below.
            string authDataString = PlayerPrefs.GetString(key, null);

            if (string.IsNullOrEmpty(authDataString))
                return null;

            Dictionary<string, object> dic = NZJson.JsonToObject<Dictionary<string, object>>(authDataString);

            if (dic == null)
                return null;

            var authData = new NZAuthData(dic);

            // An expired or incomplete token is returned as null, like a missing one. The stale
            // entry stays in storage until it is removed or overwritten.
            if (authData.IsValid())
                return authData;

            return null;
        }

        /// <summary>
        /// 로컬에 저장된 정보를 삭제합니다.
        /// </summary>
        internal static void RemovePersistentStorage()
        {
            string zone = NZCore.instance.configuration.serverZone;
            string serverType = "LIVE";
            if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Beta)
                serverType = "BETA";
            else if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Alpha)
                serverType = "ALPHA";
            string appId = NZCore.instance.configuration.appId;
            string key = "VALRINOR_UNITY_AUTHDATA" + "_" + zone + "_" + serverType + "_" + appId;

            // This method does not check custom device key mode, so it clears the entry even when
            // load and save are disabled.
            PlayerPrefs.SetString(key, null);
        }

        /// <summary>
        /// 로그인 인증 정보를 로컬 스토리지에 저장합니다.
        /// </summary>
        internal bool SaveToPersistentStorage()
        {
            // Saving returns false in custom device key mode, so the caller can tell that nothing
            // was written.
            if (NZEditorSDKConfiguration.instance.useCustomDeviceKey)
            {
                NZDebug.Warning("NZAuthData::SaveToPersistentStorage - Auto-login is disabled in customDeviceKey mode. Operation will be ignored.");
                return false;
            }

            string zone = NZCore.instance.configuration.serverZone;
            string serverType = "LIVE";
            if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Beta)
                serverType = "BETA";
            else if (NZCore.instance.configuration.serverType == NZConfiguration.NZServerType.Alpha)
                serverType = "ALPHA";
            string appId = NZCore.instance.configuration.appId;
            string key = "VALRINOR_UNITY_AUTHDATA" + "_" + zone + "_" + serverType + "_" + appId;

            var dic = GetDictionary();

            if (dic == null)
                return false;

            string jsonData = NZJson.ObjectToJson(dic);

            if (string.IsNullOrEmpty(jsonData))
                return false;

            // The whole map is written, so any extra keys that came from a loaded dictionary are
            // saved again too.
            PlayerPrefs.SetString(key, jsonData);

            return true;
        }

        static readonly string keyPlayerId = "playerId";
        static readonly string keyValrinorAccessToken = "valrinorAccessToken";
        static readonly string keyExpiryTime = "expiryTime";
    }
}
