/*
 * Wraps server-side Kakao game API calls. Each method builds a form body, sends it through
 * NZKakaoRequest.Request, and turns the decoded reply into a typed object for the caller's
 * callback. The callback gets the result plus that object, which stays null when the request
 * failed or the conversion threw. A thrown exception rewrites the result to ClientException with
 * the exception message. RequestMe also stores the profile in the shared
 * NZKakaoUserProfile._userProfile, and the two friend queries differ only in their friend_filter
 * value.
 */
using System;
using System.Collections.Generic;
using GalraLin.Common;

namespace GalraLin.SDK.Kakao
{
    /// <summary>
    /// 카카오 게임 API입니다.
    /// 카카오 회원에 대한 정보 조회, 메시지 발송 등을 서버를 통해 간접적으로 호출합니다.
    /// </summary>
    public class NZKakaoGameAPI
    {
        /// <summary>
        /// 사용자 정보를 가져옵니다
        /// </summary>
        public static void RequestMe(Action<NZResult, NZKakaoUserProfile> callback)
        {
            string api = "v1/user/me";
            // No parameters are needed; the request is identified by the path and the bearer token
            // header.
            Dictionary<string, object> body = new Dictionary<string, object>();

            NZKakaoRequest.Request(api, body, (result, content) =>
            {
                NZKakaoUserProfile userProfile = null;

                try
                {
                    if (result.isSuccess)
                    {
                        // The reply becomes the shared profile, which the callback receives too.
                        userProfile = new NZKakaoUserProfile(content);
                        // Only a successful, fully built profile replaces the shared one; a failed
                        // request leaves any earlier value in place.
                        NZKakaoUserProfile._userProfile = userProfile;
                    }
                }
                catch (Exception e)
                {
                    result.code = NZResult.NZResultCode.ClientException;
                    result.description = e.Message;
                }

                callback(result, userProfile);
            });
        }

        /// <summary>
        /// 사용자의 톡서비스 관련 프로필 정보를 가져옵니다.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public static void RequestTalkProfile(Action<NZResult, NZKakaoTalkProfile> callback)
        {
            string api = "v1/api/talk/profile";
            Dictionary<string, object> body = new Dictionary<string, object>();

            NZKakaoRequest.Request(api, body, (result, content) =>
            {
                NZKakaoTalkProfile talkProfile = null;

                try
                {
                    if (result.isSuccess)
                    {
                        // Only these four keys are copied into the profile; every other field of
                        // the reply is dropped.
                        var dictionary = new Dictionary<string, object>()
                        {
                            {"nickname", content["nickname"]},
                            {"profileImageUrl", content["profileImageUrl"]},
                            {"thumbnailUrl", content["thumbnailUrl"]},
                            {"countryISO", content["countryISO"]}
                         };

                        talkProfile = new NZKakaoTalkProfile(dictionary);
                    }
                }
                catch (Exception e)
                {
                    // A successful reply that lacks one of the four keys makes the indexer throw
                    // KeyNotFoundException. The callback then gets ClientException and a null
                    // profile even though the request itself succeeded.
                    result.code = NZResult.NZResultCode.ClientException;
                    result.description = e.Message;
                }

                callback(result, talkProfile);
            });
        }

        /// <summary>
        /// 게임 사용자의 친구 목록을 가져옵니다.
        /// 목록에는 앱에 가입하지 않은 사용자의 목록이 리스트 됩니다.
        /// </summary>
        public static void RequestInvitableFriends(int offset, int limit, Action<NZResult, NZKakaoFriendsResponse> callback)
        {
            string api = "v1/friends";
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("friend_type", "talk");
            body.Add("friend_filter", "invitable");
            // offset and limit are sent as given; nothing here checks their range.
            body.Add("offset", offset);
            body.Add("limit", limit);

            NZKakaoRequest.Request(api, body, (result, content) =>
            {
                NZKakaoFriendsResponse response = null;

                try
                {
                    if (result.isSuccess)
                    {
                        response = new NZKakaoFriendsResponse();
                        // The cast needs elements to be a List<object>, and the loop needs each
                        // item to be a Dictionary<string, object>. Any other shape throws and is
                        // reported as ClientException.
                        List<object> elements = (List<object>)content["elements"];
                        int totalCount = Convert.ToInt32(content["total_count"]);

                        // The count is stored under totalCount, not under the reply's total_count
                        // name.
                        response["totalCount"] = totalCount;
                        foreach (Dictionary<string, object> element in elements)
                        {
                            response.friendInfos.Add(NZKakaoFriendInfo.CreateFromRawData(element));
                        }
                    }
                }
                catch (Exception e)
                {
                    result.code = NZResult.NZResultCode.ClientException;
                    result.description = e.Message;
                }

                callback(result, response);
            });
        }

        /// <summary>
        /// 게임 사용자의 친구 목록을 가져옵니다.
        /// 목록에는 앱에 가입한 사용자의 목록이 리스트 됩니다.
        /// </summary>
        public static void RequestRegisteredFriends(int offset, int limit, Action<NZResult, NZKakaoFriendsResponse> callback)
        {
            string api = "v1/friends";
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("friend_type", "talk");
            // Same request as RequestInvitableFriends except for this filter value.
            body.Add("friend_filter", "registered");
            body.Add("offset", offset);
            body.Add("limit", limit);

            NZKakaoRequest.Request(api, body, (result, content) =>
            {
                NZKakaoFriendsResponse response = null;

                try
                {
                    if (result.isSuccess)
                    {
                        response = new NZKakaoFriendsResponse();
                        List<object> elements = (List<object>)content["elements"];
                        int totalCount = Convert.ToInt32(content["total_count"]);

                        response["totalCount"] = totalCount;
                        foreach (Dictionary<string, object> element in elements)
                        {
                            response.friendInfos.Add(NZKakaoFriendInfo.CreateFromRawData(element));
                        }
                    }
                }
                catch (Exception e)
                {
                    result.code = NZResult.NZResultCode.ClientException;
                    result.description = e.Message;
                }

                // Reached after both the success path and the exception path, with a null response
                // on failure.
                callback(result, response);
            });
        }
    }
}
