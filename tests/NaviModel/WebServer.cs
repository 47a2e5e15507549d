using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading;

namespace Tests.NaviModelProgram
{
    /// <summary>
    /// A web server on 127.0.0.1 for the program's HTTP clients (map tiles, WMS, deep learning), on a free port: it keeps
    /// every request and answers it from its path and query.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        readonly HttpListener http;

        /// <summary>The requests so far: method, path (unescaped), query and body.</summary>
        public readonly ConcurrentQueue<(string Method, string Path, NameValueCollection Query, byte[] Body)> Asked =
            new ConcurrentQueue<(string, string, NameValueCollection, byte[])>();

        /// <summary>http://127.0.0.1:port/</summary>
        public readonly string Url;

        public int Port => new Uri(Url).Port;

        /// <summary>Serves every path: answer(path, query) gives the reply's content type (null: none) and body (null: 404).</summary>
        public WebServer(Func<string, NameValueCollection, (string type, byte[] body)> answer)
        {
            for (var r = new Random(); http == null || !http.IsListening; )
                try { http = new HttpListener(); http.Prefixes.Add(Url = $"http://127.0.0.1:{r.Next(20000, 60000)}/"); http.Start(); }
                catch (HttpListenerException) { }
            new Thread(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext c;
                    try { c = http.GetContext(); }
                    catch (Exception) { return; }
                    var body = new MemoryStream();
                    c.Request.InputStream.CopyTo(body);
                    string path = Uri.UnescapeDataString(c.Request.Url.AbsolutePath);
                    Asked.Enqueue((c.Request.HttpMethod, path, c.Request.QueryString, body.ToArray()));
                    var (type, reply) = answer(path, c.Request.QueryString);
                    c.Response.StatusCode = reply == null ? 404 : 200;
                    if (type != null) c.Response.ContentType = type;
                    c.Response.OutputStream.Write(reply ?? new byte[0], 0, reply?.Length ?? 0);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => http.Close();

        /// <summary>A 256 x 256 PNG of one colour (a map tile).</summary>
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
