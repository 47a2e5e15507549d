/*
 * Tests a Merlin-driven vehicle against a minimal HTTP and WebSocket server that the test writes
 * itself. The peer handler serves each connection. A request asking to upgrade gets the WebSocket
 * handshake and parks its stream in the shared socket variable. The POST of the ghost command is
 * answered with JSON and then drives two frames over that parked stream. The test creates the
 * vehicle and a ghost point, clicks "Send to vehicle", and then checks the request the vehicle
 * recorded, the paths the server received, and the single message the WebSocket accepted.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using Newtonsoft.Json.Linq;
using SelroNor;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;

namespace Tests.JobsP2
{
    // H52 Merlin: a vehicle node (RovControl, as a project holding one loads it) reaches its Merlin server at its Url:
    // the REST service (url/commands/...) and the WebSocket (url/ws) that streams the vehicle's packages. Here a
    // local server on 127.0.0.1 does Merlin's side: it takes the "goto ghost" command and reports the vehicle's new
    // position on the WebSocket.
    public class MerlinTests
    {
        /// <summary>
        /// Reads the request head one byte at a time until the blank line. This way no body byte is
        /// consumed: the POST body is then read by its Content-Length, and WebSocket traffic stays
        /// unread. It returns null if the stream ends first.
        /// </summary>
        static string Head(NetworkStream s)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = Tests.JobsP.Steps.Read(s, 1);
                if (b == null) return null;
                // Each byte is taken as one char, which is enough for an ASCII request head.
                head.Append((char)b[0]);
            }
            return head.ToString();
        }

        static void Frame(NetworkStream s, string text) // a text frame, unmasked as a server sends it
        {
            var payload = Encoding.UTF8.GetBytes(text);
            // 0x81 is FIN plus the text opcode. A payload under 126 bytes puts its length in one
            // byte. A longer one (up to 65535 bytes) sends the marker 126 and a big-endian 16-bit
            // length, so 300 bytes become 126, 1, 44.
            var frame = new[] { (byte)0x81 }.Concat(payload.Length < 126 ? new[] { (byte)payload.Length }
                : new byte[] { 126, (byte)(payload.Length >> 8), (byte)payload.Length }).Concat(payload).ToArray();
            // The lock on the stream keeps each frame's bytes together if two threads write to it.
            lock (s) s.Write(frame, 0, frame.Length);
        }

        [Fact]
        public void TheGhostIsSentToMerlinAndTheVehiclesPackagesComeBackOnTheWebSocket()
        {
            // The handler serving the WebSocket stores its stream here. The handler serving the
            // POST then uses it to send frames.
            NetworkStream socket = null;
            using (var merlin = new Tests.JobsP.Steps.Peer(0, (s, p) =>
            {
                string head = Head(s);
                var line = head.Substring(0, head.IndexOf('\r'));
                // Request lines are queued so the test can check the paths "/v0/commands/GHOST"
                // and "/v0/ws".
                p.Received.Enqueue(line);
                // Returns the trimmed value of the first header whose name matches without regard
                // to case, or null. For example, "Content-Length: 57" gives "57".
                string Header(string name) => head.Split('\n').Select(h => h.Trim()).FirstOrDefault(h => h.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))?.Substring(name.Length + 1).Trim();
                if (Header("Upgrade") == "websocket")
                {
                    // This is the RFC 6455 handshake: Sec-WebSocket-Accept is the base64 SHA-1 of
                    // the client's key followed by the protocol's fixed GUID. A client rejects any
                    // other value.
                    string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(Header("Sec-WebSocket-Key") + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    var b = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                    s.Write(b, 0, b.Length);
                    socket = s;
                    // This read blocks and keeps the connection open, so frames can still be
                    // written on the stored stream after the handshake.
                    Tests.JobsP.Steps.Read(s, 1); // until the program closes
                    return;
                }
                if (Header("Expect") == "100-continue")
                    s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
                var ghost = JObject.Parse(Encoding.UTF8.GetString(Tests.JobsP.Steps.Read(s, int.Parse(Header("Content-Length"))))); // {e, n, z, roll, pitch, heading}
                p.Received.Enqueue(ghost.ToString(Newtonsoft.Json.Formatting.None));
                // The reply echoes the ghost's e and n and carries request_id 17. The test matches
                // both against the request the vehicle recorded.
                string body = new JObject { ["message"] = "GOING TO " + (double)ghost["e"] + " " + (double)ghost["n"], ["request_id"] = 17 }.ToString();
                // Content-Length and Connection: close let the client read exactly the body and
                // then see the end of the connection.
                var reply = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body);
                s.Write(reply, 0, reply.Length);
                // The vehicle's packages: a message without its "package" (refused), then where it went.
                for (int i = 0; socket == null && i < 100; i++) Thread.Sleep(100);
                // This first frame has no "package" field. The test expects the connection to drop
                // it.
                Frame(socket, "{\"name\": \"no package\"}");
                // Depth is sent as -z, so the ghost's -35.5 arrives as 35.5.
                Frame(socket, new JObject
                {
                    ["package"] = "KeyValueList", ["category"] = "Navigation",
                    ["items"] = new JArray(new JObject { ["name"] = "Easting", ["unit"] = "m", ["value"] = ghost["e"] }, new JObject { ["name"] = "Depth", ["unit"] = "m", ["value"] = -(double)ghost["z"] })
                }.ToString());
            }))
            {
                var vehicle = W.Do(() =>
                {
                    // The url ends in /v0, so the commands and the WebSocket are requested under
                    // /v0.
                    var rov = new RovControl { url = "http://127.0.0.1:" + merlin.Port + "/v0" };
                    DM.getSelectable<EProject>().AddChild(rov);
                    return rov;
                });
                var ghostPoint = W.Do(() =>
                {
                    // The ghost point's type is looked up by name in RovControl's assembly. The
                    // true argument lets Activator use a non-public constructor.
                    var g = (E3DLink)Activator.CreateInstance(typeof(RovControl).Assembly.GetType("NaviModel.GhostPoint"), true);
                    vehicle.AddChild(g);
                    // Coordinates are in metres. They come back to the server as the JSON fields
                    // e, n and z.
                    g.SetPosition(new EVector3D(431020.5, 6530040.25, -35.5));
                    return g;
                });
                // The ghost's control window (not shown here: its button clicked as a click raises it): "Send to vehicle".
                W.Do(() => typeof(Button).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(All(ghostPoint.getForm()).OfType<Button>().First(b => b.Text == "Send to vehicle"), new object[] { EventArgs.Empty }));
                // If it fails, the message shows what the server received.
                Assert.True(W.Wait(() => vehicle.requests.Count == 1 && vehicle.requests[0].request_id == 17), string.Join(" | ", merlin.Received) + " / " + W.Log());
                var request = vehicle.requests.Single();
                Assert.Equal("GHOST", request.name);
                Assert.Equal("GOING TO 431020.5 6530040.25", request.status);
                Assert.Equal(estate.Green, request.state);
                Assert.Contains("POST /v0/commands/GHOST HTTP/1.1", merlin.Received);
                Assert.Contains("GET /v0/ws HTTP/1.1", merlin.Received);

                // What the WebSocket took, in order: the refused message left out.
                var connection = typeof(RovControl).GetField("connection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(vehicle);
                object message = null;
                // getMessage returns null until a message is queued, so it is polled. The private
                // "connection" field is reached by reflection.
                Assert.True(W.Wait(() => (message = connection.GetType().GetMethod("getMessage").Invoke(connection, null)) != null));
                var list = Assert.IsType<KeyValueList>(message);
                Assert.Equal("Navigation", list.category);
                // Easting is the ghost's 431020.5. Depth is 35.5, the negated -35.5.
                Assert.Equal(new[] { "Easting 431020.5 m", "Depth 35.5 m" }, list.items.Select(i => i.name + " " + i.val.ToString(CultureInfo.InvariantCulture) + " " + i.unit));
                // A second call returns null, because only the framed KeyValueList was queued and
                // the message without "package" was not.
                Assert.Null(connection.GetType().GetMethod("getMessage").Invoke(connection, null));
                connection.GetType().GetMethod("close").Invoke(connection, null);
            }
        }
    }
}
