using System.Collections.Generic;
using Valrinor.SDK.Internal;
using GalraLin.SDK;

namespace Valrinor.SDK
{
    /// <summary>
    /// Static entry point for leaderboard requests, with nested types that carry the parsed
    /// results.
    /// </summary>
    public class NZLeaderboard
    {
        /// <summary>
        /// Result of a single player's ranking lookup. The setters are internal, so only the SDK's
        /// parsers fill it. When the code is not Success, the fields stay at 0, 0 and null.
        /// </summary>
        public class NZMyRankingResponse
        {
            #region Properties

            public int totalPlayerCount { get; internal set; }
            public int seasonSeq { get; internal set; }
            /// <summary>
            /// Null unless the request succeeded.
            /// </summary>
            public NZRankingInfo rankingInfo { get; internal set; }

            #endregion
        }

        /// <summary>
        /// Read-only view over one ranking entry's dictionary. Each property looks up its key on
        /// every access and falls back to a default when the key is absent.
        /// </summary>
        public class NZRankingInfo : NZObject<string, object>
        {
            #region Variables

            static readonly string keyPlayerId = "playerId";
            static readonly string keyRank = "rank";
            static readonly string keyScore = "score";
            /// <summary>
            /// The rankingProperties property reads this key, whose name differs from the
            /// property's name.
            /// </summary>
            static readonly string keyRankingProperties = "property";

            #endregion

            #region Override Methods

            /// <summary>
            /// SDK 내부에서 생성할 수 있는 클래스입니다.
            /// </summary>
            internal NZRankingInfo(Dictionary<string, object> dic) : base(dic)
            {
            }

            #endregion

            #region Properties

            /// <summary>
            /// False when no current player is set. Otherwise it compares this entry's playerId
            /// string with the current player's id.
            /// </summary>
            public bool isLocalPlayer => NZLocalPlayer.currentPlayer != null && playerId == NZLocalPlayer.currentPlayer.playerId;
            
            /// <summary>
            /// Null when the entry has no player id.
            /// </summary>
            public string playerId => this.GetValueOrDefault<string, string>(keyPlayerId, null);

            /// <summary>
            /// When the key is absent, each access returns a new empty dictionary. Adding to that
            /// dictionary does not store anything in the entry.
            /// </summary>
            public Dictionary<string, object> rankingProperties =>
                this.GetValueOrDefault<string, Dictionary<string, object>>(keyRankingProperties,
                    new Dictionary<string, object>());

            /// <summary>
            /// -1 means the entry carries no rank value.
            /// </summary>
            public int rank => this.GetValueOrDefault<string, int>(keyRank, -1);

            /// <summary>
            /// -1 means the entry carries no score value.
            /// </summary>
            public long score => this.GetValueOrDefault<string, long>(keyScore, -1);

            #endregion
        }

        /// <summary>
        /// Result of a range lookup. rankingInfos keeps the order in which the entries arrive in
        /// content.
        /// </summary>
        public class NZRankingResponse
        {
            #region Constructor

            public NZRankingResponse()
            {
                // Built here, so a failed request or an empty result gives callers an empty list
                // rather than null.
                rankingInfos = new List<NZRankingInfo>();
            }

            #endregion

            #region Properties

            public int totalPlayerCount { get; internal set; }
            public int seasonSeq { get; internal set; }
            public List<NZRankingInfo> rankingInfos { get; internal set; }

            #endregion
        }

        /// <summary>
        /// Sends only the leaderboard id and score. There is no parser, so the caller gets a plain
        /// NZResult.
        /// </summary>
        public static NZResult ReportScore(string leaderboardId, long score)
        {
            return InterfaceBroker.Request("Valrinor://Leaderboard.reportScore", () => new Dictionary<string, object>
            {
                {"leaderboardId", leaderboardId},
                {"score", score},
            }).Acquire();
        }

        /// <summary>
        /// Callback form of ReportScore.
        /// </summary>
        public static void ReportScore(string leaderboardId, long score, System.Action<NZResult> callback)
        {
            Async.RunAsync(() => ReportScore(leaderboardId, score), callback);
        }

        /// <summary>
        /// Sends a single key/value pair. Unlike the score and load calls, it carries no
        /// leaderboard id.
        /// </summary>
        public static NZResult SaveRankingProperty(string key, object value)
        {
            return InterfaceBroker.Request("Valrinor://Leaderboard.saveRankingProperty", () => new Dictionary<string, object>
            {
                {"key", key},
                {"value", value},
            }).Acquire();
        }

        /// <summary>
        /// Callback form of SaveRankingProperty.
        /// </summary>
        public static void SaveRankingProperty(string key, object value, System.Action<NZResult> callback)
        {
            Async.RunAsync(() => SaveRankingProperty(key, value), callback);
        }

        /// <summary>
        /// The whole dictionary goes under the single "properties" parameter.
        /// </summary>
        public static NZResult SaveRankingProperties(Dictionary<string, object> properties)
        {
            return InterfaceBroker.Request("Valrinor://Leaderboard.saveRankingProperties", () => new Dictionary<string, object>
            {
                {"properties", properties},
            }).Acquire();
        }

        /// <summary>
        /// Callback form of SaveRankingProperties.
        /// </summary>
        public static void SaveRankingProperties(Dictionary<string, object> properties, System.Action<NZResult> callback)
        {
            Async.RunAsync(() => SaveRankingProperties(properties), callback);
        }

