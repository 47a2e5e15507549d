/*
 * Wraps a gRPC streaming service that publishes SLAM map data and forwards each streamed message
 * to optional display objects. Every call builds a fresh SLAMPublisherClient on one shared
 * Channel, and GetChannel decides whether that channel is reused or replaced. The control commands
 * (Stop, Pause, Record) only act on a channel that is already Ready and never open one. The map
 * and image readers call GetChannel, block on each streamed message and push its keyframes,
 * landmarks, lines and status text into the displays.
 */
using Google.Protobuf;
using Google.Protobuf.Collections;
using Grpc.Core;
using System;
using System.Collections.Generic;
using System.IO;
using NaviModelSLAMrpc;

namespace SLAMBridge
{
    public class SLAMClient
    {

        /// <summary>
        /// Target in "host:port" form, e.g. server "localhost" and port 50051 give
        /// "localhost:50051".
        /// </summary>
        private readonly string fullServer;
        /// <summary>
        /// Null until the first GetChannel call; replaced whenever GetChannel finds it not Ready.
        /// </summary>
        private Channel channel;

        /// <summary>
        /// Outcome of LoadCombinedMapUpdate, taken from the Detail text of the stream's final
        /// status.
        /// </summary>
        public enum CombinedUpdateResult
        {
            NoData,
            Live,
            Loop
        }

        public SLAMClient(string server, int port)
        {
            fullServer = server + ":" + port;
        }
        #region Interface commands


        public void Stop()
        {
            // Copied to a local so the state check and the client use the same channel instance if
            // the field is swapped meanwhile.
            var channel = this.channel;
            // With no channel, or one not Ready, the command is silently dropped.
            if (channel?.State == ChannelState.Ready )
            {
                SLAMPublisher.SLAMPublisherClient SLAMPublisher = new SLAMPublisher.SLAMPublisherClient(channel);
                SLAMPublisher.stop(new Empty());
            }
       }


        public void Pause(bool pause)
        {
            var channel = this.channel;
            if (channel?.State == ChannelState.Ready)
            {
            SLAMPublisher.SLAMPublisherClient SLAMPublisher = new SLAMPublisher.SLAMPublisherClient(channel);
            SLAMPublisher.Pause(new PauseRequest()
            {
                Pause = pause
            });
           }
        }

        public void Record(bool record)
        {
            var channel = this.channel;
            if (channel?.State == ChannelState.Ready)
            {
                SLAMPublisher.SLAMPublisherClient SLAMPublisher = new SLAMPublisher.SLAMPublisherClient(channel);
                SLAMPublisher.Record(new RecordRequest()
                {
                    Record = record
                });
            }
        }

        /// <summary>
        /// Opens the map stream on a connected channel and hands the call to SLAMUtility.ToList.
        /// </summary>
        public List<MapReply> GetMapReplay()
        {
            SLAMPublisher.SLAMPublisherClient SLAMPublisher = new SLAMPublisher.SLAMPublisherClient(GetChannel());
            return SLAMUtility.ToList(SLAMPublisher.GetMapStream(new Empty()));

        }

        /// <summary>
        /// Reads the map stream to its end, blocking on each message; frame, point and line
        /// displays are skipped when null.
        /// </summary>
        public void LoadMapUpdate(PointDisplay pointDisplay, FrameDisplay frameDisplay, LineDisplay lineDisplay, StatusDisplay statusDisplay)
        {
            SLAMPublisher.SLAMPublisherClient SLAMPublisher = new SLAMPublisher.SLAMPublisherClient(GetChannel());
            var ccc = SLAMPublisher.GetMapStream(new Empty()).ResponseStream;
            while (ccc.MoveNext().Result)
            {
                var d = ccc.Current;
                statusDisplay.setStatusMessage(d.Text);
                foreach (KeyframeType key in d.Keyframes)
                {
                    if (frameDisplay != null) frameDisplay.set(key);
                }

                foreach (LandmarkType lm in d.Landmarks)
                {
                    if (pointDisplay != null) pointDisplay.set(lm);
                }

                foreach (LineType line in d.Lines)
                {
                    if (lineDisplay != null) lineDisplay.set(line);
                }
            }
        }
        
