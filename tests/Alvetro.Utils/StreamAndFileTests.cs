/*
 * Checks EUri address parsing, and port creation through AlvetroIO for file, UDP and unknown
 * addresses. It also covers the TCP client's send from its state handler, the job FileHelper with
 * a relative folder, and LZW and RC4 stream round trips. The rest cover simpleXMLReader on tags
 * split over lines and PdfFile output. PageText renders drawing calls to an uncompressed PDF so
 * the tests can search the page operators as text. Files go to uniquely named temporary paths, and
 * listeners and sockets are bound to loopback on free ports.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using Xunit;

namespace Tests.AlvetroUtils
{
    /// <summary>Port addresses, the filter streams and the PDF writer's metadata.</summary>
    public class StreamAndFileTests
    {
        [Fact]
        public void PortAddressesAreSplitIntoTheirParts()
        {
            // Scheme, host, port and the query parameters after "/?" are each split out.
            var com = new EUri("com://COM3:115200/?Parity=Even&StopBits=2");
            Assert.Equal("com", com.Scheme);
            Assert.Equal("COM3", com.Host);
            Assert.Equal(115200, com.port(9600));
            Assert.Equal("Even", com.Parameters["Parity"]);

            var http = new EUri("http://127.0.0.1/ajax.chtml?req=general");
            // The http address has no port, and port(80) yields 80.
            Assert.Equal(80, http.port(80));
            // FileAndParameters keeps the path and query without the leading slash.
            Assert.Equal("ajax.chtml?req=general", http.FileAndParameters);

            Assert.Equal("C:/data/x.log", EUri.UriToPath(new EUri("file:///C:/data/x.log")));
            // An address without a scheme is refused with FormatException.
            Assert.Throws<FormatException>(() => new EUri("COM3"));
        }

        [Fact]
        public void CreatePortOpensFilesAndRefusesUnknownAddresses()
        {
            // A null address and an unknown scheme both yield null rather than an exception.
            Assert.Null(AlvetroIO.CreatePort(null));
            Assert.Null(AlvetroIO.CreatePort(new EUri("xyz://host/")));
            string fn = Path.Combine(EUtil.getTempFolder("UtilTests"), "port_" + Guid.NewGuid().ToString("N") + ".txt");
            // Both a Windows path ("C:...") and a Unix path ("/tmp...") end up with three slashes
            // after "file:".
            using (var port = AlvetroIO.CreatePort(new EUri("file://" + (fn.StartsWith("/") ? "" : "/") + fn), FileAccess.Write, FileMode.Create))
                Assert.NotNull(port);
            Assert.True(File.Exists(fn));
        }

        [Fact]
        public void DisposedFilePortReleasesTheFile()
        {
            string fn = Path.Combine(EUtil.getTempFolder("UtilTests"), "port_" + Guid.NewGuid().ToString("N") + ".txt");
            using (var port = AlvetroIO.CreatePort(new EUri("file://" + (fn.StartsWith("/") ? "" : "/") + fn), FileAccess.ReadWrite, FileMode.Create))
                port.Write("x");
            // Opening with FileShare.None succeeds only once the disposed port has released the
            // file; the length of 1 is the single byte "x".
            using (var again = new FileStream(fn, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Equal(1, again.Length);
        }

        [Fact]
        public void UdpPortReadsTheWholeLatin1Datagram()
        {
            // Binding port 0 lets the system pick a free port, which is read and then released for
            // the port under test.
            int portNo;
            using (var probe = new System.Net.Sockets.UdpClient(0))
                portNo = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
            // Ø and ° are single bytes in ISO-8859-1, so the text matches only if ReadExisting
            // decodes Latin-1.
            const string text = "Position \u00d8 56\u00b0 N\n";
            using (var port = AlvetroIO.CreatePort(new EUri("udp://127.0.0.1:" + portNo)))
            using (var sender = new System.Net.Sockets.UdpClient())
            {
                byte[] b = Encoding.GetEncoding("iso-8859-1").GetBytes(text);
                sender.Send(b, b.Length, "127.0.0.1", portNo);
                Assert.True(port.waitForData(2000000));
                Assert.Equal(text, port.ReadExisting());
            }
        }

        [Fact]
        public void TcpClientSendsFromItsConnectedHandler()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new TCPClientConnection(System.Net.IPAddress.Loopback, ((System.Net.IPEndPoint)listener.LocalEndpoint).Port))
                {
                    // The handler is attached before Connect so it sees the CONNECTED transition
                    // and sends from inside it.
                    client.OnStateChanged += s => { if (s == TCPClientConnection.CONNECTION_STATE.CONNECTED) client.Send(Encoding.ASCII.GetBytes("hello")); };
                    client.Connect();
                    // AcceptTcpClient blocks until the client connects, and ReceiveTimeout limits
                    // the read to 5000 ms.
                    using (var server = listener.AcceptTcpClient())
                    {
                        server.ReceiveTimeout = 5000;
                        var buf = new byte[5];
                        // Read may return fewer bytes than asked, so only the n bytes received are
                        // compared.
                        int n = server.GetStream().Read(buf, 0, buf.Length);
                        Assert.Equal("hello", Encoding.ASCII.GetString(buf, 0, n));
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void JobFilesListedFromARelativeFolderAreReadAndAnsweredThere()
        {
            // A relative folder under the working directory, so GetFiles below returns a relative
            // path like "jobs_…/a.in".
            string dir = "jobs_" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllBytes(Path.Combine(dir, "a.in"), new byte[] { 1, 2, 3 });
                string task = Directory.GetFiles(dir, "*.in")[0];
                var files = new Alvetro.Utils.BumbleBeeGoby.JobHandler.FileHelper(new Alvetro.Utils.BumbleBeeGoby.Log.LogARA(), dir, "out");
                Assert.Equal(new byte[] { 1, 2, 3 }, files.Read(task));
                files.Write(task, new byte[] { 4 });
                // The answer is written next to the task with ".in" replaced by the "out"
                // extension given to FileHelper.
                Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(dir, "a.out")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LzwAndRc4StreamsRoundTrip()
        {
            // The 25-character phrase is repeated 40 times (1000 bytes), so LZW must produce fewer
            // bytes than that.
            byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("TOBEORNOTTOBEORTOBEORNOT#", 40)));
            var packed = new MemoryStream();
            using (var enc = new LZWEncoder(packed))
                enc.Write(data, 0, data.Length);
            byte[] lzw = packed.ToArray();
            Assert.True(lzw.Length < data.Length);
            var dec = new LZWDecoder(new MemoryStream(lzw));
            var back = new MemoryStream();
            var buf = new byte[256];
            int n;
            while ((n = dec.Read(buf, 0, buf.Length)) > 0) back.Write(buf, 0, n);
            Assert.Equal(data, back.ToArray());

            var secret = new MemoryStream();
            new RC4Crypt("key", secret).Write(data, 0, data.Length);
            var plain = new byte[data.Length];
            // A second RC4Crypt with the same key, reading the ciphertext, yields the original
            // bytes.
            new RC4Crypt("key", new MemoryStream(secret.ToArray())).Read(plain, 0, plain.Length);
            Assert.NotEqual(data, secret.ToArray());
            Assert.Equal(data, plain);
        }

        [Fact]
        public void XmlTagsSpreadOverLinesKeepTheirNamesAndAttributes()
        {
            string fn = Path.Combine(EUtil.getTempFolder("UtilTests"), "tags_" + Guid.NewGuid().ToString("N") + ".xml");
            // The root tag and the Metric tag are split over line breaks between the name and
            // their attributes.
            File.WriteAllText(fn, "<?xml version=\"1.0\"?>\n<LandXML\n  version=\"1.2\">\n<Units><Metric\nlinearUnit=\"meter\"/></Units>\n</LandXML>\n");
            var xml = new simpleXMLReader(fn);
            Assert.Equal("LandXML", xml.getName());
            Assert.Equal("1.2", xml.getParam("version"));
            Assert.Equal("meter", xml.findChild("Units").findChild("Metric").getParam("linearUnit"));
        }

        [Fact]
        public void PdfMetadataIsReadBackFromTheWrittenFile()
        {
            var ms = new MemoryStream();
            var pdf = new PdfFile(ms);
            pdf.addMetadata().appendString("<meta>survey 7</meta>");
            pdf.addPage(PdfFile.pageSize.A4);
            pdf.Close();
            byte[] bytes = ms.ToArray();
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(bytes, 0, 4));
            Assert.Equal("<meta>survey 7</meta>", PdfFile.PdfMetadata.extractMetadata(bytes));
            // Bytes without a metadata stream give null.
            Assert.Null(PdfFile.PdfMetadata.extractMetadata(Encoding.ASCII.GetBytes("%PDF-1.4 no metadata")));
        }

        /// <summary>
        /// Turns drawing calls into the whole PDF as ASCII text; with no page compression the
        /// content operators appear verbatim.
        /// </summary>
        static string PageText(System.Action<PdfGraphicsWrapper> draw)
        {
            var ms = new MemoryStream();
            var pdf = new PdfFile(ms);
            var page = pdf.addPage(PdfFile.pageSize.A4);
            page.pageCompressType = PdfFile.compressTypes.None;
            draw(new PdfGraphicsWrapper(page, pdf));
            pdf.Close();
            return Encoding.ASCII.GetString(ms.ToArray());
        }

        [Fact]
        public void PdfPenColorIsSetAgainAfterTheStateItWasSetInIsRestored()
        {
            string text = PageText(g =>
            {
                var red = g.CreatePen(System.Drawing.Color.Red);
                g.SaveState();
                g.DrawLine(red, 0, 0, 10, 10);
                g.RestoreState();
                g.DrawLine(red, 0, 0, 20, 20);
            });
            // "Q" restores the state saved before the first line, which drops the red set inside
            // it. The red stroke operator "1 0 0 RG" must therefore appear again after the first
            // Q.
            Assert.Contains("1 0 0 RG", text.Substring(text.IndexOf("Q\n")));
        }

        [Fact]
        public void PdfPenColorIsSetAgainAfterAPathIsFilledInAnother()
        {
            string text = PageText(g =>
            {
                var black = g.CreatePen(System.Drawing.Color.Black);
                g.DrawLine(black, 0, 0, 10, 10);
                var path = g.CreatePath();
                path.AddLine(0, 0, 5, 5);
                path.AddLine(5, 5, 0, 5);
                g.FillPath(g.CreateBrush(System.Drawing.Color.Red), path);
                g.DrawLine(black, 0, 0, 20, 20);
            });
            // After the first "B" operator in the text, the black stroke colour "0 0 0 RG" must be
            // written again before the next black line.
            Assert.Contains("0 0 0 RG", text.Substring(text.IndexOf("B\n")));
        }
    }
}
