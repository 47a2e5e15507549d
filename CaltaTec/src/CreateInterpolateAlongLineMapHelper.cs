/*
 * Smooths a source map along a curved line rather than on the grid. For each cell, processMap
 * finds the nearest along-position on the line's CurvedAxis. It maps every kernel offset into the
 * line's frame, with Y along the line and X across it, and converts the result back to a map cell.
 * It writes the kernel-weighted mean of the cells that hold data. A cell is left unwritten when
 * ap.frac is outside 0 to 1 or no kernel entry finds data.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    public class CreateInterpolateAlongLineMapHelper : CreateMapHelper
    {
        string s_source, s_target;
        readonly NaviModelBaseDB m_Db;
        readonly CurvedAxis m_CurvedAxis;

        private double Cellsize_m;
        private double[] factor;
        int[] X, Y;

        public CreateInterpolateAlongLineMapHelper(string source, string target, int kernelWidth,
            int kernelHeight, List<EVector3D> line, NaviModelBaseDB db) : base(kernelWidth)
        {
            s_source = source;
            s_target = target;
            m_Db = db;
            m_CurvedAxis = new CurvedAxis(line);
            Cellsize_m = db.cellSize * 0.01;

            Geometry.CreateSmoothKernel(kernelWidth, kernelHeight, out factor, out X, out Y);
        }

        protected override void processMap(processData pd)
        {
            int x, y, i;
            int size = this.reader.mapSize;
            long t_xs, t_ys;
            m_Db.tile2en(pd.mapID[0], pd.mapID[1], pd.mapID[2], out t_xs, out t_ys);

            for (y = 0; y < size; y++)
            {
                for (x = 0; x < size; x++)
                {
                    double total = 0, count = 0;
                    EVector3D o = new EVector3D(t_xs + x * Cellsize_m * 100, t_ys + y * Cellsize_m * 100, 0) * 0.01;
                    CurvedAxis.AlongPoint ap = m_CurvedAxis.findNearestAlong(o, true);
                    for (i = 0; i < factor.Length; i++)
                    {
                        double dy = Y[i] * Cellsize_m;
                        double dx = X[i] * Cellsize_m;

                        // rp works out to the axis point at s + dy, offset dx, plus o's own offset
                        // from its nearest along point, so the kernel follows the curve.
                        double s = ap.s + dy;
                        EVector3D alongPoint = m_CurvedAxis.stz2xyz(s, dx, 0); //For each 'along point', make a 'map point', using the curved axis
                        EVector3D val = ap.alongPoint - alongPoint;

                        // This test does not depend on i, so it skips every kernel entry of the
                        // cell at once.
                        if (ap.frac > 1 || ap.frac < 0)
                            continue;

                        //For each map point, we must figure out where on the map it is.
                        EVector3D rp = (o - val);
                        // Rounding picks the nearest cell, e.g. rp.x 1001.3 with Cellsize_m 0.5
                        // gives 2002.6 and index 2003.
                        int _xs = (int) Math.Round(rp.x / Cellsize_m);
                        int _ys = (int) Math.Round(rp.y / Cellsize_m); 

                        int inn = this.reader.getPixel(_xs, _ys, pd.readerThreadData);
                        if (inn == int.MinValue) continue;

                        total += (factor[i]) * inn;
                        count += factor[i];
                    }

                    if (count != 0)
                    {
                        total /= count;
                        // The cast truncates toward zero, e.g. 123.9 becomes 123.
                        int t = (int)total;

                        this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, t, pd.writerThreadData);
                    }
                }
            }
        }

        public override void getSourceAndTargetMapID(ref string sourceMapName, ref string targetMapName)
        {
            sourceMapName = s_source;
            targetMapName = s_target;
        }

        /// <summary>
        /// Reports the target name passed to the constructor.
        /// </summary>
        public override string getTargetMapMode()
        {
            var sourceMap = string.Empty;
            var targetMap = string.Empty;

            getSourceAndTargetMapID(ref sourceMap, ref targetMap);
            return targetMap;
        }

        public override string getSurfaceInfo()
        {
            return string.Empty;
        }
    }
}
