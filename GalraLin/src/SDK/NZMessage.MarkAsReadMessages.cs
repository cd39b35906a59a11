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
		/// Mark as message read
		/// </summary>
		/// <param name="callback"></param>
		public static void MarkAsReadMessages(List<NZMessage> messages, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
			// The null check must come before the Count check, because AssertCallback returns
			// before messages.Count is reached.
			if (NZCore.instance.AssertCallback(messages != null, new NZResult(NZResult.NZResultCode.InvalidParameter, "messages is invalid"), callback)) return;
			if (NZCore.instance.AssertCallback(messages.Count > 0, new NZResult(NZResult.NZResultCode.InvalidParameter, "messages count is 0"), callback)) return;
			var sessionRequest = NZSessionRequest.MarkAsReadMessagesRequest(messages);
			NZCore.instance.SendRequest(sessionRequest, (result, content) =>
			{
				try {
					if (result.isSuccess)
					{
						// Only local objects that were Unread become Read. Other states, including
						// combined flags, are left as they are.
						foreach(var message in messages)
						{
							// The state setter is internal, so only SDK code can make this local
							// change.
							if (message.state == NZMessageState.Unread) message.state = NZMessageState.Read;
						}
						NZDebug.Debug("NZMessage::MarkAsReadMessages result : " + result.ToString());
					}
					else
					{
						NZDebug.Error("NZMessage::MarkAsReadMessages result : " + result.ToString());
					}
				}
				catch (Exception ex)
				{
					NZDebug.Exception(ex);
					result = new NZResult(NZResult.NZResultCode.ClientException, ex.ToString());
				}
				if (callback != null) { callback(result); }
			});
		}
	}
}
