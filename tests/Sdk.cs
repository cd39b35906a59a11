/*
 * Sets up the one SDK instance and local PlatformServer that every test shares, and gives tests
 * blocking helpers over the SDK's callback calls. Start runs once at assembly load: it clears the
 * saved configuration, starts the server on a free loopback port, feeds the SDK its app
 * configuration and points the service URLs at the server. Callbacks arrive only while Update is
 * notified, so Wait and Wait<T> issue a call and then Pump Update until the callback has fired.
 * The assembly attribute turns off parallel test runs, since every test reads and changes this
 * shared sign-in state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

using GalraLin.Internal;
using GalraLin.SDK;
using Newtonsoft.Json;
using Valrinor.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalraLin.Tests
{
    /// <summary>
    /// The engine's part for every test: one SDK instance against one stand-in server, started
    /// from an empty valrinor.conf, driven by Notify(Update).
    /// </summary>
    public static class Sdk
    {
        /// <summary>
        /// Set once in Start; tests use it to read and change server-side state.
        /// </summary>
        public static PlatformServer Server { get; private set; }

        /// <summary>Runs when the test assembly loads, before any test touches the SDK.</summary>
        [ModuleInitializer]
        internal static void Start()
        {
            // Removing valrinor.conf makes each run start from an empty file rather than what an
            // earlier run left.
            File.Delete("valrinor.conf");
            // Binding to port 0 lets the OS pick a free port, which is read and then released so
            // the server can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new PlatformServer(port);
            Server.Start();

            // The configuration goes in as JSON through SharedData before the SDK is enabled
            // below.
            NZPlatform.SharedData = JsonConvert.SerializeObject(new {
                configuration = new {
                    appId = PlatformServer.AppId, appSecret = PlatformServer.AppSecret, appVersion = "1.0.0", market = "GooglePlay",
                    debugLevel = "Error", serverZone = "global", serverType = "alpha", useGameFramework = false } });
            System.Reflection.Assembly.Load("MobilePlatform");
            NZLifecycleListener.Notify(NZLifecycleEvent.Enable);
            // The service URLs are set after Enable, so the tests' requests go to the local
            // server.
            NZApplication.SetConfiguration(new Dictionary<string, object> {
                { "infodeskUrl", Server.BaseUrl + "/v2/app" }, { "sessionUrl", Server.SessionUrl },
                { "openApiUrl", Server.BaseUrl + "/service" }, { "kakaoApiUrl", Server.BaseUrl + "/kakao/" } });
        }

        /// <summary>
        /// Notifies Update every 5 ms until done returns true; after timeoutMs (12 s by default) it
        /// throws TimeoutException, so a callback that never fires fails the test instead of
        /// hanging it.
        /// </summary>
        public static void Pump(Func<bool> done, int timeoutMs = 12000)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("no answer in " + timeoutMs + " ms");
                NZLifecycleListener.Notify(NZLifecycleEvent.Update);
                Thread.Sleep(5);
            }
        }

        public static NZResult Wait(Action<Action<NZResult>> call)
        {
            // result stays null until the callback runs, which is what Pump waits for.
            NZResult result = null;
            call(r => result = r);
            Pump(() => result != null);
            return result;
        }

        public static (NZResult result, T value) Wait<T>(Action<Action<NZResult, T>> call)
        {
            NZResult result = null;
            T value = default;
            // value is stored before result, so by the time Pump sees a non-null result the value
            // is already in place.
            call((r, v) => { value = v; result = r; });
            Pump(() => result != null);
            return (result, value);
        }

        /// <summary>Signs in with the device account unless a player is signed in already.</summary>
        public static NZResult SignIn()
        {
            // An existing sign-in is kept, and a 200 result is made locally with no request.
            if (NZAuth.isAuthorized) return new NZResult(200);
            var result = Wait(cb => NZAuth.Login("device", cb));
            Assert.Equal(200, result.code);
            return result;
        }

        public static void SignOut()
        {
            // Does nothing when no player is signed in, so tests can call it to reach a known
            // signed-out state.
            if (NZAuth.isAuthorized) Assert.Equal(200, Wait(NZAuth.Logout).code);
        }
    }
}
