/*
 * Wraps log submission in static methods that check the NZCore.instance session and their
 * arguments, build a request with an NZSessionRequest builder, and pass it to
 * NZCore.instance.SendRequest. The result handler logs the outcome, swaps in a ClientException
 * result if that logging throws, and then hands the result to the caller's callback. The only
 * shared state is the NZCore singleton, read for isAuthorized and used to send. Checks run before
 * the request is built, so a call that fails a check builds and sends nothing. AccumulateValue is
 * the exception: it sends nothing and only answers its callback.
 */
#region Imports

using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.Internal;

#endregion

namespace GalraLin.SDK {
	#region NZLogBucket

	/// <summary>
	/// Every sender checks first that the session is authorized (3002), then that its arguments are
	/// valid (4000). Each returns through the callback, never by throwing, and reports 4001 if the
	/// result handler throws.
	/// </summary>
	public sealed class NZLogBucket {

        #region API

		/// <summary>
		/// tag1 and tag2 are not checked and go to the request as given, even when null.
		/// </summary>
		public static void SendLog (string code, string tag1, string tag2, Dictionary<string, object> body, Action<NZResult> callback) {
            // Authorization is tested before any argument, so an unauthorized call that also has
            // an empty code reports 3002, not 4000.
            if (NZCore.instance.AssertCallback (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), callback))
				return;
			// IsNullOrEmpty rejects null and "" but lets a whitespace-only code such as " "
			// through to the request.
			if (NZCore.instance.AssertCallback (!string.IsNullOrEmpty (code), new NZResult (NZResult.NZResultCode.InvalidParameter, "code is invalid"), callback))
				return;
			// The body check comes after the code check, so when both are bad the caller only sees
			// "code is invalid".
			if (NZCore.instance.AssertCallback (body != null, new NZResult (NZResult.NZResultCode.InvalidParameter, "body is invalid"), callback))
				return;
            // No authData is given to this builder, unlike the session requests in NZLocalPlayer;
            // code, tags and body go in exactly as received.
            var request = NZSessionRequest.LogRequest(code, tag1, tag2, body);

