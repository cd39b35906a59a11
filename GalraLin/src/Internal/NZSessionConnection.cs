/*
 * Wraps one WebSocket connection that carries request and reply transactions and server push
 * messages. Open builds the socket, attaches its event handlers and connects on a background
 * thread. The first of OnOpen, OnError or OnClose to fire takes the stored open callback, clears
 * it, and reports the result on the main thread. Send registers a transaction by its number and
 * starts its timeout timer. A reply whose header holds a matching txNo completes that transaction,
 * OnTimeout ends it with ServerTimeout, and ResetTransactions fails every pending one. Messages on
 * the online push URIs go to every registered push listener on the main thread.
 */
using System;
using GalraLin.Common;
using System.Collections.Generic;
using GalraLin.Internal;
using WebSocketSharp;
using GalraLin.SDK;


namespace GalraLin.Internal
{
    using SessionListener = Action<NZResult>;
    using AsyncCallback = Action<NZResult>;
    using TransactionCallback = Action<NZResult, Dictionary<string, object>>;
    using OnlineReceiveListener = Action<string, Dictionary<string, object>>;

    /// <summary>
    /// The open callback is read and cleared under lock(this) because the socket's event handlers
    /// may race for it, so it runs at most once per Open.
    /// </summary>
    public sealed class NZSessionConnection
    {
        /// <summary>
        /// Listeners are called in the order they were added. The same delegate may be added more
        /// than once.
        /// </summary>
        List<OnlineReceiveListener> onlinePushListenerList;
        /// <summary>
        /// Pending transactions keyed by transaction number. An entry exists only for a request
        /// sent with a callback, until its reply, timeout or a reset.
        /// </summary>
        Dictionary<int, NZTransaction> transactions;
        WebSocket ws;
        /// <summary>
        /// Set by Open and taken by whichever of OnOpen, OnError or OnClose fires first. A null
        /// value means no open is pending.
        /// </summary>
        SessionListener openCallback;
        /// <summary>
        /// Both URI versions are matched ignoring case and handled the same way.
        /// </summary>
        private static readonly string keyOnlinePushMessageUri_v1 = "push://v1/online/onMessage";
        private static readonly string keyOnlinePushMessageUri_v2 = "push://v2/online/onMessage";
        public bool isGameSession { get; private set; }
        public bool isAuthorized { get; set; }

        /// <summary>
        /// isGameSession is fixed here. A game session needs authorization to count as open, and it
        /// passes replies with an unknown txNo to the push listeners.
        /// </summary>
        internal NZSessionConnection(bool isGameSession = false)
        {
            transactions = new Dictionary<int, NZTransaction>();
            onlinePushListenerList = new List<OnlineReceiveListener>();
            this.isGameSession = isGameSession;
        }

        /// <summary>
        /// A plain session needs only a live socket. A game session also needs the login reply to
        /// have authorized it.
        /// </summary>
        public bool IsOpened()
        {
            if (ws == null)
                return false;

            if (!ws.IsAlive)
                return false;

            if (isGameSession && !isAuthorized)
                return false;

            return true;
        }

        public void Open(string serverAddress, Action<NZResult> callback)
        {
            // The query is left out: a game session's carries the app secret and the access token.
            NZDebug.Verbose("NZSessionConnection::Open : " + serverAddress.Split('?')[0]);

            // An already open connection completes at once, on the caller's thread, without
            // building a new socket.
            if (IsOpened())
                callback(new NZResult(NZResult.NZResultCode.Success));
            else
            {
                // This process-wide check logs the certificate subject and accepts only a
                // certificate with no policy errors.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;

                ws = new WebSocket(serverAddress);

                // The handlers are attached before connecting, so no open, error or close event
                // can be missed.
                ws.OnOpen += OnOpen;
                ws.OnMessage += OnMessage;
                ws.OnError += OnError;
                ws.OnClose += OnClose;

                // Stored under the same lock the event handlers take, since those handlers run on
                // socket threads.
                lock (this)
                {
                    openCallback = callback;
                }

                NZDebug.Verbose("WebSocket::ConnectAsync : begin");

                // The connection is accepted only when the certificate has no policy errors of any
                // kind.
                // The SSL configuration exists only for a secure (wss://) address.
                if (ws.IsSecure)
                    ws.SslConfiguration.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

                // Routes the socket library's own log lines into the verbose log.
                ws.Log.Output = (a, b) => NZDebug.Verbose(a.Message);
                // A game session's handshake request carries the app secret and the access token,
                // so it is not traced.
                ws.Log.Level = isGameSession ? LogLevel.Info : LogLevel.Trace;
                // ConnectAsync is not supported on .NET, so Connect runs off the calling thread.
                WebSocket socket = ws;
                // The socket is captured in a local, so the background Connect uses this socket
                // even if Close sets ws to null meanwhile.
                NZCore.instance.asyncManager.RunAsync(() => socket.Connect());
            }
        }

        bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            NZDebug.Verbose("CERT : " + certificate.Subject);
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// A close while an open is still pending reports NetworkFailure to the open callback. A
        /// close after the open was reported only logs.
        /// </summary>
        void OnClose(object sender, CloseEventArgs e)
        {
            NZDebug.Verbose("WebSocket::OnClose - ");

            lock (this)
            {
                if (openCallback != null)
                {
                    AsyncCallback callback = openCallback;

                    openCallback = null;

                    NZCore.instance.asyncManager.QueueOnMainThread(() =>
                    {
                        callback(new NZResult(NZResult.NZResultCode.NetworkFailure));
                    });
                }
            }
        }

        /// <summary>
        /// Pending transactions are failed first. Then the socket is closed and dropped, so
        /// IsOpened returns false and a later Open builds a new socket.
        /// </summary>
        public void Close()
        {
            ResetTransactions();

            if (ws != null)
            {
                NZDebug.Debug("WebSocket::CloseSession : ");

                ws.Close();
            }

            ws = null;
        }

        /// <summary>
        /// An empty table is swapped in first, so replies or timeouts arriving later find no entry
        /// for the old numbers. The old transactions have their timers stopped here. Then, on the
        /// main thread, each callback receives ServerTimeout with null content, and a throwing
        /// callback is logged without stopping the rest.
        /// </summary>
        public void ResetTransactions()
        {
            Dictionary<int, NZTransaction> oldTransactions = transactions;

            transactions = new Dictionary<int, NZTransaction>();

            foreach (KeyValuePair<int, NZTransaction> transactionPair in oldTransactions)
            {
                NZTransaction transaction = transactionPair.Value;

                transaction.StopTimeoutTimer();
            }

            NZCore.instance.RunOnMainThread(() =>
            {
                foreach (KeyValuePair<int, NZTransaction> transactionPair in oldTransactions)
                {
                    NZTransaction transaction = transactionPair.Value;
                    TransactionCallback callback = transaction.callback;

                    if (callback != null)
                    {
                        try
                        {
                            callback(new NZResult(NZResult.NZResultCode.ServerTimeout), null);
                        }
                        catch (Exception e)
                        {
                            NZDebug.Exception(e);
                        }
                    }

                    transaction.StopTimeoutTimer();
                }
            });
        }


        /// <summary>
        /// Reports Success to the pending open callback on the main thread. If no open is pending,
        /// for example because an error already failed it, only a warning is logged.
        /// </summary>
        void OnOpen(object sender, System.EventArgs eventArgs)
        {
            NZDebug.Debug("NZSessionConnection::OnOpen : " + eventArgs.ToString());

            lock (this)
            {
                if (openCallback != null)
                {
                    AsyncCallback callback = openCallback;
                    openCallback = null;

                    NZCore.instance.asyncManager.QueueOnMainThread(() =>
                    {
                        callback(new NZResult(NZResult.NZResultCode.Success, ""));
                    });
                }
                else
                    NZDebug.Warning("NZSessionConnection::OpenCallback -> null");
            }
        }

