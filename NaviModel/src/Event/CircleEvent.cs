/*
 * Models a circular event given by a centre (Location_m, metres) and a diameter (Diameter_m,
 * metres), with geometry worked in centimetres. UpgradeEvent optionally drapes the centre onto the
 * survey surface, then derives length, width and area from the diameter. getShape_abs_cm builds
 * the closed 41-point outline that drawing, bounding box, mouse picking and polyline export all
 * rely on. GetHeightMeasurePoints samples concentric rings around the centre. Serialize stores
 * only the diameter on top of the base event data.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Event
{
    public class CircleEvent : Event, IShapeGeometry, IEventBuilder
    {

        public double Diameter_m { get; set; }

        public override string GetTypeName() => s_GetTypeName();
        public static string s_GetTypeName() => "CircleEvent";

        SolidEventGeometry geometry = new SolidEventGeometry();

        public CircleEvent() { }
        public CircleEvent(string name, double diameter) : base(name)
        {
            Diameter_m = diameter;
        }
        public CircleEvent(string name, EVector3D location, double diameter) : base(name, location)
        {
            Diameter_m = diameter;
        }
        /// <summary>
        /// Creation takes a single click. The point arrives in centimetres and is stored in metres,
        /// for example (1250, 300, 40) cm becomes (12.5, 3, 0.4) m.
        /// </summary>
        public bool AddCreationPoint_cm(EVector3D point)
        {
            Location_m = point*0.01;
            return true;
        }

        /// <summary>
        /// Always false, so a circle never asks for a second creation point.
        /// </summary>
        public bool canEnd() => false;

        public override void UpgradeEvent()
        {
            base.UpgradeEvent();
            // Works in centimetres so that the survey lookup and the z replacement use the same
            // units as GetFastZ.
            var L = Location_m * 100;
            if (draped)
            {
                var sur = GetDataModel().GetSurvey();
                if (sur != null)
                {
                    var z = sur.GetFastZ(L.x, L.y);
                    // A z equal to -2147483648.0 is not applied, so the previous height stays.
                    if (z != -2147483648.0)
                        L.z = z;
                }
            }

            Location_m = L * 0.01;

            // A circle's extent is its diameter in both directions; the area comes from the
            // diameter, not the radius.
            Length = Diameter_m;
            Width = Diameter_m;
            Area = Geometry.circleArea(Diameter_m);
            DynamicEventData.GetHeight(this);
            DynamicEventData.GetVolume(this);

        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Circle");
            // Edits go through the Diameter_m property by name. The event window is refreshed
            // after a change so that it shows the new value.
            var a = (dynamicEntry)dgc.addDoubleWithXYUnit("Diameter", nameof(Diameter_m), 1, "Diameter");
            a.onChanged += () =>
            {
                GlobalSingleton.MF._EventWindow.Refresh();
            };
        }



        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            // Draws from the absolute outline, so the geometry's bounding box, hash and touch data
            // depend on this call having run.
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

        public override List<EVector3D> GetHeightMeasurePoints(int nNumberOfPoints)
        {
            var l = new List<EVector3D>();
            // Rings are evenly spaced out to the radius in cm, with 2·n points per ring. For n = 2
            // and a 1 m diameter, rad1 = 25 cm and the angle step is 90°, giving rings at 25 and
            // 50 cm with 4 points each (8 in total). z is forced to 0 and n = 0 yields an empty
            // list.
            double rad1 = Diameter_m * 100 * 0.5 / nNumberOfPoints;
            double cc = 360.0 / (nNumberOfPoints * 2);
            EVector3D dir = new EVector3D(0, 0, 1);
            for (int i = 1; i <= nNumberOfPoints; i++)
            {
                var r = rad1 * i;
                for (int j = 0; j < nNumberOfPoints * 2; j++)
                {
                    EVector3D vv3 = new EVector3D(r, 0, 0);
                    var d = j * cc;
                    vv3 = vv3.rotate(d, dir);
                    vv3.x += Location_m.x * 100;
                    vv3.y += Location_m.y * 100;
                    vv3.z = 0;
                    l.Add(vv3);
                }
            }
            return l;
        }

        public override double GetDiameter()
        {
            return Diameter_m;
        }
        public override double GetWidth()
        {
            return Diameter_m;
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The property is copied to a local because a property can't be passed by ref. The
            // value is written back only when loading, and 0 is the default if the entry is
            // absent.
            var d1 = Diameter_m;
            ser.SerializeDouble(ref d1, "Diameter", 0);
            if (ser.IsLoading())
                Diameter_m = d1;
        }
        public List<EVector3D> getShape_abs_cm()
        {
            EVector3D p0;
            // Without a location (for example while the circle is still being placed) the outline
            // follows the mouse position, and draped is refreshed from isDraped().
            if (Location_m == null)
            {
                p0 = MouseTouchInfo.PositionAlways_cm;
                draped = isDraped();
            }
            else
                p0 = Location_m * 100;
            return getShape_rel().Select(k => k + p0).ToList();
        }
        /// <summary>
        /// Gives 40 points on the circle relative to the centre in cm, plus a copy of the first
        /// point to close the ring, so 41 vertices in total.
        /// </summary>
        private List<EVector3D> getShape_rel()
        {
            int numpoints = 40;

            List<EVector3D> l = new List<EVector3D>();
            for (int i = 0; i < numpoints; i++)
            {
                double a = Math.PI * 2 * i / numpoints;
                double x = Math.Cos(a) * Diameter_m * 100 * 0.5;
                double y = Math.Sin(a) * Diameter_m * 100 * 0.5;
                l.Add(new EVector3D(x, y, 0));
            }
            l.Add(new EVector3D(l[0]));
            return l;
        }

        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {

            // Capabilities describe a closed boundary whose points can't be edited or counted
            // differently. The polyline request returns the outline converted from cm to metres.
            switch (pcp.t)
            {
                case PolylineCollectionParameters.polylineTask.collectCapabilities:
                    pcp.canApplyChanges = false;
                    pcp.isBoundary = true;
                    pcp.isSingleLine = false;
                    pcp.canChangeNumberOfPoints = false;
                    return true;
                case PolylineCollectionParameters.polylineTask.getPolylines:
                    var l3 = getShape_abs_cm();
                    pcp.addLine(this, Geometry.scale(l3, 0.01), GetLabel());
                    return true;
                default:
                    return false;
            }
        }

    }
}
