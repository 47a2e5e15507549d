using System;
using System.Collections.Generic;
using System.Linq;
using FenveVio;
using Google.Protobuf;
using NaviModel;
using RovBridge.Velbemex;
using Xunit;

namespace Tests.Vellevan
{
    public class VelbemexTests
    {
        /// <summary>
        /// The obstacle-detection peer connects to the connection's port 11000 and sends an alive message, an alarm (a
        /// content the connection does not take) and two obstacles; the connection hands out the obstacles in vehicle axes
        /// (forward = cos(bearing) * range, side = sin(bearing) * range) and an empty package for the alive message. A
        /// frame whose body is no message then ends the connection's server, as its code does on any error.
        /// </summary>
        [Fact]
        public void ThePeersObstaclesArriveInVehicleAxes_AndAMalformedFrameEndsTheServer()
        {
            var connection = new VelbemexConnection();
            try
            {
                using (var peer = Bridge.Connect(11000))
                {
                    Assert.True(Bridge.WaitFor(connection.isConnected, 10));
                    var obstacles = new ObstaclesMessage();
                    obstacles.ObstacleMessage.Add(new ObstacleMessage { Bearing = 0.5, Range = 10, Size = 2 });
                    obstacles.ObstacleMessage.Add(new ObstacleMessage { Bearing = -Math.PI / 2, Range = 4, Size = 0.5 });
                    byte[] frames = new[]
                    {
                        Bridge.Frame(30306, new AlvetroMessage { AliveMessage = new AliveMessage() }.ToByteArray()),
                        Bridge.Frame(30306, new AlvetroMessage { AlarmMessage = new AlarmMessage() }.ToByteArray()),
                        Bridge.Frame(30306, new AlvetroMessage { ObstaclesMessage = obstacles }.ToByteArray()),
                    }.SelectMany(f => f).ToArray();
                    peer.GetStream().Write(frames, 0, frames.Length);

                    var packages = new List<ObstaclesPackage>();
                    Assert.True(Bridge.WaitFor(() =>
                    {
                        if (connection.getMessage() is ObstaclesPackage p)
                            packages.Add(p);
                        return packages.Any(x => x.obstacles.Count > 0);
                    }, 10));
                    for (object m; (m = connection.getMessage()) != null;)
                        packages.Add((ObstaclesPackage)m);
                    Assert.Equal(new[] { 0, 2 }, packages.Select(p => p.obstacles.Count).OrderBy(n => n));
                    var got = packages.Single(p => p.obstacles.Count == 2).obstacles;
                    Assert.Equal(8.7758, got[0].forward_m, 4);
                    Assert.Equal(4.7943, got[0].side_m, 4);
                    Assert.Equal(2, got[0].size);
                    Assert.Equal(0, got[1].forward_m, 9);
                    Assert.Equal(-4, got[1].side_m, 9);
                    Assert.Equal(0.5, got[1].size);

                    byte[] malformed = Bridge.Frame(30306, new byte[] { 0xFF, 0xFF, 0xFF });
                    peer.GetStream().Write(malformed, 0, malformed.Length);
                    Assert.True(Bridge.WaitFor(() => !connection.isConnected(), 10));
                }
            }
            finally
            {
                // Closing a running server aborts its thread while the thread closes itself too, which Mono may not survive.
                if (connection.isConnected())
                    connection.close();
            }
        }
    }
}
