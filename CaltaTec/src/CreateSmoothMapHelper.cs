/*
 * Smooths a map with a kernel from Geometry.CreateSmoothKernel. Each output cell is the weighted
 * mean of the source cells under the kernel that hold data, including cells that already had
 * values. When boundaryPolygon is set, cells outside it are copied unchanged, empty ones included.
 * A cell with no data under the whole kernel is not written.
 */
using System;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    public class CreateSmoothMapHelper : CreateMapHelper
    {
        private int[] X, Y;
        private double[] factor;
        private string source, target;
        public EPolygon2D boundaryPolygon;
        public int cellSize_cm;
        public double tileSize_m;

        /// <summary>
        /// This constructor leaves boundaryPolygon null, so every cell is smoothed.
        /// </summary>
        public CreateSmoothMapHelper(int cells, string target, string source) : base(cells)
        {
            Geometry.CreateSmoothKernel(cells, cells, out factor, out X, out Y);
            this.source = source;
            this.target = target;
        }

        /// <summary>
        /// cellSize_cm and tileSize_m serve only getWorldPos_m in the polygon test.
        /// </summary>
        public CreateSmoothMapHelper(int cells, string target, string source, EPolygon2D boundaryPolygon,
            int cellSize_cm, double tileSize_m) : this(cells, target, source)
        {
            this.boundaryPolygon = boundaryPolygon;
            this.cellSize_cm = cellSize_cm;
            this.tileSize_m = tileSize_m;
        }

        protected override void processMap(processData pd)
        {
            int x, y, i;
            int size = this.reader.mapSize;
            for (y = 0; y < size; y++)
            {
                for (x = 0; x < size; x++)
                {
                    if (this.boundaryPolygon != null)
                    {
                        double xPos = getWorldPos_m(pd.mapID[0], x, cellSize_cm, tileSize_m);
                        double yPos = getWorldPos_m(pd.mapID[1], y, cellSize_cm, tileSize_m);
                        if (!this.boundaryPolygon.Contains(xPos, yPos))
                        {
                            int currentValue = this.reader.getPixel(pd.mapID[0], pd.mapID[1], x, y, pd.readerThreadData);
                            this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, currentValue, pd.writerThreadData);
                            continue;
                        }
                    }

                    // Empty cells drop their weight rather than counting as zero. Example: weights
                    // 2 and 1 on values 100 and 130, with a third cell empty, give (200 + 130) / 3
                    // = 110.
                    double total = 0, count = 0;
                    for (i = 0; i < factor.Length; i++)
                    {
                        int inn = this.reader.getPixel(pd.mapID[0], pd.mapID[1], x + X[i], y + Y[i], pd.readerThreadData);
                        if (inn == int.MinValue) continue;

                        total += (factor[i]) * inn;
                        count += factor[i];
                    }

                    if (count != 0)
                    {
                        total /= count;
                        // The cast truncates, e.g. 110.7 becomes 110.
                        int t = (int)total;

                        this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, t, pd.writerThreadData);
                    }
                }
            }
        }

        public override void getSourceAndTargetMapID(ref string sourceMapName, ref string targetMapName)
        {
            sourceMapName = source;
            targetMapName = target;
        }

        /// <summary>
        /// Reports the target name through getSourceAndTargetMapID.
        /// </summary>
        public override string getTargetMapMode()
        {
            var sourceMap = string.Empty;
            var targetMap = string.Empty;

            getSourceAndTargetMapID(ref sourceMap, ref targetMap);
            return targetMap;
        }
    }
}
