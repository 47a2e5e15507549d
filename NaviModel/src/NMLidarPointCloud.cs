using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alvetro.Common.MGeometry;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using VelodyneLidar;

namespace NaviModel
{
  /// <summary>
  /// Live point cloud of a Velodyne lidar (added by EOnline.onAddVelodyneLidar): the data packets
  /// received on the device's UDP endpoint are decoded with the detected protocol spec into a
  /// ThreadedPointBufferCoordinator, and the last full revolution is drawn, grey by intensity. The
  /// sensor stands where the camera looked when the cloud was added.
  /// </summary>
  public class NMLidarPointCloud : ENMSelectable
  {
    private readonly VelodyneSpec spec;
    private readonly ThreadedPointBufferCoordinator coordinator;
    private UdpClient udp;

    public NMLidarPointCloud(IPEndPoint device_ip_port, VelodyneSpec protocol_spec)
    {
      spec = protocol_spec;
      EModel.Name = "Velodyne " + spec.Model;

      EVector3D target_cm = GlobalSingleton.glp?.Camera.TargetENZ_cm;
      coordinator = new ThreadedPointBufferCoordinator(target_cm == null ? new EVector3D() : target_cm * 0.01, 1);
      coordinator.Start();

      udp = new UdpClient(device_ip_port);
      new Thread(Receive) { IsBackground = true, Name = "NMLidarPointCloud " + device_ip_port }.Start();
    }

    /// <summary>Feeds every data packet to the coordinator until the socket is closed.</summary>
    private void Receive()
    {
      var c = udp;
      while (udp == c)
      {
        IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
        byte[] datagram;
        try
        {
          datagram = c.Receive(ref from);
        }
        catch (Exception e)
        {
          if (udp == c)
            GlobalSingleton.LogMessage($"NMLidarPointCloud: {e.Message}");
          return;
        }
        if (datagram.Length == VelodyneSpec.DataPacketLength)
          coordinator.AddData(0, new LidarPacket(datagram, DateTime.Now, spec));
      }
    }

    public override void DrawGL(GLParameters Glp)
    {
      base.DrawGL(Glp);
      EVector3D cam_cm = Glp.Camera.TargetENZ_cm;
      coordinator.LockBuffers();
      try
      {
        coordinator.PastRevolution(out int start, out int stop);
        int size = coordinator.BufferSize;
        eGl.PointSize(2);
        GL.Begin(PrimitiveType.Points);
        // The ring holds z, y, x per point in metres; a range with start above stop wraps past the end.
        for (int i = start; i != stop; i = (i + 1) % size)
        {
          float grey = coordinator.intensities[i] / 255f;
          GL.Color3(grey, grey, grey);
          GL.Vertex3(coordinator.points_zyx[i * 3 + 2] * 100 - cam_cm.x, coordinator.points_zyx[i * 3 + 1] * 100 - cam_cm.y, coordinator.points_zyx[i * 3] * 100 - cam_cm.z);
        }
        GL.End();
      }
      finally
      {
        coordinator.ReleaseBuffers();
      }
    }

    public override string GetTypeName()
    {
      return "NMLidarPointCloud";
    }

    public override void Dispose()
    {
      var c = udp;
      udp = null;
      c?.Close();
      coordinator.Dispose();
      base.Dispose();
    }
  }
}
