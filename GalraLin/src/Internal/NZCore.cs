/*
 * Runs the client's sign-in and session lifecycle through one lazily created shared instance.
 * Start loads the saved account and token, then opens the session connection, fetches the infodesk
 * settings, logs in and loads the local player. After that, heartbeat and ping timers keep the
 * session alive. Every server call goes through SendRequest, which works on the async manager and,
 * when the connection is closed, resumes the login on the main thread before sending. The account,
 * auth data, local player and infodesk are shared fields: the login, refresh, logout and infodesk
 * callbacks write them, and isAuthorized and the timers read them. The timers start only after a
 * successful Login.
 */
using System;
using System.Text;
using System.Collections.Generic;
using GalraLin.Common;
using GalraLin.SDK;

namespace GalraLin.Internal
{
    /// <summary>
    /// Reached through the static instance property. The constructor is internal, so code outside
    /// the assembly cannot create another instance.
    /// </summary>
    public sealed class NZCore
    {
        /// <summary>
        /// Creates the async manager and session connection before any request can use them. It
        /// then calls NZSystemInternal.CreateInstance and asks NZUnity to create its game object.
        /// This runs once per NZCore, and the instance getter builds only one.
        /// </summary>
        internal NZCore()
        {
            _asyncManager = new NZAsyncManager();
            _sessionConnection = new NZSessionConnection(false);

            NZSystemInternal.CreateInstance();
            NZUnity.instance.CreateValrinorGameObject();
        }

        // configuration
        public NZConfiguration configuration {
            // The getter never returns null: when no configuration was set, or null was assigned,
            // reading it stores and returns a new default one.
            get {
                if (_configuration == null)
                    _configuration = new NZConfiguration();
                return _configuration;
            }

            set {
                _configuration = value;
            }
        }

        public NZAsyncManager asyncManager {
            get {
                return _asyncManager;
            }
        }

        public NZSessionConnection sessionConnection {
            get {
                return _sessionConnection;
            }
        }

        /// <summary>
        /// Disconnects the game server session only when it is enabled and the caller asks for it.
        /// It then closes the session connection and stops both timers. Start and the failed login
        /// and refresh paths use the default, so the game server session goes down too.
        /// </summary>
        public void CloseSession(bool closeGameServerSession = true)
        {
            if (NZGameServerSession.isEnabled) {
                if (closeGameServerSession) {
                    NZGameServerSession.instance.Disconnect();
                }
            }

            _sessionConnection.Close();
            
            StopHeartbeat();
            StopPing();
        }

        public void SendRequest(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback)
        {
            NZDebug.Enter("NZCore::SendRequest");
            // A failed check queues the callback with InvalidParameter on the main thread and returns,
            // so the callback is never called inline.
            if (AssertCallback(request != null, new NZResult(NZResult.NZResultCode.InvalidParameter, "request is null"), null, callback)) return;

            // The open check and the send run on the async manager. When the connection is closed,
            // Resume is queued to the main thread and the request is sent only after Resume
            // reports success. Otherwise the callback gets Resume's result with null content.
            _asyncManager.RunAsync(delegate {
                if (_sessionConnection.IsOpened()) {
                    _sessionConnection.Send(request, callback);
                } else {
                    RunOnMainThread(delegate {
                        Resume((NZResult result) => {
                            if (result.isSuccess) {
                                _sessionConnection.Send(request, callback);
                            } else {
                                if (callback != null) callback(result, null);
                            }
                        });
                    });
                }
            });
            NZDebug.Leave("NZCore::SendRequest");
        }

        public void RunOnMainThread(Action action)
        {
            _asyncManager.QueueOnMainThread(action);
        }

