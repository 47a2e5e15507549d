/*
 * Bins map tiles into a regular grid of fixed-size charts and adds those charts to the project as
 * a numbered chart series. makeCharts keys each occupied chart cell by its row and column relative
 * to a tile origin. createChartSeries then sorts the charts top row first and left to right before
 * naming them. execute chains the two with a fixed 16 x 9 tiles per chart.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM;
using SelroNor;

// Various functions related to determining sizes of 
// charts
namespace NaviModel
{
    internal class CreateChartGrid
    {
        /// <summary>
        /// Uses every "count.map" tile at level 32, with the lowest tile indices as the origin; an
        /// empty map adds nothing.
        /// </summary>
        public static void execute(NaviModelBaseDB db, string name)
        {
            var tiles = db.getAllMaps(db.getFileID("count.map", true), 32);
            var csize = (int)db.mapSize_cm(32);
            if (tiles.Count == 0) return;
            var txmin = tiles.Min(k => k[0]);
            var tymin = tiles.Min(k => k[1]);

            var list = makeCharts(tiles, csize, 16, 9, txmin, tymin);
            createChartSeries(list, name, db.cellSize);
        }

        /// <summary>
        /// Sorts the caller's list in place, so the numbering follows sortTopLeft: charts become
        /// name_1, name_2 and so on.
        /// </summary>
        public static void createChartSeries(List<chart> v, string name, int cellsize_cm)
        {
            // Initial sort, top first
            v.Sort(sortTopLeft);
            var cs = new ChartSeries();
            for (int i = 0; i < v.Count; i++)
            {
                var C = v[i];
                var n = new Chart(C.cx, C.cy, C.w, C.h, 0, name + "_" + (i + 1));
                // Must set before switching reference system
                n.m_nCellSize_cm = cellsize_cm;
                cs.AddChild(n);
            }
            cs.addToProject();
        }

        /// <summary>
        /// Rows compare in reverse and columns forward, so a chart in row 1 comes before one in row
        /// 0, and within a row column 0 comes before column 1.
        /// </summary>
        private static int sortTopLeft(chart x, chart y)
        {
            int v = y.row.CompareTo(x.row);
            if (v != 0) return v;
            return x.col.CompareTo(y.col);
        }

        /// <summary>
        /// Each tile maps to a chart column and row by integer division of its offset from the
        /// origin; with 16 x 9 tiles per chart, tile (20, 10) relative to origin (0, 0) falls in
        /// column 1, row 1. The row goes into the high 32 bits and the column into the low 32 bits
        /// of one key, so the sorted keys order charts by row, then column. Offsets must be
        /// non-negative for the column to fit the low half.
        /// </summary>
        public static List<chart> makeCharts(List<int[]> tiles, int tilesize_cm, int tilesperchartx, int tilespercharty, int txmin, int tymin)
        {
            var done = new List<long>();
            for (int j = 0; j < tiles.Count; j++)
            {
                var a = tiles[j];
                long cx = (a[0] - txmin) / tilesperchartx;
                long key = ((long)((a[1] - tymin) / tilespercharty) << 32) + cx;
                // The list is sorted again after each insert so BinarySearch keeps working; only
                // occupied chart cells get a key.
                if (done.BinarySearch(key) < 0)
                {
                    done.Add(key);
                    done.Sort();
                }
            }

            var width = tilesperchartx * tilesize_cm;
            var height = tilespercharty * tilesize_cm;
            var chartlist = new List<chart>();
            foreach (var v in done)
            {
                // For column 1, row 1 the corner x0 lies 16 tiles and y0 lies 9 tiles from the
                // origin, in cm, and the centre lies half a chart width and height beyond that
                // corner.
                var ccx = (int)(v & 0xffffffff);
                var ccy = (int)(v >> 32);
                var x0 = (txmin + ccx * tilesperchartx) * tilesize_cm;
                var y0 = (tymin + ccy * tilespercharty) * tilesize_cm;
                double cx = x0 + width / 2;
                double cy = y0 + height / 2;
                var C = new chart(cx, cy, width, height, ccx, ccy);
                chartlist.Add(C);
            }
            return chartlist;
        }

        /// <summary>
        /// A chart rectangle in cm, given by centre and size, with its edges derived from them; col
        /// and row are grid indices relative to the origin passed to makeCharts.
        /// </summary>
        public class chart
        {
            public double cx, cy, w, h;
            public double x0 => cx - w * 0.5;
            public double x1 => cx + w * 0.5;
            public double y0 => cy - h * 0.5;
            public double y1 => cy + h * 0.5;
            public int col, row;

            public chart(double cx, double cy, double w, double h, int col, int row)
            {
                this.cx = cx;
                this.cy = cy;
                this.w = w;
                this.h = h;
                this.col = col;
                this.row = row;
            }
        }
    }
}
