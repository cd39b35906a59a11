/*
 * Leaderboard client API for reporting scores, saving ranking properties, and loading either the
 * player's own ranking or a range of rankings for the current or last season. Each method first
 * checks authorization through NZCore.AssertCallback, plus a non-empty leaderboard id where the
 * method takes one. It then sends an NZSessionRequest and handles the reply in a lambda. Load
 * methods always create a response object, fill it only on success from "seasonSeq", "cardinality"
 * and the ranking data, and hand it to the callback even on failure. Parsing exceptions are logged
 * and turn the result into ClientException.
 */
using System;
using System.Runtime;
using System.Collections.Generic;
using GalraLin;
using GalraLin.Common;
using GalraLin.Internal;

namespace GalraLin.SDK
{
	public sealed class NZLeaderboard
	{
		/// <summary>
		/// Adds last-season fields to a ranking entry, read from the same wrapped dictionary
		/// through GetEnumValueOrDefault, with -1 as the default for each.
		/// </summary>
		public class NZExtendedRankingInfo : NZRankingInfo
		{
			/// <summary>
			/// Dictionary keys for the three last-season values.
			/// </summary>
			static readonly string keyLastSeasonRanking = "lastSeasonRanking";
			static readonly string keyLastSeasonScore = "lastSeasonScore";
			static readonly string keyLastSeasonNo = "lastSeasonNo";

			internal NZExtendedRankingInfo(Dictionary<string, object> dic): base(dic)
			{

			}

			// 마지막 시즌 랭킹 정보
			public int lastSeasonRanking
			{
				get { return this.GetEnumValueOrDefault(keyLastSeasonRanking, -1); }
			}

			public long lastSeasonScore
			{
				get { return this.GetEnumValueOrDefault(keyLastSeasonScore, -1L); }
			}

			public int lastSeasonNo
			{
				get { return this.GetEnumValueOrDefault(keyLastSeasonNo, -1); }
			}
		}

		//Response
		public class NZMyRankingResponse						
		{
            /// <summary>
            /// totalPlayerCount is filled from "cardinality", and rankingInfo wraps the whole
            /// response content; if the request fails, these keep 0 and null.
            /// </summary>
            public int totalPlayerCount { get; internal set; }
			public int seasonSeq { get; internal set; }
			public NZRankingInfo rankingInfo { get; internal set; }
		}

		/// <summary>
		/// One ranking entry that wraps a server dictionary; each getter reads by key with a
		/// default, so missing fields give null or -1 instead of an exception.
		/// </summary>
		public class NZRankingInfo : NZObject<string, object>
		{
			static readonly string keyPlayerId = "playerId";
			static readonly string keyRank = "rank";
			static readonly string keyScore = "score";
			/// <summary>
			/// Ranking properties are stored under "property", the same data SaveRankingProperty
			/// and SaveRankingProperties send.
			/// </summary>
			static readonly string keyRankingProperties = "property";

			internal NZRankingInfo(Dictionary<string, object> dic) : base(dic)
			{		}

			public bool isLocalPlayer
			{
				get {
					// Without a current player this is false; when one exists, two null ids also
					// compare equal and yield true.
					if(NZLocalPlayer.currentPlayer != null)
						return playerId == NZLocalPlayer.currentPlayer.playerId;
					return false;
				}
			}

			public string playerId
			{
				get{ return this.GetValueOrDefault<string, string>(keyPlayerId, null); }
			}

			public Dictionary<string, object> rankingProperties
			{
				// A new empty dictionary is built on every read as the default, so callers never
				// share it.
				get{ return this.GetValueOrDefault(keyRankingProperties, new Dictionary<string, object>()); }
			}

			public int rank
			{
				// rank and score both default to -1, which callers can use to spot an entry
				// without that field.
				get{ return this.GetValueOrDefault(keyRank, -1); }
			}

			public long score
			{
				get{ return this.GetValueOrDefault(keyScore, -1L); }
			}
		}

		//Response
		public class NZRankingResponse 
		{
            public int totalPlayerCount { get; internal set; }
            public int seasonSeq { get; internal set; }
            /// <summary>
            /// This starts empty, so a failed load hands the callback an empty list instead of
            /// null.
            /// </summary>
            public List<NZRankingInfo> rankingInfos { get; internal set; }

            public NZRankingResponse() => 
				rankingInfos = new List<NZRankingInfo>();
		}

		/// <summary>
		/// Only the result reaches the callback; NZCore's authData goes into the request together
		/// with the leaderboard id and score.
		/// </summary>
		public static void ReportScore(string leaderboardId, long score, Action<NZResult> callback)
		{
			if(NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized),callback))
				return;

