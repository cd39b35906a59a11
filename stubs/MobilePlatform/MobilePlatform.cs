// Stand-in for the mobile platform SDK (a host program, not rebuilt): the Terms, Support,
// SocialLeaderboard and KakaoIngameService services that GalraLin lacks. InterfaceBroker reaches
// them by the same dispatch as GalraLin's classes (GalraLin.SDK.NZ<Service>, [ResponseId]) once the
// host has loaded this assembly. They answer from what they are given and from GalraLin where they
// can.
using System;
using System.Collections.Generic;
using System.Linq;

using GalraLin.Common;

namespace GalraLin.SDK
{
    public sealed class NZTerms
    {
        private const string keyAgreedVersion = "VALRINOR_TERMS_AGREED_VERSION";
        private static readonly string[] requiredTerms = { "E001", "E002" };

        /// <summary>The terms views it was asked to show, latest last.</summary>
        public static List<string> shownTermsViews { get; } = new List<string>();

        [ResponseId("termsVersion")]
        public static string termsVersion => NZInfodesk.currentInfodesk?.appOption.agreementVersion;

        [ResponseId("hasNewTerms")]
        public static bool hasNewTerms => termsVersion != null && PlayerPrefs.GetString(keyAgreedVersion, null) != termsVersion;

        public static void ShowTermsView(string termsCode, Action<NZResult> callback)
        {
            shownTermsViews.Add(termsCode);
            callback(new NZResult(NZResult.NZResultCode.Success));
        }

        /// <summary>Both required terms must be agreed to; the version is then kept as agreed.</summary>
        public static void SaveAgreement(string termsVersion, Dictionary<string, bool> agreements, Action<NZResult> callback)
        {
            if (string.IsNullOrEmpty(termsVersion) || agreements == null || requiredTerms.Any(code => !agreements.TryGetValue(code, out var agreed) || !agreed))
            {
                callback(new NZResult(NZResult.NZResultCode.InvalidParameter, "required terms are not agreed"));
                return;
            }
            PlayerPrefs.SetString(keyAgreedVersion, termsVersion);
            callback(new NZResult(NZResult.NZResultCode.Success));
        }
    }

    public sealed class NZSupport
    {
        private const string deepLinkBase = "valrinor://support/";

        /// <summary>The deep links of the views it showed, latest last.</summary>
        public static List<string> shownViews { get; } = new List<string>();

        private static void Show(string link, Action<NZResult, string> callback)
        {
            shownViews.Add(link);
            callback(new NZResult(NZResult.NZResultCode.Success), link);
        }

        [ResponseId("deepLinkUrl")]
        public static void ShowCSView(Action<NZResult, string> callback) => Show(deepLinkBase + "cs", callback);

        [ResponseId("deepLinkUrl")]
        public static void ShowNoticeView(string noticeKey, Action<NZResult, string> callback) =>
            Show(deepLinkBase + "notice" + (string.IsNullOrEmpty(noticeKey) ? "" : "/" + Uri.EscapeDataString(noticeKey)), callback);

        [ResponseId("deepLinkUrl")]
        public static void ShowEventView(string eventKey, Action<NZResult, string> callback)
        {
            if (string.IsNullOrEmpty(eventKey))
                callback(new NZResult(NZResult.NZResultCode.InvalidParameter, "eventKey is invalid"), null);
            else
                Show(deepLinkBase + "event/" + Uri.EscapeDataString(eventKey), callback);
        }
    }

    public sealed class NZSocialLeaderboard
    {
        public sealed class NZSocialRankingResponse
        {
            public int totalPlayerCount { get; set; }
            public int seasonSeq { get; set; }
            public List<NZLeaderboard.NZRankingInfo> rankingInfos { get; set; }
        }

        /// <summary>The given players' rows of the leaderboard's rankings.</summary>
        private static Action<NZResult, NZLeaderboard.NZRankingResponse> Social(List<string> playerIds, Action<NZResult, NZSocialRankingResponse> callback)
        {
            return (result, response) =>
            {
                if (response == null)
                {
                    callback(result, null);
                    return;
                }
                var rows = response.rankingInfos.Where(r => playerIds != null && playerIds.Contains(r.playerId)).ToList();
                callback(result, new NZSocialRankingResponse { totalPlayerCount = rows.Count, seasonSeq = response.seasonSeq, rankingInfos = rows });
            };
        }

        [ResponseId("")]
        public static void LoadSocialRankings(string leaderboardId, List<string> playerIds, Action<NZResult, NZSocialRankingResponse> callback) =>
            NZLeaderboard.LoadRankings(leaderboardId, 1, int.MaxValue, Social(playerIds, callback));

        [ResponseId("")]
        public static void LoadSocialLastSeasonRankings(string leaderboardId, List<string> playerIds, Action<NZResult, NZSocialRankingResponse> callback) =>
            NZLeaderboard.LoadLastSeasonRankings(leaderboardId, 1, int.MaxValue, Social(playerIds, callback));
    }

    /// <summary>
    /// Kakao in-game targeting state: the web-view button, the plus-friend views and the new badge
    /// that showing the web view clears.
    /// </summary>
    public sealed class NZKakaoIngameService
    {
        private static bool buttonShown;
        private static bool newBadge = true;
        private static long lastModifiedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static int plusFriendViews { get; private set; }

        [ResponseId("ingameStatus")]
        public static void RequestIngameStatus(Action<NZResult, Dictionary<string, object>> callback)
        {
            callback(new NZResult(NZResult.NZResultCode.Success), new Dictionary<string, object> {
                { "with_game", new Dictionary<string, object> { { "is_show_new_badge", newBadge }, { "last_modified_at", lastModifiedAt }, { "home_url", "http://127.0.0.1/ingame/home" } } },
                { "new_agreement_talk_version", "1.1" },
                { "enable_plus_friend_page", true } });
        }

        [ResponseId("result")]
        public static void ShowIngameWebViewButton(Action<NZResult, int> callback)
        {
            buttonShown = true;
            callback(new NZResult(NZResult.NZResultCode.Success), 1);
        }

        [ResponseId("result")]
        public static void HideIngameWebViewButton(Action<NZResult, int> callback)
        {
            buttonShown = false;
            callback(new NZResult(NZResult.NZResultCode.Success), 0);
        }

        [ResponseId("result")]
        public static void ShowPlusFriendView(Action<NZResult, int> callback)
        {
            plusFriendViews++;
            callback(new NZResult(NZResult.NZResultCode.Success), plusFriendViews);
        }

        /// <summary>Opens only while the button is shown; opening it clears the new badge.</summary>
        [ResponseId("result")]
        public static void ShowIngameWebView(Action<NZResult, int> callback)
        {
            if (!buttonShown)
            {
                callback(new NZResult(NZResult.NZResultCode.NotFound, "the web view button is hidden"), 0);
                return;
            }
            newBadge = false;
            callback(new NZResult(NZResult.NZResultCode.Success), 1);
        }

        [ResponseId("result")]
        public static void IsEnableNewBadge(Action<NZResult, bool> callback)
        {
            callback(new NZResult(NZResult.NZResultCode.Success), newBadge);
        }
    }
}
