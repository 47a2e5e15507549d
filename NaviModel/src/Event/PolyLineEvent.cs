/*
 * Models a polyline event that is built point by point in centimetres and then stored as a centre
 * in metres plus relative offsets in centimetres. While the event is being created,
 * AddCreationPoint_cm fills both CreationPoints_cm and poly, and DrawGL draws a rubber band to the
 * mouse. UpgradeEvent then derives the centre, width, length and rotation, fills the relative
 * offsets and sets CreationPoints_cm to null. From then on, drawing, height sampling, rotation and
 * polyline export rebuild absolute points from Location_m and those offsets. Serialize stores only
 * the offsets and refills poly from them on load.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using NaviModel.Event;
using System;
using System.Collections.Generic;
using System.Linq;
using static Alvetro.Common.MGeometry.Geometry;

namespace NaviModel.Event
{
    /// <summary>
    /// An event composed of vertices
    /// </summary>
    public class PolyLineEvent : Event, IShapeGeometry, IEventBuilder
    {
        /// <summary>
        /// Offsets from the centre in cm with z held at 0; filled by UpgradeEvent or on load, and
        /// turned back into absolute points by adding Location_m*100.
        /// </summary>
        private List<EVector3D> relativeCoordinates_cm = new List<EVector3D>();
        /// <summary>
        /// Working polyline in cm that feeds the bounding box and size in UpgradeEvent and the
        /// result of GetLength.
        /// </summary>
        CaltaTec.EPolyline3D poly = new CaltaTec.EPolyline3D();

        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName() { return "PolyLineEvent"; }
        /// <summary>
        /// Ctor.
        /// </summary>
        public PolyLineEvent() : base()
        {
            this.Width = 0;
        }
        /// <summary>
        /// Ctor.
        /// </summary>
        public PolyLineEvent(string name) : base(name)
        {
            // Among these constructors only this one creates the creation list, which
            // AddCreationPoint_cm, canEnd and UpgradeEvent dereference.
            this.CreationPoints_cm = new List<EVector3D>();
            this.Width = 0;
        }

        public PolyLineEvent(string name, EVector3D location) : base(name, location)
        {
            this.Width = 0;
        }

        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            base.DrawGL(Glp);
            bool b1 = this.CreationPoints_cm != null;
            bool b2 = this.IsSelected(this) || this.areastyle != EventCollection.AreaStyle.Nothing;
            if (b1 || b2)
            {
                // While creating, the rubber band is drawn even when the event is neither selected
                // nor styled; the finished shape is drawn only when b2 holds.
                if (b1)
                {
                    EventPainter.drawRubberbandPolylineToMouse(Glp, this.CreationPoints_cm, false, isDraped());
                }
                else
                {
                    EventPainter.drawDrapedPolyline(Glp, this.Location_m, this.relativeCoordinates_cm, this.draped);
                }
            }
        }
        public override void DrawTransparentGL(CaltaTec.GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);
        }

        public override void UpgradeEvent()
        {
            base.UpgradeEvent();

            // this is not clever, but MGeometry does not offer these functions.
            EBoundingBox bb = new EBoundingBox();
            // The location centre comes from poly, which holds the same points as
            // CreationPoints_cm while creating.
            bb.Add(this.poly.m_vPoints);
            // Centre of the bounding box, so creation points (0,0) and (400,200) give a centre of
            // (200,100).
            var tmpLoc = bb.Center;
            if (draped)
            {
                BaseSurvey survey = this.GetDataModel().GetSurvey();
                if (survey != null)
                {
                    var z = survey.GetFastZ(tmpLoc.x, tmpLoc.y);
                    // Int32.MinValue from GetFastZ means no surface height was found, so the
                    // bounding-box z is kept.
                    if (z != Int32.MinValue)
                        tmpLoc.z = z;
                }
            }

            // Width and length come back in cm and are stored in metres; the rotation is stored
            // unchanged.
            LocalGeometry.getWidthAndHeightOfPolygon(this.poly.m_vPoints, out double w, out double l, out double r, out EVector3D tmpLocRO);
            this.Width = w * 0.01; this.Length = l * 0.01; this.Rotation = r;

            for (int i = 0; i < this.CreationPoints_cm.Count; i++)
            {
                // Offsets are taken against the possibly draped centre, so a point at (500,300)
                // with centre (200,100) is stored as (300,200,0).
                double easting = this.CreationPoints_cm[i].x - tmpLoc.x;
                double northing = this.CreationPoints_cm[i].y - tmpLoc.y;
                // Relative z is forced to 0, so heights come from Location_m or from draping.
                this.relativeCoordinates_cm.Add(new EVector3D(easting, northing, 0d));
            }

            // Set after the offsets are computed so that DrawGL switches from rubber-band to final
            // drawing once CreationPoints_cm is null.
            this.Location_m = tmpLoc * 0.01;
            this.CreationPoints_cm.Clear();
            this.CreationPoints_cm = null;
        }

        public override List<EVector3D> GetHeightMeasurePoints(int nNumberOfPoints)
        {
            List<EVector3D> Toreturn = new List<EVector3D>();
            List<EVector3D> Absolute = new List<EVector3D>();
            // Location_m is in metres, so it is scaled by 100 to match the cm offsets.
            EVector3D tmpLoc = this.Location_m * 100;
            double distance = 0;
            for (int i = 0; i < this.relativeCoordinates_cm.Count; i++)
            {
                Absolute.Add(new EVector3D(this.relativeCoordinates_cm[i].x + tmpLoc.x, this.relativeCoordinates_cm[i].y + tmpLoc.y, this.relativeCoordinates_cm[i].z + tmpLoc.z));
                if (Absolute.Count > 1)
                {
                    // Running sum of the 3D lengths of consecutive segments; a single point leaves
                    // it at 0.
                    distance = distance + Absolute[Absolute.Count - 1].Distance(Absolute[Absolute.Count - 2]);
                }
            }
            // Spacing is total 3D length divided by n; for example, 1000 cm with n = 10 gives
            // points every 100 cm.
            double length2Interpolate = distance / nNumberOfPoints;
            // The resulting points are copied into a new list; n must be non-zero for a finite
            // spacing.
            List<EVector3D> points = Geometry.interpolatePolyline(Absolute, length2Interpolate);
            Toreturn.AddRange(points);
            return Toreturn;
        }

        /// <summary>
        /// Adds a point during creation.
        /// </summary>
        public bool AddCreationPoint_cm(EVector3D point)
        {
            // Each point goes into both lists so that poly matches CreationPoints_cm when
            // UpgradeEvent reads it.
            this.CreationPoints_cm.Add(point);
            this.poly.Add(point);
            // Always false, so adding a point never finishes creation by itself; canEnd is checked
            // separately.
            return false;
        }

        public bool canEnd()
        {
            // At least two points, one segment, are needed before creation can end.
            return this.CreationPoints_cm.Count > 1;
        }

        /// <summary>
        /// Gets the length of the polyline.
        /// </summary>
        public override double GetLength()
        {
            // poly holds cm; after loading it holds relative points, and length does not depend on
            // the offset.
            return this.poly.getLength() * 0.01;
        }

        public override double GetRotation()
        {
            List<double> az = new List<double>();
            // The shape is requested with draping switched off, built from Location_m and the
            // stored offsets.
            List<EVector3D> points = EventPainter.getDrapedShape(this.Location_m, relativeCoordinates_cm, false);

            for (int i = 0; i < points.Count - 1; i++)
            {
                EVector3D point1 = points[i];
                EVector2D dir = new EVector2D(points[i + 1] - point1);
                // Unit direction of the segment, so segment length has no effect on the azimuth.
                EVector2D normal = dir.hat();
                // Each segment direction turned 180° gives one azimuth; the result is their plain
                // average, so opposite directions can cancel each other out.
                normal.rotateDEG(-180);
                double az1 = normal.anglexDEG();
                az.Add(az1);
            }
            if (az.Any())
            {
                return az.Average();
            }
            else
            {
                // Fewer than two points give no segments, so the rotation is 0.
                return 0;
            }
        }

        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // Reports an open single line whose points can't be edited or counted anew through the
            // collection.
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = false;
                pcp.isBoundary = false;
                pcp.isSingleLine = true;
                pcp.canChangeNumberOfPoints = false;
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                // Absolute points are built in cm and scaled by 0.01 so that the collection
                // receives metres.
                List<EVector3D> v_abs = this.getShape_abs_cm();
                pcp.addLine(this, Geometry.scale(v_abs, 0.01), this.GetLabel());
                return true;
            }

            return false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            EventHelp.serializeGeometry(ser, this.relativeCoordinates_cm);
            // Only loading refills poly; saving writes the offsets and leaves poly untouched.
            if (ser.IsLoading())
            {
                foreach (var rel_pt in this.relativeCoordinates_cm)
                {
                    // Rebuilds poly from the loaded relative points so that GetLength works after
                    // loading.
                    this.poly.Add(rel_pt);
                }
            }
        }

        public List<EVector3D> getShape_abs_cm()
        {
            List<EVector3D> vabs = new List<EVector3D>();

            // Location_m in metres becomes cm here, so a location of (10,20,0) with offset
            // (50,-30,0) gives (1050,1970,0).
            double loc_x = this.Location_m.x * 100;
            double loc_y = this.Location_m.y * 100;
            double loc_z = this.Location_m.z * 100;
            for (int i = 0; i < this.relativeCoordinates_cm.Count; i++)
            {
                EVector3D near_rel = relativeCoordinates_cm[i];
                var x = loc_x + near_rel.x;
                var y = loc_y + near_rel.y;
                var z = loc_z + near_rel.z;
                vabs.Add(new EVector3D(x, y, z));
            }

            return vabs;
        }
    }
}
