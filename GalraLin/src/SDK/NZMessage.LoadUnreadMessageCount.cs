using System;
using GalraLin.Common;
using GalraLin.Internal;

namespace GalraLin.SDK
{
	// Message
	public sealed partial class NZMessage : NZObject<string, object>
	{
		/// <summary>
		/// Gets a count of messages for unread state in the specified messagebox
		/// </summary>
		/// <param name="messageBoxId">ID of the message box that you want to obtain the message.</param>
		/// <param name="callback">callback</param>
		[ResponseId("messageCount")]
		public static void LoadUnreadMessageCount(string messageBoxId, Action<NZResult, int> callback)
		{
			// The count is 0 on every failure path, so a caller must check the result to tell
			// failure from an empty box.
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), 0, callback)) return;
			var sessionRequest = NZSessionRequest.LoadUnreadMessageCountsRequest(messageBoxId);
			NZCore.instance.SendRequest(sessionRequest, (result, content) =>
			{
				int count = 0;
				try
				{
					if (result.isSuccess)
					{
						// A missing "count" key leaves 0 with a success result.
						if (content.ContainsKey("count")) count = Convert.ToInt32(content["count"]);
						NZDebug.Debug("NZMessage::LoadUnreadMessageCount result : " + result.ToString());
					}
					else
					{
						NZDebug.Error("NZMessage::LoadUnreadMessageCount result : " + result.ToString());
					}
				}
				catch(Exception ex)
				{
					NZDebug.Exception(ex);
					result = new NZResult(NZResult.NZResultCode.ClientException, ex.ToString());
				}
				if (callback != null) { callback(result, count); }
			});
		}
	}
}
