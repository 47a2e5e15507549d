/*
 * Models a rotated rectangular event in two phases. While it is being created, clicked points in
 * centimetres are collected through AddCreationPoint_cm, and getShape_abs_cm previews a rectangle
 * from them plus the live mouse position. UpgradeEvent then turns the points into Length and Width
 * in metres, Area, a centre Location_m and a Rotation in degrees, and discards the points. After
 * that, the outline, corners and height-sampling grid are rebuilt from Width, Length, Rotation and
 * Location_m, while drawing, picking and the bounding box go through one shared SolidEventGeometry
 * instance.
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Event
{
    public class RectangleEvent : Event, IShapeGeometry, IEventBuilder
    {
        /// <summary>
        /// Sentinel height compared against survey lookups; a result equal to it leaves the
        /// existing z untouched.
        /// </summary>
        private const double NullZ = -2147483648d;

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "RectangleEvent";
        }

        /// <summary>
        /// Shared by DrawGL, GetBoundingBox, getGeometryHash and GetMouseTouchPoint, so the last
        /// three read state from the same object DrawGL draws with.
        /// </summary>
        private SolidEventGeometry geometry = new SolidEventGeometry();

        /// <summary>
        /// Leaves CreationPoints_cm unset; the name constructor creates the empty list that
        /// AddCreationPoint_cm appends to, this one does not.
        /// </summary>
        public RectangleEvent() : base() { }

        public RectangleEvent(string name) : base(name)
        {
            CreationPoints_cm = new List<EVector3D>();
        }

        /// <summary>
        /// Sets the finished dimensions directly in metres and degrees, without the click-based
        /// creation that UpgradeEvent completes.
        /// </summary>
        public RectangleEvent(string name, EVector3D location, double width, double length, double rotation) : base(name, location)
        {
            this.Width = width;
            this.Length = length;
            this.Rotation = rotation;
        }

        /// <summary>
        /// Returns the distance from p0 to the line through offset along ray, negated when p0 lies
        /// on the side normal points to or on the line itself. Example: a point 50 cm off the line
        /// on the normal side gives -50, on the other side +50.
        /// </summary>
        public double GetDistanceToPoint(EVector3D p0, EVector3D offset, EVector3D ray, EVector3D normal)
        {
            double a = p0.DistanceToLine(offset, ray);
            int sign = 1;
            if ((p0-offset).dot(normal) >= 0)
            {
                sign = -1;
            }
            return  a * sign;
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
        /// Builds the preview outline while the event is being drawn: the stored clicks plus the
        /// current mouse position, closed by repeating the first point. Returns an empty list when
        /// there are no clicks or no mouse position.
        /// </summary>
        private static List<EVector3D> getCreationShape(IList<EVector3D> CreationPoints_cm)
        {
            var shape = new List<EVector3D>();

            if (CreationPoints_cm == null || CreationPoints_cm.Count == 0)
            {
                return shape;
            }

            List<EVector3D> points = new List<EVector3D>();
            foreach (var p in CreationPoints_cm)
            {
                points.Add(p);
            }
            var mouse = MouseTouchInfo.Position_cm;
            
            if (mouse == null) return shape;
            points.Add(mouse);
            
            // One click plus the mouse gives only a closed two-point line along the baseline.
            if (points.Count == 2)
            {
                shape.Add(points[0]);
                shape.Add(points[1]);
                shape.Add(shape[0]);
            }
            else if (points.Count >= 2)
            {
                // Reached with three or more points. The baseline from the first to the second
                // point is flattened, the third and fourth points are projected onto n to give
                // side offsets a and b, and the four corners span the baseline between both
                // offsets. With three points b stays 0, so the preview runs from the baseline to
                // the third point's offset.
                var dir = points[1] - points[0];
                dir.z = 0;
                var n = dir.normalize().hat();
                double a = 0;
                double b = 0;
                if (points.Count > 2)
                {
                    a = n.dot(points[2] - points[0]);
                }
                if (points.Count > 3)
                {
                    b = n.dot(points[3] - points[0]);
                }
                shape.Add(points[0] + n * a);
                shape.Add(points[0] + n * b);
                shape.Add(points[1] + n * b);
                shape.Add(points[1] + n * a);
                shape.Add(shape[0]);
            }
            return shape;
        }


        /// <summary>
        /// Converts the four creation points, in centimetres, into the final rectangle. Points 0
        /// and 1 form the length baseline; points 2 and 3 mark the width on the same or opposite
        /// sides of it.
        /// </summary>
        public override void UpgradeEvent()
        {
            base.UpgradeEvent();
            if (CreationPoints_cm.Count > 1)
            {
                Length = CreationPoints_cm[0].Distance(CreationPoints_cm[1]) *0.01 ;

                var WidthBase = CreationPoints_cm[0];
                var LengthBase = CreationPoints_cm[1];

                var LengthDirection = new EVector3D(WidthBase.x, WidthBase.y, 0);//flat
                LengthDirection -= new EVector3D(LengthBase.x, LengthBase.y, 0);
                LengthDirection.normalize();//relative
                var WidthDirection = LengthDirection.rotate(90, new EVector3D(0, 0, 1));
                WidthDirection.normalize();
                var otherWPoint = new EVector3D(CreationPoints_cm[2].x, CreationPoints_cm[2].y, 0);//flat
                var otherW2Point = new EVector3D(CreationPoints_cm[3].x, CreationPoints_cm[3].y, 0);//flat
                var worldPoint = new EVector3D(CreationPoints_cm[0].x, CreationPoints_cm[0].y, 0);
                // Signed offsets of points 2 and 3 from the baseline, using the sign rule of
                // GetDistanceToPoint.
                double wd1 = GetDistanceToPoint(otherWPoint, worldPoint, LengthDirection, WidthDirection);
                double wd2 = GetDistanceToPoint(otherW2Point, worldPoint, LengthDirection, WidthDirection);
                // On the same side only point 2 counts; on opposite sides both add up. Example:
                // offsets 300 and -100 cm give a width of 4 m, offsets 300 and 100 give 3 m.
                if (wd1 * wd2 >= 0) wd2 = 0;
                Width = (Math.Abs(wd1) + Math.Abs(wd2)) * 0.01;
                Area = Width * Length;

                var middle = new EVector3D();
                middle += CreationPoints_cm[0];
                middle += CreationPoints_cm[1];
                middle /= 2;

                // The centre is the baseline midpoint moved across by the mean of both offsets;
                // subtracting WidthDirection times a signed offset moves toward that point's side.
                // With offsets 300 and -100 the centre sits 100 cm from the midpoint, halfway
                // across the 400 cm band.
                var location = new EVector3D();
                location += middle - WidthDirection * wd1;
                location += middle - WidthDirection * wd2;
                location /= 2;
                // Draped events take the centre height from the survey when one exists and returns
                // a real value; otherwise z stays as computed from the baseline midpoint.
                if(draped)
                {
                    var i = GetDataModel().GetSurvey();
                    if (i != null)
                    {
                        var z = i.GetFastZ(location.x, location.y);
                        if (z != NullZ)
                        {
                            location.z = z;
                        }
                    }
                }
                Location_m = location * .01;


                EVector2D orientationEvent = new EVector2D(WidthDirection.x, WidthDirection.y);
                orientationEvent.rotateDEG(-180);
                this.Rotation = 360 - orientationEvent.anglexDEG();
                // Keeps Length as the longer side; swapping adds 90 degrees so the rectangle keeps
                // the same footprint.
                if (this.Width > this.Length)
                {
                    var tmp = this.Length;
                    this.Length = this.Width;
                    this.Width = tmp;
                    this.Rotation += 90;
                }

                // Brings Rotation into [0, 360), e.g. 450 becomes 90 and -30 becomes 330.
                while (this.Rotation >= 360)
                {
                    this.Rotation -= 360;
                }

                while (this.Rotation < 0)
                {
                    this.Rotation += 360;
                }
                
                // The creation points are discarded here, and the height and volume calls run only
                // after every dimension and the location are set.
                CreationPoints_cm.Clear();
                CreationPoints_cm = null;
                DynamicEventData.GetHeight(this);
                DynamicEventData.GetVolume(this);
            }
        }

        /// <summary>
        /// Samples a grid over the rectangle in centimetres, with step Width/n across and Length/n
        /// along. Rows run from -n/2 up to but excluding n/2, columns include n/2; with n = 4 that
        /// is 4 rows by 5 columns, 20 points. Each point is turned by -Rotation about the centre
        /// and moved to Location_m.
        /// </summary>
        public override List<EVector3D> GetHeightMeasurePoints(int nNumberOfPoints)
        {
            var points = new List<EVector3D>();
            int n = nNumberOfPoints;
            double dYStep = Width * 100 / n;
            double dXStep = Length * 100 / n;
            for (int i = -n / 2; i < n / 2; i++)
            {
                for (int j = -n / 2; j <= n / 2; j++)
                {
                    EVector2D moving_point = new EVector2D(j * dYStep, i * dXStep);
                    moving_point.rotateDEG(-this.Rotation);
                    moving_point.x += this.Location_m.x * 100;
                    moving_point.y += this.Location_m.y * 100;
                    points.Add(new EVector3D(moving_point.x, moving_point.y, 0));//NOTE: Not sets Z component here
                }
            }
            return points;
        }

        /// <summary>
        /// Returns the four corners in absolute centimetres, starting at the location height and
        /// replacing each z with the survey's terrain height at that corner when a real value is
        /// found.
        /// </summary>
        public void GetCornersAbs(out EVector3D TL, out EVector3D TR, out EVector3D BR, out EVector3D BL)
        {
            EVector2D TLv, TRv, BRv, BLv;
            GetCorners(out TLv, out TRv, out BRv, out BLv);
            var loc = new EVector2D(this.Location_m) * 100;
            TLv += loc;
            TRv += loc;
            BRv += loc;
            BLv += loc;
            TL = new EVector3D(TLv, this.Location_m.z * 100);
            TR = new EVector3D(TRv, this.Location_m.z * 100);
            BR = new EVector3D(BRv, this.Location_m.z * 100);
            BL = new EVector3D(BLv, this.Location_m.z * 100);
            var dmodel = GlobalSingleton.DataModel;
            var survey = dmodel.GetSurvey();
            if (survey != null)
            {
                var z = survey.GetDTMZ(TLv.x, TLv.y);
                if (z != NullZ)
                {
                    TL.z = z;
                }
                z = survey.GetDTMZ(TRv.x, TRv.y);
                if (z != NullZ)
                {
                    TR.z = z;
                }
                z = survey.GetDTMZ(BRv.x, BRv.y);
                if (z != NullZ)
                {
                    BR.z = z;
                }
                z = survey.GetDTMZ(BLv.x, BLv.y);
                if (z != NullZ)
                {
                    BL.z = z;
                }
            }
        }

        /// <summary>
        /// Local corner offsets in centimetres: width along x, length along y, then turned by
        /// -Rotation, the same convention as the measuring grid.
        /// </summary>
        void GetCorners(out EVector2D TL, out EVector2D TR, out EVector2D BR, out EVector2D BL)
        {
            double length2 = this.Length * 100 / 2;
            double width2 = this.Width * 100 / 2;

            TL = new EVector2D(-width2, length2);
            TR = new EVector2D(width2, length2);
            BR = new EVector2D(width2, -length2);
            BL = new EVector2D(-width2, -length2);

            TL.rotateDEG(-this.Rotation);
            TR.rotateDEG(-this.Rotation);
            BR.rotateDEG(-this.Rotation);
            BL.rotateDEG(-this.Rotation);
        }

        public override double GetWidth()
        {
            return this.Width;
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

        /// <summary>
        /// Appends one click and reports true once the fourth is stored, which is the count
        /// UpgradeEvent reads.
        /// </summary>
        public bool AddCreationPoint_cm(EVector3D point)
        {
            CreationPoints_cm.Add(point);
            return CreationPoints_cm.Count == 4;
        }

        /// <summary>
        /// Always false, so creation is not ended before AddCreationPoint_cm reports four points.
        /// </summary>
        public bool canEnd()
        {
            return false;
        }
        
        /// <summary>
        /// While Location_m is still null the event is being created, so the preview from the
        /// clicks is returned and draped is refreshed; otherwise the relative rectangle is shifted
        /// by the location converted to centimetres.
        /// </summary>
        public List<EVector3D> getShape_abs_cm()
        {
            if(Location_m == null)
            {
                var shape1 = getCreationShape(CreationPoints_cm);
                draped = isDraped();
                return shape1;
            }
            var loc = Location_m * 100;
            return getShape_rel().Select(k => k + loc).ToList();
        }

        private List<EVector3D> getShape_rel()
        {
            return EventHelp.getRectShape_rel(Width, Length, Rotation);
        }
        
        /// <summary>
        /// Reports a closed outline whose points cannot be edited, and hands out the absolute
        /// outline scaled from centimetres to metres.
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
            else if(pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                var shaypeabscm = getShape_abs_cm();
                pcp.addLine(this, Alvetro.Common.MGeometry.Geometry.scale(shaypeabscm, 0.01), this.GetLabel());
                return true;
            }
            return false;
        }
    }
}
