using System;
using OpenTK.Graphics.OpenGL;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        /// <summary>
        /// How the points of the cloud are coloured (ColorType, serialized as "ColorMode").
        /// </summary>
        public enum CType
        {
            Depth,
            DynamicDepth,
            Height,
            Intensity,
            RGB,
            Solid,
            Palette,
            FadedPalette,
            Pcid,
        }

        /// <summary>
        /// What each point of the cloud carries besides its position; the values combine
        /// (Intensity | RGB).
        /// </summary>
        [Flags]
        public enum PointCloudType
        {
            Standard = 0,
            Intensity = 1,
            RGB = 2,
            OcTree = 4,
            rgb = RGB,
            rgbi = RGB | Intensity,
        }

        /// <summary>
        /// How a new selection combines with the points already selected.
        /// </summary>
        public enum selectionModes
        {
            New,
            Add,
            Subtract,
        }

        /// <summary>
        /// The number type of a point attribute as stored in a file.
        /// </summary>
        public enum NumericTypes
        {
            Byte,
            Short,
            UShort,
            Int,
            UInt,
            Long,
            Ulong,
            Float,
            Double,
        }

        /// <summary>
        /// The vertex data of a node as uploaded for drawing: one colour per vertex and the GL
        /// buffer that holds those colours (0 until it is generated).
        /// </summary>
        public class NodeTess : IDisposable
        {
            public int vertexCount;
            public int[] vertexColors;
            public int vertexColorBuffer;

            public void Dispose()
            {
                if (vertexColorBuffer != 0)
                {
                    GL.DeleteBuffers(1, ref vertexColorBuffer);
                    vertexColorBuffer = 0;
                }
                vertexColors = null;
                vertexCount = 0;
            }
        }

        public partial class OcNode
        {
            /// <summary>The drawing data of this node, null until it has been tessellated.</summary>
            public NodeTess nodetess;
        }
    }
}
