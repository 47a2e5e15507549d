/*
 * Bridges a remote tracker service over gRPC into the program's IConnection polling model, and
 * runs a local LED tracker next to it. The constructor opens an insecure channel, starts a
 * server-streaming GetObjects call and launches LEDTracker.Run on a task. Two concurrent
 * dictionaries are shared with that tracker: one holds a "run" flag that close clears to stop its
 * loop, and one holds images that both sides read. getMessage is polled repeatedly and alternates
 * between returning an ImagePackage and an ObjectsPackage built from the next streamed message,
 * and returns null whenever neither is ready. The status and connection queries read the gRPC
 * channel state directly.
 */
using Alvetro.Common.AlertCenter;
using Alvetro.Common.MGeometry;
using Grpc.Core;
using NaviModel;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;


namespace RovBridge.TrackerBridge
{
    class TrackerConnection : IConnection
    {
        /// <summary>
        /// Insecure gRPC channel to the address given to the constructor; its State drives
        /// getStatus and isConnected, and close shuts it down.
        /// </summary>
        Channel channel;
        Trackers.Trackers.TrackersClient client;
        /// <summary>
        /// Server-streaming GetObjects call that getMessage reads from; it is replaced by a fresh
        /// call when a read faults and the call status is Unavailable.
        /// </summary>
        AsyncServerStreamingCall<Trackers.Objects> call;
        Task processTask;
        /// <summary>
        /// 0 means the next getMessage call tries an image and 1 means it reads objects; see the
        /// summary on getMessage.
        /// </summary>
        int swtch = 0;
        /// <summary>
        /// MoveNext task kept across getMessage calls, so a read started on one poll is collected
        /// on a later one; null when no read is in flight.
        /// </summary>
        Task<bool> pending;

        /// <summary>
        /// Shared with LEDTracker: its "run" entry keeps the tracker loop going, and close sets it
        /// to false.
        /// </summary>
        ConcurrentDictionary<string, bool> dict = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Also shared with LEDTracker; getMessage serves the "grey" entry before "colour", and
        /// LEDTracker works only on "grey".
        /// </summary>
        ConcurrentDictionary<string, byte[,,]> image_dict = new ConcurrentDictionary<string, byte[,,]>();
        ConcurrentQueue<byte[,,]> queue = new ConcurrentQueue<byte[,,]>();

