using System;
using System.Collections.Generic;
using System.Timers;
using GalraLin.Common;
using GalraLin.SDK;

namespace GalraLin.Internal
{
    //
    // SDK 요청을 Transaction 단위로 저장해 간직합니다.
    // Trasaction은 트랜잭션 번호와 해당 트랜잭션 번호를 처리할 Callback Action으로 구성됩니다.
    //
    public sealed class NZTransaction
    {
        private int _transactionNo;
        private NZSessionRequest _request;
        private Action<NZResult, Dictionary<string, object>> _callback;
        private Timer _timer;
        private Action<NZTransaction> _timeoutHandler;
        private static readonly Random _random = new Random();

        /// <summary>
        /// The transaction number is written back onto the request, so the request and the
        /// transaction always carry the same number.
        /// </summary>
        internal NZTransaction(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback)
        {
            _request = request;
            _callback = callback;

            // txNo 번호가 request 중에 이미 존재한다면 그 요청의 번호를 사용하고 
            // 존재하지 않는 다면 랜덤으로 ID 생성
            if (request.header.ContainsKey("txNo"))
            {
                // An existing "txNo" header is reused, letting a resent request keep the number
                // the server already knows.
                _transactionNo = request.transactionNo = Convert.ToInt32(request.header["txNo"]);
            }
            else
            {
                // One generator for all transactions, so two made in the same clock tick no longer
                // share a seed and a number. Next() returns 0 to int.MaxValue - 1, so after the increment
                // the number is in 1..int.MaxValue and never 0.
                lock (_random) _transactionNo = _random.Next();
                _transactionNo++;
                request.transactionNo = _transactionNo;                
            }
        }

        public int transactionNo
        {
            get { return _transactionNo; }
        }

        public NZSessionRequest request
        {
            get { return _request; }
        }

        public Action<NZResult, Dictionary<string, object>> callback
        {
            get { return _callback; }
        }

        public override string ToString()
        {
            return @"{" + string.Format(@"""transactionNo"":""{0}"",""request"":{1}", transactionNo, request) + @"}";
        }

        /// <summary>
        /// Requests without a callback get no timer, since nobody waits for their reply; a second
        /// call while a timer exists keeps the first handler.
        /// </summary>
        public void StartTimeoutTimer(Action<NZTransaction> timeoutHandler)
        {
            try
            {
                if (_callback == null)
                    return;

                if (_timer == null)
                {
                    _timeoutHandler = timeoutHandler;

                    // Interval is in milliseconds: 10000 gives 10 seconds, while any uri
                    // containing "myhome" gets 10 ms.
                    int interval = 10000;
                    if(request.uri.Contains("myhome"))
                        interval = 10;

                    _timer = new Timer(interval);
                    _timer.Elapsed += OnTimeoutTimer;
                    // One-shot: the timer fires once and does not repeat.
                    _timer.AutoReset = false;
                    _timer.Enabled = true;
                }
            }
            catch (Exception e)
            {
                NZDebug.Exception(e);
            }
        }

        /// <summary>
        /// Disposing and clearing the timer lets StartTimeoutTimer arm a fresh one for the same
        /// transaction later.
        /// </summary>
        internal void StopTimeoutTimer()
        {
            try
            {
                if (_timer != null)
                {
                    _timer.Enabled = false;
                    _timer.Stop();
                    _timer.Dispose();
                    _timer = null;
                }
            }
            catch (Exception e)
            {
                NZDebug.Exception(e);
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread, so the handler runs off the caller's thread.
        /// </summary>
        private void OnTimeoutTimer(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                if (_timeoutHandler != null)
                    _timeoutHandler(this);
            }
            catch (Exception e)
            {
                NZDebug.Exception(e);
            }
        }
    }
}
