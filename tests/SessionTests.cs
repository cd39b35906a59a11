/*
 * Drives session-server requests, online pushes and the game-server connection through the SDK,
 * with the local PlatformServer echoing requests and sending pushes on demand. Each test first
 * brings sign-in to the state it needs with Sdk.SignIn or Sdk.SignOut, since all tests share one
 * SDK. The game-server test turns the game framework on only around its own sign-in and off again
 * in finally; the other tests run with it off.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using GalraLin.Common;
using GalraLin.Internal;
using GalraLin.SDK;
using Newtonsoft.Json.Linq;
using Xunit;
using static GalraLin.SDK.NZGameServer;

namespace GalraLin.Tests
{
    /// <summary>Session requests, online pushes and the game server against the stand-in.</summary>
    public class SessionTests
    {
        /// <summary>
        /// The game server test signs out before turning this on, so its following sign-in happens
        /// with the framework enabled.
        /// </summary>
        static void UseGameFramework(bool on) =>
            NZApplication.SetConfiguration(new Dictionary<string, object> { { "useGameFramework", on } });

        [Fact]
        public void SessionRequestOfTheCallersOwn()
        {
            Sdk.SignIn();
            var body = new Dictionary<string, object> { { "question", "ping" }, { "n", 7 } };
            // The echo endpoint answers with the body that was sent.
            var (result, content) = Sdk.Wait<Dictionary<string, object>>(cb => NZSession.Request("session://v2/custom/echo", new Dictionary<string, object> { { "trace", "t1" } }, body, 5, cb));
            Assert.Equal(200, result.code);
            // Numbers come back as long, so 7 is compared as 7L.
            Assert.Equal(("ping", 7L), (content["question"], content["n"]));

            // An empty uri is refused with InvalidParameter and no content.
            var (bad, none) = Sdk.Wait<Dictionary<string, object>>(cb => NZSession.Request("", null, body, 5, cb));
            Assert.Equal(NZResult.NZResultCode.InvalidParameter, bad.code);
            Assert.Null(none);
        }

        [Fact]
        public void RequestsSharingAHeaderGetTheirOwnAnswers()
        {
            Sdk.SignIn();
            // Both requests share one header dictionary, yet each callback must get the reply to
            // its own body.
            var header = new Dictionary<string, object> { { "trace", "shared" } };
            var answers = new Dictionary<long, object>();
            // Each iteration's callback captures its own n, so answers maps each sent number to
            // the number that came back.
            foreach (long n in new[] { 1L, 2L })
                NZSession.Request("session://v2/custom/echo", header, new Dictionary<string, object> { { "n", n } }, 5, (r, c) => answers[n] = c["n"]);
            // Both requests are sent before any pumping, so they are in flight together.
            Sdk.Pump(() => answers.Count == 2);
            Assert.Equal((1L, 2L), (answers[1], answers[2]));
        }

        [Fact]
        public void RequestWhileTheSessionIsClosedTimesOut()
        {
            // Signed out, the session is closed, and the promotion request is answered with
            // ServerTimeout and a null promotion.
            Sdk.SignOut();
            var (result, promotion) = Sdk.Wait<NZPromotion>(NZPromotion.LoadEndingPromotion);
            Assert.Equal(NZResult.NZResultCode.ServerTimeout, result.code);
            Assert.Null(promotion);
        }

        [Fact]
        public void OnlinePushReachesTheListenerUntilUnregistered()
        {
            Sdk.SignIn();
            var heard = new List<Dictionary<string, object>>();
            Action<Dictionary<string, object>> listener = heard.Add;
            NZSession.UnregisterOnlinPushListener(listener);
            NZSession.RegisterOnlinePushListener(listener);
            try
            {
                // The server reports one delivery to the signed-in player, and the pump waits for
                // the listener to receive it.
                Assert.Equal(1, Sdk.Server.SendOnlinePush(NZLocalPlayer.currentPlayer.playerId, new JObject { ["text"] = "raid starts" }));
                Sdk.Pump(() => heard.Count == 1);
                Assert.Equal("raid starts", heard[0]["text"]);
            }
            finally
            {
                // Unregistering in finally keeps the listener from outliving the test even when an
                // assertion fails.
                NZSession.UnregisterOnlinPushListener(listener);
            }
            // After unregistering, a second push is sent and the loop pumped for 300 ms; heard
            // must still hold only the first message.
            Sdk.Server.SendOnlinePush(NZLocalPlayer.currentPlayer.playerId, new JObject { ["text"] = "again" });
            var until = DateTime.UtcNow.AddMilliseconds(300);
            Sdk.Pump(() => DateTime.UtcNow > until);
            Assert.Single(heard);
        }

        [Fact]
        public void GameServerConnectsAnswersAndPushes()
        {
            // Signing out first means the sign-in below is made with the game framework on.
            Sdk.SignOut();
            UseGameFramework(true);
            var states = new List<NZGameServerConnectionState>();
            Action<NZGameServerConnectionState, NZResult> connection = (state, result) => states.Add(state);
            RegisterGameServerConnectionListener(connection);
            var lines = new List<string>();
            // The log hooks and level are saved so they can be restored after capturing the
            // sign-in's log lines.
            var (output, debug, level) = (NZPlatform.LogOutput, NZPlatform.LogDebug, NZDebug.logLevel);
            try
            {
                // Lines are added and read under the same lock.
                NZPlatform.LogOutput = NZPlatform.LogDebug = line => { lock (lines) lines.Add(line); };
                // Verbose level lets every log line reach the hooks during sign-in.
                NZDebug.logLevel = NZConfiguration.NZDebugLevel.Verbose;
                Sdk.SignIn();
                (NZPlatform.LogOutput, NZPlatform.LogDebug, NZDebug.logLevel) = (output, debug, level);
                // The game server's prerequest carries the app secret: it stays out of the log.
                lock (lines) Assert.DoesNotContain(lines, line => line.Contains(Uri.EscapeDataString("\"" + Valrinor.Stubs.PlatformServer.AppSecret + "\"")));
                // Sign-in connected the game server exactly once, with no other state reported.
                Assert.Equal(new[] { NZGameServerConnectionState.Connected }, states);
                // Pumps until the game session has authorized, before any game request is sent.
                Sdk.Pump(() => GalraLin.Internal.NZGameServerSession.instance.session.isAuthorized);

                // The join request echoes its body, so room comes back as r1.
                var (result, content) = Sdk.Wait<Dictionary<string, object>>(cb => Request("game://room/join", null, new Dictionary<string, object> { { "room", "r1" } }, 5, cb));
                Assert.Equal(200, result.code);
                Assert.Equal("r1", content["room"]);

                var messages = new List<string>();
                RegisterGameServerMessageListener((uri, body) => messages.Add(uri + " " + body["turn"]));
                Assert.Equal(1, Sdk.Server.SendGameServerMessage(NZLocalPlayer.currentPlayer.playerId, "game://room/turn", new JObject { ["turn"] = 2 }));
                Sdk.Pump(() => messages.Count == 1);
                Assert.Equal("game://room/turn 2", messages[0]);

                // A request made while the game session is closed times out.
                NZGameServerSession.instance.Disconnect();
                Assert.Equal(2001, Sdk.Wait<Dictionary<string, object>>(cb => Request("game://room/join", null, null, 5, cb)).result.code);

                // Signing out reports Disconnected last, and a game request afterwards answers
                // 3002.
                Sdk.SignOut();
                Assert.Equal(NZGameServerConnectionState.Disconnected, states[states.Count - 1]);
                Assert.Equal(3002, Sdk.Wait<Dictionary<string, object>>(cb => Request("game://room/join", null, null, 5, cb)).result.code);
            }
            finally
            {
                (NZPlatform.LogOutput, NZPlatform.LogDebug, NZDebug.logLevel) = (output, debug, level);
                // The listener and the framework setting are restored even when an assertion
                // fails.
                UnregisterGameServerConnectionListener(connection);
                UseGameFramework(false);
            }
            Sdk.SignIn();
            // With the framework off, a game request made while signed in answers 4001.
            Assert.Equal(4001, Sdk.Wait<Dictionary<string, object>>(cb => Request("game://room/join", null, null, 5, cb)).result.code);
        }
    }
}
