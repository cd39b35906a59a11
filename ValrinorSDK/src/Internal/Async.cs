using System;
using GalraLin.Internal;
using GalraLin.SDK;

namespace Valrinor.SDK.Internal
{
    /// <summary>
    /// Runs the blocking forms on a worker and hands their result to the callback on the main
    /// thread, inside Notify(Update).
    /// </summary>
    public static class Async
    {
        public static void RunAsync(Func<NZResult> blocking, Action<NZResult> callback)
        {
            Run(blocking, result => callback?.Invoke(result), e => new NZResult(NZResult.NZResultCode.ClientException, e.Message));
        }

        public static void RunAsync<T>(Func<NZResult<T>> blocking, Action<NZResult<T>> callback)
        {
            Run(blocking, result => callback?.Invoke(result), e => new NZResult<T>(NZResult.NZResultCode.ClientException, e.Message, default));
        }

        public static void RunAsync<T>(Func<NZResult<T>> blocking, Action<NZResult, T> callback)
        {
            RunAsync(blocking, (NZResult<T> result) => callback?.Invoke(result, result.content));
        }

        /// <summary>
        /// A blocking call waits for an answer that comes on the main thread, so it must not run there.
        /// </summary>
        public static void EnsureWorkerThread()
        {
            if (NZCore.instance.asyncManager.isMainThread)
                throw new InvalidOperationException("A blocking SDK call cannot run on the main thread: use its callback form.");
        }

        private static void Run<R>(Func<R> blocking, Action<R> callback, Func<Exception, R> failure)
        {
            var manager = NZCore.instance.asyncManager;
            manager.RunAsync(() =>
            {
                R result;
                try { result = blocking(); }
                catch (Exception e) { result = failure(e); }
                manager.QueueOnMainThread(() => callback(result));
            });
        }
    }
}
