/*
 * Turns a response dictionary into a read-only view of app update state, service state, the latest
 * version, a store link, a list of notices and an option block. Scalar values are parsed from
 * their stored strings on every property read, while notices and the option block are built once
 * into typed objects when the dictionary constructor runs. The shared instance is read through
 * NZCore.instance rather than held here, and a static call sends a whitelist registration request
 * and reports its outcome through a callback.
 */
#region Imports

using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.Internal;

#endregion

namespace GalraLin.SDK {
	#region NZInfodesk

	[Serializable]
	public sealed class NZInfodesk : NZObject<string, object> {
		#region Inner Enums

		/// <summary>
		/// Parsed from the stored string by GetAppUpdateStatusFromString and written back by
		/// GetAppUpdateStatusString, where Latest corresponds to "noNeedToUpdate".
		/// </summary>
		public enum NZInfodeskAppUpdateStatus
		{
			Latest,
			UpdateRecommended,
			UpdateRequired
		}

		public enum NZInfodeskAppServiceStatus
		{
			Ready,
			Open,
			Close
		}

		#endregion

		#region Inner Class

		/// <summary>
		/// Built by BuildSubitems from one element of the notices list; each property reads
		/// straight from that element's dictionary.
		/// </summary>
		[Serializable]
		public sealed class NZInfodeskNotice : NZObject<string, object> {
			#region Inner Enums

			public enum NZActionOnClose
			{
				None,
				Terminate
			}

			public enum NZDisplayRule
			{
				Once,
				Daily,
				Always
			}

			#endregion

			internal NZInfodeskNotice(Dictionary<string, object> dic) : base(dic) {
			}

			#region Properties

			private static readonly string keyNoticeId = "noticeId";
			private static readonly string keyMessage = "msg";
			private static readonly string keyLink = "link";
			private static readonly string keyDisplayRule = "displayRule";
			private static readonly string keyActionOnClose = "actionOnClose";

			public string noticeId {
				get {
					return this.GetValueOrDefault(keyNoticeId, (string)null);
				}
			}

			public string message {
				get {
					return this.GetValueOrDefault(keyMessage, (string)null);
				}
			}

			public string link {
				get {
					return this.GetValueOrDefault(keyLink, (string)null);
				}
			}

			/// <summary>
			/// A notice without an actionOnClose entry gets None, and one without a displayRule
			/// entry gets Always.
			/// </summary>
			public NZActionOnClose actionOnClose {
				get {
					return this.GetValueOrDefault(keyActionOnClose, NZActionOnClose.None);
				}
			}

			public NZDisplayRule displayRule {
				get {
					return this.GetValueOrDefault(keyDisplayRule, NZDisplayRule.Always);
				}
			}

			#endregion

			/// <summary>
			/// Produces JSON-like text by inserting the values as they are; a null string prints as
			/// an empty pair of quotes, and the enums print by member name.
			/// </summary>
			public override string ToString() {
				return
					"{" +
					string.Format(
						"\"noticeId\":\"{0}\",\"message\":\"{1}\",\"link\":\"{2}\",\"actionOnClose\":\"{3}\",\"displayRule\":\"{4}\"",
						noticeId, message, link, actionOnClose, displayRule
					) +
					"}";
			}
		}

		/// <summary>
		/// Built from the appOption entry, or from an empty dictionary when that entry is absent,
		/// in which case both properties read null.
		/// </summary>
		[Serializable]
		public sealed class NZInfodeskAppOption : NZObject<string, object> {
			internal NZInfodeskAppOption(Dictionary<string, object> dic) : base(dic) {
			}

			#region Properties

			private static readonly string keyAgreementUrl = "termsOfServiceUrl";
			private static readonly string keyAgreementVersion = "termsOfServiceVer";

			public string agreementUrl {
				get {
					return this.GetValueOrDefault(keyAgreementUrl, (string)null);
				}
			}

			public string agreementVersion {
				get {
					return this.GetValueOrDefault(keyAgreementVersion, (string)null);
				}
			}

			#endregion

			public override string ToString() {
				return
					"{" +
					string.Format(
						"\"agreementUrl\":\"{0}\",\"agreementVersion\":\"{1}\"",
						agreementUrl, agreementVersion
					) +
					"}";
			}
		}

