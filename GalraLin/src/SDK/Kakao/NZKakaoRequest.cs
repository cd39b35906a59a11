/*
 * Posts a form body to the Kakao game API with a bearer token taken from accessToken. It decodes
 * the JSON reply into a dictionary and passes the caller an NZResult built from the HTTP code,
 * together with that dictionary. If decoding throws, the error is logged, the code becomes
 * ClientException and the content is null.
 */
using System;
using System.Collections.Generic;
using GalraLin.Common;

namespace GalraLin.SDK.Kakao
{
    /// <summary>
    /// Kakao 서버에 대한 HTTP 요청을 처리하기 위한 helper 함수들의 집합 클래스입니다.
    /// </summary>
    public class NZKakaoRequest
    {
        static readonly string uri = "https://game-kapi.kakao.com/";

        /// <summary>
        /// Read on each call, so it must be set first; a null token leaves only "Bearer " in the
        /// header.
        /// </summary>
        public static string accessToken { get; set; }

        public static void Request(string api, Dictionary<string, object> body, Action<NZResult, Dictionary<string, object>> callback)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "Authorization", "Bearer " + accessToken },
                { "Content-Type", "application/x-www-form-urlencoded;charset=utf-8"}
            };

            // The configuration key kakaoApiUrl, when set, points the requests elsewhere.
            string baseUri = NZApplication.configuration.GetValueOrDefault("kakaoApiUrl", uri);
            NZWWW.Request(baseUri + api, NZWWW.NZHttpMethod.Post, headers, body, (code, json) =>
            {
                Dictionary<string, object> content = null;

                try
                {
                    content = NZJson.JsonToObject<Dictionary<string, object>>(json);
                }
                catch (Exception e)
                {
                    NZDebug.Exception(e);
                    code = NZResult.NZResultCode.ClientException;
                }

                callback(new NZResult(code), content);
            });
        }
    }
}
