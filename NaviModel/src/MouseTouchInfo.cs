/*
 * Keeps one static snapshot of what the mouse touches: the object, the touch position and the
 * view. Each touch replaces the snapshot whole. Each replacement refreshes the status text and
 * publishes the cursor position to live data as local coordinates, depth, latitude and longitude,
 * KP and DCC, and WGS84 coordinates. The static accessors all read the current snapshot, and
 * PositionAlways_cm falls back to where the mouse ray meets a horizontal plane through the camera
 * target.
 */
using System;
using CaltaTec;
using Alvetro.Common.MGeometry;
using static SelroNor.ESelectable;
using Alvetro.Utils;
using NaviModel.Runline;
using System.Windows.Forms;
using Alvetro.Common.Utils;
using Alvetro.MGeodesy;
using NaviScanCommunication;

namespace NaviModel
{
    public class MouseTouchInfo
    {
        /// <summary>
        /// The current snapshot; setTouch replaces it rather than changing it.
        /// </summary>
        private static MouseTouchInfo instance = new MouseTouchInfo();

        private TouchedObject to;
        /// <summary>
        /// A weak reference does not keep the view alive; once the view is collected, Target reads
        /// null.
        /// </summary>
        private WeakReference view = new WeakReference(null);

        private MouseTouchInfo() : this(null, null) { }

        private MouseTouchInfo(object view, TouchedObject to)
        {
            this.view.Target = view;
            this.to = to;
        }

        public static void SetTouch(object view, ENMSelectable sel, Alvetro.Common.MGeometry.EVector3D pos_cm)
        {
            setTouch(view, new TouchedObject(pos_cm, sel, null));
        }

        public static void SetTouchNothing()
        {
            // An empty snapshot makes the accessors report no object and no touch position.
            setTouch(new MouseTouchInfo());
        }

        public static void setTouch(object view, TouchedObject to)
        {
            setTouch(new MouseTouchInfo(view, to));

        }

        private static void setTouch(MouseTouchInfo m)
        {
            // The new snapshot is installed before the status text and live data are refreshed,
            // because both read it.
            instance = m;
            GlobalSingleton.DataModel?.updateStatusText();
            setMouseInLiveData();
        }

        public static void setMouseInLiveData()
        {
            var dm = GlobalSingleton.DataModel;

            if (dm == null)
            {
                return;
            }

            // Uses the touched point or the plane hit, in centimetres, and converts it to metres.
            var position_en_cm = PositionAlways_cm;

            EVector3D position_en_m = null;

            if (position_en_cm != null)
            {
                position_en_m = position_en_cm * 0.01;
            }


            // Values start as NaN, so anything that cannot be worked out is still published, as
            // NaN.
            double eastingInMeters = double.NaN;
            double northingInMeters = double.NaN;
            double upInMeters = double.NaN;

            double latitudeInDegrees = double.NaN;
            double longitudeInDegrees = double.NaN;
            double kp = double.NaN;
            double dcc = double.NaN;

            if (position_en_m != null)
            {
                eastingInMeters = position_en_m.x;
                northingInMeters = position_en_m.y;
                upInMeters = position_en_m.z;

                SimpleGeodesy g = dm.GetGeodesy();

                if (g == null)
                {
                    // Without a geodesy, nothing is published for this update.
                    return;
                }

                var lla_deg = g.EN2LonLat_deg(position_en_m);


                if (lla_deg != null)
                {
                    latitudeInDegrees = lla_deg.y;
                    longitudeInDegrees = lla_deg.x;

                    var runline = GlobalSingleton.DataModel.GetKpProvider();

                    if (runline != null)
                    {
                        EVector3D closestPosition = null;
                        double s = 0;
                        double p = 0;

                        var kp_ = runline.positionToEverything(position_en_m, ref closestPosition, ref s, ref p);
                        // A result of 1e300 leaves KP and DCC at NaN; otherwise the s value is
                        // published as DCC.
                        if (kp_ != 1e300)
                        {
                            kp = kp_;
                            dcc = s;
                        }
                    }
                }
            }

            var project = dm.getSelectable<EProject>();

            // Values are published only while a project exists.
            if(project != null)
            {
                GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(project, eastingInMeters, "Easting", "Cursor");
                GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(project, northingInMeters, "Northing", "Cursor");

                GlobalSingleton.LiveDataHandler.AddDoubleWithZUnit(project, upInMeters, "Depth", "Cursor");

                GlobalSingleton.LiveDataHandler.AddDataWithLatFormat(project, latitudeInDegrees, "Lat", "Cursor");

                GlobalSingleton.LiveDataHandler.AddDataWithLonFormat(project, longitudeInDegrees, "Lon", "Cursor");

                GlobalSingleton.LiveDataHandler.AddDoubleWithKPUnit(project, kp, "KP", "Cursor");
                GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(project, dcc, "DCC", "Cursor");

                var geodesy = GlobalSingleton.DataModel.GetGeodesy();
                var lonLat_deg = geodesy.EN2LonLat_deg(new EVector2D(eastingInMeters, northingInMeters));
                var wgs84LonLat_deg = lonLat_deg;

                // The datum shift runs forward for a NADCON transformation and in reverse
                // otherwise. Without a defined shift, the local longitude and latitude are also
                // shown as WGS84.
                if (lonLat_deg != null && geodesy.DatumShiftDefined)
                {
                    if (geodesy.IsNADCONTransformation)
                    {
                        wgs84LonLat_deg = geodesy.ForwardTransformation_deg(lonLat_deg);
                    }
                    else
                    {
                        wgs84LonLat_deg = geodesy.ReverseTransformation_deg(lonLat_deg);
                    }
                }

                GlobalSingleton.LiveDataHandler.AddDataWithLatFormat(project, wgs84LonLat_deg?.y ?? double.NaN, "Latitude (WGS84)", "Cursor");
                GlobalSingleton.LiveDataHandler.AddDataWithLonFormat(project, wgs84LonLat_deg?.x ?? double.NaN, "Longitude (WGS84)", "Cursor");
            }
        }