		#endregion

        #region Constructors

        /// <summary>
        /// Leaves notices and appOption null, since BuildSubitems runs only in the dictionary
        /// constructor.
        /// </summary>
        internal NZInfodesk() {
        }

		internal NZInfodesk(Dictionary<string, object> dic) : base(dic) {
			BuildSubitems();
		}

		#endregion

		#region Properties

		#region Class Variables

		/// <summary>
		/// Reads NZCore.instance on every access, so it reflects whatever infodesk the core holds
		/// at that moment.
		/// </summary>
		[ResponseId("infodesk")]
		public static NZInfodesk currentInfodesk {
			get {
                return NZCore.instance.infodesk;
			}
		}

		#endregion

		#region Key Variables

		private static readonly string keyAppUpdateStatus = "appVerStatus";
        private static readonly string keyAppLatestVersion = "verRecent";
		private static readonly string keyAppServiceStatus = "svcStatus";
	    private static readonly string keyMarketUrl = "marketUrl";
		private static readonly string keyNotices = "notices";
		private static readonly string keyAppOption = "appOption";

		#endregion

		#region General Variables

		/// <summary>
		/// Parsed on every read: a missing or unknown appVerStatus yields Latest, so callers see no
		/// update need unless the server names one.
		/// </summary>
		public NZInfodeskAppUpdateStatus appUpdateStatus {
			get {
				string appUpdateStatusStr = this.GetValueOrDefault(keyAppUpdateStatus, (string)null);
				return GetAppUpdateStatusFromString(appUpdateStatusStr);
			}
		}

        public NZInfodeskAppServiceStatus appServiceStatus {
			get {
				string appServiceStatusStr = this.GetValueOrDefault(keyAppServiceStatus, (string)null);
				return GetAppServiceStatusFromString(appServiceStatusStr);
			}
		}

        public string appLatestVersion
        {
            get {
                return this.GetValueOrDefault(keyAppLatestVersion, (string)null);
            }
        }

		public string marketUrl {
			get {
				return this.GetValueOrDefault(keyMarketUrl, (string)null);
			}
		}

		#endregion

		#region Sub items

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private List<NZInfodeskNotice> _notices;

