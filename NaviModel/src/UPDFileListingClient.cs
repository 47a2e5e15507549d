/*
 * Requests a file listing from a local service over UDP. It binds loopback port 31232, sends the
 * ASCII text "filelisting" to loopback port 31233, waits for one datagram and decodes its bytes as
 * BSON into a FileListing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using static NaviModel.SyncRoot;

namespace NaviModel
{
    class UPDFileListingClient
    {
        public static async Task<FileListing> ReceiveMessage()
        {
            using (UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 31232))) // local port, NOT remote address/port
            {
                var messageBytes = Encoding.ASCII.GetBytes("filelisting");
                await udpClient.SendAsync(messageBytes, messageBytes.Length, new IPEndPoint(IPAddress.Loopback, 31233));
                // This receive has no timeout and accepts the first datagram from any sender,
                // because the client is never connected to one endpoint.
                var receiveResult = await udpClient.ReceiveAsync();
                FileListing result = new FileListing();
                try
                {
                    using (var memoryStream = new MemoryStream(receiveResult.Buffer))
                    {
                        using (BsonDataReader reader = new BsonDataReader(memoryStream))
                        {
                            result = new JsonSerializer().Deserialize<FileListing>(reader);
                        }
                    }

                    return result;
                }
                catch (Exception)
                {

                    return null;
                }

            }
        }
    }
}
