using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using CaltaTec;
using OpenTK.Graphics.OpenGL;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// Drawing of a memory point cloud: the octree draws the nodes in view (OcNode.drawgl), each node its points.
    /// A point is placed as UpdateTreeRotations places it (rotated about the cloud's centre) and coloured by the
    /// cloud's colour type; selected points are drawn red.
    /// </summary>
    public partial class MemoryPointCloud
    {
        /// <summary>Draws the child clouds (through the base) and this cloud's octree.</summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            if (DisplayDisabled || m_rootNode == null)
                return;
            if (_updateRotationRequired)
            {
                _updateRotationRequired = false;
                UpdateTreeRotations();
            }
            m_rootNode.drawgl(Glp, this);
        }

        public partial class OcNode
        {
            /// <summary>
            /// Draws the points this node holds (a leaf's points, or an inner node's cache sample); with selectedOnly
            /// only the selected ones.
            /// </summary>
            private void drawglPoints(GLParameters Glp, MemoryPointCloud rootCloud, bool selectedOnly)
            {
                if (glPoints == null)
                    return;
                var pivot = rootCloud.GetManipulatorPosition();
                var rot = rootCloud.rotation;
                int[] palette = rootCloud.pb.getColors();
                var type = rootCloud.ColorType;
                double depthRange = rootCloud.DepthColorRange;
                double depthFrom = rootCloud.Center.z + rootCloud.DepthColorCenterOffset - depthRange / 2;
                double i0 = rootCloud.intensityfrac0, i1 = rootCloud.intensityfrac1;
                var selectedIds = _partlySelected && _selectedIds != null ? new HashSet<int>(_selectedIds) : null;
                var solid = rootCloud.SolidColor;

                eGl.PushMatrix();
                eGl.glTranslate(pivot - Glp.Camera.TargetENZ_cm);
                eGl.MultiplyMatrix(rot.ToGl4DMatrix());
                eGl.glTranslate(center - pivot);
                eGl.PointSize((float)rootCloud.PointSize);
                GL.Begin(PrimitiveType.Points);
                int n = glPoints.Length / 3;
                for (int k = 0; k < n; k++)
                {
                    bool selected = _drawselected && (_selected || (selectedIds != null && selectedIds.Contains(k * 3)));
                    if (selectedOnly && !selected)
                        continue;
                    float x = glPoints[3 * k], y = glPoints[3 * k + 1], z = glPoints[3 * k + 2];
                    if (selected)
                        GL.Color3(1f, 0f, 0f);
                    else if (type == CType.RGB && glColors != null)
                        GL.Color3(glColors[3 * k], glColors[3 * k + 1], glColors[3 * k + 2]);
                    else if (type == CType.Intensity && glIntensities != null)
                        paletteColor(palette, (glIntensities[k] - i0) / (i1 - i0));
                    else if (type == CType.Solid || type == CType.Pcid || type == CType.RGB || type == CType.Intensity || palette == null || palette.Length == 0)
                        GL.Color3(solid.R, solid.G, solid.B);
                    else if (type == CType.FadedPalette && glTexCoordinates != null)
                        paletteColor(palette, glTexCoordinates[2 * k]);
                    else
                    {
                        // Depth colours follow the height the point is drawn at: z of R (point - pivot) + pivot.
                        double wz = rot[2, 0] * (x + center.x - pivot.x) + rot[2, 1] * (y + center.y - pivot.y) + rot[2, 2] * (z + center.z - pivot.z) + pivot.z;
                        paletteColor(palette, (wz - depthFrom) / depthRange);
                    }
                    GL.Vertex3(x, y, z);
                }
                GL.End();
                eGl.PopMatrix();
            }

            /// <summary>The palette colour at t (0 first, 1 last colour; clamped).</summary>
            private static void paletteColor(int[] palette, double t)
            {
                if (double.IsNaN(t))
                    t = 0;
                int index = (int)(Math.Max(0, Math.Min(1, t)) * (palette.Length - 1));
                int c = palette[index];
                GL.Color3((byte)(c >> 16), (byte)(c >> 8), (byte)c);
            }
        }
    }
}
