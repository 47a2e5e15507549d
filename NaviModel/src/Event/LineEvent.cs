/*
 * Models a straight line event that is placed with two points and then keeps only a length in
 * metres, a centre location and a rotation. While CreationPoints_cm is non-null the line is still
 * being drawn: AddCreationPoint_cm collects points, DrawGL shows a rubber band, and UpgradeEvent
 * turns the two points into length, location and rotation and then drops the list. GetEnds and
 * getShape rebuild a two-point segment from those values, and getShape_abs_cm moves it to absolute
 * centimetres. That absolute shape feeds drawing and the ETouchTree used for mouse picking, which
 * both UpgradeEvent and loading in Serialize rebuild.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System;
using System.Collections.Generic;

namespace NaviModel.Event {
    public class LineEvent : Event, IShapeGeometry, IEventBuilder {

        /// <summary>
        /// Stays null until UpgradeEvent or a load builds it, so GetMouseTouchPoint reports no hit
        /// before then.
        /// </summary>
        public ETouchTree m_TouchTree;
        public static string s_GetTypeName() { return "LineEvent"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        SolidEventGeometry geometry = new SolidEventGeometry();

        public LineEvent() { }

        public LineEvent(string name) : base(name) {
            // An empty list is needed by AddCreationPoint_cm and puts DrawGL into rubber-band
            // mode.
            CreationPoints_cm = new List<EVector3D>();
        }
        public LineEvent(string name, EVector3D location, double length, double rotation)
            : base(name, location) {
            Width = 0;
            Length = length;
            Rotation = rotation;
        }

        public override void DrawGL(GLParameters Glp) {
            base.DrawGL(Glp);
            // A finished line is drawn only when selected or when areastyle is non-zero.
            if (CreationPoints_cm != null || IsSelected() || (int)areastyle != 0) {
                if (CreationPoints_cm != null)
                    EventPainter.drawRubberbandPolylineToMouse(Glp, CreationPoints_cm, false, isDraped());
                else
                    geometry.drawabs(Glp, this, getShape_abs_cm(), draped, m_EventGui);
            }
        }
        public override List<EVector3D> GetHeightMeasurePoints(int nNumberOfPoints) {
            List<EVector3D> HeightIndicesPoints = new List<EVector3D>();
            int nLine = nNumberOfPoints;
            // Both operands are int, so the spacing is truncated (n = 3 gives 33) and n = 0
            // throws. For n = 4, i runs -2..1 and j runs -2..2, giving 20 points, with z 0.
            double spaceX = 100 / nNumberOfPoints;
            double spaceY = Length * 100 / nNumberOfPoints;
            for (int i = -nLine / 2; i < nLine / 2; i++) {
                for (int j = -nLine / 2; j <= nLine / 2; j++) {
                    EVector2D v2 = new EVector2D(i * spaceX, j * spaceY);
                    v2.rotateDEG(Rotation);
                    v2.x += Location_m.x * 100;
                    v2.y += Location_m.y * 100;
                    HeightIndicesPoints.Add(new EVector3D(v2.x, v2.y, 0));
                }
            }
            return HeightIndicesPoints;
        }
        public override void UpgradeEvent() {
            base.UpgradeEvent();
            // Length is kept in metres, so points 250 cm apart give 2.5.
            Length = CreationPoints_cm[0].Distance(CreationPoints_cm[1]) * 0.01;
            EVector3D p1 = CreationPoints_cm[0];
            EVector3D p2 = CreationPoints_cm[1];
            EVector3D vRot = new EVector3D(p2.x, p2.y, 0) - new EVector3D(p1.x, p1.y, 0);
            vRot.normalize();
            // dir is the unit perpendicular to the segment in the XY plane.
            EVector3D dir = vRot.rotate(90, new EVector3D(0, 0, 1));
            dir.normalize();
            EVector3D laMiddle = new EVector3D();
            laMiddle += CreationPoints_cm[0];
            laMiddle += CreationPoints_cm[1];
            laMiddle /= 2;
            // Averaging two equal terms leaves center at the midpoint minus dir, in centimetres.
            EVector3D center = new EVector3D();
            center += laMiddle - dir;
            center += laMiddle - dir;
            center /= 2;
            if (draped) {
                BaseSurvey ligoSurvey = GetDataModel().GetSurvey();
                if (ligoSurvey != null)
                {
                    double z = ligoSurvey.GetFastZ(center.x, center.y);
                    // A GetFastZ result equal to int.MinValue leaves z as computed from the
                    // points.
                    if (z != -2147483648)
                        center.z = z;
                }
            }
            Location_m = center * 0.01;
            EVector2D v = new EVector2D(dir.x, dir.y);
            // The % 180 maps both perpendicular directions to one value: for a horizontal segment
            // dir is at 90 or 270 degrees, and either way Rotation becomes 90.
            double rotationMeasuredClockwised = (360 - v.anglexDEG()) % 180;
            Rotation = rotationMeasuredClockwised;
            // Nulling the list marks creation as finished, so DrawGL switches to the stored
            // geometry.
            CreationPoints_cm.Clear();
            CreationPoints_cm = null;
            List<EVector3D> shape_abs_cm = getShape_abs_cm();
            shape_abs_cm = Geometry.interpolatePolyline(shape_abs_cm, 1);
            m_TouchTree = new ETouchTree(shape_abs_cm, 0.01);
        }
        public bool AddCreationPoint_cm(EVector3D point) {
            CreationPoints_cm.Add(point);
            // True only when the second point arrives.
            return (CreationPoints_cm.Count == 2);
        }
        public bool canEnd() {
            // Creation never ends early; completion is signalled only by AddCreationPoint_cm.
            return false;
        }
        public override double GetWidth() {
            return 1;
        }
        public override double GetLength() {
            return Length;
        }
        public override void SetLength(double dLength) {
            Length = dLength;
        }
        public override double GetRotation() {
            return Rotation;
        }
        public override void Serialize(ESerializer ser) {
            base.Serialize(ser);
            if (ser.IsLoading()) {
                // The current values act as defaults for missing fields, and the width read is
                // discarded.
                double nWidth = 0;
                double nLength = Length;
                double nRotation = Rotation;
                ser.SerializeDouble(ref nWidth, "Width");
                ser.SerializeDouble(ref nLength, "Length");
                ser.SerializeDouble(ref nRotation, "Rotation");
                Width = 0;
                Length = nLength;
                Rotation = nRotation;
                // The touch tree is not read from the stream, so it is rebuilt from the loaded
                // length, rotation and location.
                List<EVector3D> shape = getShape_abs_cm();
                shape = Geometry.interpolatePolyline(shape, 1);
                m_TouchTree = new ETouchTree(shape, 0.01);
            }
        }
        public List<EVector3D> getShape_abs_cm() {
            List<EVector3D> shape = getShape();
            List<EVector3D> res = new List<EVector3D>();
            // Location is in metres and the shape in centimetres, so it is scaled by 100 before
            // adding.
            double px = Location_m.x * 100, py = Location_m.y * 100, pz = Location_m.z * 100;
            for (int i = 0; i < shape.Count; i++) {
                EVector3D v = shape[i];
                double vx = px + v.x;
                double vy = py + v.y;
                double vz = pz + v.z;
                res.Add(new EVector3D(vx, vy, vz));
            }
            return res;
        }
        private List<EVector3D> getShape() {
            EVector2D top, bottom;
            GetEnds(out top, out bottom);

            List<EVector3D> points = new List<EVector3D>() { new EVector3D(top, 0), new EVector3D(bottom, 0) };
            return points;
        }

        private void GetEnds(out EVector2D top, out EVector2D bottom) {
            // The segment is 1 cm across and Length metres along: Length 2 gives top (0.5, 100)
            // and bottom (-0.5, -100) before rotation.
            double width = Length * 100;
            double length = 1;
            top = new EVector2D(length / 2, width / 2);
            bottom = new EVector2D(-length / 2, -width / 2);
            // The angle used is (360 - Rotation) % 360, so Rotation 90 rotates by 270 and Rotation
            // 0 by 0.
            top.rotateDEG(Math.Abs(360 - Rotation) % 360);
            bottom.rotateDEG(Math.Abs(360 - Rotation) % 360);
        }
        public override EBoundingBox GetBoundingBox() => geometry.bb;
        public override int getGeometryHash() => geometry.polyPainter.hash;
        public override TouchedObject GetMouseTouchPoint(GLParameters glp) {
            if (m_TouchTree != null)
                if (m_TouchTree.Touch(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, 100) != -1)
                    return new TouchedObject(Location_m * 100, this);
            return null;
        }
    }
}
