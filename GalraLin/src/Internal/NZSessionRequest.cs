using System;
using System.Collections.Generic;
using System.Linq;

using GalraLin.Common;
using GalraLin.SDK;

namespace GalraLin.Internal
{
	/// <summary>
	/// One session frame, sent as the JSON array [uri, header, body]; the header carries txNo.
	/// </summary>
	public sealed class NZSessionRequest
	{
		private static readonly string keyTxNo = "txNo";

		public NZSessionRequest(string uri, Dictionary<string, object> header, Dictionary<string, object> body)
		{
			this.uri = uri;
			// A copy, so the txNo written into it stays this request's own.
			this.header = header == null ? new Dictionary<string, object>() : new Dictionary<string, object>(header);
			// Unlike the header, the body is kept by reference. Later writes to request.body, as
			// in ReportScoreRequest, therefore land in the frame.
			this.body = body ?? new Dictionary<string, object>();
		}

		public NZSessionRequest(string uri, Dictionary<string, object> body) : this(uri, null, body)
		{
		}

		public string uri { get; private set; }
		public Dictionary<string, object> header { get; private set; }
		public Dictionary<string, object> body { get; private set; }

		public int transactionNo
		{
			// With no txNo set yet, the dictionary indexer throws KeyNotFoundException. Convert
			// accepts the int that the setter stores.
			get { return Convert.ToInt32(header[keyTxNo]); }
			set { header[keyTxNo] = value; }
		}

		public string RequestString()
		{
			// The array order uri, header, body is the frame's layout, so the three must not be
			// reordered.
			return NZJson.ObjectToJson(new object[] { uri, header, body });
		}

		/// <summary>
		/// The frame escaped for a query string value, as the game server's ?prereq= takes it.
		/// </summary>
		public string EncodedRequestString()
		{
			// EscapeDataString percent-encodes reserved characters such as / : " , [ ], so the
			// whole JSON fits in one query value.
			return Uri.EscapeDataString(RequestString());
		}

		public override string ToString()
		{
			return RequestString();
		}

		#region Builders

		/// <summary>
		/// The configuration is read anew on each builder call, so its values are those current at
		/// the time of the call.
		/// </summary>
		private static NZConfiguration configuration { get { return NZCore.instance.configuration; } }

		private static Dictionary<string, object> AuthBody(NZAuthData authData)
		{
			// With a null authData both keys are still sent, each with a null value.
			return new Dictionary<string, object> { { "playerId", authData?.playerId }, { "zat", authData?.valrinorAccessToken } };
		}

		private static NZSessionRequest AuthRequest(string uri, NZAuthData authData, string key, object value)
		{
			var body = AuthBody(authData);
			// The indexer overwrites, so a key of "playerId" or "zat" would replace the auth
			// value.
			body[key] = value;
			return new NZSessionRequest(uri, body);
		}

		private static List<string> MessageIds(List<NZMessage> messages)
		{
			// Ids keep the list's order, and duplicates are kept as well.
			return messages.Select(x => x.messageId).ToList();
		}

		internal static NZSessionRequest InfodeskRequest()
		{
			// No auth fields are sent here, so this frame can go out before any login.
			return new NZSessionRequest("session://v2/app/infodesk", new Dictionary<string, object> {
				{ "appId", configuration.appId }, { "appVer", configuration.appVersion }, { "sdkVer", NZUnity.sdkVersion },
				{ "os", NZSystemInternal.instance.os }, { "market", configuration.market },
				{ "lang", NZSystemInternal.instance.languageCode }, { "deviceId", NZSystemInternal.instance.deviceId } });
		}

		internal static NZSessionRequest LoginRequest(NZAccount account, NZAuthData authData)
		{
			var body = new Dictionary<string, object> {
				{ "appId", configuration.appId }, { "appSecret", configuration.appSecret },
				{ "account", account.GetDictionary() }, { "deviceId", NZSystemInternal.instance.deviceId },
				{ "lang", NZSystem.languageCode } };
			// A null authData leaves the zat key out entirely, unlike AuthBody, which sends it as
			// null.
			if (authData != null) body["zat"] = authData.valrinorAccessToken;
			return new NZSessionRequest("session://v2/auth/login", body);
		}

