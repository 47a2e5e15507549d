/*
 * Abstract base for a survey surface in the project tree. Derived classes supply the core height
 * lookup (the batch GetDTMZ over a list of points), GetFastZ, the cell size, raw points, volume
 * differencing and mouse picking. On top of the batch lookup this class builds single-point
 * queries, 3x3 neighbour averaging, lookups that widen the cell size step by step, and sampling
 * along circles and lines, all using (double)int.MinValue as the "no height here" marker. It also
 * draws the surface in profile views and as a circle in the 3D view, and estimates slope, THU and
 * TVU at a point. It manages the survey's role as the data model's active survey through the bold
 * label, the context menu, the T key and reselection on removal. Batch overloads without a surface
 * argument use the surface name cached on each timer tick.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static Alvetro.AlvetroLock;
using Alvetro.Utils;
using CaltaTec;
using static CaltaTec.CleanColor;
using NaviModel;
using NaviModel.Dredging.ReferenceSurvey;
using NaviModel.SafetyZones;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;


namespace NaviModel {
    public abstract class BaseSurvey : ENMSelectable, ECamera.IVerticalPositionHost {
        /// <summary>
        /// Heights filled by updateProfileCache, one per interpolated polyline point, possibly
        /// holding the int.MinValue marker.
        /// </summary>
        List<double> profileCache = new List<double>();
        /// <summary>
        /// Snapshot of GetSurface() taken in OnTimer; it stays null until the first tick, and the
        /// surface-less GetDTMZ overloads pass it on as is.
        /// </summary>
        string currentsurface = null;
        /// <summary>
        /// Incremented each time updateProfileCache stores a new profileCache.
        /// </summary>
        int updateState = 0;

        public BaseSurvey(string name)
            : base(name) {

            // Wraps the identity fields of the base model (id, name, revision) in a
            // survey-specific model so profile appearance can live alongside them; each new survey
            // takes the next colour from the shared profile palette.
            EModel = new Alvetro.Common.Model.Survey.BaseSurvey() {
                Id = base.EModel.Id,
                Name = base.EModel.Name,
                RevisionNumber = base.EModel.RevisionNumber,
                m_ProfileDTMColor = AlvetroWebColors.getNextProfileColor(),
                m_dProfilePenWidth = 1,
                profileDrawMode = Alvetro.Common.Model.Survey.ProfileDrawMode.Line
            };

            // Created after EModel is replaced, so the handler is constructed with the survey's
            // final model in place.
            m_Attributes = new ECAttributeHandler(this);
        }

        public BaseSurvey() {

            // Same setup as the named constructor, so both construction paths end with the same
            // profile defaults that Serialize falls back to.
            EModel = new Alvetro.Common.Model.Survey.BaseSurvey() {
                Id = base.EModel.Id,
                Name = base.EModel.Name,
                RevisionNumber = base.EModel.RevisionNumber,
                m_ProfileDTMColor = AlvetroWebColors.getNextProfileColor(),
                m_dProfilePenWidth = 1,
                profileDrawMode = Alvetro.Common.Model.Survey.ProfileDrawMode.Line
            };

            m_Attributes = new ECAttributeHandler(this);
        }

        /// <summary>
        /// Returns the data model's active survey. When there is none, a null task returns null
        /// silently, and otherwise a warning is shown using task as the caption before returning
        /// null.
        /// </summary>
        public static BaseSurvey getBaseSurvey(string task) {
            BaseSurvey survey = GlobalSingleton.DataModel?.GetSurvey();
            if (survey != null) {
                return survey;
            }
            if (task == null) {
                return null;
            }
            // Only reached when a caller named a task, so background callers can pass null to
            // avoid the dialog.
            EMessageBox.Show("No Survey. Please activate a model.", task, MessageIcon.Warning);
            return null;
        }

        public abstract double GetFastZ(double x, double y);

        /// <summary>
        /// Hides the base EModel with the survey-specific type; the getter casts whatever the base
        /// holds, so anything assigned to base.EModel elsewhere must be of this type.
        /// </summary>
        public new Alvetro.Common.Model.Survey.BaseSurvey EModel {
            get {
                return (Alvetro.Common.Model.Survey.BaseSurvey)base.EModel;
            }
            set {
                base.EModel = value;
            }
        }

        public override string ToString() {
            return EModel.Name;
        }

        public abstract void GetRawPoints(Alvetro.Common.MGeometry.EPolygon2D boundary, RawPointEater eaterGetRawPoints, geometryProgress progress = null);

        /// <summary>
        /// Serves the camera's vertical position queries by delegating to the derived GetFastZ.
        /// </summary>
        public double GetVerticalPosition(double x, double y) {
            return GetFastZ(x, y);
        }

        /// <summary>
        /// The active survey is drawn bold in the tree.
        /// </summary>
        public override bool IsBold() {
            return isActive();
        }

        public bool isActive() {
            // Active means the data model's current survey is this exact instance.
            return GetDataModel().GetSurvey() == this;
        }

        public override bool SupportsAttributes() {
            return true;
        }


        protected override void addAttributeMenu(ToolStripItemCollection m) {
            // The safety-zone attribute entry is offered only when that program feature is
            // enabled.
            if (DataModel.CheckProgramFeature(false, DataModel.programFeatures.SafetyZones, null)) {
                m_Attributes.addNewMenuEntry(m, SafetyZone2.s_GetMenuName(), typeof(BaseSurveySafetyZone));
            }

        }


        public override void OnRemoved(ESelectable.RemoveEvents mode) {
            // The default RemoveEvents value means no actual removal, so the active survey is left
            // alone.
            if (mode == default(ESelectable.RemoveEvents)) {
                return;
            }

            // we have just been removed
            if (this.isActive() || GetDataModel().GetSurvey() == null) {
                // try and set survey to something else before this one gets removed
                List<DBSurvey> l = m_Parent.getSelectables<DBSurvey>();
                // Falls back to the first DBSurvey under the same parent, or clears the active
                // survey when the parent has none.
                if (l.Count > 0) {
                    GetDataModel().SetSurvey(l[0]);
                } else {
                    GetDataModel().SetSurvey(null);
                }
            }

        }

        public override bool CanRemove() {
            // Collects every reference survey in the project whose referenced GUID equals this
            // survey's GUID.
            var refs = GlobalSingleton.DataModel.getSelectables<NaviModel.Dredging.ReferenceSurvey.ReferenceSurveyBase>()
                .Where(x => x.GetReferenceSurveyGuid() == GUID).ToList();
            // Any referencing object blocks removal and the user is told how many there are,
            // before the base class gets a say.
            if (refs.Count > 0)
            {
                EMessageBox.ShowError("Unable to remove survey model " + GetName() + " as it is being referenced by " + refs.Count.ToString() + " object(s) in the project tree.", "Survey model in use");
                return false;
            }

            return base.CanRemove();
        }


        public abstract void GetDTMZ(List<EVector3D> vEND_cm, string surface, int iBeg, int iEnd, int nSampleSize, geometryProgress progressCallback);

        /// <summary>
        /// Based on the given position (x,y) and radius (_radius): generates
        /// a list of vectors. the length of the vector is the number of segments
        /// provided
        /// The first axis starts on east, and goes counterclockwise
        /// </summary>
        /// <param name="e_cm">X coord in cm</param>
        /// <param name="n_cm">Y coord in cm</param>
        /// <param name="r_cm">Width of the circle in cm</param>
        /// <param name="nSegments">Number of vectors to generate</param>
        /// <param name="glp">glp</param>
        /// <param name="fast">optimized to return an approximation, but quicker</param>
        /// <param name="maxCellsize">max cellsize at which circle points can be caluclated accuretaley</param>
        /// <returns>list of vectors</returns>
        public List<EVector3D> getSurfaceCircle(double e_cm, double n_cm, double r_cm, int nSegments, GLParameters glp,
                                                bool fast = true, int maxCellsize = 100000) {
            // Points go counterclockwise from east at equal angle steps; for nSegments = 4 the
            // angles are 0, 90, 180 and 270 degrees, giving (e+r, n), (e, n+r), (e−r, n), (e,
            // n−r).
            var v = new List<EVector3D>(nSegments);
            if (fast) {
                // Lowers the circle by one thousandth of the camera distance, so it sinks further
                // the further the camera is; with a distance of 5000 cm the points drop by 5 cm.
                double fivedeeAtDistanceDistance = (fast) ? glp.Camera.CameraDistance_cm * 0.001 : 0;
                for (int i = 0; i < nSegments; i++) {
                    var curAngle = 2 * i * Math.PI / nSegments;

                    double es = r_cm * Math.Cos(curAngle) + e_cm;
                    double ns = r_cm * Math.Sin(curAngle) + n_cm;

                    // The base GetFastZInterpolated always returns the int.MinValue marker, so in
                    // the fast branch only derived classes that override it can produce a
                    // non-empty circle.
                    double z = GetFastZInterpolated(es, ns);

                    v.Add(new EVector3D(es, ns, z));
                }

                // Gaps marked int.MinValue are passed to Geometry.InterpolateInvalid_z before the
                // check below.
                Geometry.InterpolateInvalid_z(v, (double)int.MinValue);

                for (int i = 0; i < nSegments; i++) {
                    // If any point is still without a height after interpolation, the whole fast
                    // circle is discarded and an empty list returned, which callers treat as
                    // "nothing to draw".
                    if (v[i].z == (double)int.MinValue) {
                        return new List<EVector3D>();
                    }

                    v[i].z -= fivedeeAtDistanceDistance;
                }

            } else {
                for (int i = 0; i < nSegments; i++) {
                    // The slow branch builds each point from its angle in degrees, scales it by
                    // the radius and moves it to the centre, then queries real DTM heights instead
                    // of the fast lookup.
                    var en = new EVector3D(i * 360.0 / nSegments);
                    en.Scale(r_cm);
                    en.Add(e_cm, n_cm, 0);
                    v.Add(en);
                }
                // Uses the widening neighbour search, so points in small gaps still get heights;
                // any that stay invalid are handed to InterpolateInvalid_z and may remain
                // int.MinValue in the returned list.
                getdtmz_interpolated(v,"Average");
                Geometry.InterpolateInvalid_z(v, (double)int.MinValue);
            }
            return v;
        }

        /// <summary>
        /// Based on the given position (x,y) and radius (_radius): This code draws a circle
        /// </summary>
        /// <param name="e_cm">X coord in cm</param>
        /// <param name="n_cm">Y coord in cm</param>
        /// <param name="r_cm">Width of the circle in cm</param>
        /// <param name="nSegments">Number of vectors to generate</param>
        /// <returns></returns>
        public bool drawFastSurfaceCircle(double e_cm, double n_cm, double r_cm, int nSegments, GLParameters glp,
                                              Color? color = null, double fixedDepth = double.NaN) {

            // Always uses the fast sampling with default arguments, so an empty result, for
            // example from a survey without a fast interpolated lookup, draws nothing and returns
            // false.
            List<EVector3D> v = this.getSurfaceCircle(e_cm, n_cm, r_cm, nSegments, glp);
            if (v.Count == 0) {
                return false;
            }

            if (!color.HasValue) {
                color = Color.White;
            }

            // A fixed depth replaces every sampled height, drawing a flat ring that still follows
            // the circle's footprint.
            if (!double.IsNaN(fixedDepth))
            {
                foreach (EVector3D vtmp in v)
                {
                    vtmp.Z = fixedDepth;
                }
            }

            // Vertices are drawn relative to the camera target, so coordinates are shifted by its
            // position before being sent to GL.
            EVector3D diff = glp.Camera.TargetENZ_cm;
            // Lift is a tenth of the camera distance but never more than 2, so for a distance of
            // 10 it is 1 and for 50 it is capped at 2.
            double z_min = glp.Camera.CameraDistance_cm * 0.1;
            if (z_min > 2) {
                z_min = 2;                                     // avoid flickering of line
            }

            eGl.BeginLineLoop();
            eGl.glColor((Color)color);
            for (int i = 0; i < nSegments; i++) {
                // The fast circle contains no invalid points after the check in getSurfaceCircle,
                // so this skips nothing for it, but it keeps the loop tolerant of markers.
                if (v[i].z != (double)int.MinValue) {
                    eGl.glVertex(v[i].x - diff.x, v[i].y - diff.y, v[i].z - diff.z - z_min);
                }
            }
            eGl.End();

            return true;
        }

        public void getOtherSurveyActions(ActionEater ae, Action<BaseSurvey> action) {
            // Lists every survey in the project except this one.
            List<BaseSurvey> l = GlobalSingleton.DataModel.getSelectables<BaseSurvey>();
            l.Remove(this);
            if (l.Count == 0) {
                // A placeholder entry with an empty action is added so the menu still shows
                // something when no other survey exists.
                ae.add("<NO OTHER SURVEYS>", () => { }, false, false, null);
            } else {
                foreach (BaseSurvey o in l) {
                    // Each entry gets its own holder, binding the shared action to that particular
                    // survey.
                    ae.add(o.GetLabel(), new holder(action, o).execute, true, false, null);
                }
            }
        }

        /// <summary>
        /// Pairs an action with the survey it should receive, so execute can be passed where a
        /// parameterless callback is needed.
        /// </summary>
        private class holder
        {
            Action<BaseSurvey> action;
            BaseSurvey other;

            public holder(Action<BaseSurvey> action, BaseSurvey other)
            {
                this.action = action;
                this.other  = other;
            }

            public void execute()
            {
                action( other );
            }
        }

        public void onCalculateVolume(BaseSurvey sel) {
            // Returns without queuing anything when sel is null.
            var other = sel as BaseSurvey;
            if (other == null)
                return;

            // Queues the difference calculation as a named command; wCalculateVolumeDiff receives
            // the other survey as its object argument.
            GlobalSingleton.CmdManager.Add("Difference model", wCalculateVolumeDiff, other);
        }

        /// <summary>
        /// Command body: computes the difference between this survey and the one passed in, then
        /// posts the result dialog through MF_BeginInvoke instead of showing it directly from the
        /// command.
        /// </summary>
        public void wCalculateVolumeDiff(object obj, progressCallback cb) {
            BaseSurvey sur = (BaseSurvey)obj;

            var difInfo = CalculateDifference(sur, cb);

            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                                                           VolumeMessage.showVolumeInfo(this, sur, difInfo, true)));

        }


        public abstract VolumeReportResult CalculateDifference(BaseSurvey sur, progressCallback cb);

        public class PointStats {
            public long totalPoints;
            public long numRejected;
        }

        /// <summary>
        /// Starts at this survey's cell size (at least 1) and doubles it until a height is found or
        /// the size passes maxCellsize; with cell size 50 and maximum 1000 it tries 50, 100, 200,
        /// 400 and 800, then stops with the int.MinValue marker if all fail.
        /// </summary>
        public virtual double GetBestZ(double x, double y, string surface = "Average", int maxCellsize = 100000) {
            int cs = Math.Max(1, GetCellsize());
            double z = (double)int.MinValue;

            while (z == (double)int.MinValue) {
                // useNeighbors is on, so each attempt also falls back to the 3x3 average around
                // the point at that cell size.
                z = GetDTMZ(x, y, cs, true, surface);
                cs *= 2;
                if (cs > maxCellsize) {
                    break;
                }
            }

            return z;
        }
        /// <summary>
        /// Overwrites each vector's z in place with its best height, which may be int.MinValue when
        /// nothing is found within the default maximum cell size.
        /// </summary>
        public virtual void GetBestZ(ref List<EVector3D> vVectors, string surface = "Average") {
            foreach (var vSearch in vVectors) {
                var z = GetBestZ(vSearch.x, vSearch.y, surface);
                vSearch.z = z;
            }
        }

        public abstract int GetCellsize();

        public virtual double GetDTMZ(double x, double y) {
            // Uses the live GetSurface() value rather than the timer-cached currentsurface.
            string surf = GetSurface();

            return GetDTMZ(x, y, 0, surface: surf);
        }

        public double GetDTMZ(double x, double y, int cellSize, bool useNeighbors = false,
                              string surface = "Average") {

            // Wraps the point in a one-element list with the marker preset, so it stays marked if
            // the batch lookup leaves it unset; iBeg and iEnd both 0 cover just this element.
            List<EVector3D> l = new List<EVector3D>(1);
            l.Add(new EVector3D(x, y, (double)int.MinValue));
            GetDTMZ(l, surface, 0, 0, cellSize, null);

            double z = l[0].z;

            // The neighbour average is tried only when asked for and the direct lookup gave no
            // height.
            if (useNeighbors && z == (double)int.MinValue) {
                return getAverageZofNeighbors(x, y, cellSize, surface);
            } else {
                return z;
            }
        }

        /// <summary>
        /// Averages the valid cells of the 3x3 block around (x, y). It returns int.MinValue when
        /// all nine are empty.
        /// </summary>
        private double getAverageZofNeighbors(double x, double y, int cellSize, string surface) {
            // A cell size of 0 is replaced by the survey's own cell size, so the neighbours sit
            // one real cell apart.
            if (cellSize == 0) {
                cellSize = GetCellsize();
            }

            List<EVector3D> l = new List<EVector3D>(9);

            // Row-major order over offsets −1..1, for example with cell size 100 the points run
            // from (x−100, y−100) to (x+100, y+100), with the centre at index 4.
            for (int row = -1; row <= 1; row++) {
                for (int col = -1; col <= 1; col++) {
                    l.Add(new EVector3D(x + col * cellSize, y + row * cellSize, 0.0));
                }
            }

            GetDTMZ(l, surface, 0, l.Count - 1, cellSize, null);

            double sum = 0;
            int cntValid = 0;
            foreach (var e in l) {
                if (e.z != (double)int.MinValue) {
                    sum += e.z;
                    cntValid++;
                }
            }


            if (cntValid == 0) {
                return (double)int.MinValue;
            } else {
                return sum / cntValid;
            }

        }

        public double GetDTMZ(double x, double y, string surface) {
            // Single-point lookup at cell size 0 with z preset to 0; the value left in z after the
            // batch lookup is returned as is.
            List<EVector3D> l = new List<EVector3D>(1);
            l.Add(new EVector3D(x, y, 0));
            GetDTMZ(l, surface, 0, 0, 0, null);

            return l[0].z;
        }

        /// <summary>
        /// Fills an integer raster by sampling the surface at each pixel: pixel (x, y) maps to
        /// swcorner + v·y + u·x, and the query cell size is the longer of the two axis vectors.
        /// </summary>
        public virtual void GetDTMZ(IntMap map, Transform t, EPolygon2D bounding, geometryProgress cb) {
            EVector2D en = new EVector2D();
            int cntTotal = 0;
            int cs = (int)Math.Max(t.u.Length, t.v.Length);

            for (int y = 0; y < map.h; y++) {
                // Progress is reported per row as a fraction from 0 up to (h−1)/h.
                if (cb != null) {
                    cb((double)y / map.h);
                }

                for (int x = 0; x < map.w; x++) {

                    en = t.swcorner + t.v * y + t.u * x;
                    double z = GetDTMZ(en.x, en.y, cs, surface: "Average");

                    // Pixels with no height, or outside a given bounding polygon, are left
                    // untouched, so the map keeps whatever it held there before.
                    if ((int)z != int.MinValue) {
                        if (bounding == null || bounding.Contains(en.x, en.y)) {
                            // Heights are truncated to int when stored in the map.
                            map.setPixel(x, y, (int)z);
                        }
                    }

                    cntTotal++;
                }
            }
        }

        /// <summary>
        /// This method is inherited from base
        /// </summary>
        /// <param name="ticks">timer tick</param>
        /// <returns></returns>
        public override bool OnTimer(int ticks) {
            bool state = base.OnTimer(ticks);

            // Refreshing the cached surface on every tick keeps the surface-less GetDTMZ overloads
            // in step with GetSurface(), one tick behind at most.
            currentsurface = GetSurface();

            return state;
        }

        public void GetDTMZ(List<EVector3D> vEN, int iBeg, int iEnd, int nSampleSize_cm, geometryProgress progressCallback) {
            GetDTMZ(vEN, currentsurface, iBeg, iEnd, nSampleSize_cm, progressCallback);
        }

        public void GetDTMZ(List<EVector3D> vEND_cm, int nSampleSize, geometryProgress progressCallback = null) {
            GetDTMZ(vEND_cm, currentsurface, 0, vEND_cm.Count - 1, nSampleSize, progressCallback);
        }

        public void GetDTMZ(List<EVector3D> vEND_cm) {
            // Passes −1 as the sample size, leaving its meaning to the derived lookup.
            GetDTMZ(vEND_cm, currentsurface, 0, vEND_cm.Count - 1, -1, null);
        }

        public void GetDTMZ(List<EVector3D> vEND_cm, int nSampleSize, geometryProgress progressCallback, string surface) {
            GetDTMZ(vEND_cm, surface, 0, vEND_cm.Count - 1, nSampleSize, progressCallback);
        }

        public virtual double GetFastZInterpolated(double x, double y) {
            return (double)int.MinValue;
        }


        /// <summary>
        /// Return true if the suface is valid
        /// </summary>
        /// <see cref="GetSurface"/>
        /// <returns></returns>
        public abstract bool IsValid();

        public virtual void SetSurface(string surface) { }
        public virtual string GetSurface() { return "Average"; }


        public virtual bool DoMapExist(string surface) { return true; }

        /// <summary>Saves the survey's data as sFileName in folder sPath; false when this survey has nothing it can save.</summary>
        public virtual bool SaveData(string sPath, string sFileName) { return false; }

        public void GetRawPoints(ERect box, RawPointEater eater, geometryProgress progress = null) {
            // The rectangle's corners are turned into a polygon so the polygon-based derived
            // implementation can be reused.
            EPolygon2D polygon2D = new EPolygon2D(new List<EVector2D>(box.m_Corners));
            GetRawPoints(polygon2D, eater, progress);
        }


        public void GetRawPoints(ERect box, List<EVector3D> vOutput) {
            // The collector's list is replaced by the caller's list, so raw points are appended
            // straight into vOutput, keeping anything already there.
            MemoryPointList mpl = new MemoryPointList();
            mpl.v = vOutput;
            GetRawPoints(box, mpl);
        }

        /// <summary>
        /// RawPointEater that just gathers every point it is given into v.
        /// </summary>
        public class MemoryPointList : RawPointEater {
            public List<EVector3D> v = new List<EVector3D>();
            public override void Add(EVector3D p) {
                v.Add(p);
            }
        }

        public List<EVector3D> GetRawPoints(EPolygon2D boundary) {
            MemoryPointList mpl = new MemoryPointList();
            GetRawPoints(boundary, mpl);
            return mpl.v;
        }

        /// <summary>
        /// Called when profile window wants surface visualization.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="profile"></param>
        public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile) {

            // Line and solid modes each draw through exactly one of drawProfile and
            // drawSolidProfile, so a survey never appears twice in a profile.
            if (EModel.profileDrawMode ==  Alvetro.Common.Model.Survey.ProfileDrawMode.Line) {
                doDrawProfile(g, profile);
            }
        }

        /// <summary>
        /// Called when profile window wants surface visualization.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="profile"></param>
        public override void drawSolidProfile(GraphicsWrapper g, EProfile.profileDefinition profile) {

            if (EModel.profileDrawMode ==  Alvetro.Common.Model.Survey.ProfileDrawMode.Solid) {
                doDrawProfile(g, profile);
            }
        }

        /// <summary>
        /// Adds this survey to the profile legend and picks the path type by draw mode: a filled
        /// path reaching the graph height for Solid, otherwise a line with the configured pen
        /// width.
        /// </summary>
        private void doDrawProfile(GraphicsWrapper g, EProfile.profileDefinition profile) {
            Color col = EModel.m_ProfileDTMColor;
            profile.addLegend(new EProfile.legendInfo(col, EModel.Name, EProfile.profileDefinition.PointSymbol.Line));

            GraphicsWrapper.GraphPath path;

            if (EModel.profileDrawMode ==  Alvetro.Common.Model.Survey.ProfileDrawMode.Solid) {
                // Solid path is given the full graph height as its fill reference.
                path = new GraphicsWrapper.PathSolid(g, col, g.Height);

            } else {
                path = new GraphicsWrapper.PathLine(g, col, EModel.m_dProfilePenWidth);
            }
            drawProfileSingleCallToGetDTMZ(g, profile, path, 0.0);
        }

        /// <summary>
        /// Background command body: args must be an object array holding the polyline and the
        /// maximum spacing. The polyline is flattened to z = 0, densified to that spacing, queried
        /// with the spacing rounded up as sample size, and the heights replace profileCache before
        /// all views are refreshed.
        /// </summary>
        private void updateProfileCache(Object args, progressCallback progress) {


            // A wrong array layout or wrong element types throws here through the casts.
            object[] e = (object[])args;
            List<EVector3D> polyLine = (List<EVector3D>)e[0];
            double maxD = (double)e[1];
            List<EVector3D> vItems = new List<EVector3D>(polyLine.Count);
            foreach (EVector3D ev in polyLine) {
                EVector3D newE = new EVector3D(ev.x, ev.y, 0.0);
                vItems.Add(newE);
            }

            vItems = Geometry.interpolatePolyline(vItems, maxD);
            GetDTMZ(vItems, (int)Math.Ceiling(maxD), null);

            List<double> l = new List<double>();
            foreach (EVector3D ev in vItems) {

                l.Add(ev.z);
            }
            profileCache = l;
            updateState++;
            GlobalSingleton.updateAllViews();
        }

        private void drawProfileSingleCallToGetDTMZ(GraphicsWrapper g, EProfile.profileDefinition profile,
                                                    GraphicsWrapper.GraphPath path, double z_offset_for_comparison) {

            if (profile == null) {
                return;
            }

            if (profile.points == null) {
                return;
            }

            double pixPerMeter = 1;
            // One sample per unit of graph width; with pixPerMeter = 1 and a width of 800 the
            // profile line is sampled at 800 points.
            List<EVector3D> vItems = DTMZCache.getPointsAlongLineNow(profile.points, (int)(g.Width / pixPerMeter), this, GetSurface());

            FormGraphicsWrapper fgw = g as FormGraphicsWrapper;
            if (fgw != null) {
                fgw.g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                fgw.g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            }
            double x = 0;
            foreach (EVector3D v in vItems) {
                // A missing height ends the current path segment, so gaps show as breaks; for
                // heights valid, valid, missing, valid the first two are drawn as one piece and
                // the last starts a new piece.
                if (v.z == (double)int.MinValue) {
                    path.draw();
                    path.clear();
                } else {
                    var y = profile.globalZtoLocalY(v.z);
                    path.add(x, y + z_offset_for_comparison);
                }
                x += pixPerMeter;
            }
            // Flushes the last segment, which the loop only draws when it meets a gap.
            path.draw();
            path.clear();
        }


        #region repository path
        [ReadOnly(true)]
        [DisplayName("Repository Path")]
        public string RepositoryPath {
            get { return m_sRepositoryPath; }
        }
        /// <summary>
        /// Not assigned in this class, so it stays null unless a derived class sets it.
        /// </summary>
        protected string m_sRepositoryPath;

        #endregion

        public override String getSyncFile() {
            // Sync and file/folder association both report the repository path.
            return RepositoryPath;
        }

        #region Cleaning
        /// <summary>
        /// EC3D cleaning has happened, points been cleaned
        /// </summary>
        /// <param name="points_cm">reference to the 3D point locations</param>
        public virtual void EC3DClean(List<EVector3D> points_cm) {

        }

        /// <summary>
        /// EC3D cleaning was canceled
        /// </summary>
        public virtual void EC3DCanceled() {
        }

        public virtual void CleanPlane(List<EVector3D> points_cm, string name) {
        }

        public virtual void CleanPlaneCanceled() {
        }
        public virtual void cleanProfile(EProfile.profileDefinition eProfile, List<EVector2D> localCorrds, bool accept) {
        }

        #endregion

        public virtual bool collectMinMaxZOnScreen(int currentFrame, ref int min, ref int max) {
            return false;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items) {
            base.GetContextMenuItems(items);

            // The activation entry is offered only while this survey is not already active.
            if (GetDataModel().GetSurvey() != this) {
                ToolStripMenuItem item;
                item = items.Add("Set as Active") as ToolStripMenuItem;
                item.ShortcutKeyDisplayString = "T";
            }
        }

        /// <summary>
        /// The T shortcut activates this survey whether or not it is already active.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e) {
            if (e.KeyCode == Keys.T) {
                onSetAsActive();
                return true;
            }
            return base.OnKeyDown(e);
        }

        public override int OnContextMenuCommand(int nIndex) {
            // The base handles its own entries first and returns the index relative to the entries
            // that follow.
            nIndex = base.OnContextMenuCommand(nIndex);

            // Must use the same condition as GetContextMenuItems so the index lines up with the
            // item that was actually added. The decrement consumes this entry, and the remaining
            // index is returned for later handlers.
            if (GetDataModel().GetSurvey() != this) {
                if (nIndex-- == 0) {
                    onSetAsActive();
                }
            }

            return nIndex;
        }

        protected override string getFileOrFolderAssociated() {
            return RepositoryPath;
        }


        private void onSetAsActive() {
            GetDataModel().SetSurvey(this);
        }

        #region slope

        /// <summary>
        /// Splits the line into steps of a hundredth of its length, so a 5000 cm line is sampled
        /// every 50 cm, then queries heights at sample size 0 and interpolates over the gaps.
        /// </summary>
        public virtual List<EVector3D> getCrossProfile(EVector2D begin, EVector2D end) {
            List<EVector3D> c = new List<EVector3D>();

            c.Add(new EVector3D(begin));
            c.Add(new EVector3D(end));

            c = Geometry.interpolatePolyline(c, begin.Distance(end) / (100));
            GetDTMZ(c, 0, null);
            Geometry.InterpolateInvalid_z(c, (double)int.MinValue);

            return c;
        }

        #endregion

        /// <summary>
        /// Looks up the THU surface at the point with a widening search up to cell size 1000. True
        /// only means no exception was thrown; thu can still be the int.MinValue marker.
        /// </summary>
        internal bool getSurfaceTHU(EVector2D pos_cm, out double thu) {
            thu = 0;
            if (pos_cm == null) {
                return false;
            }

            // Any exception from the lookup is swallowed and reported as false with thu at 0.
            try {
                thu = GetBestZ(pos_cm.x, pos_cm.y, "THU", 1000);
                return true;
            } catch (Exception) {
            }


            return false;
        }

        /// <summary>
        /// Same pattern as getSurfaceTHU for the TVU surface; true does not guarantee a valid
        /// value.
        /// </summary>
        internal bool getSurfaceTVU(EVector2D pos_cm, out double tvu) {
            tvu = 0;
            if (pos_cm == null) {
                return false;
            }

            try {
                tvu = GetBestZ(pos_cm.x, pos_cm.y, "TVU", 1000);
                return true;

            } catch (Exception) {
            }
            return false;
        }

        /// <summary>
        /// Wrapper that turns any exception from the slope calculation into false, with slope and
        /// direction left at 0.
        /// </summary>
        internal bool getSurfaceSlope(EVector2D pos_cm, double measureRadius, double ignoreWidth, EVector2D refDir, out double slope, out double direction) {
            slope = 0;
            direction = 0;

            if (pos_cm == null) {
                return false;
            }

            try {
                return getSurfaceSlope_risky(pos_cm, measureRadius, ignoreWidth, refDir, out slope, out direction);
            } catch (Exception) {
            }
            return false;
        }

        internal bool getSurfaceSlope_risky(EVector2D pos_cm, double measureRadius, double ignoreWidth, EVector2D refDir, out double slope, out double direction) {

            slope = 0;
            direction = 0;
            if (refDir == null) {
                refDir = new EVector2D(0, 1);    //north..
            }
            // we need enough samples spread around at the surface to figure out the orientation of the surface
            double perimeter_cm = measureRadius * 2 * 3.14;
            double cs = GetCellsize();
            if (cs < 1) {
                cs = 1;
            }

            int numSamples = (int)(Math.Round(perimeter_cm / cs) * 3);


            // At least three samples are kept so a plane through the circle can still be
            // determined.
            if (numSamples < 3) {
                numSamples = 3;
            }

            // Uses the slow branch of getSurfaceCircle, which queries real DTM heights and does
            // not use the camera settings.
            List<EVector3D> l = getSurfaceCircle(pos_cm.x, pos_cm.y, measureRadius, numSamples,
                                                 GlobalSingleton.glp, fast: false, maxCellsize: (int)(cs * 2));


            return Geometry.GetSlopeFromSamples(pos_cm, ignoreWidth, refDir, ref slope, ref direction, l);
        }

        /// <summary>
        /// Put the normal profile view properties in the provided dynamic grid.
        /// </summary>
        /// <param name="dgc"></param>
        protected void addProfileViewProperties(SelroNor.dynamicGridContent dgc) {
            dgc.addCategory("Profile View");

            // Properties are bound by field name string, so renaming these model fields requires
            // updating the strings here.
            dgc.addColor("Surface Color", EModel, "m_ProfileDTMColor", "Color of the model in profile views.");
            dgc.addDouble("Pen Width", EModel, "m_dProfilePenWidth", "pixels", 1.0, 0, "Width of the line representing this model in profile views.");
            dgc.addEnum("Draw Mode", "profileDrawMode", "Select in which way this model should draw in profile views.", EModel);

        }

        public override void Serialize(ESerializer ser) {
            base.Serialize(ser);

            // Each default mirrors the constructor's defaults: next palette colour, pen width 1,
            // Line mode.
            ser.SerializeColor(
                () => EModel.m_ProfileDTMColor,
                (n) => {  EModel.m_ProfileDTMColor = n; },
                "ProfileDTMColor", AlvetroWebColors.getNextProfileColor()
                );

            ser.SerializeDouble(
                () => EModel.m_dProfilePenWidth,
                (double n) => { EModel.m_dProfilePenWidth = n; },
                "ProfilePenWidth", 1);

            ser.SerializeEnum(
                () => EModel.profileDrawMode,
                (Alvetro.Common.Model.Survey.ProfileDrawMode n) => { EModel.profileDrawMode = n; },
                "ProfileDrawMode", Alvetro.Common.Model.Survey.ProfileDrawMode.Line);

        }

        public override bool OnDoubleClick(GLParameters glp, EventArgs e) {
            bool handled = false;
            MouseEventArgs mea = (MouseEventArgs)e;
            // Left double-click flies to the picked surface point and locks the camera to this
            // surface; it reports handled only when the pick hit the surface.
            if (mea.Button == MouseButtons.Left) {
                EMouseIntersectionPoint3D p = getMouseIntersection(glp);
                if (p != null) {
                    glp.Camera.FlyTo(p.x, p.y, p.z, 50);
                    glp.Camera.LockToSurface(this);
                    handled = true;
                }
                return handled;
            }
            else if (mea.Button == MouseButtons.Middle) {
                // Middle double-click frames the whole survey and is always treated as handled.
                glp.Camera.ZoomTo(GetBoundingBox());
                return true;
            }
            return handled;
        }


        public abstract EMouseIntersectionPoint3D getMouseIntersection(GLParameters Glp);

        #region Loading

        /// <summary>
        /// This method can be use to trigger load of files
        /// into a survey from an other thread.
        /// To check is during load the EVoid/is selected
        /// </summary>
        public abstract void LoadFiles(List<string> files);

        #endregion


        /// <summary>
        /// First queries all points at the survey's cell size. Then, for up to five rounds, each
        /// still-invalid point gets the average of five samples (itself plus left, right, bottom
        /// and top at distance CS), and CS doubles each round. With CS = 100 the offsets used are
        /// 100, 200, 400, 800 and 1600.
        /// </summary>
        internal void getdtmz_interpolated(List<EVector3D> v,string surface = "Average") {
            int CS = GetCellsize();
            GetDTMZ(v, CS, null, surface);
            for (int i = 0; i < 5; i++) {
                // getInvalidPoints returns the same point objects, so writing z through this
                // sublist updates the caller's list.
                v = getInvalidPoints(v);
                // Stops early once every point has a height.
                if (v.Count == 0) {
                    return;
                }
                var samplePoints = calculateSamplePoints(v, CS);
                GetDTMZ(samplePoints, CS, null, surface);
                updatez(v, samplePoints);
                CS *= 2;
            }
        }

        private void updatez(List<EVector3D> v, List<EVector3D> samplePoints) {
            for (int i = 0; i < v.Count; i++) {
                // A point whose five samples all miss is set back to the marker and picked up
                // again in the next round.
                v[i].z = getz(i, samplePoints);
            }
        }

        private double getz(int index, List<EVector3D> samplePoints) {
            // Samples are laid out five per point in calculateSamplePoints order, so point i owns
            // entries 5i to 5i+4.
            int start = index * 5;
            double sum = 0;
            double cnt = 0;
            for (int i = 0; i < 5; i++) {
                var point = samplePoints[start++];
                if (point.z != (double)int.MinValue) {
                    sum += point.z;
                    cnt++;
                }
            }
            if (cnt == 0)
                return (double)int.MinValue;
            return sum / cnt;
        }

        /// <summary>
        /// Each point contributes five samples in fixed order (centre, left, right, bottom, top),
        /// spaced cs apart on the grid axes; getz relies on this order.
        /// </summary>
        private List<EVector3D> calculateSamplePoints(List<EVector3D> v, int cs) {
            var evs = new List<EVector3D>();
            for (int i = 0; i < v.Count; i++) {
                EVector3D original = new EVector3D(v[i]);
                EVector3D left = new EVector3D(original.x - cs, original.y, 0);
                EVector3D right = new EVector3D(original.x + cs, original.y, 0);
                EVector3D bottom = new EVector3D(original.x, original.y - cs, 0);
                EVector3D top = new EVector3D(original.x, original.y + cs, 0);
                evs.Add(original);
                evs.Add(left);
                evs.Add(right);
                evs.Add(bottom);
                evs.Add(top);
            }
            return evs;
        }

        private List<EVector3D> getInvalidPoints(List<EVector3D> v) {
            List<EVector3D> l = new List<EVector3D>();

            if (v != null) {
                for (int i = 0; i < v.Count; i++) {
                    // Null entries are skipped rather than treated as invalid.
                    if (v[i] != null && v[i].z == (double)int.MinValue) {
                        l.Add(v[i]);
                    }
                }
            }

            return l;
        }

        public class pluginParameters {
            public string name;
            public string applicationPath;
            public string arguments;
            public string props;
            public bool includeRejected;

            public List<EVector3D> area;
            public CleanColor.GUI ReturnGUI;
        }
    }
}
