/*
 * Wraps promotion records from the server and the requests that fetch and apply them.
 * LoadPromotions fetches the starting or hidden list, and LoadEndingPromotion fetches a single
 * ending promotion; both build NZPromotion objects from the response dictionaries. Apply then
 * sends a record's sequence back. Each request callback turns client-side exceptions into
 * ClientException and invokes the caller's callback, when not null, once with the result and
 * whatever was built.
 */
using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.Internal;

namespace GalraLin.SDK {

	public sealed class NZPromotion : NZObject<string, object> {
		private static readonly string keySequence = "seq";
		private static readonly string keyName = "name";
		private static readonly string keyBeginTime = "beginTime";
		private static readonly string keyEndTime = "endTime";
		private static readonly string keyLinkUrl = "linkUrl";
		private static readonly string keyPortraitImageUrl = "verticalImageUrl";
		private static readonly string keyLandscapeImageUrl = "horizontalImageUrl";
		private static readonly string keyApplyType = "applyType";

		private static readonly string keyApplyTypeShow = "SHOW";
		private static readonly string keyApplyTypeClick = "CLICK";
		private static readonly string keyApplyTypeNone = "NONE";

		/// <summary>
		/// Response keys under which the list and the single ending promotion arrive.
		/// </summary>
		private const string keyPromotions = "promotions";
		private const string keyPromotion = "promotion";

		public enum NZPromotionType {
			Starting,
			Ending,
			Hidden
		}

		public enum NZPromotionApplyType {
			None,
			Click,
			Show
		}

		/// <summary>
		/// The public constructor lets callers build a promotion from any dictionary; each property
		/// reads its key from it on access.
		/// </summary>
		public NZPromotion(Dictionary<string, object> dic) : base(dic) {
		}

		public int sequence {
			// Reads as -1 when seq is missing.
			get { return this.GetValueOrDefault(keySequence, -1); }
		}

		public string name {
			get { return this.GetValueOrDefault<string, string>(keyName, null); }
		}

		public long beginTime {
			get { return this.GetValueOrDefault(keyBeginTime, -1L); }
		}

		public long endTime {
			get { return this.GetValueOrDefault(keyEndTime, -1L); }
		}

		public string linkUrl {
			get { return this.GetValueOrDefault<string, string>(keyLinkUrl, null); }
		}

		public string portraitImageUrl {
			get { return this.GetValueOrDefault<string, string>(keyPortraitImageUrl, null); }
		}
		
		public string landscapeImageUrl {
			get { return this.GetValueOrDefault<string, string>(keyLandscapeImageUrl, null); }
		}

		public NZPromotionApplyType applyType {
			get { return this.GetValueOrDefault(keyApplyType, NZPromotionApplyType.None); }
		}

		[ResponseId("promotions")]
		public static void LoadPromotions(NZPromotionType promotionType, Action<NZResult, List<NZPromotion>> callback) {
			// When AssertCallback returns true, the method stops here without sending a request.
			// The authorization check runs before the type check.
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback))
				return;

			// Only Starting and Hidden are accepted; Ending promotions come from
			// LoadEndingPromotion, which returns one record instead of a list.
			if (NZCore.instance.AssertCallback(promotionType == NZPromotionType.Starting || promotionType == NZPromotionType.Hidden, new NZResult(NZResult.NZResultCode.InvalidParameter, "type should be Starting or Hidden."), null, callback))
				return;

			// The server request takes only a hidden flag, so Starting maps to false and Hidden to
			// true.
			bool hidden = promotionType == NZPromotionType.Hidden;

			NZSessionRequest request = NZSessionRequest.LoadPromotionsRequest(hidden);
			NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
				List<NZPromotion> promotions = null;
				try {
					if (result.isSuccess) {
						// On success the list is non-null, and it is empty when the response has
						// no promotions key or an empty list. On failure it stays null.
						promotions = new List<NZPromotion>();

						if (content.ContainsKey(keyPromotions) && ((List<object>)(content[keyPromotions])).Count > 0) {
							List<object> promotionList = (List<object>)(content[keyPromotions]);
							if (promotionList != null) {
								// Each element is cast to Dictionary<string, object>. If one is
								// not, the cast throws, and the catch reports ClientException
								// while the list keeps the entries added so far.
								foreach (Dictionary<string, object> promotionDic in promotionList) {
									promotions.Add(new NZPromotion(promotionDic));
								}
							}
						}

						NZDebug.Debug("NZPromotion::LoadPromotions result : " + result);
					} else
						NZDebug.Error("NZPromotion::LoadPromotions result : " + result);
				} catch (System.Exception e) {
					NZDebug.Exception(e);
					// The exception text replaces the server result, so the callback sees
					// ClientException even if the request itself succeeded.
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}
				if (callback != null)
					callback(result, promotions);
			});
		}

		[ResponseId("promotion")]
		public static void LoadEndingPromotion(Action<NZResult, NZPromotion> callback) {
			NZSessionRequest request = NZSessionRequest.LoadEndingPromotionRequest();
			NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
				// Stays null on failure, when the key is absent, or when its value is null.
				NZPromotion promotion = null;
				try {
					if (result.isSuccess) {
						if (content.ContainsKey(keyPromotion)) {
							Dictionary<string, object> promotionDic = (Dictionary<string, object>)(content[keyPromotion]);
							if (promotionDic != null)
								promotion = new NZPromotion(promotionDic);
						}

						NZDebug.Debug("NZPromotion::LoadEndingPromotion result : " + result);
					} else
						NZDebug.Error("NZPromotion::LoadEndingPromotion result : " + result);
				} catch (System.Exception e) {
					NZDebug.Exception(e);
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}
				if (callback != null)
					callback(result, promotion);
			});
		}
		
		public void Apply(Action<NZResult> callback) {
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback))
				return;

			// The request carries only this record's sequence, so a promotion built from a
			// dictionary without seq is applied with -1.
			NZSessionRequest request = NZSessionRequest.ApplyRequest(this.sequence);
			NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
				try {
					if (result.isSuccess)
						NZDebug.Debug("NZPromotion::Apply result : " + result);
					else
						NZDebug.Error("NZPromotion::Apply result : " + result);
				} catch (System.Exception e) {
					NZDebug.Exception(e);
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}
				if (callback != null)
					callback(result);
			});
		}
		
	}

}