		internal static NZSessionRequest LocalPlayerRequest(NZAuthData authData)
		{
			return new NZSessionRequest("session://v2/player/me", AuthBody(authData));
		}

		internal static NZSessionRequest ZATLogoutRequest(NZAuthData authData)
		{
			return new NZSessionRequest("session://v2/auth/logout", AuthBody(authData));
		}

		internal static NZSessionRequest ZATRefreshRequest(NZAuthData authData)
		{
			return new NZSessionRequest("session://v2/auth/refresh", AuthBody(authData));
		}

		internal static NZSessionRequest HeartbeatRequest(NZAuthData authData, long sequence, long interval)
		{
			var body = AuthBody(authData);
			// Both values go as long. For example, sequence 3 with interval 60000 gives seq 3 and
			// interval 60000 in the body.
			body["seq"] = sequence;
			body["interval"] = interval;
			return new NZSessionRequest("session://v2/app/heartbeat", body);
		}

		internal static NZSessionRequest registerWhitelistRequest(NZAuthData authData, string deviceNickname)
		{
			var body = AuthBody(authData);
			body["deviceId"] = NZSystemInternal.instance.deviceId;
			body["deviceNickname"] = deviceNickname;
			return new NZSessionRequest("session://v2/app/whitelist", body);
		}

		internal static NZSessionRequest SaveCustomPropertiesRequest(NZAuthData authData, Dictionary<string, string> properties)
		{
			return AuthRequest("session://v2/player/customProperty", authData, "customProperty", properties);
		}

		internal static NZSessionRequest SetLanguageCodeRequest(NZAuthData authData, string languageCode)
		{
			return AuthRequest("session://v2/player/lang", authData, "lang", languageCode);
		}

		internal static NZSessionRequest LoadPlayersRequest(List<string> playerIds)
		{
			// These player lookups are built without AuthBody, so they carry no playerId or zat.
			return new NZSessionRequest("session://v2/player/load", new Dictionary<string, object> { { "playerIds", playerIds } });
		}

		internal static NZSessionRequest LoadPlayersWithIdpIdsRequest(string idpCode, List<string> idpIds)
		{
			return new NZSessionRequest("session://v2/player/loadWithIdpIds", new Dictionary<string, object> { { "idpCode", idpCode }, { "idpIds", idpIds } });
		}

		internal static NZSessionRequest ReportScoreRequest(NZAuthData authData, string leaderboardId, long score)
		{
			// The score is added straight onto the built request's body. This works only because
			// the constructor keeps that body by reference.
			var request = AuthRequest("session://v2/leaderboard/reportScore", authData, "leaderboardId", leaderboardId);
			request.body["score"] = score;
			return request;
		}

		internal static NZSessionRequest PutProperty(NZAuthData authData, Dictionary<string, object> properties)
		{
			return AuthRequest("session://v2/leaderboard/putProperty", authData, "property", properties);
		}

		/// <summary>
		/// season 0 is the current season, -1 the one before.
		/// </summary>
		internal static NZSessionRequest GetRankRequest(string playerId, string leaderboardId, int season)
		{
			return new NZSessionRequest("session://v2/leaderboard/getRank", new Dictionary<string, object> {
				{ "playerId", playerId }, { "leaderboardId", leaderboardId }, { "season", season } });
		}

		internal static NZSessionRequest GetRankedScoresRequest(string leaderboardId, int season, int beginRanking, int endRanking)
		{
			return new NZSessionRequest("session://v2/leaderboard/getRankedScores", new Dictionary<string, object> {
				{ "leaderboardId", leaderboardId }, { "season", season }, { "begin", beginRanking }, { "end", endRanking } });
		}

