/*
 * Interactive tool that previews coverage gaps around the camera target and, on OK, starts a full
 * gap search over the survey's point database. A timer hashes the radii and target position and,
 * when they change, runs update on a background task. That task collects accepted points within
 * the area radius, unions circles around them and publishes the result in rr. DrawGL queues hh,
 * which renders the circles, hole outlines, point centres and a cursor circle from the latest rr.
 * The running flag keeps at most one update in flight.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NaviModel.FindGaps2
{
    class FindGapsCirclesTool : FloatingTool
    {
        double opacity = 0.15;
        double circle_radius_m = 1;
        double circle_radius_max = 5;
        double area_radius_m = 2;
        double area_radius_min_m = 10;
        double area_radius_max_m = 10;
        int points_per_circle = 32;
        NMReference<ENMSelectable> boundary = new NMReference<ENMSelectable>();
        /// <summary>
        /// Slider defaults scale with the survey cell size, treated as centimetres and converted to
        /// metres. A cell size of 50 gives a radius of 0.5 m (max 1.5), an area of 5 m, an area
        /// minimum of 2.5 and an area maximum of 15.
        /// </summary>
        public FindGapsCirclesTool(DBSurvey sur)
        {
            this.sur = sur;
            circle_radius_m = sur.GetCellsize() * 0.01;
            circle_radius_max = sur.GetCellsize() * 3*0.01;
            area_radius_m = sur.GetCellsize() * 10 * 0.01;
            area_radius_min_m = sur.GetCellsize() * 5 * 0.01;
            area_radius_max_m = sur.GetCellsize() * 30 * 0.01;
        }
        RR rr = null;
        public static string task = "Find gaps (circles)";
        class RR
        {
            /// <summary>
            /// Rings from the circle union: positive area marks covered outlines, and zero or
            /// negative area marks holes.
            /// </summary>
            internal List<List<EVector3D>> unionpoly;
            public List<EVector3D> circlecenters;
            public double cellsize_cm;
        }
        public static void s_onGapChecker()
        {
            start(GlobalSingleton.DataModel.getDbSurvey(task));
        }
        public static void start(DBSurvey sur)
        {
            if (sur == null)
                return;
            var a = new FindGapsCirclesTool(sur);
            a.ShowWithOKButton(task, a.onok);
            // Switches the view to 2D, north up, so the flat circle overlay is seen from above.
            var cam = GlobalSingleton.glp?.Camera;
            if (cam!=null)
            {
                cam.set2D(true);
                cam.NorthUp();
            }
        }

        public void onok()
        {
            onCalculateForDTM();
        }
        DBSurvey sur;
        public override void DrawGL(GLParameters glp)
        {
            glp.transparentDraw.Add(hh);
        }
        bool running = false;
        private void hh(GLParameters glp)
        {
            var a = rr;
            if (a is null)
                return;
            var circlecenters = a.circlecenters;
            var tcam = glp.Camera.TargetENZ_cm;
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            double maxz = 100000;
            for (int i = 0; i < circlecenters.Count; i++)
            {
                EVector3D p = circlecenters[i];
                if (p.z < maxz)
                    maxz = p.z;
            }
            // Everything is drawn just below the lowest centre z (capped at 100000). Each later
            // layer goes slightly lower so that the layers don't fight in depth.
            maxz -= 10;
            var areas = a.unionpoly.Select(k => Geometry.area(k)).ToArray();
            // Any negative-area ring means the union has a hole. The fill then turns red instead
            // of green.
            if (areas.Any(k => k < 0))
                eGl.glColor(1, 0, 0, opacity);
            else
                eGl.glColor(0, 1, 0, opacity);
            for (int i = 0; i < circlecenters.Count; i++)
            {
                EVector3D p = circlecenters[i];
                // Each circle is drawn 0.01 lower than the one before, so overlapping translucent
                // fans stack in a fixed order.
                maxz -= 0.01;
                eGl.BeginTriangleFan();
                eGl.glVertex(p.x - tcam.x, p.y - tcam.y, maxz - tcam.z);
                for (int j = 0; j <= points_per_circle; j++)
                {
                    EVector2D k = new EVector2D((360.0 * j) / points_per_circle);
                    k.scale(circle_radius_m*100);
                    double qx = p.x + k.x;
                    double qy = p.y + k.y;
                    eGl.glVertex(qx - tcam.x, qy - tcam.y, maxz - tcam.z);
                }
                eGl.End();
            }

            eGl.glColor((byte)255, (byte)255, (byte)255);
            eGl.LineWidth(2);
            for (int i = 0; i < a.unionpoly.Count; i++)
            {
                // Only rings whose area isn't positive (the holes) get a white outline.
                if (!(areas[i] > 0))
                {
                    var poly = a.unionpoly[i];
                    eGl.BeginLineLoop();
                    foreach (var p in poly)
                    {
                        double qx = p.X;
                        double qy = p.Y;
                        eGl.glVertex(qx - tcam.x, qy - tcam.y, maxz - tcam.z);
                    }
                    eGl.End();
                }
            }

            eGl.glColor((byte)0, (byte)0, (byte)255);
            eGl.PointSize(3);
            eGl.BeginPoints();
            for (int i = 0; i < circlecenters.Count; i++)
            {
                EVector3D p = circlecenters[i];
                eGl.glVertex(p.x - tcam.x, p.y - tcam.y, maxz - 1- tcam.z);
            }
            eGl.End();

            // The cursor circle with a small cross is drawn at the camera target. The translate
            // amounts to only a z offset because coordinates are relative to the target.
            eGl.PushMatrix();
            double circle_drawz = maxz - 2;
            eGl.glTranslate(new EVector3D(tcam.x, tcam.y, circle_drawz) - tcam);
            eGl.LineWidth(2);
            eGl.glColor((byte)255, (byte)255, (byte)255);
            glp.DrawCircle(circle_radius_m * 100);
            eGl.BeginLines();
            double q2 = circle_radius_m * 100 * 0.2;
            eGl.glVertex(-q2, -q2, 0);
            eGl.glVertex(q2, q2, 0);
            eGl.glVertex(q2, -q2, 0);
            eGl.glVertex(-q2, q2, 0);
            eGl.End();
            eGl.PopMatrix();
            eGl.PopAttributes();
        }
        public override void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            v.SliderWithXYUnit("Radius", ref circle_radius_m, 0.01, circle_radius_max, 1, true, 5);
            BoundarySelectContextButtonHelper.addBoundary2(v, "Boundary", boundary);
            v.Separator("fgb");
            v.SliderWithXYUnit("Area", ref area_radius_m, area_radius_min_m, area_radius_max_m, 1, true, 5);
            v.Slider("Opacity", ref opacity, 0, 1, false, true, "", 5, 2);

            // Any slider or boundary change triggers a redraw. Recalculation is left to onTimer's
            // hash check.
            if (v.varsChanged())
            {
                GlobalSingleton.updateAllViews();
            }
        }

        private void onCalculateForDTM()
        {
            var db = sur?.tree?.db;
            // The full search takes an integer radius in cm, so 0.456 m becomes 46.
            int radius = (int)Math.Round(circle_radius_m * 100);
            EPolygon2D boundary = this.boundary.Target?.getPolylineCollectionBoundary(0.01);
            FindGaps2.start(db, radius, 1, points_per_circle, boundary);
        }

        public override ENMSelectable getOwner()
        {
            return null;
        }

        public override void onTimer()
        {
            // Skips while a background update is still running. The hash then stays unrecorded
            // only if the dirty check keeps it, so changes made meanwhile are picked up on a later
            // tick.
            if (running)
                return;
            var p = GlobalSingleton.getTargetENZ_cm(null);
            if (p == null)
                return;
            var h = new Hash();
            h.add(circle_radius_m);
            h.add(area_radius_m);
            h.add(p.x);
            h.add(p.y);
            var dirty = DirtyCheck.begin(this, "tgtg").add(h.val);
            if (dirty.isDirty())
            {
                var db = sur?.tree?.db;
                if (db == null)
                    return;
                // Values are captured in cm before Task.Run so that the task does not read fields
                // the GUI may change.
                double circleradius_cm = circle_radius_m * 100;
                double area_radius_cm = area_radius_m * 100;
                running = true;
                Task.Run(() => update(p, db, circleradius_cm, area_radius_cm));
            }
        }

        private void update(EVector3D p, NaviModelBaseDB db, double circleradius_cm, double arearadius_cm)
        {
            try
            {
                // Squared distance avoids a square root in the filter. The box inflated by the
                // area radius narrows the database query first, then the filter trims it to a
                // horizontal disc.
                double r2 = arearadius_cm * arearadius_cm;

                EBoundingBox bb = new EBoundingBox();
                bb.Add(p);
                double bx = arearadius_cm;
                bb.Inflate(bx);

                List<EVector3D> pts = db.iteratePointsInBox(bb, true)
                    .Where(k => k.IsAccepted)
                    .Select(k => k.ToEVector3D_cm())
                    .Where(k => k.squaredHorizontalDistance(p) < r2)
                    .OrderBy(k => k.horizontalDistance(p)).ToList();

                var unionpoly = ClipperBridge.createUnionOfCircles(pts, circleradius_cm, points_per_circle);
                var result = new RR();
                result.circlecenters = pts;
                result.cellsize_cm = db.cellSize;
                result.unionpoly = unionpoly;
                // The result is published by a single reference assignment, so hh sees either the
                // old or the new RR and never a partial one.
                rr = result;
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError("E7655:" + e.Message);
            }
            // Cleared after both success and a logged failure, so the timer can start the next
            // update.
            running=false;
            GlobalSingleton.updateAllViews();
        }
    }
}
