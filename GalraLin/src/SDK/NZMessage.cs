using System;
using System.Collections.Generic;
using System.Linq;

namespace GalraLin.SDK
{
	// Message
	public sealed partial class NZMessage : NZObject<string, object>
	{
		// NZMessageState
		[Flags]
		public enum NZMessageState
		{
			/// <summary>
			/// Flag values are powers of two so several states can be combined into one filter for
			/// LoadMessages.
			/// </summary>
			Unread = 1,
			Read = 2,
			Expired = 4,
			Deleted = 8,
		}

		// Variable
		private static readonly string keyMessage = "message";
		private static readonly string keyMessageId = "messageId";
		private static readonly string keyMessageBoxId = "messageBoxId";
		private static readonly string keyMessageState = "state";
		private static readonly string keySenderId = "senderId";
		private static readonly string keyTitle = "title";
		private static readonly string keyBody = "body";
		private static readonly string keyItems = "items";
		private static readonly string keyConfirmedTime = "confirmedTime";
		private static readonly string keyExpiryTime = "expiredTime";

                //拡張項目
                private static readonly string keyResourceMap = "resourceMap";

                /// <summary>
                /// Starting page key for LoadMessages; the largest long value.
                /// </summary>
                public static readonly long PageKeyInit = 9223372036854775807L; // Int64.MaxValue
		/// <summary>
		/// A response carrying this key has no further page; NZMessageResponse starts with it.
		/// </summary>
		public static readonly long PageKeyEnd = -1L;

		public static readonly string SenderIdCoupon = "coupon";
		public static readonly string SenderIdPromotion = "promotion";
		public static readonly string SenderIdAdmin = "admin";
		public static readonly string SenderIdNotice = "notice";
		public static readonly string SenderIdAchievement = "achievement";
		public static readonly string SenderIdTournament = "tournament";


		public NZMessage(Dictionary<string, object> dic) : base(dic)
		{
		}

		// Properties
		public string messageId { get { return this.GetValueOrDefault<string, string>(keyMessageId, null); } }
		public string messageBoxId { get { return this.GetValueOrDefault<string, string>(keyMessageBoxId, null); } }
		/// <summary>
		/// A missing state reads as Expired. The setter stores the enum name as text, so a flag
		/// combination is saved as a comma-separated list of names.
		/// </summary>
		public NZMessageState state
		{
			get { return this.GetValueOrDefault<string, NZMessageState>(keyMessageState, NZMessageState.Expired); }
			internal set { this[keyMessageState] = value.ToString(); }
		}
		public string senderId { get { return this.GetValueOrDefault<string, string>(keySenderId, null); } }
		public string title { get { return this.GetValueOrDefault<string, string>(keyTitle, null); } }
		public string body { get { return this.GetValueOrDefault<string, string>(keyBody, null); } }

		/// <summary>
		/// Builds a new list of NZItem wrappers on every read, so changes to the returned list are
		/// not stored. Returns null when the key is absent or the value is not a list; each entry
		/// must be a dictionary.
		/// </summary>
		public List<NZItem> items
		{
			get
			{
				var itemList = this.GetValueOrDefault<string, List<object>>(keyItems, null);
				if (itemList != null)
				{
					var result = new List<NZItem>();
					foreach (Dictionary<string, object> itemDic in itemList)
					{
						result.Add(new NZItem(itemDic));
					}
					return result;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Comes from the "confirmedTime" key; 0 when it is absent.
		/// </summary>
		public long readTime { get { return this.GetValueOrDefault<string, long>(keyConfirmedTime, 0); } }
		public long expiryTime { get { return this.GetValueOrDefault<string, long>(keyExpiryTime, 0); } }
                public Dictionary<string, object> resourceMap { get { return this.GetValueOrDefault<string, Dictionary<string, object>>(keyResourceMap, null); } }

                /// <summary>
                /// Result of one LoadMessages page. totalCount and maxCount are passed through from
                /// the server response unchanged.
                /// </summary>
                public sealed class NZMessageResponse : NZObject<string, object>
		{
			public long nextPageKey { get; internal set; }
			public List<NZMessage> messages { get; internal set; }
			public int maxCount { get; internal set; } // maximum number of results
			public int totalCount { get; internal set; } // total number of results

			internal NZMessageResponse()
			{
				nextPageKey = NZMessage.PageKeyEnd;
				messages = new List<NZMessage>();
			}

			public override Dictionary<string, object> GetDictionary()
			{
				var dic = new Dictionary<string, object>();
				dic.Add("nextPageKey", nextPageKey);
				// Select is lazy, so each message dictionary is built only when the sequence is
				// enumerated.
				dic.Add("messages", messages.Select(x => x.GetDictionary()));
				dic.Add("maxCount", maxCount);
				dic.Add("totalCount", totalCount);
				return dic;
			}
		}
	}
}
