// Plays the game engine's part against the platform stand-in (stubs/PlatformServer) at the port
// given as the first argument: shared data and log hooks, the service addresses, Notify(Enable),
// Notify(Update) while it waits, Start, a device sign-in, a score and the rankings through the
// engine-facing API (ValrinorSDK), and Notify(Quit).
using System;
using System.Collections.Generic;
using System.Threading;

using GalraLin.Internal;
using GalraLin.SDK;

// Each step stores its callback result in a local and waits for it before the next step begins, so
// sign-in follows Start's answer and the leaderboard calls follow sign-in. Without an argument the
// port is 18790.
int port = args.Length > 0 ? int.Parse(args[0]) : 18790;
string host = "127.0.0.1:" + port;

NZPlatform.SharedData = "{\"configuration\":{\"appId\":\"app1\",\"appSecret\":\"secret1\",\"appVersion\":\"1.0.0\",\"market\":\"GooglePlay\","
    + "\"debugLevel\":\"Error\",\"serverZone\":\"global\",\"serverType\":\"alpha\",\"useGameFramework\":false},"
    + "\"editorSDKConfiguration\":{\"useCustomDeviceKey\":false}}";
NZPlatform.LogError = line => Console.WriteLine("[sdk error] " + line);
// Output and warning lines are dropped, so only SDK errors reach the console.
NZPlatform.LogOutput = NZPlatform.LogWarning = line => { };
NZLifecycleListener.Notify(NZLifecycleEvent.Enable);
NZApplication.SetConfiguration(new Dictionary<string, object> {
    { "infodeskUrl", "http://" + host + "/v2/app" }, { "sessionUrl", "ws://" + host + "/session" }, { "openApiUrl", "http://" + host + "/service" } });

// Polls at most 2000 times with 5 ms sleeps, about 10 seconds plus Update time, and then returns
// quietly, so the awaited variable may still be null.
void WaitFor(Func<bool> done)
{
    for (int i = 0; i < 2000 && !done(); i++)
    {
        // Callbacks queued for the main thread run inside this Update, on this thread, which is
        // what sets the awaited variable.
        NZLifecycleListener.Notify(NZLifecycleEvent.Update);
        Thread.Sleep(5);
    }
}

NZResult started = null;
NZApplication.Start((result, authorized) => { started = result; Console.WriteLine("Start: " + result.code + ", authorized " + authorized); });
WaitFor(() => started != null);
Console.WriteLine("Infodesk: " + NZInfodesk.currentInfodesk);

NZResult login = null;
NZAuth.Login("device", result => login = result);
WaitFor(() => login != null);
Console.WriteLine("Login: " + login?.code);
Console.WriteLine("Player: " + NZLocalPlayer.currentPlayer?.playerId);

NZResult reported = null;
Valrinor.SDK.NZLeaderboard.ReportScore("weekly", 1200, result => reported = result);
WaitFor(() => reported != null);
Console.WriteLine("ReportScore: " + reported.code);

Valrinor.SDK.NZResult<Valrinor.SDK.NZLeaderboard.NZRankingResponse> rankings = null;
Valrinor.SDK.NZLeaderboard.LoadRankings("weekly", 1, 10, result => rankings = result);
WaitFor(() => rankings != null);
// On a non-Success server code the response is still built with totalPlayerCount 0 and an empty
// list, so the loop below prints nothing.
Console.WriteLine("LoadRankings: " + rankings.code + ", " + rankings.content.totalPlayerCount + " players");
// isLocalPlayer compares each row's playerId with the signed-in player, so that player's row gets
// the "(you)" tag.
foreach (var row in rankings.content.rankingInfos)
    Console.WriteLine("  #" + row.rank + " " + row.playerId + " " + row.score + (row.isLocalPlayer ? " (you)" : ""));

NZLifecycleListener.Notify(NZLifecycleEvent.Quit);