        /// <summary>
        /// Runs one combined stream to completion, sending live replies to the live displays and
        /// loop-closure replies to the lc displays.
        /// </summary>
        public CombinedUpdateResult LoadCombinedMapUpdate(PointDisplay livePointDisplay, FrameDisplay liveFrameDisplay, LiveDataDisplay liveLiveDataDisplay, LineDisplay liveLineDisplay, StatusDisplay liveStatusDisplay,
            PointDisplay lcPointDisplay, FrameDisplay lcFrameDisplay, StatusDisplay lcStatusDisplay)
        {
            SLAMPublisher.SLAMPublisherClient SLAMPublisher = new SLAMPublisher.SLAMPublisherClient(GetChannel());
            
            try
            {
                var cs = SLAMPublisher.GetCombinedStream(new Empty());
                var enumerator = cs.ResponseStream;
                // Stays Live unless the trailing status names another outcome.
                CombinedUpdateResult result = CombinedUpdateResult.Live;
                while (enumerator.MoveNext().Result)
                {
                    var reply = enumerator.Current;
                    // Each reply carries one oneof case; a reply with no case set matches neither
                    // branch and is ignored.
                    switch (reply.ResultCase)
                    {
                        case CombinedReply.ResultOneofCase.LiveReply:
                            HandleLiveReply(reply.LiveReply, livePointDisplay, liveFrameDisplay, liveLiveDataDisplay, liveLineDisplay, liveStatusDisplay);
                            break;
                        case CombinedReply.ResultOneofCase.LcReply:
                            HandleLCReply(reply.LcReply, lcPointDisplay, lcFrameDisplay, lcStatusDisplay);
                            break;
                    }
                }

                // The trailing status is only available once the response stream is exhausted, so
                // it is read after the loop.
                Status state = cs.GetStatus();
                // Exact text match: "NoData" and "Loop" map to their enum values, any other Detail
                // yields Live.
                if (state.Detail == "NoData")
                {
                    return CombinedUpdateResult.NoData;
                }
                if (state.Detail == "Loop")
                {
                    return CombinedUpdateResult.Loop;
                }

                return result;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Unlike the loop-closure path, this passes every landmark through unfiltered and also
        /// feeds LiveData items.
        /// </summary>
        private void HandleLiveReply(MapReply reply, PointDisplay pointDisplay, FrameDisplay frameDisplay, LiveDataDisplay liveDataDisplay, LineDisplay lineDisplay, StatusDisplay statusDisplay)
        {
            foreach (KeyframeType key in reply.Keyframes)
            {
                if (frameDisplay != null) frameDisplay.set(key);
            }
            foreach (LandmarkType lm in reply.Landmarks)
            {
                if (pointDisplay != null) pointDisplay.set(lm);
            }
            foreach (LineType line in reply.Lines)
            {
                if (lineDisplay != null) lineDisplay.set(line);
            }
            foreach (LiveDataType ld in reply.LiveData)
            {
                if (liveDataDisplay != null) liveDataDisplay.set(ld);
            }
            if (statusDisplay != null) statusDisplay.setStatusMessage(reply.Text);
        }

        private void HandleLCReply(MapReply reply, PointDisplay pointDisplay, FrameDisplay frameDisplay, StatusDisplay statusDisplay)
        {
            foreach (KeyframeType key in reply.Keyframes)
            {
                if (frameDisplay != null) frameDisplay.set(key);
            }
            foreach (LandmarkType lm in reply.Landmarks)
            {
                // A landmark with any NaN coordinate is dropped, so the display only gets points
                // with all three coordinates set.
                if (!Double.IsNaN(lm.X) && !Double.IsNaN(lm.Y) && !Double.IsNaN(lm.Z) && pointDisplay != null)
                {
                    pointDisplay.set(lm);
                }
            }
            if (statusDisplay != null) statusDisplay.setStatusMessage(reply.Text);
        }



        /// <summary>
        /// Appends the Data bytes of each ImageData, in enumeration order, into one new
        /// MemoryStream; its Position ends at the end, so a reader must seek to 0 first.
        /// </summary>
        static public MemoryStream Convert(IEnumerable<ImageData> imageDatas)
        {
            var rcStream = new MemoryStream();
            foreach (ImageData key in imageDatas)
                key.Data.WriteTo(rcStream);
            return rcStream;
        }

        /// <summary>
        /// As an iterator, nothing runs, not even GetChannel or the call, until enumeration starts;
        /// each item then blocks until the server sends the next image.
        /// </summary>
        public IEnumerable<ImageData> GetImageData()
        {

            SLAMPublisher.SLAMPublisherClient SLAMPublisher = new SLAMPublisher.SLAMPublisherClient(GetChannel());
            var reply = SLAMPublisher.GetStatusImageStream(new Empty());
            while (reply.ResponseStream.MoveNext().Result)
            {
                yield return reply.ResponseStream.Current;
            }

        }


        #endregion
        /// <summary>
        /// Returns a Connecting channel as is without the Ready check below. Any other non-Ready
        /// state (including no channel yet) shuts the old one down without awaiting, opens a new
        /// insecure channel and waits up to 1000 ms for it.
        /// </summary>
        private Channel GetChannel()
        {
            var channel = this.channel;
            if (channel?.State == ChannelState.Connecting)
            {
                return this.channel;
            }
            if (channel?.State != ChannelState.Ready)
            {
                channel?.ShutdownAsync();
                this.channel = new Channel(fullServer, ChannelCredentials.Insecure);
                this.channel.ConnectAsync().Wait(1000);
            }
            // Fails fast with Unavailable instead of handing back a channel that did not reach
            // Ready within the wait.
            if (this.channel.State != ChannelState.Ready)
            {
                throw new RpcException(new Status(StatusCode.Unavailable, " gRPC channel is not connected"));
            }
            return this.channel;
           
        }

    }
}
