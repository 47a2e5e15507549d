using System;
using System.IO;
using System.Net;

namespace JaldaZa
{
    /// <summary>
    /// Extensions for Timeout for Async
    /// </summary>
    public static class WebRequestExtensions
    {
        public static Stream GetRequestStreamWithTimeout(this WebRequest request, int? millisecondsTimeout = null)
        {
            return AsyncToSyncWithTimeout(request.BeginGetRequestStream, request.EndGetRequestStream, millisecondsTimeout ?? request.Timeout);
        }

        public static WebResponse GetResponseWithTimeout(this HttpWebRequest request, int? millisecondsTimeout = null)
        {
            return AsyncToSyncWithTimeout(request.BeginGetResponse, request.EndGetResponse, millisecondsTimeout ?? request.Timeout);
        }

        private static T AsyncToSyncWithTimeout<T>(Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, T> end, int millisecondsTimeout)
        {
            var asyncResult = begin(null, null);

            if (!asyncResult.AsyncWaitHandle.WaitOne(millisecondsTimeout))
            {
                var timeoutException = new TimeoutException();
                throw new WebException(timeoutException.Message, timeoutException, WebExceptionStatus.Timeout, null);
            }

            return end(asyncResult);
        }
    }
}
