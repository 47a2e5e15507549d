// Stand-in for the Velodyne lidar driver's packet decoding (namespace VelodyneLidar), which no registry serves and
// whose sensor is not attached here. It decodes Velodyne data packets as the public Velodyne user
// manuals describe them: 12 blocks of 100 bytes (flag 0xFFEE, azimuth in hundredths of a degree, 32 returns of a
// 2 mm distance and a reflectivity byte), then a 4-byte timestamp, the return mode and the product id. The 16-laser
// models fire twice per block, the second firing half way to the next block's azimuth.
using System;
using System.Collections.Concurrent;
using Alvetro.Common.MGeometry;

namespace VelodyneLidar
{
    /// <summary>The layout of one Velodyne model's data packets.</summary>
    public class VelodyneSpec
    {
        public const int DataPacketLength = 1206;

        public string Model;
        public byte ProductId;
        public byte ReturnMode;
        /// <summary>Elevation of each laser in a firing, degrees, in the order of the returns.</summary>
        public double[] ElevationDeg;
        public double DistanceUnit_m = 0.002;

        /// <summary>The spec of the model that sent this data packet, or null for a model not known here.</summary>
        public static VelodyneSpec FromPacket(byte[] packet)
        {
            byte productId = packet[DataPacketLength - 1];
            double[] elevation;
            string model;
            switch (productId)
            {
                case 0x21:
                    model = "HDL-32E";
                    elevation = new double[32];
                    for (int i = 0; i < 32; i++)
                        elevation[i] = (i % 2 == 0 ? -30.67 : -9.33) + (i / 2) * 1.33;
                    break;
                case 0x22:
                    model = "VLP-16";
                    elevation = new double[] { -15, 1, -13, 3, -11, 5, -9, 7, -7, 9, -5, 11, -3, 13, -1, 15 };
                    break;
                case 0x24:
                    model = "Puck Hi-Res";
                    elevation = new double[] { -10, 0.67, -8.67, 2, -7.33, 3.33, -6, 4.67, -4.67, 6, -3.33, 7.33, -2, 8.67, -0.67, 10 };
                    break;
                default:
                    return null;
            }
            return new VelodyneSpec { Model = model, ProductId = productId, ReturnMode = packet[DataPacketLength - 2], ElevationDeg = elevation };
        }
    }

    /// <summary>One data packet as received.</summary>
    public class LidarPacket
    {
        public byte[] data;
        public DateTime received;
        public VelodyneSpec spec;

        public LidarPacket(byte[] data, DateTime received, VelodyneSpec spec)
        {
            this.data = data;
            this.received = received;
            this.spec = spec;
        }
    }

    /// <summary>
    /// Turns data packets into points around a centre: each packet becomes one BufferSegment queued in QueuedPoints,
    /// holding the returns with a distance (z, y, x per point, metres from the sensor plus center; x right, y
    /// forward at azimuth 0, z up) and their reflectivity.
    /// </summary>
    public class SmpLidarDataTransform
    {
        public class BufferSegment
        {
            public DateTime ts;
            public int valid_points;
            public byte[] intensities;
            public double[] points_zyx;
            /// <summary>Azimuth of the packet's last block, radians 0..2π.</summary>
            public double last_angle;
        }

        private readonly EVector3D center;

        public ConcurrentQueue<BufferSegment> QueuedPoints = new ConcurrentQueue<BufferSegment>();

        public SmpLidarDataTransform(EVector3D center)
        {
            this.center = center;
        }

        public void PopulateBuffers(LidarPacket packet)
        {
            var spec = packet.spec;
            byte[] d = packet.data;
            int lasers = spec.ElevationDeg.Length;
            int firings = 32 / lasers;
            var segment = new BufferSegment { ts = packet.received, intensities = new byte[12 * 32], points_zyx = new double[12 * 32 * 3] };
            for (int block = 0; block < 12; block++)
            {
                int at = block * 100;
                if (d[at] != 0xFF || d[at + 1] != 0xEE)
                    continue;
                double azimuth = BitConverter.ToUInt16(d, at + 2) / 100.0;
                // The azimuth step to the next block (the previous step for the last block) places the second firing.
                int other = block < 11 ? block + 1 : block - 1;
                double step = (BitConverter.ToUInt16(d, other * 100 + 2) / 100.0 - azimuth + 360) % 360;
                if (block == 11) step = (360 - step) % 360;
                for (int r = 0; r < 32; r++)
                {
                    int ra = at + 4 + r * 3;
                    double distance = BitConverter.ToUInt16(d, ra) * spec.DistanceUnit_m;
                    if (distance == 0)
                        continue;
                    double alpha = (azimuth + (r / lasers) * step / firings) * Math.PI / 180;
                    double omega = spec.ElevationDeg[r % lasers] * Math.PI / 180;
                    int p = segment.valid_points++;
                    segment.intensities[p] = d[ra + 2];
                    segment.points_zyx[p * 3] = distance * Math.Sin(omega) + center.z;
                    segment.points_zyx[p * 3 + 1] = distance * Math.Cos(omega) * Math.Cos(alpha) + center.y;
                    segment.points_zyx[p * 3 + 2] = distance * Math.Cos(omega) * Math.Sin(alpha) + center.x;
                }
                segment.last_angle = azimuth * Math.PI / 180;
            }
            QueuedPoints.Enqueue(segment);
        }
    }
}
