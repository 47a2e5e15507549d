/*
 * Colours the root node's tessellated vertices according to the chosen colour mode. SetVertColors
 * picks the mode: solid colour goes straight into vertexColors, while depth, height, intensity and
 * palette modes first build one value per vertex. UpdateVertexColors then maps those values onto a
 * 256-entry rainbow table over a window, either given or taken as the mean ± 3 standard
 * deviations, and uploads the result to the GL colour buffer. Depth, height and intensity values
 * come from _linePointInfos, and palette values come from points read back out of the root node's
 * gzip file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using DataIO;
using laszip.net;
using OpenTK.Graphics.OpenGL;
using OpenTK.Platform;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using CaltaTec;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        #region OcNode Graphics and Color Stuff

        /// <summary>
        /// Sets the color for a vertex. Since we are limited to 32767 verts per nodebuffer, we have to use via pointers to vertcolor[i] that manipulates the information in the tree as we go along
        /// </summary>
        private void SetVertColor(int index, int color) => m_rootNode.nodetess.vertexColors[index] = color;

        /// <summary>
        /// To be called when we dont need to do any heavy calculations in order to decide the color of each vertex, i.e. solid colors and depth colors
        /// </summary>
        private void SetVertColor(int color)
        {
            // Without a tree or a tessellation nothing is coloured; otherwise every vertex gets
            // the same ARGB value.
            if (m_rootNode == null) return;
            if (m_rootNode.nodetess != null)
                for (int a = 0; a < m_rootNode.nodetess.vertexCount; a++)
                    SetVertColor(a, color);
        }

        /// <summary>
        /// Sets up the color of the 3dpoint structure according to the color mode
        /// </summary>
        private void SetVertColors(CType colorMode, Color solidColor)
        {
            System.Diagnostics.Stopwatch stopwatch = new Stopwatch(); stopwatch.Start();

            float box = (m_rootNode == null) ? 0.0f : m_rootNode.size;

            if (colorMode == CType.Intensity)
            {
                // intensityWorth is filled in on first use as the current intensity range.
                if (intensityWorth == null)
                    intensityWorth = maxIntensity - minIntensity;
                // The window is min = max − 10^(6 − 2·frac0)·worth, and max is then recomputed
                // from that min. For example, max = 100, worth = 100 and both fractions 3 give
                // 10^0 = 1, so min = 0 and max = 100.
                minIntensity = maxIntensity - (double)(Math.Pow(10, 6 - 2 * intensityfrac0) * intensityWorth);
                maxIntensity = minIntensity + (double)(Math.Pow(10, 6 - 2 * intensityfrac1) * intensityWorth);
            }

            switch (colorMode)
            {
                case CType.Depth:
                    GLUseDepthColor(_depthColorRange + _depthColorCenterOffset, _depthColorCenterOffset);
                    break;
                case CType.Height:
                    // Height mode projects heights through world2el when the parent cloud has a
                    // selected elevation path; otherwise it uses the plain height colours.
                    if (m_Parent is MemoryPointCloud)
                        if ((m_Parent as MemoryPointCloud).GetSelectedElev(out EMatrix3D world2el))
                        {
                            var bInverse = world2el.Inverse();
                            GLUseProjectedHeightColor(world2el, bInverse.Translate(), true);
                            break;
                        }

                    GLUseHeightColor();
                    break;
                case CType.Pcid:
                    GLUseSectionColor();
                    break;
                case CType.Intensity:
                    GLUseIntensityColor(minIntensity, maxIntensity);
                    break;
                case CType.Palette:
                    GLUsePaletteColor(Palette.PaletteTexture);
                    break;
                default:
                    // Solid colour is stored with alpha forced to 0.
                    SetVertColor(Color.FromArgb(0, solidColor).ToArgb());
                    break;
            }

            stopwatch.Stop();
        }

        public void GLUseHeightColor()
        {

            //Try to find parent, there should be one an it should implement IElevationPath
            EMatrix3D world2el = null;

            // Without an elevation path on the parent, heights are taken unprojected, with the
            // identity matrix and a zero offset.
            if ((m_Parent is MemoryPointCloud) && (m_Parent as MemoryPointCloud).GetSelectedElev(out world2el))
            {
                var bInverse = world2el.Inverse();
                GLUseProjectedHeightColor(world2el, bInverse.Translate(), true);
            }
            else
            {
                GLUseProjectedHeightColor(EMatrix3D.EYE(), new EVector3D(0, 0, 0));
                return;
            }
        }

        private void GLUsePaletteColor(PaletteTexture palette)
        {
            if (palette == null)
                return;
            if (m_rootNode == null) return;
            if (m_rootNode.nodetess == null) return;

            List<PointInfo> points = new List<PointInfo>();
            // The points are read back from the root node's gzip file until the end of the stream,
            // with each position globalized before scaling.
            using (var file = EFile.readFileStream(m_rootNode.filePathBytes.Value))
            using (var ungzip = new GZipStream(file, CompressionMode.Decompress))
            using (var reader = new BinaryReader(ungzip))
            {
                while (true)
                {
                    try
                    {
                        rgbiPoint p = OcNode.ReadAPoint(reader, out var version);
                        points.Add(new PointInfo { three = GetPositionGlobalized(new EVector3D(p.x, p.y, p.z)).GetVector3(), I = p.i, R = p.r, B = p.b, G = p.g });
                    }
                    catch (EndOfStreamException)
                    {
                        break;
                    }
                }
            }

            var length = points.Count;
            double[] val = new double[length];
            for (int i = 0; i < length; i++)
            {
                PointInfo point = points[i];
                // The palette turns each point's z, intensity and colour into a scale value, using
                // m_Userparam.
                val[i] = palette.getScaleValue(
                              m_Userparam,
                              point.three.Z,
                              point.I,
                              point.R,
                              point.G,
                              point.B);
            }

            // The number of value entries equals the number of points read from the file.
            UpdateVertexColors(val, m_rootNode.nodetess.vertexColorBuffer, m_rootNode.nodetess.vertexColors);
        }
        private void GLUseHeightColor(double height_displacement) //wrtz
        {
            int length = m_rootNode.nodetess.vertexCount;
            double[] val = new double[length];
            for (int i = 0; i < length; i++)
            {
                PointInfo point = _linePointInfos[i];
                // Each value is the point's Z minus the displacement.
                val[i] = point.three.Z - (float)height_displacement;
            }
            UpdateVertexColors(val, m_rootNode.nodetess.vertexColorBuffer, m_rootNode.nodetess.vertexColors);
        }

        private void GLUseIntensityColor(double minval, double maxval)
        {
            int length = m_rootNode.nodetess.vertexCount;
            double[] val = new double[length];
            for (int i = 0; i < length; i++)
            {
                PointInfo point = _linePointInfos[i];
                val[i] = point.I;
            }
            // Passing explicit bounds replaces the mean ± 3 standard deviation window.
            UpdateVertexColors(val, m_rootNode.nodetess.vertexColorBuffer, m_rootNode.nodetess.vertexColors, minval, maxval);
        }

        public void ApplyHistogramPalette(Color[] colors, float min, float max)
        {
            // Colours are packed as RGBA, 4 bytes each, into a texture one row high. The histogram
            // data is then cleared.
            byte[] bytes = new byte[4 * colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                bytes[0 + i * 4] = colors[i].R;
                bytes[1 + i * 4] = colors[i].G;
                bytes[2 + i * 4] = colors[i].B;
                bytes[3 + i * 4] = colors[i].A;
            }
            Palette.PaletteTexture = new PaletteTexture(GlobalSingleton.glp.Camera.OpenTKControl, bytes, colors.Length, 1, min, max);
            Palette.HistogramData = null;
        }

        EVector3D last_depthcol_start;
        int last_depthcol_range;

        public void GLUseDepthColor(int range, int offset)
        {
            // Colours are recomputed only when Center or the range has changed since the last
            // call; a change to the offset alone does not trigger a recompute.
            if (last_depthcol_start == null || (last_depthcol_start != Center || last_depthcol_range != range))
            {
                last_depthcol_start = Center;
                last_depthcol_range = range;
            }
            else
                return;

            int length = m_rootNode.nodetess.vertexCount;
            double[] val = new double[length];
            for (int i = 0; i < length; i++)
            {
                PointInfo point = _linePointInfos[i];
                // The window runs from range − offset to range; for example, range 100 and offset
                // 20 give 80 to 100.
                val[i] = point.three.Y - (0.8 - (range - offset));
            }
            UpdateVertexColors(val, m_rootNode.nodetess.vertexColorBuffer, m_rootNode.nodetess.vertexColors, range - offset, range);
        }

        public void GLUseSectionColor()
        {
            //Update vertexbuffers
            if (m_rootNode.nodetess.vertexColorBuffer == 0)
            {
                GL.GenBuffers(1, out m_rootNode.nodetess.vertexColorBuffer);
                GL.BindBuffer(BufferTarget.ArrayBuffer, m_rootNode.nodetess.vertexColorBuffer);
                GL.BufferData<int>(BufferTarget.ArrayBuffer, (IntPtr)(sizeof(int) * m_rootNode.nodetess.vertexCount), m_rootNode.nodetess.vertexColors, BufferUsageHint.DynamicDraw);
            }
            else
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer, m_rootNode.nodetess.vertexColorBuffer);
                GL.BufferData<int>(BufferTarget.ArrayBuffer, (IntPtr)(sizeof(int) * m_rootNode.nodetess.vertexCount), m_rootNode.nodetess.vertexColors, BufferUsageHint.DynamicDraw);
            }

        }

        private void UpdateVertexColors(double[] val,
                                        int vertexColorBuffer,
                                        int[] vertexColors,
                                        double? minval = null, double? maxval = null)
        {
            int length = val.Length;
            GlobalStatisticsContainer<double> stat = new GlobalStatisticsContainer<double>(length);
            // The sum and count are gathered in parallel.
            Parallel.For(0, length, (i) =>
            {
                stat.Accumulate(i, val[i], (d) => d);
            });

            double total = stat.Sum;
            double count = stat.Count;

            double avg = total / count;

            double min;
            double max;
            // A NaN average, for example from 0/0 on an empty array, falls back to the window 0 to
            // 1.
            if (!double.IsNaN(avg))
            {

                double std = 0;
                for (int i = 0; i < length; i++)
                {
                    std += (val[i] - avg) * (val[i] - avg);
                }
                std = Math.Sqrt(std / count);


                // Without bounds, the window is mean ± 3 population standard deviations; for
                // example, mean 10 and std 2 give 4 to 16. Each bound can be overridden on its
                // own.
                min = minval ?? avg - 3 * std;
                max = maxval ?? avg + 3 * std;
            }
            else
            {
                min = 0;
                max = 1;
            }

            // The window is split into 255 steps, and each value is clamped to 0–255. For example,
            // window 4 to 16 gives a step of about 0.047, and the value 10 maps to index 127.
            var stepsize = max != min ? (max - min) / 255 : 1;
            Parallel.For(0, length, (i) =>
            {
                var byt = (int)Math.Min(255, Math.Max(0, (val[i] - min) / stepsize));
                // The colour is packed with alpha 255, rainbow column 2 in bits 16–23, column 1 in
                // bits 8–15 and column 0 in the low byte.
                vertexColors[i]
                    = 255 << 24
                    | UserParams.rainbow[byt, 2] << 16
                    | UserParams.rainbow[byt, 1] << 8
                    | UserParams.rainbow[byt, 0];
            });

            // The whole array is uploaded, replacing the buffer's previous contents.
            GL.BindBuffer(BufferTarget.ArrayBuffer, vertexColorBuffer);
            GL.BufferData<int>(BufferTarget.ArrayBuffer, (IntPtr)(sizeof(int) * length), vertexColors, BufferUsageHint.DynamicDraw);
        }
        #endregion
    }
}
