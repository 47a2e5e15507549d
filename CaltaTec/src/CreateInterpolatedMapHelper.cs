/*
 * Fills empty cells with an inverse-squared-distance weighted mean of nearby data. processMap
 * copies every cell that holds data. When boundaryPolygon is set, it skips empty cells outside it.
 * For the remaining empty cells it scans rows yy from 0 up to +cells, then from 0 down to -cells,
 * looking right and then left for the first cell with data inside the circle whose half-widths
 * maxXatY holds. Each hit narrows the column range for later rows, so farther hits are cut off.
 */
using System;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    /// <summary>
    /// This class interpolates holes in maps parsing all four directions.
    /// </summary>
    public class CreateInterpolatedMapHelper : CreateMapHelper
    {
        public string targetMode;
        public string sourceMode;

        /// <summary>
        /// Half-width of the circular search per row offset, floor(sqrt(cells² - y²)). Example:
        /// cells 5 gives 5, 4, 4, 4, 3, 0 for y 0 to 5.
        /// </summary>
        private int[] maxXatY;
        public EPolygon2D boundaryPolygon;
        public int cellSize_cm;
        public double tileSize_m;

        /// <summary>
        /// Constructor defining the kernel size.
        /// </summary>
        public CreateInterpolatedMapHelper(int cells, string targetMode, string sourceMode, EPolygon2D boundaryPolygon,
            int cellSize_cm, double tileSize_m) : base(cells)
        {
            this.targetMode = targetMode;
            this.sourceMode = sourceMode;

            maxXatY = new int[cells + 1];
            this.boundaryPolygon = boundaryPolygon;

            for (int y = 0; y <= cells; y++)
            {
                maxXatY[y] = (int) Math.Sqrt(cells * cells - y * y);
            }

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
                    int value = this.reader.getPixel(pd.mapID[0], pd.mapID[1], x, y, pd.readerThreadData);
                    if (value != int.MinValue)
                    {
                        this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, value, pd.writerThreadData);
                        continue;
                    }

                    if (this.boundaryPolygon != null)
                    {
                        // getWorldPos_m turns tile index and cell into world metres for the
                        // polygon test; an empty cell outside the polygon is not written.
                        double xPos = getWorldPos_m(pd.mapID[0], x, cellSize_cm, tileSize_m);
                        double yPos = getWorldPos_m(pd.mapID[1], y, cellSize_cm, tileSize_m);
                        if (!this.boundaryPolygon.Contains(xPos, yPos))
                            continue;
                    }

                    double totz = 0, totkernel = 0;
                    int ccount = 0;

                    int xb	 	= 0;

                    int maxX	= cells;
                    int minX	= -cells;

                    int dir		= 1;

                    for (int yy = 0; ; )
                    {
                        // i is the circle half-width for this row. maxX only shrinks, so the
                        // right-hand search never goes past an earlier hit.
                        i = maxXatY[yy >= 0 ? yy : -yy];
                        if (i < maxX) maxX = i;

                        int pos = int.MinValue;
                        for (xb = 0; xb <= maxX; xb++)
                        {
                            pos = this.reader.getPixel(pd.mapID[0], pd.mapID[1], x + xb, y + yy, pd.readerThreadData);
                            if (pos != int.MinValue) break;
                        }

                        if (pos != int.MinValue)
                        {
                            // On the downward pass (dir -1) row 0 is searched again, so its hit is
                            // not counted a second time.
                            if (dir != -1 || yy != 0)
                            {
                                // The weight is one over the squared distance, e.g. xb 3 and yy 4
                                // give 25 and 0.04. A zero distance cannot occur, because the
                                // centre cell is empty.
                                double distance = xb * xb + yy * yy;
                                double current = pos;
                                totz += current / distance;
                                totkernel += 1.0 / distance;
                                ccount++;
                            }
                        }

                        if (xb <= maxX)
                            maxX = xb; //neue Obergrenze für rechts liegende Punkte

                        pos = int.MinValue;

                        // The left side is searched only when the right-hand hit is not in column
                        // x itself.
                        if (xb > 0)
                        {
                            if (-i > minX) minX = -i;

                            for (xb = -1; xb >= minX; xb--)
                            {
                                pos = this.reader.getPixel(pd.mapID[0], pd.mapID[1], x + xb, y + yy, pd.readerThreadData);
                                if (pos != int.MinValue) break;
                            }

                            if (pos != int.MinValue)
                            {
                                if (dir != -1 || yy != 0)
                                {
                                    double distance = xb * xb + yy * yy;
                                    double current = pos;
                                    totz += current / distance;
                                    totkernel += 1.0 / distance;
                                    ccount++;
                                }
                            }

                            if (xb >= minX)
                                minX = xb; //neue Untergrenze für links liegende Punkte
                        }

                        // Only a right-hand hit at xb 0 leaves xb at 0. The jump to near the int
                        // limit makes the next step pass ±cells, which ends the upward pass or the
                        // whole scan.
                        if (xb == 0)
                        { //an x Achse
                            yy = dir > 0 ? int.MaxValue - 10 : int.MinValue + 10; //schaltet den unteren Teil aus
                        }

                        // Row order: 0, 1 … cells, then 0 again with bounds reset, then -1 …
                        // -cells.
                        if (yy == 0)
                            yy += dir;
                        else if (yy > 0)
                        {
                            yy++;
                            if (yy > cells)
                            {
                                maxX = cells;
                                minX = -cells;
                                yy = 0;
                                dir = -1;
                            }
                        }
                        else
                        { //negative
                            yy--;
                            if (yy < -cells)
                                break;
                        }
                    }

                    // Example: 100 at squared distance 1 and 200 at 4 give (100 + 50) / (1 + 0.25)
                    // = 120; the cast truncates.
                    if (ccount > 0)
                    {
                        totz /= totkernel;
                        this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, (int) totz, pd.writerThreadData);
                    }
                }
            }
        }

        public override void getSourceAndTargetMapID(ref string sourceMapName, ref string targetMapName)
        {
            sourceMapName = this.sourceMode;
            targetMapName = this.targetMode;
        }

        /// <summary>
        /// Reports the target mode through getSourceAndTargetMapID.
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
