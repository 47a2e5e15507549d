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
        public static Stream GetRequestStreamWithTimeout(this WebRequest request, int? millisecondsTimeout = null)
        {
            try
            {
                return AsyncToSyncWithTimeout(request.BeginGetRequestStream, request.EndGetRequestStream, millisecondsTimeout ?? request.Timeout);
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.Timeout)
                    request.Abort();
                throw;
            }
        }

        public static WebResponse GetResponseWithTimeout(this HttpWebRequest request, int? millisecondsTimeout = null)
        {
            try
            {
                return AsyncToSyncWithTimeout(request.BeginGetResponse, request.EndGetResponse, millisecondsTimeout ?? request.Timeout);
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.Timeout)
                    request.Abort();
                throw;
            }
        }

        private static T AsyncToSyncWithTimeout<T>(Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, T> end, int millisecondsTimeout)
        {
            var asyncResult = begin(null, null);

            if (!asyncResult.AsyncWaitHandle.WaitOne(millisecondsTimeout))
            {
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
                var timeoutException = new TimeoutException();
                throw new WebException(timeoutException.Message, timeoutException, WebExceptionStatus.Timeout, null);
            }

            return end(asyncResult);
        }
    }
}
