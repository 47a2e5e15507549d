/*
 * Holds the shape drawn around an owner, in meters: either a fixed X/Y/Z vector or a radius linked
 * to live data, together with a name, visibility, a drape flag and a line style. Each time the
 * dimensions are set, a 2D boundary polygon in centimeters is rebuilt around the owner's center
 * and turned by its Gyro. GetBoundary_cm rebuilds that polygon again once the owner moves or
 * turns. The owner is held weakly, so drawing and boundary code return early when it is gone,
 * while the constructors, the property grid and the edit form need a live owner. DrawEllipse
 * renders the shape each frame and tries a circle laid on the survey surface first when X equals
 * Y.
 */
using System;
using System.Collections.Generic;
using CaltaTec;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Common.ESerializer;
using System.Drawing;
using static SelroNor.dynamicGridContent;
using Alvetro.Utils;
using static SelroNor.dynamicEntry;
using static SelroNor.AutoControl;
using Alvetro.Common.Utils;
using LinkedDoubleExtensions = NaviModel.LinkedDoubleExtensions;

namespace NaviModel
{
    /// <summary> Class to hold an Ellipse thats rendered around a target </summary>
    public class Ellipse : ESerializable, IPropertyHost
    {
        /// <summary>
        /// Set from the property grid and the edit form; DrawEllipse draws the label only when this
        /// is true and the name is non-empty.
        /// </summary>
        bool _showName;
        /// <summary> Ellipse Name </summary>
        public string Name
        {
            get { return _name; }
        }
        string _name = "";

        bool _visible = true;
        /// <summary>
        /// Passed to DrawCircleOnSurface: true lets the surface supply the depth, false uses the
        /// stored Z.
        /// </summary>
        private bool _drapeEllipse = true;

        eGLLineStyle _lineStyle = new eGLLineStyle("Ellipse Display", 0xFFFF)
        {
            ShowCatagory = false
        };

        /// <summary>
        /// Forwards to the line style, so the owner's WPColor set in the constructors and any later
        /// edit land where drawing and serialization read it.
        /// </summary>
        public Color Color
        {
            get { return _lineStyle.Color; }
            set { _lineStyle.Color = value; }
        }

        /// <summary> Radius in meter </summary>
        protected LinkedDouble _radius_m = new LinkedDouble();

        /// <summary> Radius dimension in meters </summary>
        public double Radius_m
        {
            get
            {
                // A radius exists only for circular dimensions; an ellipse of 4 x 2 m reports 0,
                // which keeps SetBoundary off its circle branch.
                if (Ellipse_m.X == Ellipse_m.Y)
                    return Ellipse_m.X;
                return 0;
            }
            set
            {
                // Setting a radius of 5 stores (5, 5, 0) through Ellipse_m, so the boundary is
                // rebuilt and any earlier Z is dropped.
                Ellipse_m = new EVector3D(value, value, 0);
            }
        }

        EVector3D _ellipse_m;
        /// <summary> Ellipse dimensions in meter </summary>
        public EVector3D Ellipse_m
        {
            get
            {
                // A linked radius with a data name and a non-zero value wins over the stored
                // vector, so live data drives both drawing and the boundary; a live value of 0
                // falls back to the stored dimensions.
                if(_radius_m!=null && !string.IsNullOrEmpty(_radius_m.Dataname) && _radius_m.val != 0)
                {
                    return new EVector3D(_radius_m.val, _radius_m.val, 0);
                }
                return _ellipse_m; 
            }
            set
            {
                _ellipse_m = value;
                // Every assignment rebuilds Boundary_cm; code that writes _ellipse_m directly has
                // to call SetBoundary itself, as onChangedLinkedRadius does.
                SetBoundary();
            }
        }

