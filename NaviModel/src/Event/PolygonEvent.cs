/*
 * PolygonEvent keeps a polygon as vertex offsets in centimetres from Location_m, which is in
 * metres. Points are first collected in CreationPoints_cm and then turned into a closed ring of
 * relative offsets by UpgradeEvent, after which the creation list is dropped. getShape_abs_cm
 * converts the ring back to absolute centimetres for drawing, editing and hit tests, which
 * SolidEventGeometry caches by hash. Width and length come from the pair of vertices farthest
 * apart. Edits run through a PolygonEditor polled by a timer, and applyEdit writes the result
 * back.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ActionItems;
using CaltaTec;
using NaviModel.Event;
using System.Linq;
using static Alvetro.Common.MGeometry.Geometry;

namespace NaviModel.Event
{
    /// <summary>
    /// An event composed of vertices
    /// </summary>
    public class PolygonEvent : Event, IShapeGeometry, IEventBuilder
    {
        /// <summary>
        /// Holds a vertex pair and its distance; GetMaxPointDistance stores the squared distance
        /// first and takes the root only once at the end.
        /// </summary>
        private class PointDistance
        {
            public double Distance;
            public EVector3D p0;
            public EVector3D p1;

            public PointDistance(double distance, EVector3D p0, EVector3D p1)
            {
                Distance = distance;
                this.p0 = p0;
                this.p1 = p1;
            }
        }

        public override string GetTypeName() { return s_GetTypeName(); }

        public static string s_GetTypeName() { return "PolygonEvent"; }
        /// <summary>
        /// Render cache for the absolute outline; it also supplies the bounding box, the geometry
        /// hash and mouse hits.
        /// </summary>
        private SolidEventGeometry geometry = new SolidEventGeometry();
        /// <summary>
        /// Vertex offsets in centimetres from Location_m * 100; after UpgradeEvent or loading, the
        /// last entry repeats the first so the ring is closed.
        /// </summary>
        private List<EVector3D> relativeCoordinates_cm = new List<EVector3D>();
        private PolygonEditor editor = new PolygonEditor();

        /// <summary>
        /// Ctor.
        /// </summary>
        public PolygonEvent() : base() { }

        /// <summary>
        /// Ctor.
        /// </summary>
        public PolygonEvent(string name) : base(name)
        {
            // This constructor allocates CreationPoints_cm, so AddCreationPoint_cm and canEnd can
            // use it.
            this.CreationPoints_cm = new List<EVector3D>();
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        public PolygonEvent(string name, EVector3D location) : base(name, location) { }

        /// <summary>
        /// Ctor.
        /// </summary>
        public PolygonEvent(string name, EVector3D location_m, List<EVector3D> relativePoints_cm) : base(name, location_m)
        {
            // The caller's list is stored by reference, not copied, so later changes on either
            // side are shared.
            this.relativeCoordinates_cm = relativePoints_cm;
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        public PolygonEvent(string name, EVector3D location_m, List<EVector3D> relativePoints_cm, string imagePath) : base(name, location_m)
        {
            this.relativeCoordinates_cm = relativePoints_cm;
            this.imageDisplay.m_imagePath = imagePath;
        }

        /// <summary>
        /// Draw absolute geometry.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            // While Location_m is null, getShape_abs_cm returns a live preview that includes the
            // mouse position.
            this.geometry.drawabs(Glp, this, this.getShape_abs_cm(), draped, m_EventGui);
        }
        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);

        }

        public override EBoundingBox GetBoundingBox()
        {
            // bb is assigned only inside drawabs when the shape hash changes, so it is null until
            // a draw has set it.
            return this.geometry.bb;
        }

        public override int getGeometryHash()
        {
            return this.geometry.polyPainter.hash;
        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            return this.geometry.getmousetouch(glp, this);
        }

        public override void UpgradeEvent()
        {
            base.UpgradeEvent();

            // this is not clever, but MGeometry does not offer these functions.
            EBoundingBox bb = new EBoundingBox();
            // Centre of the creation points' bounding box, in centimetres; it becomes the
            // polygon's reference point.
            bb.Add(this.CreationPoints_cm);
            var tmpLoc = bb.Center;
            // For a draped event, the centre's z is replaced by the survey height there, unless
            // GetFastZ returns the Int32.MinValue marker.
            if (draped)
            {
                BaseSurvey survey = this.GetDataModel().GetSurvey();
                if (survey != null)
                {
                    var z = survey.GetFastZ(tmpLoc.x, tmpLoc.y);
                    if (z != Int32.MinValue)
                        tmpLoc.z = z;
                }
            }
            // Converts centimetres to metres, e.g. centre (12000, 3400, 150) gives Location_m
            // (120, 34, 1.5).
            this.Location_m = tmpLoc * 0.01;
            
            LocalGeometry.getWidthAndHeightOfPolygon(this.CreationPoints_cm, out double w, out double l, out double r, out EVector3D tmpLocRO);
            this.Width = w * 0.01; 
            this.Length = l * 0.01;
            this.Rotation = r;

            // Offsets are taken from tmpLoc including any draped z, so z offsets are relative to
            // the ground height at the centre.
            for (int i = 0; i < this.CreationPoints_cm.Count; i++)
            {
                double easting = this.CreationPoints_cm[i].x - tmpLoc.x;
                double northing = this.CreationPoints_cm[i].y - tmpLoc.y;
                double az = this.CreationPoints_cm[i].z - tmpLoc.z;
                this.relativeCoordinates_cm.Add(new EVector3D(easting, northing, az));
            }
            // Closes the ring with a copy of vertex 0; with no creation points, indexing [0]
            // throws.
            this.relativeCoordinates_cm.Add(new EVector3D(this.relativeCoordinates_cm[0]));

            this.CreationPoints_cm.Clear();
            // From here getShape_abs_cm must take its Location_m branch, because the creation list
            // no longer exists.
            this.CreationPoints_cm = null;

            // calcArea works in cm², and dividing by 10000 gives m²; Math.Abs removes any sign, so
            // a 200 × 300 cm rectangle gives 6 m².
            this.Area = Math.Abs(calcArea(this.relativeCoordinates_cm) / 10000);

            DynamicEventData.GetHeight(this);
            DynamicEventData.GetVolume(this);
        }
        
        /// <summary>
        /// This function get the points' cloud of the measurement. Clearly, based on the shape, the result will change.
        /// </summary>
        public override List<EVector3D> GetHeightMeasurePoints(int nNumberOfPoints)
        {
            // Rebuilds absolute vertices in centimetres, then samples a regular grid over their
            // bounding box.
            List<EVector3D> Toreturn = new List<EVector3D>();
            List<EVector3D> Absolute = new List<EVector3D>();
            EVector3D tmpLoc = this.Location_m * 100;
            for (int i = 0; i < this.relativeCoordinates_cm.Count; i++)
            {
                Absolute.Add(new EVector3D(this.relativeCoordinates_cm[i].x + tmpLoc.x, this.relativeCoordinates_cm[i].y + tmpLoc.y, this.relativeCoordinates_cm[i].z + tmpLoc.z));
            }

            //Polygon bounding Box
            EPolygon2D bbox = new EPolygon2D(Absolute);
            EBoundingBox BB = bbox.getBoundingBox();
            double stepX = (BB.xmax - BB.xmin) / nNumberOfPoints;
            double stepY = (BB.ymax - BB.ymin) / nNumberOfPoints;
            // The inclusive bounds give (n+1)² samples; with n = 4 and x from 0 to 400, x takes 0,
            // 100, 200, 300 and 400.
            for (int i = 0; i <= nNumberOfPoints; i++)
            {
                for (int j = 0; j <= nNumberOfPoints; j++)
                {
                    EVector2D tmpPoint = new EVector2D(i * stepX + BB.xmin, j * stepY + BB.ymin);
                    if (bbox.Contains(tmpPoint))
                    {
                        // Only samples inside the polygon are kept, with absolute x and y and z
                        // set to 0.
                        Toreturn.Add(new EVector3D(tmpPoint.x, tmpPoint.y, 0));
                    }
                }
            }
            return Toreturn;
        }

        /// <summary>
        /// Adds a point during creation.
        /// </summary>
        public bool AddCreationPoint_cm(EVector3D point)
        {
            // Always returns false, whatever the number of points collected.
            this.CreationPoints_cm.Add(point);
            return false;
        }

        public bool canEnd()
        {
            // At least two points are needed before creation may end.
            return this.CreationPoints_cm.Count > 1;
        }

        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                // Reports a closed boundary whose point count cannot change and to which no
                // changes can be applied.
                pcp.canApplyChanges = false;
                pcp.isBoundary = true;
                pcp.isSingleLine = false;
                pcp.canChangeNumberOfPoints = false;
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                // Shifts offsets to absolute centimetres, then scales by 0.01 so the line is
                // handed over in metres.
                List<EVector3D> v = new List<EVector3D>();
                for (int i = 0; i < this.relativeCoordinates_cm.Count; i++)
                {
                    v.Add(new EVector3D(this.relativeCoordinates_cm[i].x + (Location_m.x * 100), this.relativeCoordinates_cm[i].y + (Location_m.y * 100), this.relativeCoordinates_cm[i].z + (Location_m.z * 100)));
                }
                pcp.addLine(this, Geometry.scale(v, 0.01), this.GetLabel());
                return true;
            }

            return false;
        }

        /// <summary>
        /// This function calculates the maximum distance between couples of vertices within them we can find the width of the geometry
        /// </summary>
        public override double GetWidth()
        {
            // Measures across the longest chord, between the two vertices farthest apart. Vertices
            // between them by index lie on one side of the outline and the rest on the other, and
            // width is the largest perpendicular distance on each side, added together. Square
            // (0,0),(100,0),(100,100),(0,100), closed: the chord runs from vertex 0 to vertex 2,
            // and vertices 1 and 3 are each 70.7 away, giving 141.4 cm, or 1.414 m.
            PointDistance pdis = GetMaxPointDistance();
            double width = 0;
            if (pdis != null)
            {
                int p0 = relativeCoordinates_cm.IndexOf(pdis.p0);
                int p1 = relativeCoordinates_cm.IndexOf(pdis.p1);
                // This early return leaves Width and the drawn size line as they were.
                if (pdis.p0 == null || pdis.p1 == null || pdis.p0.equalTo(pdis.p1))
                    return 0;

                // Unit direction of the chord, used for the horizontal point-to-line distances.
                EVector3D uX = (pdis.p1 - pdis.p0).normalize();
                int minTrace = Math.Min(p0, p1);
                int maxTrace = Math.Max(p0, p1);

                int pq = minTrace, pk = minTrace;
                double maxWidthIn = 0, maxWidthOut = 0;
                for (int i = 0; i < relativeCoordinates_cm.Count; i++)
                {
                    double dist = relativeCoordinates_cm[i].HorizontalDistanceToLine(pdis.p0, uX);
                    if (i > minTrace && i < maxTrace)
                    {
                        if (dist > maxWidthIn)
                        {
                            maxWidthIn = dist;
                            pq = i;
                        }
                    }
                    else if (i < minTrace || i > maxTrace)
                    {
                        if (dist > maxWidthOut)
                        {
                            maxWidthOut = dist;
                            pk = i;
                        }
                    }
                }
                // If one side has no vertices, its maximum stays 0 and its point stays on the
                // chord.
                width = maxWidthIn + maxWidthOut;
                string name = "Width";
                // Removes any earlier "Width" size line so repeated calls do not stack lines.
                m_vDrawObjects.RemoveAll(x => x is SizeLineDrawObject && x.GetName().Equals(name));
                // Draws between the farthest vertex on each side, offset from relative to absolute
                // position.
                this.m_vDrawObjects.Add(new SizeLineDrawObject(this.GetLocation() * 100 + this.relativeCoordinates_cm[pq], this.GetLocation() * 100 + this.relativeCoordinates_cm[pk], System.Drawing.Color.BlueViolet, name));
            }
            // With no vertices, pdis is null and Width becomes 0.
            this.Width = width * 0.01;
            return this.Width;
        }

        /// <summary>
        /// This function calculates the length as the maximum horizontal distance between two vertices.
        /// </summary>
        public override double GetLength()
        {
            // Length is the horizontal distance between the same farthest pair used by GetWidth.
            PointDistance pdis = GetMaxPointDistance();
            if(pdis != null)
            {
                string name = "Length";
                // Replaces the previous "Length" size line, as GetWidth does for "Width".
                m_vDrawObjects.RemoveAll(x => x is SizeLineDrawObject && x.GetName().Equals(name));
                this.m_vDrawObjects.Add(new SizeLineDrawObject(this.GetLocation() * 100 + pdis.p0, this.GetLocation() * 100 + pdis.p1, System.Drawing.Color.Aquamarine, name));
                this.Length = pdis.Distance * 0.01;

                return this.Length;
            }
            // Reached only when there are no vertices; Length is left unchanged.
            return 0;
        }

        /// <summary>
        /// This function calculates the couple of vertices that are at maximum distance.
        /// </summary>
        private PointDistance GetMaxPointDistance()
        {
            // Starting far below zero means the first pair always wins, so a single vertex still
            // gives a pair at distance 0; null comes back only for an empty list.
            double MaxDistance = Int32.MinValue;
            PointDistance p = null;
            foreach (EVector3D p1 in relativeCoordinates_cm)
            {
                foreach (EVector3D p2 in relativeCoordinates_cm)
                {
                    // Compares squared horizontal distances over all ordered pairs, O(n²), with no
                    // root per pair; the strict > keeps the first pair found on ties.
                    double distance = p1.squaredHorizontalDistance(p2);
                    if (distance > MaxDistance)
                    {
                        p  = new PointDistance(distance, p1, p2);
                        MaxDistance = distance;
                    }

                        
                }
            }
            if (p != null)
                p.Distance = Math.Sqrt(p.Distance);
            return p;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            EventHelp.serializeGeometry(ser, this.relativeCoordinates_cm);
            // On load, a chain of two or more points whose ends differ is closed again, so the
            // ring rule holds for stored data too.
            if (ser.IsLoading() && this.relativeCoordinates_cm.Count > 1 && !this.relativeCoordinates_cm.First().equalTo(this.relativeCoordinates_cm.Last()))
                this.relativeCoordinates_cm.Add(new EVector3D(this.relativeCoordinates_cm[0]));
        }


        /// <summary>
        /// Provide an absolute vertex coordinate chain.
        /// </summary>
        public List<EVector3D> getShape_abs_cm()
        {
            EVector3D p0;
            List<EVector3D> v;

            // A null Location_m means creation is still in progress, and the points are already
            // absolute, so the origin is zero.
            if (this.Location_m == null)
            {
                p0 = new EVector3D();
                // ToList copies the creation points, so adding the mouse position and closing
                // point leaves the stored list untouched.
                v = this.CreationPoints_cm.ToList();

                v.Add(MouseTouchInfo.PositionAlways_cm);

                // close the loop.
                v.Add(v[0]);
                // The draped flag is refreshed on every preview build while creating.
                this.draped = this.isDraped();
            }
            else
            {
                p0 = this.Location_m * 100;
                v = this.relativeCoordinates_cm;
            }

            return build_abs(p0, v);
        }

        private static List<EVector3D> build_abs(EVector3D p0, List<EVector3D> vrel)
        {
            List<EVector3D> vabs = new List<EVector3D>();
            for (int i = 0; i < vrel.Count; i++)
            {
                EVector3D near_rel = vrel[i];
                // Null entries and entries equal to EVector3D.NaN are dropped, so the result can
                // be shorter than the input.
                if (near_rel != null && near_rel != EVector3D.NaN)
                {
                    var x = p0.x + near_rel.x;
                    var y = p0.y + near_rel.y;
                    var z = p0.z + near_rel.z;
                    vabs.Add(new EVector3D(x, y, z));
                }
            }

            return vabs;
        }

        /// <summary>
        /// Inverse of build_abs against the current Location_m, so the caller must set Location_m
        /// first.
        /// </summary>
        private List<EVector3D> toRelativeCoordinates(List<EVector3D> vabs)
        {
            List<EVector3D> vrel = new List<EVector3D>();
            double loc_x = this.Location_m.x * 100;
            double loc_y = this.Location_m.y * 100;
            double loc_z = this.Location_m.z * 100;
            
            for (int i = 0; i < vabs.Count; i++)
            {
                var x = vabs[i].x - loc_x;
                var y = vabs[i].y - loc_y;
                var z = vabs[i].z - loc_z;
                vrel.Add(new EVector3D(x, y, z));
            }
            if (isBoundary())
            {
                // A boundary ring missing its closing point gets it here, keeping the closed-ring
                // rule after edits.
                if(!vrel.isLoop())
                    vrel.makeLoop();
            }                
            return vrel;
        }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            ac.Add("Edit Polygon", this.onEdit);
        }

        private void onEdit()
        {
            // An edit already in progress is not restarted.
            if (this.editor.getEditLine() != null) return;
                
            this.editor.onEdit(this.getShape_abs_cm());
            // Polls the editor with a period of 500 until the edit ends.
            GlobalTimer.addTimerTarget(this.OnTimer, 500);            
        }

        private void OnTimer()
        {
            // The editor calls applyEdit with the edited absolute vertices; once it has no edit
            // line, polling stops.
            this.editor?.onTimer(this.applyEdit);
            if(this.editor.getEditLine() == null)
                GlobalTimer.removeTimerTarget(this);
        }

        private void applyEdit(List<EVector3D> v)
        {
            // v is in absolute centimetres; sizes are converted to metres and the area to m², as
            // in UpgradeEvent.
            LocalGeometry.getWidthAndHeightOfPolygon(v, out double w, out double l, out double r, out EVector3D ro);
            Width = w * 0.01; Length = l * 0.01; Rotation = r;
            Area = Math.Abs(calcArea(v) / 10000);

            // The reference point returned by the size routine becomes the new location; it must
            // be set before toRelativeCoordinates runs.
            Location_m = ro * 0.01;
            this.relativeCoordinates_cm = this.toRelativeCoordinates(v);
            this.OnPropertyChanged("applyEdit");

            // Tells the data model this event's geometry changed, after all properties are
            // updated.
            GlobalSingleton.DataModel.Notify(ENMSelectable.NotificationType.OnEventGeometryEdited, this);
        }
    }

    /// <summary>
    /// Rendered solid geometry.
    /// </summary>
    class SolidEventGeometry
    {
        /// <summary>
        /// Bounding box of the cached draped vertices; it is rebuilt only when the input hash
        /// changes.
        /// </summary>
        public EBoundingBox bb;
        public PolygonPainter polyPainter = new PolygonPainter();
        List<EVector3D> vabs;
        /// <summary>
        /// Hash of the last absolute chain drawn; it starts at 0.
        /// </summary>
        int hash;

        public SolidEventGeometry() { }

        public void drawabs(GLParameters glp, Event e, List<EVector3D> abs_cm, bool draped, EventGui m_EventGui)
        {
            // Re-drapes and resets the painter only when the chain's hash differs, so an unchanged
            // shape reuses its cache each frame.
            int hash_abs = Geometry.calculateHash(abs_cm);
            if (hash_abs != this.hash)
            {
                hash = hash_abs;
                // A zero origin is passed because abs_cm is already absolute.
                this.vabs = EventPainter.getDrapedShape(new EVector3D(), abs_cm, draped);
                this.bb = new EBoundingBox();
                this.bb.Add(this.vabs);

                this.polyPainter.setPolygon(this.vabs);
            }

            // Culled shapes skip all drawing, but the cache update above still runs.
            if (isOutsideView(glp, this.bb))
                return;

            if (e.IsSelected() || e.areastyle != EventCollection.AreaStyle.Nothing)
            {
                // Colour order: white by default, then the GUI symbol colour, and yellow whenever
                // the event is selected or under the mouse.
                bool mouseHit = e.IsSelected() || MouseTouchInfo.isMouseTouched(e);
                var col = System.Drawing.Color.White;
                if (m_EventGui != null)
                {
                    col = m_EventGui.SymbolColor;
                }
                if (mouseHit)
                {
                    col = System.Drawing.Color.Yellow;
                }


                // Edge draws only the outline, and Fill draws a transparent fill in the chosen
                // colour.
                if (e.areastyle == EventCollection.AreaStyle.Edge)
                {
                    glp.DrawPolyline(this.vabs);
                }
                if (e.areastyle == EventCollection.AreaStyle.Fill)
                {
                    this.polyPainter.DrawTransparentGL(glp, col);
                }


            }
        }

        /// <summary>
        /// Return mouse hit point based on absolute geometry, if not applicable returns null.
        /// </summary>
        public TouchedObject getmousetouch(GLParameters glp, Event e)
        {
            if (this.polyPainter == null)
                return null;

            // Hit testing uses the painter's last polygon, so it reflects the most recent draw.
            EVector3D p = this.polyPainter.getMouseTouch(glp);
            if (p == null)
                return null;

            return new TouchedObject(p, e);
        }

        private static bool isOutsideView(GLParameters Glp, EBoundingBox bb)
        {
            // A shape is treated as invisible if it lies outside the camera or its diagonal
            // projects to under 8 on screen.
            if (Glp.Camera.CalculateClipCode(bb) == ECamera.ClipCode.Outside)
                return true;

            var xSize = Glp.Camera.ScreenSize_px(bb.Diagonal(), bb.Center);
            if (xSize < 8)
                return true;

            return false;
        }
    }
}
