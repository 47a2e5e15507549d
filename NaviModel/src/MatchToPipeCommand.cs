/*
 * Lets a user snap the vertices of polylines onto a pipe found in the points of a survey, with a
 * live preview before the batch run. showForm reads the lines, registers the command as a draw
 * listener and timer target, and opens the parameter form. While the form is open, onTick queues
 * prepareOverlay whenever the camera settles or a parameter changes, and DrawGL draws the search
 * box, detected pipe and profile points at the vertex nearest the camera target. Pressing OK
 * starts the thread, and wExecute runs pipeLock on every vertex of every line and rewrites the
 * lines.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.Filters;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;

namespace NaviModel
{
    public class MatchToPipeCommand : SimpleCommand, AutoForm.Host, DataModel.TimerTarget, DataModel.DrawListener
    {
        /// <summary>
        /// Survey that supplies surface heights for the preview and raw points for detection;
        /// distances passed to it are in centimetres.
        /// </summary>
        public DBSurvey sur;
        public PolylineCollectionParameters pcp;
        public double diameter_m = 1;
        public double searchWidth_m = 2;
        public double profileDepth_m = 0.1;

        /// <summary>
        /// When true, vertices with no detected pipe are dropped from the line; when false, they
        /// are kept unchanged.
        /// </summary>
        public bool removeNotFoundRecords = true;

        /// <summary>
        /// Set by wExecute so that onTick and DrawGL stop touching the shared preview state during
        /// the batch run.
        /// </summary>
        private bool running;
        private int inearest;
        private List<EVector3D> points;
        private List<EVector3D> normals;
        private ETouchTree tt;
        private EVector3D pipe;
        private List<EVector3D> profilePoints;
        /// <summary>
        /// Bumped on each preview refresh so DrawGL can tell that its cached point play list is out
        /// of date.
        /// </summary>
        private int pointsRev;

        public void ExposeGui(AutoControl.Handler v)
        {
            // Each field gets an error message when it is not positive, and null otherwise.
            v.DoubleWithXYUnit("Pipe Diameter", ref this.diameter_m, 1, diameter_m<=0?"Diameter must be > 0":null );
            v.DoubleWithXYUnit("Search Width", ref this.searchWidth_m, 1, searchWidth_m <= 0 ? "Search width must be > 0":null );
            v.DoubleWithZUnit("Search Depth", ref this.profileDepth_m, 1, profileDepth_m <= 0 ? "Search depth must be > 0":null, true );
        }
        public void showForm(GlobalSingleton.simpleDel mainThreadEndMethod)
        {
            this.points = this.pcp.getAllPoints();
            // Normals and the nearest-point search need at least one segment, so fewer than two
            // points ends the command before anything is registered.
            if (points == null || points.Count<2)
            {
                EMessageBox.ShowError("Need at least two points on the line", "Match to Pipe");
                return;
            }
            this.normals = Geometry.CalculateNormalList(points);
            this.tt = new ETouchTree(this.points,1.0);
            // The camera target is in centimetres while the points are in metres; FlyTo multiplies
            // by 100 for the same reason.
            this.inearest = this.tt.FindNearestPoint(GlobalSingleton.glp.Camera.TargetENZ_cm);
            EVector3D cam = this.points[this.inearest];
            GlobalSingleton.glp.Camera.FlyTo(cam*100, 50);
            GlobalSingleton.DataModel.applyTransparency(true);
            GlobalSingleton.DataModel.addDrawObject(this);
            GlobalSingleton.DataModel.addTimerTarget(this);

            this.openForm(mainThreadEndMethod);
            return;
        }

        

        private void openForm(GlobalSingleton.simpleDel mainThreadEndMethod)
        {
            // Open form to define some parameters
            AutoForm f = new AutoForm(this, "Match to Pipe in DTM")
            {
                onOkClick = delegate (AutoForm.Host e)
                {
                    // Runs the batch through the inherited startThread, with mainThreadEndMethod
                    // passed on to it.
                    this.startThread(mainThreadEndMethod);
                }
            };
            f.Show(GlobalSingleton.MF, true);
        }
        ~MatchToPipeCommand()
        {
        }
        public void onTick()
        {
            if (this.running) return;
            EVector3D tgt = GlobalSingleton.glp.Camera.TargetENZ_cm;
            this.animCheck.begin();
            this.animCheck.add(tgt.x);
            this.animCheck.add(tgt.y);
            this.animCheck.add(tgt.z);
            // While the camera target still differs from the previous tick, the view is treated as
            // moving and no detection is queued, so a refresh happens only once it stays still for
            // a tick.
            if (this.animCheck.isDirty()) return;
            this.inearest = this.tt.FindNearestPoint(tgt);
            this.dc.begin();
            this.dc.add(this.diameter_m);
            this.dc.add(this.searchWidth_m);
            this.dc.add(this.profileDepth_m);
            this.dc.add(this.inearest);
            
            // The detection is queued only when the nearest vertex or one of the three sizes has
            // changed since the last queued refresh.
            if (this.dc.isDirty())
            {
                GlobalSingleton.CmdManager.Add("", this.prepareOverlay);
            }

        }
        private void prepareOverlay(object a, progressCallback cb)
        {
            this.pipe = this.pipeLock(this.points[this.inearest], this.normals[this.inearest], out this.profilePoints);
            // pipeLock returns profile points in metres; they are scaled to centimetres here to
            // match the drawing coordinates.
            this.profilePoints = Geometry.scale(this.profilePoints, 100);
            GlobalSingleton.updateAllViews();
            // Incremented after the new points are stored, so the next draw rebuilds the play list
            // from them.
            pointsRev++;
        }
        public void DrawGL(GLParameters glp)
        {
            if (this.running) return;
            // We need to prepare the cross plane polygons, that need to be

            EVector3D p = this.points[this.inearest];
            EVector3D N = this.normals[this.inearest];
            
            // We prepare a plane of the current dimension.
            EVector2D Nxy = new EVector2D(N);
            EVector2D nTxty = Nxy.hat();
            EVector2D pxy = new EVector2D(p);
            var pl = new List<EVector2D>();
            // The box is searchWidth long along Nxy and profileDepth thick along its
            // perpendicular, centred on the vertex; with 2 and 0.1 the corners lie ±1 m and ±0.05
            // m from it.
            double d0 = searchWidth_m * 0.5;
            double d1 = profileDepth_m * 0.5;
            pl.Add(pxy + Nxy * -d0 + nTxty * -d1);
            pl.Add(pxy + Nxy * d0 + nTxty * -d1);
            pl.Add(pxy + Nxy * d0 + nTxty * d1);
            pl.Add(pxy + Nxy * -d0 + nTxty * d1);
            EVector3D ogl = glp.Camera.TargetENZ_cm;
            double z = 0;
            for (int i = 0; i < pl.Count; i++)
            {
                EVector2D v2 = pl[i];
                double x = v2.x* 100;
                double y = v2.y* 100;
                
                z += this.sur.GetFastZ(x, y) ;
            }
            // The box is drawn flat at the mean surface height of its four corners, sampled in
            // centimetres.
            z = z / pl.Count;
            eGl.BeginLineLoop();
            for (int i = 0; i < pl.Count; i++)
            {
                EVector2D v2 = pl[i];
                double x = v2.x * 100;
                double y = v2.y * 100;
                // Vertices are drawn relative to the camera target, which is the origin used by
                // every draw in this method.
                eGl.glVertex(x-ogl.x, y-ogl.y, z-ogl.z);
            }
            
            eGl.End();

            if (pipe!=null)
            {
                eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
                eGl.glColor(255, 255, 255);
                eGl.PushMatrix();
                eGl.glTranslate(this.pipe * 100-ogl);
                EVector3D up = new EVector3D(0, 0, -1);
                int n = 30;
                eGl.BeginLineLoop();
                for (int i = 0; i<n; i++)
                {
                    // The circle is traced in the vertical plane spanned by the normal and the
                    // vertical axis, with a radius of half the diameter in centimetres.
                    double cx = this.diameter_m * 100* Math.Cos(i*Math.PI*2/n) * 0.5;
                    double cy = this.diameter_m * 100 * Math.Sin(i * Math.PI * 2 / n) * 0.5;
                    var vv = N * cx + up * cy;
                    // pipeLock lowers its result by one radius, so adding the radius back centres
                    // the circle on the point the detector returned.
                    vv.z += this.diameter_m * 100 * 0.5;
                    eGl.glVertex(vv);
                }
                eGl.End();
                eGl.PopMatrix();
                eGl.PopAttributes();
            }
            if (profilePoints!=null)
            {
                pointsDirty.begin();
                pointsDirty.add(pointsRev);
                // The cached play list is cleared only when pointsRev has moved, so an unchanged
                // profile is not rebuilt on every frame.
                if (pointsDirty.isDirty())
                {
                    pointsPlayList.clear();
                }
                glp.DrawPointList(profilePoints, this.pointsPlayList, System.Drawing.Color.Green, 3);
                if (this.pipe != null)
                {
                    eGl.PushMatrix();
                    eGl.glTranslate(this.pipe*100-ogl);
                    glp.DrawString(profilePoints.Count.ToString() + " pts", 1, 2);
                    eGl.PopMatrix();
                }


            }
        }
        private DirtyCheck dc = new DirtyCheck();
        private DirtyCheck animCheck = new DirtyCheck ();
        private DirtyCheck pointsDirty = new DirtyCheck();
        private GLPlayList pointsPlayList = new GLPlayList();

        public override void wExecute(progressCallback cb)
        {
            this.running = true;
            // Go over all the polyline points.
            List<PolylineCollectionParameters.PCLine> lines = this.pcp.getLines();
            // Progress has one step per line, and handleLine opens a nested scope with one step
            // per vertex.
            ProgressScope pl = new ProgressScope("Match To Pipe",lines.Count, null, cb) ;
            foreach (var l in lines)
            {
                this.handleLine(l, pl);
                pl.tick();
            }

        }

        private void handleLine (PolylineCollectionParameters.PCLine line, ProgressScope prog)
        {
            List<EVector3D> pts = line.getPoints();
            List<EVector3D> normals = Geometry.CalculateNormalList(pts);
            List<EVector3D> nl = new List<EVector3D>(pts.Count);
            // From each polyline point we are going to create a plane on which 
            // we will cut.
            ProgressScope lineScope = prog.start("Line", pts.Count);
            for (int i =0; i<pts.Count; i++)
            {
                EVector3D p = pipeLock(pts[i], normals[i], out _);
                if (p != null)
                {
                    nl.Add(p);
                } else if (!this.removeNotFoundRecords)
                {
                    nl.Add(pts[i]);
                }
                lineScope.tick();
            }

            // The rebuilt list replaces the line's points, so with removeNotFoundRecords set the
            // line can end up shorter or empty.
            line.setPoints(nl);
        }

        /// <param name="p">A point where we will be locking.</param>
        /// <param name="N">A normal to the plane where we will be locking</param>
        private EVector3D pipeLock (EVector3D p, EVector3D N, out List<EVector3D> pts)
        {
            // We prepare a plane of the current dimension.
            EVector2D Nxy = new EVector2D(N); 
            // The box is built the same way as the preview box in DrawGL, so the preview shows
            // exactly the area that is searched.
            EVector2D nTxty = Nxy.hat();
            EVector2D pxy = new EVector2D(p);
            var pl = new List<EVector2D>(4);
            double d0 = this.searchWidth_m * 0.5;
            double d1 = this.profileDepth_m * 0.5; 
            pl.Add(pxy + Nxy * -d0 + nTxty * -d1);
            pl.Add(pxy + Nxy * d0 + nTxty * -d1);
            pl.Add(pxy + Nxy * d0 + nTxty * d1);
            pl.Add(pxy + Nxy * -d0 + nTxty * d1);

            // The corners are scaled to centimetres for the survey query, and the points it
            // returns are scaled back to metres.
            pts = this.sur.GetRawPoints(new EPolygon2D(Geometry.scale(pl,100)));
            pts = Geometry.scale(pts,0.01);
            // The axis points downward, so projecting onto it gives depth below the vertex.
            EVector3D up = new EVector3D(0, 0, -1);
            var newPoints = new List<EVector3D>(pts.Count);
            List<EVector2D> ps2 = new List<EVector2D>();
            PipeDetector2 pd = new PipeDetector2(this.diameter_m * 0.5 * 100);

            foreach (EVector3D pp in pts)
            {
                EVector3D relP = pp - p;
                // Each point is projected onto the vertical cut plane: x is its offset along the
                // normal and z its depth.
                double x = N.dot(relP);
                double z = up.dot(relP);
                // The detector gets centimetres with y as height. For example, with p=(10,20,5),
                // N=(1,0,0) and a point at (10.3,20,4.8), x=0.3 and z=0.2, giving (30,-20).
                ps2.Add(new EVector2D(x*100, -z*100));
                EVector3D pl3 = p + N * x + up * z;
                newPoints.Add(pl3);
                
            }
            EVector2D bestPoint = null ;
            var d = pd.calc(ps2, null);
            if (d.Count>0)
            {
                var v = d[0];
                // The height is flipped back to depth and scaled to metres, so a detector result
                // of (30,-20) becomes (0.3,0.2).
                v.y = -v.y;
                bestPoint = v*0.01 ;
            } else
            {
                d = pd.calc(ps2, null);
                // Returning null marks the vertex as not found, which handleLine and the preview
                // both check for.
                return null;
            }
            // Only the first detection is used; in the example above, final starts at
            // (10.3,20,4.8).
            EVector3D final = p + N * bestPoint.x + up * bestPoint.y;
            // The result is lowered by one radius, to 4.3 in the example with a 1 m diameter.
            final.z -= this.diameter_m * 0.5;
            return final;


        }
    }
}
