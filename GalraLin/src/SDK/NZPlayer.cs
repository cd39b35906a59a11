using System;
using System.Collections.Generic;
using System.Diagnostics;
using GalraLin.Common;
using GalraLin.Internal;

namespace GalraLin.SDK
{
	// Player
	[Serializable()]
	public class NZPlayer : NZObject<string, object>
	{
		public enum NZPlayerResultCode
		{
			/// <summary>
			/// Numeric result codes the service sends back for player requests.
			/// </summary>
			PlayerPunishment = 461,
			PlayerUnregistered = 463,
		}

		// Variable
		private static readonly string keyPlayerId = "playerId";
		private static readonly string keyLanguageCode = "lang";
		private static readonly string keyCustomProperty = "customProperty";

		// Constructor
		internal NZPlayer() { }
		internal NZPlayer(Dictionary<string, object> dic) : base(dic) { }

		// Properties
		public string playerId { get { return this.GetValueOrDefault<string, string>(keyPlayerId, null); } }
		public string languageCode { get { return this.GetValueOrDefault<string, string>(keyLanguageCode, null); } }
		internal Dictionary<string, object> customProperty
		{
			// A missing key yields a fresh empty dictionary that is not stored, so adding to it
			// does nothing; assign through the setter instead.
			get { return this.GetValueOrDefault<string, Dictionary<string, object>>(keyCustomProperty, new Dictionary<string, object>()); }
			set { this[keyCustomProperty] = value; }
		}


		// Public method
		public override string ToString()
		{
			// The playerId is inserted without escaping, so a quote in it makes the JSON text
			// invalid.
			return "{" + string.Format("\"playerId\":\"{0}\",\"customProperty\":{1}", playerId, NZJson.ObjectToJson(customProperty)) + "}";
		}

		public string GetCustomProperty(string key)
		{
			if (customProperty == null) return null;
			if (!customProperty.ContainsKey(key)) return null;
			// The cast throws if the stored value is not a string.
			return (string)customProperty[key];
		}


		// Load players
		/// <summary>
		/// Gets information of players with playerIds.
		/// </summary>
		/// <param name="playerIds">playerIds</param>
		/// <param name="callback">callback</param>
		[ResponseId("players")]
		public static void LoadPlayers(List<string> playerIds, Action<NZResult, List<NZPlayer>> callback)
		{
			// Each guard reports its failure through the callback and returns; code 3002 is for an
			// unauthorised session and 4000 for bad arguments.
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), (List<NZPlayer>)null, callback)) return;
			if (NZCore.instance.AssertCallback(playerIds != null && playerIds.Count > 0, new NZResult(NZResult.NZResultCode.InvalidParameter, "playerIds is invalid"), (List<NZPlayer>)null, callback)) return;

			var sessionRequest = NZSessionRequest.LoadPlayersRequest(playerIds);
			NZCore.instance.SendRequest(sessionRequest, (result, content) =>
			{
				List<NZPlayer> players = null;
				try
				{
					if (result.isSuccess)
					{
						// On success the list is never null, even when the response has no
						// "players" key.
						players = new List<NZPlayer>();
						if (content.ContainsKey("players"))
						{
							var list = (List<object>)content["players"];
							// Each entry must be a dictionary, otherwise the cast throws and the
							// catch reports 4001 with a null list.
							foreach (Dictionary<string, object> x in list) { players.Add(new NZPlayer(x)); }
						}
						NZDebug.Debug("NZPlayer::LoadPlayers result : " + result.ToString());
					}
					else
					{
						NZDebug.Error("NZPlayer::LoadPlayers result : " + result.ToString());
					}
				}
				catch (Exception ex)
				{
					NZDebug.Exception(ex);
					result = new NZResult(NZResult.NZResultCode.ClientException, ex.ToString());
					players = null;
				}

				if (callback != null) { callback(result, players); }
			});
		}

		/// <summary>
		/// Gets information of players with idpIds.
		/// </summary>
		/// <param name="idpIds">idpIds</param>
		/// <param name="callback">callback</param>
		[ResponseId("players")]
		public static void LoadPlayersWithIdpIds(List<string> idpIds, Action<NZResult, Dictionary<string, NZPlayer>> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), (Dictionary<string, NZPlayer>)null, callback)) return;
			if (NZCore.instance.AssertCallback(idpIds != null && idpIds.Count > 0, new NZResult(NZResult.NZResultCode.InvalidParameter, "idpIds is invalid"), (Dictionary<string, NZPlayer>)null, callback)) return;

			// The provider code comes from the signed-in account, so the ids are taken to belong
			// to that same provider.
			var sessionRequest = NZSessionRequest.LoadPlayersWithIdpIdsRequest(NZCore.instance.account.idpCode, idpIds);
			NZCore.instance.SendRequest(sessionRequest, (result, content) =>
			{
				Dictionary<string, NZPlayer> players = null;
				try
				{
					if (result.isSuccess)
					{
						players = new Dictionary<string, NZPlayer>();
						if (content.ContainsKey("players"))
						{
							var list = (List<object>)content["players"];
							foreach (Dictionary<string, object> x in list)
							{
								var player = new NZPlayer(x);
								// Players without an "idpId" are skipped. If an id appears twice,
								// the first player wins.
								if (player.GetDictionary().ContainsKey("idpId"))
								{
									string idpId = (string)player.GetDictionary()["idpId"];
									if (!players.ContainsKey(idpId))
										players[idpId] = player;
								}
							}
						}
						NZDebug.Debug("NZPlayer::LoadPlayersWithIdpIds result : " + result.ToString());
					}
					else
					{
						NZDebug.Error("NZPlayer::LoadPlayersWithIdpIds result : " + result.ToString());
					}
				}
				catch (Exception ex)
				{
					NZDebug.Exception(ex);
					result = new NZResult(NZResult.NZResultCode.ClientException, ex.ToString());
					players = null;
				}

				if (callback != null) { callback(result, players); }
			});
		}
	}
}