			NZCore.instance.SendRequest (request, (result, content) => {
				// The try covers only the logging of the result. If result.ToString() throws, the
				// server's result is replaced and the callback gets 4001 with the exception text.
				try {
					if (result.isSuccess == true)
						NZDebug.Debug ("NZLogBucket::SendLog result : " + result.ToString ());
					else
						NZDebug.Error ("NZLogBucket::SendLog result : " + result.ToString ());
				} catch (Exception exp) {
					NZDebug.Exception (exp);
					result = new NZResult (NZResult.NZResultCode.ClientException, exp.ToString ());
				}

				// A null callback is allowed here; the request has already gone out and the
				// outcome is only written to the debug log.
				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// eventData may be null; only eventId is required.
		/// </summary>
		public static void SendEventLog (string eventId, Dictionary<string, object> eventData, Action<NZResult> callback) {
            // The same two-step gate as SendLog, but with one argument check instead of two.
            if (NZCore.instance.AssertCallback (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), callback))
				return;
			// Only eventId is validated. A null eventData passes and is handed to EventLogRequest
			// unchanged.
			if (NZCore.instance.AssertCallback (!string.IsNullOrEmpty (eventId), new NZResult (NZResult.NZResultCode.InvalidParameter, "eventId is invalid"), callback))
				return;
			var request = NZSessionRequest.EventLogRequest(eventId, eventData);
            // The handler has the same shape as in SendLog, so a failed server result still
            // reaches the callback unchanged, with only the log level differing.
            NZCore.instance.SendRequest (request, (result, content) => {
				try {
					if (result.isSuccess == true)
						NZDebug.Debug ("NZLogBucket::SendEventLog result : " + result.ToString ());
					else
						NZDebug.Error ("NZLogBucket::SendEventLog result : " + result.ToString ());
				} catch (Exception exp) {
					NZDebug.Exception (exp);
					result = new NZResult (NZResult.NZResultCode.ClientException, exp.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// The Write*Log methods differ only in which request builder they call; each rejects a
		/// null body with 4000.
		/// </summary>
		public static void WriteActionLog(Dictionary<string, object> logBody, Action<NZResult> callback) {
            // The order is authorization, then logBody. An empty but non-null dictionary passes
            // and is sent.
            if (NZCore.instance.AssertCallback (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), callback))
				return;
			if (NZCore.instance.AssertCallback (logBody != null, new NZResult (NZResult.NZResultCode.InvalidParameter, "body is invalid"), callback))
				return;
			// The body goes to the builder without authData, as with SendLog and SendEventLog.
			var request = NZSessionRequest.WriteActionLogRequest(logBody);

			NZCore.instance.SendRequest (request, (result, content) => {
				try {
					if (result.isSuccess == true)
						NZDebug.Debug ("NZLogBucket::WriteActionLog result : " + result.ToString ());
					else
						NZDebug.Error ("NZLogBucket::WriteActionLog result : " + result.ToString ());
				} catch (Exception exp) {
					NZDebug.Exception (exp);
					result = new NZResult (NZResult.NZResultCode.ClientException, exp.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// Same checks and handler as WriteActionLog; only the request builder and the log prefix
		/// differ.
		/// </summary>
		public static void WriteNetworkLog(Dictionary<string, object> logBody, Action<NZResult> callback) {
            if (NZCore.instance.AssertCallback (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), callback))
				return;
			// The error text "body is invalid" is the same in every writer, so the message alone
			// does not show which writer rejected the call.
			if (NZCore.instance.AssertCallback (logBody != null, new NZResult (NZResult.NZResultCode.InvalidParameter, "body is invalid"), callback))
				return;
            var request = NZSessionRequest.WriteNetworkLogRequest(logBody);
            NZCore.instance.SendRequest (request, (result, content) => {
				try {
					if (result.isSuccess == true)
						NZDebug.Debug ("NZLogBucket::WriteNetworkLog result : " + result.ToString ());
					else
						NZDebug.Error ("NZLogBucket::WriteNetworkLog result : " + result.ToString ());
				} catch (Exception exp) {
					NZDebug.Exception (exp);
					result = new NZResult (NZResult.NZResultCode.ClientException, exp.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// Mirrors WriteActionLog with WriteRoundLogRequest as the builder.
		/// </summary>
		public static void WriteRoundLog(Dictionary<string, object> logBody, Action<NZResult> callback) {
            if (NZCore.instance.AssertCallback (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), callback))
				return;
			if (NZCore.instance.AssertCallback (logBody != null, new NZResult (NZResult.NZResultCode.InvalidParameter, "body is invalid"), callback))
				return;
			var request = NZSessionRequest.WriteRoundLogRequest(logBody);
			NZCore.instance.SendRequest (request, (result, content) => {
				try {
					if (result.isSuccess == true)
						NZDebug.Debug ("NZLogBucket::WriteRoundLog result : " + result.ToString ());
					else
						NZDebug.Error ("NZLogBucket::WriteRoundLog result : " + result.ToString ());
				} catch (Exception exp) {
					NZDebug.Exception (exp);
					result = new NZResult (NZResult.NZResultCode.ClientException, exp.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// Mirrors WriteActionLog with WriteItemLogRequest as the builder.
		/// </summary>
		public static void WriteItemLog(Dictionary<string, object> logBody, Action<NZResult> callback) {
            if (NZCore.instance.AssertCallback (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), callback))
				return;
			if (NZCore.instance.AssertCallback (logBody != null, new NZResult (NZResult.NZResultCode.InvalidParameter, "body is invalid"), callback))
				return;
            var request = NZSessionRequest.WriteItemLogRequest(logBody);
            NZCore.instance.SendRequest (request, (result, content) => {
				try {
					if (result.isSuccess == true)
						NZDebug.Debug ("NZLogBucket::WriteItemLog result : " + result.ToString ());
					else
						NZDebug.Error ("NZLogBucket::WriteItemLog result : " + result.ToString ());
				} catch (Exception exp) {
					NZDebug.Exception (exp);
					result = new NZResult (NZResult.NZResultCode.ClientException, exp.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// Mirrors WriteActionLog with WriteResourceLogRequest as the builder.
		/// </summary>
		public static void WriteResourceLog(Dictionary<string, object> logBody, Action<NZResult> callback) {
            if (NZCore.instance.AssertCallback (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), callback))
				return;
			if (NZCore.instance.AssertCallback (logBody != null, new NZResult (NZResult.NZResultCode.InvalidParameter, "body is invalid"), callback))
				return;
            var request = NZSessionRequest.WriteResourceLogRequest(logBody);
            NZCore.instance.SendRequest (request, (result, content) => {
				try {
					if (result.isSuccess == true)
						NZDebug.Debug ("NZLogBucket::WriteResourceLog result : " + result.ToString ());
					else
						NZDebug.Error ("NZLogBucket::WriteResourceLog result : " + result.ToString ());
				} catch (Exception exp) {
					NZDebug.Exception (exp);
					result = new NZResult (NZResult.NZResultCode.ClientException, exp.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}

        /// <summary>
        /// Sends nothing; it always reports code 200 with an empty message, with no authorization
        /// or argument checks.
        /// </summary>
        public static void AccumulateValue(string category, string action, string label, long value, Action<NZResult> callback){
            // category, action, label and value are never read. With a null callback the call has
            // no effect at all.
            if (callback != null)
                callback(new NZResult(NZResult.NZResultCode.Success, ""));
        }

		#endregion
	}

	#endregion
}
