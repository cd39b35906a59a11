/*
 * Sends diagnostic login events to a remote log endpoint. Each public entry point builds a shared
 * body of app, device and locale fields with BuildCommonLogbody, adds its own event fields, then
 * passes the body to WriteBasicLog. WriteBasicLog wraps the body with an event code and tags and
 * posts it with app credentials. Exceptions are caught and written to NZDebug, and callers get no
 * result back.
 */
using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.SDK;
using static GalraLin.Common.NZWWW;

namespace GalraLin.Internal
{
    /// <summary>
    /// Internal 클래스.
    /// </summary>
    internal class NZClientLog
    {
        static System.Action<bool, string> completionCallback;
        public NZClientLog()
        {

        }

        static void WriteBasicLog(string code, string tag1, string tag2, Dictionary<string, object> body)
        {
            try
            {
                string url = NZCore.instance.configuration.openApiUrl;

                // Without an open API URL the log is dropped silently apart from this warning, and
                // no request is attempted.
                if (string.IsNullOrEmpty(url))
                {
                    NZDebug.Warning("NZClientLog::WriteBasicLog : openAPIUrl -> null");
                    return;
                }

                // These credentials are read from NZApplication.configuration, while the URL comes
                // from NZCore.instance.configuration.
                Dictionary<string, string> request = new Dictionary<string, string>();

                request.Add("appId", NZApplication.configuration.appId);
                request.Add("appSecret", NZApplication.configuration.appSecret);

                // The same ttl value is also put inside the common body, so a log built through
                // BuildCommonLogbody carries it at both levels.
                var requestBody = new Dictionary<string, object>
                {
                    { "code", code },
                    { "tag1", tag1 },
                    { "tag2", tag2 },
                    { "logBody", body },
                    { "ttl", 2592000000L }
                };

                // The empty callback discards the success flag and response, so a failed post is
                // never reported.
                NZWWW.Request(url + "/writeBasicLog", NZHttpMethod.Post, request, requestBody, (bool success, string response) => { });
            }
            catch (Exception e)
            {
                NZDebug.Warning($"WriteBasicLog -> {e.Message}");
            }
        }

        static Dictionary<string, object> BuildCommonLogbody()
        {
            Dictionary<string, object> commonLogBody = new Dictionary<string, object>();

            // If any property read throws partway through, the keys added so far are still
            // returned, so a log may go out with only some common fields.
            try
            {
                commonLogBody.Add("ttl", 2592000000L);
                commonLogBody.Add("os", "unity");
                commonLogBody.Add("appId", NZCore.instance.configuration.appId);
                commonLogBody.Add("appVersion", NZCore.instance.configuration.appVersion);
                commonLogBody.Add("market", NZCore.instance.configuration.market);
                commonLogBody.Add("sdkVer", NZApplication.sdkVersion);
                commonLogBody.Add("deviceId", NZSystem.deviceId);
                commonLogBody.Add("language", NZSystem.languageCode);
                commonLogBody.Add("country", NZSystem.countryCode);

                // playerId is included only when NZAuth.isAuthorized is true.
                if (NZAuth.isAuthorized)
                    commonLogBody.Add("playerId", NZLocalPlayer.currentPlayer.playerId);
            }
            catch (Exception e)
            {
                NZDebug.Exception(e);
            }

            return commonLogBody;
        }

        /// <summary>
        /// Idp 정보를 그대로 사용하는 경우 이전 OAuth 로그인 정보가 있으면 신규 OAuth 로그인으로 넘어갈 때, 재로그인 처리
        /// </summary>
        public static void HasPrevLoginData(NZAccount account)
        {
            NZDebug.Warning($"HasPrevLoginData - {account}");

            try
            {
                var commonLogBody = BuildCommonLogbody();

                // If NZAuth.idpAccount or account throws on access, the catch below logs the
                // exception and nothing is sent.
                commonLogBody.Add("prevIdpCode", NZAuth.idpAccount.idpCode);
                commonLogBody.Add("prevIdpUserId", NZAuth.idpAccount.userId);

                commonLogBody.Add("idpCode", account.idpCode);
                commonLogBody.Add("idpUserId", account.userId);

                WriteBasicLog("unityHasPrevLoginData", "", "", commonLogBody);
            }
            catch (Exception e)
            {
                NZDebug.Exception(e);
            }
        }

        /// <summary>
        /// ZAT를 못 받아옴.
        /// </summary>
        public static void GetZatFailed()
        {
            NZDebug.Warning($"GetZatFailed - {NZAuth.isAuthorized}");

            try
            {
                var body = BuildCommonLogbody();

                // The authorization flag is recorded explicitly, since the common body only
                // signals it through whether playerId is present.
                body.Add("isAuthorized", NZAuth.isAuthorized);
                
                WriteBasicLog("unityGetZatFailed", "", "", body);
            }
            catch (Exception e)
            {
                NZDebug.Exception(e);
            }
        }
    }
}
