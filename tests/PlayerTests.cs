/*
 * Exercises player data, leaderboards, device values, push options and the review-server lookup
 * through the public SDK calls, each answered by the local PlatformServer through Sdk.Wait, which
 * pumps the update loop until the callback fires. Tests that need a particular player sign in with
 * SignInAs, whose user name becomes the player's provider id. Every test shares one SDK and one
 * server, so tests that change the language or the market set them back before ending.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalraLin.Internal;
using GalraLin.SDK;
using Xunit;

namespace GalraLin.Tests
{
    /// <summary>Player, leaderboard, system, push and review jobs against the stand-in.</summary>
    public class PlayerTests
    {
        /// <summary>
        /// Authorizes with a provider account for the given user name and asserts a 200 answer; the
        /// name serves as the provider id, so LoadPlayersWithIdpIds can later find this player
        /// under it.
        /// </summary>
        static void SignInAs(string facebookUser) =>
            Assert.Equal(200, Sdk.Wait(cb => NZAuth.Authorize(NZAccount.CreateFacebookAccount(facebookUser, "token"), cb)).code);

        [Fact]
        public void CustomPropertiesAreSavedAndReadBack()
        {
            // A Guid in the name gives a player with no properties left from other tests against
            // the same server.
            SignInAs("props-" + Guid.NewGuid());
            var player = NZLocalPlayer.currentPlayer;
            Assert.Equal(200, Sdk.Wait(cb => player.SaveCustomProperty("class", "mage", cb)).code);
            // The batch save overwrites class from mage to rogue and adds guild, so the reads
            // below expect rogue, not mage.
            Assert.Equal(200, Sdk.Wait(cb => player.SaveCustomProperties(new Dictionary<string, string> { { "class", "rogue" }, { "guild", "north" } }, cb)).code);
            Assert.Equal("rogue", NZLocalPlayer.currentPlayer.GetCustomProperty("class"));
            Assert.Equal("north", NZLocalPlayer.currentPlayer.GetCustomProperty("guild"));

            // Starting the application again reloads state, and guild must still read north after
            // the restart.
            Assert.Equal(200, Sdk.Wait<bool>(NZApplication.Start).result.code);
            Assert.Equal("north", NZLocalPlayer.currentPlayer.GetCustomProperty("guild"));
        }

        [Fact]
        public void PlayerCallsCheckArgumentsAndSignIn()
        {
            // The argument checks run while signed in, so the 4000 answers come from the checks
            // and not from a missing sign-in.
            Sdk.SignIn();
            var player = NZLocalPlayer.currentPlayer;
            // An empty key and a null value are each refused with 4000.
            Assert.Equal(4000, Sdk.Wait(cb => player.SaveCustomProperty("", "v", cb)).code);
            Assert.Equal(4000, Sdk.Wait(cb => player.SaveCustomProperty("k", null, cb)).code);
            // An empty id list and a null idp list also answer 4000.
            Assert.Equal(4000, Sdk.Wait<List<NZPlayer>>(cb => NZPlayer.LoadPlayers(new List<string>(), cb)).result.code);
            Assert.Equal(4000, Sdk.Wait<Dictionary<string, NZPlayer>>(cb => NZPlayer.LoadPlayersWithIdpIds(null, cb)).result.code);
            Assert.Equal(4000, Sdk.Wait(cb => NZLeaderboard.ReportScore("", 1, cb)).code);
            Assert.Equal(4000, Sdk.Wait<NZLeaderboard.NZRankingResponse>(cb => NZLeaderboard.LoadRankings(null, 1, 2, cb)).result.code);
            // Once signed out, the same calls with valid arguments answer 3002 instead.
            Sdk.SignOut();
            Assert.Equal(3002, Sdk.Wait(cb => player.SaveCustomProperty("k", "v", cb)).code);
            Assert.Equal(3002, Sdk.Wait(cb => NZLeaderboard.ReportScore("board", 1, cb)).code);
            Assert.Equal(3002, Sdk.Wait(cb => NZSystem.UpdateLanguageCode("en", cb)).code);
            // A list-returning call hands back a null list alongside the 3002 result.
            var (result, players) = Sdk.Wait<List<NZPlayer>>(cb => NZPlayer.LoadPlayers(new List<string> { "o1" }, cb));
            Assert.Equal(3002, result.code);
            Assert.Null(players);
        }

        [Fact]
        public void LoadPlayersByIdAndByIdpId()
        {
            // friend-3 becomes the signed-in player's provider id, while o1 and friend-1 are
            // expected to exist on the server already.
            SignInAs("friend-3");
            var me = NZLocalPlayer.currentPlayer.playerId;
            // nobody matches no player and is dropped, so two players come back.
            var (result, players) = Sdk.Wait<List<NZPlayer>>(cb => NZPlayer.LoadPlayers(new List<string> { "o1", me, "nobody" }, cb));
            Assert.Equal(200, result.code);
            // Ordering by x != "o1" puts o1 first (false sorts before true) and me second, so the
            // check does not depend on the order the server returns.
            Assert.Equal(new[] { "o1", me }, players.Select(p => p.playerId).OrderBy(x => x != "o1"));

            var (idpResult, byIdp) = Sdk.Wait<Dictionary<string, NZPlayer>>(cb => NZPlayer.LoadPlayersWithIdpIds(new List<string> { "friend-1", "friend-3", "stranger" }, cb));
            Assert.Equal(200, idpResult.code);
            Assert.Equal("o1", byIdp["friend-1"].playerId);
            Assert.Equal(me, byIdp["friend-3"].playerId);
            // stranger has no player, so the map holds only the two known keys and no null entry.
            Assert.Equal(2, byIdp.Count);
        }

        [Fact]
        public void LeaderboardRanksBothSeasons()
        {
            // A fresh board name keeps entries from other tests out, so the counts below are
            // exactly this test's two players.
            string board = "lb-" + Guid.NewGuid();
            SignInAs("ranker-a");
            var a = NZLocalPlayer.currentPlayer.playerId;
            Assert.Equal(200, Sdk.Wait(cb => NZLeaderboard.ReportScore(board, 100, cb)).code);
            SignInAs("ranker-b");
            var b = NZLocalPlayer.currentPlayer.playerId;
            Assert.Equal(200, Sdk.Wait(cb => NZLeaderboard.ReportScore(board, 250, cb)).code);
            // The ranking properties are saved for ranker-b, the player signed in last, and show
            // up in b's own ranking below.
            Assert.Equal(200, Sdk.Wait(cb => NZLeaderboard.SaveRankingProperty("title", "champion", cb)).code);
            Assert.Equal(200, Sdk.Wait(cb => NZLeaderboard.SaveRankingProperties(new Dictionary<string, object> { { "emblem", "star" } }, cb)).code);

            var (mine, my) = Sdk.Wait<NZLeaderboard.NZMyRankingResponse>(cb => NZLeaderboard.LoadMyRanking(board, cb));
            Assert.Equal(200, mine.code);
            // b's 250 beats a's 100, so b is rank 1 of 2 players.
            Assert.Equal((1, 250L, 2), (my.rankingInfo.rank, my.rankingInfo.score, my.totalPlayerCount));
            Assert.Equal("champion", my.rankingInfo.rankingProperties["title"]);
            Assert.Equal("star", my.rankingInfo.rankingProperties["emblem"]);
            Assert.True(my.rankingInfo.isLocalPlayer);

            var (all, rankings) = Sdk.Wait<NZLeaderboard.NZRankingResponse>(cb => NZLeaderboard.LoadRankings(board, 1, 10, cb));
            Assert.Equal(200, all.code);
            Assert.Equal(new[] { b, a }, rankings.rankingInfos.Select(r => r.playerId));
            Assert.Equal(new[] { 1, 2 }, rankings.rankingInfos.Select(r => r.rank));
            // With a count of 1, only the top entry, b, is returned.
            Assert.Equal(b, Sdk.Wait<NZLeaderboard.NZRankingResponse>(cb => NZLeaderboard.LoadRankings(board, 1, 1, cb)).value.rankingInfos.Single().playerId);

            // Ending the season moves the scores into last season; b then reports 10 as the first
            // score of the new season.
            Sdk.Server.EndSeason();
            Assert.Equal(200, Sdk.Wait(cb => NZLeaderboard.ReportScore(board, 10, cb)).code);
            var (lastMine, last) = Sdk.Wait<NZLeaderboard.NZMyRankingResponse>(cb => NZLeaderboard.LoadMyLastSeasonRanking(board, cb));
            Assert.Equal(200, lastMine.code);
            // Last season still shows b at rank 1 with 250, and its sequence equals the seasonSeq
            // read before the season ended.
            Assert.Equal((1, 250L, my.seasonSeq), (last.rankingInfo.rank, last.rankingInfo.score, last.seasonSeq));
            // Starting at rank 2 of last season leaves only a, though up to five entries were
            // asked for.
            var lastAll = Sdk.Wait<NZLeaderboard.NZRankingResponse>(cb => NZLeaderboard.LoadLastSeasonRankings(board, 2, 5, cb)).value;
            Assert.Equal(a, lastAll.rankingInfos.Single().playerId);
            // Only b has reported in the new season, so the current total is 1.
            Assert.Equal(1, Sdk.Wait<NZLeaderboard.NZMyRankingResponse>(cb => NZLeaderboard.LoadMyRanking(board, cb)).value.totalPlayerCount);
        }

        [Fact]
        public void SystemValuesAndLanguageUpdate()
        {
            // The device values are checked against expected fixed values; deviceModel mirrors the
            // operating system's version string.
            Assert.False(string.IsNullOrEmpty(NZSystem.deviceId));
            Assert.Equal("zz", NZSystem.countryCode);
            Assert.Equal("wifi", NZSystem.networkType);
            Assert.True(NZSystem.isNetworkConnected);
            Assert.Equal(Environment.OSVersion.VersionString, NZSystem.deviceModel);

            SignInAs("polyglot");
            // The finally block sets the language back to en, so later tests and the assertion
            // after it read English messages.
            try
            {
                // Updating the language changes the SDK-wide code, the local player's code and
                // NZResult messages, which switch to Korean text.
                Assert.Equal(200, Sdk.Wait(cb => NZSystem.UpdateLanguageCode("ko", cb)).code);
                Assert.Equal("ko", NZSystem.languageCode);
                Assert.Equal("ko", NZLocalPlayer.currentPlayer.languageCode);
                Assert.Equal("네트워크 오류(1001)입니다.", new NZResult(1001).message);
                var me = NZLocalPlayer.currentPlayer.playerId;
                // Loading the player from the server checks that the new code was stored there and
                // not only locally.
                Assert.Equal("ko", Sdk.Wait<List<NZPlayer>>(cb => NZPlayer.LoadPlayers(new List<string> { me }, cb)).value[0].languageCode);
            }
            finally
            {
                Assert.Equal(200, Sdk.Wait(cb => NZSystem.UpdateLanguageCode("en", cb)).code);
            }
            // After the reset, the same result code gives its English message again.
            Assert.Equal("Network error(1001) has occurred.", new NZResult(1001).message);
        }

        [Fact]
        public void PushOptionsAreKeptPerOption()
        {
            // Push flags are kept per option name: night is turned on and then off, and an option
            // never set reads false.
            Assert.Equal(200, Sdk.Wait(cb => NZPush.EnablePush("night", true, cb)).code);
            Assert.True(Sdk.Wait<bool>(cb => NZPush.IsEnablePush("night", cb)).value);
            // No callback is passed; the Wait on the next line pumps the loop, and its false
            // answer expects this disable to have been applied first.
            NZPush.EnablePush("night", false, null);
            Assert.False(Sdk.Wait<bool>(cb => NZPush.IsEnablePush("night", cb)).value);
            Assert.False(Sdk.Wait<bool>(cb => NZPush.IsEnablePush("never-set", cb)).value);
        }

        [Fact]
        public void ReviewServerAddressFollowsMarketAndVersion()
        {
            // Start fetches the infodesk whose appOption the review address is read from.
            Assert.Equal(200, Sdk.Wait<bool>(NZApplication.Start).result.code);
            // option is the live appOption, so writes to it change what reviewServerAddress
            // returns at once.
            var option = NZInfodesk.currentInfodesk.appOption;
            Assert.Equal(Sdk.Server.Infodesk["appOption"]["reviewServerAddr"].ToString(), NZReview.reviewServerAddress);

            // With market GooglePlay, the market-specific key overrides the general
            // reviewServerAddr.
            option["reviewServerAddr_googlePlay"] = "ws://127.0.0.1:1/review-gp";
            Assert.Equal("ws://127.0.0.1:1/review-gp", NZReview.reviewServerAddress);
            // Setting a review app version for this market makes the address read null while the
            // app is configured as 1.0.0.
            option["reviewAppVer_googlePlay"] = "2.0.0";
            Assert.Null(NZReview.reviewServerAddress);

            // AppStore has no market-specific keys set here, so the general address applies again.
            NZApplication.SetConfiguration(new Dictionary<string, object> { { "market", "AppStore" } });
            Assert.Equal(Sdk.Server.Infodesk["appOption"]["reviewServerAddr"].ToString(), NZReview.reviewServerAddress);
            // OneStore makes the address read null.
            NZApplication.SetConfiguration(new Dictionary<string, object> { { "market", "OneStore" } });
            Assert.Null(NZReview.reviewServerAddress);
            // The market goes back to GooglePlay, the value Sdk.Start configures, for later tests.
            NZApplication.SetConfiguration(new Dictionary<string, object> { { "market", "GooglePlay" } });
        }
    }
}
