/*
 * Asks the server to delete a list of messages and, once it answers, sets each passed message
 * object to Deleted before passing the result to the callback. A failed guard reports to the
 * callback and sends nothing.
 */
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
		/// Delete messages
		/// </summary>
		/// <param name="callback"></param>
		public static void DeleteMessages(List<NZMessage> messages, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
			if (NZCore.instance.AssertCallback(messages != null, new NZResult(NZResult.NZResultCode.InvalidParameter, "messages is invalid"), callback)) return;
			// The null guard above returns first, so Count is never read on a null list; an empty
			// list is rejected as well.
			if (NZCore.instance.AssertCallback(messages.Count > 0, new NZResult(NZResult.NZResultCode.InvalidParameter, "messages count is 0"), callback)) return;
			var sessionRequest = NZSessionRequest.DeleteMessagesRequest(messages);
			NZCore.instance.SendRequest(sessionRequest, (result, content) =>
			{
				try {
					// The local messages are marked Deleted only when the server deleted them.
					if (result.isSuccess)
					{
						foreach (var message in messages)
						{
							// Each passed object becomes Deleted whatever its earlier state,
							// replacing any combined flags.
							message.state = NZMessageState.Deleted;
						}
						NZDebug.Debug("NZMessage::DeleteMessages result : " + result.ToString());
					}
					else
					{
						NZDebug.Error("NZMessage::DeleteMessages result : " + result.ToString());
					}
				}
				catch (Exception ex)
				{
					NZDebug.Exception(ex);
					// An exception here becomes a ClientException result, so the callback still
					// runs once.
					result = new NZResult(NZResult.NZResultCode.ClientException, ex.ToString());
				}
				if (callback != null) { callback(result); }
			});
		}
	}
}
