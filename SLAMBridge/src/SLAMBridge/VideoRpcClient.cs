/*
 * Pulls images from a gRPC video publisher over an insecure channel and concatenates the streamed
 * chunks into one MemoryStream. When the channel is missing or not Ready, getImage starts a new
 * one and returns null for that call, so callers must retry.
 */
using Google.Protobuf;
using Grpc.Core;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SLAMBridge
{
    public class VideoRpcClient
    {
        Channel channel;
        private int port;
        private string server = "";
        private string fullServer = "";

        public VideoRpcClient(string serverFullIp)
        {
            fullServer = serverFullIp;

            Regex address = new Regex("^(?<ip>(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)|(?:localhost)):\\d*$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            
            var matches = address.Matches(serverFullIp);
            if (matches.Count == 1)
                server = matches[0].Groups["ip"].Value;
            else
                throw new ArgumentException(serverFullIp + " is not correct path, use IP address with port");
        }
        public VideoRpcClient(string server, int port)
        {
            this.server = server;
            this.port = port;
            fullServer = server + ":" + port.ToString();
        }


        public MemoryStream getImage()
        {
            if (channel == null || channel.State != ChannelState.Ready)
            {
                StartChannel();
                return null;
            }
            var stream = new MemoryStream();
            var client = new VideoRPC.VideoPublisher.VideoPublisherClient(channel);
            var response = client.GetImageStream(new VideoRPC.Empty());
            // Blocks on each MoveNext and appends every message's Data bytes, in order, to the
            // same stream.
            while (response.ResponseStream.MoveNext().Result)
            {
                response.ResponseStream.Current.Data.WriteTo(stream);
            }
            Status status = response.GetStatus();
            if (status.StatusCode == Status.DefaultCancelled.StatusCode)
                return null;
            
            return stream;

        }

        private void StartChannel()
        {
            try
            {
                if (channel != null)
                    channel.ShutdownAsync();
                channel = new Channel(fullServer, ChannelCredentials.Insecure);
                // Waits up to one second; exceptions are swallowed, so a failed connect leaves the
                // channel not Ready for the next call.
                channel.ConnectAsync().Wait(1000);
            }
            catch (Exception x)
            {
                x.ToString();
            }
        }
    }
}