		internal static NZSessionRequest LoadMessagesRequest(string messageBoxId, NZMessage.NZMessageState states, long pageKey, int count)
		{
			// The enum is sent as its integer value, not its name.
			return new NZSessionRequest("session://v2/message/load", new Dictionary<string, object> {
				{ "messageBoxId", messageBoxId }, { "states", (int)states }, { "pageKey", pageKey }, { "count", count } });
		}

		internal static NZSessionRequest LoadUnreadMessageCountsRequest(string messageBoxId)
		{
			return new NZSessionRequest("session://v2/message/unreadCount", new Dictionary<string, object> { { "messageBoxId", messageBoxId } });
		}

		internal static NZSessionRequest MarkAsReadMessagesRequest(List<NZMessage> messages)
		{
			return new NZSessionRequest("session://v2/message/markAsRead", new Dictionary<string, object> { { "messageIds", MessageIds(messages) } });
		}

		internal static NZSessionRequest DeleteMessagesRequest(List<NZMessage> messages)
		{
			return new NZSessionRequest("session://v2/message/delete", new Dictionary<string, object> { { "messageIds", MessageIds(messages) } });
		}

		internal static NZSessionRequest LoadPromotionsRequest(bool hidden)
		{
			return new NZSessionRequest("session://v2/promotion/load", new Dictionary<string, object> { { "hidden", hidden } });
		}

		internal static NZSessionRequest LoadEndingPromotionRequest()
		{
			// The null body becomes an empty dictionary in the constructor, so the frame carries
			// {}.
			return new NZSessionRequest("session://v2/promotion/ending", null);
		}

		internal static NZSessionRequest ApplyRequest(int sequence)
		{
			return new NZSessionRequest("session://v2/promotion/apply", new Dictionary<string, object> { { "seq", sequence } });
		}

		internal static NZSessionRequest UseCouponRequest(string couponCode)
		{
			return new NZSessionRequest("session://v2/coupon/use", new Dictionary<string, object> { { "couponCode", couponCode } });
		}

		internal static NZSessionRequest LogRequest(string code, string tag1, string tag2, Dictionary<string, object> logBody)
		{
			return new NZSessionRequest("session://v2/log/send", new Dictionary<string, object> {
				{ "code", code }, { "tag1", tag1 }, { "tag2", tag2 }, { "logBody", logBody } });
		}

		internal static NZSessionRequest EventLogRequest(string eventId, Dictionary<string, object> eventData)
		{
			return new NZSessionRequest("session://v2/log/event", new Dictionary<string, object> { { "eventId", eventId }, { "eventData", eventData } });
		}

		internal static NZSessionRequest WriteActionLogRequest(Dictionary<string, object> logBody)
		{
			// The five log writers differ only in their URI, and each nests the caller's
			// dictionary under "logBody".
			return new NZSessionRequest("session://v2/log/action", new Dictionary<string, object> { { "logBody", logBody } });
		}

		internal static NZSessionRequest WriteNetworkLogRequest(Dictionary<string, object> logBody)
		{
			return new NZSessionRequest("session://v2/log/network", new Dictionary<string, object> { { "logBody", logBody } });
		}

		internal static NZSessionRequest WriteRoundLogRequest(Dictionary<string, object> logBody)
		{
			return new NZSessionRequest("session://v2/log/round", new Dictionary<string, object> { { "logBody", logBody } });
		}

		internal static NZSessionRequest WriteItemLogRequest(Dictionary<string, object> logBody)
		{
			return new NZSessionRequest("session://v2/log/item", new Dictionary<string, object> { { "logBody", logBody } });
		}

		internal static NZSessionRequest WriteResourceLogRequest(Dictionary<string, object> logBody)
		{
			return new NZSessionRequest("session://v2/log/resource", new Dictionary<string, object> { { "logBody", logBody } });
		}

		#endregion
	}
}
