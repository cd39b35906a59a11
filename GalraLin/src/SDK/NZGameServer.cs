/*
 * Static entry point for a game server reached through the NZGameServerSession singleton. Request
 * checks authorization through NZCore, then builds a session request from uri, header and body. It
 * forwards the session's result and content unchanged to the caller. The four listener methods
 * pass straight through to the same session, registering or unregistering listeners for incoming
 * server messages and for connection state changes.
 */
using System;
using System.Collections.Generic;
using GalraLin.Common;
using GalraLin.Internal;
using System.Runtime;

namespace GalraLin.SDK
{
    public class NZGameServer
    {
		/// <summary>
		/// Connection listeners receive one of these states together with an NZResult; Connected is
		/// 0, so Disconnected is 1 and ConnectionFailed is 2.
		/// </summary>
		public enum NZGameServerConnectionState
		{ 
			Connected = 0,			//연결 성공
			Disconnected,	//연결 종료
			ConnectionFailed//연결 실패 or 연결 끊김		
		}

		/// <summary>
		/// 게임서버에 요청하는 함수
		/// </summary>
		/// <param name="uri">방식 "/urlscheme/uri".</param>
		/// <param name="header">헤더.</param>
		/// <param name="body">바디 NULLABLE</param>
		/// <param name="timeout">만료시간(sec).</param>
		/// <param name="callback"> callback(result, content).</param>
		[ResponseId("response")]
		public static void Request(string uri, Dictionary<string, object> header, Dictionary<string, object> body, long timeout, Action<NZResult, Dictionary<string, object>> callback)
		{
			NZDebug.Verbose ("NZGameServer::Request : " + uri);
			if (NZCore.instance.AssertCallback<NZResult, Dictionary<string, object>> (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), null, callback))
				return;

			// Game-server traffic goes through NZGameServerSession rather than NZCore.SendRequest,
			// and the null check lets a caller pass no callback without the handler throwing.
			NZGameServerSession.instance.SendRequest (new NZSessionRequest(uri, header, body), (result, content) => {
				if (callback != null) callback(result, content);
			});
		}

		/// <summary>
		/// Message listeners are called with a string and a dictionary; the session keeps them
		/// until they are unregistered with the same delegate.
		/// </summary>
		public static void RegisterGameServerMessageListener(Action<string, Dictionary<string, object>> listener)
		{
			NZGameServerSession.instance.RegisterGameServerMessageListener (listener);
		}

		public static void UnregisterGameServerMessageListener(Action<string, Dictionary<string, object>> listener)
		{
			NZGameServerSession.instance.UnregisterGameServerMessageListener (listener);
		}

		public static void RegisterGameServerConnectionListener(Action<NZGameServerConnectionState, NZResult> listener)
		{
			NZGameServerSession.instance.RegisterGameServerConnectionListener (listener);
		}

		public static void UnregisterGameServerConnectionListener(Action<NZGameServerConnectionState, NZResult> listener)
		{
			NZGameServerSession.instance.UnregisterGameServerConnectionListener (listener);
		}
    }
}