        public TrackerConnection(string ip_port)
        {
            channel = new Channel(ip_port, ChannelCredentials.Insecure);
            client = new Trackers.Trackers.TrackersClient(channel);
            // The stream is opened at once with an empty request, so reads can begin on the first
            // getMessage poll.
            call = client.GetObjects(new Trackers.Empty());

            // Set before the tracker starts because Run reads dict["run"] on its first loop test,
            // and the ConcurrentDictionary indexer throws KeyNotFoundException for a missing key.
            dict["run"] = true;
            dorviTec.LEDTracker LED_tracker = new dorviTec.LEDTracker(dict, image_dict);
            // Run loops until the flag turns false, so it is started on its own task rather than
            // called here.
            processTask = new Task(() => { LED_tracker.Run(); } );
            processTask.Start();

        }
        public void close()
        {
            // Disposing the call ends the stream. ShutdownAsync is not awaited, so close returns
            // before the channel has finished shutting down. Clearing the flag stops the tracker
            // loop at its next check.
            call.Dispose();
            channel.ShutdownAsync();
            dict["run"] = false;
        }
        public void getCommands(ActionEater ae)
        {
        }
        /// <summary>
        /// swtch moves between 0 and 1; case 1 continues into case 2 (object messages), so this
        /// method hands out images and objects in turn, or null.
        /// </summary>
        public object getMessage()
        {
            switch (swtch)
            {
                case 0:
                    swtch += 1;
                    if (!queue.IsEmpty)
                    {
                        byte[,,] grey;
                        for (int i = 0; i < queue.Count - 1; i++)
                        {
                            queue.TryDequeue(out _);
                        }
                        queue.TryDequeue(out grey);
                        
                        return new ImagePackage("0", grey);
                    }
                    else if (image_dict.ContainsKey("grey"))
                    {
                        // With no queued image, the shared grey image is sent, and the colour
                        // image is sent only when no grey one exists.
                        return new ImagePackage("0", image_dict["grey"]);
                    }
                    else if (image_dict.ContainsKey("colour"))
                    {
                        return new ImagePackage("0", image_dict["colour"]);
                    }
                    // Reached only when there is no image of any kind; swtch is already 1, so the
                    // next call goes to the objects.
                    break;

                case 1:
                    goto case 2;

                case 2:
                    swtch = 0;
                    try
                    {
                        // MoveNext is not awaited; its task is kept until it completes, and while it
                        // is pending nothing is read from the stream.
                        if (pending == null)
                            pending = call.ResponseStream.MoveNext();
                        // Still waiting on the network: null is returned and swtch is already 0,
                        // so the next call tries an image and the call after that checks this same
                        // task again.
                        if (!pending.IsCompleted)
                            return null;
                        Task<bool> moved = pending;
                        pending = null;
                        // On a faulted read the call is restarted only if its status is
                        // Unavailable. Any other status, or an InvalidOperationException from
                        // GetStatus, leaves the call as it is, and this poll returns null.
                        if (moved.Status == TaskStatus.Faulted)
                        {
                            try
                            {
                                if (call.GetStatus().StatusCode == StatusCode.Unavailable)
                                {                                
                                    call = client.GetObjects(new Trackers.Empty());
                                }
                            }
                            catch (InvalidOperationException)
                            {
                            }
                            return null;
                        }
                        // A cancelled read gives no message, and neither does a completed one that
                        // returned false because the stream has ended.
                        if (moved.Status != TaskStatus.RanToCompletion || !moved.Result)
                            return null;
                        try
                        {
                            // Current holds the message that the completed MoveNext advanced to.
                            var t = call.ResponseStream.Current;
                            return HandleObjects(t);
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                    catch (Exception e)
                    {
                        // Any other exception is reported under code 517-200, and the method falls
                        // through to return null.
                        AlertAbout.Error("517-200",e.Message);
                    }
                    break;
            }
            // swtch is left as the case set it, so a call with no image still passes the next
            // turn to the objects.
            return null;
        }


        private ObstaclesPackage HandleDetections(Trackers.Obstacles obstacles)
        {
            var xyList = new System.Collections.Generic.List<EVector2D>();
            var package = new NaviModel.ObstaclesPackage(0) { unix_time_millis = obstacles.TimestampMs };
            foreach (Trackers.Obstacles.Types.Obstacle obstacle in obstacles.Obstacle)
            {
                var x = Math.Cos(obstacle.Bearing) * obstacle.Range;
                var y = Math.Sin(obstacle.Bearing) * obstacle.Range;
                package.obstacles.Add(new ObstaclesPackage.Obstacle() { forward_m = x, side_m = y, size = obstacle.Size });
                xyList.Add(new EVector2D() { x = x, y = y });
            }

            var fit = Polynom.FitPolynomial(xyList, 1);
            if (fit != null)
            {
                package.obstacles.Add(new ObstaclesPackage.Obstacle() { forward_m = fit[0], side_m = fit[1], size = -1.0 });
            }
            return package;
        }

        /// <summary>
        /// Converts each tracked object from bearing and range to forward_m and side_m, keeping the
        /// message timestamp. Math.Cos and Math.Sin take the bearing in radians: range 5 at bearing
        /// 0 gives forward 5, side 0, and at bearing π/2 gives forward about 0, side 5. down_m is
        /// always 0.
        /// </summary>
        private ObjectsPackage HandleObjects(Trackers.Objects objects)
        {
            var package = new NaviModel.ObjectsPackage(0) { unix_time_millis = objects.TimestampMs };

            foreach (Trackers.Objects.Types.Object obj in objects.Object)
            {
                var x = Math.Cos(obj.Bearing) * obj.Range;
                var y = Math.Sin(obj.Bearing) * obj.Range;
                package.objects.Add(new ObjectsPackage.Object() { forward_m = x, side_m = y, down_m = 0.0, height_m = obj.Height, width_m = obj.Width });

            }
            return package;
        }

        public string getStatus()
        {
            // Maps each ChannelState to its own name; an unlisted state is reported under code
            // 517-202 and gives an empty string.
            switch (channel.State)
            {
                case ChannelState.Connecting:
                    return "Connecting";
                case ChannelState.Idle:
                    return "Idle";
                case ChannelState.Ready:
                    return "Ready";
                case ChannelState.Shutdown:
                    return "Shutdown";
                case ChannelState.TransientFailure:
                    return "TransientFailure";

                default:
                    AlertAbout.Error("517-202", channel.State.ToString());
                    return "";
 
            }
        }

        public bool isConnected()
        {
            // Only Ready counts as connected; Idle, Connecting, TransientFailure, Shutdown and any
            // other state give false.
            if (channel.State == ChannelState.Idle)
                return false;
            else if (channel.State == ChannelState.Connecting)
                return false;
            else if (channel.State == ChannelState.Ready)
                return true;
            else if (channel.State == ChannelState.TransientFailure)
                return false;
            else if (channel.State == ChannelState.Shutdown)
                return false;


            return false;
        }
        public void sendMessage(byte[] a)
        {
            throw new NotImplementedException();
        }

        public void SendMessage(NaviModel.RequestStatus s, object r)
        {
            throw new NotImplementedException();
        }

    }

}
