/*
 * Tests the platform SDK's model and request types directly, without any server call. It covers
 * configuration addresses and parsing, account and auth-data validity, result and error texts,
 * infodesk parsing, the typed readers of NZObject and NZMapObject, and the JSON array frames that
 * NZSessionRequest builds. Each test builds its objects from literal values or from dictionaries
 * shaped like server data, then reads back the fields the SDK relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalraLin.Common;
using GalraLin.Internal;
using GalraLin.SDK;
using GalraLin.SDK.Message;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GalraLin.Tests
{
    /// <summary>The rules that the jobs rest on, read from the models themselves.</summary>
    public class ModelTests
    {
        [Fact]
        public void ConfigurationPicksAddressesByZoneAndServerType()
        {
            // Saves NZDebug.logLevel and restores it in finally, so a level set while building
            // these configurations cannot leak into other tests.
            var level = NZDebug.logLevel;
            try
            {
                // Zone and server type choose the hosts: KR with Live gives the live infodesk and
                // session hosts of one region, and global with Beta gives the beta openapi host.
                var krLive = new NZConfiguration("KR", NZConfiguration.NZServerType.Live, "a", "s", "1.0", "AppStore", NZConfiguration.NZDebugLevel.Error);
                Assert.Equal("https://live-infodesk-ap-northeast-1.gamesvc.example/v2/app", krLive.infodeskUrl);
                Assert.Equal("wss://live-session-ap-northeast-1.gamesvc.example/session", krLive.sessionUrl);
                var globalBeta = new NZConfiguration("global", NZConfiguration.NZServerType.Beta, "a", "s", "1.0", "AppStore", NZConfiguration.NZDebugLevel.Error);
                Assert.Equal("https://beta-openapi-us-west-1.gamesvc.example/service", globalBeta.openApiUrl);
                // The market string AppStore is stored as appStore.
                Assert.Equal("appStore", globalBeta.market);
                // An unknown zone leaves sessionUrl null.
                Assert.Null(new NZConfiguration("mars", NZConfiguration.NZServerType.Live, "a", "s", "1.0", "x", NZConfiguration.NZDebugLevel.Error).sessionUrl);
            }
            finally
            {
                NZDebug.logLevel = level;
            }
        }

        [Fact]
        public void ConfigurationParsesLevelsAndServerTypesLoosely()
        {
            NZConfiguration Parse(string debugLevel, string serverType) =>
                new NZConfiguration(new Dictionary<string, object> { { "debugLevel", debugLevel }, { "serverType", serverType } });
            // The level name DEBUG maps to Debug whatever its case, and Beta maps to Beta; an
            // unknown level falls back to None and an unknown server type to Live.
            Assert.Equal(NZConfiguration.NZDebugLevel.Debug, Parse("DEBUG", "beta").debugLevel);
            Assert.Equal(NZConfiguration.NZServerType.Beta, Parse("DEBUG", "Beta").serverType);
            Assert.Equal(NZConfiguration.NZDebugLevel.None, Parse("chatty", "x").debugLevel);
            Assert.Equal(NZConfiguration.NZServerType.Live, Parse("chatty", "staging").serverType);
        }

        [Fact]
        public void AccountValidityFollowsItsProvider()
        {
            Assert.True(NZAccount.CreateFacebookAccount("u", "t").IsValid());
            Assert.True(NZAccount.CreateAppleGameCenterAccount("u", "https://k", "sig", "salt", 42).IsValid());
            Assert.Equal("https://k^sig^salt^42", NZAccount.CreateAppleGameCenterAccount("u", "https://k", "sig", "salt", 42).accessToken);
            Assert.False(new NZAccount(new Dictionary<string, object> { { "idpCode", "agc" }, { "userId", "u" }, { "accessToken", "t" }, { "publicKeyUrl", "k" }, { "signature", "s" } }).IsValid());
            Assert.False(new NZAccount(new Dictionary<string, object> { { "idpCode", "s" }, { "userId", "u" }, { "accessToken", "t" }, { "gspAppId", "g" } }).IsValid());
            Assert.False(new NZAccount(new Dictionary<string, object> { { "idpCode", "steam" }, { "userId", "u" } }).IsValid());
            Assert.Null(NZAccount.CreateSteamAccount("u", ""));
            Assert.Null(NZAccount.CreateGSPAccount("u", "t", "g", null));
        }

        [Fact]
        public void AuthDataIsValidOnlyBeforeItsExpiry()
        {
            // Auth data is valid only with a token and an expiry still in the future, in
            // milliseconds from NZDateTime; an expiry 1 ms in the past, a null token, and a
            // missing expiry all make it invalid.
            long now = NZDateTime.GetMilliSeconds(DateTime.UtcNow);
            Assert.True(new NZAuthData("p1", "zat", now + 60000).IsValid());
            Assert.False(new NZAuthData("p1", "zat", now - 1).IsValid());
            Assert.False(new NZAuthData("p1", null, now + 60000).IsValid());
            Assert.False(new NZAuthData(new Dictionary<string, object> { { "playerId", "p1" }, { "valrinorAccessToken", "zat" } }).IsValid());
        }

        [Fact]
        public void ResultDescriptionsAndMessages()
        {
            // Codes map to fixed descriptions, with "Unknown error" for codes that have none, and
            // a default NZResult is not a success.
            Assert.Equal("Not authorized", new NZResult(NZResult.NZResultCode.NotAuthorized).description);
            Assert.Equal("Service unavailable", new NZResult(503).description);
            Assert.Equal("Unknown error", new NZResult(12345).description);
            Assert.False(new NZResult().isSuccess);
            // Common messages put the code in parentheses, and 4000 adds a second line after CRLF;
            // the coupon texts cover the coupon codes and reuse the common network text for 1001.
            Assert.Equal("Network error(2001) has occurred.", NZCommonErrorMessage.GetEn(2001));
            Assert.Equal("네트워크 오류(1001)입니다.", NZCommonErrorMessage.GetKo(1001));
            Assert.Equal("Unknown error(4000) has occurred.\r\nPlease try again.", NZCommonErrorMessage.GetEn(4000));
            Assert.Equal("이미 사용된 쿠폰입니다.", NZCouponErrorMessage.GetKo(NZResult.NZResultCode.CouponUsed));
            Assert.Equal("The code is invalid.  Please check it again. ", NZCouponErrorMessage.GetEn(403));
            Assert.Equal("Network error(1001) has occurred.", NZCouponErrorMessage.GetEn(1001));
            Assert.Equal("성공", NZCouponErrorMessage.GetKo(200));
        }

        [Fact]
        public void InfodeskParsesStatusesAndNotices()
        {
            // The status "close" maps to Close, a notice without displayRule gets Always, and with
            // no appOption given, appOption still exists and its agreementVersion is null.
            var infodesk = new NZInfodesk(new Dictionary<string, object> {
                { "appVerStatus", "UpdateRequired" }, { "svcStatus", "close" },
                { "notices", new List<object> { new Dictionary<string, object> { { "noticeId", "n1" }, { "msg", "hi" }, { "displayRule", "daily" }, { "actionOnClose", "terminate" } },
                                                new Dictionary<string, object> { { "noticeId", "n2" } } } } });
            Assert.Equal(NZInfodesk.NZInfodeskAppUpdateStatus.UpdateRequired, infodesk.appUpdateStatus);
            Assert.Equal(NZInfodesk.NZInfodeskAppServiceStatus.Close, infodesk.appServiceStatus);
            Assert.Equal(NZInfodesk.NZInfodeskNotice.NZDisplayRule.Daily, infodesk.notices[0].displayRule);
            Assert.Equal(NZInfodesk.NZInfodeskNotice.NZActionOnClose.Terminate, infodesk.notices[0].actionOnClose);
            Assert.Equal(NZInfodesk.NZInfodeskNotice.NZDisplayRule.Always, infodesk.notices[1].displayRule);
            Assert.Null(infodesk.appOption.agreementVersion);

            // An unrecognised app version status falls back to Latest, a missing service status to
            // Open, and missing notices to an empty list.
            var empty = new NZInfodesk(new Dictionary<string, object> { { "appVerStatus", "sometime" } });
            Assert.Equal(NZInfodesk.NZInfodeskAppUpdateStatus.Latest, empty.appUpdateStatus);
            Assert.Equal(NZInfodesk.NZInfodeskAppServiceStatus.Open, empty.appServiceStatus);
            Assert.Empty(empty.notices);
        }

        [Fact]
        public void ObjectReadsConvertNumbersAndFallBack()
        {
            // GetValueOrDefault converts between int and long and maps "READ" to Read. It returns
            // the default for a missing key, a null value, a string that names no enum member, or
            // a value of the wrong type, such as a string read as a list.
            var obj = new NZObject<string, object>(new Dictionary<string, object> { { "n", 7L }, { "i", 3 }, { "s", "text" }, { "e", "READ" }, { "none", null } });
            Assert.Equal(7, obj.GetValueOrDefault<string, int>("n"));
            Assert.Equal(3L, obj.GetValueOrDefault<string, long>("i"));
            Assert.Equal(-1, obj.GetValueOrDefault("missing", -1));
            Assert.Null(obj.GetValueOrDefault<string, List<object>>("s"));
            Assert.Equal(NZMessage.NZMessageState.Read, obj.GetValueOrDefault("e", NZMessage.NZMessageState.Expired));
            Assert.Equal(NZMessage.NZMessageState.Expired, obj.GetValueOrDefault("s", NZMessage.NZMessageState.Expired));
            Assert.True(obj.GetValueOrDefault("none", true));
            Assert.Equal(NZMessage.NZMessageState.Expired, obj.GetValueOrDefault("none", NZMessage.NZMessageState.Expired));
        }

        [Fact]
        public void MapObjectTypedReads()
        {
            var map = new NZMapObject(new Dictionary<string, object> {
                { "level", 12L }, { "name", "hero" }, { "rate", 1.5 }, { "ids", new List<object> { 1L, 2L } },
                { "tags", new List<object> { "a", "b" } }, { "mixed", new List<object> { "a", 1L } },
                { "stats", new Dictionary<string, object> { { "hp", 10L } } },
                { "rows", new List<object> { new Dictionary<string, object>(), new Dictionary<string, object>() } } });
            // getAttribute writes the ref only on success: an int accepts the long 12 and a float
            // accepts the double 1.5.
            int level = 0; string name = null; double rate = 0; float rateF = 0; long big = 0;
            Assert.True(map.getAttribute("level", ref level));
            Assert.Equal(12, level);
            Assert.True(map.getAttribute("level", ref big));
            Assert.True(map.getAttribute("name", ref name));
            Assert.True(map.getAttribute("rate", ref rate));
            Assert.True(map.getAttribute("rate", ref rateF));
            Assert.Equal(1.5f, rateF);

            // Reading a string or a double into an int returns false and leaves 99 in place.
            int untouched = 99;
            Assert.False(map.getAttribute("name", ref untouched));
            Assert.False(map.getAttribute("rate", ref untouched));
            Assert.False(map.getAttribute("missing", ref untouched));
            Assert.Equal(99, untouched);

            // Array reads convert every element and fail when any element has the wrong type, as
            // in the mixed list; a single dictionary cannot be read as a dictionary array.
            Assert.True(map.getAttribute("ids", out int[] ids));
            Assert.Equal(new[] { 1, 2 }, ids);
            Assert.True(map.getAttribute("tags", out string[] tags));
            Assert.False(map.getAttribute("mixed", out string[] _));
            Assert.True(map.getAttribute("stats", out Dictionary<string, object> stats));
            Assert.Equal(10L, stats["hp"]);
            Assert.True(map.getAttribute("rows", out Dictionary<string, object>[] rows));
            Assert.Equal(2, rows.Length);
            Assert.False(map.getAttribute("stats", out Dictionary<string, object>[] _));
            // ToString gives JSON whose first field is level, written as the number 12.
            Assert.Equal("{\"level\":12", map.ToString().Substring(0, 11));
        }

        [Fact]
        public void SessionRequestFrameCarriesUriTxNoAndBody()
        {
            // A new NZTransaction takes a positive transactionNo, and the frame then carries that
            // number as txNo in its second element.
            var request = new NZSessionRequest("session://v2/custom/echo", new Dictionary<string, object> { { "k", "v" } });
            var transaction = new NZTransaction(request, (r, c) => { });
            Assert.InRange(transaction.transactionNo, 1, int.MaxValue);

            // The frame is a JSON array of URI, header object and body; EncodedRequestString is
            // the URL-escaped form, which unescapes back to the same text and holds no raw double
            // quote.
            var frame = JArray.Parse(request.RequestString());
            Assert.Equal("session://v2/custom/echo", (string)frame[0]);
            Assert.Equal(transaction.transactionNo, (int)frame[1]["txNo"]);
            Assert.Equal("v", (string)frame[2]["k"]);
            Assert.Equal(request.RequestString(), Uri.UnescapeDataString(request.EncodedRequestString()));
            Assert.DoesNotContain("\"", request.EncodedRequestString());

            // When the header already holds a txNo, the transaction reuses it, here 77, and a null
            // body is written as an empty object.
            var resent = new NZSessionRequest("u", new Dictionary<string, object> { { "txNo", 77L } }, null);
            Assert.Equal(77, new NZTransaction(resent, null).transactionNo);
            Assert.Equal("[\"u\",{\"txNo\":77},{}]", resent.RequestString());
        }

        [Fact]
        public void SessionBuildersPutTheirArgumentsInTheBody()
        {
            // The builders copy the NZAuthData player id and token into the body as playerId and
            // zat, send the Unread | Read flags as their combined number 3 and PageKeyInit as
            // long.MaxValue, and leave zat out of a login made without auth data.
            var auth = new NZAuthData("p9", "zat-9", long.MaxValue);
            var score = JArray.Parse(NZSessionRequest.ReportScoreRequest(auth, "lb", 42).RequestString());
            Assert.Equal("session://v2/leaderboard/reportScore", (string)score[0]);
            Assert.Equal("p9", (string)score[2]["playerId"]);
            Assert.Equal("zat-9", (string)score[2]["zat"]);
            Assert.Equal(42, (long)score[2]["score"]);
            var load = JArray.Parse(NZSessionRequest.LoadMessagesRequest("inbox", NZMessage.NZMessageState.Unread | NZMessage.NZMessageState.Read, NZMessage.PageKeyInit, 5).RequestString());
            Assert.Equal(3, (int)load[2]["states"]);
            Assert.Equal(long.MaxValue, (long)load[2]["pageKey"]);
            var login = JArray.Parse(NZSessionRequest.LoginRequest(NZAccount.CreateSteamAccount("u1", "t1"), null).RequestString());
            Assert.Equal("steam", (string)login[2]["account"]["idpCode"]);
            Assert.Null(login[2]["zat"]);
        }
    }
}
