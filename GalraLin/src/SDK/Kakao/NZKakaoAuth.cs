/*
 * Sends the account link and unlink calls through NZKakaoRequest, which adds the static access
 * token and form encoding. Each NZResult goes straight to the caller's callback, and the reply
 * content is ignored. There is no state of its own, so the two calls can run in any order.
 */
using System;
using System.Collections.Generic;
using GalraLin.Common;

namespace GalraLin.SDK.Kakao
{
    internal class NZKakaoAuth
    {
        public void Register(Action<NZResult> callback)
        {
            string api = "v1/user/signup";
            Dictionary<string, object> body = new Dictionary<string, object>();
            // The property set goes out as the text of an empty JSON object, as one form field,
            // not as a nested dictionary.
            body.Add("propertyKeys", "{}");

            NZKakaoRequest.Request(api, body, (result, content) =>
            {
                // Both branches pass the result on unchanged, so the callback runs for every
                // status code.
                if (result.code == NZResult.NZResultCode.Success)
                {
                    callback(result);
                }
                else
                    callback(result);
            });
        }

        public void Unregister(Action<NZResult> callback)
        {
            string api = "v1/user/unlink";
            // The body stays empty, so the request carries only the headers NZKakaoRequest adds.
            Dictionary<string, object> body = new Dictionary<string, object>();

            NZKakaoRequest.Request(api, body, (result, content) =>
            {
                if (result.code == NZResult.NZResultCode.Success)
                {
                    callback(result);
                }
                else
                    callback(result);
            });
        }
    }
}