        public static bool isOnView(object view)
        {
            // Compares references with the view from the last touch. After SetTouchNothing that
            // view is null, so passing null returns true.
            return instance.view.Target == view;
        }

        internal static string GetStatusText()
        {
            return instance.to?.GetStatusText();
        }

        public static double getColorValue()
        {
            return instance.getColorValue_();
        }

        private double getColorValue_()
        {
            // Returns NaN if nothing was touched, because to is null after SetTouchNothing.
            var i = to?.m_TouchPosition as CaltaTec.EMouseIntersectionPoint3D;

            if (i == null)
                return double.NaN;

            int subIndex;
            double __value;
            // The sub-index is discarded; only the value at the touch point is returned.
            i.getTouchInfo(out subIndex, out __value);

            return __value;
        }

        public static bool isMouseTouched(ENMSelectable s)
        {
            // With nothing touched, passing null returns true and any object returns false.
            return s == instance.to?.m_Object;
        }

        public static Alvetro.Common.MGeometry.EVector3D Position_cm
        {
            get
            {
                return instance.to?.m_TouchPosition;
            }
        }

        /// <summary>
        /// Tries the touched point and then the plane hit. It returns EVector3D.NaN rather than
        /// null when neither exists or an exception is thrown.
        /// </summary>
        public static Alvetro.Common.MGeometry.EVector3D PositionAlways_cm
        {
            get
            {
                try
                {
                    EVector3D positionOnObject = Position_cm;

                    if (positionOnObject != null)
                    {
                        return positionOnObject;
                    }
                    else
                    {
                        return GetHorizontalPlaneHitOnTarget();
                    }
                }
                catch (Exception)
                {
                    //ignored  
                }
                return EVector3D.NaN;
            }
        }

        /// <summary>
        /// Intersects the mouse ray with the horizontal plane through the camera target (normal
        /// 0,0,1), giving a point at the target's height. Without camera parameters, or when the
        /// intersection is null, it returns EVector3D.NaN.
        /// </summary>
        public static EVector3D GetHorizontalPlaneHitOnTarget()
        {
            GLParameters g = GlobalSingleton.glp;
            if (g != null)
            {
                EVector3D point = new EPlane(g.Camera.TargetENZ_cm, new EVector3D(0, 0, 1)).rayIntersection(g.Camera.MouseRaySource, g.Camera.MouseRayDirection);

                if (point != null)
                {
                    return point;
                }
            }

            return EVector3D.NaN;
        }

        public static ENMSelectable Selectable
        {
            get
            {
                return instance.to?.m_Object as ENMSelectable;
            }
        }
    }
}