			if(NZCore.instance.AssertCallback<NZResult>(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"),callback))
				return;
			
			NZSessionRequest request = NZSessionRequest.ReportScoreRequest(NZCore.instance.authData, leaderboardId, score);
			NZCore.instance.SendRequest(request, (result, content) => {
				try
				{
					if(result.isSuccess)
						NZDebug.Debug("NZLeaderBoard::ReportScore result : "+ result.ToString());
					else
						NZDebug.Error("NZLeaderBoard::ReportScore result : "+ result.ToString());

				}
				catch (Exception e)
				{
					NZDebug.Exception(e);
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}

				if(callback != null)
					callback(result);
			});
		}

		/// <summary>
		/// Wraps one key/value pair into a one-entry dictionary and sends the same PutProperty
		/// request as SaveRankingProperties, with no leaderboard id involved.
		/// </summary>
		public static void SaveRankingProperty(string key, string value, Action<NZResult> callback)
		{
			if(NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized),callback))
				return;
			
			NZAuthData authData = NZCore.instance.authData;
            // A null key makes the dictionary initializer throw ArgumentNullException before any
            // request is sent.
            NZSessionRequest request = NZSessionRequest.PutProperty(authData, new Dictionary<string, object>{
				 {key, value}
			});
			NZCore.instance.SendRequest(request, (result, content) => {
				try
				{
					if(result.isSuccess)
						NZDebug.Debug("NZLeaderBoard::SaveRankingProperty result : "+ result.ToString());
					else
						NZDebug.Error("NZLeaderBoard::SaveRankingProperty result : "+ result.ToString());

				}
				catch (Exception e)
				{
					NZDebug.Exception(e);
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}

				if(callback != null)
					callback(result);
			});
		}

		public static void SaveRankingProperties(Dictionary<string, object> properties, Action<NZResult> callback)
		{
			if(NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized),callback))
				return;
			
			// The properties are passed through as given, with no null or empty check in this
			// method.
			NZSessionRequest request = NZSessionRequest.PutProperty(NZCore.instance.authData, properties);
			NZCore.instance.SendRequest(request, (result, content) => {
				try
				{
					if(result.isSuccess)
						NZDebug.Debug("NZLeaderBoard::SaveRankingProperties result : "+ result.ToString());
					else
						NZDebug.Error("NZLeaderBoard::SaveRankingProperties result : "+ result.ToString());

				}
				catch (Exception e)
				{
					NZDebug.Exception(e);
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}

				if(callback != null)
					callback(result);
			});
		}

		[ResponseId("")]
		public static void LoadMyRanking(string leaderboardId, Action<NZResult, NZMyRankingResponse> callback)
		{
			if(NZCore.instance.AssertCallback<NZResult, NZMyRankingResponse>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback))
				return;

			if(NZCore.instance.AssertCallback<NZResult, NZMyRankingResponse>(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, callback))
				return;

			// This method differs from LoadMyLastSeasonRanking only in passing 0 here where that
			// method passes -1.
			NZSessionRequest request = NZSessionRequest.GetRankRequest(NZCore.instance.authData.playerId, leaderboardId, 0);
			NZCore.instance.SendRequest(request, (result, content) => {
				NZMyRankingResponse resp = null;
				// The response is created before the result is checked, so the callback always
				// receives a non-null object whose fields stay 0 and null on failure.
				resp = new NZMyRankingResponse();
				try
				{
					if(result.isSuccess)
					{
						NZDebug.Debug("NZLeaderBoard::LoadMyRanking result : "+ result.ToString());
						// A missing key or an unconvertible value throws here, and the catch turns
						// the result into ClientException; if "seasonSeq" parses but "cardinality"
						// is missing, seasonSeq stays set and rankingInfo stays null.
						resp.seasonSeq = Convert.ToInt32(content["seasonSeq"]);
						resp.totalPlayerCount = Convert.ToInt32(content["cardinality"]);

						// The whole top-level content is wrapped, so playerId, rank, score and
						// property are read directly from the reply.
						resp.rankingInfo = new NZRankingInfo(content);
					}

					else
						NZDebug.Error("NZLeaderBoard::LoadMyRanking result : "+ result.ToString());

				}
				catch (Exception e)
				{
					NZDebug.Exception(e);
					// Only the result is replaced; whatever resp holds so far is still passed to
					// the callback.
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}

				if(callback != null)
					callback(result, resp);
			});
		} 

		[ResponseId("")]
		public static void LoadMyLastSeasonRanking(string leaderboardId, Action<NZResult, NZMyRankingResponse> callback)
		{
			if(NZCore.instance.AssertCallback<NZResult, NZMyRankingResponse>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback))
				return;
			
			if(NZCore.instance.AssertCallback<NZResult, NZMyRankingResponse>(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, callback))
				return;

			// -1 here is the only difference from LoadMyRanking's request.
			NZSessionRequest request = NZSessionRequest.GetRankRequest(NZCore.instance.authData.playerId, leaderboardId, -1);
			NZCore.instance.SendRequest(request, (result, content) => {
				NZMyRankingResponse resp = null;
				resp = new NZMyRankingResponse();
				try
				{
					if(result.isSuccess)
					{
						// The log label names LoadMyRanking, so log lines from this method read
						// the same as that method's.
						NZDebug.Debug("NZLeaderBoard::LoadMyRanking result : "+ result.ToString());
						resp.seasonSeq = Convert.ToInt32(content["seasonSeq"]);
						resp.totalPlayerCount = Convert.ToInt32(content["cardinality"]);

						resp.rankingInfo = new NZRankingInfo(content);
					}

					else
						NZDebug.Error("NZLeaderBoard::LoadMyRanking result : "+ result.ToString());

				}
				catch (Exception e)
				{
					NZDebug.Exception(e);
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}

				if(callback != null)
					callback(result, resp);
			});
		} 

		[ResponseId("")]
		public static void LoadRankings(string leaderboardId, int beginRanking, int endRanking, Action<NZResult, NZRankingResponse> callback)
		{
			if(NZCore.instance.AssertCallback<NZResult, NZRankingResponse>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback))
				return;
			
			if(NZCore.instance.AssertCallback<NZResult, NZRankingResponse>(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, callback))
				return;
			
			// beginRanking and endRanking go to the request unchecked, with 0 as the season
			// argument; LoadLastSeasonRankings passes -1 there instead.
			NZSessionRequest request = NZSessionRequest.GetRankedScoresRequest(leaderboardId, 0, beginRanking, endRanking);
			NZCore.instance.SendRequest(request, (result, content) => {
				NZRankingResponse resp = null;
				resp = new NZRankingResponse();
				try
				{
					if(result.isSuccess)
					{
						NZDebug.Debug("NZLeaderBoard::LoadRankings result : "+ result.ToString());
						resp.seasonSeq = Convert.ToInt32(content["seasonSeq"]);
						resp.totalPlayerCount = Convert.ToInt32(content["cardinality"]);
						// "scores" must be a List<object> of dictionaries; if, for example, the
						// third element is not a dictionary, the two entries already added remain
						// and the result becomes ClientException.
						foreach (var scoreInfo in (List<object>)content["scores"])
						{
							resp.rankingInfos.Add(new NZRankingInfo((Dictionary<string, object>)scoreInfo));
						}

						
					}

					else
						NZDebug.Error("NZLeaderBoard::LoadRankings result : "+ result.ToString());

				}
				catch (Exception e)
				{
					NZDebug.Exception(e);
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}

				if(callback != null)
					callback(result, resp);
			});
		}

		[ResponseId("")]
		public static void LoadLastSeasonRankings(string leaderboardId, int beginRanking, int endRanking, Action<NZResult, NZRankingResponse> callback)
		{
			if(NZCore.instance.AssertCallback<NZResult, NZRankingResponse>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback))
				return;
			
			if(NZCore.instance.AssertCallback<NZResult, NZRankingResponse>(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, callback))
				return;
			
			// This matches LoadRankings except for the -1 season argument.
			NZSessionRequest request = NZSessionRequest.GetRankedScoresRequest(leaderboardId, -1, beginRanking, endRanking);
			NZCore.instance.SendRequest(request, (result, content) => {
				NZRankingResponse resp = null;
				resp = new NZRankingResponse();
				try
				{
					if(result.isSuccess)
					{
						// The log label reads LoadRankings, so the two range loads share log text.
						NZDebug.Debug("NZLeaderBoard::LoadRankings result : "+ result.ToString());
						resp.seasonSeq = Convert.ToInt32(content["seasonSeq"]);
						resp.totalPlayerCount = Convert.ToInt32(content["cardinality"]);
						foreach (var scoreInfo in (List<object>)content["scores"])
						{
							resp.rankingInfos.Add(new NZRankingInfo((Dictionary<string, object>)scoreInfo));
						}					
						
					}

					else
						NZDebug.Error("NZLeaderBoard::LoadRankings result : "+ result.ToString());

				}
				catch (Exception e)
				{
					NZDebug.Exception(e);
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}

				// The callback receives resp even when the result is a failure, so callers should
				// check the result before reading rankingInfos.
				if(callback != null)
					callback(result, resp);
			});
		}
	}
}
