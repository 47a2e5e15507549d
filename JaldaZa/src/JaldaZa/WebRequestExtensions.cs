/*
 * Gives WebRequest a blocking request-stream call and HttpWebRequest a blocking response call, and
 * both stop waiting once a timeout passes. Each one runs the request's Begin/End pair: it starts
 * the asynchronous operation and waits on its handle. It then either returns End's result or
 * aborts the request and throws a WebException with Timeout status.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace JaldaZa
{
    /// <summary>
    /// Extensions for Timeout for Async
    /// </summary>
    public static class WebRequestExtensions
    {
        /// <summary>
        /// A null timeout falls back to the request's own Timeout property; an explicit value such
        /// as 5000 overrides it for this call only.
        /// </summary>
        public static Stream GetRequestStreamWithTimeout(this WebRequest request, int? millisecondsTimeout = null)
        {
            return AsyncToSyncWithTimeout(request, request.BeginGetRequestStream, request.EndGetRequestStream, millisecondsTimeout ?? request.Timeout);
        }

        public static WebResponse GetResponseWithTimeout(this HttpWebRequest request, int? millisecondsTimeout = null)
        {
            return AsyncToSyncWithTimeout(request, request.BeginGetResponse, request.EndGetResponse, millisecondsTimeout ?? request.Timeout);
        }

        /// <summary>
        /// On timeout the request is aborted, and the pending operation is ended and its result
        /// disposed once the abort completes it.
        /// </summary>
        private static T AsyncToSyncWithTimeout<T>(WebRequest request, Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, T> end, int millisecondsTimeout)
        {
            var asyncResult = begin(null, null);

            // WaitOne with Timeout.Infinite (-1) waits without limit; a false result means the
            // operation had not finished within the time.
            if (!asyncResult.AsyncWaitHandle.WaitOne(millisecondsTimeout))
            {
                // This wait is registered before Abort, so End still runs once the aborted
                // operation signals its handle. Any exception End throws is swallowed, and any
                // disposable result it returns is disposed.
                ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, (state, timedOut) =>
                {
                    try
                    {
                        var disposable = end(asyncResult) as IDisposable;
                        if (disposable != null)
                            disposable.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }, null, Timeout.Infinite, true);
                request.Abort();
                var timeoutException = new TimeoutException();
                throw new WebException(timeoutException.Message, timeoutException, WebExceptionStatus.Timeout, null);
            }

            return end(asyncResult);
        }
    }
}
