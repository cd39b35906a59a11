/*
 * Gives a typed, read-only view over the account profile dictionary. RequestMe builds one from the
 * parsed reply, passes it to its callback and stores it in _userProfile, and the static
 * userProfile getter returns that stored instance. The reply keys go in unchanged, so a getter
 * finds its value only if the reply uses that getter's camelCase key. Before any successful
 * RequestMe, userProfile is null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalraLin.Common;

namespace GalraLin.SDK.Kakao
{
    /// <summary>
    /// 카카오 계정 프로필 정보 객체입니다.
    /// </summary>
    public sealed class NZKakaoUserProfile : NZObject<string, object>
    {
        static readonly string keyId = "id";
        static readonly string keyUuid = "uuid";
        static readonly string keyServiceUserId = "serviceUserId";
        static readonly string keyNickname = "nickname";
        static readonly string keyProfileImagePath = "profileImagePath";
        static readonly string keyThumbnailImagePath = "thumbnailImagePath";
        static readonly string keyRemainingInviteCount = "remainingInviteCount";
        static readonly string keyRemainingGroupMsgCount = "remainingGroupMsgCount";
        static readonly string keyProperties = "properties";
        static readonly string keyMsgBlocked = "msgBlocked";

        /// <summary>
        /// Shared across the process; RequestMe replaces it on every successful call.
        /// </summary>
        internal static NZKakaoUserProfile _userProfile { get; set; }

        /// <summary>
        /// Keeps the dictionary as given; no key conversion happens, unlike
        /// NZKakaoFriendInfo.CreateFromRawData.
        /// </summary>
        internal NZKakaoUserProfile(Dictionary<string, object> dic) : base(dic)
        { }

        public long id
        {
            // Yields -1 when the key is absent, like serviceUserId.
            get { return this.GetValueOrDefault<string, long>(keyId, -1); }
        }

        public string uuid
        {
            get { return this.GetValueOrDefault<string, string>(keyUuid); }
        }

        public long serviceUserId
        {
            get { return this.GetValueOrDefault<string, long>(keyServiceUserId, -1); }
        }

        public string nickname
        {
            get { return this.GetValueOrDefault<string, string>(keyNickname); }
        }

        public string profileImagePath
        {
            get { return this.GetValueOrDefault<string, string>(keyProfileImagePath); }
        }

        public string thumbnailImagePath
        {
            get { return this.GetValueOrDefault<string, string>(keyThumbnailImagePath); }
        }

        public int remainingInviteCount
        {
            // No default is given, unlike id, so an absent count yields the default the helper
            // returns.
            get { return this.GetValueOrDefault<string, int>(keyRemainingInviteCount); }
        }

        public int remainingGroupMsgCount
        {
            get { return this.GetValueOrDefault<string, int>(keyRemainingGroupMsgCount); }
        }

        public Dictionary<string, string> properties 
        {
            get
            {
                // The JSON reader gives Dictionary<string, object>; each value is handed on as a string.
                Dictionary<string, object> dic = this.GetValueOrDefault<string, Dictionary<string, object>>(keyProperties);
                // A new dictionary is built on each read, so editing it leaves the profile
                // unchanged. For example, {"level": 3, "vip": true} becomes {"level": "3", "vip":
                // "True"}. When the properties key is absent, null comes back.
                return dic == null ? null : dic.ToDictionary(p => p.Key, p => Convert.ToString(p.Value, CultureInfo.InvariantCulture));
            }
        }

        public bool isMsgBlocked
        {
            // No default is given, so an absent flag yields the helper's default for bool.
            get { return this.GetValueOrDefault<string, bool>(keyMsgBlocked); }
        }

        public static NZKakaoUserProfile userProfile
        {
            // This is the same instance the last successful RequestMe passed to its callback.
            get { return _userProfile; }
        }
    }
}
