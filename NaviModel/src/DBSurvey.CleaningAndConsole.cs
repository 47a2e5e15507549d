/*
 * Handles the survey's opacity slider, lookups of surface map tiles, dialogs that queue
 * interpolated or smoothed surface builds, Z scaling and offsetting, the EC3D and plane-cleaning
 * workflows, and the survey's console commands. Long work runs as queued commands with a progress
 * callback, and the results come back to the main form through MF_Invoke, BeginInvoke or
 * GlobalSingleton.invoke. Plane cleaning passes through several steps in order. CleanPlane queues
 * data collection, onCleanPlaneDataCollected shows the histogram form, range changes call reClean,
 * ApplyPlaneCleaning queues planeCleanCommit, and planeCleanEnded adds the cleaned region to the
 * project tree. preCleanSettings and cleaningPlane are kept on each view instance and link the
 * fade-out, the range edits and the commit.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using DataIO;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.Survey;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.GDAL;
using Alvetro.Utils;
using CaltaTec;
using EJoystick;
using static NaviModel.ENMSelectable;
using Alvetro.MGeodesy;
using NaviModel.EC3D;
using Newtonsoft.Json;
using OpenTK.Graphics;
using WeifenLuo.WinFormsUI.Docking;
using MGeom = Alvetro.Common.MGeometry;

namespace NaviModel
{
    public partial class DBSurvey : BaseSurvey, PlaneCleaningForm.Host, Importable, IAnimatable, IPaletteHost, IPointDBHost
    {
        /// <summary>
        /// Only the "opacity" id reacts. The value is scaled by 0.001, so a slider value of 1000
        /// gives an opacity of 1.0 and 500 gives 0.5.
        /// </summary>
        private void sf_SliderChanged(string id, double fraction)
        {
            if (id == "opacity")
            {
                m_dOpacity = fraction * 0.001;
                GlobalSingleton.updateAllViews();
                Update(this);
            }
        }

        /// <summary>
        /// Level 32 is the level the "count" command treats as leaf tiles, so this returns the
        /// finest tiles of the surface now displayed.
        /// </summary>
        public List<int[]> getLeafMapsOfCurrentGeometryMode()
        {
            return getMapsOfCurrentGeometryMode(32);
        }
        /// <summary>
        /// Resolves the displayed surface's map filename to its file id and asks the database for
        /// that surface's tiles at the given level.
        /// </summary>
        public List<int[]> getMapsOfCurrentGeometryMode(int level)
        {
            int surfaceID = tree.db.getFileID(m_currentGeometryMode.GetMapFilename(), false);
            return tree?.db?.getMapsByLookup(surfaceID, level);
        }
        public int getCurrentGeometryModeMapID()
        {
            return tree.db.getFileID(m_currentGeometryMode.GetMapFilename(), false);
        }

        /// <summary>
        /// Same as getLeafMapsOfCurrentGeometryMode, but for a surface id the caller supplies.
        /// </summary>
        public List<int[]> getLeafMaps(int surfaceID)
        {
            return getMaps(32, surfaceID);
        }
        /// <summary>
        /// Returns null when there is no tree or the tree has no database.
        /// </summary>
        public List<int[]> getMaps(int level, int surfaceID)
        {
            return tree?.db?.getMapsByLookup(surfaceID, level);
        }

        /// <summary>
        /// Shows the interpolation settings dialog and queues the build under the target name. When
        /// no boundary object was chosen, the boundary is later flooded from the source map on the
        /// command thread. When one was chosen, the helper is built here with that polygon.
        /// </summary>
        private void onCreateMapInterpolated(NaviModelBaseDB db)
        {
            if (db == null)
                return;

            var mapinfo = db.m_mapInfo;
            var displayedMap = m_currentGeometryMode;


            // names and fnames come from the same filtered list, so an index chosen in the dialog
            // selects the matching filename in fnames.
            List<GeometryMapDisplayer> validSurfaces = disps.Where(k => k.name() != "Flat" && k.name() != "Count").ToList();
            List<string> names = validSurfaces.Select(k => k.name()).ToList();
            List<string> fnames = validSurfaces.Select(k => k.GetMapFilename()).ToList();

            string newSurfaceName = $"{displayedMap.name()}";
            // The preselected index is the displayed surface's position in names. It is -1 when
            // the displayed surface is one of the excluded displayers.
            var form = new FillSettings(db.cellSize, names.IndexOf(m_currentGeometryMode.name()), names);

            string suffix = "Interpolate";
            var autoForm = new AutoForm(form, $"{suffix} Surface");

            // A cancelled dialog leaves everything unchanged.
            bool bOK = autoForm.ShowDialog(GlobalSingleton.MF);

            if (!bOK)
                return;

            var numCells = form.getCells();
            var source = fnames[form.getSource()];
            var target = form.getTarget();

            // The survey's bounding box is used only by the boundary-less branch, as the area to
            // flood.
            var rect = new ERect(GetBoundingBox());

            // Stays null when the boundary selector has no target, which picks the flood branch
            // below.
            var boundary = form.boundary.Target?.getPolylineCollectionBoundary(0.01);

            if (boundary == null)
            {
                GlobalSingleton.CmdManager.Add(form.getTarget(),
                     (o, cb) =>
                     {
                         wCreateInterpolatedMapWithBoundary(db, rect, cb, numCells, target, source);
                     });
            }
            else
            {
                var cellsize = db.cellSize;
                // Map tile size from mapsize cells times cellSize times 0.01. For example, mapsize
                // 256 and cellSize 10 give 25.6.
                var mapsize_cm = db.m_mapInfo.mapsize * cellsize * 0.01;
                var creator = new CreateInterpolatedMapHelper(numCells, target, source, boundary, cellsize, mapsize_cm);

                GlobalSingleton.CmdManager.Add(form.getTarget(),
                     (o, cb) =>
                     {
                         wCreateInterpolatedMap(creator, db, cb);
                     });
            }
        }

        /// <summary>
        /// Runs on the command thread. It floods a boundary from the source map inside rect, builds
        /// the target surface within it, and then hands the final target name to newMapEnd on the
        /// main form.
        /// </summary>
        void wCreateInterpolatedMapWithBoundary(NaviModelBaseDB db, ERect rect, MGeom.progressCallback cb, int numCells, string target, string source)
        {
            if (db == null)
                return;

            var mapid = db.getFileID(source, false);
            var boundary = getFloodBoundary(db, rect, numCells, mapid, cb);

            var cellsize = db.cellSize;
            var mapsize_cm = db.m_mapInfo.mapsize * cellsize * 0.01;

            var interpolator = new CreateInterpolatedMapHelper(numCells, target, source, boundary, cellsize, mapsize_cm);
            BuildSurface.execute(interpolator, db, cb);
            // The helper writes source and target back through the refs, and the target it leaves
            // is what newMapEnd receives.
            interpolator.getSourceAndTargetMapID(ref source, ref target);

            GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => newMapEnd(target)));
            // The generating flag is cleared only after the build and the hand-off call.
            this.m_bCurrentGeneratingMap = false;
        }

        /// <summary>
        /// Loads the heights of map mapid over rect into a grid with one cell per cellSize. It then
        /// builds contours by flooding with numCells and returns the contour polylines as the loops
        /// of one polygon. The polygon has no loops when no contours are found.
        /// </summary>
        public static EPolygon2D getFloodBoundary(NaviModelBaseDB db, ERect rect, int numCells, int mapid, MGeom.progressCallback cb = null)
        {
            var cellsize = db.cellSize;
            var transform = new Transform(rect, cellsize);

            // The +1 covers both edges of the rectangle. For example, w_cm 1000 and cellsize 10
            // give 101 columns.
            int w = (int)(rect.w_cm / cellsize) + 1;
            int h = (int)(rect.h_cm / cellsize) + 1;
            var map = new trackedIntMap(w, h, "DBCalcOutline");

            // The grid is filled from the DTM of this map id, and the two null arguments are
            // passed through as they are.
            DBTree.GetDTMZ(map, transform, null, null, mapid, db);

            var cb1 = new ContourBuilder();

            cb1.calculateContoursFlooding(transform, map, cellsize, cb, numCells);
            var contours = cb1.edgeBuilder.m_vPolylines;

            var polygon = new EPolygon2D();

            // Each contour becomes a separate loop, added in the order the edge builder produced
            // them.
            for (int i = 0; i < contours.Count; i++)
            {
                var loop = contours[i].getPolyline();
                polygon.addLoop(loop);
            }

            return polygon;
        }


        /// <summary>
        /// Reads the point database in batches and keeps only the accepted records of each batch as
        /// IVec3D lists. The lists go to ConvexHull.GetConvexHull, and its materialised result is
        /// passed through the same method once more.
        /// </summary>
        static IEnumerable<IVec3D> GetConvexHull(IPointDB pointDB, MGeom.progressCallback cb = null)
        {
            return ConvexHull.GetConvexHull(ConvexHull.GetConvexHull(
                        pointDB.iteratePoints(cb)
                        .Select(list => list
                            .Where(record => record.IsAccepted)
                            .Cast<IVec3D>()
                            .ToList())).ToList());
        }


        /// <summary>
        /// Works like onCreateMapInterpolated but always builds the helper before queuing. The
        /// helper has a polygon only when a boundary object was chosen.
        /// </summary>
        void onCreateMapSmooth(NaviModelBaseDB db)
        {
            if (db == null)
                return;

            var mapinfo = db.m_mapInfo;
            var displayedMap = m_currentGeometryMode;

            List<string> names = getSurfaces();

            string newSurfaceName = $"{displayedMap.name()}";
            // The extra true argument gives this dialog its smoothing variant of the settings.
            var form = new FillSettings(db.cellSize, names.IndexOf(m_currentGeometryMode.name()), names, true);

            string suffix = "Smooth";
            var autoForm = new AutoForm(form, $"{suffix} Surface");

            bool bOK = autoForm.ShowDialog(GlobalSingleton.MF);

            if (!bOK)
                return;

            var numCells = form.getCells();
            // The index chosen from getSurfaces() is used on getGeometryModesMapNames(), so the
            // two lists must keep the same order and length.
            var source = getGeometryModesMapNames()[form.getSource()];
            var target = form.getTarget();

            CreateSmoothMapHelper creator;
            var polygon = form.boundary.Target?.getPolylineCollectionBoundary(0.01);
            if (polygon == null)
            {
                creator = new CreateSmoothMapHelper(numCells, target, source);
            }
            else
            {
                var cellsize = db.cellSize;
                var mapsize_cm = db.m_mapInfo.mapsize * cellsize * 0.01;
                creator = new CreateSmoothMapHelper(numCells, target, source, polygon, cellsize, mapsize_cm);
            }

            GlobalSingleton.CmdManager.Add(form.getTarget(),
                 (o, cb) =>
                 {
                     // Both helper variants go through the same worker as the interpolation path
                     // with a boundary.
                     wCreateInterpolatedMap(creator, db, cb);
                 });
        }

        /// <summary>
        /// obj must be a boxed double. The offset is 0, so only the scale factor applies.
        /// </summary>
        void wScalez(object obj, MGeom.progressCallback progress)
        {
            double scale = (double)obj;
            transformz(0, scale, progress);
        }

        /// <summary>
        /// obj must be a boxed double. It is multiplied by 100 before being passed as the offset,
        /// with scale 1. For example, 1.5 becomes an offset of 150.
        /// </summary>
        void wOffsetz(object obj, MGeom.progressCallback progress)
        {
            double offset_cm = (double)obj;

            transformz(offset_cm * 100, 1, progress);
        }

        /// <summary>
        /// Does nothing without a tree or database. After the database transform, the tree is reset
        /// and addChildren is posted to the main form with BeginInvoke, so this method returns
        /// before the children are rebuilt.
        /// </summary>
        void transformz(double offset_cm, double scale, MGeom.progressCallback progress)
        {
            if (tree == null)
                return;

            var db = tree.db;
            if (db == null)
                return;

            NaviModelBaseDBTools.transformz(db, offset_cm, scale, progress);

            tree?.Reset(GlobalSingleton.glp, true);

            GlobalSingleton.MF.BeginInvoke(new GlobalSingleton.voidDel(transformEnd));
        }

        private void transformEnd()
        {
            addChildren();
        }

        /// <summary>
        /// Returns true, after showing an error, when there is no OpenCL engine. A true result
        /// tells the caller to stop.
        /// </summary>
        private bool CheckIfCalcEngineIsNull()
        {
            if (calcEngine == null)
            {
                EMessageBox.ShowError("No OpenCL platform could be found. Please check if OpenCL is supported.", "OpenCL platform");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the OpenCL noise engine on first use and builds an EC3D cleaner for the given
        /// points. It then replaces any open EC3D form with a new docked one and logs how long
        /// setup took.
        /// </summary>
        public override void EC3DClean(List<EVector3D> points_cm)
        {
            var startTicksTime = Environment.TickCount;
            if (points_cm == null)
            {
                return;
            }
            if (calcEngine == null)
            {
                calcEngine = new NoiseCalcOpenCLEngine();
            }

            

            DBCleanEC3D cleanerEC3D = new DBCleanEC3D(points_cm, calcEngine, this);
            // When the cleaner fails, the engine is dropped so the next call creates a new one,
            // and any open EC3D form is closed.
            if (!cleanerEC3D.Success)
            {
                ec3dCleaningForm?.Close();
                calcEngine = null;
                return;
            }
            // Only one EC3D form is kept open, so the previous one is closed before a new one is
            // created.
            ec3dCleaningForm?.Close();

            try
            {
                EC3DSource source = new EC3DDtm(this, cleanerEC3D);
                ec3dCleaningForm = new EC3DForm(source);
                ec3dCleaningForm.Show(GlobalSingleton.MF.DockPanel);
            }
            catch (OutOfMemoryException)
            {
                // Too many points can exhaust memory while the source or form is built. The same
                // reset as for a failed cleaner applies, and the user is told to pick a smaller
                // area.
                ec3dCleaningForm?.Close();
                calcEngine = null;
                EMessageBox.ShowError("Please select a smaller area", "Too many points selected");
                return;
            }
            
            int endTickTimes = Environment.TickCount;
            // The tick difference is in milliseconds and is converted to TimeSpan ticks. For
            // example, 1500 ms gives 15,000,000 ticks, which is 1.5 s.
            GlobalSingleton.LogMessage("EC3D started in " + EUtil.formatTimeSpan(new TimeSpan((endTickTimes - startTicksTime) * TimeSpan.TicksPerMillisecond)));
        }

        public void EC3DCleaningCommit(DBCleanEC3D cleaner, MGeom.progressCallback cb)
        {

            // The method's text is used both as the cleaned region's name and as the key in the
            // database report.
            var cleanMethod = cleaner.method.ToString();
            
            var db = tree.db;
            if (db == null)
            {
                return;
            }

            // Retrieve all the points selected to be removed.
            var rejectedPointRecords = cleaner.GetCleanedPoints(true);
            var rejectedPointCount = rejectedPointRecords.Count;

            // If we have nothing to remove then there is no reason to save empty metadata to the survey (which just increases the size).
            if (rejectedPointCount == 0)
            {
                return;
            }

            // Remove the selected points.
            db.modifyPoints(rejectedPointRecords, null, false, cb, true);

            // Add data for the selected region in the metadata table.
            tree.Reset(GlobalSingleton.glp, true);
            // The tree is reset after the points change, before the region is recorded. A null
            // regionLine means no metadata is stored for this cleaning.
            var regionLine = tree.db.addCleanedRegion(cleanMethod, cleaner.regionLine);

            // Add information about the performed cleaning to metadata.
            var pointCount = cleaner.GetPointCount();
            // For example, 200 points with 50 rejected give "Accepted=150    75.00%" and
            // "Rejected=50    25.00%". The invariant culture always uses a point as the decimal
            // separator.
            var acceptedPointCount = pointCount - rejectedPointCount;
            var info = "";
            info += "Time=" + DateTime.Now.ToStringBB() + ";";
            info += "Total number of points=" + pointCount + ";";
            info += "Accepted=" + acceptedPointCount + "    " + (acceptedPointCount * (100.0 / pointCount)).ToString("F2", CultureInfo.InvariantCulture) + "%;";
            info += "Rejected=" + rejectedPointCount + "    " + (rejectedPointCount * (100.0 / pointCount)).ToString("F2", CultureInfo.InvariantCulture) + "%;";
            info += "Controller=Manual;";
            info += cleaner.method.GetMethodCleanInfo();

            if (regionLine != null)
            {
                db.setCleanedRegionInfo(regionLine.db_id, info);
            }

            db.report(cleanMethod + "= " + rejectedPointCount, null);
            // Hands the region line to planeCleanEnded, which adds it to the project tree when it
            // is not null.
            GlobalSingleton.invoke(new GlobalSingleton.simpleDel(planeCleanEnded), new object[] { regionLine });

            GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " EC-3D cleaned " + pointCount + " points with " + (pointCount - rejectedPointCount) + " accepted and " + rejectedPointCount + " rejected");

        }

        /// <summary>
        /// A null point list is ignored. Otherwise collecting the plane data is queued as a
        /// background "Plane Cleaning" command.
        /// </summary>
        public override void CleanPlane(List<EVector3D> points_cm, string name)
        {
            if (points_cm == null)
            {
                return;
            }

            GlobalSingleton.CmdManager.Add("Plane Cleaning",
                 (o, cb) =>
                 {
                     wCollectPlaneCleanData(points_cm, name, cb);
                 });
        }

        /// <summary>
        /// Runs on the command thread. A null result from DBCleanPlane.create ends the workflow,
        /// and otherwise the histogram step is marshalled to the main form.
        /// </summary>
        void wCollectPlaneCleanData(List<EVector3D> points_cm, string name, MGeom.progressCallback cb)
        {
            var cp = DBCleanPlane.create(points_cm, this, false);

            if (cp == null)
                return;

            GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => onCleanPlaneDataCollected(cp, name)));
        }


        /// <summary>
        /// Stops if no histogram can be computed. Only the view instance that getInstance returns
        /// gets the cleaning plane and fades to transparent, and every other view is restored. An
        /// open plane-cleaning form is reused with the new histogram.
        /// </summary>
        void onCleanPlaneDataCollected(DBCleanPlane cp, string name)
        {
            var histogram = cp.calcHistogram();
            if (histogram == null)
            {
                return;
            }

            var thisInstance = getInstance();
            foreach (var v in viewInstances)
            {
                if (v == thisInstance)
                {
                    v.animateToTransparent();
                    v.cleaningPlane = cp;
                }
                else
                    v.animateToPreviousTransparent();
            }

            if (PlaneCleaningForm.IsOpen())
                PlaneCleaningForm.setup(histogram, name);
            else
                PlaneCleaningForm.OpenInstance(this, histogram, name);


            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Fans the new accept range out to every view instance, but only the one holding a
        /// cleaning plane reacts.
        /// </summary>
        public void OnPlaneCleaningRangeChanged(PlaneCleaningForm sender, double d0, double d1)
        {
            foreach (var v in viewInstances)
                v.doRangeChange(sender, d0, d1);
        }

        /// <summary>
        /// Reclassifies the plane's points for the range d0 to d1 and shows the new counts. For
        /// example, 750 good and 250 bad give "750 (75.00%)" and "250 (25.00%)".
        /// </summary>
        void doRangeChange(PlaneCleaningForm sender, double d0, double d1)
        {
            if (cleaningPlane == null)
                return;

            cleaningPlane.reClean(d0, d1);
            var tot = cleaningPlane.numGood + cleaningPlane.numBad;
            var good = 100.0 * cleaningPlane.numGood / tot;
            var bad = 100.0 * cleaningPlane.numBad / tot;
            var goodStr = $"{EUtil.Format(cleaningPlane.numGood)} ({good.ToString("F2")}%)";
            var badStr = $"{EUtil.Format(cleaningPlane.numBad)} ({bad.ToString("F2")}%)";
            // A '|' separates the accepted part from the rejected part in the text passed to the
            // form.
            sender.setCustomText($"Accepted: {goodStr}|Rejected: {badStr}");
            GlobalSingleton.updateAllViews();
        }

        public override void CleanPlaneCanceled()
        {
            PlaneCleaningForm.CloseInstance();
        }

        /// <summary>
        /// Restores opacity and raw-point drawing on every view. By default it also clears the data
        /// model's input listener.
        /// </summary>
        public void OnPlaneCleaningFormClosing(bool disableInputListener=true)
        {
            foreach (var v in viewInstances)
                v.animateToPreviousTransparent();
            if (disableInputListener)
                GlobalSingleton.DataModel.SetInputListenerToNothing();
        }

        /// <summary>
        /// Each view that holds a cleaning plane queues its own commit command with that plane, and
        /// the plane is then cleared on the view. An open form is reset with a null histogram.
        /// </summary>
        public void ApplyPlaneCleaning(string name)
        {
            foreach (var v in viewInstances)
            {
                if (v.cleaningPlane != null)
                {
                    // The plane is captured in the argument array before the field is cleared, so
                    // the queued commit still gets it.
                    GlobalSingleton.addCommand("Apply Plane Cleaning", planeCleanCommit, new object[] { name, v.cleaningPlane });
                    v.cleaningPlane = null;
                }
            }
            if (PlaneCleaningForm.IsOpen())
                PlaneCleaningForm.setup(null, name);
        }

        /// <summary>
        /// Saves the settings only once. Further calls do nothing until
        /// animateToPreviousTransparent clears them, so the saved opacity is never overwritten by
        /// 0.3. Raw point drawing is switched off in the shared static parameters.
        /// </summary>
        void animateToTransparent()
        {
            if (preCleanSettings != null)
                return;
            EStaticParameters sp = GlobalSingleton.glp.StaticPar;
            preCleanSettings = new PreCleanSettings();
            preCleanSettings.sp = sp;
            preCleanSettings.drawRawPoints = sp.m_bDrawRawPoints;
            preCleanSettings.opacity = m_dOpacity;

            EAnimationManager.Instance().SetTarget(this, "Opacity", m_dOpacity, 0.3, 20);
            GlobalSingleton.glp.StaticPar.m_bDrawRawPoints = false;
        }
        /// <summary>
        /// Does nothing if nothing was saved. Otherwise it animates back to the saved opacity,
        /// restores the raw-point flag on the saved parameter object, and drops any pending
        /// cleaning plane.
        /// </summary>
        void animateToPreviousTransparent()
        {
            if (preCleanSettings == null)
                return;
            EAnimationManager.Instance()?.SetTarget(this, "Opacity", m_dOpacity, preCleanSettings.opacity, 20);

            preCleanSettings.sp.m_bDrawRawPoints = preCleanSettings?.drawRawPoints??false;
            preCleanSettings = null;

            cleaningPlane = null;
         }

        /// <summary>The opacity kept while setTransparency(true) holds; -1 when it does not.</summary>
        double opacityBeforeTransparency = -1;

        /// <summary>
        /// Lets tools see what lies under the surface: enabled animates the opacity to 0.3 (the
        /// first call keeps the opacity it had), disabled animates back to the kept opacity. Raw
        /// point drawing is left as it is.
        /// </summary>
        public void setTransparency(bool enabled)
        {
            if (enabled)
            {
                // Only the first enable records the opacity, so repeated enables keep the value
                // from before transparency.
                if (opacityBeforeTransparency < 0)
                    opacityBeforeTransparency = m_dOpacity;
                EAnimationManager.Instance().SetTarget(this, "Opacity", m_dOpacity, 0.3, 20);
            }
            else if (opacityBeforeTransparency >= 0)
            {
                EAnimationManager.Instance().SetTarget(this, "Opacity", m_dOpacity, opacityBeforeTransparency, 20);
                opacityBeforeTransparency = -1;
            }
        }

        /// <summary>
        /// args must be an object array holding the region name and then the DBCleanPlane. The
        /// method writes the plane's modified points, records the cleaned region, and refreshes
        /// every view's region list and tree. It then stores the cleaning parameters as metadata.
        /// </summary>
        void planeCleanCommit(object args, MGeom.progressCallback cb)
        {
            object[] objs = (object[])args;
            string name = (string)objs[0];
            DBCleanPlane cp =(DBCleanPlane)objs[1];
            var db = tree.db;
            if (db == null)
                return;

            db.modifyPoints(cp.getModifiedPoints(), null, false, cb, true);

            var regionLine = tree.db.addCleanedRegion(name, cp.regionLine);

            foreach (var v in viewInstances)
            {
                v.tree.db.updateRegionList();

                v.tree.Reset(GlobalSingleton.glp, true);
            }


            // Use Culture info such that we always have English style decimal with a point instead of a comma.
            string info = "";
            info += "Time=" + DateTime.Now.ToStringBB() + ";";
            info += "Accepted=" + cp.numGood + ";";
            info += "Rejected=" + cp.numBad + ";";
            // The limits are scaled by 0.01 and printed with three decimals. For example, minz_cm
            // 12.5 becomes "Min=0.125".
            info += "Min=" + (cp.minz_cm * 0.01).ToString("F3", CultureInfo.InvariantCulture) + "=Accept-distance above plane;";
            info += "Max=" + (cp.maxz_cm * 0.01).ToString("F3", CultureInfo.InvariantCulture) + "=Accept-distance below plane";

            if (regionLine != null)
                db.setCleanedRegionInfo(regionLine.db_id, info);

            // The report records the number of rejected points under the key HistogramCleaning.
            db.report("HistogramCleaning, numRejected=" + cp.numBad, null);

            GlobalSingleton.invoke(new GlobalSingleton.simpleDel(planeCleanEnded), new object[] { regionLine });
        }

        /// <summary>
        /// args must be an object array whose first element is the DataPolyline region line. A null
        /// line adds nothing to the project tree.
        /// </summary>
        void planeCleanEnded(object args)
        {
            var line = (DataPolyline)((object[])args)[0];
            if (line != null)
                addCleanedRegionToProjectTree(line);
        }

        /// <summary>
        /// Adds the recreate help line after the base class's help lines.
        /// </summary>
        public override void logWindowHelp(List<ENMSelectable.logHelpItem> Lines)
        {
            base.logWindowHelp(Lines);
            Lines.Add(new logHelpItem("dbsur recreate", "Recreate surface maps"));
        }

        /// <summary>
        /// Does nothing when there is no tree or database.
        /// </summary>
        void wOptimize(object obj, MGeom.progressCallback cb)
        {
            tree?.db?.pointDB.doOptimize(cb);
        }

        /// <summary>
        /// Returns true when a command is handled here. Commands that are not handled, including
        /// "dbsur" subcommands that do not return, go to the base class.
        /// </summary>
        public override bool logWindowCommand(String command, logWindowParams param)
        {
            bool r = true;
            if (command == "fastread")
            {
                DateTime d0 = DateTime.Now;
                GlobalSingleton.LogMessage("Created in " + (d0 - DateTime.Now).TotalSeconds + " seconds ");
                return false;
            }
            if (command == "dbsql")
            {
                // Opens a separate SQLite connection on the survey's database file and runs the
                // console text as one statement.
                SQLite db = new SQLite(tree.db.FileName);
                var sqlCmd = param.val;
                if (sqlCmd == ".schema")
                {
                    // ".schema" is an alias that lists the sqlite_master table.
                    sqlCmd = "SELECT * from sqlite_master;";
                }
                SQLite.SqlResult res = SQLite.SqlResult.ERROR;
                SQLite.Statement select = SQLite.Statement.create(db, sqlCmd);
                if (select != null)
                {
                    List<String[]> rows = new List<string[]>();
                    // Steps until the result is no longer ROW. The last result is logged below, or
                    // the connection's error message is logged when it is ERROR.
                    while ((res = select.step()) == SQLite.SqlResult.ROW)
                    {
                        String[] row = new string[select.getColumnCount()];
                        // Before the first data row, a row of column names and a row of "----"
                        // markers are added, so the table has two header lines.
                        if (rows.Count == 0)
                        {
                            for (int i = 0; i < row.Length; i++)
                            {
                                row[i] = select.getColumnName(i);
                            }
                            rows.Add(row);
                            row = new string[row.Length];
                            for (int i = 0; i < row.Length; i++)
                            {
                                row[i] = "----";
                            }
                            rows.Add(row);
                            row = new string[row.Length];
                        }
                        for (int i = 0; i < select.getColumnCount(); i++)
                        {
                            row[i] = select.getColumn_string(i);
                        }
                        rows.Add(row);
                    }
                    if (rows.Count > 0)
                    {
                        int numRows = rows.Count;
                        // The 200-row limit counts the two header lines as well.
                        if (numRows > 200)
                        {
                            rows.RemoveRange(200, rows.Count - 200);
                        }
                        // Each column's width is the longest text among the rows that are kept.
                        int[] maxChars = new int[rows[0].Length];
                        foreach (String[] row in rows)
                        {
                            for (int i = 0; i < row.Length; i++)
                            {
                                if (row[i].Length > maxChars[i])
                                {
                                    maxChars[i] = row[i].Length;
                                }
                            }
                        }
                        foreach (String[] row in rows)
                        {
                            String txt = "";
                            for (int i = 0; i < row.Length; i++)
                            {
                                if (i != 0)
                                    txt += "| ";
                                txt += row[i];
                                // The padding loop runs up to and including the width, so each
                                // cell gets at least one pad character. For example, "abc" in a
                                // 5-wide column gets three spaces.
                                if (row[i] == "----")
                                {
                                    for (int n = row[i].Length; n <= maxChars[i]; n++)
                                    {
                                        txt += "-";
                                    }
                                }
                                else
                                {
                                    for (int n = row[i].Length; n <= maxChars[i]; n++)
                                    {
                                        txt += " ";
                                    }
                                }
                            }
                            GlobalSingleton.LogMessage(txt);
                        }
                        // numRows holds the count from before truncation, so this reports the full
                        // number of rows.
                        if (numRows != rows.Count)
                        {
                            GlobalSingleton.LogMessage("Truncated.... " + numRows + " rows in total");
                        }
                    }
                    select?.Dispose();
                }
                String r1 = res.ToString();
                if (res == SQLite.SqlResult.ERROR)
                {
                    r1 = db.errorMessage();
                }
                GlobalSingleton.LogMessage("SQL (" + EModel.Name + "): " + r1);

                return true;
            }
            else if (command == "dbsur")
            {
                // The first parameter selects the "dbsur" subcommand.
                if (param[0] == "optimize")
                {
                    // Optimizing the point database is queued as a background command.
                    GlobalSingleton.addCommand("Optimize", wOptimize, null);

                    return true;
                }
                else if (param[0] == "treestat")
                {
                    // Logs each line of the tree's node dump.
                    tree.root.DEBUG_ALL_NODES(((s) =>
                    {
                        GlobalSingleton.LogMessage(s);
                    }),"");
                    return true;
                }
                else if (param[0] == "test")
                {
                    var datamodel = GetDataModel();
                    var geo = datamodel.GetGeodesy();
                }
                else if (param[0] == "freeze")
                {
                    // Each call switches the tree's FREEZE flag.
                    tree.FREEZE = !tree.FREEZE;
                    return true;
                }
                else if (param[0] == "export" && param.Length == 4)
                {
                    int x, y, level;
                    if (r && int.TryParse(param[1], out x) && int.TryParse(param[2], out y) && int.TryParse(param[3], out level))
                    {
                        DTMTileInfo ti = new DTMTileInfo()
                        {
                            tX = x,
                            tY = y,
                            level = level,
                            mapID = tree.m_currentGeometryMap.getMapFileID(tree.db)
                        };
                        // The tile is a flat array read in row order, so index i advances across
                        // each row of mapsize values.
                        int[] map = tree.db.loadMap(ti);
                        String fn = @"c:\NM_" + x + "_" + y + "_" + level + ".mat";
                        StreamWriter f = EFile.writeFile(fn);
                        f.WriteLine("# Created by NaviModel");
                        f.WriteLine("# name: heightMap");
                        f.WriteLine("# type: matrix");
                        f.WriteLine("# rows: " + tree.db.m_mapInfo.mapsize);
                        f.WriteLine("# columns: " + tree.db.m_mapInfo.mapsize);
                        int i = 0;
                        // x and y are reused as loop counters once the tile info has been built.
                        for (y = 0; y < tree.db.m_mapInfo.mapsize; y++)
                        {
                            String row = "";
                            for (x = 0; x < tree.db.m_mapInfo.mapsize; x++)
                            {
                                row += " " + (map[i++]);
                            }
                            f.WriteLine(row);
                        }
                        f.Close();
                        f.Dispose();
                        GlobalSingleton.LogMessage("Map exported to: " + fn);
                        return true;
                    }
                }
                else if (param[0] == "count")
                {
                    // Counts the loaded tree nodes by their flags. It then loads every level-32
                    // tile of the displayed surface and counts the cells that hold a value.
                    List<DBNode> nodes = new List<DBNode>();
                    tree.root.CollectNodes(nodes);
                    int exists = 0;
                    int prepared = 0;
                    foreach (DBNode n in nodes)
                    {
                        if (n.m_bExists) exists++;
                        if (n.m_bIsPrepared) prepared++;
                    }
                    GlobalSingleton.LogMessage("Loaded: " + nodes.Count + " Nodes " + exists + " Exists " + prepared + " Prepared ");
                    int surfaceID = m_currentGeometryMode.getMapFileID(tree.db);
                    List<int[]> rows = tree.db.getAllMaps(surfaceID);
                    long cellcount = 0;
                    long mapcount = 0;
                    DTMTileInfo ti = new DTMTileInfo() { level = 32, mapID = surfaceID };
                    foreach (int[] row in rows)
                    {
                        // Each row from getAllMaps holds tX, tY and the level in that order, and
                        // only leaf tiles are counted.
                        if (row[2] == 32)
                        {
                            ti.tX = row[0];
                            ti.tY = row[1];
                            int[] map = tree.db.loadMap(ti);
                            mapcount++;
                            foreach (int val in map)
                            {
                                // int.MinValue marks an empty cell.
                                if (val != int.MinValue)
                                    cellcount++;
                            }
                        }
                    }
                    GlobalSingleton.LogMessage("Total: " + mapcount + " Maps, with " + cellcount + " cells");
                    return true;
                }
                else if (param[0] == "autoclean")
                {
                    // After printing help, the command returns without running the cleaner.
                    if (param.Length == 2 && param[1] == "help")
                    {
                        GlobalSingleton.LogMessage("Auto Cleaner usage:");
                        GlobalSingleton.LogMessage("dbsur autoclean [DEV THR neighbors neighborDistance]");
                        GlobalSingleton.LogMessage("The autocleaner calculates a best fit local plane.");
                        GlobalSingleton.LogMessage("It evaluate each point based on its distance from the plane");
                        GlobalSingleton.LogMessage("DEV: points more than DEV times the standard deviation from the plane are marked as spikes");
                        GlobalSingleton.LogMessage("THR: points less than THR cm from the plane are never marked as spikes");
                        GlobalSingleton.LogMessage("neighbors: Number of local points required to form a local cluster");
                        GlobalSingleton.LogMessage("neighborDistance: maximum distance betweem points in a cluster");
                        GlobalSingleton.LogMessage("If a group of points is large enough, then they are not removed,");
                        GlobalSingleton.LogMessage("nomatter how far from the surface they are");
                        GlobalSingleton.LogMessage("default:   dbsur autoclean 5 50 10 20");
                        return true;
                    }
                    // The cleaner's own default settings apply unless all four values are given. A
                    // value that fails to parse becomes 0, because TryParse sets its output to the
                    // default on failure.
                    DBSurveyAutoCleaner cleaner = new DBSurveyAutoCleaner(tree);
                    if (param.Length > 4)
                    {
                        DBSurveyAutoCleaner.stddevCleaner.stddevCleanerSettings settings = new DBSurveyAutoCleaner.stddevCleaner.stddevCleanerSettings();
                        double.TryParse(param[1], out settings.stddevFactor);
                        double.TryParse(param[2], out settings.specialThreshold_cm);
                        int.TryParse(param[3], out settings.neighbors);
                        int.TryParse(param[4], out settings.neighborDistance);
                        cleaner.settings = settings;
                    }
                    // run waits for the tile workers it queues, so it runs as a control command on
                    // its own thread, not on a pool worker that they need.
                    GlobalSingleton.CmdManager.Add("Auto Clean control", cleaner.run, null, true);
                    return true;
                }
            }
            // Falls back to the base survey's console commands.
            return base.logWindowCommand(command, param);
        }
    }
}