        /// <summary>
        /// Scales meters to centimeters, so a 5 m radius becomes 500 cm. The ellipse result
        /// replaces the circle result whenever the dimensions are non-zero. The result is null when
        /// there is no owner or the dimensions are zero.
        /// </summary>
        private void SetBoundary()
        {
            EPolygon2D ellipseBoundaryPx = null;
            if (Radius_m > 0)
            {
                ellipseBoundaryPx = GetPolygonFromCircle_cm(Owner, Radius_m * 100);
            }

            if (Ellipse_m != null && !Ellipse_m.Equals(new EVector3D(0, 0, 0)))
            {
                // Uses Ellipse_m, so a linked radius takes part here as well.
                ellipseBoundaryPx = GetPolygonFromEllipse_cm(Owner, Ellipse_m * 100);
            }

            Boundary_cm = ellipseBoundaryPx;
        }

        /// <summary>
        /// Polygon in centimeters on the horizontal plane, null until both the dimensions and the
        /// owner exist; read it through GetBoundary_cm so that owner movement is taken into
        /// account.
        /// </summary>
        public EPolygon2D Boundary_cm;

        //WeakReference supports Serialization, so no need for XmlAttribute
        private WeakReference<E3DLink> _owner = new WeakReference<E3DLink>(null);
        /// <summary> E3DLink (Waypoint) containing RouteWaypoint, must exist </summary>
        public E3DLink Owner
        {
            get
            {
                E3DLink owner;
                // The weak reference yields null both when no owner was set and when the owner has
                // been collected.
                if (!_owner.TryGetTarget(out owner)) 
                    return null;
                return owner;
            }
            set
            {
                _owner.SetTarget(value);
            }
        }

        public bool DrapeEllipse
        {
            get { return _drapeEllipse; }
            set { _drapeEllipse = value; }
        }

        public Ellipse()
        {

        }

        /// <summary>
        /// Constructors that take an owner read its WPColor at once, so the owner passed in must
        /// not be null.
        /// </summary>
        public Ellipse(E3DLink e3DLink)
        {
            this.Owner = e3DLink;
            _lineStyle.Color = Owner.WPColor;
        }
        public Ellipse(E3DLink e3DLink, double radius_m)
        {
            this.Owner = e3DLink;
            Radius_m = radius_m;
            _lineStyle.Color = Owner.WPColor;
        }
        public Ellipse(E3DLink e3DLink, EVector3D e_m)
        {
            this.Owner = e3DLink;
            Ellipse_m = e_m;
            _lineStyle.Color = Owner.WPColor;

        }
        /// <summary>
        /// A LinkedDouble without a provider is copied as a fixed radius and _radius_m stays
        /// unlinked; with a provider the object itself is kept, so Ellipse_m follows its live
        /// value.
        /// </summary>
        public Ellipse(E3DLink e3DLink, LinkedDouble radius_m)
        {
            this.Owner = e3DLink;
            if (radius_m.Provider == null)
                Radius_m = radius_m.val;
            else
                _radius_m = radius_m;
            _lineStyle.Color = Owner.WPColor;
        }

        /// <summary>
        /// _ellipse_m is serialized directly, bypassing the setter, so Boundary_cm is not rebuilt
        /// on load; GetBoundary_cm builds it on first use. The drape flag is stored under the key
        /// "DrapeRadius", so renaming that key leaves existing data unread.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref _name, "Name", "");
            ser.SerializeBool(ref _visible, "Visible", true);
            ser.SerializeClass(_lineStyle, "LineStyle", true, null);

            LinkedDoubleExtensions.LinkedDouble(ser, _radius_m, "RADIUS", 0.0);

            ser.SerializeBool(ref _drapeEllipse, "DrapeRadius", true);
            ser.SerializeVector(ref _ellipse_m, "ELLIPSE", null);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary> Static used for serialization </summary>
        public static string s_GetTypeName()
        {
            return "Ellipse";
        }

        /// <summary>
        /// Apart from the radius, entries name their members as strings, so renaming _name,
        /// _showName, _visible or DrapeEllipse needs these strings changed as well.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addString("Name", "_name", "");
            dgc.addBool("Name Visible", "_showName", "");
            dgc.addBool("Visible", "_visible", "");
            // With live data the radius is editable and linked, and each change runs
            // onChangedLinkedRadius; otherwise the current Radius_m is shown read-only, which is 0
            // for a non-circular shape.
            if (Owner.HasLiveDataSupport() == true)
                LinkedDoubleExtensions.addDoubleLiveDataLinkedWithXYUnit(dgc, "Radius", _radius_m, 1, "Radius").onChanged += onChangedLinkedRadius;
            else
                dgc.addDoubleWithXYUnitReadOnly("Radius",Radius_m, 1, "Radius");

