/*
 * Covers starting the app, every way of signing in and out, and the session's pause, resume,
 * heartbeat and reconnect, all against the local PlatformServer. Tests check both the SDK's state
 * and what it saved to PlayerPrefs, read through Saved. Each test signs in or out first to reach a
 * known state, and tests that point configuration or server settings elsewhere put them back in
 * finally so later tests see the values Sdk.Start set.
 */
using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.Internal;
using GalraLin.SDK;
using Xunit;

namespace GalraLin.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Reads a saved value by its key plus a suffix matching the global zone and alpha server
        /// type from Sdk.Start; null when nothing is stored.
        /// </summary>
        static string Saved(string name) => PlayerPrefs.GetString(name + "_global_ALPHA_app1", null);

        [Fact]
        public void StartSignedOutThenAutoSignInWithSavedAccount()
        {
            Sdk.SignOut();
            // Signed out, Start still succeeds but reports not authorized, and the infodesk is
            // loaded either way.
            var (result, authorized) = Sdk.Wait<bool>(NZApplication.Start);
            Assert.Equal(200, result.code);
            Assert.False(authorized);
            Assert.Equal("1.0", NZInfodesk.currentInfodesk.appOption.agreementVersion);

            Sdk.SignIn();
            var playerId = NZLocalPlayer.currentPlayer.playerId;
            (result, authorized) = Sdk.Wait<bool>(NZApplication.Start);
            Assert.Equal(200, result.code);
            // The account saved by SignIn lets the second Start sign in automatically as the same
            // player.
            Assert.True(authorized);
            Assert.Equal(playerId, NZLocalPlayer.currentPlayer.playerId);
        }

        [Fact]
        public void SetConfigurationPointsTheServicesElsewhere()
        {
            Sdk.SignOut();
            // The current URL is kept so finally can restore it.
            var infodeskUrl = (string)NZApplication.configuration["infodeskUrl"];
            // Nothing listens on loopback port 1, so Start answers Failure.
            NZApplication.SetConfiguration(new Dictionary<string, object> { { "infodeskUrl", "http://127.0.0.1:1/v2/app" } });
            try
            {
                var (result, _) = Sdk.Wait<bool>(NZApplication.Start);
                Assert.Equal(NZResult.NZResultCode.Failure, result.code);
            }
            finally
            {
                NZApplication.SetConfiguration(new Dictionary<string, object> { { "infodeskUrl", infodeskUrl } });
            }
            // With the URL restored, Start succeeds again.
            Assert.Equal(200, Sdk.Wait<bool>(NZApplication.Start).result.code);
        }

        [Fact]
        public void StartWithAnEmptyMarketAnswersInvalidParameter()
        {
            Sdk.SignOut();
            // An empty market makes Start answer InvalidParameter; finally puts GooglePlay back.
            NZApplication.SetConfiguration(new Dictionary<string, object> { { "market", "" } });
            try
            {
                Assert.Equal(NZResult.NZResultCode.InvalidParameter, Sdk.Wait<bool>(NZApplication.Start).result.code);
            }
            finally
            {
                NZApplication.SetConfiguration(new Dictionary<string, object> { { "market", "GooglePlay" } });
            }
        }

        [Fact]
        public void ResumeAnswersWhenTheSessionServerIsDown()
        {
            Sdk.SignIn();
            // Pause closes the session, so Resume has to reconnect to the sessionUrl set next,
            // where nothing listens.
            NZApplication.Pause();
            NZApplication.SetConfiguration(new Dictionary<string, object> { { "sessionUrl", "ws://127.0.0.1:1/session" } });
            try
            {
                Assert.Equal(NZResult.NZResultCode.NetworkFailure, Sdk.Wait(NZApplication.Resume).code);
            }
            finally
            {
                NZApplication.SetConfiguration(new Dictionary<string, object> { { "sessionUrl", Sdk.Server.SessionUrl } });
            }
            // With the URL restored, Resume connects and answers 200.
            Assert.Equal(200, Sdk.Wait(NZApplication.Resume).code);
        }

        [Fact]
        public void PauseClosesTheSessionAndResumeReconnects()
        {
            Sdk.SignIn();
            NZApplication.Pause();
            // Pause closes the session connection, and Resume reopens it without losing the
            // sign-in.
            Assert.False(NZCore.instance.sessionConnection.IsOpened());
            Assert.Equal(200, Sdk.Wait(NZApplication.Resume).code);
            Assert.True(NZCore.instance.sessionConnection.IsOpened());
            Assert.True(NZAuth.isAuthorized);
        }

        [Fact]
        public void LoginWithDeviceGivesPlayerTokenAndInfodesk()
        {
            Sdk.SignOut();
            var result = Sdk.Wait(cb => NZAuth.Login("device", cb));
            Assert.Equal(200, result.code);
            Assert.True(NZAuth.isAuthorized);
            // Player ids begin with p and access tokens with zat-, as the server issues them.
            Assert.StartsWith("p", NZLocalPlayer.currentPlayer.playerId);
            Assert.StartsWith("zat-", NZAuth.accessToken);
            Assert.Equal(NZAccount.NZIdpCode.Device, NZAuth.account.idpCode);
            // The infodesk is loaded as part of login, carrying the server's first notice.
            Assert.Equal("Welcome", NZInfodesk.currentInfodesk.notices[0].message);
            // The saved auth data carries the player id.
            Assert.Contains(NZLocalPlayer.currentPlayer.playerId, Saved("VALRINOR_UNITY_AUTHDATA"));

            // An empty provider code answers NotSupported.
            Assert.Equal(NZResult.NZResultCode.NotSupported, Sdk.Wait(cb => NZAuth.Login("", cb)).code);
        }

        [Fact]
        public void AuthorizeWithEachProviderAccount()
        {
            var accounts = new[] {
                NZAccount.CreateFacebookAccount("fb-user", "fb-token"),
                NZAccount.CreateSteamAccount("steam-user", "steam-ticket"),
                NZAccount.CreateGSPAccount("gsp-user", "gsp-token", "gsp-app", "gsp-secret"),
                NZAccount.CreateAppleGameCenterAccount("agc-user", "https://keys", "sig", "salt", 1700000000),
            };
            // Each provider account must become a different player, so the set ends with one id
            // per account.
            var players = new HashSet<string>();
            foreach (var account in accounts)
            {
                Assert.Equal(200, Sdk.Wait(cb => NZAuth.Authorize(account, cb)).code);
                Assert.Equal(account.idpCode, NZAuth.account.idpCode);
                players.Add(NZLocalPlayer.currentPlayer.playerId);
            }
            Assert.Equal(accounts.Length, players.Count);
            // An empty user id is refused with InvalidParameter.
            Assert.Equal(NZResult.NZResultCode.InvalidParameter, Sdk.Wait(cb => NZAuth.Authorize(NZAccount.CreateFacebookAccount("", "fb-token"), cb)).code);
        }

        [Fact]
        public void RejectedAccountWipesTheSavedSignIn()
        {
            Sdk.SignIn();
            Assert.NotNull(Saved("VALRINOR_UNITY_ACCOUNT_V2"));
            // A device account with the real device id but a token the server never issued is
            // refused with AuthFailure.
            var forged = NZAccount.CreateDeviceAccount(NZSystem.deviceId, "dt-never-issued");
            Assert.Equal(NZResult.NZResultCode.AuthFailure, Sdk.Wait(cb => NZAuth.Authorize(forged, cb)).code);
            // The failed attempt signs out the previous player and removes both saved entries.
            Assert.False(NZAuth.isAuthorized);
            Assert.Null(Saved("VALRINOR_UNITY_ACCOUNT_V2"));
            Assert.Null(Saved("VALRINOR_UNITY_AUTHDATA"));
        }

        [Fact]
        public void EverySignOutFormClearsTheSignIn()
        {
            // Logout, Unauthorize, Unregister and RequestUnregister each answer 200 and leave no
            // player, no authorization and no saved auth data; SignIn runs before each.
            foreach (Action<Action<NZResult>> signOut in new Action<Action<NZResult>>[] { NZAuth.Logout, NZAuth.Unauthorize, NZAuth.Unregister, NZAuth.RequestUnregister })
            {
                Sdk.SignIn();
                Assert.Equal(200, Sdk.Wait(signOut).code);
                Assert.False(NZAuth.isAuthorized);
                Assert.Null(NZLocalPlayer.currentPlayer);
                Assert.Null(Saved("VALRINOR_UNITY_AUTHDATA"));
            }
            // Logging out while already signed out answers NotAuthorized.
            Assert.Equal(NZResult.NZResultCode.NotAuthorized, Sdk.Wait(NZAuth.Logout).code);
        }

        [Fact]
        public void HeartbeatRefreshesANearlyExpiredToken()
        {
            Sdk.SignOut();
            var sdk = Sdk.Server.Infodesk["sdk"];
            // The server's heartbeat interval drops to 500 ms and its token lifetime to 10 minutes
            // before sign-in, so this sign-in gets both.
            sdk["heartbeatInterval"] = 500;
            Sdk.Server.ZatLifetimeMs = 10 * 60 * 1000;
            try
            {
                Sdk.SignIn();
                var first = NZAuth.accessToken;
                int heartbeats = Sdk.Server.Heartbeats;
                // Waits for both a new token and at least one more heartbeat on the server; the
                // new token must also be saved.
                Sdk.Pump(() => NZAuth.accessToken != first && Sdk.Server.Heartbeats > heartbeats);
                Assert.True(NZAuth.isAuthorized);
                Assert.Contains(NZAuth.accessToken, Saved("VALRINOR_UNITY_AUTHDATA"));
            }
            finally
            {
                // The server values go back and the player signs out, so later tests sign in again
                // against the restored values.
                sdk["heartbeatInterval"] = 120000;
                Sdk.Server.ZatLifetimeMs = 3600 * 1000;
                Sdk.SignOut();
            }
        }

        [Fact]
        public void PingResumesASessionTheServerClosed()
        {
            Sdk.SignIn();
            var playerId = NZLocalPlayer.currentPlayer.playerId;
            // Dropping sessions on the server closes the connection; the first pump waits for the
            // SDK to notice, the second for it to reconnect and restore the local player.
            Sdk.Server.DropSessions();
            Sdk.Pump(() => !NZCore.instance.sessionConnection.IsOpened());
            Sdk.Pump(() => NZCore.instance.sessionConnection.IsOpened() && NZLocalPlayer.currentPlayer != null);
            Assert.True(NZAuth.isAuthorized);
            // The reconnect keeps the same player id.
            Assert.Equal(playerId, NZLocalPlayer.currentPlayer.playerId);
        }

        [Fact]
        public void RegisterWhitelistKeepsTheDeviceNickname()
        {
            Sdk.SignIn();
            Assert.Equal(200, Sdk.Wait(cb => NZInfodesk.RegisterWhitelist("qa-phone", cb)).code);
            // The server keeps the nickname under this device's id.
            Assert.Equal("qa-phone", Sdk.Server.Whitelist[NZSystem.deviceId]);
            // An empty nickname answers 400.
            Assert.Equal(400, Sdk.Wait(cb => NZInfodesk.RegisterWhitelist("", cb)).code);
        }

        [Fact]
        public void DebugLevelFiltersWhatReachesTheHooks()
        {
            var lines = new List<string>();
            // The hooks and level are saved and restored in finally, since other tests share them.
            var (output, error, level) = (NZPlatform.LogOutput, NZPlatform.LogError, NZDebug.logLevel);
            NZPlatform.LogOutput = NZPlatform.LogError = lines.Add;
            try
            {
                // At Error level a verbose line is dropped and an error line passes; at Verbose
                // the verbose line passes, so exactly two lines arrive, in order.
                NZDebug.logLevel = NZConfiguration.NZDebugLevel.Error;
                NZDebug.Verbose("hidden");
                NZDebug.Error("shown");
                NZDebug.logLevel = NZConfiguration.NZDebugLevel.Verbose;
                NZDebug.Verbose("now shown");
            }
            finally
            {
                (NZPlatform.LogOutput, NZPlatform.LogError, NZDebug.logLevel) = (output, error, level);
            }
            Assert.Equal(new[] { "shown", "now shown" }, lines);
        }
    }
}
