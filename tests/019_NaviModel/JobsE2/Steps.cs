using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using NaviModel;
using SelroNor;
using Tests.NaviModelProgram;

namespace Tests.JobsE2
{
    // Shared steps of the D30/E33 tests beside MainWindow's: a small web server on 127.0.0.1 answering from the request's query.
    static class Steps
    {
        /// <summary>Serves http://127.0.0.1:port/path/ on a free port: answer(query) gives (content type, body); every query is kept in asked.</summary>
        public static (HttpListener http, string url) Serve(string path, Func<NameValueCollection, (string type, byte[] body)> answer, ConcurrentQueue<NameValueCollection> asked)
        {
            var http = new HttpListener();
            int port = 0;
            for (var r = new Random(); !http.IsListening; )
                try { port = r.Next(20000, 60000); http.Prefixes.Clear(); http.Prefixes.Add($"http://127.0.0.1:{port}/{path}/"); http.Start(); }
                catch (HttpListenerException) { http = new HttpListener(); }
            new Thread(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext c;
                    try { c = http.GetContext(); }
                    catch (Exception) { return; }
                    asked.Enqueue(c.Request.QueryString);
                    var (type, body) = answer(c.Request.QueryString);
                    c.Response.ContentType = type;
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return (http, $"http://127.0.0.1:{port}/{path}/");
        }

        /// <summary>A 256 x 256 PNG of one colour.</summary>
        public static byte[] Png(Color c)
        {
            using (var b = new Bitmap(256, 256))
            using (var g = Graphics.FromImage(b))
            using (var m = new MemoryStream())
            {
                g.Clear(c);
                b.Save(m, ImageFormat.Png);
                return m.ToArray();
            }
        }
    }
}
