using System.Collections.Generic;
using GalraLin.Common;

namespace GalraLin.SDK.Kakao
{
    /// <summary>
    /// 친구 대화방 정보 객체입니다.<br/>
    /// 
    /// 앱친구(대화가능한 친구)과의 대화방 정보.
    /// </summary>
    public sealed class NZKakaoChatInfo : NZObject<string, object>
    {
        static readonly string keyChatId = "chatId";
        static readonly string keyTitle = "title";
        static readonly string keyImageUrl = "imageUrl";
        static readonly string keyMemberCount = "memberCount";

        internal NZKakaoChatInfo(Dictionary<string, object> dic) : base(dic)
        {}

        /// <summary>
        /// 대화방 id
        /// </summary>
        public long chatId 
        {
            // Yields -1 when the key is absent.
            get { return this.GetValueOrDefault<string, long>(keyChatId, -1); }
        }

        /// <summary>
        /// 대화방 이름
        /// </summary>
        public string title
        {
            get { return this.GetValueOrDefault<string, string>(keyTitle); }
        }

        /// <summary>
        /// 대화방 이미지 URL
        /// 대화방 이미지 정보가 없는 경우 null.
        /// </summary>
        public string imageUrl
        {
            get { return this.GetValueOrDefault<string, string>(keyImageUrl); }
        }

        /// <summary>
        /// 이 대화방에 속한 서비스 이용자수, 본인 포함
        /// </summary>
        public int memberCount
        {
            // Yields -1 when the key is absent.
            get { return this.GetValueOrDefault<string, int>(keyMemberCount, -1); }
        }
    }

    /// <summary>
    /// 친구 대화방 조회에 대한 응답 정보 객체입니다.
    /// </summary>
    public sealed class NZKakaoChatResponse : NZObject<string, object>
    {
        internal static readonly string keyTotalCount = "totalCount";
        internal static readonly string keyChatInfoList = "chatInfoList";

        /// <summary>
        /// The dictionary must hold "chatInfoList" as a Dictionary array; a missing key or a
        /// different array type throws here.
        /// </summary>
        internal NZKakaoChatResponse(Dictionary<string, object> dic) : base(dic)
        {
            BuildSubitems();
        }

        /// <summary>
        /// 대화방 목록 리스트의 전체 결과 갯수
        /// </summary>
        public int totalCount
        {
            // Yields -1 when the key is absent.
            get { return this.GetValueOrDefault<string, int>(keyTotalCount, -1); }
        }

        /// <summary>
        /// 대화방 목록 리스트
        /// </summary>
        public List<NZKakaoChatInfo> chatInfoList { get; private set; }


        /// <summary>
        /// private methods
        /// </summary>

        private void BuildSubitems()
        {
            chatInfoList = new List<NZKakaoChatInfo>();
            foreach (Dictionary<string, object> dic in (Dictionary<string, object>[])this[keyChatInfoList])
                chatInfoList.Add(new NZKakaoChatInfo(dic));
        }

    }
}
