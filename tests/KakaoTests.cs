/*
 * Checks the NZKakaoGameAPI profile and friend calls against the test server, with each callback
 * turned into a (result, value) pair by Sdk.Wait. The constructor sets the static
 * NZKakaoRequest.accessToken before every test, because xUnit builds a new instance per test.
 * RejectedTokenCodeReachesTheCallback overwrites the token, and the next test's constructor sets
 * it again.
 */
using System.Collections.Generic;
using GalraLin.SDK;
using GalraLin.SDK.Kakao;
using Xunit;

namespace GalraLin.Tests
{
    /// <summary>The Kakao game API calls, against the stand-in's copy of that API.</summary>
    public class KakaoTests
    {
        public KakaoTests()
        {
            // The host's way: the token its own Kakao sign-in gave.
            NZKakaoRequest.accessToken = "kakao-token-1";
        }

        [Fact]
        public void RequestMeKeepsTheProfile()
        {
            // RequestMe also stores the profile it returns in the static
            // NZKakaoUserProfile.userProfile, which the Same assertion checks by reference.
            var (result, profile) = Sdk.Wait<NZKakaoUserProfile>(NZKakaoGameAPI.RequestMe);
            Assert.Equal(200, result.code);
            Assert.Equal((1001L, "Haneul", 5001L, 30), (profile.id, profile.nickname, profile.serviceUserId, profile.remainingInviteCount));
            Assert.Equal(new Dictionary<string, string> { ["title"] = "Archer", ["guild"] = "North Wind", ["level"] = "12" }, profile.properties);
            Assert.Same(profile, NZKakaoUserProfile.userProfile);
        }

        [Fact]
        public void RequestTalkProfile()
        {
            var (result, talk) = Sdk.Wait<NZKakaoTalkProfile>(NZKakaoGameAPI.RequestTalkProfile);
            Assert.Equal(200, result.code);
            Assert.Equal(("Haneul", "KR"), (talk.nickname, talk.countryISO));
            Assert.EndsWith("/p/1001.png", talk.profileImageUrl);
            Assert.EndsWith("/t/1001.png", talk.thumbnailUrl);
        }

        [Fact]
        public void RequestInvitableFriendsPages()
        {
            // Friends come in pages: (0, 2) gives f-1 and f-2 out of a totalCount of 3, and (2, 2)
            // starts at f-3.
            var (result, page) = Sdk.Wait<NZKakaoFriendsResponse>(cb => NZKakaoGameAPI.RequestInvitableFriends(0, 2, cb));
            Assert.Equal(200, result.code);
            Assert.Equal(3, page.totalCount);
            Assert.Equal(new[] { "f-1", "f-2" }, System.Linq.Enumerable.Select(page.friendInfos, f => f.uuid));
            Assert.False(page.friendInfos[0].isAppRegistered);
            Assert.Equal(("Friend 1", 6001L, 7001L), (page.friendInfos[0].profileNickname, page.friendInfos[0].serviceUserId, page.friendInfos[0].id));
            Assert.Equal("f-3", Sdk.Wait<NZKakaoFriendsResponse>(cb => NZKakaoGameAPI.RequestInvitableFriends(2, 2, cb)).value.friendInfos[0].uuid);
        }

        [Fact]
        public void RequestRegisteredFriends()
        {
            var (result, page) = Sdk.Wait<NZKakaoFriendsResponse>(cb => NZKakaoGameAPI.RequestRegisteredFriends(0, 10, cb));
            Assert.Equal(200, result.code);
            Assert.Equal(2, page.totalCount);
            // The registered list holds only friends flagged isAppRegistered.
            Assert.All(page.friendInfos, f => Assert.True(f.isAppRegistered));
        }

        [Fact]
        public void RejectedTokenCodeReachesTheCallback()
        {
            // The server's 401 for this token reaches the callback as the result code, with a null
            // profile.
            NZKakaoRequest.accessToken = "expired";
            var (result, profile) = Sdk.Wait<NZKakaoUserProfile>(NZKakaoGameAPI.RequestMe);
            Assert.Equal(401, result.code);
            Assert.Null(profile);
        }
    }
}