        /// <summary>
        /// Fetches the current player's ranking on one leaderboard and parses it into
        /// NZMyRankingResponse.
        /// </summary>
        public static NZResult<NZMyRankingResponse> LoadMyRanking(string leaderboardId)
        {
            return InterfaceBroker.Request("Valrinor://Leaderboard.loadMyRanking", () => new Dictionary<string, object>
            {
                {"leaderboardId", leaderboardId}
            }, (code, description, content) =>
            {
                var response = new NZMyRankingResponse();
                if (code == (int) NZResult.NZResultCode.Success)
                {
                    // (int) on an object unboxes directly, so these values must arrive as boxed
                    // ints. A boxed long here would throw InvalidCastException.
                    response.seasonSeq = (int) content["seasonSeq"];
                    response.totalPlayerCount = (int) content["totalPlayerCount"];
                    // content["rankingInfo"] must be a Dictionary<string, object>. The new
                    // NZRankingInfo reads that dictionary itself rather than copying it.
                    response.rankingInfo = new NZRankingInfo((Dictionary<string, object>) content["rankingInfo"]);
                }

                return response;
            }).Acquire();
        }

        /// <summary>
        /// scoreCode is forwarded as the leaderboard id.
        /// </summary>
        public static void LoadMyRanking(string scoreCode, System.Action<NZResult<NZMyRankingResponse>> callback)
        {
            Async.RunAsync(() => LoadMyRanking(scoreCode), callback);
        }

        /// <summary>
        /// Same parsing as LoadMyRanking, but it uses the last-season request URI.
        /// </summary>
        public static NZResult<NZMyRankingResponse> LoadMyLastSeasonRanking(string leaderboardId)
        {
            return InterfaceBroker.Request("Valrinor://Leaderboard.loadMyLastSeasonRanking", () => new Dictionary<string, object>
            {
                {"leaderboardId", leaderboardId}
            }, (code, description, content) =>
            {
                var response = new NZMyRankingResponse();
                if (code == (int) NZResult.NZResultCode.Success)
                {
                    response.seasonSeq = (int) content["seasonSeq"];
                    response.totalPlayerCount = (int) content["totalPlayerCount"];
                    response.rankingInfo = new NZRankingInfo((Dictionary<string, object>) content["rankingInfo"]);
                }

                return response;
            }).Acquire();
        }

        /// <summary>
        /// scoreCode is forwarded as the leaderboard id.
        /// </summary>
        public static void LoadMyLastSeasonRanking(string scoreCode, System.Action<NZResult<NZMyRankingResponse>> callback)
        {
            Async.RunAsync(() => LoadMyLastSeasonRanking(scoreCode), callback);
        }

        /// <summary>
        /// beginRanking and endRanking are passed through unchanged. No range check happens here.
        /// </summary>
        public static NZResult<NZRankingResponse> LoadRankings(string leaderboardId, int beginRanking, int endRanking)
        {
            return InterfaceBroker.Request("Valrinor://Leaderboard.loadRankings", () => new Dictionary<string, object>
            {
                {"leaderboardId", leaderboardId},
                {"beginRanking", beginRanking},
                {"endRanking", endRanking},
            }, (code, description, content) =>
            {
                var response = new NZRankingResponse();
                if (code == (int) NZResult.NZResultCode.Success)
                {
                    response.seasonSeq = (int) content["seasonSeq"];
                    response.totalPlayerCount = (int) content["totalPlayerCount"];
                    // content["rankingInfos"] must be an object[] whose elements are
                    // Dictionary<string, object>. An empty array adds nothing, which leaves the
                    // list empty.
                    if (((object[])content["rankingInfos"]).Length > 0)
                    {
                        foreach (var info in (object[])content["rankingInfos"])
                        {
                            // Entries are appended in array order. For example, a request for
                            // ranks 1 to 3 that returns three dictionaries yields three
                            // NZRankingInfo objects in that same order.
                            response.rankingInfos.Add(new NZRankingInfo((Dictionary<string, object>) info));
                        }
                    }
                }

                return response;
            }).Acquire();
        }

        /// <summary>
        /// Callback form of LoadRankings.
        /// </summary>
        public static void LoadRankings(string leaderboardId, int beginRanking, int endRanking, System.Action<NZResult<NZRankingResponse>> callback)
        {
            Async.RunAsync(() => LoadRankings(leaderboardId, beginRanking, endRanking), callback);
        }

        /// <summary>
        /// Same request shape and parsing as LoadRankings, but it uses the last-season URI.
        /// </summary>
        public static NZResult<NZRankingResponse> LoadLastSeasonRankings(string leaderboardId, int beginRanking, int endRanking)
        {
            return InterfaceBroker.Request("Valrinor://Leaderboard.loadLastSeasonRankings", () => new Dictionary<string, object>
            {
                {"leaderboardId", leaderboardId},
                {"beginRanking", beginRanking},
                {"endRanking", endRanking},
            }, (code, description, content) =>
            {
                var response = new NZRankingResponse();
                if (code == (int) NZResult.NZResultCode.Success)
                {
                    response.seasonSeq = (int) content["seasonSeq"];
                    response.totalPlayerCount = (int) content["totalPlayerCount"];
                    // Like the branch in LoadRankings, this needs an object[] of dictionaries, and
                    // an empty array leaves the list empty.
                    if (((object[])content["rankingInfos"]).Length > 0)
                    {
                        foreach (var info in (object[])content["rankingInfos"])
                        {
                            response.rankingInfos.Add(new NZRankingInfo((Dictionary<string, object>) info));
                        }
                    }
                }

                return response;
            }).Acquire();
        }

        /// <summary>
        /// Callback form of LoadLastSeasonRankings.
        /// </summary>
        public static void LoadLastSeasonRankings(string leaderboardId, int beginRanking, int endRanking, System.Action<NZResult<NZRankingResponse>> callback)
        {
            Async.RunAsync(() => LoadLastSeasonRankings(leaderboardId, beginRanking, endRanking), callback);
        }
    }
}