            // The button text shows X and Y in the XY display unit and Z in the Z unit; clicking
            // it opens GetEllipseInfoFromUser.
            dgc.addTextButton("Ellipse", () => { return Ellipse_m == null ? "0,0,0" : string.Format("{0} , {1}, {2}", GlobalUnitScheme.GetXYValue(Ellipse_m.X), GlobalUnitScheme.GetXYValue(Ellipse_m.Y), GlobalUnitScheme.GetZValue(Ellipse_m.Z)); }, GetEllipseInfoFromUser, "Create Ellipse");

            dgc.addClass(_lineStyle);
            dgc.addBool("DTM Drape","DrapeEllipse","Enable to drape to DTM");

        }

        /// <summary>
        /// Edits go into local copies first. DirtyCheck compares them with the previous call's
        /// values under fixed keys, so the model and the owner's refresh are touched only on a
        /// change.
        /// </summary>
        public void AutoFormEditEllipse(AutoControl.Handler v, int id, bool showEllipseXYZ)
        {
            var r1EllipseRadius = _radius_m.val;
            var e1X = Ellipse_m?.x ?? 0.0;
            var e1Y = Ellipse_m?.y ?? 0.0;
            var e1Z = Ellipse_m?.z ?? 0.0;
            var name = string.Format("Ellipse {0}", id);
            v.Section(name, false);

            if (showEllipseXYZ)
                v.Button("Edit Ellipse : " + (Ellipse_m == null ? "0,0,0" : string.Format("{0} , {1}, {2}", GlobalUnitScheme.GetXYValue(Ellipse_m.X), GlobalUnitScheme.GetXYValue(Ellipse_m.Y), GlobalUnitScheme.GetZValue(Ellipse_m.Z))), GetEllipseInfoFromUser);
            v.String("Name", ref _name);
            v.DoubleWithXYUnit("Radius", ref r1EllipseRadius);

            v.Separator(string.Format("Style {0}", id));
            _lineStyle.AutoFormEdit(v);

            // Only apply if Radius Properties changed
            if(DirtyCheck.begin(this,"EllipseAutoFormRadiusProperties").add(r1EllipseRadius).isDirty() == true)
            {
                // Writes the radius to the linked value and through Radius_m; for example 12 m
                // gives the dimensions (12, 12, 0) and rebuilds the boundary.
                _radius_m.val = r1EllipseRadius;
                Radius_m = _radius_m.val;
                Owner.Refresh(Owner); // Call refresh in parent so it's propagated to all renderables
            }

            // e1X to e1Z are captured before the form runs and no control edits them. This block
            // therefore fires on a later call, after Ellipse_m changed elsewhere, such as in the
            // Edit Ellipse dialog or the radius block above. It then reassigns the vector to
            // rebuild the boundary and marks the form dirty.
            if(DirtyCheck.begin(this,"EllipseAutoFormEllipseProperties").add(e1X).add(e1Y).add(e1Z).isDirty() == true)
            {
                Ellipse_m = new EVector3D(e1X, e1Y, e1Z);
                Owner.Refresh(Owner); // Call refresh in parent so it's propagated to all renderables
                v.dirty = true;
            }

            v.Separator(string.Format("Properties {0}", id));
            v.Check2("Drape to DTM", ref _drapeEllipse);
            v.Check2("Name visible", ref _showName);
            v.Check2("Visible", ref _visible);
        }

        private void onChangedLinkedRadius()
        {
            // Copies the live radius into the stored vector with Z set to zero, so it is written
            // as ELLIPSE on save; the boundary is rebuilt here because the setter is bypassed.
            _ellipse_m = new EVector3D(_radius_m.val, _radius_m.val, 0);
            SetBoundary();
        }