		/// <summary>
		/// Null until BuildSubitems runs; after that the list exists even when the response carries
		/// no notices, so it can be empty but not null.
		/// </summary>
		public List<NZInfodeskNotice> notices
		{
			get { return _notices; }
			internal set { _notices = value; }
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private NZInfodeskAppOption _appOption;

		public NZInfodeskAppOption appOption
		{
			get { return _appOption; }
			internal set { _appOption = value; }
		}

		#endregion

		#endregion

		/// <summary>
		/// notices and appOption are inserted without quotes because they render as a list and an
		/// object; the status enums go through the string helpers so the text uses the server
		/// spellings such as "updateRequired".
		/// </summary>
		public override string ToString() {
			return
				"{" +
				string.Format(
					"\"appLatestVersion\":\"{0}\",\"appUpdateStatus\":\"{1}\",\"appServiceStatus\":\"{2}\",\"marketUrl\":\"{3}\",\"notices\":{4},\"appOption\":{5}",
					appLatestVersion, GetAppUpdateStatusString(appUpdateStatus), GetAppServiceStatusString(appServiceStatus), marketUrl, NZString.GetStringFromList(notices), appOption
				) +
				"}";
		}

		private void BuildSubitems(){
			// When appOption is absent an empty dictionary is used, so appOption is not null after
			// this line.
			appOption = new NZInfodeskAppOption(this.GetValueOrDefault(keyAppOption, new Dictionary<string, object>()));

			notices = new List<NZInfodeskNotice>();
			// Each element must be a Dictionary<string, object>; any other element type makes the
			// cast throw InvalidCastException and the constructor fails.
			List<object> noticesList = this.GetValueOrDefault(keyNotices, new List<object>());
			foreach (object notice in noticesList)
				notices.Add(new NZInfodeskNotice((Dictionary<string, object>)notice));
		}

		#region API

		/// <summary>
		/// Sends the registration with the current auth data and the given nickname; a non-null
		/// callback gets the result whether the request succeeds or fails.
		/// </summary>
		public static void RegisterWhitelist (string deviceNickname, Action<NZResult> callback)
		{
			var request = NZSessionRequest.registerWhitelistRequest(NZCore.instance.authData, deviceNickname);

			NZCore.instance.SendRequest (request, (result, content) => {
                try
                {
                    if (result.isSuccess == true) {
                        NZDebug.Debug ("NZInfodesk::RegisterWhitelist result : " + result.ToString ());
                    } else {
                        NZDebug.Error ("NZInfodesk::RegisterWhitelist result : " + result.ToString ());
                    }
                }
                catch (Exception exp)
                {
                    NZDebug.Exception (exp);
                    // If logging throws, the caller receives a ClientException result carrying the
                    // exception text instead of the server result.
                    result = new NZResult (NZResult.NZResultCode.ClientException, exp.ToString ());
                }

                if (callback != null)
                    callback (result);
			});
		}

		#endregion

		/// <summary>
		/// Inverse of GetAppUpdateStatusFromString; a value outside the three members, such as one
		/// cast from an integer, prints as "noNeedToUpdate".
		/// </summary>
		static string GetAppUpdateStatusString (NZInfodeskAppUpdateStatus appUpdateStatus)
		{
			switch (appUpdateStatus) {
			case NZInfodeskAppUpdateStatus.Latest:
				return "noNeedToUpdate";
			case NZInfodeskAppUpdateStatus.UpdateRecommended:
				return "updateRecommended";
			case NZInfodeskAppUpdateStatus.UpdateRequired:
				return "updateRequired";
			}
			return "noNeedToUpdate";
		}

		/// <summary>
		/// Matching ignores case, so "UpdateRequired" and "updaterequired" both give
		/// UpdateRequired; null or any other text gives Latest.
		/// </summary>
		private static NZInfodeskAppUpdateStatus GetAppUpdateStatusFromString (string appUpdateStatusStr)
		{
			if (appUpdateStatusStr == null)
				return NZInfodeskAppUpdateStatus.Latest;
			if (appUpdateStatusStr.Equals ("noNeedToUpdate", StringComparison.OrdinalIgnoreCase))
				return NZInfodeskAppUpdateStatus.Latest;
			else if (appUpdateStatusStr.Equals ("updateRecommended", StringComparison.OrdinalIgnoreCase))
				return NZInfodeskAppUpdateStatus.UpdateRecommended;
			else if (appUpdateStatusStr.Equals ("updateRequired", StringComparison.OrdinalIgnoreCase))
				return NZInfodeskAppUpdateStatus.UpdateRequired;
			return NZInfodeskAppUpdateStatus.Latest;
		}

		/// <summary>
		/// Inverse of GetAppServiceStatusFromString; an undefined enum value prints as "open",
		/// matching that parser's default.
		/// </summary>
		static string GetAppServiceStatusString (NZInfodeskAppServiceStatus appServiceStatus)
		{
			switch (appServiceStatus) {
			case NZInfodeskAppServiceStatus.Ready:
				return "ready";
			case NZInfodeskAppServiceStatus.Open:
				return "open";
			case NZInfodeskAppServiceStatus.Close:
				return "close";
			}
			return "open";
		}

		/// <summary>
		/// Case-insensitive, so "CLOSE" gives Close; null or unrecognised text gives Open.
		/// </summary>
		private static NZInfodeskAppServiceStatus GetAppServiceStatusFromString (string appServiceStatusStr)
		{
			if (appServiceStatusStr == null)
				return NZInfodeskAppServiceStatus.Open;
			if (appServiceStatusStr.Equals ("ready", StringComparison.OrdinalIgnoreCase))
				return NZInfodeskAppServiceStatus.Ready;
			else if (appServiceStatusStr.Equals ("open", StringComparison.OrdinalIgnoreCase))
				return NZInfodeskAppServiceStatus.Open;
			else if (appServiceStatusStr.Equals ("close", StringComparison.OrdinalIgnoreCase))
				return NZInfodeskAppServiceStatus.Close;
			return NZInfodeskAppServiceStatus.Open;
		}
	}

	#endregion
}
