/*
 * Checks the GetResponseWithTimeout extension against a local HttpListener. A prompt answer must
 * be read in full, and a server that waits 2000 ms before replying must make a 200 ms call throw a
 * WebException with status Timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JaldaZa;
using Xunit;

namespace Tests.JaldaZaPart
{
    public class WebRequestExtensionsTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string url;

        public WebRequestExtensionsTests()
        {
            // Binding a TcpListener to port 0 lets the system pick a free port, which is released
            // at once and reused as the HttpListener prefix.
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(url);
            listener.Start();
        }

        private void Answer(int delayMs)
        {
            // Each call serves exactly one request on a background thread, so a thread still
            // blocked in GetContext does not keep the test process alive.
            new Thread(() =>
            {
                var ctx = listener.GetContext();
                Thread.Sleep(delayMs);
                using (var w = new StreamWriter(ctx.Response.OutputStream)) w.Write("pong");
            }) { IsBackground = true }.Start();
        }

        [Fact]
        public void GetResponseWithTimeout_ReadsAnswer()
        {
            Answer(0);
            var request = (HttpWebRequest)WebRequest.Create(url + "ping");

            using (var response = request.GetResponseWithTimeout(5000))
            using (var reader = new StreamReader(response.GetResponseStream()))
                Assert.Equal("pong", reader.ReadToEnd());
        }

        [Fact]
        public void GetResponseWithTimeout_SlowServer_ThrowsTimeout()
        {
            Answer(2000);
            var request = (HttpWebRequest)WebRequest.Create(url + "ping");

            var ex = Assert.Throws<WebException>(() => request.GetResponseWithTimeout(200));
            Assert.Equal(WebExceptionStatus.Timeout, ex.Status);
        }

        public void Dispose()
        {
            // Close can throw ObjectDisposedException when the listener is already gone, and that
            // exception is ignored.
            try { listener.Close(); } catch (ObjectDisposedException) { }
        }
    }
}
