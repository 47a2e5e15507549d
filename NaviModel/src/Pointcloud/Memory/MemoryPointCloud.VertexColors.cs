using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Alvetro.Common.MGeometry;
using CaltaTec;
using OpenTK;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// What the vertex colour passes (MemoryPointcloudDrawing.cs) read: the palette and the point value it maps,
    /// the height frame, and the points of a node as a gzip point file.
    /// </summary>
    public partial class MemoryPointCloud
    {
        /// <summary>The palette the Palette colour mode uses, and the histogram data that goes with it.</summary>
        public class PaletteSettings
        {
            public PaletteTexture PaletteTexture;
            public double[] HistogramData;
        }

        PaletteSettings Palette = new PaletteSettings();

        /// <summary>What the Palette colour mode reads from each point.</summary>
        PaletteTexture.ScaleParameter m_Userparam = PaletteTexture.ScaleParameter.Height;

        /// <summary>
        /// The transform from world coordinates to the frame of the elevation path selected on this cloud. A memory
        /// point cloud has no elevation path to select, so there is none.
        /// </summary>
        public bool GetSelectedElev(out EMatrix3D world2el)
        {
            world2el = null;
            return false;
        }

        /// <summary>
        /// Colours the vertices by their height in the frame world2el turns world positions into, measured from
        /// origin (onElevation: world2el is an elevation path's frame).
        /// </summary>
        private void GLUseProjectedHeightColor(EMatrix3D world2el, EVector3D origin, bool onElevation = false)
        {
            var reference = GetDataModel().PtCloudLocRef;
            int length = m_rootNode.nodetess.vertexCount;
            double[] val = new double[length];
            for (int i = 0; i < length; i++)
            {
                PointInfo point = _linePointInfos[i];
                var p = new EVector3D(point.three.X + reference.x - origin.x, point.three.Y + reference.y - origin.y, point.three.Z + reference.z - origin.z);
                val[i] = world2el.multiply(p).z;
            }
            UpdateVertexColors(val, m_rootNode.nodetess.vertexColorBuffer, m_rootNode.nodetess.vertexColors);
        }

        /// <summary>A point of the cloud's unrotated frame where the cloud shows it: rotated about the manipulator position.</summary>
        private EVector3D GetPositionGlobalized(EVector3D p)
        {
            var pivot = GetManipulatorPosition();
            return rotation.multiply(p - pivot) + pivot;
        }

        public partial class OcNode
        {
            const byte PointRecordVersion = 1;

            /// <summary>
            /// The points under this node as a gzip point file (records as ReadAPoint reads them, positions in the
            /// cloud's unrotated frame); the node's file in the temporary folder is written anew on each use.
            /// </summary>
            public Lazy<string> filePathBytes => new Lazy<string>(() =>
            {
                var path = Path.Combine(Path.GetTempPath(), "NaviModel.OcNode." + nodeId() + ".pcgz");
                using (var file = File.Create(path))
                using (var gzip = new GZipStream(file, CompressionMode.Compress))
                using (var writer = new BinaryWriter(gzip))
                    writePoints(writer);
                return path;
            });

            private string nodeId() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this).ToString("x8");

            private void writePoints(BinaryWriter writer)
            {
                if (children != null)
                {
                    foreach (var child in children.Where(x => x != null))
                        child.writePoints(writer);
                    return;
                }
                if (glPoints == null)
                    return;
                for (int j = 0; j < glPoints.Length; j += 3)
                {
                    writer.Write(PointRecordVersion);
                    writer.Write(glPoints[j] + center.x);
                    writer.Write(glPoints[j + 1] + center.y);
                    writer.Write(glPoints[j + 2] + center.z);
                    writer.Write(glIntensities != null ? rootCloud.GlIntensityToReal(glIntensities[j / 3]) : 0.0);
                    writer.Write(glColors != null ? glColors[j] : (byte)0);
                    writer.Write(glColors != null ? glColors[j + 1] : (byte)0);
                    writer.Write(glColors != null ? glColors[j + 2] : (byte)0);
                }
            }

            /// <summary>
            /// Reads one record of a node's point file: version (byte), x, y, z and intensity (double), r, g, b (byte).
            /// At the end of the file it throws EndOfStreamException.
            /// </summary>
            public static rgbiPoint ReadAPoint(BinaryReader reader, out int version)
            {
                version = reader.ReadByte();
                return new rgbiPoint
                {
                    x = reader.ReadDouble(),
                    y = reader.ReadDouble(),
                    z = reader.ReadDouble(),
                    i = reader.ReadDouble(),
                    r = reader.ReadByte(),
                    g = reader.ReadByte(),
                    b = reader.ReadByte(),
                };
            }
        }
    }

    /// <summary>The conversions the vertex colour passes use.</summary>
    public static class MemoryPointCloudGeometryExtensions
    {
        /// <summary>The vector in floats.</summary>
        public static Vector3 GetVector3(this EVector3D v) => new Vector3((float)v.x, (float)v.y, (float)v.z);

        /// <summary>The translation part of the transform: a 3x3 matrix maps about the origin, so it has none.</summary>
        public static EVector3D Translate(this EMatrix3D m) => new EVector3D();
    }
}
