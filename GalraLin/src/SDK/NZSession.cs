/*
 * Gives callers raw session requests and online push subscriptions. Request builds an
 * NZSessionRequest from the uri, header and body and hands it to NZCore with the caller's
 * callback. Push listeners are wrapped in delegates that drop the uri argument. listenerPair
 * remembers each wrapper, so unregistering removes the same delegate that was added to the session
 * connection.
 */
using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.Internal;

namespace GalraLin.SDK {

	public sealed class NZSession {
	
		[ResponseId("response")]
		public static void Request(string uri, Dictionary<string, object> header, Dictionary<string, object> body, long timeOut, Action<NZResult, Dictionary<string, object>> callback) {
			// An empty or null uri is rejected with InvalidParameter before any request is built.
			if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(uri), new NZResult(NZResult.NZResultCode.InvalidParameter, "request is null"), null, callback))
				return;

			NZSessionRequest request = new NZSessionRequest(uri, header, body);
			NZCore.instance.SendRequest(request, callback);
		}

        /// <summary>
        /// Keyed by the caller's delegate, so lookups rely on delegate equality: the same method on
        /// the same target matches.
        /// </summary>
        private static Dictionary<Action<Dictionary<string, object>>, Action<string, Dictionary<string, object>>> listenerPair;
        
		public static void RegisterOnlinePushListener(Action<Dictionary<string, object>> listener) {
            // Created on first registration. Unregistering before any registration returns early
            // on the null check.
            if (listenerPair == null) {
                listenerPair = new Dictionary<Action<Dictionary<string, object>>, Action<string, Dictionary<string, object>>>();
            }
            
            Action<string, Dictionary<string, object>> handler = delegate(string uri, Dictionary<string, object> message) {
                listener.Invoke(message);
            };

            // Registering the same listener again replaces its map entry and its older wrapper.
            Action<string, Dictionary<string, object>> oldHandler;
            if (listenerPair.TryGetValue(listener, out oldHandler))
                NZCore.instance.sessionConnection.RemoveOnlinePushListener(oldHandler);
            listenerPair[listener] = handler;
            NZCore.instance.sessionConnection.AddOnlinePushListener(handler);
		}

		public static void UnregisterOnlinPushListener(Action<Dictionary<string, object>> listener) {
            // A listener that was never registered is ignored. The map entry goes with it.
            Action<string, Dictionary<string, object>> handler;
            if (listenerPair == null || !listenerPair.TryGetValue(listener, out handler))
                return;
            listenerPair.Remove(listener);
			NZCore.instance.sessionConnection.RemoveOnlinePushListener(handler);
		}
	}

}
