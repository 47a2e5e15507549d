/*
 * Builds a coarse terrain grid from 3D points by averaging the integer z of the points in each
 * square cell, then answers height lookups and compares two grids cell by cell. The constructor
 * picks the cell size and calls init, which rebuilds the grid fields; getValue and calcDifference
 * only read that state. Empty cells and out-of-range lookups both yield int.MinValue, so callers
 * must test for it before using a value.
 */
using NaviModel.MBE;
using NaviModel.ProjectTree;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.MBE
{
    public class FastDTM
    {
        /// <summary>
        /// Cell index of the lowest x and y cells; a point's grid column is its truncated x /
        /// cellSize minus xOff.
        /// </summary>
        int xOff;
        int yOff;
        /// <summary>
        /// Grid width and height in cells; averageMap is row-major with dx columns, so cell (ix,
        /// iy) lives at ix + iy * dx.
        /// </summary>
        int dx;
        int dy;
        /// <summary>
        /// Mean z per cell, truncated to int, or int.MinValue for a cell with no points; null when
        /// the grid would exceed ten million cells.
        /// </summary>
        int[] averageMap;
        public int cellSize;
        /// <summary>
        /// Points per occupied cell, averaged over occupied cells only, which the constructor uses
        /// to choose cellSize.
        /// </summary>
        int avrBeamsPrCell;
        CaltaTec.GLPlayList pl = new CaltaTec.GLPlayList();
        public FastDTM(EVector3D[] points, int nPoints, int fixedCellSize)
        {
            // A cell size of one or more is used as given; zero or below asks for an automatic
            // search starting at 100.
            if(fixedCellSize >=1)
            {
                cellSize = fixedCellSize;
                init(points, nPoints, cellSize);
            }
            else
            {
                cellSize = 100;
                int nTries = 0;
                // Search from coarse to fine, halving the cell size until occupied cells hold 15
                // points or fewer on average: if 100 gives 40 points per cell it halves to 50, and
                // if 50 gives 12 the loop stops with the grid already built at 50.
                while(true)
                {
                    nTries++;
                    init(points, nPoints, cellSize);
                    // Once the try count passes 20 the search stops and keeps whatever the last
                    // init produced, which may be a null map.
                    if (nTries > 20)
                        return;
                    // A null map means too many cells, so the size doubles until the grid fits,
                    // and that grid is kept.
                    if (averageMap == null)
                    {
                        while (averageMap == null)
                        {
                            cellSize *= 2;
                            nTries++;
                            init(points, nPoints, cellSize);
                            if (nTries > 20)
                                return;
                        }
                        break;
                    }
                    if (avrBeamsPrCell <= 15 || cellSize <= 1)
                        break;
                    cellSize >>= 1; // divide by two 
                }
            }
        }

        private void init(EVector3D[] points, int nPoints, int startCellSize)
        {
            // With no points the grid is a single zero-valued cell of zero width, and the other
            // fields are reset.
            if(nPoints == 0)
            {
                averageMap = new int[1];
                dx = 0;
                dy = 0;
                xOff = 0;
                yOff = 0;
                avrBeamsPrCell = 0;
                return;
            }
            int[] nBeamsPrCell;
            int xmin = int.MaxValue;
            int xmax = int.MinValue;
            int ymin = int.MaxValue;
            int ymax = int.MinValue;
            // Bounds are taken in cell units; the int cast truncates toward zero, so points
            // between -cellSize and cellSize all share index 0.
            for (int i = 0; i < nPoints; i++)
            {
                    if ((int)(points[i].x / startCellSize ) < xmin)
                        xmin = (int)(points[i].x / startCellSize);

                    if ((int)(points[i].x / startCellSize) > xmax)
                        xmax = (int)(points[i].x / startCellSize);

                    if ((int)(points[i].y / startCellSize) < ymin)
                        ymin = (int)(points[i].y / startCellSize);

                    if ((int)(points[i].y / startCellSize) > ymax)
                        ymax = (int)(points[i].y / startCellSize);
            }
            // The product is taken in long before the ten-million limit check; x cells 3..7 and y
            // cells 0..1 give 5 * 2 = 10 cells.
            long nCells = (long)(xmax - xmin + 1) * (ymax - ymin + 1);
            avrBeamsPrCell = 0;
            int nNonZeroCells;
            if (nCells > 10000000)
            {
                averageMap = null;
                nBeamsPrCell = null;
                return;
            }
            else
            {
                nBeamsPrCell = new int[nCells];
                averageMap = new int[nCells];
            }

            // Offsets and sizes are stored only once the grid is known to fit, so a rejected size
            // leaves the earlier dx, dy, xOff and yOff in place.
            xOff = xmin;
            yOff = ymin;
            dx = xmax - xmin + 1;
            dy = ymax - ymin + 1;
            for (int ipoint = 0; ipoint < nPoints; ipoint++)
            {
                int xIndex = (int)(points[ipoint].x / startCellSize) - xOff;
                int yIndex = (int)(points[ipoint].y / startCellSize) - yOff;
                nBeamsPrCell[xIndex + yIndex * dx]++;
                // z is truncated to int before summing; the sum becomes the mean in the next loop.
                averageMap[xIndex + yIndex * dx] += (int)points[ipoint].z;
            }

            nNonZeroCells = 0;
            // Each point lands in some cell, so at least one cell is occupied and the final
            // division is by a non-zero count.
            for (int icell = 0; icell < nCells; icell++)
            {
                if (nBeamsPrCell[icell] == 0)
                    averageMap[icell] = int.MinValue; // NULL
                else
                {
                    nNonZeroCells++;
                    avrBeamsPrCell += nBeamsPrCell[icell];
                    // Integer division, so three points summing to 32 store 10.
                    averageMap[icell] /= nBeamsPrCell[icell];
                }
            }
            avrBeamsPrCell /= nNonZeroCells;
        }

        /// <summary>
        /// Maps a world position to its cell with the same truncation as init and returns the
        /// stored mean, or int.MinValue when there is no map or the cell falls outside the grid;
        /// the row is bounded only through the address checks.
        /// </summary>
        public int getValue( double x, double y)
        {
            int[] map = averageMap;
            if (map == null)
                return int.MinValue; ;
            int nCellCoord = (int)(x / cellSize) - xOff;
            int eCellCoord = (int)(y / cellSize) - yOff;
            // The x index is checked against the row width so it cannot wrap into a neighbouring
            // row.
            if (nCellCoord < 0 || (dx > 0 && nCellCoord >= dx))
                return int.MinValue;
            int addr = nCellCoord + eCellCoord * dx;
            if (addr < 0)
                return int.MinValue;
            if (addr >= map.Length)
                return int.MinValue;

            return map[addr];
        }

        /// <summary>
        /// Cells are matched by index in cell units with exclusive upper bounds, so they cover the
        /// same ground only when both grids share cellSize. Each difference, other minus this, is
        /// scaled by boundingArea over the number of overlapping cells: 200 over a 4 by 5 overlap
        /// gives a factor of 10, so a height difference of 3 adds 30. Cells empty in either grid
        /// are skipped, and no overlap returns a freshly constructed statistics object.
        /// </summary>
        internal EStatistics calcDifference(FastDTM otherDTM, double boundingArea)
        {
            int x0 = Math.Max(xOff, otherDTM.xOff);
            int x1 = Math.Min(xOff + dx, otherDTM.xOff + otherDTM.dx);
            int y0 = Math.Max(yOff, otherDTM.yOff);
            int y1 = Math.Min(yOff + dy, otherDTM.yOff + otherDTM.dy);
            if(x0>=x1 || y0>=y1)
                return new EStatistics(true);

            double usedArea = (x1 - x0) * (y1 - y0);
            double areaNormalization = boundingArea / usedArea;
            EStatistics retVal = new EStatistics(true);
            for (int y = y0; y < y1; y++)
            {
                // Both indices start at column x0 of row y in their own grid and advance together
                // along the row.
                int iIndex = x0 - xOff +( y - yOff ) * dx;
                int iOtherIndex = x0 - otherDTM.xOff + (y - otherDTM.yOff) * otherDTM.dx;
                for (int x = x0; x < x1; x++)
                {
                    int value = averageMap[iIndex++];
                    int otherValue = otherDTM.averageMap[iOtherIndex++];
                    if (value != int.MinValue && otherValue != int.MinValue)
                        retVal.AddValue((otherValue - value) * areaNormalization);
                }
            }

            return retVal;
        }
    }
}
