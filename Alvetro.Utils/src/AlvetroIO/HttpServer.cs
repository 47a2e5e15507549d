/*
 * Runs a small HTTP server that opens one listening socket on the IPv4 any-address and one on the
 * IPv6 any-address, both on the same port. Each accepted socket becomes an HttpConnection, which
 * buffers incoming bytes until the header block and any declared body have arrived. The connection
 * then builds an HttpdRequest (parsed URL, lower-cased headers, raw body) and hands it, with an
 * empty HttpdResponse, to the single HttpResponseHandler given to the constructor. It then writes
 * the status line, headers and body back. Once the send buffer drains, a keep-alive connection
 * resets for the next request and any other connection closes; multipart form bodies can be split
 * into named parts on demand through getPostData.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Alvetro.Utils.AlvetroIO
{
    public class HttpServer
    {
        /// <summary>
        /// Shared by both listening sockets; every request on every connection is passed to this
        /// one handler.
        /// </summary>
        private HttpResponseHandler handler;
        /// <summary>
        /// Set by open; Close and the port getter check it for null.
        /// </summary>
        private HttpServerSocket v4 = null;
        private HttpServerSocket v6 = null;

        /// <summary>
        /// The request gets the connection's own headers dictionary, not a copy, so
        /// HttpConnection.reset clears it after the reply is sent; the filled response is returned
        /// to onReadData for serialization.
        /// </summary>
        protected HttpdResponse handleRequest(HttpConnection con)
        {
            HttpdResponse r = new HttpdResponse();
            HttpdRequest q = new HttpdRequest(con.path);

            q.headers = con.headers;
            q.postData = con.content;

            handler.handleHttpResponse(q, r);

            return r;
        }

        class HttpServerSocket : AlvetroSocket
        {
            private HttpResponseHandler handler;
            private HttpServer svr;

            public HttpServerSocket(IPAddress addr, int port, HttpResponseHandler handler, HttpServer svr)
            {
                this.handler = handler;
                this.svr = svr;
                // Any exception thrown while listening leaves this constructor and is caught by
                // the try blocks in open.
                listen(port, addr);
            }

            protected override void onAcceptConnection(Socket sock, IPEndPoint remote)
            {
                // Disables Nagle's algorithm so the short header and body writes are sent without
                // coalescing delay.
                sock.NoDelay = true;
                // The connection object is not kept in any field here.
                new HttpConnection(sock, svr);
            }
        }

        public void Close()
        {
            if (v4 != null)
                v4.Close();

            if (v6 != null)
                v6.Close();
        }

        /// <summary>
        /// The getter prefers the IPv4 socket's bound port, falls back to IPv6, and returns 0 when
        /// neither exists; the setter reopens only on a change, so with 8080 bound, setting 8080
        /// does nothing while setting 9090 closes both sockets and rebinds.
        /// </summary>
        public int port
        {
            /**Port this server runs on (or shall run on)*/
            get
            {
                if (v4 != null)
                    return v4.localEndPoint().Port;
                else if (v6 != null)
                    return v6.localEndPoint().Port;
                else
                    return 0;
            }
            set
            {
                if (value == port)
                    return;
                open(value);
            }
        }

        /**Open the server on a specific port*/
        public bool open(int port)
        {
            // Releases any existing listeners first so a change of port doesn't leave the previous
            // sockets listening.
            Close();
            bool portBound = false;

            try
            {
                v4 = new HttpServerSocket(IPAddress.Any, port, handler, this);
                // Only the IPv4 bind decides the result, so true means at least the IPv4 socket
                // listens on the port.
                portBound = true;
            }
            catch (Exception) { }

            // A failure here is swallowed and doesn't change the return value.
            try
            {
                v6 = new HttpServerSocket(IPAddress.IPv6Any, port, handler, this);
            }
            catch (Exception) { }

            return portBound;
        }

        public HttpServer(int port, HttpResponseHandler handler)
        {
            this.handler = handler;

            // Port 0 builds the server without listening; open or the port setter can start it
            // later.
            if (port == 0)
                return;

            open(port);
        }

        /**Incoming http connection.
         * req is the request with its path, headers and posted data
         * response is the result with which the HTTP message shall be answered*/
        public interface HttpResponseHandler
        {
            void handleHttpResponse(HttpdRequest req, HttpdResponse response);
        }

        public class HttpSession
        {
        }

        /// <summary>
        /// Splits at the first '?' into a decoded file name and parameters;
        /// "/a%20b?x=1&amp;y=c+d&amp;z" gives fileName "/a b", x="1", y="c d", and "z" is dropped
        /// for lacking '='. A repeated key keeps its last value.
        /// </summary>
        public class Url
        {
            public Dictionary<string, string> pars = new Dictionary<string, string>();
            public string fileName;

            public Url(string s)
            {
                string[] ss = s.Split(new char[] { '?' }, 2);

                fileName = urlDecode(ss[0]);

                if (ss.Length > 1)
                {
                    ss = ss[1].Split(new char[] { '&' });

                    foreach (string v in ss)
                    {
                        string[] keyVal = v.Split(new char[] { '=' }, 2);

                        if (keyVal.Length == 2)
                            pars[urlDecode(keyVal[0])] = urlDecode(keyVal[1]);
                    }
                }
            }

            /// <summary>
            /// '+' becomes a space before percent-decoding, so an encoded plus survives as a
            /// literal: "a+b%2Bc" yields "a b+c".
            /// </summary>
            public string urlDecode(string s)
            {
                int i;
                string res = "";

                for (i = 0; i < s.Length; ++i)
                    if (s[i] == '+')
                        res += " ";
                    else
                        res += s[i];

                return Uri.UnescapeDataString(res);
            }
        }

        /**Content of HTTP request.
         * headers are the headers of the HTTP request*/
        public class HttpdRequest
        {
            public Url path;
            public Dictionary<string, string> headers;
            public byte[] postData;

            public HttpdRequest(string path)
            {
                this.path = new Url(path);
            }

            public FormPostData getPostData()
            {
                string contentType;
                // parseHeaders stores header names lower-cased, so this lower-case lookup matches
                // any casing the client sent.
                if (!headers.TryGetValue("content-type", out contentType))
                    return null;

                if (!contentType.ToLower().StartsWith("multipart/form-data"))
                    return null;

                int index = contentType.IndexOf("boundary=");
                if (index <= 0)
                    return null;

                // The boundary is everything after "boundary=" to the end of the value:
                // "multipart/form-data; boundary=XyZ" gives "XyZ".
                string boundary = contentType.Substring(index + 9);
                return new FormPostData(postData, boundary);
            }

            public class FormPostData
            {
                private List<PartContent> parts = new List<PartContent>();

                public class PartContent
                {
                    private string[] header;
                    private byte[] content;

                    /// <summary>
                    /// Content-disposition parameters are trimmed when parsed, so "filename=..."
                    /// never matches the "name=" prefix; a part without such a line reports
                    /// "&lt;unknown&gt;".
                    /// </summary>
                    public string name()
                    {
                        if (header == null)
                            return "<unknown>";

                        foreach (string h in header)
                            if (h.StartsWith("name="))
                                return h.Substring(5).Trim('"');

                        return "<unknown>";
                    }

                    public string getStringContent()
                    { return Encoding.ASCII.GetString(content);  }

                    public byte[] getContent()
                    { return content; }

                    public string getFileName()
                    {
                        if (header == null)
                            return "";

                        foreach (string h in header)
                            if (h.StartsWith("filename="))
                                return h.Substring(9).Trim('"');

                        return "";
                    }

                    /// <summary>
                    /// The range start..start+count holds the part's header lines, a blank line,
                    /// then the body. An out-of-range request or a missing blank line leaves both
                    /// header and content null.
                    /// </summary>
                    public PartContent(byte[] content, int start, int count)
                    {
                        if (start < 0 || count < 0 || start + count > content.Length)
                            return;

                        int contentStart = indexOf(content, start, "\r\n\r\n");

                        if (contentStart == -1)
                            return;

                        if (contentStart > start+count)
                            return;

                        // Lines keep their trailing '\r', but the Trim below removes it from each
                        // disposition parameter.
                        string[] h = Encoding.ASCII.GetString(content, start, contentStart - start).Split(new char[] { '\n' });
                        contentStart += 4;

                        foreach (string v in h)
                            if (v.ToLower().StartsWith("content-disposition"))
                            {
                                header = v.Split(new char[] { ';' });

                                for (var i = 0; i < header.Length; ++i)
                                    header[i] = header[i].Trim();
                            }

                        // When the blank line sits at the very end of the range, the header is
                        // kept while content stays null.
                        if (contentStart > start + count)
                            return;

                        // Body length runs from just past the blank line to the range end: start
                        // 10, count 50, blank line at 30 gives contentStart 34 and a 26-byte body.
                        this.content = new byte[start + count - contentStart];

                        Array.Copy(content, contentStart, this.content, 0, this.content.Length);
                    }
                }

                /// <summary>
                /// Plain byte-by-byte search for the ASCII bytes of str from offset; -1 when there
                /// is no match.
                /// </summary>
                private static int indexOf(byte[] data, int offset, string str)
                {
                    byte[] target = Encoding.ASCII.GetBytes(str);
                    int index;

                    for (index = offset; index < data.Length - target.Length; ++index)
                    {
                        int j;
                        for (j = 0; j < target.Length; ++j)
                            if (target[j] != data[index + j])
                                break;

                        if (j == target.Length)
                            return index;
                    }

                    return -1;
                }

                /// <summary>
                /// Returns the first part whose name equals name, or null.
                /// </summary>
                public PartContent getPart(string name)
                {
                    foreach (PartContent v in parts)
                        if (v.name() == name)
                            return v;

                    return null;
                }


                /// <summary>
                /// Each delimiter found closes the part begun after the previous one, with the CRLF
                /// before it excluded by the -2. For "--B\r\nH\r\n\r\nX\r\n--B--", the delimiter at
                /// 0 opens no part and sets offset 5. The one at 13 adds part (5, 6), whose body is
                /// "X", and the following "--" ends the loop.
                /// </summary>
                public FormPostData(byte[] content, string boundary)
                {
                    // Delimiter lines in the body carry two extra dashes before the boundary
                    // value.
                    boundary = "--" + boundary;

                    int offset = 0;

                    while (true)
                    {
                        int index = indexOf(content, offset, boundary);

                        if (index < 0)
                            break;

                        // offset 0 means no delimiter has been passed yet, so the text before the
                        // first one becomes no part.
                        if (offset != 0)
                            parts.Add(new PartContent(content, offset, index - offset - 2));

                        index += boundary.Length;
                        // Stops when fewer than three bytes follow or a dash follows the delimiter
                        // (the closing "--"); otherwise it skips the CRLF to the next part's first
                        // header byte.
                        if (index + 3 > content.Length || content[index] == '-' || content[index + 1] == '-')
                            break;
                        else
                            offset = index + 2;
                    }
                }
            }
        }

        /**Content of HTTP reply.
         * response is the content of the HTTP response*/
        public class HttpdResponse
        {
            public StringBuilder response = new StringBuilder();
            /// <summary>
            /// When set, this replaces the text in response as the body, and its length is sent as
            /// Content-Length.
            /// </summary>
            public byte[] binaryResponse = null;
            public string contentType = "text/html";
            /// <summary>
            /// Created on the first addHeader; Dictionary.Add throws ArgumentException if the same
            /// key is added twice.
            /// </summary>
            public Dictionary<string, string> extraHeaders = null;
            public string location = null;
            public int returnCode = 200; // http return code.

            public HttpdResponse()
            {
            }

            public void addHeader(string key, string val)
            {
                if (extraHeaders == null)
                    extraHeaders = new Dictionary<string, string>();

                extraHeaders.Add(key, val);
            }

            /// <summary>
            /// Sets the status code and the Location header; any text written to response is still
            /// sent as the body.
            /// </summary>
            public void redirect(string URL)
            {
                location = URL;
                returnCode = 302;
            }

            public void Write(string msg)
            {
                response.Append(msg);
            }

            public void WriteLine(string msg)
            {
                response.Append(msg);
                response.Append("\n");
            }
        }

        /// <summary>
        /// Holds one socket's request state: bytes collect in header until the blank line, after
        /// which path is non-null and later bytes go to content.
        /// </summary>
        protected class HttpConnection : AlvetroSocket
        {
            private HttpServer svr;
            private bool keepAlive;
            private byte[] header = new byte[0];
            public byte[] content = new byte[0];
            public string path = null;
            public Dictionary<string, string> headers = new Dictionary<string, string>();
            /// <summary>
            /// -1 means no Content-Length was given, and the request is handled as soon as the
            /// headers are parsed.
            /// </summary>
            private int contentLength = -1;
            private DateTime lastRequest;
            /// <summary>
            /// Set once a reply is queued so sendBufferEmpty knows the exchange is finished.
            /// </summary>
            private bool endWrite = false;

            public HttpConnection(Socket s, HttpServer svr)
            {
                lastRequest = DateTime.Now;
                this.svr = svr;
                setup(s);
            }

            /// <summary>
            /// Returns to header-reading state so the next request on the same socket starts empty.
            /// </summary>
            void reset()
            {
                header = new byte[0];
                content = new byte[0];
                contentLength = -1;
                headers.Clear();
                path = null;
                keepAlive = false;
            }

            /// <summary>
            /// Returns -1 while no CRLFCRLF has arrived yet, and also after closing on a request
            /// line with fewer than two words. "GET /x HTTP/1.1\r\nContent-Length: 3\r\n\r\nabc"
            /// yields path "/x", header content-length="3", content "abc" and contentLength 3.
            /// </summary>
            int parseHeaders()
            {
                for (int index = 0; index < header.Length - 3; ++index)
                    if (header[index] == '\r' && header[index + 1] == '\n' && header[index + 2] == '\r' && header[index + 3] == '\n')
                    {
                        //Tell where content start
                        index += 4;

                        // Bytes that arrived after the blank line are the start of the body.
                        content = new byte[header.Length - index];
                        Array.Copy(header, index, content, 0, content.Length);

                        string[] h = Encoding.ASCII.GetString(header, 0, index).Split(new char[] { '\n' });

                        for (var i = 0; i < h.Length; i++)
                        {
                            h[i] = h[i].Trim(new char[] { '\r' });
                        }

                        string[] requestLine = h[0].Split(new char[] { ' ' });
                        if (requestLine.Length < 2)
                        {
                            Close();
                            return -1;
                        }

                        path = requestLine[1];

                        for (int i = 1; i < h.Length; ++i)
                        {
                            string[] wrds = h[i].Split(new char[] { ' ' }, 2);

                            // Lines without a space, such as the empty lines around the blank
                            // separator, are skipped.
                            if (wrds.Length == 2)
                                headers.Add(wrds[0].TrimEnd(new char[] { ':' }).ToLower(), wrds[1]);
                        }

                        string val;
                        if (headers.TryGetValue("content-length", out val))
                            int.TryParse(val, out contentLength);
                        // Keep-alive happens only when the client asks for it; without the header
                        // the socket closes after the reply.
                        if (headers.TryGetValue("connection", out val) && val.ToLower() == "keep-alive")
                            keepAlive = true;

                        return index;
                    }
                return -1;
            }

            /// <summary>
            /// Runs the reset-or-close step only after a reply was queued; other calls return at
            /// once.
            /// </summary>
            protected override void sendBufferEmpty()
            {
                if (!endWrite)
                    return;

                endWrite = false;
                if (keepAlive)
                    reset();
                else
                    Close();
            }

            /// <summary>
            /// While the base class reports pending output, the idle clock is refreshed; otherwise
            /// a connection idle for more than 15 seconds since the last received data or pending
            /// write is closed.
            /// </summary>
            protected override bool pendingWriteData()
            {
                if (base.pendingWriteData())
                {
                    lastRequest = DateTime.Now;
                    return true;
                }

                if ((DateTime.Now - lastRequest).TotalSeconds > 15)
                    Close();

                return false;
            }

            string textFromCode(int httpCode)
            {
                switch (httpCode)
                {
                    case 200: return "200 OK";
                    case 201: return "201 Created";
                    case 202: return "202 Accepted";
                    case 302: return "302 Redirect";
                    case 403: return "403 Forbidden";
                    case 404: return "404 Not found";
                    case 500: return "500 Internal server error";
                    case 503: return "503 Temporarily Unavailable";

                    // Unlisted codes get a generic phrase, for example "418 Unknown".
                    default: return httpCode + " Unknown";
                }
            }

            protected override void onReadData(byte[] bytes, IPEndPoint remote)
            {
                lastRequest = DateTime.Now;

                if (path == null)
                {
                    byte[] tmp = new byte[header.Length + bytes.Length];
                    Array.Copy(header, tmp, header.Length);
                    Array.Copy(bytes, 0, tmp, header.Length, bytes.Length);
                    header = tmp;

                    if (parseHeaders() == -1)
                        return;
                }
                else
                {
                    int off = content.Length;
                    Array.Resize(ref content, content.Length + bytes.Length);
                    Array.Copy(bytes, 0, content, off, bytes.Length);
                }

                // With Content-Length 10 and 4 body bytes in the first read, this returns; the
                // next 6 bytes bring content to 10 and the request is handled.
                if (contentLength != -1 && content.Length < contentLength)
                    return;

                HttpdResponse res = svr.handleRequest(this);

                int responseLength = res.response.Length;
                // A binary body takes precedence over the text body for the declared length.
                if (res.binaryResponse != null)
                    responseLength = res.binaryResponse.Length;

                string headerstr = "HTTP/1.1 " + textFromCode(res.returnCode)
                + "\r\nContent-Type: " + res.contentType
                + "\r\nServer: ALVETRO.NET.HTTPd\r\nContent-Length: " + responseLength + "\r\n";

                if (keepAlive)
                    headerstr += "Connection: Keep-Alive\r\n";
                else
                    headerstr += "Connection: Close\r\n";

                //Location
                if (res.location != null)
                    headerstr += "Location: " + res.location + "\r\n";

                if (res.extraHeaders != null)
                    foreach (KeyValuePair<string, string> v in res.extraHeaders)
                        headerstr += v.Key + ": " + v.Value + "\r\n";

                // The empty line ends the header block.
                headerstr += "\r\n";

                // A binary body goes out in a second send after the header text; a text body is
                // joined to the headers in one send.
                if (res.binaryResponse != null)
                {
                    send(headerstr);
                    send(res.binaryResponse);
                }
                else
                    send(headerstr + res.response.ToString());

                // Lets sendBufferEmpty reset or close the connection once all queued bytes are
                // written.
                endWrite = true;
            }
        }
    }
}
