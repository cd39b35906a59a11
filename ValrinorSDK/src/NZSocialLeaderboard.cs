/*
 * Fetches ranking data for one leaderboard, limited to a given list of player IDs, for either the
 * current or the previous season. Each query has two forms. The blocking form sends leaderboardId
 * and playerIds through InterfaceBroker and parses the reply. The callback form runs the blocking
 * form through Async.RunAsync. Both blocking forms parse the reply the same way: each
 * "rankingInfos" entry becomes an NZRankingInfo, and "totalPlayerCount" and "seasonSeq" become
 * ints.
 */
using System.Collections.Generic;
using Valrinor.SDK.Internal;
using GalraLin.SDK;

namespace Valrinor.SDK
{
    public class NZSocialLeaderboard
    {
        public static NZResult<NZLeaderboard.NZRankingResponse> LoadSocialRankings(string leaderboardId, List<string> playerIds)
        {
            return InterfaceBroker.Request<NZLeaderboard.NZRankingResponse>("Valrinor://SocialLeaderboard.loadSocialRankings", () =>
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("leaderboardId", leaderboardId);
                dictionary.Add("playerIds", playerIds);
                return dictionary;
            }, (code, description, content) =>
            {
                // The response is created before the code check, so a non-success code still
                // returns a response object, holding whatever defaults NZRankingResponse sets.
                NZLeaderboard.NZRankingResponse nZRankingResponse = new NZLeaderboard.NZRankingResponse();
                if (code == NZResult.NZResultCode.Success)
                {
                    // On success, "rankingInfos" must be present as an object[] whose items are
                    // Dictionary<string, object>, or the lookup or the casts throw; an empty array
                    // just skips the loop.
                    if (((object[])content["rankingInfos"]).Length > 0)
                    {
                        foreach (object current in ((object[])content["rankingInfos"]))
                        {
                            nZRankingResponse.rankingInfos.Add(new NZLeaderboard.NZRankingInfo((Dictionary<string, object>)current));
                        }
                    }
                    // Convert.ToInt32 accepts any boxed numeric type, so a long 120 and a double
                    // 120.0 both become 120.
                    nZRankingResponse.totalPlayerCount = System.Convert.ToInt32(content["totalPlayerCount"]);
                    nZRankingResponse.seasonSeq = System.Convert.ToInt32(content["seasonSeq"]);
                }
                return nZRankingResponse;
            }).Acquire(true);
        }
        /// <summary>
        /// Hands the blocking overload's NZResult to callback via Async.RunAsync; leaderboardId and
        /// playerIds are captured by the lambda.
        /// </summary>
        public static void LoadSocialRankings(string leaderboardId, List<string> playerIds, System.Action<NZResult<NZLeaderboard.NZRankingResponse>> callback)
        {
            Async.RunAsync<NZLeaderboard.NZRankingResponse>(() => { return NZSocialLeaderboard.LoadSocialRankings(leaderboardId, playerIds); }, callback);
        }
        /// <summary>
        /// Identical to LoadSocialRankings except for the endpoint, so a change to the reply format
        /// must be applied to both parsers.
        /// </summary>
        public static NZResult<NZLeaderboard.NZRankingResponse> LoadSocialLastSeasonRankings(string leaderboardId, List<string> playerIds)
        {
            return InterfaceBroker.Request<NZLeaderboard.NZRankingResponse>("Valrinor://SocialLeaderboard.loadSocialLastSeasonRankings", () =>
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("leaderboardId", leaderboardId);
                dictionary.Add("playerIds", playerIds);
                return dictionary;
            }, (code, description, content) =>
            {
                NZLeaderboard.NZRankingResponse nZRankingResponse = new NZLeaderboard.NZRankingResponse();
                if (code == NZResult.NZResultCode.Success)
                {
                    if (((object[])content["rankingInfos"]).Length > 0)
                    {
                        foreach (object current in ((object[])content["rankingInfos"]))
                        {
                            nZRankingResponse.rankingInfos.Add(new NZLeaderboard.NZRankingInfo((Dictionary<string, object>)current));
                        }
                    }
                    nZRankingResponse.totalPlayerCount = System.Convert.ToInt32(content["totalPlayerCount"]);
                    nZRankingResponse.seasonSeq = System.Convert.ToInt32(content["seasonSeq"]);
                }
                return nZRankingResponse;
            }).Acquire(true);
        }
        public static void LoadSocialLastSeasonRankings(string leaderboardId, List<string> playerIds, System.Action<NZResult<NZLeaderboard.NZRankingResponse>> callback)
        {
            Async.RunAsync<NZLeaderboard.NZRankingResponse>(() => { return NZSocialLeaderboard.LoadSocialLastSeasonRankings(leaderboardId, playerIds); }, callback);
        }
    }
}
