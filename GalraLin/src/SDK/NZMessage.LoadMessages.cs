using System;
using System.Collections.Generic;
using GalraLin.Common;
using GalraLin.Internal;

namespace GalraLin.SDK
{
	// Message
	public sealed partial class NZMessage : NZObject<string, object>
	{
		/// <summary>
		/// Gets by specifying the conditions of the message you want.
		/// </summary>
		/// <param name="messageBoxId">ID of the message box that you want to obtain the message.</param>
		/// <param name="states">State of the message you want to obtain.</param>
		/// <param name="pageKey">Used for paging, in the [Page] pageKey and [Next page] nextPageKey instead of a page [one page] It is to be received.</param>
		/// <param name="count">Number of one message result.</param>
		/// <param name="callback">callback</param>
		public static void LoadMessages(string messageBoxId, NZMessageState states, long pageKey, int count, Action<NZResult, NZMessageResponse> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), (NZMessageResponse)null, callback)) return;
			// A count below 1 is rejected before any request is sent. The page key and states are
			// passed on without checks.
			if (NZCore.instance.AssertCallback(count >= 1, new NZResult(NZResult.NZResultCode.InvalidParameter, "count less than 1"), (NZMessageResponse)null, callback)) return;
			var sessionRequest = NZSessionRequest.LoadMessagesRequest(messageBoxId, states, pageKey, count);
			NZCore.instance.SendRequest(sessionRequest, (result, content) =>
			{
				List<NZMessage> messages = null;
				// These defaults stay in place on failure. nextPageKey then stays at 0, not
				// PageKeyEnd, and messages stays null.
				long nextPageKey = 0L;
				int maxCount = 0;
				int totalCount = 0;
				try
				{
					if (result.isSuccess)
					{
						messages = new List<NZMessage>();
						if (content.ContainsKey("messages") && ((List<object>)content["messages"]).Count > 0)
						{
							var list = (List<object>)content["messages"];
							foreach (Dictionary<string, object> x in list)
							{
								messages.Add(new NZMessage(x));
							}
						}
						// Convert is used because the JSON number may arrive as a different
						// numeric type than long or int.
						if (content.ContainsKey("nextPageKey")) nextPageKey = Convert.ToInt64(content["nextPageKey"]);
						if (content.ContainsKey("maxCount")) maxCount = Convert.ToInt32(content["maxCount"]);
						if (content.ContainsKey("totalCount")) totalCount = Convert.ToInt32(content["totalCount"]);
						NZDebug.Debug("NZMessage::LoadMessages result : " + result.ToString());
					}
					else
					{
						NZDebug.Error("NZMessage::LoadMessages result : " + result.ToString());
					}
				}
				catch (Exception ex)
				{
					NZDebug.Exception(ex);
					// A parse error after messages were filled still hands back the messages
					// gathered so far, together with the 4001 result.
					result = new NZResult(NZResult.NZResultCode.ClientException, ex.ToString());
				}
				// A response object is always delivered, even when the request fails.
				var response = new NZMessageResponse() { messages = messages, nextPageKey = nextPageKey, maxCount = maxCount, totalCount = totalCount };
				if (callback != null) callback(result, response); 
			});
		}
	}
}
