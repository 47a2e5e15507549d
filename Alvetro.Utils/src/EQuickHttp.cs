/*
 * Minimal HTTP/1.1 client over a raw TCP socket on port 80. An instance holds a host, a path and
 * an accumulated query string; Get or Post connects to the first resolved address that accepts,
 * sends the request text and reads until the server closes the connection. The returned bytes are
 * the raw response, status line and headers included. Null is returned when DNS lookup throws a
 * SocketException or no address accepts the connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Alvetro.Utils
{
    public class EQuickHttp
    {
        private string host;
        private string file;
        private string getParam = "";

        public EQuickHttp(string hostname, string file)
        {
            host = hostname;
            this.file = file;
            // The path is made to start with '/', e.g. "api/x" becomes "/api/x" and "" becomes
            // "/".
            if (file.Length == 0 || file[0] != '/')
            {
                this.file = "/" + file;
            }
        }

        /// <summary>
        /// The first call starts the query with "?", later ones add "&amp;"; keys and values are
        /// percent-encoded, e.g. ("a b","1") then ("c","&amp;") gives "?a%20b=1&amp;c=%26".
        /// Parameters persist across later Get and Post calls.
        /// </summary>
        public void AddParam(string key, string val)
        {
            if (getParam != "")
            {
                getParam += "&";
            }
            else
            {
                getParam = "?";
            }
            getParam += Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(val);
        }

        private Socket init()
        {
            IPAddress[] ips;

            try
            {
                // A resolver SocketException yields null, while an empty result throws instead.
                ips = Dns.GetHostAddresses(host);
            }
            catch (SocketException)
            {
                return null;
            }
            if (ips == null || ips.Length == 0)
            {
                throw new Exception("Unable to resolve " + host);
            }
            // Addresses are tried in order, each with a fresh socket bound to an ephemeral local
            // port of its address family; the first successful connect is returned.
            foreach (IPAddress ip in ips)
            {
                //create a new client socket ...
                Socket socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    socket.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));
                }
                else
                {
                    socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                }

                try
                {
                    socket.Connect(new IPEndPoint(ip, 80));
                    return socket;
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return null;
        }

        public byte[] Get()
        {
            var s = init();
            if (s == null)
            {
                return null;
            }
            // Lines end in a bare "\n" and an empty line ends the headers; "Connection: Close"
            // asks the server to close after replying, which is what ends readResult's loop.
            string reqString = "GET " + file + getParam + " HTTP/1.1\n" +
                "HOST: " + host + "\n" +
                "Connection: Close\n\n";

            s.Send(Encoding.ASCII.GetBytes(reqString));
            return readResult(s);
        }

        public byte[] Post(byte[] postData)
        {
            var s = init();
            if (s == null)
            {
                return null;
            }
            string reqString = "POST " + file + getParam + " HTTP/1.1\n" +
                "HOST: " + host + "\n" +
                "Connection: Close\n" +
                "Content-Length: " + postData.Length + "\n\n";

            s.Send(Encoding.ASCII.GetBytes(reqString));
            int pos = 0;
            // Send may accept fewer bytes than offered, so pos advances by each count until all
            // the data is written.
            while (pos < postData.Length)
            {
                int nBytesWritten = s.Send(postData, pos, postData.Length - pos, SocketFlags.None);
                if (nBytesWritten <= 0)
                {
                    throw new Exception("Unable to write post data");
                }
                pos += nBytesWritten;
            }
            return readResult(s);
        }

        private byte[] readResult(Socket s)
        {
            int pos = 0;
            byte[] data = new byte[65536];

            while (true)
            {
                // At least 60000 bytes are kept free before each Receive by doubling: from 65536,
                // once pos exceeds 5536 the buffer grows to 131072.
                if (pos + 60000 > data.Length)
                {
                    Array.Resize(ref data, data.Length * 2);
                }
                int nBytesReceived = s.Receive(data, pos, data.Length - pos, SocketFlags.None);
                // Receive returns 0 when the peer closes; the buffer is then trimmed to the
                // received length.
                if (nBytesReceived <= 0)
                {
                    break;
                }
                pos += nBytesReceived;
            }
            Array.Resize(ref data, pos);
            s.Close();
            s.Dispose();
            return data;
        }
    }
}
