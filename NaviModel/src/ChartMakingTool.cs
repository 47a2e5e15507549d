/*
 * Lays a grid of equal-sized rectangular charts over the survey's depth tiles, draws their
 * outlines in the 3D view and, on OK, turns them into a chart series. The shape and size settings
 * give the number of tiles per chart through getRes. The offset sliders move the grid origin left
 * and down from the lowest tile indices before makeCharts bins the tiles. DrawGL rebuilds the grid
 * on every draw and stores the chart count and pixel size that ExposeGui shows as labels, so the
 * labels reflect the last draw.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM;
using SelroNor;
using static SelroNor.AutoControl;
using CaltaTec;
using static NaviModel.CreateChartGrid;

namespace NaviModel
{
    internal class ChartMakingTool : FloatingTool
    {
        /// <summary>
        /// Index from the Shape radio: 0 means 16:9, any other value means square.
        /// </summary>
        int shape;
        /// <summary>
        /// Slider value in 0..1 that getRes turns into tiles per chart.
        /// </summary>
        double size_frac;
        private NaviModelBaseDB db;
        private List<int[]> tiles;
        private int tilesize_cm;
        /// <summary>
        /// Offset sliders in 0..1; makecharts scales each one by one less than the tiles per chart
        /// along its axis.
        /// </summary>
        private double dx;
        private double dy;
        /// <summary>
        /// Written only by DrawGL and read by the ExposeGui labels.
        /// </summary>
        private int numcharts;
        private string resolution;
        private string name;

        public ChartMakingTool(NaviModelBaseDB db, string name)
        {
            this.db = db;
            // Only tiles of "depth.map" at lookup level 32 are used; every later Min over tiles
            // is skipped when this list is empty.
            tiles = db.getMapsByLookup(db.getFileID("depth.map", true), 32);
            tilesize_cm = (int)db.mapSize_cm(32);
            this.name = name;
        }

        public static void s_onChartMakingTool()
        {
            var dbSurvey = GlobalSingleton.DataModel.getDbSurvey("Chart Making Tool");
            var db = dbSurvey?.tree?.db;
            if (db == null) return;

            new ChartMakingTool(db, dbSurvey.GetLabel()).Show("Make Charts");
        }

        public override void DrawGL(GLParameters glp)
        {
            var a = makecharts();
            numcharts = a.Count;

            getRes(out int xx, out int yy);

            var pxx = xx * 64;
            var pyy = yy * 64;
            // Each tile counts as 64 px, so the smallest 16:9 setting of 16 x 9 tiles reads "1024
            // x 576 px".
            resolution = pxx + " x " + pyy + " px";

            // Vertices are placed relative to the camera target at depth zero, so the outlines lie
            // in one flat plane.
            var center = glp.Camera.TargetENZ_cm;
            foreach (var _ in a)
            {
                eGl.BeginLineLoop();
                eGl.glVertex(_.x0 - center.x, _.y0 - center.y, 0 - center.z);
                eGl.glVertex(_.x1 - center.x, _.y0 - center.y, 0 - center.z);
                eGl.glVertex(_.x1 - center.x, _.y1 - center.y, 0 - center.z);
                eGl.glVertex(_.x0 - center.x, _.y1 - center.y, 0 - center.z);
                eGl.End();
            }
        }

        /// <summary>
        /// For 16:9, size_frac*3 is rounded to 0..3 and used as a shift, giving 16x9, 32x18, 64x36
        /// or 128x72 tiles. For square, (size_frac*10) is squared and clamped to at least 1, so 0
        /// gives 1x1, 0.5 gives 25x25 and 1 gives 100x100. The initial 10 x 10 is always
        /// overwritten.
        /// </summary>
        private void getRes(out int xx, out int yy)
        {
            xx = 10;
            yy = 10;
            if (shape == 0)
            {
                var a = (int)System.Math.Round(size_frac * 3);
                xx = 16 << a;
                yy = 9 << a;
            }
            else
            {
                var a = System.Math.Pow(size_frac * 10, 2);
                xx = (int)System.Math.Max(1, a);
                yy = (int)System.Math.Max(1, a);
            }
        }

        /// <summary>
        /// The origin moves back by a whole number of tiles. With 16 tiles across and dx 0.5,
        /// (int)(0.5*15) = 7, so chart columns start 7 tiles left of the lowest tile index; dx 1
        /// shifts by the full 15.
        /// </summary>
        private List<chart> makecharts()
        {
            getRes(out int xx, out int yy);
            if (tiles.Count == 0) return new List<chart>();
            var a = tiles.Min(k => k[0]);
            var b = tiles.Min(k => k[1]);
            a -= (int)(dx * (xx - 1));
            b -= (int)(dy * (yy - 1));
            return makeCharts(tiles, tilesize_cm, xx, yy, a, b);
        }

        public override void ExposeGui(Handler v)
        {
            v.Radio("Shape", ref shape, new[] { "16:9", "Square" });
            v.KRow("DD", null).slider(ref size_frac, 0, 1);
            v.Slider("Offset X", ref dx, 0, 1, false, true, "", 5);
            v.Slider("Offset Y", ref dy, 0, 1, false, true, "", 5);
            v.Button("Optimal", onOptimal);
            v.Label("DD", numcharts + " charts");
            v.Label("EE", resolution);
            v.Button("OK", onOK);
            // varsChanged redraws all views, so DrawGL rebuilds the outlines and refreshes the
            // count and resolution labels.
            if (v.varsChanged()) GlobalSingleton.updateAllViews();
        }

        private void onOK()
        {
            var list = makecharts();
            // Charts are named after the survey label given to the constructor and use the
            // database cell size.
            createChartSeries(list, name, db.cellSize);
        }

        /// <summary>
        /// Tries every origin shift from 0 to xx-1 tiles across and 0 to yy-1 tiles up, calling
        /// makeCharts xx*yy times. It keeps the first shift with the fewest charts, because a tie
        /// does not replace it. The winning shift is written back as a slider fraction, for example
        /// a shift of 7 with 16 columns gives dx = 7/15; an axis of one tile gets 0.
        /// </summary>
        private void onOptimal()
        {
            getRes(out int xx, out int yy);
            if (tiles.Count == 0) return;
            var _x = tiles.Min(k => k[0]);
            var _y = tiles.Min(k => k[1]);
            int x = -1;
            int y = -1;
            int min = int.MaxValue;
            for (int j = 0; j < yy; j++)
            {
                for (int i = 0; i < xx; i++)
                {
                    var a = makeCharts(tiles, tilesize_cm, xx, yy, _x - i, _y - j);
                    if (a.Count < min)
                    {
                        min = a.Count;
                        x = i;
                        y = j;
                    }
                }
            }
            dx = xx > 1 ? x / (double)(xx - 1) : 0;
            dy = yy > 1 ? y / (double)(yy - 1) : 0;
        }

        public override ENMSelectable getOwner()
        {
            return GlobalSingleton.DataModel;
        }

        public override void onTimer()
        {
        }
    }
}
