/*
 * Manages one lazily created connection to the game server, whose address comes from the current
 * infodesk's app options. Connect builds a login request from app and player credentials, encodes
 * it into the connection URL and opens the session, then reports the outcome to the caller and to
 * the registered connection listener. SendRequest checks that the feature is enabled and the
 * client authorized, then either sends on the open session or polls on the main thread until it
 * opens or five seconds pass. Disconnect, ping and push-listener registration all act on the
 * session that Connect stored.
 */
using System;
using System.Collections.Generic;
using GalraLin.Common;
using GalraLin.SDK;
using static GalraLin.SDK.NZGameServer;

namespace GalraLin.Internal
{
    class NZGameServerSession
    {
        /// <summary>
        /// Created on the first read of instance and never reset by the code here.
        /// </summary>
        private static NZGameServerSession _instance = null;
        public static NZGameServerSession instance
        {
            get
            {
                if (_instance == null) _instance = new NZGameServerSession();
                return _instance;
            }
        }

        /// <summary>
        /// True only when the game framework is on in configuration and the current infodesk has a
        /// gameServerAddr key; the value itself is not checked, so an empty address passes here and
        /// Connect then throws.
        /// </summary>
        public static bool isEnabled
        {
            get
            {
                if (NZCore.instance.configuration.useGameFramework == false) return false;
                var infodesk = NZInfodesk.currentInfodesk;
                if (infodesk == null)
                {
                    NZDebug.Warning("NZGameServer::isEnabled - infodesk is null");
                    return false;
                }
                if (infodesk.appOption.ContainsKey("gameServerAddr") == false) return false;
                return true;
            }
        }

        /// <summary>
        /// Set by Connect and cleared by Disconnect; null means no connection has been made since
        /// the last disconnect.
        /// </summary>
        NZSessionConnection _session = null;
        internal NZSessionConnection session { get { return _session; } private set { _session = value; } }

        /// <summary>
        /// Only one connection listener is held, so registering another replaces the previous one.
        /// </summary>
        Action<NZGameServerConnectionState, NZResult> _connectionListener = null;
        Action<NZGameServerConnectionState, NZResult> connectionListener { get { return _connectionListener; } set { _connectionListener = value; } }

        /// <summary>
        /// Does not check isEnabled itself and reads the gameServerAddr option directly.
        /// </summary>
        public void Connect(Action<NZResult> callback)
        {
            var addr = (string)NZInfodesk.currentInfodesk.appOption["gameServerAddr"];

            if (string.IsNullOrEmpty(addr))
            {
                throw new InvalidOperationException("InfodeskAppOption::gameServerAddr is null or empty.");
            }
            
            NZDebug.Verbose("NZGameServer::Connect : " + addr);
            
            // The login request is not sent as a message; it is encoded and appended to the
            // address as the prereq query parameter, so it travels with the connection request
            // itself.
            string uri = "session://v2/app/login";
            var body = new Dictionary<string, object>();
            body.Add("appId", NZApplication.configuration.appId);
            body.Add("appSecret", NZApplication.configuration.appSecret);
            body.Add("playerId", NZLocalPlayer.currentPlayer.playerId);
            
            var zat = NZAuth.accessToken;
            body.Add("zat", zat);

            var request = new NZSessionRequest(uri, body);
            request.transactionNo = 12345678; 
            var prereq = request.EncodedRequestString();
            
            NZDebug.Verbose("NZGameServer::Connect prereq : " + request.uri);
            
            // Each Connect creates a fresh session and stores it, replacing the reference to any
            // earlier one.
            session = new NZSessionConnection(true);
            session.Open(addr + "?prereq=" + prereq, (NZResult x) =>
            {
                // The caller's callback runs before the listener, and the listener gets Connected
                // or ConnectionFailed from the same result.
                callback(x);

                if (this.connectionListener != null)
                {
                    this.connectionListener(x.isSuccess ? NZGameServerConnectionState.Connected : NZGameServerConnectionState.ConnectionFailed, x);
                }
            });
        }

