/*
 * Tests the engine-facing leaderboard, social leaderboard, support, terms and in-game service
 * calls, and compares their results with the platform SDK's state through the Platform namespace
 * alias. Most calls come in two forms: a blocking one that returns an NZResult, and a callback
 * one. The blocking form is run by OnWorker on a pool thread while the test thread pumps. The
 * callback form goes through Callback, which pumps until a result has been stored. The aliases at
 * the top pick the platform's auth, account, player and result types, because same-named types
 * exist in both layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Valrinor.SDK;
using Valrinor.SDK.Internal;
using Valrinor.SDK.Kakao.Ingame;
using Xunit;
using NZAuth = GalraLin.SDK.NZAuth;
using NZAccount = GalraLin.SDK.NZAccount;
using NZLocalPlayer = GalraLin.SDK.NZLocalPlayer;
using NZResult = GalraLin.SDK.NZResult;
using Platform = GalraLin.SDK;

namespace GalraLin.Tests
{
    /// <summary>The engine-facing API (ValrinorSDK) and its Kakao in-game add-on (ValrinorSDKKakaoIngame), through InterfaceBroker.</summary>
    public class EngineApiTests
    {
        /// <summary>A blocking form, run on a worker while the test pumps the main thread.</summary>
        static T OnWorker<T>(Func<T> blocking)
        {
            // The blocking form throws on the main thread, as BrokerErrorPaths shows, so it runs
            // on the pool while Sdk.Pump keeps the calling thread busy until the task completes;
            // Result then returns without waiting and rethrows any failure wrapped in an
            // AggregateException.
            var task = Task.Run(blocking);
            Sdk.Pump(() => task.IsCompleted);
            return task.Result;
        }

        static T Callback<T>(Action<Action<T>> call) where T : class
        {
            // Null means no answer yet, which is why T must be a class; a callback that delivers
            // null never satisfies the wait condition.
            T result = null;
            call(r => result = r);
            Sdk.Pump(() => result != null);
            return result;
        }

        /// <summary>
        /// Fixed user names let one test sign in as several players in turn, and each sign-in
        /// replaces NZLocalPlayer.currentPlayer, which the callers read right after.
        /// </summary>
        static void SignInAs(string steamUser) =>
            Assert.Equal(200, Sdk.Wait(cb => NZAuth.Authorize(NZAccount.CreateSteamAccount(steamUser, "ticket"), cb)).code);

        [Fact]
        public void LeaderboardThroughThePlatformLayer()
        {
            // A GUID in the board name keeps scores from other runs and tests off this board.
            string board = "engine-" + Guid.NewGuid();
            SignInAs("engine-a");
            var a = NZLocalPlayer.currentPlayer.playerId;
            // Player a reports 70 with the blocking form and player b then reports 90 with the
            // callback form, so both forms write to the same board.
            Assert.Equal(200, OnWorker(() => NZLeaderboard.ReportScore(board, 70)).code);
            SignInAs("engine-b");
            var b = NZLocalPlayer.currentPlayer.playerId;
            Assert.Equal(200, Callback<NZResult>(cb => NZLeaderboard.ReportScore(board, 90, cb)).code);
            // Both property calls save for the signed-in player b, and the values come back in
            // rankingProperties on b's ranking.
            Assert.Equal(200, OnWorker(() => NZLeaderboard.SaveRankingProperty("title", "ace")).code);
            Assert.Equal(200, Callback<NZResult>(cb => NZLeaderboard.SaveRankingProperties(new Dictionary<string, object> { { "crest", "wolf" } }, cb)).code);

            var mine = OnWorker(() => NZLeaderboard.LoadMyRanking(board));
            Assert.Equal(200, mine.code);
            // Because 90 beats 70, b ranks 1 of 2 players, and isLocalPlayer marks b as the
            // signed-in player.
            Assert.Equal((1, 90L, 2, b), (mine.content.rankingInfo.rank, mine.content.rankingInfo.score, mine.content.totalPlayerCount, mine.content.rankingInfo.playerId));
            Assert.Equal("ace", mine.content.rankingInfo.rankingProperties["title"]);
            Assert.True(mine.content.rankingInfo.isLocalPlayer);

            // LoadRankings lists b before a, flags only b as local, and reports the same seasonSeq
            // as LoadMyRanking.
            var all = Callback<NZResult<NZLeaderboard.NZRankingResponse>>(cb => NZLeaderboard.LoadRankings(board, 1, 10, cb));
            Assert.Equal(new[] { b, a }, all.content.rankingInfos.Select(r => r.playerId));
            Assert.Equal(new[] { true, false }, all.content.rankingInfos.Select(r => r.isLocalPlayer));
            Assert.Equal(mine.content.seasonSeq, all.content.seasonSeq);

            // After EndSeason, the last-season calls return what was current: b's 90 under the
            // season's old seasonSeq, and a second of 2.
            Sdk.Server.EndSeason();
            var last = Callback<NZResult<NZLeaderboard.NZMyRankingResponse>>(cb => NZLeaderboard.LoadMyLastSeasonRanking(board, cb));
            Assert.Equal((200, 90L, mine.content.seasonSeq), (last.code, last.content.rankingInfo.score, last.content.seasonSeq));
            var lastAll = OnWorker(() => NZLeaderboard.LoadLastSeasonRankings(board, 1, 10));
            Assert.Equal(2, lastAll.content.totalPlayerCount);
            Assert.Equal(a, lastAll.content.rankingInfos[1].playerId);
        }

        [Fact]
        public void ReviewServerAddressComesFromThePlatform()
        {
            // Once the platform application has started, the engine-side address property must
            // equal the platform's and must not be null.
            Assert.Equal(200, Sdk.Wait<bool>(Platform.NZApplication.Start).result.code);
            Assert.Equal(Platform.NZReview.reviewServerAddress, NZReview.reviewServerAddress);
            Assert.NotNull(NZReview.reviewServerAddress);
        }

        [Fact]
        public void SocialLeaderboardKeepsTheGivenPlayers()
        {
            // Three players report 10, 20 and 30 on a new board, and the social calls then rank
            // only the player ids they are given.
            string board = "social-" + Guid.NewGuid();
            var players = new List<string>();
            foreach (var (user, score) in new[] { ("social-a", 10L), ("social-b", 20L), ("social-c", 30L) })
            {
                SignInAs(user);
                players.Add(NZLocalPlayer.currentPlayer.playerId);
                Assert.Equal(200, OnWorker(() => NZLeaderboard.ReportScore(board, score)).code);
            }
            var friends = new List<string> { players[0], players[2] };
            var current = OnWorker(() => NZSocialLeaderboard.LoadSocialRankings(board, friends));
            Assert.Equal(200, current.code);
            // Of the given players a and c, c's 30 ranks first, and totalPlayerCount counts only
            // the 2 given players, not all 3 on the board.
            Assert.Equal((2, players[2], 1), (current.content.totalPlayerCount, current.content.rankingInfos[0].playerId, current.content.rankingInfos[0].rank));
            Assert.Equal(players[0], current.content.rankingInfos[1].playerId);

            Sdk.Server.EndSeason();
            // Last-season rankings can be asked for any subset of players; here b alone comes back
            // with 20.
            var last = Callback<NZResult<NZLeaderboard.NZRankingResponse>>(cb => NZSocialLeaderboard.LoadSocialLastSeasonRankings(board, new List<string> { players[1] }, cb));
            Assert.Equal(20L, last.content.rankingInfos.Single().score);
            // After the season ends, the current social ranking of the same players is empty.
            Assert.Empty(OnWorker(() => NZSocialLeaderboard.LoadSocialRankings(board, friends)).content.rankingInfos);
        }

        [Fact]
        public void SupportViewsAnswerTheirDeepLinks()
        {
            // Each support view answers with the deep link it opened: the notice id is
            // percent-encoded, so "n 1" becomes n%201, and the notice form without an id drops the
            // last path part.
            Assert.Equal("valrinor://support/cs", Callback<NZResult<string>>(NZSupport.ShowCSView).content);
            Assert.Equal("valrinor://support/notice/n%201", Callback<NZResult<string>>(cb => NZSupport.ShowNoticeView("n 1", cb)).content);
            Assert.Equal("valrinor://support/notice", Callback<NZResult<string>>(NZSupport.ShowNoticeView).content);
            Assert.Equal("valrinor://support/event/spring", Callback<NZResult<string>>(cb => NZSupport.ShowEventView("spring", cb)).content);
            // An empty event id is rejected with code 4000 and no link.
            var rejected = Callback<NZResult<string>>(cb => NZSupport.ShowEventView("", cb));
            Assert.Equal((4000, null), (rejected.code, rejected.content));

            // The calls without a callback are checked through the platform's shownViews list,
            // whose last four entries must match them in call order.
            NZSupport.ShowCSView();
            NZSupport.ShowEventView("summer");
            NZSupport.ShowNoticeView("n2");
#pragma warning disable CS0618
            // This form is marked obsolete, so warning CS0618 is silenced around this one call
            // only.
            NZSupport.ShowNoticeView();
#pragma warning restore CS0618
            Assert.Equal(new[] { "valrinor://support/cs", "valrinor://support/event/summer", "valrinor://support/notice/n2", "valrinor://support/notice" },
                Platform.NZSupport.shownViews.Skip(Platform.NZSupport.shownViews.Count - 4));
        }

        [Fact]
        public void TermsVersionAndAgreement()
        {
            Sdk.SignIn();
            Assert.Equal("1.0", NZTerms.termsVersion);
            // Clearing the stored agreed version under this PlayerPrefs key makes hasNewTerms
            // true, so the property reads that key.
            GalraLin.Common.PlayerPrefs.SetString("VALRINOR_TERMS_AGREED_VERSION", null);
            Assert.True(NZTerms.hasNewTerms);

            // An agreement without the privacy code is rejected with 4000 and leaves hasNewTerms
            // true; one with both the service and privacy codes succeeds and clears it.
            var missing = new Dictionary<string, bool> { { NZTerms.TermsCodeService, true }, { NZTerms.TermsCodePushNight, true } };
            Assert.Equal(4000, OnWorker(() => NZTerms.SaveAgreement("1.0", missing)).code);
            Assert.True(NZTerms.hasNewTerms);
            var agreed = new Dictionary<string, bool> { { NZTerms.TermsCodeService, true }, { NZTerms.TermsCodePrivacy, true } };
            Assert.Equal(200, Callback<NZResult>(cb => NZTerms.SaveAgreement("1.0", agreed, cb)).code);
            Assert.False(NZTerms.hasNewTerms);

            // Showing the privacy terms view records the platform's code for it, E002, as the last
            // entry of shownTermsViews.
            NZTerms.ShowTermsView(NZTerms.TermsCodePrivacy);
            Assert.Equal("E002", Platform.NZTerms.shownTermsViews.Last());
        }

        [Fact]
        public void KakaoIngameServiceInBothCallbackForms()
        {
            // The status carries a nested withGame object; the asserts pin its version, push flag,
            // home URL and a positive lastModifiedAt.
            var status = Callback<NZResult<NZKakaoIngameStatus>>(NZKakaoIngameService.RequestIngameStatus);
            Assert.Equal(200, status.code);
            Assert.Equal(("1.1", true), (status.content.newAgreementTalkVersion, status.content.enablePushFriendPage));
            Assert.Equal("http://127.0.0.1/ingame/home", status.content.withGame.homeUrl);
            Assert.True(status.content.withGame.lastModifiedAt > 0);

            (NZResult result, int value) Pair(Action<Action<NZResult, int>> call) => Sdk.Wait<int>(cb => call((r, v) => cb(r, v)));
            // State carries across calls in order: before the button is shown, hiding returns 0
            // and opening the web view gives 404; once ShowIngameWebViewButton returns 1, the view
            // opens with 200 and 1, and the new badge turns from true to false in both
            // IsEnableNewBadge and the status.
            Assert.Equal(0, Pair(NZKakaoIngameService.HideIngameWebViewButton).value);
            Assert.Equal(404, Pair(NZKakaoIngameService.ShowIngameWebView).result.code);
            Assert.True(Sdk.Wait<bool>(cb => NZKakaoIngameService.IsEnableNewBadge((r, v) => cb(r, v))).value);
            Assert.Equal(1, Callback<NZResult<int>>(NZKakaoIngameService.ShowIngameWebViewButton).content);
            Assert.Equal((200, 1), (Callback<NZResult<int>>(NZKakaoIngameService.ShowIngameWebView).code, Pair(NZKakaoIngameService.ShowIngameWebView).value));
            Assert.False(Callback<NZResult<bool>>(NZKakaoIngameService.IsEnableNewBadge).content);
            Assert.False(Sdk.Wait<NZKakaoIngameStatus>(cb => NZKakaoIngameService.RequestIngameStatus((r, s) => cb(r, s))).value.withGame.isShowNewBadge);

            // Each ShowPlusFriendView adds one to a running count, so the second form returns one
            // more than the first.
            int views = Callback<NZResult<int>>(NZKakaoIngameService.ShowPlusFriendView).content;
            Assert.Equal(views + 1, Pair(NZKakaoIngameService.ShowPlusFriendView).value);
        }

        [Fact]
        public void BrokerErrorPaths()
        {
            // After an Update notice is raised on this thread, the blocking ReportScore called
            // here throws an InvalidOperationException whose message names the main thread.
            GalraLin.Internal.NZLifecycleListener.Notify(GalraLin.Internal.NZLifecycleEvent.Update);
            var thrown = Assert.Throws<InvalidOperationException>(() => NZLeaderboard.ReportScore("board", 1));
            Assert.Contains("main thread", thrown.Message);

            // An unsupported broker URI answers 404 with a "Not supported" description, and the
            // parser passed to Request still runs on that answer, turning 404 into "404 parsed".
            var unknown = OnWorker(() => InterfaceBroker.Request<string>("Valrinor://Achievement.unlock", null, (code, description, content) => code + " parsed").Acquire());
            Assert.Equal((404, "404 parsed"), (unknown.code, unknown.content));
            Assert.Contains("Not supported", unknown.description);
            Assert.Equal(404, OnWorker(() => InterfaceBroker.Request("Valrinor://Leaderboard.loadFriends", null).Acquire()).code);

            // When signed out, the blocking form returns code 3002 with non-null content whose
            // rankingInfos list is empty.
            Sdk.SignOut();
            var signedOut = OnWorker(() => NZLeaderboard.LoadRankings("board", 1, 10));
            Assert.Equal(3002, signedOut.code);
            Assert.Empty(signedOut.content.rankingInfos);
            Assert.Equal(3002, Callback<NZResult<NZLeaderboard.NZMyRankingResponse>>(cb => NZLeaderboard.LoadMyRanking("board", cb)).code);
        }
    }
}
