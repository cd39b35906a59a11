/*
 * Holds a talk profile as a key-value dictionary and exposes four string properties, each read
 * from its own key through GetValueOrDefault. RequestTalkProfile builds it from the four matching
 * reply fields.
 */
using System.Collections.Generic;
using GalraLin.Common;

namespace GalraLin.SDK.Kakao
{
    /// <summary>
    /// 카카오톡 프로필 정보 객체입니다.
    /// </summary>
    public sealed class NZKakaoTalkProfile : NZObject<string, object>
    {
        static readonly string keyNickname = "nickname";
        static readonly string keyProfileImageUrl = "profileImageUrl";
        static readonly string keyThumbnailUrl = "thumbnailUrl";
        static readonly string keyCountryISO = "countryISO";

        /// <summary>
        /// Only code in this assembly can create one, from an existing dictionary.
        /// </summary>
        internal NZKakaoTalkProfile(Dictionary<string, object> dic) : base(dic)
        { }

        public string nickname
        {
            get { return this.GetValueOrDefault<string, string>(keyNickname); }
        }

        public string profileImageUrl
        {
            get { return this.GetValueOrDefault<string, string>(keyProfileImageUrl); }
        }

        public string thumbnailUrl
        {
            get { return this.GetValueOrDefault<string, string>(keyThumbnailUrl); }
        }

        public string countryISO
        {
            get { return this.GetValueOrDefault<string, string>(keyCountryISO); }
        }
    }
}