        /// <summary>
        /// The dialog shows values in display units and converts the answers back to meters. A null
        /// answer leaves the dimensions unchanged, apart from the zero default set just before.
        /// </summary>
        private void GetEllipseInfoFromUser()
        {
            // Set default
            if (Ellipse_m == null) Ellipse_m = new EVector3D(0.0,0.0,0.0);
            // Ask User for values
            List<double> q = new List<double>();
            var defaultinput = new List<double>() {GlobalUnitScheme.GetXYValue(Ellipse_m.X), GlobalUnitScheme.GetXYValue(Ellipse_m.Y), GlobalUnitScheme.GetZValue(Ellipse_m.Z)};
            var ins = new List<string>() { "X", "Y", "Z" };
            q = EUtil.GetUserDoubles("Enter Ellipse dimensions", "Ellipse", ins, defaultinput);
            if (q == null) return;
            Ellipse_m = new EVector3D(GlobalUnitScheme.GetXYValueInMeter(q[0]), GlobalUnitScheme.GetXYValueInMeter(q[1]), GlobalUnitScheme.GetZValueInMeter(q[2]));
        }

        /// <summary>
        /// Positions are in centimeters relative to the camera target, so every translation
        /// subtracts Camera.TargetENZ_cm. Nothing is drawn when the shape is hidden, when the
        /// dimensions are null or zero, or when the owner or its center is missing.
        /// </summary>
        public void DrawEllipse(GLParameters Glp)
        {
            if (_visible == false)
                return;
            EVector3D camera = Glp.Camera.TargetENZ_cm;
            var e = Ellipse_m;
            if (e == null || e.Equals(new EVector3D(0, 0, 0))) // in meters
                return;

            var owner = Owner;
            if (owner == null) return;
            var center_cm = owner?.GetCenterPositionENZ_cm();
            if (center_cm == null) return;

            // A circle (X equals Y) is first tried on the survey surface. If that draws, the
            // method returns before the label block, so the name is drawn only after the OpenGL
            // path below.
            if (e.X == e.Y && DrawCircleOnSurface(Glp, new EVector3D(center_cm.X, center_cm.Y, center_cm.Z), e.X*100, e.Z*100, _lineStyle.Color, DrapeEllipse))
            {
                return;
            }
            else
            {
                // Moves a unit circle to the owner's center lowered by Z, turns it by the owner's
                // Gyro and scales it to the dimensions in centimeters; (4, 2, 0) m scales to 400 x
                // 200 cm. Each push is matched by a pop, so the caller's matrix and attributes
                // come back unchanged.
                eGl.PushMatrix();
                eGl.PushAttributes(eGl.AttributeMask.EnableBit | eGl.AttributeMask.LineBit | eGl.AttributeMask.CurrentBit);
                eGl.glTranslate(center_cm.X - camera.x, center_cm.Y - camera.y, center_cm.Z - e.Z*100 - camera.z);
                eGl.Rotate(-owner.Gyro, 0, 0, 1);
                _lineStyle.ApplyAssociationLineStyle();
                eGl.Scale(e.X*100, e.Y*100, e.Z*100);
                Glp.DrawCircle(1);
                eGl.PopAttributes();
                eGl.PopMatrix();
            }

            // Do not render blank labels or if showName is false
            if (string.IsNullOrEmpty(_name) || !_showName) return;
            eGl.PushMatrix();
            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.CurrentBit);
            // The label sits at the center shifted east by the X semi-axis, and this offset is not
            // turned with Gyro.
            var namepos_ENZ = new EVector3D(center_cm.X + e.X * 100, center_cm.Y, center_cm.Z);
            eGl.glTranslate(namepos_ENZ.X - camera.x, namepos_ENZ.Y - camera.y, namepos_ENZ.Z - camera.z);
            // In 2D the text is turned to the owner's heading and stood up about X; in 3D it is
            // turned by the camera's Z and X angles instead.
            if (Glp.Camera.Display2D)
            {
                eGl.Rotate(90 - owner.Gyro, 0, 0, 1);
                eGl.Rotate(90, 1, 0, 0);
            }
            else
            {
                eGl.Rotate(-Glp.Camera.ZAngle_deg, 0, 0, 1);
                eGl.Rotate(90 - Glp.Camera.XAngle_deg, 1, 0, 0);
            }

