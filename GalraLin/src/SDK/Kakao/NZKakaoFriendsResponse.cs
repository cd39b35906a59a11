/*
 * Wraps friend data in string-keyed NZObject dictionaries read through typed getters. The friend
 * requests turn each snake_case server element into an NZKakaoFriendInfo with CreateFromRawData.
 * They add these to a NZKakaoFriendsResponse made with the empty constructor, then set its
 * totalCount through the indexer. The other constructor instead takes a dictionary whose
 * friendInfoList already holds camelCase entries. Getters read the dictionary on every access, so
 * values written through the indexer show up at once.
 */
using System.Collections.Generic;
using GalraLin.Common;

namespace GalraLin.SDK.Kakao
{
    public sealed class NZKakaoFriendInfo : NZObject<string, object>
    {
        // for NZKakaoFriendsResponse
        static readonly string keyId = "id";
        static readonly string keyUuid = "uuid";
        static readonly string keyServiceUserId = "serviceUserId";
        static readonly string keyNickname = "profileNickname";
        static readonly string keyThumbnailImagePath = "profileThumbnailImage";
        static readonly string keyAppRegistered = "appRegistered";
        static readonly string keyAllowMsg = "allowMsg";
        static readonly string keyTalkOs = "talkOs";

        // locally processed value
        static readonly string keyPlayerId = "playerId";

        /// <summary>
        /// The dictionary is kept as given and must already use the camelCase keys above; no
        /// conversion happens here.
        /// </summary>
        internal NZKakaoFriendInfo(Dictionary<string, object> dic) : base(dic)
        {}

        /// <summary>
        /// No default is passed, unlike NZKakaoUserProfile.id, so an absent id yields whatever
        /// default the helper returns.
        /// </summary>
        public long id
        {
            get { return this.GetValueOrDefault<string, long>(keyId); }
        }

        public string uuid
        {
            get { return this.GetValueOrDefault<string, string>(keyUuid); }
        }

        public long serviceUserId
        {
            get { return this.GetValueOrDefault<string, long>(keyServiceUserId); }
        }

        public string profileNickname
        {
            get { return this.GetValueOrDefault<string, string>(keyNickname); }
        }

        public string profileThumbnailImage
        {
            get { return this.GetValueOrDefault<string, string>(keyThumbnailImagePath); }
        }

        public bool isAppRegistered
        {
            get { return this.GetValueOrDefault<string, bool>(keyAppRegistered); }
        }

        public bool isAllowMsg
        {
            get { return this.GetValueOrDefault<string, bool>(keyAllowMsg); }
        }

        public string talkOs
        {
            get { return this.GetValueOrDefault<string, string>(keyTalkOs); }
        }

        public string playerId
        {
            get { return this.GetValueOrDefault<string, string>(keyPlayerId); }
        }

        /// <summary>
        /// Converts the server's snake_case fields to this class's camelCase keys; missing raw
        /// fields, or a null raw, become null values.
        /// </summary>
        public static NZKakaoFriendInfo CreateFromRawData(Dictionary<string, object> raw)
        {
            // "playerId" is processed locally and is not copied, so friends built here read the
            // default for it.
            Dictionary<string, object> newDic = new Dictionary<string, object>()
            {
                { keyId, GetRawValue(raw, "id") },
                { keyUuid, GetRawValue(raw, "uuid") },
                { keyServiceUserId, GetRawValue(raw, "service_user_id") },
                { keyAppRegistered, GetRawValue(raw, "app_registered") },
                { keyNickname, GetRawValue(raw, "profile_nickname") },
                { keyThumbnailImagePath, GetRawValue(raw, "profile_thumbnail_image") },
                { keyTalkOs, GetRawValue(raw, "talk_os") },
                { keyAllowMsg, GetRawValue(raw, "allow_msg") }
            };

            // For raw {"id": 7, "profile_nickname": "a"}, the result holds id 7 and
            // profileNickname "a". The other six keys are present with null values.
            return new NZKakaoFriendInfo(newDic);
        }

        private static object GetRawValue(Dictionary<string, object> raw, string key)
        {
            object value;
            // A null raw or an absent field gives null instead of an exception, so an element with
            // fewer fields still builds.
            if (raw != null && raw.TryGetValue(key, out value))
                return value;
            return null;
        }
    }

    /// <summary>
    /// friendInfos is a separate property, not a dictionary entry, so adding friends after the
    /// empty constructor never creates a friendInfoList key.
    /// </summary>
    public sealed class NZKakaoFriendsResponse : NZObject<string, object>
    {
        // common key
        internal static readonly string keyTotalCount = "totalCount";
        /// <summary>
        /// BuildSubitems reads this key to build friendInfos when a dictionary is passed in.
        /// </summary>
        internal static readonly string keyFriendInfoList = "friendInfoList";

        /// <summary>
        /// This constructor leaves totalCount unset and the list empty; callers fill them in
        /// afterwards.
        /// </summary>
        internal NZKakaoFriendsResponse() : base()
        {
            // The list starts empty so callers can add to it at once, as the friend requests do.
            friendInfos = new List<NZKakaoFriendInfo>();
        }

        /// <summary>
        /// Requires "friendInfoList" to be a Dictionary array, otherwise construction throws.
        /// </summary>
        internal NZKakaoFriendsResponse(Dictionary<string, object> dic) : base(dic)
        {
            // Entries are wrapped as they stand, without the snake_case conversion
            // CreateFromRawData performs.
            BuildSubitems();
        }

        public int totalCount
        {
            // Yields -1 when the key is absent.
            get { return this.GetValueOrDefault<string, int>(keyTotalCount, -1); }
        }

        /// <summary>
        /// Only the constructors set it; afterwards callers change the list's contents, not the
        /// reference.
        /// </summary>
        public List<NZKakaoFriendInfo> friendInfos { get; private set; }


        /// <summary>
        /// private methods
        /// </summary>

        private void BuildSubitems()
        {
            friendInfos = new List<NZKakaoFriendInfo>();
            // Each entry becomes one friend, and the array's order is kept.
            foreach (Dictionary<string, object> dic in (Dictionary<string, object>[])this[keyFriendInfoList])
                friendInfos.Add(new NZKakaoFriendInfo(dic));
        }
    }
}
