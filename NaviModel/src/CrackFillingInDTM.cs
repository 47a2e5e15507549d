/*
 * Estimates depths for void cells of a gridded depth model lying under a user-selected polyline by
 * fitting polynomials across each void, and previews the estimates as point overlays in the 3D
 * view. showForm registers the object for drawing and timer ticks and opens an AutoForm built by
 * ExposeGui; onTick watches the parameters and the camera position and queues prepareOverlay,
 * which runs at most once every two seconds. prepareOverlay walks the line in 0.2 m steps, and at
 * each void sample uses StartPointOnSide to find the void's edge on both sides and
 * fillInSidePoints to gather support depths beyond those edges, then evaluates the fitted
 * polynomial at void positions between the edges. Its results replace the lists that DrawGL
 * renders; wExecute sets a flag that stops both ticking and drawing, and closing the form
 * unregisters the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Alvetro.Common.DTM.Maps.DAL;
using Alvetro.Common.MGeometry;
using CaltaTec;
using SelroNor;
using Alvetro.Utils;
using System.Threading.Tasks;
using System.Threading;
using System.Security.Policy;
using NaviModel;
using Alvetro.Common.Utils;
using Alvetro.Common.Model;
using Alvetro.DBIO;
using Alvetro.Common.DTM.Maps;
using System.Reflection.Emit;

namespace NaviModel
{
    /// <summary>
    /// Hosts its own options form, receives timer ticks and draw callbacks from the data model, and
    /// runs as a command; the public fields double as form inputs.
    /// </summary>
    public class CrackFillingInDTM : SimpleCommand, AutoForm.Host, DataModel.TimerTarget, DataModel.DrawListener
    {
        
        /// <summary>
        /// Survey whose quad tree and current geometry map supply the cell size and depths for
        /// every lookup; it must be set before prepareOverlay runs.
        /// </summary>
        public DBSurvey sur;
        public PolylineCollectionParameters pcp;
        /// <summary>
        /// Selected polyline; its vertices are read in meters, and while it is null prepareOverlay
        /// only refreshes the views.
        /// </summary>
        public ENMSelectable line;
        /// <summary>
        /// Degree passed to Polynom.FitPolynomialAndGetValueAt for every void point.
        /// </summary>
        public int PolymonialDegree = 3;
        /// <summary>
        /// Corridor width in meters; StartPointOnSide gives up once it has walked more than twice
        /// this far from the line, so 10 gives a 20 m limit.
        /// </summary>
        public double CorridorLength = 10;
        /// <summary>
        /// Support points wanted on each side of a void; fillInSidePoints stops collecting once
        /// this many cells with depth were found.
        /// </summary>
        public int NumberOfPoints = 5;
        /// <summary>
        /// Nominal spacing in centimeters; fillInSidePoints divides it by a random factor of 90 to
        /// 109, so 60 gives steps of about 0.55 to 0.67 m.
        /// </summary>
        public int DistBetweenSupportPoints = 60;
        public int choice;
        public bool m_multiple = true;
        public bool m_ShowHint;
        private List<string> targets = new List<string>() { "interpolated_under_line_custom.map", "New Name" };
        public List<string> maptype = new List<string>();
        /// <summary>
        /// Cell size in meters, recomputed from the database's centimeter cell size at the start of
        /// every build; coordinates divided by it give cell indices.
        /// </summary>
        public double Cellsize_m = 0.2;
        public CreateMapHelper maphandler;
        public string target;
        public int m_NPoints = 5;
        /// <summary>
        /// Jump length used once, when the first step outward from a void edge lands on another
        /// void; scaled like DistBetweenSupportPoints but doubled.
        /// </summary>
        public int m_DeltaPoints = 75;
        public double m_temp = 2;
        public int m_tint = 1;
        public int m_iterateNumber = 2;
        /// <summary>
        /// Time of the last overlay build; prepareOverlay and onTick use it to allow at most one
        /// build every two seconds.
        /// </summary>
        public DateTime m_LastCalcTime;
        public string s = "Preview";
        /// <summary>
        /// Camera position in centimeters, refreshed by DrawGL each frame; it is part of the dirty
        /// check and limits the preview to points within 100 m.
        /// </summary>
        public EVector3D m_cameraPosition = new EVector3D();
        public EVector3D m_cameraLastPosition = new EVector3D();
        /// <summary>
        /// Set by wExecute; while true, onTick and DrawGL return at once.
        /// </summary>
        private bool running = false;
        /// <summary>
        /// Set when prepareOverlay was skipped by the throttle, so onTick requeues the build once
        /// two seconds have passed even if nothing changed; volatile because prepareOverlay writes
        /// it and onTick reads it.
        /// </summary>
        private volatile bool m_rebuildPending = false;

        /// <summary>
        /// Nested list containing the points used for fitting the polynomial
        /// </summary>
        private List<List<EVector3D>> profilePoints = new List<List<EVector3D>>();

        /// <summary>
        /// List containing the extrapolated points
        /// </summary>
        private List<EVector3D> crackPoints = new List<EVector3D>();

        /// <summary>
        /// List containing the "current points" on the line
        /// </summary>
        private List<EVector3D> curPos = new List<EVector3D>();

        /// <summary>
        /// Tracks the inputs that onTick watches, so a changed parameter or camera position
        /// triggers a rebuild.
        /// </summary>
        private DirtyCheck dc = new DirtyCheck();
        private DirtyCheck animCheck = new DirtyCheck();
        /// <summary>
        /// Builds the options form; AutoForm reads and writes the ref fields directly, and each
        /// numeric control gets an error text that is null while the value is valid.
        /// </summary>
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Section("Void area");
            if (m_ShowHint)
            {
                v.Label("Select line running along the centre of the void area");
            }
            // Read-only field showing the label of the selected line; its button lets the user
            // pick a line into the line field.
            v.StringButtonsReadOnly(
                "Line",
                new string[] { "..." },
                () => ObjectSelector.getLabel(line),
                (i) =>
                {
                    // Select
                    ObjectSelector.selectLine(ref line);
                });

            if (m_ShowHint)
            {
                v.Label("Corridor under line where to search for empty cells ");
            }
            v.Double("Width of void corridor under line", ref CorridorLength, "m", 1, CorridorLength > 0 ? null : "Value must be > 0");

            v.Section("Polynomial fitting");
            v.Int("Number of support points on each side", ref NumberOfPoints, "", 1, NumberOfPoints > 0 ? null : "Value must be > 0");
            v.Int("Separation between support points", ref DistBetweenSupportPoints, "cm", 1, DistBetweenSupportPoints > 0 ? null : "Value must be > 0");
            v.Int("Degree of polynomial", ref PolymonialDegree, "", 1, PolymonialDegree > 0 ? null : "Value must be > 0");
            v.Label("Use multiple polynomials will use multiple polynomials with different directions to find the depth");
            v.Check("Use multiple polynomials", ref m_multiple);
            if (m_multiple)
            {
                v.Int("Number of iterations", ref m_iterateNumber, "", 1, m_iterateNumber >= 0 ? null : "Value must be positive");
                if (m_ShowHint)
                {
                    v.Label("If the depth result varies for the polynomials a cell value is not assigned. Iteration will use the first result as input to the next iteration");
                }
            }


            v.Section("Maps");
            v.String("Target Name", ref target);
            if (m_ShowHint)
            {
                v.Label("Name of the new map where the depth values are copied into and the void cell get assigned an interpolated value");
            }

            v.Combo("Map to extrapolate from", ref choice, maptype);
            if (m_ShowHint)
            {
                v.Label("Name of the map where the depth values is read from");
            }
            // Assigned after the String control has run, so an emptied name is replaced by the
            // default map name.
            if (string.IsNullOrEmpty(target))
            {
                target = "interpolated_under_line_custom.map";
            }

            v.Section("Labels");
            v.Check("Show labels", ref m_ShowHint);
        }

        /// <summary>
        /// Turns on transparency, registers for drawing and ticks, and seeds the camera position so
        /// the first dirty check has a real value before any frame is drawn.
        /// </summary>
        public void showForm(GlobalSingleton.simpleDel mainThreadEndMethodOK, GlobalSingleton.simpleDel mainThreadEndMethodCancel)
        {

            GlobalSingleton.DataModel.applyTransparency(true);

            GlobalSingleton.DataModel.addDrawObject(this);
            GlobalSingleton.DataModel.addTimerTarget(this);
            m_cameraPosition = GlobalSingleton.glp.Camera.PositionENZ_cm;


            openForm(mainThreadEndMethodOK, mainThreadEndMethodCancel);
        }
        /// <summary>
        /// Opens the form non-modally; both buttons start the given end method through startThread
        /// and switch transparency back off.
        /// </summary>
        private void openForm(GlobalSingleton.simpleDel mainThreadEndMethodOK, GlobalSingleton.simpleDel mainThreadEndMethodCancel)
        {
            AutoForm a = new AutoForm(this, "Void Filling In DTM", 300, false, null, null, 600)
            {
                onOkClick = (e) =>
                {
                    startThread(mainThreadEndMethodOK);
                    GlobalSingleton.DataModel.applyTransparency(false);
                },
                onCancelClick = (e) =>
                {
                    startThread(mainThreadEndMethodCancel);
                    GlobalSingleton.DataModel.applyTransparency(false);
                }
            };

            // Shared by the close handler and the polling task; it becomes true on any close,
            // whether by OK, Cancel or the window itself.
            bool cancelClicked = false;
            a.FormClosed += (s, e) =>
            {
                cancelClicked = true;
            };

            a.Show(GlobalSingleton.MF, true);

            // Polls every 100 ms in the background and unregisters the overlay once the form has
            // closed, so this command stops being drawn and ticked.
            Task.Run(() =>
            {
                while (!cancelClicked)
                {
                    Thread.Sleep(100);
                }
                Kill();
            });
        }

        /// <summary>
        /// Undoes the registrations made in showForm.
        /// </summary>
        public void Kill()
        {
            GlobalSingleton.DataModel.removeDrawObject(this);
            GlobalSingleton.DataModel.removeTimerTarget(this);
        }

        ~CrackFillingInDTM()
        {
        }
        /// <summary>
        /// Runs on every data model timer tick and decides whether to queue a new overlay build.
        /// </summary>
        public void onTick()
        {
            if (running)
            {
                return;
            }
            dc.begin();
            dc.add(CorridorLength);
            dc.add(NumberOfPoints);
            dc.add(DistBetweenSupportPoints);
            dc.add(choice);
            dc.add(m_cameraPosition);
            dc.add(PolymonialDegree);
            // Rebuilds when a watched value changed, or when a throttled request is pending and
            // two seconds have passed since the last build.
            if (dc.isDirty() || (m_rebuildPending && (DateTime.Now - m_LastCalcTime).TotalSeconds >= 2))
            {
                m_rebuildPending = false;
                // Queues prepareOverlay through the command manager instead of computing inside
                // the tick.
                GlobalSingleton.CmdManager.Add("", prepareOverlay, null, true);
            }
        }

        /// <summary>
        /// Samples the selected line, finds void samples, fits a polynomial across each and
        /// collects estimated points and support points near the camera.
        /// </summary>
        private void prepareOverlay(object a, progressCallback cb)
        {
            TimeSpan timeSinceLastUpdate = DateTime.Now - m_LastCalcTime;

            // Throttle: a call within two seconds of the last build only marks a rebuild as
            // pending for onTick.
            if (timeSinceLastUpdate.TotalSeconds < 2)
            {
                m_rebuildPending = true;
                return;
            }

            m_LastCalcTime = DateTime.Now;

            // Database cell size is in centimeters, so 20 becomes 0.2 m.
            Cellsize_m = ((double)sur.tree.db.cellSize) * 0.01;

            // Results go into new lists that replace the shown ones only at the end, so DrawGL
            // keeps drawing the previous complete result meanwhile.
            List<List<EVector3D>> tempProfilePoints = new List<List<EVector3D>>();
            List<EVector3D> tempCrackPoints = new List<EVector3D>();

            m_cameraLastPosition = m_cameraPosition;

            if (line != null)
            {
                List<EVector3D> pointList = line.getPolylineCollectionLine();

                EVector2D start2D = new EVector2D(pointList[0]);        // start point of selected line in 2D
                EVector2D end2D = new EVector2D(pointList[1]);          // end point of selected line in 2D

                // Direction of the assumed crackperpendicular to selected line
                EVector2D direction = new EVector2D(end2D - start2D);
                // Unit length so later perpendicular offsets are in meters; the 180-degree turn
                // reverses it, which flips the side orthDirection points to.
                direction.normalize(1);
                direction.rotateDEG(180);

                double n = 5;       // number of points in one meter
                double lineL = 0;
                for (int ind = 0; ind < pointList.Count - 1; ind++)
                {
                    lineL += (pointList[ind] - pointList[ind + 1]).LengthXY;  // total length of the selected line
                }

                double totalPoints = lineL * n;     // total number of points sampled along the selected line

                double curPoint = 0;   // counter for the loop
                double curLength = 0;   // current length from start point of selected line
                int curIndex = 0;   // index for the pointList
                int curPosIndex = 0;

                int lvl;    // quad level connected to chosen cell size
                int index;      // index for the chosen quad level
                sur.tree.db.calculateQuadLevel(sur.tree.db.cellSize, out lvl, out index);

                pixelHandler pixel = new pixelHandler(lvl, sur.tree.db, sur.tree.db.getFileID(sur.m_currentGeometryMode.GetMapFilename(), false), true);
                
                
                // When iterating over cells under line starting point in meter is 1/n
                for (int q = 0; q < totalPoints - 1; q++)
                {
                    // Advances 0.2 m per sample; a 10 m line gives totalPoints 50 and 49 samples.
                    curPoint += 1 / n;
                    double curLineLength = (pointList[curIndex] - pointList[curIndex + 1]).LengthXY;  // case when changing between segments of linestring
                    // Once the distance walked passes the end of the current segment, moves to the
                    // next segment, restarts the per-segment counter and recomputes the side
                    // direction from that segment.
                    if (curPoint - curLength > curLineLength)
                    {
                        curPosIndex = 0;
                        curLength += curLineLength;
                        curIndex++;
                        direction = new EVector2D(pointList[curIndex + 1] - pointList[curIndex]);
                        direction.normalize(1);
                        direction.rotateDEG(180);
                    }
                    EVector3D lineSegmentDirection = pointList[curIndex + 1] - pointList[curIndex];
                    lineSegmentDirection.normalize(1);
                    // Position along the current segment is the counter times 0.2 m from the
                    // segment start, so each segment's samples begin at its first vertex.
                    EVector3D pointOnLine = pointList[curIndex] + lineSegmentDirection * 1.0 / n * curPosIndex;
                    curPosIndex++;

                    // curPos holds the samples in centimeters and is appended to on every build.
                    curPos.Add(new EVector3D(pointOnLine * 100));

                    // Magnitude of direction, used to keep orthDirection at unit length.
                    double length = Math.Sqrt(Math.Pow(direction.x, 2) + Math.Pow(direction.y, 2));

                    int x_middle, y_middle;
                    x_middle = (int)Math.Floor(pointOnLine.x / Cellsize_m);
                    y_middle = (int)Math.Floor(pointOnLine.y / Cellsize_m);

                    // Perpendicular to the line in the XY plane; its positive and negated forms
                    // give the two sides of the void.
                    EVector3D orthDirection = new EVector3D(-direction.y / length, direction.x / length, 0);
                    EVector3D lowestPoint = new EVector3D(), highestPoint = new EVector3D();

                    EVector3D cellSizeVec = new EVector3D(x_middle, y_middle, 0);
                    // Depth of the cell under the sample; int.MinValue marks a void cell, the only
                    // case that gets side points.
                    int localdepth = sur.tree.GetDTMZ(cellSizeVec, sur.tree.db.cellSize, sur.m_currentGeometryMode, pixel);

                    List<EVector3D> GoodPoints = new List<EVector3D>();
                    // void cell check
                    if (localdepth == int.MinValue)
                    {
                        // left direction
                        lowestPoint = StartPointOnSide(new EVector3D(pointOnLine.x, pointOnLine.y, 0), orthDirection, CorridorLength);
                        // No edge within the corridor on this side, so the sample is skipped;
                        // curPos already holds it.
                        if (lowestPoint == null)
                        {
                            continue;
                        }
                        // Left side points are inserted at the front, so GoodPoints runs from the
                        // far left inward to the edge.
                        GoodPoints = fillInSidePoints(GoodPoints, lowestPoint, orthDirection, true);

                        // right direction
                        highestPoint = StartPointOnSide(new EVector3D(pointOnLine.x, pointOnLine.y, 0), orthDirection * -1, CorridorLength);
                        if (highestPoint == null)
                        {
                            continue;
                        }
                        // Right side points are appended, so GoodPoints then spans the void from
                        // one side to the other.
                        GoodPoints = fillInSidePoints(GoodPoints, highestPoint, orthDirection * -1, false);
                    }

                    // For a sample whose cell has depth, both side points keep their default
                    // values and GoodPoints stays empty.
                    EVector3D returnMin = lowestPoint;
                    EVector3D returnMax = highestPoint;

                    // Edge points are in meters; multiplying by 100 puts the sampling segment in
                    // centimeters, like the camera.
                    EVector3D Min = returnMin * 100;
                    EVector3D Max = returnMax * 100;

                    List<EVector3D> allPnts = new List<EVector3D>();
                    EVector3D d = Max - Min;
                    // The sampling step is a fifth of a cell: with 20 cm cells delta is 4 cm, and
                    // edges 3 m apart give npoints 75.
                    double delta = sur.tree.db.cellSize * 0.2;
                    int npoints = (int)((double)d.Length / delta);
                    for (int npts = 0; npts < npoints; npts++)
                    {
                        double fac = (double)npts / npoints;
                        allPnts.Add(new EVector3D(Min.x + d.x * fac, Min.y + d.y * fac, 0));
                    }
                    allPnts.Add(new EVector3D(end2D.x, end2D.y, 0));
                    // Looks up depths for all sampled points in one call; afterwards each point's
                    // z is checked, with int.MinValue still marking a void.
                    sur.tree.GetDTMZ(allPnts, 0, allPnts.Count - 1, 0, null, sur.m_currentGeometryMode.GetMapFilename(), pixel);

                    List<EVector3D> pList = new List<EVector3D>();

                    for (int ind = 0; ind < allPnts.Count; ind++)
                    {
                        if (allPnts[ind].z != int.MinValue)
                        {
                            pList.Add(allPnts[ind]);
                        }
                    }
                    for (int ps = 0; ps < allPnts.Count; ps++)
                    {
                        if (allPnts[ps].z == int.MinValue)
                        {
                            // Points are scaled back to meters to match GoodPoints before the
                            // polynomial is evaluated there.
                            double depthFromPolynoimalAtExtrapoltionPoint = Polynom.FitPolynomialAndGetValueAt(GoodPoints, new EVector3D(allPnts[ps].x * 0.01, allPnts[ps].y * 0.01, allPnts[ps].z), this.PolymonialDegree);
                            allPnts[ps].z = depthFromPolynoimalAtExtrapoltionPoint;

                            // Keeps an estimate only when there are support points, it lies within
                            // 1e6 of the first support depth, and it is within 100 m (100_00 cm)
                            // of the camera.
                            if (GoodPoints.Count >= 1 && (Math.Abs(depthFromPolynoimalAtExtrapoltionPoint - GoodPoints[0].z) < 1e6) && (allPnts[ps] - m_cameraPosition).lenXY() < 100_00)
                            {
                                tempCrackPoints.Add(allPnts[ps]);
                            }
                        }
                    }

                    List<EVector3D> geometryPointList = new List<EVector3D>();
                    // Support points are converted to centimeters for drawing and kept only within
                    // 100 m of the camera; one list per sample keeps the profiles separate.
                    for (int i = 0; i < GoodPoints.Count; i++)
                    {
                        EVector3D pnt, point = new EVector3D(GoodPoints[i].x * 100, GoodPoints[i].y * 100, GoodPoints[i].z);
                        pnt = point;

                        double distFromCam = (pnt - m_cameraPosition).lenXY();
                        if ((pnt - m_cameraPosition).lenXY() < 100_00)
                        {
                            geometryPointList.Add(pnt);
                        }
                    }
                    // One list is added per sample that gets this far, including empty ones for
                    // samples whose cell has depth.
                    tempProfilePoints.Add(geometryPointList);
                }
                 // Swaps in the finished results with one reference assignment each.
                 profilePoints = tempProfilePoints;
                crackPoints = tempCrackPoints;

            }
            // Views are refreshed even when no line is selected.
            GlobalSingleton.updateAllViews();
        }


        /// <summary>
        /// Records the camera position each frame, then draws estimated points in green and the
        /// support profiles in alternating blue and red so neighbouring profiles stand apart.
        /// </summary>
        public void DrawGL(GLParameters glp)
        {
            if (running)
            {
                return;
            }
            m_cameraPosition = glp.Camera.PositionENZ_cm;
            // Nothing is drawn until more than two estimated points exist.
            if (crackPoints != null && crackPoints.Count > 2)
            {
                glp.DrawPointList(crackPoints, null, Color.Green, 3.0f);
            }
            if (profilePoints != null)
            {
                for (int q = 0; q < profilePoints.Count - 1; q++)
                {
                    if (profilePoints[q].Count > 2)
                    {
                        if (q % 2 == 0)
                        {
                            glp.DrawPointList(profilePoints[q], null, Color.Blue, 3.0f);
                        }
                        else
                        {
                            glp.DrawPointList(profilePoints[q], null, Color.Red, 3.0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function that returns endpoint of the line orthogonal to the selected line made out of cells containing depth values
        /// </summary>
        /// <param name="startPoint">startPoint Starting point of searching for a point or opposite endpoint of the line</param>
        /// <param name="corridorLength">corridorLength Length of corridor along orthogonal to the selected line</param>
        /// <param name="direction">direction Direction in which is checked for cells with depth values</param>
        /// <returns></returns>
        private EVector3D StartPointOnSide(EVector3D startPoint, EVector3D direction, double corridorLength)
        {
            // Starts at the sample on the line; the result is the last cell with depth found while
            // walking back toward the void, which is the void edge on this side to within 0.1 m.
            EVector3D tempPoint = startPoint;            // point that will be used for walking along line
            EVector3D returnPoint = startPoint;        // point that will be returned as soon as void cell is found or function returns null
            int retry = 0;

            int x = 0, y = 0;

            x = (int)Math.Floor(tempPoint.x / Cellsize_m);
            y = (int)Math.Floor(tempPoint.y / Cellsize_m);

            int lvl, ind;
            sur.tree.db.calculateQuadLevel(sur.tree.db.cellSize, out lvl, out ind);

            pixelHandler pixel = new pixelHandler(lvl, sur.tree.db, sur.tree.db.getFileID(sur.m_currentGeometryMode.GetMapFilename(), false), true);

            EVector3D cellSizeVec = new EVector3D(x, y, 0);
            int localdepth = sur.tree.GetDTMZ(cellSizeVec, sur.tree.db.cellSize, sur.m_currentGeometryMode, pixel);

            // Walks outward in 0.5 m steps while cells are void, up to 100 steps; with
            // CorridorLength 10 the distance check returns null at step 41 (20.5 m > 20 m), before
            // the step limit.
            while (localdepth == int.MinValue && retry < 100)
            {
                tempPoint += direction * 0.5;
                if ((tempPoint - startPoint).LengthXY > (2 * corridorLength))
                {
                    return null;
                }

                x = (int)Math.Floor(tempPoint.x / Cellsize_m);
                y = (int)Math.Floor(tempPoint.y / Cellsize_m);

                cellSizeVec = new EVector3D(x, y, 0);
                localdepth = sur.tree.GetDTMZ(cellSizeVec, sur.tree.db.cellSize, sur.m_currentGeometryMode, pixel);
                
                retry++;
            }
            
            retry = 0;
            
            // Steps back inward 0.1 m at a time until a void is hit or ten steps pass, keeping the
            // last position that had depth; a start cell that already has depth skips the outward
            // walk and comes straight here.
            while (localdepth != int.MinValue && retry < 10)
            {
                returnPoint = new EVector3D(tempPoint);
                tempPoint -= direction * 0.1;

                x = (int)Math.Floor(tempPoint.x / Cellsize_m);
                y = (int)Math.Floor(tempPoint.y / Cellsize_m);

                cellSizeVec = new EVector3D(x, y, 0);
                localdepth = sur.tree.GetDTMZ(cellSizeVec, sur.tree.db.cellSize, sur.m_currentGeometryMode, pixel);
                
                retry++;
            }
            return returnPoint;
        }

        /// <summary>
        /// Adds the edge point and up to NumberOfPoints support points beyond it, with their cell
        /// depths in z, to pointList and returns it, or returns a new empty list when too few are
        /// found; because the caller assigns the result back, an empty return also drops points
        /// gathered for the other side.
        /// </summary>
        private List<EVector3D> fillInSidePoints(List<EVector3D> pointList, EVector3D startPoint, EVector3D direction,bool firstTime)
        {
            int y;
            int x = (int)Math.Floor(startPoint.x / Cellsize_m);
            y = (int)Math.Floor(startPoint.y / Cellsize_m);

            EVector3D cellSizeVec = new EVector3D(x, y, 0);
            int cellSize = sur.tree.db.cellSize;
            GeometryMapDisplayer currentMap = sur.m_currentGeometryMode;

            int lvl, ind;
            sur.tree.db.calculateQuadLevel(sur.tree.db.cellSize, out lvl, out ind);

            pixelHandler pixel = new pixelHandler(lvl, sur.tree.db, sur.tree.db.getFileID(sur.m_currentGeometryMode.GetMapFilename(), false), true);

            int localdepth = sur.tree.GetDTMZ(cellSizeVec, cellSize, currentMap, pixel);

            EVector3D a = new EVector3D(startPoint);
            a.z = localdepth;
            pointList.Add(a);
            Random rand = new Random();  // variable for direction slightly shift
            // Random.Next excludes the upper bound, so fac is 90 to 109, which varies each step by
            // about ten percent.
            int fac = rand.Next(90,110); 
            // prevI starts unequal to i so the first pass steps away from the edge; after that the
            // position only advances following a pass that changed i.
            int i = 0,prevI = 1;

            while (i < NumberOfPoints)
            {
                // The step is DistBetweenSupportPoints divided by fac, turning centimeters into
                // roughly meters.
                if(prevI != i)
                startPoint += (direction * 1.0 / (float)fac * DistBetweenSupportPoints);
                a = new EVector3D(startPoint);
                fac = rand.Next(90, 110);
                prevI = i;
                // Only reachable when NumberOfPoints exceeds 26, since i must stay below it for
                // the loop to run.
                if (i > 25)
                {
                    return new List<EVector3D>();  // No point found
                }
                
                x = (int)Math.Floor(startPoint.x / Cellsize_m);
                y = (int)Math.Floor(startPoint.y / Cellsize_m);

                cellSizeVec = new EVector3D(x, y, 0);             
                localdepth = sur.tree.GetDTMZ(cellSizeVec, cellSize, currentMap, pixel);
                if (localdepth != int.MinValue)
                {
                    i++;
                    a.z = localdepth;
                    // The first side builds the list from the front and the second appends, giving
                    // one ordered profile across the void.
                    if (firstTime)
                    {
                        pointList.Insert(0, a);
                    }
                    else
                    {
                        pointList.Add(a);
                    }
                }
                else if(i == 0)
                {
                    // If the very first step lands on a void, reverses the direction and jumps
                    // about 1.4 to 1.7 m for the default 75, counting this as one point so it
                    // happens only once.
                    direction = new EVector3D(direction*-1);
                    startPoint += (direction * 2.0 / (float)fac * m_DeltaPoints);
                    i++;
                    continue;
                }
                else
                {
                    // A later void ends the collection: the list is kept if it holds more than two
                    // points, counting the edge point and any points from the other side.
                    if (pointList.Count > 2)
                    {
                        return pointList;   // Points found
                    }
                    return new List<EVector3D>();  // No point found
                }
            }
            return pointList;
        }

        /// <summary>
        /// Executing the command only sets running, which halts further overlay builds and drawing.
        /// </summary>
        public override void wExecute(progressCallback cb)
        {
            running = true;
        }
    }
}