            Glp.DrawStringClustered(namepos_ENZ, () => { return _name.ToString(); }, null, null, 2);
            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Returns false without drawing when no survey is loaded, and DrawEllipse then falls back
        /// to the OpenGL circle. With draping on, NaN is passed in place of the fixed depth.
        /// </summary>
        public static bool DrawCircleOnSurface(GLParameters Glp, EVector3D pos_cm, double radius_cm, double fixedRadiusDepth_cm, Color c, bool drapeRadius)
        {
            var dtm_container = GlobalSingleton.DataModel.GetSurvey();
            if (dtm_container == null) return false;
            var depth_cm = drapeRadius ? double.NaN : fixedRadiusDepth_cm;
            return dtm_container.drawFastSurfaceCircle(pos_cm.x, pos_cm.Y, radius_cm, 30, Glp, c, depth_cm);
        }

        /// <summary>
        /// Samples the ellipse from angle 0 upward in steps of 0.0873 rad, which gives 72 points
        /// without repeating the start point. Each point comes from GetPointInEllipse using
        /// semi-axes a and b and the owner's Gyro in radians, and Z is dropped. Returns null
        /// without an owner.
        /// </summary>
        public static EPolygon2D GetPolygonFromEllipse_cm(E3DLink wp, EVector3D ellipse_cm)
        {
            if (wp == null) return null;

            List<EVector3D> polygonPx = new List<EVector3D>();
            // ellipse equation: afstand fra center = r(w)= a*b/sqrt(a*a*sin(w)*sin(w) + b*b*cos(w)*cos(w))  http://mathworld.wolfram.com/Ellipse.html
            double a = ellipse_cm.X;       // small x between point and center
            double b = ellipse_cm.Y;       // small y between point and center
            double l = wp.Gyro * Math.PI / 180.0; // rotation
            EVector3D center_cm = wp.GetCenterPositionENZ_cm();
            for (double FinalAngle = Math.PI * 2, j = 0; j < FinalAngle; j += 0.0873)
            {
                EVector3D ent = new EVector3D(a, b, 0);
                EVector3D e_cm = Geofences.ExclusionZone.GetPointInEllipse(center_cm, ent, j, l);
                EVector3D pt = new EVector3D(e_cm.X, e_cm.Y, 0);
                polygonPx.Add(pt);
            }
            return new EPolygon2D(polygonPx);
        }

        /// <summary>
        /// Same 72-point sampling as the ellipse, centered on the owner without rotation; with a
        /// radius of 500 cm, the first point lies 500 cm east of the center.
        /// </summary>
        public static EPolygon2D GetPolygonFromCircle_cm(E3DLink zoneWaypoint, double radius_cm)
        {
            if (zoneWaypoint == null) return null;
            List<EVector3D> polygonPx = new List<EVector3D>();
            double r = radius_cm; // overwrite to px round
            EVector3D posPx = zoneWaypoint.GetCenterPositionENZ_cm();
            for (double FinalAngle = Math.PI * 2, j = 0; j < FinalAngle; j += 0.0873)
            {
                var x = posPx.X + r * Math.Cos(j);
                var y = posPx.Y + r * Math.Sin(j);
                EVector3D pt = new EVector3D(x, y, 0);
                polygonPx.Add(pt);
            }

            return new EPolygon2D(polygonPx);
        }

        /// <summary>
        /// The owner's Gyro and center are hashed and compared with the previous call, so turning
        /// or moving the owner rebuilds the boundary on the next read. A boundary still missing,
        /// for example after loading, is built when the dimensions are non-zero.
        /// </summary>
        public EPolygon2D GetBoundary_cm()
        {
            Hash h = new Hash();

            h.add(Owner?.Gyro ?? 0);
            h.add(Owner?.GetCenterPositionENZ_cm()?.ToString() ?? "");

            if (DirtyCheck.begin(this, "EllipseOwnerGyro").add(h.val).isDirty() == true)
            {
                SetBoundary();
            }

            if (Boundary_cm == null && Ellipse_m != null && Ellipse_m != new EVector3D(0, 0, 0))
            {
                SetBoundary();
            }

            return Boundary_cm;
        }
    }
}
