/*
 * A rectangular event that is created with two points. While it is being created, getShape_abs_cm
 * builds a preview outline from the first creation point to the current mouse position.
 * UpgradeEvent then turns the creation points into a centre location, length, width and rotation,
 * and later outlines are built from those values. getShape_abs_cm picks between the two modes by
 * whether Location_m is null. Drawing, hit testing, the bounding box and the geometry hash all go
 * through one SolidEventGeometry. Creation points and outlines are in centimetres, while
 * Location_m, Length and Width are in metres.
 */
using System;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel.Event
{
    public class EasyRectangleEvent : Event, IShapeGeometry, IEventBuilder
    {
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static new string s_GetTypeName()
        {
            return "EasyRectangleEvent";
        }


        /// <summary>
        /// The bounding box, hash and touch tests all read this one object, which drawing fills
        /// from getShape_abs_cm.
        /// </summary>
        private SolidEventGeometry geometry = new SolidEventGeometry();
        public EasyRectangleEvent()
        {

        }

        public EasyRectangleEvent(string name)
            : base(name)
        {
            // Only this constructor creates the list; AddCreationPoint_cm adds to it.
            CreationPoints_cm = new List<EVector3D>() { };
        }

        public EasyRectangleEvent(string name, EVector3D p)
            : base(name, p)
        {
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            geometry.drawabs(Glp, this, getShape_abs_cm(), draped, m_EventGui);
        }

        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);
        }
        public override EBoundingBox GetBoundingBox()
        {
            return geometry.bb;
        }
        public override int getGeometryHash()
        {
            return geometry.polyPainter.hash;
        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            return geometry.getmousetouch(glp, this);
        }
        /// <summary>
        /// Builds a closed outline with five points: start, (end.x, start.y), end, (start.x,
        /// end.y), then start again. For example, start (0,0,5) and end (200,100,7) give (0,0,5),
        /// (200,0,7), (200,100,7), (0,100,7), (0,0,5). The list is empty if there is no creation
        /// point or either point is null.
        /// </summary>
        private static List<EVector3D> getCreationShape(IList<EVector3D> CreationPoints_cm)
        {

            var r = new List<EVector3D>();
            if (CreationPoints_cm.Count > 0)
            {
                var start = CreationPoints_cm[0];
                var end = MouseTouchInfo.Position_cm;
                if (start != null && end != null)
                {
                    r.Add(new EVector3D(start.x, start.y, start.z));
                    r.Add(new EVector3D(end.x, start.y, end.z));
                    r.Add(new EVector3D(end.x, end.y, end.z));
                    r.Add(new EVector3D(start.x, end.y, end.z));
                    r.Add(new EVector3D(r[0]));
                }

            }
            return r;
        }

        public override void UpgradeEvent()
        {
            base.UpgradeEvent();
            var mBox = new EBoundingBox();
            mBox.Add(CreationPoints_cm);
            var mCenter = mBox.Center;
            // For a draped event, the centre height comes from the survey, and int.MinValue from
            // GetFastZ means no height is available.
            if (draped)
            {

                BaseSurvey bs = GetDataModel().GetSurvey();
                if (bs != null)
                {
                    var c = bs.GetFastZ(mCenter.x, mCenter.y);
                    if (c != int.MinValue)
                        mCenter.z = c;
                }
            }
            Location_m = mCenter * 1e-2;

            // The longer side becomes Length. For example, points (0,0) and (300,100) cm give a =
            // 100 and b = 300, so Length is 3 m, Width is 1 m and Rotation is 90.
            if (CreationPoints_cm.Count > 1)
            {
                var a = Math.Abs(CreationPoints_cm[0].y - CreationPoints_cm[1].y);
                var b = Math.Abs(CreationPoints_cm[0].x - CreationPoints_cm[1].x);
                if (a > b)
                {
                    this.Length = a * 1e-2;
                    this.Width = b * 1e-2;

                }
                else
                {
                    this.Length = (b) * 1e-2;
                    this.Width = (a) * 1e-2;
                    this.Rotation = 90;
                }

                // After this, the shape is described only by Location_m, Length, Width and
                // Rotation, so getShape_abs_cm no longer uses creation points.
                this.CreationPoints_cm.Clear();
                this.CreationPoints_cm = null;
                // Area is in square metres because Width and Length are already in metres.
                this.Area = this.Width * this.Length;
                DynamicEventData.GetHeight(this);
                DynamicEventData.GetVolume(this);
            }
        }

        /// <summary>
        /// Builds a grid of sample points in centimetres, spread over Width and Length around the
        /// centre, rotated by Rotation, with z set to 0. x runs from -r/2 to r/2 - 1 and y from
        /// -r/2 to r/2. For example, r = 4 gives x in -2..1 and y in -2..2, which is 20 points.
        /// </summary>
        public override List<EVector3D> GetHeightMeasurePoints(int nNumberOfPoints)
        {
            List<EVector3D> trackPoints = new List<EVector3D>();
            int r = nNumberOfPoints;
            double x_step = Width * 100 / r;
            double y_step = Length * 100 / r;

            for (int x = -r / 2; x < r / 2; x++)
            {
                for (int y = -r / 2; y <= r / 2; y++)
                {
                    EVector2D p = new EVector2D((x) * x_step, (y) * y_step);
                    p.rotateDEG(Rotation);
                    p.x += Location_m.x * 100;
                    p.y += Location_m.y * 100;

                    trackPoints.Add(new EVector3D(p.x, p.y, 0));
                }
            }
            return trackPoints;
        }

        public override double GetWidth()
        {
            return Width;
        }

        public override double GetLength()
        {
            return Length;
        }

        public override void SetLength(double dLength)
        {
            Length = dLength;
        }

        public override double GetRotation()
        {
            return Rotation;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }

        public bool AddCreationPoint_cm(EVector3D point)
        {
            CreationPoints_cm.Add(point);
            // Returns true when the second point arrives, which completes creation.
            return CreationPoints_cm.Count == 2;
        }

        /// <summary>
        /// Creation cannot end early: it always returns false, so only the second point completes
        /// it.
        /// </summary>
        public bool canEnd()
        { return false; }

        public List<EVector3D> getShape_abs_cm()
        {
            // While there is no location, this returns the creation preview and also refreshes
            // draped from isDraped.
            if (Location_m == null)
            {
                var r = getCreationShape(this.CreationPoints_cm);
                this.draped = isDraped();
                return r;
            }
            var p0 = Location_m * 100;
            return this.getShape_rel().Select(k => k + p0).ToList();
        }

        List<EVector3D> getShape_rel()
        {
            return EventHelp.getRectShape_rel(Width, Length, Rotation);
        }

        /// <summary>
        /// Reports a closed boundary that cannot be edited, or adds the absolute outline scaled to
        /// metres with the event label. Any other task returns false.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = false;
                pcp.isBoundary = true;
                pcp.isSingleLine = false;
                pcp.canChangeNumberOfPoints = false;

                return true;

            }
            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                var r = getShape_abs_cm();

                pcp.addLine(this, r.scale(1e-2), GetLabel());

                return true;
            }
            return false;
        }
    }

}
