/*
 * Result object passed to the SDK's callbacks, stored as key-value entries for code, description
 * and message. NZResultCode lists the numeric codes. The int constructors fill the description
 * from a fixed table and the message from NZCommonErrorMessage, and setting code recomputes
 * message. isSuccess holds only for code 200.
 */
using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.SDK.Message;

namespace GalraLin.SDK {

	[Serializable]
	public class NZResult : NZObject<string, object> {
		/// <summary>
		/// Several names share a number (403, 406, 461, 463 and 503 each appear more than once), so
		/// a code alone can't tell them apart, and lookups keyed by number give one text per value.
		/// </summary>
		public class NZResultCode {
			public const int Success = 200;
			public const int BadRequest = 400;
			public const int AuthFailure = 401;
			public const int Forbidden = 403;
			public const int NotFound = 404;
			public const int NotExistData = 406;
			public const int ConflictData = 409;
			public const int InternalError = 500;
			public const int UnderMainternance = 503;
			public const int ServiceUnavailable = 503;
			public const int NetworkFailure = 1001;
			public const int ServerTimeout = 2001;
			public const int ServerException = 2002;
			public const int ServerInvalidResponse = 2003;
			public const int SessionTimeout = 2004;
			public const int InitializationFailed = 3000;
			public const int NotInitialized = 3001;
			public const int NotAuthorized = 3002;
			public const int InvalidParameter = 4000;
			public const int ClientException = 4001;
			public const int NotSupported = 4002;
			public const int IdpAuthFailure = 4010;
            public const int UserCanceled = 9001;
            public const int AppTerminate = 9900;
			public const int Failure = 9999;

			public const int PlayerPunishment = 461;

			public const int PromotionNotExist = 406;

			public const int CouponInvalid = 403;
			public const int CouponUsed = 460;
			public const int CouponSoldout = 461;
			public const int CouponExpired = 462;
			public const int CouponExceed = 463;
            public const int CouponNotOwner = 464;
			public const int CouponServerError = 503;

			public const int MessageBoxIdNotFound = 463;
		}

		private static readonly string keyCode = "code";
		private static readonly string keyDescription = "description";
		private static readonly string keyMessage = "message";

		/// <summary>
		/// With nothing stored, code reads as Failure (9999), description as null and message as
		/// the empty string.
		/// </summary>
		public NZResult() : base() {
		}

		/// <summary>
		/// Takes message from the dictionary as given; it is not recomputed from code.
		/// </summary>
		internal NZResult (Dictionary<string, object> dic) : base(dic) {
		}

		public NZResult(int code, string description) {
			this.code = code;
			this.description = description;

			// Message always comes from NZCommonErrorMessage, so the caller's description goes
			// into description only, never into the user-facing message.
			message = NZCommonErrorMessage.Get(code);
		}

		public NZResult(int code) {
			this.code = code;
			// Example: new NZResult(2001) gets description "Time out" and, in English, message
			// "Network error(2001) has occurred."
			this.description = GetDefaultDescription(code);
			this.message = NZCommonErrorMessage.Get(code);
		}

		public int code {
			get { return this.GetValueOrDefault(keyCode, NZResultCode.Failure); }
			internal set {
				this[keyCode] = value;
				// Keeps message in step with code on every assignment, overwriting any message set
				// before.
				message = NZCommonErrorMessage.Get(code);
			}
		}

		public string description {
			get { return this.GetValueOrDefault<string, string>(keyDescription, null); }
			internal set { this[keyDescription] = value; }
		}

		public string message {
			get { return this.GetValueOrDefault(keyMessage, ""); }
			internal set { this[keyMessage] = value; }
		}

		public bool isSuccess {
			get {
				return (code == NZResultCode.Success) ? true : false;
			}
		}

		public override string ToString() {
			// Example: code 200 with description Success prints
			// {"code":200,description:"Success"}; only code is a quoted key.
			return "{" + string.Format("\"code\":{0},description:\"{1}\"", code, description) + "}";
		}

		private string GetDefaultDescription(int code) {
			// A switch can hold one label per value, so 503 is listed once, under
			// ServiceUnavailable. Codes without a case, such as InvalidParameter or Failure, fall
			// through to "Unknown error".
			switch (code) {
				case NZResultCode.Success: return "Success";
				case NZResultCode.BadRequest: return "Invalid request";
				case NZResultCode.AuthFailure: return "Failed to authenticate";
				case NZResultCode.Forbidden: return "Request is forbidden";
				case NZResultCode.NotFound: return "Not found";
				case NZResultCode.NotExistData: return "Data is not exist";
				case NZResultCode.ConflictData: return "Data has conflicted";
				case NZResultCode.InternalError: return "System fault";
				case NZResultCode.ServiceUnavailable: return "Service unavailable";
				case NZResultCode.NetworkFailure: return "Network connection fault";
				case NZResultCode.ServerTimeout: return "Time out";
				case NZResultCode.ServerException: return "An exception has raised in network operation";
				case NZResultCode.ServerInvalidResponse: return "Invalid network protocol";
				case NZResultCode.InitializationFailed: return "Initialization failed";
				case NZResultCode.NotInitialized: return "Not initialized";
				case NZResultCode.NotAuthorized: return "Not authorized";
				case NZResultCode.ClientException: return "An exception has raised in client operation";
                case NZResultCode.IdpAuthFailure: return "IDP Authorization failed";
                case NZResultCode.UserCanceled: return "User canceled operation";
                case NZResultCode.AppTerminate: return "App terminated";
            }
			return "Unknown error";
		}
	}

}