        /// <summary>
        /// Returns true when the check fails, and the caller must then return. The callback later
        /// receives param on the main thread, so failure paths stay asynchronous like the success
        /// paths. When expression holds, it returns false and queues nothing.
        /// </summary>
        public bool AssertCallback<T>(bool expression, T param, Action<T> callback)
        {
            if (!expression) {
                NZDebug.Error("NZCore::AssertCallback called : " + param);
                _asyncManager.QueueOnMainThread(delegate(){
                    if (callback != null) callback(param);
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the one-argument form, but it hands both values to the callback. SendRequest
        /// uses it to pass null content with the error result.
        /// </summary>
        public bool AssertCallback<T1, T2>(bool expression, T1 param1, T2 param2, Action<T1, T2> callback)
        {
            if (!expression) {
                NZDebug.Error("NZCore::AssertCallback called : " + param1);
                _asyncManager.QueueOnMainThread(delegate(){
                    if (callback != null) callback(param1, param2);
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when auth data exists and passes IsValid and an account is loaded. When it
        /// turns false, SendHeartbeat and SendPing stop their timers, and Resume skips the
        /// reconnect.
        /// </summary>
        public bool isAuthorized {
            get {
                return _authData != null && _authData.IsValid() && _account != null;
            }
        }

        /// <summary>
        /// Always clears the in-memory account, token and local player. With persistent set, it
        /// also erases the saved copies, so the next Start finds nothing and takes the HTTP
        /// infodesk path.
        /// </summary>
        private void RemoveAuthData(bool persistent)
        {
            _account = null;
            _authData = null;
            _localPlayer = null;
            if (persistent) {
                NZAccount.RemovePersistentStorage();
                NZAuthData.RemovePersistentStorage();
            }
        }

        public void Start(Action<NZResult, bool> callback)
        {
            // Closes any current session first, so Start begins with a closed connection and
            // stopped timers.
            CloseSession();
            
            NZDebug.Verbose("NZCore::Start()");

            NZAccount account = NZAccount.LoadFromPersistentStorage();
            NZAuthData authData = NZAuthData.LoadFromPersistentStorage();

            if (authData == null) NZDebug.Warning("AuthData missing");
            if (account == null) NZDebug.Warning("Account missing");
            
            // With no saved sign-in, Start only fetches the infodesk over HTTP, and the callback
            // gets false for signed in.
            if (authData == null || account == null) {
                NZDebug.Debug("authData or account is null");
                UpdateInfodeskViaHTTP((NZResult infodeskResult) => {
                    if (callback != null) callback(infodeskResult, false);
                });
                return;
            }

            // Device accounts sign in again through NZDeviceAuth to get a fresh user id and access
            // token before the session login. Other providers reuse the saved account as it is.
            if (account.idpCode.Equals(NZAccount.NZIdpCode.Device)) {
                NZDeviceAuth.Login((bool isLoggedIn, string userId, string accessToken) => {
                    if (isLoggedIn) {
                        account = NZAccount.CreateDeviceAccount(userId, accessToken);
                        ConnectAndUpdateInfodeskAndLogin(account, authData, (NZResult infodeskResult, NZResult loginResult) => {
                            // The bool is isAuthorized read after the whole chain, while the
                            // result is the open or infodesk one. So when the infodesk succeeds
                            // but login fails, the callback gets a successful result with false.
                            if (callback != null) callback(infodeskResult, NZCore.instance.isAuthorized );
                        });
                    } else {
                        if (callback != null) {
                            // A failed device login reports Failure and false, and the session
                            // connection is not opened.
                            NZResult result = new NZResult(NZResult.NZResultCode.Failure);
                            callback(result, false);
                        }
                    }
                });
            } else {
                ConnectAndUpdateInfodeskAndLogin(account, authData, (NZResult infodeskResult, NZResult loginResult) => {
                    if (callback != null) callback(infodeskResult, NZCore.instance.isAuthorized);
                });
            }
        }

        public NZLocalPlayer localPlayer {
            get {
                return _localPlayer;
            }
        }

        public NZAccount account {
            get {
                return _account;
            }
        }

        public NZAuthData authData {
            get {
                return _authData;
            }
        }

        /// <summary>
        /// Chains four steps, each running only after the one before succeeds: open the session at
        /// the configured sessionUrl, fetch the infodesk over it, log in, and load the local
        /// player. On an open failure the first result is the open result; otherwise it is the
        /// infodesk result. The second result is null, the login failure, or the local player
        /// result.
        /// </summary>
        internal void ConnectAndUpdateInfodeskAndLogin(NZAccount account, NZAuthData authData, Action<NZResult, NZResult> callback)
        {
            NZDebug.Verbose("NZCore::ConnectAndUpdateInfodeskAndLogin(" + account + ", " + authData + ")");

            string url = (string)NZCore.instance.configuration["sessionUrl"];

            // An open failure goes to the callback, with a null second result, so SendRequest does
            // not try Resume again on a connection that cannot open.
            _sessionConnection.Open(url, (NZResult x) => {
                if (!x.isSuccess) {
                    if (callback != null) callback(x, null);
                    return;
                }
                UpdateInfodesk((NZResult infodeskResult) => {
                    if (infodeskResult.isSuccess) {
                        Login(account, authData, (NZResult loginResult) => {
                            if (loginResult.isSuccess) {
                                // After a successful login, the local player result becomes the
                                // second value. It can also be the game server connect result.
                                UpdateLocalPlayer((NZResult localPlayerResult) => {
                                    if (callback != null) callback(infodeskResult, localPlayerResult);
                                });
                            } else {
                                if (callback != null) callback(infodeskResult, loginResult);
                            }
                        });
                    } else {
                        // When the open or infodesk step fails, the second result is null.
                        // Callers that read loginResult must handle null.
                        if (callback != null) callback(infodeskResult, null);
                    }
                });
            });
        }

        private void Login(NZAccount account, NZAuthData authData, Action<NZResult> callback)
        {
            NZDebug.Verbose("NZCore::Login(" + account + ", " + authData + ")");
            if (AssertCallback(account != null && account.IsValid(), new NZResult(NZResult.NZResultCode.InvalidParameter, "account is null"), callback)) return;

            NZSessionRequest request = NZSessionRequest.LoginRequest(account, authData);

            SendRequest(request, delegate(NZResult result, Dictionary<string, object> content) {
                // Any exception while reading the reply, such as a missing key or a failed cast,
                // becomes ClientException and still reaches the callback.
                try {
                    if (result.isSuccess) {
                        // Check player id
                        NZPlayer playerInfo = new NZPlayer((Dictionary<string, object>) content["player"]);
                        // A reply without a player id fails with InternalError before any field
                        // changes, so the previous account and token stay in place.
                        if (playerInfo == null || string.IsNullOrEmpty(playerInfo.playerId)) {
                            if (callback != null) callback(new NZResult(NZResult.NZResultCode.InternalError));
                            return;
                        }

                        // Parse account
                        string idpAlias = (string)((Dictionary<string, object>) content["player"])["idpAlias"];

                        // For any provider except GSP, a non-empty idpAlias replaces the account's
                        // userId before the account is kept and saved.
                        if(!account.idpCode.Equals(NZAccount.NZIdpCode.GSP))
                        {
                            // [NZSDK-261] 웹 로그인의 경우, userId대신 idpAlias를 사용할 수 있어야 한다 
                            if(!string.IsNullOrEmpty(idpAlias))
                            {
                                account.userId = idpAlias;
                            }
                        }

                        _account = account;

                        // Parse zat
                        String zat = (String) content["zat"];
                        // The value is cast straight to long. SendHeartbeat later compares it with
                        // the current UTC time in milliseconds.
                        long zatExpiryTime = (long) content["zatExpiryTime"];
                        _authData = new NZAuthData(playerInfo.playerId, zat, zatExpiryTime);

                        // Both are saved only after the whole reply has been read, so the next
                        // Start can load them.
                        _account.SaveToPersistentStorage();
                        _authData.SaveToPersistentStorage();

                        // These are the only calls that start the timers. StartHeartbeat reads its
                        // interval from the infodesk fetched just before the login.
                        StartHeartbeat();
                        StartPing();

                        NZDebug.Debug("NZCore::Login result : " + result);
                    } else {
                        // Persisted sign-in data is wiped only for AuthFailure or
                        // SessionTimeout. Other failures clear the in-memory state but keep the
                        // saved data, so the next Start can retry.
                        RemoveAuthData(result.code == NZResult.NZResultCode.AuthFailure || result.code == NZResult.NZResultCode.SessionTimeout);
                        CloseSession();
                        NZDebug.Error("NZCore::Login result : " + result);
                    }
                } catch (Exception e) {
                    NZDebug.Exception(e);
                    // This result replaces the server result, so the callback sees the exception
                    // text. Fields already set before the throw stay set.
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                if (callback != null) callback(result);
            });
        }

        internal void Logout(Action<NZResult> callback)
        {
            NZDebug.Verbose("NZCore::Logout()");
            // A missing or invalid account or token is reported as NotAuthorized, not as an
            // error.
            if (AssertCallback(_account != null && _account.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            if (AssertCallback(_authData != null && _authData.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;


            // The token being logged out is the current _authData, checked just above.
            NZSessionRequest request = NZSessionRequest.ZATLogoutRequest(_authData);
            
            SendRequest(request, delegate(NZResult result, Dictionary<string, object> content) {
                try {
                    if (result.isSuccess) {
                        // Only a successful logout erases the saved sign-in and closes the
                        // session. A failed logout changes nothing and just passes the result on.
                        RemoveAuthData(true);
                        CloseSession();

                        NZDebug.Debug("NZCore::Logout result : " + result);
                    } else
                        NZDebug.Error("NZCore::Logout result : " + result);
                } catch (Exception e) {
                    NZDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                
                if (callback != null) callback(result);
            });
        }

        public void Resume(Action<NZResult> callback)
        {
            NZDebug.Verbose("NZCore::Resume()");
            // Nothing to resume: success is reported as Success. SendPing passes a null callback,
            // and the player may have signed out before its Resume runs.
            if (account == null || !instance.isAuthorized) 
            {
                if (callback != null) callback(new NZResult(NZResult.NZResultCode.Success, ""));
                return;
            }
            // Device accounts log in through NZDeviceAuth again and replace _account with the new
            // device account, keeping the current _authData for the session login.
            if (account.idpCode.Equals(NZAccount.NZIdpCode.Device)) {
                NZDeviceAuth.Login((bool isLogin, string userId, string accessToken) => {
                    if (isLogin) {
                        _account = NZAccount.CreateDeviceAccount(userId, accessToken);

                        ConnectAndUpdateInfodeskAndLogin(_account, _authData, (NZResult infodeskRes, NZResult result) => {
                            // A null second result means the open or infodesk step failed, so that
                            // first result is reported instead.
                            result = result ?? infodeskRes;
                            if (result.isSuccess)
                                NZDebug.Debug("NZCore::Resume result : " + result);
                            else
                                NZDebug.Error("NZCore::Resume result : " + result);
                            
                            if (callback != null) callback(result);
                        });
                    } else {
                        // When the device login fails, the account and token are left as they
                        // were, and the caller gets Failure.
                        NZResult result = new NZResult(NZResult.NZResultCode.Failure);

                        if (result.isSuccess)
                            NZDebug.Debug("NZCore::Resume result : " + result);
                        else
                            NZDebug.Error("NZCore::Resume result : " + result);
                        
                        if (callback != null) callback(result);
                    }
                });
            } else {
                // Other providers reconnect and log in again with the stored account and token.
                ConnectAndUpdateInfodeskAndLogin(_account, _authData, (NZResult infodeskRes, NZResult result) => {
                    result = result ?? infodeskRes;
                    if (result.isSuccess)
                        NZDebug.Debug("NZCore::Resume result : " + result);
                    else
                        NZDebug.Error("NZCore::Resume result : " + result);
                    
                    if (callback != null) callback(result);

                });
            }
        }

        private void UpdateLocalPlayer(Action<NZResult> callback)
        {
            // Both checks fail with NotAuthorized. In the login chain they pass, because Login has
            // just set both fields.
            if (AssertCallback(_account != null && _account.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            if (AssertCallback(_authData != null && _authData.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;

            // request LocalPlayer
            NZSessionRequest request = NZSessionRequest.LocalPlayerRequest(_authData);
            
            SendRequest(request, delegate(NZResult result, Dictionary<string, object> content) {
                try {
                    if (result.isSuccess) {
                        // The player object is built from the reply's player entry before any game
                        // server work starts.
                        _localPlayer = new NZLocalPlayer((Dictionary<string, object>) content["player"]);

                        NZDebug.Debug("NZCore::UpdateLocalPlayer result : " + result);

                        // connect gameServerSession (optional)
                        if (NZGameServerSession.isEnabled) {
                            // With the game server session enabled, its Connect supplies the
                            // result given to the callback, so a connect failure becomes the local
                            // player result.
                            NZGameServerSession.instance.Connect(callback);
                        } else
                            callback(result);

                        
                    } else {
                        NZDebug.Error("NZCore::UpdateLocalPlayer result : " + result);
                        // On failure, _localPlayer keeps its earlier value.
                        if (callback != null) callback(result);
                    }
                } catch (Exception e) {
                    NZDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                    callback(result);
                }
            });
        }

        /// <summary>
        /// Fallback, in seconds, used when the infodesk has no session timeout.
        /// </summary>
        const float defaultSessionTimeoutSecond = 10;
        /// <summary>
        /// Reads sdk.sessionTimeout, given in milliseconds, and converts it to seconds: for
        /// example, 15000 gives 15.0. If there is no infodesk, no sdk section or no key, the result
        /// is 10. A failed cast is logged and also gives 10.
        /// </summary>
        internal float sessionTimeoutFromInfodesk {
            get {
                try {
                    if (_infodesk != null) {
                        if (_infodesk.ContainsKey("sdk")) {
                            Dictionary<string, object> v = (Dictionary<string, object>)_infodesk["sdk"];
                            if (v.ContainsKey("sessionTimeout")) {
                                return (long)v["sessionTimeout"] / 1000.0f;
                            }
                        }
                    }
                    return defaultSessionTimeoutSecond;
                } catch (Exception e) {
                    NZDebug.Exception(e);
                    return defaultSessionTimeoutSecond;
                }
            }
        }

        /// <summary>
        /// Fallback heartbeat interval in seconds when the infodesk has none.
        /// </summary>
        const float defaultHeartbeatIntervalSecond = 120;
        /// <summary>
        /// Same lookup as the session timeout, using sdk.heartbeatInterval: for example, 60000
        /// gives 60 seconds, and a missing value gives 120. A value of 0 or less makes
        /// StartHeartbeat schedule nothing.
        /// </summary>
        private float heartbeatIntervalFromInfodesk {
            get {
                try {
                    if (_infodesk != null) {
                        if (_infodesk.ContainsKey("sdk")) {
                            Dictionary<string, object> v = (Dictionary<string, object>)_infodesk["sdk"];
                            if (v.ContainsKey("heartbeatInterval")) {
                                return (long)v["heartbeatInterval"] / 1000.0f;
                            }
                        }
                    }
                    return defaultHeartbeatIntervalSecond;
                } catch (Exception e) {
                    NZDebug.Exception(e);
                    return defaultHeartbeatIntervalSecond;
                }
            }
        }

        private void StartHeartbeat()
        {
            // Stops any running heartbeat and resets the sequence to 1, so each login restarts the
            // count. The interval is passed to NZUnity's controller only if a controller exists.
            StopHeartbeat();
            
            _heartbeatSequence = 1;
            _heartbeatInterval = heartbeatIntervalFromInfodesk;

            if (_heartbeatInterval > 0) {
                NZDebug.Debug("NZCore::StartHeartbeat heartbeatInterval(" + _heartbeatInterval + ")");
                if (NZUnity.instance.controller != null)
                    NZUnity.instance.controller.StartHeartbeat( _heartbeatInterval);
            }
        }

        private void StopHeartbeat()
        {
            NZDebug.Debug("NZCore::StopHeartbeat");
            if (NZUnity.instance.controller != null)
                    NZUnity.instance.controller.StopHeartbeat();
        }

        /// <summary>
        /// Refresh margin: the token is refreshed once it will expire within 1200 seconds (20
        /// minutes) from now.
        /// </summary>
        const long authDataExpireSeconds = 1200;
        internal void SendHeartbeat()
        {
            // Stops the heartbeat instead of sending once the player is no longer authorized.
            if (!isAuthorized) {
                StopHeartbeat();
                return;
            }

            // The sequence rises by one per heartbeat, starting from 1 after each StartHeartbeat.
            // The interval is sent in milliseconds, so 120 seconds becomes 120000.
            NZSessionRequest request = NZSessionRequest.HeartbeatRequest(_authData, _heartbeatSequence++, (long)(_heartbeatInterval * 1000));
            SendRequest(request, null);   // 컨텐츠에 Heartbeat 결과를 전파하지 않는다

            // The variable holds now plus the 20-minute margin, in milliseconds. For example, with
            // the expiry 15 minutes away, now plus 20 minutes is past it, so RefreshZAT runs with
            // no callback. The check repeats on every heartbeat while the condition holds.
            long currentTimeMillis = NZDateTime.GetMilliSeconds(DateTime.UtcNow) + (authDataExpireSeconds * 1000);
            if (currentTimeMillis > _authData.expiryTime)
                RefreshZAT(null);
        }

        private void StartPing()
        {
            StopPing();
            
            // The ping interval is fixed at 5 rather than read from the infodesk.
            _pingInterval = 5;

            if (_pingInterval > 0) {
                NZDebug.Debug("NZCore::StartPing pingInterval(" + _pingInterval + ")");
                if (NZUnity.instance.controller != null)
                    NZUnity.instance.controller.StartPing( _pingInterval);
            }
        }

        private void StopPing()
        {
            NZDebug.Debug("NZCore::StopPing");
            if (NZUnity.instance.controller != null)
                    NZUnity.instance.controller.StopPing();
        }


        internal void SendPing()
        {
            // Like SendHeartbeat, it stops its own timer once the player is not authorized.
            if (!isAuthorized) {
                StopPing();
                return;
            }

            // No ping message is sent. The connection is checked off the main thread, and if it is
            // closed, Resume is queued on the main thread to reconnect and log in again.
            _asyncManager.RunAsync(delegate {
                NZDebug.Enter("NZCore::SendPing");

                if (!_sessionConnection.IsOpened()) {
                    RunOnMainThread(delegate {
                        Resume(null);
                    });
                }
            });
        }

        internal void RefreshZAT(Action<NZResult> callback)
        {
            // Both checks report NotAuthorized through the callback, which is null when
            // SendHeartbeat triggers the refresh.
            if (AssertCallback(_account != null && _account.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            if (AssertCallback(_authData != null && _authData.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;

            NZSessionRequest request = NZSessionRequest.ZATRefreshRequest(_authData);

            SendRequest(request, delegate(NZResult result, Dictionary<string, object> content) {
                try {
                    if (result.isSuccess) {
                        // Updates the token and expiry in place on the existing auth data and
                        // saves them, so isAuthorized stays true during the refresh.
                        _authData.valrinorAccessToken = (String) content["zat"];
                        _authData.expiryTime = (long) content["zatExpiryTime"];
                        _authData.SaveToPersistentStorage();

                        NZDebug.Debug("NZCore::RefreshZAT result : " + result);
                    } else {
                        // Same failure rule as Login: saved data is erased only for AuthFailure or
                        // SessionTimeout, and the session is closed either way.
                        RemoveAuthData(result.code == NZResult.NZResultCode.AuthFailure || result.code == NZResult.NZResultCode.SessionTimeout);
                        CloseSession();
                        NZDebug.Error("NZCore::RefreshZAT result : " + result);
                    }
                } catch (Exception e) {
                    NZDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                if (callback != null)
                    callback(result);
            });
        }
        
        public NZInfodesk infodesk {
            get {
                return _infodesk;
            }
        }

        private void UpdateInfodeskViaHTTP(Action<NZResult> callback)
        {
            // infodesk 요청시 필수 파라미터 처리
            NZDebug.Verbose("NZCore::UpdateInfodeskViaHTTP");
            // Start calls this when no saved sign-in exists, so the infodesk is fetched without a
            // session. The values are checked in order, and the first empty one fails with
            // InvalidParameter naming it.
            if (AssertCallback(!string.IsNullOrEmpty(NZCore.instance.configuration.infodeskUrl), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid infodeskUrl"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZCore.instance.configuration.appId), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid appId"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZCore.instance.configuration.appVersion), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid appVersion"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZUnity.sdkVersion), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid sdkVersion"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.os), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid os"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZCore.instance.configuration.market), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid market"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.languageCode), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid languageCode"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.deviceId), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid deviceId"), callback)) return;

            // The URL is the infodesk address with the values appended as query text. For example,
            // appId abc and appVer 1.0 give infodeskUrl?appId=abc&appVer=1.0, followed by the
            // remaining pairs.
            StringBuilder queryParameter = new StringBuilder(NZCore.instance.configuration.infodeskUrl)
                .Append("?appId=" + NZCore.instance.configuration.appId)
                .Append("&appVer="  + NZCore.instance.configuration.appVersion)
                .Append("&sdkVer=" + NZUnity.sdkVersion)
                .Append("&os=" + NZSystemInternal.instance.os)
                .Append("&market=" + NZCore.instance.configuration.market)
                .Append("&lang=" + NZSystemInternal.instance.languageCode)
                .Append("&deviceId=" + NZSystemInternal.instance.deviceId);
            NZWWW.Request(queryParameter.ToString(), NZWWW.NZHttpMethod.Get, null, null, delegate(bool res, string text) {
                NZResult result = null;
                // A failed request or an empty body gives Failure, and the infodesk is not
                // touched.
                if (res && !string.IsNullOrEmpty(text)) {
                    // Parsing response of http request 
                    Dictionary<string, object> httpResponseContent = GalraLin.Common.NZJson.JsonToObject<Dictionary<string, object>>(text);
                    // The infodesk is replaced only when the parsed reply has a non-null content
                    // entry.
                    if(httpResponseContent["content"] != null) _infodesk = new NZInfodesk((Dictionary<string, object>)httpResponseContent["content"]);
                
                    if(httpResponseContent.ContainsKey("status")) {
                        // The server's status number and desc text become the result, so the
                        // server decides whether this counts as success.
                        result = new NZResult((int)((long)httpResponseContent["status"]), (string)httpResponseContent["desc"]);
                        NZDebug.Debug("NZCore::UpdateInfodesk result : " + result);
                    } else {
                        // A body without status gives InternalError, even when its content was
                        // parsed and stored.
                        result = new NZResult(NZResult.NZResultCode.InternalError);
                        NZDebug.Error("NZCore::UpdateInfodesk result : " + result);
                    }
                } else {
                    result = new NZResult( NZResult.NZResultCode.Failure, "Infodesk request fail");
                    NZDebug.Error("NZCore::UpdateInfodesk result : " + result);
                }
                if (callback != null) callback(result);
            });
        }

        // update infodesk via session
        private void UpdateInfodesk(Action<NZResult> callback)
        {
            // Runs the same checks as the HTTP path except infodeskUrl, because this request goes
            // over the open session.
            NZDebug.Verbose("NZCore::UpdateInfodesk");
            // infodesk 요청시 필수 파라미터 처리
            if (AssertCallback(!string.IsNullOrEmpty(NZCore.instance.configuration.appId), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid appId"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZCore.instance.configuration.appVersion), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid appVersion"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZUnity.sdkVersion), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid sdkVersion"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.os), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid os"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZCore.instance.configuration.market), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid market"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.languageCode), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid languageCode"), callback)) return;
            if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.deviceId), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid deviceId"), callback)) return;

            NZSessionRequest request = NZSessionRequest.InfodeskRequest();

            SendRequest(request, delegate(NZResult result, Dictionary<string, object> content) {
                if (result.isSuccess) {
                    // The whole reply content becomes the infodesk, unlike the HTTP path, which
                    // takes the content entry. On failure the previous infodesk is kept.
                    _infodesk = new NZInfodesk(content);
                    NZDebug.Debug("NZCore::UpdateInfodesk result : " + result);
                } else
                    NZDebug.Error("NZCore::UpdateInfodesk result : " + result);

                if (callback != null) callback(result);
            });
        }

        /// <summary>
        /// Created on first access; later reads return the same object.
        /// </summary>
        public static NZCore instance {
            get {
                if (_instance == null)
                    _instance = new NZCore();
                return _instance;
            }
        }

        private static NZCore _instance = null;

        private NZConfiguration _configuration;

        private NZAsyncManager _asyncManager;
        private NZSessionConnection _sessionConnection;

        /// <summary>
        /// Cleared together by RemoveAuthData. Login sets the account and auth data, and
        /// UpdateLocalPlayer sets the player.
        /// </summary>
        private NZLocalPlayer _localPlayer;
        private NZAccount _account;
        private NZAuthData _authData;

        /// <summary>
        /// Number of the next heartbeat, reset to 1 by StartHeartbeat and increased by
        /// SendHeartbeat.
        /// </summary>
        private long _heartbeatSequence;
        /// <summary>
        /// Heartbeat interval in seconds, as last read from the infodesk by StartHeartbeat.
        /// </summary>
        private float _heartbeatInterval;
        private float _pingInterval;

        /// <summary>
        /// Set by either infodesk path and null until one succeeds. While it is null, the timeout
        /// and interval getters use their defaults.
        /// </summary>
        private NZInfodesk _infodesk;
    }
}