        void OnMessage(object sender, MessageEventArgs e)
        {
            String jsonMsg = e.Data;

            NZDebug.Debug("NZSessionConnection::OnMessage : " + jsonMsg);

            try
            {
                List<object> list = NZJson.JsonToObject<List<object>>(jsonMsg);
                String uri = (String)list[0];
                Dictionary<string, object> header = (Dictionary<string, object>)list[1];
                Dictionary<string, object> body = (Dictionary<string, object>)list[2];
                // Push messages never touch the transaction table, even if their header carries a
                // txNo.
                if (uri.Equals(keyOnlinePushMessageUri_v1, StringComparison.OrdinalIgnoreCase) || uri.Equals(keyOnlinePushMessageUri_v2, StringComparison.OrdinalIgnoreCase))
                {
                    // Each listener is posted on its own and wrapped in its own try, so one
                    // listener throwing does not stop the others. A copy of the list is walked, as
                    // the main thread may add or remove listeners meanwhile.
                    foreach (OnlineReceiveListener listener in onlinePushListenerList.ToArray())
                        NZCore.instance.RunOnMainThread(() =>
                        {
                            if (listener != null)
                            {
                                try
                                {
                                    listener(uri, body);
                                }
                                catch (Exception e2)
                                {
                                    NZDebug.Exception(e2);
                                }
                            }
                        });
                }
                else
                {
                    // Replies are matched on the main thread, the same thread where OnTimeout
                    // checks the table.
                    NZCore.instance.RunOnMainThread(() =>
                    {
                        // A login reply with a Success status marks the connection as authorized.
                        // It then still goes through the txNo matching below like any other reply.
                        if (uri == "session://v2/app/login")
                        {
                            if (body.ContainsKey("status"))
                            {
                                if ((Int64)body["status"] == NZResult.NZResultCode.Success)
                                {
                                    isAuthorized = true;
                                    NZDebug.Debug("NZGameSession::Authorized");
                                }
                                else
                                    NZDebug.Error("NZGameSession::Authorization failed : " + body["status"].ToString());
                            }
                        }

                        if (header.ContainsKey("txNo"))
                        {
                            // The JSON parser yields numbers as Int64, so txNo is unboxed to Int64
                            // before narrowing. The number is copied into the body so callbacks
                            // and listeners can read it.
                            Int32 txNo = (Int32)(Int64)header["txNo"];
                            body.Add("txNo", txNo);

                            if (transactions.ContainsKey(txNo))
                            {

                                NZTransaction transaction = transactions[txNo];

                                if (transaction != null)
                                {
                                    TransactionCallback callback = transaction.callback;

                                    // The timer is stopped and the entry removed before the
                                    // callback runs. A timeout firing later then finds no entry
                                    // and does not call the callback a second time.
                                    transaction.StopTimeoutTimer();
                                    transactions.Remove(txNo);

                                    if (callback != null)
                                    {
                                        // A reply that lacks status or desc still ends the
                                        // transaction, but its callback is not called.
                                        if (body.ContainsKey("status") && body.ContainsKey("desc"))
                                        {
                                            // For example, a body {status: 5, desc: "x"} gives
                                            // callback(NZResult(5, "x"), null), and a content
                                            // object, if present, becomes the second argument.
                                            NZResult result = new NZResult((Int32)(Int64)body["status"], (String)body["desc"]);
                                            Dictionary<string, object> content = null;

                                            if (body.ContainsKey("content"))
                                                content = (Dictionary<string, object>)body["content"];

                                            try
                                            {
                                                callback(result, content);
                                            }
                                            catch (Exception e2)
                                            {
                                                NZDebug.Exception(e2);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (isGameSession)
                            {
                                // In a game session, a reply with a txNo that matches no pending
                                // transaction goes to the push listeners. A plain session drops
                                // such a reply.
                                NZDebug.Debug("GameServerMessage : " + uri);

                                foreach (OnlineReceiveListener listener in onlinePushListenerList)
                                    listener(uri, body);
                            }
                        }

                    });
                }
            }
            catch (Exception ex)
            {
                NZDebug.Exception(ex);
            }
        }

        /// <summary>
        /// Fails a pending open with NetworkFailure and the error message. An error after the open
        /// completed is only logged, and pending transactions are left to their timeouts.
        /// </summary>
        void OnError(object sender, ErrorEventArgs errorEventArgs)
        {
            NZDebug.Error("NZSessionConnection::OnError : " + errorEventArgs.Message.ToString());

            lock (this)
            {
                if (openCallback != null)
                {
                    AsyncCallback cb = openCallback;
                    openCallback = null;

                    NZCore.instance.asyncManager.QueueOnMainThread(() =>
                    {
                        cb(new NZResult(NZResult.NZResultCode.NetworkFailure, errorEventArgs.Message.ToString()));
                    });
                }
            }
        }

        public void SendPing()
        {
            try
            {
                NZDebug.Debug("NZSessionConnection::SendPing()");
                NZDebug.Debug("NZSessionConnection::SendPing() result : true");
            }
            catch (Exception ee)
            {
                NZDebug.Exception(ee);
            }
        }

        /// <summary>
        /// Only a request with a callback is tracked. One without a callback is sent and never gets
        /// a timeout or reply call. Any failure, including a null socket before Open, is logged and
        /// not passed to the callback, which then ends through its timeout.
        /// </summary>
        public void Send(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback)
        {
            try
            {
                NZTransaction transaction = new NZTransaction(request, callback);
                if (callback != null)
                {
                    // Indexer assignment replaces any entry with the same number instead of
                    // throwing.
                    transactions[transaction.transactionNo] = transaction;
                    NZDebug.Verbose("transaction registered : " + transaction.ToString());
                    // The timer starts before sending, so a send that throws still ends in the
                    // timeout result.
                    transaction.StartTimeoutTimer(OnTimeout);
                }

                string requestString = transaction.request.RequestString();

                NZDebug.Debug("NZSessionConnection::Send(" + requestString + ")");

                ws.Send(requestString);
            }
            catch (Exception ee)
            {
                NZDebug.Exception(ee);
            }
        }

        /// <summary>
        /// The check runs on the main thread, where replies are matched too, so a transaction that
        /// was already answered is skipped. The timeout result carries content holding only the
        /// number, for example {txNo: 7}.
        /// </summary>
        void OnTimeout(NZTransaction transaction)
        {
            try
            {
                NZDebug.Error("NZSessionConnection::OnTimeout(" + transaction.ToString() + ")");

                NZCore.instance.RunOnMainThread(() =>
                {
                    int txNo = transaction.transactionNo;

                    if (transactions.ContainsKey(txNo))
                    {
                        TransactionCallback callback = transaction.callback;

                        if (callback != null)
                        {
                            try
                            {
                                Dictionary<string, object> content = new Dictionary<string, object>();
                                content.Add("txNo", txNo);

                                callback(new NZResult(NZResult.NZResultCode.ServerTimeout), content);
                            }
                            catch (Exception e)
                            {
                                NZDebug.Exception(e);
                            }
                        }
                    }

                    transactions.Remove(transaction.transactionNo);
                });
            }
            catch (Exception ee)
            {
                NZDebug.Exception(ee);
            }
        }

        /// <summary>
        /// Adds the listener for push messages. On a game session, it also receives replies whose
        /// txNo matches no pending transaction.
        /// </summary>
        public void AddOnlinePushListener(Action<string, Dictionary<string, object>> listener)
        {
            try
            {
                onlinePushListenerList.Add(listener);
            }
            catch (Exception ee)
            {
                NZDebug.Exception(ee);
            }
        }

        /// <summary>
        /// Removes the first occurrence of the same delegate. A listener that is not in the list is
        /// ignored.
        /// </summary>
        public void RemoveOnlinePushListener(Action<string, Dictionary<string, object>> listener)
        {
            try
            {
                onlinePushListenerList.Remove(listener);
            }
            catch (Exception ee)
            {
                NZDebug.Exception(ee);
            }
        }
    }
}