        /// <summary>
        /// Does nothing and notifies no one when no session is stored; otherwise it closes the
        /// session, clears it so later sends treat the connection as not open, and reports
        /// Disconnected with a success result.
        /// </summary>
        public void Disconnect()
        {
            NZDebug.Verbose("NZGameServer::Close");
            if (session != null)
            {
                session.Close();
                session = null;

                if(this.connectionListener != null)
                {
                    this.connectionListener(NZGameServerConnectionState.Disconnected, new NZResult(NZResult.NZResultCode.Success, ""));
                }
            }
        }
        
        /// <summary>
        /// startTick is taken before anything is queued, so the five-second limit counts from this
        /// call, including time spent waiting in RunAsync.
        /// </summary>
        public void SendRequest(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback)
        {
            var startTick = Environment.TickCount;
            NZDebug.Verbose("NZGameServer::Request : " + request.RequestString());
            if(NZGameServerSession.isEnabled == false)
            {
                // 컨넥션이 꺼져 있는 경우 - 그대로 결과값 처리해서 반환
                callback(new NZResult(NZResult.NZResultCode.ClientException,
                    "GameServer not enabled"), new Dictionary<string, object>());
            }
            else
            {
                // 서버가 켜진 경우 - 처리
                if (NZCore.instance.isAuthorized == true)
                {
                    // 권한이 있을 때
                    NZCore.instance.asyncManager.RunAsync(() =>
                    {
                        // A session that was never connected, or was disconnected, counts as not open.
                        if (session != null && session.IsOpened())
                        {
                            // 세션에서 요청
                            session.Send(request, callback);
                        }
                        else if (NZGameServerSession.isEnabled)
                        {
                            // 없으면 메인 쓰레드에서 루프
                            Action action = null;
                            // The action re-queues itself on the main thread whenever the session
                            // is missing or closed, forming a polling loop. Example: a session
                            // that opens after 1200 ms gets the request on the first pass after
                            // that, while one that never opens gets ServerTimeout once 5000 ms
                            // have passed since startTick.
                            action = () =>
                            {
                                // 5초 채우면 실패
                                if (Environment.TickCount - startTick >= 5000)
                                {
                                    // The timeout is checked first, so once 5000 ms have passed
                                    // the request fails even if the session has just opened.
                                    callback(new NZResult(NZResult.NZResultCode.ServerTimeout, "GameServer::Timeout"), new Dictionary<string, object>());
                                }
                                else if(session == null || session.IsOpened() == false)
                                    NZCore.instance.RunOnMainThread(action);
                                else 
                                    session.Send(request, callback);
                            };
                            // Starts the loop; action is assigned before this so the lambda can
                            // capture and re-queue itself.
                            NZCore.instance.RunOnMainThread(action);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The listener is attached to the current session object, so a later Connect, which
        /// creates a new session, needs it registered again.
        /// </summary>
        public void RegisterGameServerMessageListener(Action<string, Dictionary<string, object>> listener)
        {
            NZDebug.Verbose("NZGameServerSession::RegisterGameServerMessageListener");

            session.AddOnlinePushListener(listener);
        }

        public void UnregisterGameServerMessageListener(Action<string, Dictionary<string, object>> listener)
        {
            NZDebug.Verbose("NZGameServerSession::UnregisterGameServerMessageListener");

            session.RemoveOnlinePushListener(listener);
        }

        public void RegisterGameServerConnectionListener(Action<NZGameServerConnectionState, NZResult> listener)
        {
            NZDebug.Verbose("NZGameServerSession::RegisterGameServerConnectionListener");

            this.connectionListener = listener;
        }

        /// <summary>
        /// Clears the listener only when the same delegate is passed; a different delegate leaves
        /// the current one in place.
        /// </summary>
        public void UnregisterGameServerConnectionListener(Action<NZGameServerConnectionState, NZResult> listener)
        {
            NZDebug.Verbose("NZGameServerSession::UnregisterGameServerConnectionListener");

            if (this.connectionListener == listener)
                this.connectionListener = null;
        }


        /// <summary>
        /// The ping runs through the async manager and is skipped when no session is stored or it
        /// is not open.
        /// </summary>
        public void SendPing()
        {
            NZCore.instance.asyncManager.RunAsync(() =>
            {
                NZDebug.Verbose("NZGameServerSession::SendPing");

                if (session != null && session.IsOpened() == true)
                    session.SendPing();

            });
        }
    }
}
