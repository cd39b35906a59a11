// Stand-in for the platform's servers (a game's server: a plain stand-in, not a rebuild) and for
// the Kakao game API (an outside server). One websocket-sharp HttpServer on 127.0.0.1 answers the
// infodesk GET, the open-API POSTs, the session WebSocket, the game-server WebSocket and the three
// Kakao calls, from what it keeps in memory: players, tokens, scores, properties, message states,
// used coupons and the logs it is sent. Its starting data is small and plain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Valrinor.Stubs
{
    public class PlatformServer
    {
        public const string AppId = "app1";
        public const string AppSecret = "secret1";
        public const string LoginUri = "session://v2/app/login";

        readonly HttpServer http;
        readonly object sync = new object();
        readonly List<SessionBehavior> sessions = new List<SessionBehavior>();
        readonly List<GameServerBehavior> gameSessions = new List<GameServerBehavior>();

        readonly Dictionary<string, JObject> players = new Dictionary<string, JObject>();
        readonly Dictionary<string, string> accounts = new Dictionary<string, string>();
        readonly Dictionary<string, (string playerId, long expiry)> tokens = new Dictionary<string, (string, long)>();
        readonly Dictionary<string, string> deviceTokens = new Dictionary<string, string>();
        readonly Dictionary<string, JObject> properties = new Dictionary<string, JObject>();
        readonly Dictionary<string, Dictionary<string, long>> scores = new Dictionary<string, Dictionary<string, long>>();
        Dictionary<string, Dictionary<string, long>> lastScores = new Dictionary<string, Dictionary<string, long>>();
        readonly Dictionary<string, List<JObject>> messageBoxes = new Dictionary<string, List<JObject>>();
        readonly HashSet<string> usedCoupons = new HashSet<string>();
        readonly Dictionary<string, long> lastSeasonOf = new Dictionary<string, long> { { "o1", 500 }, { "o2", 300 } };
        int seasonSeq = 2;

        public PlatformServer(int port)
        {
            Port = port;
            http = new HttpServer(IPAddress.Loopback, port);
            http.Log.Output = (data, file) => { };
            http.OnGet += (s, e) => Answer(e, () => Get(e.Request.Url.AbsolutePath, e.Request.QueryString["appId"]));
            http.OnPost += (s, e) => Answer(e, () => Post(e.Request.Url.AbsolutePath, e.Request.Headers, new StreamReader(e.Request.InputStream).ReadToEnd()));
            http.AddWebSocketService("/session", () => new SessionBehavior(this));
            http.AddWebSocketService("/gameserver", () => new GameServerBehavior(this));

            Infodesk = new JObject {
                ["appVerStatus"] = "noNeedToUpdate", ["svcStatus"] = "open", ["verRecent"] = "1.0.0",
                ["marketUrl"] = BaseUrl + "/market",
                ["notices"] = new JArray(new JObject { ["noticeId"] = "n1", ["msg"] = "Welcome", ["link"] = BaseUrl + "/notice/n1", ["displayRule"] = "once", ["actionOnClose"] = "none" }),
                ["appOption"] = new JObject {
                    ["termsOfServiceUrl"] = BaseUrl + "/terms", ["termsOfServiceVer"] = "1.0",
                    ["reviewAppVer"] = "1.0.0", ["reviewServerAddr"] = "ws://127.0.0.1:" + port + "/review",
                    ["gameServerAddr"] = "ws://127.0.0.1:" + port + "/gameserver" },
                ["sdk"] = new JObject { ["heartbeatInterval"] = 120000, ["sessionTimeout"] = 10000 },
            };
            AddPlayer("o1", "facebook", "friend-1", "en");
            AddPlayer("o2", "facebook", "friend-2", "en");
        }

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;
        public string SessionUrl => "ws://127.0.0.1:" + Port + "/session";

        /// <summary>The infodesk content it serves; a test may change it.</summary>
        public JObject Infodesk { get; }
        /// <summary>How long a zat it issues lives.</summary>
        public long ZatLifetimeMs { get; set; } = 3600 * 1000;
        /// <summary>Every log it was sent, as { uri, body }.</summary>
        public List<JObject> Logs { get; } = new List<JObject>();
        public Dictionary<string, string> Whitelist { get; } = new Dictionary<string, string>();
        public int Heartbeats { get; private set; }

        public void Start() => http.Start();
        public void Stop() => http.Stop();

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        JObject AddPlayer(string playerId, string idpCode, string userId, string lang)
        {
            var player = new JObject { ["playerId"] = playerId, ["idpAlias"] = userId, ["lang"] = lang, ["customProperty"] = new JObject(), ["idpCode"] = idpCode, ["idpId"] = userId };
            players[playerId] = player;
            accounts[idpCode + "|" + userId] = playerId;
            return player;
        }

        static JObject PublicPlayer(JObject player)
        {
            var copy = (JObject)player.DeepClone();
            copy.Remove("idpCode");
            return copy;
        }

        #region HTTP

        static void Answer(HttpRequestEventArgs e, Func<(int status, JToken json)> handler)
        {
            (int status, JToken json) answer;
            try { answer = handler(); }
            catch (Exception ex) { answer = (500, new JObject { ["status"] = 500, ["desc"] = ex.Message }); }
            var bytes = Encoding.UTF8.GetBytes(answer.json.ToString(Formatting.None));
            e.Response.StatusCode = answer.status;
            e.Response.ContentType = "application/json";
            e.Response.ContentLength64 = bytes.Length;
            e.Response.Close(bytes, true);
        }

        (int, JToken) Get(string path, string appId)
        {
            if (path != "/v2/app") return (404, new JObject { ["status"] = 404, ["desc"] = "not found" });
            lock (sync)
            {
                if (appId != AppId) return (200, new JObject { ["status"] = 404, ["desc"] = "unknown app", ["content"] = null });
                return (200, new JObject { ["status"] = 200, ["desc"] = "OK", ["content"] = Infodesk.DeepClone() });
            }
        }

        (int, JToken) Post(string path, System.Collections.Specialized.NameValueCollection headers, string text)
        {
            var body = string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
            if (path.StartsWith("/kakao/")) return Kakao(path.Substring("/kakao/".Length), headers["Authorization"], body);
            if (headers["appId"] != AppId || headers["appSecret"] != AppSecret) return (401, new JObject { ["status"] = 401, ["desc"] = "bad app credentials" });
            lock (sync)
            {
                switch (path)
                {
                    case "/service/createValrinorDevice3Token":
                        if (string.IsNullOrEmpty((string)body["deviceId"])) return (400, new JObject { ["status"] = 400, ["desc"] = "deviceId missing" });
                        var token = "dt-" + Guid.NewGuid().ToString("N");
                        deviceTokens[token] = (string)body["deviceId"];
                        return (200, new JObject { ["accessToken"] = token });
                    case "/service/writeBasicLog":
                        Logs.Add(new JObject { ["uri"] = "writeBasicLog", ["body"] = body });
                        return (200, new JObject { ["status"] = 200, ["desc"] = "OK" });
                }
            }
            return (404, new JObject { ["status"] = 404, ["desc"] = "not found" });
        }

        #endregion

        #region Kakao game API

        /// <summary>Bearer tokens it accepts, each with the Kakao user it stands for.</summary>
        public Dictionary<string, JObject> KakaoUsers { get; } = new Dictionary<string, JObject> {
            { "kakao-token-1", new JObject { ["id"] = 1001L, ["uuid"] = "u-1001", ["serviceUserId"] = 5001L, ["nickname"] = "Haneul",
                ["profileImagePath"] = "http://127.0.0.1/p/1001.png", ["thumbnailImagePath"] = "http://127.0.0.1/t/1001.png",
                ["remainingInviteCount"] = 30, ["remainingGroupMsgCount"] = 10, ["msgBlocked"] = false, ["countryISO"] = "KR",
                ["properties"] = new JObject { ["title"] = "Archer", ["guild"] = "North Wind", ["level"] = 12 } } },
        };

        public List<JObject> KakaoFriends { get; } = Enumerable.Range(1, 5).Select(i => new JObject {
            ["id"] = 7000L + i, ["uuid"] = "f-" + i, ["service_user_id"] = 6000L + i, ["app_registered"] = i > 3, ["profile_nickname"] = "Friend " + i,
            ["profile_thumbnail_image"] = "http://127.0.0.1/t/f" + i + ".png", ["talk_os"] = "android", ["allow_msg"] = true }).ToList();

        (int, JToken) Kakao(string api, string authorization, JObject body)
        {
            JObject user;
            // Only the bearer tokens listed in KakaoUsers get through, and each one always stands
            // for the same fixed user. The Kakao API instead accepts any access token that Kakao's
            // own login has issued and that is still valid, and it answers with the user that the
            // token belongs to.
            if (authorization == null || !authorization.StartsWith("Bearer ") || !KakaoUsers.TryGetValue(authorization.Substring(7), out user))
                return (401, new JObject { ["code"] = -401, ["msg"] = "invalid token" });
            switch (api)
            {
                case "v1/user/me":
                    var me = (JObject)user.DeepClone();
                    me.Remove("countryISO");
                    return (200, me);
                case "v1/api/talk/profile":
                    return (200, new JObject { ["nickname"] = user["nickname"], ["profileImageUrl"] = user["profileImagePath"], ["thumbnailUrl"] = user["thumbnailImagePath"], ["countryISO"] = user["countryISO"] });
                case "v1/friends":
                    bool registered = (string)body["friend_filter"] == "registered";
                    var friends = KakaoFriends.Where(f => (bool)f["app_registered"] == registered).ToList();
                    int offset = (int?)body["offset"] ?? 0, limit = (int?)body["limit"] ?? friends.Count;
                    return (200, new JObject { ["elements"] = new JArray(friends.Skip(offset).Take(limit)), ["total_count"] = friends.Count });
            }
            return (404, new JObject { ["code"] = -404, ["msg"] = "unknown api" });
        }

        #endregion

        #region Session

        class Reply
        {
            public int status = 200;
            public string desc = "OK";
            public JToken content = new JObject();
            public static Reply Error(int status, string desc) => new Reply { status = status, desc = desc };
        }

        class SessionBehavior : WebSocketBehavior
        {
            readonly PlatformServer server;
            public string PlayerId;
            public SessionBehavior(PlatformServer server) { this.server = server; }
            protected override void OnOpen() { lock (server.sync) server.sessions.Add(this); }
            protected override void OnClose(CloseEventArgs e) { lock (server.sync) server.sessions.Remove(this); }
            protected override void OnMessage(MessageEventArgs e)
            {
                var frame = JArray.Parse(e.Data);
                Reply reply;
                lock (server.sync) reply = server.Handle(this, (string)frame[0], (JObject)frame[2]);
                Push(new JArray(frame[0], new JObject { ["txNo"] = frame[1]["txNo"] },
                    new JObject { ["status"] = reply.status, ["desc"] = reply.desc, ["content"] = reply.content }));
            }
            public void Push(JArray frame) { if (State == WebSocketState.Open) Send(frame.ToString(Formatting.None)); }
            public void Drop() => Context.WebSocket.Close();
        }

        /// <summary>Sends an online push to every session that the player is signed in on.</summary>
        public int SendOnlinePush(string playerId, JObject message)
        {
            List<SessionBehavior> targets;
            lock (sync) targets = sessions.Where(s => s.PlayerId == playerId).ToList();
            foreach (var s in targets) s.Push(new JArray("push://v2/online/onMessage", new JObject(), message));
            return targets.Count;
        }

        /// <summary>Closes every session socket from the server's side.</summary>
        public void DropSessions()
        {
            List<SessionBehavior> targets;
            lock (sync) targets = sessions.ToList();
            foreach (var s in targets) s.Drop();
        }

        /// <summary>Moves the current season's scores to the last season and starts a new one.</summary>
        public void EndSeason()
        {
            lock (sync)
            {
                lastScores = scores.ToDictionary(x => x.Key, x => new Dictionary<string, long>(x.Value));
                scores.Clear();
                seasonSeq++;
            }
        }

        string PlayerOfZat(JObject body)
        {
            (string playerId, long expiry) t;
            var zat = (string)body["zat"];
            if (zat == null || !tokens.TryGetValue(zat, out t) || t.expiry <= Now) return null;
            if (body["playerId"] != null && (string)body["playerId"] != t.playerId) return null;
            return t.playerId;
        }

        JObject IssueZat(string playerId)
        {
            var zat = "zat-" + Guid.NewGuid().ToString("N");
            long expiry = Now + ZatLifetimeMs;
            tokens[zat] = (playerId, expiry);
            return new JObject { ["zat"] = zat, ["zatExpiryTime"] = expiry };
        }

        Reply Handle(SessionBehavior session, string uri, JObject body)
        {
            switch (uri)
            {
                case "session://v2/app/infodesk":
                    return (string)body["appId"] == AppId ? new Reply { content = Infodesk.DeepClone() } : Reply.Error(404, "unknown app");
                case "session://v2/auth/login":
                    return Login(session, body);
                case "session://v2/app/whitelist":
                    if (string.IsNullOrEmpty((string)body["deviceNickname"])) return Reply.Error(400, "deviceNickname missing");
                    Whitelist[(string)body["deviceId"]] = (string)body["deviceNickname"];
                    return new Reply();
                case "session://v2/player/load":
                    return new Reply { content = new JObject { ["players"] = new JArray(body["playerIds"].Select(id => (string)id).Where(players.ContainsKey).Select(id => PublicPlayer(players[id]))) } };
                case "session://v2/player/loadWithIdpIds":
                    var ids = body["idpIds"].Select(id => (string)id).ToList();
                    return new Reply { content = new JObject { ["players"] = new JArray(players.Values.Where(p => (string)p["idpCode"] == (string)body["idpCode"] && ids.Contains((string)p["idpId"])).Select(PublicPlayer)) } };
                case "session://v2/leaderboard/getRank":
                    return GetRank(body);
                case "session://v2/leaderboard/getRankedScores":
                    return GetRankedScores(body);
                case "session://v2/promotion/load":
                    return new Reply { content = new JObject { ["promotions"] = new JArray(Promotions.Where(p => (bool)p["hidden"] == (bool)body["hidden"])) } };
                case "session://v2/promotion/ending":
                    return new Reply { content = new JObject { ["promotion"] = EndingPromotion } };
                case "session://v2/promotion/apply":
                    return Promotions.Concat(new[] { EndingPromotion }).Any(p => (int)p["seq"] == (int)body["seq"]) ? new Reply() : Reply.Error(406, "promotion does not exist");
            }
            if (uri.StartsWith("session://v2/log/"))
            {
                if (session.PlayerId == null) return Reply.Error(401, "not signed in");
                Logs.Add(new JObject { ["uri"] = uri, ["body"] = body });
                return new Reply();
            }
            if (uri.StartsWith("session://v2/auth/") || uri.StartsWith("session://v2/player/") || uri == "session://v2/app/heartbeat" || uri.StartsWith("session://v2/leaderboard/"))
            {
                var playerId = PlayerOfZat(body);
                if (playerId == null) return Reply.Error(401, "invalid zat");
                var player = players[playerId];
                switch (uri)
                {
                    case "session://v2/player/me":
                        return new Reply { content = new JObject { ["player"] = PublicPlayer(player) } };
                    case "session://v2/auth/logout":
                        tokens.Remove((string)body["zat"]);
                        session.PlayerId = null;
                        return new Reply();
                    case "session://v2/auth/refresh":
                        // The old zat stays good until it expires, as requests may be in flight.
                        return new Reply { content = IssueZat(playerId) };
                    case "session://v2/app/heartbeat":
                        Heartbeats++;
                        return new Reply();
                    case "session://v2/player/customProperty":
                        ((JObject)player["customProperty"]).Merge(body["customProperty"]);
                        return new Reply();
                    case "session://v2/player/lang":
                        player["lang"] = body["lang"];
                        return new Reply();
                    case "session://v2/leaderboard/reportScore":
                        var board = (string)body["leaderboardId"];
                        if (!scores.ContainsKey(board)) scores[board] = new Dictionary<string, long>();
                        scores[board][playerId] = (long)body["score"];
                        return new Reply();
                    case "session://v2/leaderboard/putProperty":
                        if (!properties.ContainsKey(playerId)) properties[playerId] = new JObject();
                        properties[playerId].Merge(body["property"]);
                        return new Reply();
                }
            }
            if (uri.StartsWith("session://v2/message/") || uri.StartsWith("session://v2/coupon/"))
            {
                if (session.PlayerId == null) return Reply.Error(401, "not signed in");
                return uri.StartsWith("session://v2/coupon/") ? UseCoupon(session.PlayerId, (string)body["couponCode"]) : Messages(session.PlayerId, uri, body);
            }
            // A uri it does not know: the body comes back as content.
            return new Reply { content = body };
        }

        Reply Login(SessionBehavior session, JObject body)
        {
            if ((string)body["appId"] != AppId || (string)body["appSecret"] != AppSecret) return Reply.Error(401, "bad app credentials");
            var account = (JObject)body["account"];
            string idpCode = (string)account["idpCode"], userId = (string)account["userId"], accessToken = (string)account["accessToken"];
            bool valid = !string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(accessToken);
            if (idpCode == "zd3")
                valid = valid && deviceTokens.TryGetValue(accessToken, out var deviceId) && deviceId == userId;
            else if (idpCode == "agc")
                valid = valid && accessToken == account["publicKeyUrl"] + "^" + account["signature"] + "^" + account["salt"] + "^" + account["timestamp"];
            else if (idpCode == "s")
                valid = valid && !string.IsNullOrEmpty((string)account["gspAppId"]) && !string.IsNullOrEmpty((string)account["gspAppSecret"]);
            if (!valid) return Reply.Error(401, "account rejected");

            string playerId;
            if (!accounts.TryGetValue(idpCode + "|" + userId, out playerId))
                playerId = (string)AddPlayer("p" + (players.Count + 1), idpCode, userId, (string)body["lang"] ?? "en")["playerId"];
            if (!messageBoxes.ContainsKey(playerId)) messageBoxes[playerId] = StartingMessages();
            session.PlayerId = playerId;

            (string playerId, long expiry) saved;
            var zat = (string)body["zat"];
            var content = zat != null && tokens.TryGetValue(zat, out saved) && saved.playerId == playerId && saved.expiry > Now
                ? new JObject { ["zat"] = zat, ["zatExpiryTime"] = saved.expiry }
                : IssueZat(playerId);
            content["player"] = PublicPlayer(players[playerId]);
            return new Reply { content = content };
        }

        #endregion

        #region Leaderboard

        Dictionary<string, long> Season(string board, int season)
        {
            Dictionary<string, long> table;
            if (season < 0) return lastScores.TryGetValue(board, out table) ? table : lastSeasonOf;
            return scores.TryGetValue(board, out table) ? table : new Dictionary<string, long>();
        }

        JObject Row(KeyValuePair<string, long> entry, int rank) => new JObject {
            ["playerId"] = entry.Key, ["rank"] = rank, ["score"] = entry.Value,
            ["property"] = properties.TryGetValue(entry.Key, out var p) ? p.DeepClone() : new JObject() };

        static List<KeyValuePair<string, long>> Ordered(Dictionary<string, long> table) =>
            table.OrderByDescending(x => x.Value).ThenBy(x => x.Key).ToList();

        Reply GetRank(JObject body)
        {
            int season = (int)body["season"];
            var ordered = Ordered(Season((string)body["leaderboardId"], season));
            int index = ordered.FindIndex(x => x.Key == (string)body["playerId"]);
            if (index < 0) return Reply.Error(404, "no ranking");
            var row = Row(ordered[index], index + 1);
            row["seasonSeq"] = season < 0 ? seasonSeq - 1 : seasonSeq;
            row["cardinality"] = ordered.Count;
            return new Reply { content = row };
        }

        Reply GetRankedScores(JObject body)
        {
            int season = (int)body["season"], begin = Math.Max(1, (int)body["begin"]), end = (int)body["end"];
            var ordered = Ordered(Season((string)body["leaderboardId"], season));
            var rows = ordered.Select((x, i) => Row(x, i + 1)).Skip(begin - 1).Take(Math.Max(0, end - begin + 1));
            return new Reply { content = new JObject { ["seasonSeq"] = season < 0 ? seasonSeq - 1 : seasonSeq, ["cardinality"] = ordered.Count, ["scores"] = new JArray(rows) } };
        }

        #endregion

        #region Messages, promotions and coupons

        static readonly string[] stateNames = { "Unread", "Read", "Expired", "Deleted" };

        static List<JObject> StartingMessages()
        {
            long expiry = Now + 7L * 24 * 3600 * 1000;
            JObject Message(int seq, string sender, string title, string state, JArray items) => new JObject {
                ["messageId"] = "m" + seq, ["messageBoxId"] = "inbox", ["seq"] = seq, ["senderId"] = sender, ["title"] = title,
                ["body"] = title + " body", ["state"] = state, ["expiredTime"] = expiry, ["items"] = items ?? new JArray() };
            return new List<JObject> {
                Message(4, "coupon", "Gift", "Unread", new JArray(new JObject { ["itemId"] = "i1", ["itemCode"] = "gold", ["quantity"] = 100, ["validityTime"] = expiry, ["expiredTime"] = expiry, ["state"] = "Unconfirmed" })),
                Message(3, "admin", "Maintenance", "Unread", null),
                Message(2, "notice", "Update", "Read", null),
                Message(1, "promotion", "Sale", "Unread", null),
            };
        }

        Reply Messages(string playerId, string uri, JObject body)
        {
            var box = messageBoxes[playerId];
            var boxId = (string)body["messageBoxId"];
            var ids = body["messageIds"]?.Select(x => (string)x).ToList();
            switch (uri)
            {
                case "session://v2/message/load":
                    int states = (int)body["states"], count = (int)body["count"];
                    long pageKey = (long)body["pageKey"];
                    var matching = box.Where(m => (string.IsNullOrEmpty(boxId) || (string)m["messageBoxId"] == boxId)
                        && (states & (1 << Array.IndexOf(stateNames, (string)m["state"]))) != 0).ToList();
                    var page = matching.Where(m => (long)m["seq"] < pageKey).Take(count).ToList();
                    bool more = page.Count > 0 && matching.Any(m => (long)m["seq"] < (long)page.Last()["seq"]);
                    return new Reply { content = new JObject { ["messages"] = new JArray(page), ["nextPageKey"] = more ? (long)page.Last()["seq"] : -1L, ["maxCount"] = count, ["totalCount"] = matching.Count } };
                case "session://v2/message/unreadCount":
                    return new Reply { content = new JObject { ["count"] = box.Count(m => (string)m["state"] == "Unread" && (string.IsNullOrEmpty(boxId) || (string)m["messageBoxId"] == boxId)) } };
                case "session://v2/message/markAsRead":
                    foreach (var m in box.Where(m => ids.Contains((string)m["messageId"]) && (string)m["state"] == "Unread"))
                    {
                        m["state"] = "Read";
                        m["confirmedTime"] = Now;
                    }
                    return new Reply();
                case "session://v2/message/delete":
                    foreach (var m in box.Where(m => ids.Contains((string)m["messageId"]))) m["state"] = "Deleted";
                    return new Reply();
            }
            return Reply.Error(404, "unknown message call");
        }

        static readonly JObject[] Promotions = {
            new JObject { ["seq"] = 1, ["name"] = "Spring sale", ["beginTime"] = 1767225600000L, ["endTime"] = 1893456000000L, ["linkUrl"] = "http://127.0.0.1/promo/1",
                ["verticalImageUrl"] = "http://127.0.0.1/promo/1v.png", ["horizontalImageUrl"] = "http://127.0.0.1/promo/1h.png", ["applyType"] = "Click", ["hidden"] = false },
            new JObject { ["seq"] = 2, ["name"] = "Secret offer", ["beginTime"] = 1767225600000L, ["endTime"] = 1893456000000L, ["linkUrl"] = "http://127.0.0.1/promo/2",
                ["applyType"] = "Show", ["hidden"] = true },
        };

        static readonly JObject EndingPromotion = new JObject { ["seq"] = 3, ["name"] = "Farewell", ["beginTime"] = 1767225600000L, ["endTime"] = 1893456000000L, ["applyType"] = "None", ["hidden"] = false };

        static readonly string[] Coupons = { "WELCOME2026", "SPRING2026" };

        Reply UseCoupon(string playerId, string code)
        {
            if (!Coupons.Contains(code)) return Reply.Error(403, "invalid coupon");
            if (!usedCoupons.Add(code + "|" + playerId)) return Reply.Error(460, "coupon already used");
            return new Reply();
        }

        #endregion

        #region Game server

        class GameServerBehavior : WebSocketBehavior
        {
            readonly PlatformServer server;
            public string PlayerId;
            public GameServerBehavior(PlatformServer server) { this.server = server; }

            /// <summary>The connection carries the app-login request in ?prereq=; it checks the zat and player.</summary>
            protected override void OnOpen()
            {
                var frame = JArray.Parse(Context.QueryString["prereq"]);
                var body = (JObject)frame[2];
                string playerId;
                lock (server.sync) playerId = (string)body["appId"] == AppId ? server.PlayerOfZat(body) : null;
                if (playerId != null)
                {
                    PlayerId = playerId;
                    lock (server.sync) server.gameSessions.Add(this);
                }
                // Sent a moment later: on .NET, websocket-sharp's client loses a message that lands
                // while its open handler runs (it hands it on with Delegate.BeginInvoke).
                var reply = new JArray(LoginUri, new JObject { ["txNo"] = frame[1]["txNo"] },
                    new JObject { ["status"] = playerId != null ? 200 : 401, ["desc"] = playerId != null ? "OK" : "invalid zat" }).ToString(Formatting.None);
                System.Threading.Tasks.Task.Delay(300).ContinueWith(_ =>
                {
                    Send(reply);
                    if (playerId == null) Context.WebSocket.Close();
                });
            }

            protected override void OnClose(CloseEventArgs e) { lock (server.sync) server.gameSessions.Remove(this); }

            /// <summary>A request comes back with its body as content.</summary>
            protected override void OnMessage(MessageEventArgs e)
            {
                var frame = JArray.Parse(e.Data);
                Send(new JArray(frame[0], new JObject { ["txNo"] = frame[1]["txNo"] },
                    new JObject { ["status"] = 200, ["desc"] = "OK", ["content"] = frame[2], ["player"] = PlayerId }).ToString(Formatting.None));
            }

            public void Push(string uri, JObject body) => Send(new JArray(uri, new JObject { ["txNo"] = new Random().Next(1, int.MaxValue) }, body).ToString(Formatting.None));
        }

        /// <summary>Sends a message from the game server to the player's game-server sessions.</summary>
        public int SendGameServerMessage(string playerId, string uri, JObject body)
        {
            List<GameServerBehavior> targets;
            lock (sync) targets = gameSessions.Where(s => s.PlayerId == playerId).ToList();
            foreach (var s in targets) s.Push(uri, body);
            return targets.Count;
        }

        #endregion
    }
}
