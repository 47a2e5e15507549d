/*
 * Talks to a map-diff gRPC server at an ip:port given at construction. One channel is kept and
 * rebuilt on demand by getChannel before each call. loadMapUpdate reads a server stream of map
 * changes and turns each command into an AddCommand or RemoveCommand that forwards the item to the
 * matching display. getImage gathers a streamed image into memory. Both calls block the calling
 * thread until the server ends its stream.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Grpc.Core;

namespace SLAMBridge
{
    public class MapDiffClient
    {
        public string fullServer { get; private set; }

        /// <summary>
        /// This is null until the first call and is replaced whenever it is found not Ready.
        /// </summary>
        Channel channel = null;

        public MapDiffClient(string serverFullIp)
        {
            fullServer = serverFullIp;
            Regex IPAdressWithPortRegex = new Regex(
                @"^(?<ip>(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)|(?:localhost)):[\d]*$", RegexOptions.Compiled | RegexOptions.IgnoreCase)
                ;

            // The pattern accepts a dotted IPv4 address with each part from 0 to 255, or localhost
            // in any case, followed by a colon and a run of digits; a host name is rejected here
            // rather than at connect time.
            if (IPAdressWithPortRegex.Matches(serverFullIp).Count != 1)
                throw new ArgumentException($"{serverFullIp} is not correct path, use IP address with port");

        }
        private Channel getChannel()
        {
            // A Ready channel is reused; otherwise the old one is shut down without waiting and a
            // new one gets up to 1000 ms to connect.
            if (this.channel == null || this.channel.State != ChannelState.Ready)
            {
                this.channel?.ShutdownAsync();
                this.channel = new Channel(this.fullServer, ChannelCredentials.Insecure);
                this.channel.ConnectAsync(null).Wait(1000);
            }
            // A connect that times out leaves the state not Ready, so callers get an Unavailable
            // RpcException rather than a channel that fails later.
            if (channel.State != ChannelState.Ready)
                throw new RpcException(new Status(StatusCode.Unavailable, $" gRPC channel is not connected"));
            return channel;
        }

        public void loadMapUpdate(NaviModelSLAMDiffrpc.PointDisplay pointDisplay, NaviModelSLAMDiffrpc.FrameDisplay frameDisplay, NaviModelSLAMDiffrpc.LineDisplay lineDisplay,
            NaviModelSLAMDiffrpc.StatusDisplay statusDisplay)
        {
            var channel = getChannel();
            var client = new NaviModelSLAMDiffrpc.SLAMDiffPublisher.SLAMDiffPublisherClient(channel);
            var request = new NaviModelSLAMDiffrpc.Empty();
            var streamMapCall = client.GetMapStream(request).ResponseStream;

            // Each MoveNext blocks on .Result, and the loop ends only when the server closes the
            // stream; an unknown action or object type throws out of it and drops the remaining
            // commands.
            while (streamMapCall.MoveNext().Result)
            {
                var map = streamMapCall.Current;

                // Any display argument may be null: a null status display skips this line, and the
                // commands skip the matching add or remove.
                if (statusDisplay != null)
                    statusDisplay.setStatusMessage(map.Text);
                foreach (NaviModelSLAMDiffrpc.CommandType cmd_t in map.Commands)
                {
                    MapDisplayCommand mapCommand;
                    if (cmd_t.Action == NaviModelSLAMDiffrpc.ActionType.Add)
                        mapCommand = new AddCommand(pointDisplay, frameDisplay, lineDisplay);
                    else if (cmd_t.Action == NaviModelSLAMDiffrpc.ActionType.Remove)
                        mapCommand = new RemoveCommand(pointDisplay, frameDisplay, lineDisplay);
                    else
                        throw new InvalidDataException("Unsupported Command Type ");

                    // The oneof case picks which execute overload receives the item, so lines,
                    // points and keyframes reach the line, point and frame displays respectively.
                    if (cmd_t.ObjectCase == NaviModelSLAMDiffrpc.CommandType.ObjectOneofCase.Line)
                        mapCommand.execute(cmd_t.Line);
                    else if (cmd_t.ObjectCase == NaviModelSLAMDiffrpc.CommandType.ObjectOneofCase.Point)
                        mapCommand.execute(cmd_t.Point);
                    else if (cmd_t.ObjectCase == NaviModelSLAMDiffrpc.CommandType.ObjectOneofCase.Keyframe)
                        mapCommand.execute(cmd_t.Keyframe);
                    else
                        throw new InvalidDataException("Impossible Type ");
                }
            }
        }
        public MemoryStream getImage()
        {
            var channel = getChannel();
            var client = new NaviModelSLAMDiffrpc.SLAMDiffPublisher.SLAMDiffPublisherClient(channel);
            var request = new NaviModelSLAMDiffrpc.Empty();
            MemoryStream memoryStream = new MemoryStream();

            var streamMapCall = client.GetStatusImageStream(request);

            while (streamMapCall.ResponseStream.MoveNext().Result)
            {
                var map = streamMapCall.ResponseStream.Current;

                // Chunks are appended in arrival order, which leaves the stream's Position at the
                // end of the written bytes.
                map.Data.WriteTo(memoryStream);
            }
            var status = streamMapCall.GetStatus();

            // A cancelled call yields null instead of a partial image; any other final status
            // returns whatever was collected.
            if(status.StatusCode == Status.DefaultCancelled.StatusCode)
                return null;
            else
                return memoryStream;
        }


    }


    class RemoveCommand : MapDisplayCommand
    {
        private NaviModelSLAMDiffrpc.PointDisplay pd;
        private NaviModelSLAMDiffrpc.FrameDisplay fd;
        private NaviModelSLAMDiffrpc.LineDisplay ld;

        public RemoveCommand(NaviModelSLAMDiffrpc.PointDisplay pd, NaviModelSLAMDiffrpc.FrameDisplay fd, NaviModelSLAMDiffrpc.LineDisplay ld)
        {
            this.pd = pd;
            this.ld = ld;
            this.fd = fd;
        }

        public void execute(NaviModelSLAMDiffrpc.ColorPointType item)
        {
            this.pd?.remove(item);
        }

        public void execute(NaviModelSLAMDiffrpc.KeyframeType item)
        {
            this.fd?.remove(item);
        }

        public void execute(NaviModelSLAMDiffrpc.LineType item)
        {
            this.ld?.remove(item);
        }
    }

    class AddCommand : MapDisplayCommand
    {
        private NaviModelSLAMDiffrpc.PointDisplay pd;
        private NaviModelSLAMDiffrpc.FrameDisplay fd;
        private NaviModelSLAMDiffrpc.LineDisplay ld;

        public AddCommand(NaviModelSLAMDiffrpc.PointDisplay pd, NaviModelSLAMDiffrpc.FrameDisplay fd, NaviModelSLAMDiffrpc.LineDisplay ld)
        {
            this.pd = pd;
            this.ld = ld;
            this.fd = fd;
        }
        public void execute(NaviModelSLAMDiffrpc.ColorPointType item)
        {
            this.pd?.add(item);
        }

        public void execute(NaviModelSLAMDiffrpc.KeyframeType item)
        {
            this.fd?.add(item);
        }

        public void execute(NaviModelSLAMDiffrpc.LineType item)
        {
            this.ld?.add(item);
        }
    }
}
