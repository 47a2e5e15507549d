using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.CodeDom;
using System.Drawing;

using OpenTK.Graphics.OpenGL;

using Alvetro.Common.BasicStructure;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Common.Model;
using Alvetro.Common.SystemExtensions;

using CaltaTec.ExtensionMethods;
using OpenTK;

namespace CaltaTec
{
    public class ECamera : IAnimatable
    {
        public WeakReference m_iVerticalPositionHost = null;
        public EVector3D m_MouseRayDirection;

        public double[] modelMatrix = new double[16];
        public bool m_bLeftMouseRotation = true;
        public bool m_bRightMouseRotation = true;
        public List<IListener> m_iListener = new List<IListener>();

        public double circulateSpeed = 0;

        public double m_dSpeedScale = 0.5;
        public int m_nWindowSizeX_px = 0;
        public int m_nWindowSizeY_px = 0;

        public EPlane[] frustumPlanes;
        public bool keytaken = false;

        public bool hardCamera = true;
        public bool localZoom = true;
        public bool localZoom3D = false;

        public double movementSpeed = 2.0;

        public double angledif = 0;
        public double followHeading = 0;

        public bool following = false;

        public Vector3d m_PositionENZ_cmStruct = new Vector3d();
        public EVector3D followOffset = new EVector3D();

        public double viewZoneSize_pct = 0.5;

        // Projection and Model matrix uninverted
        double[] projMatrix = new double[16];

        EMatrix3D m_CameraOrientation = EMatrix3D.EYE();
        EMatrix m_Projection = EMatrix.Eye(4);
        EMatrix m_Model = EMatrix.Eye(4);

        public enum viewmode { TWOD, THREED, SIDE };
        viewmode _viewmode = viewmode.THREED;
        private double m_dDistanceAnimateTarget_cm;
        EVector3D m_TargetENZ_cm = new EVector3D();
        EVector3D m_PositionENZ_cm = new EVector3D();
        double m_dXAngle_deg;
        double m_dYAngle_deg = 90;
        double m_dZAngle_deg;
        double m_dZScale = 1;
        double m_dCameraDistance_cm;
        bool m_bNeedUpdate = false;

        DirtyCheck changeCheck = new DirtyCheck();
        EVector3D unscaledPosition;
        EVector3D unscaledCamz;

        EVector3D m_MouseRaySource;

        static SpaceNavigator s_SpaceNavigator = null;

        bool lockNorthUp = false;

        bool m_bPositiveUp = false;

        //horizontal and vertical optical fov.
        const double m_dFOVy_deg = 45;
        double m_dFOVx_deg = 0;

        int m_nLastMouseX = 0;
        int m_nLastMouseY = 0;

        int m_nMousePosx;
        int m_nMousePosy;

        double m_dSpeedF = 0;
        double m_dSpeedR = 0;
        double m_dSpeedU = 0;
        double m_dAZSpeed = 0;
        double m_dAXSpeed = 0;

        public static double SCREEN_SIZE = 1.0;

        double m_k;
        bool _viewZone = false;

        double _autoZoomOffset = 500;
        double _autoZoomBuffer = 500;
        double fps = 60;
        List<double> time_ms = new List<double>();

        public double k { get { return m_k; } }

        /// <summary>
        /// Width of the view at the target distance, in metres. At 90000 cm and 45° FOVx:
        /// 2·0.4142·90000·0.01≈745.6 m. The setter inverts this by changing the distance.
        /// </summary>
        public double screenWidth_m
        {
            get
            {
                return Math.Tan(Math.PI * m_dFOVx_deg * 0.5 / 180) * m_dCameraDistance_cm * 2.0 * 0.01;
            }
            set
            {
                CameraDistance_cm = value / (Math.Tan(Math.PI * m_dFOVx_deg * 0.5 / 180) * 2.0 * 0.01);
                m_bNeedUpdate = true;
            }
        }
        public double screenHeight_m
        {
            get
            {
                return Math.Tan(Math.PI * m_dFOVy_deg * 0.5 / 180) * m_dCameraDistance_cm * 2.0 * 0.01;
            }
            set
            {
                CameraDistance_cm = value / (Math.Tan(Math.PI * m_dFOVy_deg * 0.5 / 180) * 2.0 * 0.01);
                m_bNeedUpdate = true;
            }
        }

        const double m_dMinDistance_cm = 2;
        const double m_dMaxDistance_cm = 10000000000;

        /// <summary>
        /// Infinity and NaN are silently ignored. Values below 2 cm are clamped. Setting the
        /// distance also resets the wheel-zoom animation target, so a later wheel step scales from
        /// here.
        /// </summary>
        public double CameraDistance_cm
        {
            get
            {
                return m_dCameraDistance_cm;
            }
            set
            {
                if (double.IsInfinity(value))
                {
                    return;
                }
                if (double.IsNaN(value))
                {
                    return;
                }
                m_dCameraDistance_cm = value;
                if (m_dCameraDistance_cm < m_dMinDistance_cm)
                {
                    m_dCameraDistance_cm = m_dMinDistance_cm;
                }
                this.m_dDistanceAnimateTarget_cm = m_dCameraDistance_cm;
                UpdatePosition();
                m_bNeedUpdate = true;
            }
        }
        public EVector3D TargetENZ_cm
        {
            get
            {
                return new EVector3D(m_TargetENZ_cm);
            }
        }
        public EVector3 TargetENZ_cm_Struct
        {
            get
            {
                return new EVector3(m_TargetENZ_cm);
            }
        }
        public EVector3D PositionENZ_cm
        {
            get
            {
                return new EVector3D(m_PositionENZ_cm);
            }
        }
        /// <summary>
        /// A zero direction, as before any ray is computed, falls back to +z.
        /// </summary>
        public EVector3D MouseRayDirection
        {
            get
            {
                var n = m_MouseRayDirection;
                if (n.SquaredLength == 0)
                {
                    return new EVector3D(0, 0, 1);
                }
                return n;
            }
        }
        public EVector3D MouseRaySource
        {
            get
            {
                return m_MouseRaySource;
            }
        }

        public EVector3D m_CamX
        {
            get
            {
                return m_CameraOrientation.col(0);
            }
        }
        public EVector3D m_CamY
        {
            get 
            { 
                return m_CameraOrientation.col(1);
            }
        }
        public EVector3D m_CamZ
        {
            get 
            {
                var z = m_TargetENZ_cm - m_PositionENZ_cm;
                z.normalize();
                return z;
            }
        }

        /// <summary>
        /// Elevation above the horizon: an X angle of 0 gives 90.
        /// </summary>
        public double Height_deg
        {
            get
            {
                double dAngle_deg = 90 - m_dXAngle_deg;
                while (dAngle_deg <= -180)
                {
                    dAngle_deg += 360;
                }
                while (dAngle_deg > 180)
                {
                    dAngle_deg -= 360;
                }
                return dAngle_deg;
            }
        }
        /// <summary>
        /// Reads and writes wrap into (−180, 180]: 190 becomes −170 and −180 becomes 180. The
        /// setter flags a redraw only on change.
        /// </summary>
        public double XAngle_deg
        {
            get
            {
                double dAngle_deg = m_dXAngle_deg;
                while (dAngle_deg <= -180)
                {
                    dAngle_deg += 360;
                }
                while (dAngle_deg > 180)
                {
                    dAngle_deg -= 360;
                }
                return dAngle_deg;
            }
            set
            {
                double dAngle_deg = value;
                while (dAngle_deg <= -180)
                {
                    dAngle_deg += 360;
                }
                while (dAngle_deg > 180)
                {
                    dAngle_deg -= 360;
                }
                m_bNeedUpdate |= (m_dXAngle_deg != dAngle_deg);
                m_dXAngle_deg = dAngle_deg;
            }
        }
        public double YAngle_deg
        {
            get
            {
                double dAngle_deg = m_dYAngle_deg;
                while (dAngle_deg <= -180)
                {
                    dAngle_deg += 360;
                }
                while (dAngle_deg > 180)
                {
                    dAngle_deg -= 360;
                }
                return dAngle_deg;
            }
            set { m_dYAngle_deg = value; }
        }
        public double ZAngle_deg
        {
            get { return m_dZAngle_deg; }
            set { SetAngleZ(value); }
        }

        public bool PositiveUp { get { return m_bPositiveUp; } set { m_bPositiveUp = value; } }
        public double ZScale { get { return m_dZScale; } set { m_dZScale = value; } }
        /// <summary>
        /// Display2D also needs an X angle of exactly 0. While animating into 2D only
        /// Display2DRequested is true, and getMouseRay stays on the 3D path.
        /// </summary>
        public bool Display2DRequested { get { return this._viewmode == viewmode.TWOD; } }
        public bool Display2D { get { return this._viewmode == viewmode.TWOD && this.XAngle_deg == 0; } set { this._viewmode = value ? viewmode.TWOD : viewmode.THREED; } }
        public bool Display3D { get { return this._viewmode == viewmode.THREED; } }
        public bool DisplaySideView { get { return _viewmode == viewmode.SIDE; } }

        public double FollowAngle { get { return angledif; } set { this.angledif = value; } }

        public viewmode ViewMode { get { return _viewmode; } }

        public ECamera()
        {
            m_dCameraDistance_cm = 90000;
            m_dDistanceAnimateTarget_cm = m_dCameraDistance_cm;
            m_dXAngle_deg = 30;
            m_dZAngle_deg = 0;
            m_nLastMouseX = -1;
            m_nLastMouseY = -1;
            m_dSpeedF = 0;
            m_dSpeedR = 0;
            m_dSpeedU = 0;
            m_dAZSpeed = 0;
            m_dAXSpeed = 0;
            SetWindowSize_px(100, 100);
            UpdatePosition();
            m_nMousePosx = 50;
            m_nMousePosy = 50;
            getMouseRay(m_nMousePosx, m_nMousePosy, ref m_MouseRaySource, ref m_MouseRayDirection);

            // The 3D mouse is shared by all cameras. A failure leaves it null, and the next
            // constructor tries again.
            if(s_SpaceNavigator==null)
            {
                try
                {
                    s_SpaceNavigator = new SpaceNavigator();
                }
                catch(Exception)
                {
                    s_SpaceNavigator = null;
                }
            }
        }
        /// <summary>
        /// Derives heading and pitch from the offset. Nearly coincident points (under 10 cm) fall
        /// back to an offset of (0, −1000, −1000).
        /// </summary>
        public void SetupCamera(EVector3D target, EVector3D position)
        {
            var dif = position - target;
            if (dif.len() < 10.0)
            {
                dif.set(0, -1000, -1000);
            }

            var d2 = new EVector2D(dif);
            var north = new EVector2D(0, -1);
            var vUp = new EVector3D(0, 0, PositiveUp ? 1 : -1);

            var heading = d2.angleSigned(north);
            var pitch = vUp.Angle(dif);
            SetupCamera(target, dif.len(), heading, pitch);
        }
        public void SetupCamera(EVector3D TargetENZ_cm, double dDistance_cm, double? dHeading_deg =null, double? dPitch_deg=null)
        {
            if (dHeading_deg.HasValue)
            {
                SetAngleZ(dHeading_deg.Value);
            }
            if (dPitch_deg.HasValue)
            {
                XAngle_deg = dPitch_deg.Value;
            }
            m_TargetENZ_cm.set(TargetENZ_cm.x, TargetENZ_cm.y, TargetENZ_cm.z);
            CameraDistance_cm = dDistance_cm;
            m_dZScale = 1;
            m_bNeedUpdate = true;
        }
        public void NorthUp()
        {
            angledif = 0;
            var zAng = ConvertToShortestWay(m_dZAngle_deg, 0);
            animate("anglez", m_dZAngle_deg, zAng, 20, true);
        }

        public void Toggle2D3D()
        {
            // From 2D, a first press restores north-up if it is rotated. Only a north-up 2D view
            // goes to 3D.
            if (Display2D)
            {
                if (ZAngle_deg == 0)
                    set3D(); 
                else
                    this.NorthUp();
            }
            else if (Display3D)
            {
                this.set2D();
                this.NorthUp();
            }
            else if (DisplaySideView)
            {
                this.set3D();
            }
        }
        public void Toggle2D()
        {
            if (Display2D)
                set3D();
            else
                set2D();
        }
        public void Toggle3D()
        {
            if (Display3D)
                set2D();
            else
                set3D();
        }
        public void ToggleSideView()
        {
            if (DisplaySideView)
                this.set3D();
            else
                this.setSideView();
        }
        public void CycleView()
        {
            if(Display3D)
                this.set2D();
            else if(Display2D)
                this.setSideView();
            else if(DisplaySideView)
                this.set3D();
        }

        /// <summary>
        /// Already in 2D means an instant set. Otherwise the X angle and z scale animate to 0 and
        /// 0.01 while the mode switches immediately.
        /// </summary>
        public void set2D(bool animation=true)
        {
            if (Display2D)
            {
                animation = false;
            }
            double xangle = 0, zscale = 0.01;
            if (animation)
            {
                animate("anglex", m_dXAngle_deg, xangle, 20, true);
                animate("scalez", m_dZScale, zscale, 20, true);
            }
            else
            {
                m_dXAngle_deg = xangle;
                m_dZScale = zscale;
            }
            _viewmode = viewmode.TWOD;
        }
        public void set3D(bool animation=true)
        {
            if (Display3D)
            {
                animation = false;
            }
            double zscale = 1, xangle = 60;
            if (animation)
            {
                // Leaving 2D starts the z scale from 0.01 even though a 2D frame resets it to 1,
                // so the flattening animates out.
                double sz_init = Display2D ? 0.01 : m_dZScale;
                animate("anglex", m_dXAngle_deg, xangle, 20, true);
                animate("scalez", sz_init, zscale, 20, true);
            }
            else
            {
                m_dXAngle_deg = xangle;
                m_dZScale = zscale;
            }
            _viewmode = viewmode.THREED;
        }
        public void setSideView(bool animation=true)
        {
            if (DisplaySideView)
            {
                animation = false;
            }
            double zscale = 1, xangle = 90;
            if (animation)
            {
                double sz_init = Display2D ? 0.01 : m_dZScale;
                animate("anglex", m_dXAngle_deg, xangle, 20, true);
                animate("scalez", sz_init, zscale, 20, true);
            }
            else
            {
                m_dXAngle_deg = xangle;
                m_dZScale = zscale;
            }
            _viewmode = viewmode.SIDE;
        }
        /// <summary>
        /// Divides the third column (the z axis) of the current model-view by the z scale, so
        /// geometry drawn after it is not vertically exaggerated. A z scale of 0 gives infinities.
        /// </summary>
        public void unscale()
        {
            //we have to know the scale of z so we can unscale it.
            var mat = eGl.GetModelViewMatrix();
            mat[8] *= 1.0 / m_dZScale;
            mat[9] *= 1.0 / m_dZScale;
            mat[10] *= 1.0 / m_dZScale;
            mat[11] *= 1.0 / m_dZScale;
            eGl.LoadMatrix(mat);
        }

        /// <summary>The GL control the camera last rendered for (null before the first frame).</summary>
        public Controls.OpenGLWinFormsControl OpenTKControl { get; private set; }

        public void PrepareRender(GLParameters glp)
        {
            initMatrices();
            OpenTKControl = glp.m_MapView3D;
            lockNorthUp = glp.StaticPar.LockNorthUpin2D;
            eGl.Viewport(0, 0, m_nWindowSizeX_px, m_nWindowSizeY_px);
            eGl.MatrixModeProjection();
            eGl.LoadMatrix(projMatrix);
            eGl.MatrixModeModelView();
            eGl.LoadMatrix(modelMatrix);
        }

        /// <summary>
        /// The order matters. The matrices must exist before the orientation, position, mouse ray,
        /// frustum and projector are derived, because getMouseRay and the frustum read m_Projection
        /// and m_Model.
        /// </summary>
        public void initMatrices()
        {
            double distanceScale = 1.0 / m_dCameraDistance_cm;
            {
                projMatrix = calculateProjectionMatrix(Display2D, distanceScale);
                modelMatrix = calculateModelViewMatrix(distanceScale);
            }
            // The GL arrays are column-major, so they are transposed into row-major EMatrix form
            // before they are multiplied.
            m_Projection = new EMatrix(4, 4, projMatrix).t();
            m_Model = new EMatrix(4, 4, modelMatrix).t();
            viewMatrix = m_Projection * m_Model;
            // Multiplying by the distance undoes the 1/distance scale, leaving a unit rotation
            // whose columns are the camera axes.
            m_CameraOrientation = calculateOrientation(m_Model, m_dCameraDistance_cm);
            {
                UpdatePosition();
                getMouseRay(m_nMousePosx, m_nMousePosy, ref m_MouseRaySource, ref m_MouseRayDirection);

                frustumPlanes = calculateViewFrustum(0, 0, m_nWindowSizeX_px, m_nWindowSizeY_px);
            }
            // The projector snapshots the target and view transform of this frame. Points
            // projected later still use this frame until initMatrices runs again.
            screenProjector = new ScreenProjector(TargetENZ_cm, getViewTransform(), this.m_nWindowSizeX_px, this.m_nWindowSizeY_px);
        }
        /// <summary>
        /// Builds side planes from the rays through the four corners of the given pixel rectangle.
        /// Each ray end point is taken at the camera distance, so the planes pass through the
        /// target depth.
        /// </summary>
        public EPlane[] calculateViewFrustum(int x1, int y1, int x2, int y2)
        {
            try
            {
                EVector3D pos0 = null, dir0 = null, pos1 = null, dir1 = null, pos2 = null, dir2 = null, pos3 = null, dir3 = null;

                getMouseRay(x1, y1, ref pos0, ref dir0);
                var p0 = pos0 + dir0 * m_dCameraDistance_cm;

                getMouseRay(x2, y1, ref pos1, ref dir1);
                var p1 = pos1 + dir1 * m_dCameraDistance_cm;

                getMouseRay(x2, y2, ref pos2, ref dir2);
                var p2 = pos2 + dir2 * m_dCameraDistance_cm;

                getMouseRay(x1, y2, ref pos3, ref dir3);
                var p3 = pos3 + dir3 * m_dCameraDistance_cm;

                // Publishes the four corner points under these keys in the shared Temp store for
                // other code to read.
                Alvetro.Common.Utils.Temp.set("cam0", p0);
                Alvetro.Common.Utils.Temp.set("cam1", p1);
                Alvetro.Common.Utils.Temp.set("cam2", p2);
                Alvetro.Common.Utils.Temp.set("cam3", p3);

                EPlane cNear = new EPlane(pos1, p1, p0);
                EPlane cFar = new EPlane(pos3, p3, p2);
                EPlane cLeft = new EPlane(pos0, p0, p3);
                EPlane cRight = new EPlane(pos2, p2, p1);

                //these two have to be the right way around for dot products to work out.
                var near = new EPlane(m_PositionENZ_cm, m_CamZ * -1);

                // With PositiveUp the model z scale changes sign, which flips the handedness. The
                // normals are negated so that a positive distance still means outside.
                if (m_bPositiveUp)
                {
                    cNear.m_N.Scale(-1);
                    cFar.m_N.Scale(-1);
                    cLeft.m_N.Scale(-1);
                    cRight.m_N.Scale(-1);
                }

                // The orthographic 2D view has no eye-position near plane, so only the four side
                // planes are returned.
                if (Display2D)
                {
                    return new EPlane[] { cNear, cFar, cLeft, cRight };
                }
                else
                {
                    return new EPlane[] { near, cNear, cFar, cLeft, cRight };
                }
            }
            catch (Exception)
            {
            }
            // On any failure, an empty plane set is returned, so every plane test passes.
            return new EPlane[] { };
        }
        public EVector2D[] corners2D()
        {
            if (!Display2D)
                return null;
            var c = new EVector2D[4];
            var pos = new EVector3D(); //Setting to 0,0,0
            var dir = new EVector3D();

            getMouseRay(0, 0, ref pos, ref dir);
            c[0] = new EVector2D(pos);

            getMouseRay(m_nWindowSizeX_px - 1, 0, ref pos, ref dir);
            c[1] = new EVector2D(pos);
            
            getMouseRay(m_nWindowSizeX_px - 1, m_nWindowSizeY_px - 1, ref pos, ref dir);
            c[2] = new EVector2D(pos);
            
            getMouseRay(0, m_nWindowSizeY_px - 1, ref pos, ref dir);
            c[3] = new EVector2D(pos);

            return c;
        }
        /// <summary>
        /// Non-positive sizes are ignored, so a minimised window keeps the last valid size and FOV.
        /// </summary>
        public void SetWindowSize_px(int w, int h)
        {
            if (w <= 0 || h <= 0)
            {
                return;
            }

            m_nWindowSizeX_px = w;
            m_nWindowSizeY_px = h;
            
            {
                // Vertical FOV is fixed at 45°, so tan(22.5°)≈0.4142. Horizontal FOV follows the
                // aspect ratio: at 1920×1080, 0.4142·1.778=0.7364 gives about 72.8°.
                double dHalfHeightAtDist1_cm = Math.Tan(m_dFOVy_deg * 0.5 * Math.PI / 180.0);
                double dHalfWidthAtDist1_cm = dHalfHeightAtDist1_cm * (double)m_nWindowSizeX_px / (double)m_nWindowSizeY_px;
                m_dFOVx_deg = 2 * Math.Atan(dHalfWidthAtDist1_cm) * 180 / Math.PI;
                // k is pixels per unit size at depth 1. For a 100 px height: 100/(2·0.4142)≈120.7.
                m_k = m_nWindowSizeY_px / (2.0 * dHalfHeightAtDist1_cm);
            }
        }
        public void GetFov(out double x_deg, out double y_deg)
        {
            x_deg = m_dFOVx_deg;
            y_deg = m_dFOVy_deg;

        }
        void SetAngleZ(double dAngle_deg)
        {
            var ydeg = m_dZAngle_deg;
            m_dZAngle_deg = NormalizeAngle(dAngle_deg, 0, 360);
            if (m_dZAngle_deg != ydeg)
            {
                UpdatePosition();
                m_bNeedUpdate = true;
            }
        }
        /// <summary>
        /// Places the eye on a sphere of radius CameraDistance_cm around the target. t0 splits the
        /// distance by the X angle into horizontal (t0.x) and vertical (t0.y) parts, and t1 turns
        /// the horizontal part by the heading.
        /// </summary>
        public void UpdatePosition()
        {
            // With the north-up lock in 2D, the heading is forced to 0 on every position update,
            // whatever rotation was requested.
            if (lockNorthUp && Display2D)
            {
                m_dZAngle_deg = 0;
            }

            EVector2D t0 = new EVector2D(0, CameraDistance_cm);
            t0.rotateDEG(this.m_dXAngle_deg);

            EVector2D t1 = new EVector2D(0, t0.x);
            t1.rotateDEG(-this.m_dZAngle_deg);

            // Vertical sign follows PositiveUp, so with it false the eye sits at negative z
            // relative to the target.
            m_PositionENZ_cm.set(t1.x, t1.y, t0.y * GetUpDirection());

            // The unscaled position is stored before the z exaggeration stretches the offset. Size
            // and ray calculations use this exaggeration-free geometry.
            this.unscaledPosition = PositionENZ_cm + TargetENZ_cm;
            // Dividing by the z scale moves the eye vertically so that, after the model matrix
            // multiplies z back, it lands on the rendered sphere. Example: with a z scale of 0.01
            // the vertical offset grows ×100.
            m_PositionENZ_cm.z /= m_dZScale; //this stretches the position vector.
            m_PositionENZ_cm += m_TargetENZ_cm;
            m_PositionENZ_cmStruct = m_PositionENZ_cm.ToVector3d();

            this.unscaledCamz = (this.TargetENZ_cm - this.unscaledPosition).normalize();
        }
        public double GetUpDirection()
        {
            return m_bPositiveUp ? 1 : -1;
        }
        public void DrawCoordinateSystemAtTarget(double dSize_cm)
        {
            CameraRenderer.DrawCoordinateSystemAtTarget(dSize_cm);
        }
        /// <summary>
        /// One wheel notch (delta 120) gives t = 1 − 0.2 = 0.8, so the distance shrinks to 80%.
        /// −120 gives 1.2. With Ctrl the delta is divided by 10 in integer arithmetic, so ±120
        /// becomes ±12 and t = 0.98 or 1.02.
        /// </summary>
        public bool OnMouseWheel(MouseEventArgs e)
        {
            m_nMousePosx = e.X;
            m_nMousePosy = e.Y;
            getMouseRay(e.X, e.Y, ref m_MouseRaySource, ref m_MouseRayDirection);
            m_nWheelTime = Environment.TickCount;

            var sh = (Control.ModifierKeys & Keys.Shift) != 0;
            var ct = (Control.ModifierKeys & Keys.Control) != 0;

            var dZoom = e.Delta;
            if(ct)
            {
                dZoom /= 10;
            }

            // Shift changes vertical exaggeration instead of distance. A 120 notch gives v = 1.12,
            // and scrolling up divides the z scale by it.
            double t = dZoom / -120.0;
            if (sh)
            {
                double v = 1.0 + 0.001 * Math.Abs(dZoom);
                if (dZoom > 0) //up
                {
                    m_dZScale /= v;
                }
                else //down
                {
                    m_dZScale *= v;
                }
            }
            else
            {
                t *= 0.2;
                t = t + 1;

                // The auto-zoom offset moves by a t-weighted half screen width in the wheel
                // direction, so the next auto-zoom frame keeps the user's zoom.
                var oldWidthMetersAtTarget = this.screenWidth_m * 0.5;

                if (dZoom > 0)
                {
                    this._autoZoomOffset -= t * oldWidthMetersAtTarget;
                }
                else
                {
                    this._autoZoomOffset += t * oldWidthMetersAtTarget;
                }

                var animationFrames = ScaleZoomTarget(t);

                if (!following)
                {
                    // Zoom about the mouse: anim1 is the running aim, starting at the target, and
                    // it steps (1−t) of the way toward the point under the cursor. anim0 and anim1
                    // persist across notches until AnimationDone clears them, so repeated notches
                    // keep converging on the first cursor point.
                    if (localZoom && Display2D)
                    {
                        if (anim1 == null || anim0 == null)
                        {
                            anim1 = new EVector3D(TargetENZ_cm);
                            anim0 = new EVector3D(MouseRaySource);
                        }
                        anim1 -= (anim1 - anim0) * (1 - t);
                        double aim_x = anim1.x;
                        double aim_y = anim1.y;

                        animate("x", TargetENZ_cm.x, aim_x, animationFrames, true);
                        animate("y", TargetENZ_cm.y, aim_y, animationFrames, true);
                    }

                    if (localZoom3D && Display3D)
                    {
                        // 3D local zoom needs a surface hit point published under this Temp key.
                        // Without one, the zoom stays centred on the target.
                        var ttp = Temp.get("mousetouchpos", false) as EVector3D;
                        if (ttp != null)
                        {
                            if (anim1 == null || anim0 == null)
                            {
                                anim1 = new EVector3D(TargetENZ_cm);
                                anim0 = new EVector3D(ttp);
                            }
                            anim1 -= ((anim1 - anim0) * (1 - t));
                            
                            double aim_x = anim1.x;
                            double aim_y = anim1.y;
                            double aim_z = anim1.z;

                            animate("x", TargetENZ_cm.x, aim_x, animationFrames, true);
                            animate("y", TargetENZ_cm.y, aim_y, animationFrames, true);
                            animate("z", TargetENZ_cm.z, aim_z, animationFrames, true);
                            m_iVerticalPositionHost = null; //we already set z around the ttp, so no reason to keep it locked to the surface
                        }
                    }
                }
            }

            UpdatePosition();
            return true;
        }
        /// <summary>
        /// Counts timer ticks in which the followed position did not change. It lengthens the next
        /// heading animation.
        /// </summary>
        int numEqualFrames = 0;

        public bool OnMouseMove(MouseEventArgs e)
        {
            bool handled = true;
            var x = e.X;
            var y = e.Y;

            int dx = 0;
            int dy = 0;
            bool isMoving = m_dSpeedF != 0 || m_dSpeedR != 0 || m_dSpeedU != 0;

            // The −1 sentinel makes the first move after a reset produce zero delta instead of a
            // jump.
            if (m_nLastMouseX != -1 && m_nLastMouseY != -1)
            {
                dx = x - m_nLastMouseX;
                dy = y - m_nLastMouseY;
            }
            m_nLastMouseX = x;
            m_nLastMouseY = y;

            m_nMousePosx = x;
            m_nMousePosy = y;

            bool rot = false;
            rot |= e.Button == MouseButtons.Left && m_bLeftMouseRotation;
            rot |= e.Button == MouseButtons.Right && m_bRightMouseRotation;
            bool trans = false;
            trans |= (e.Button == MouseButtons.Middle);
            // Right button with Ctrl pans instead of rotating, but only when right-button rotation
            // is enabled.
            trans |= (e.Button == MouseButtons.Right) && m_bRightMouseRotation && Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.ControlKey).IsPressed;

            if (trans)
            {
                rot = false;
            }
            // With the north-up lock in 2D, rotation would be undone by UpdatePosition, so the
            // drag pans instead.
            if(rot && lockNorthUp && Display2D)
            {
                //2d lockNorthup
                trans = true;
                rot = false;
            }

            if (rot)
            {
                // A quarter degree per pixel. The heading animation is stopped so that it does not
                // fight the drag.
                this.Rotate(dx * 0.25, -dy * 0.25);
                EAnimationManager.Instance().Stop(this, "anglez");
            }
            else if (trans)
            {
                if(following)
                {
                    following = false;
                    EAnimationManager.Instance().Stop(this, null);
                }

                // Centimetres per pixel at the target: the view height at the target divided by
                // the pixel height. At 90000 cm and 1080 px: 2·0.4142·90000/1080≈69 cm/px.
                double dTranslationCoeff_cmPerPx = 2 * Math.Tan(m_dFOVy_deg * 0.5 * Math.PI / 180.0) * this.CameraDistance_cm / (double)(m_nWindowSizeY_px);
                double tTranslationForward_cm = dTranslationCoeff_cmPerPx * (double)dy;
                double tTranslationRight_cm = dTranslationCoeff_cmPerPx * (double)dx;
                if (this.DisplaySideView || Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.ShiftKey).IsPressed)
                {
                    MoveUp(tTranslationForward_cm);
                }
                else
                {
                    MoveForward(tTranslationForward_cm);
                    MoveRight(-tTranslationRight_cm);
                }
                UpdatePosition();
                DrapeTarget();
            }
            else
            {
                // Resetting the sentinel on a non-drag move keeps the next drag from starting with
                // the accumulated delta.
                m_nLastMouseX = -1;
                m_nLastMouseY = -1;
                
                handled = false;
            }
            // While key-driven motion is active the move is reported unhandled, so the caller
            // dispatches it again.
            if (isMoving)
            {
                handled = false; //Return handled to let the caller know that this event should be handled another time.
            }

            getMouseRay(m_nMousePosx, m_nMousePosy, ref m_MouseRaySource, ref m_MouseRayDirection);
            m_bNeedUpdate |= handled;

            return handled;
        }
        /// <summary>
        /// Per-tick update. It runs auto-zoom, follow, keyboard and 3D-mouse input, applies motion,
        /// notifies listeners on change, and returns whether a redraw is needed.
        /// </summary>
        public bool OnTimer(bool bFocused)
        {
            var autoZoomInfo = getAutoZoomInfo();
            if (autoZoomInfo != null)
            {
                var bb = new EBoundingBox();
                foreach (var pos in autoZoomInfo.ObjectsToAutoZoomTo)
                {
                    bb.Add(pos);
                }
                // Below 250 m of screen width, the margin jumps to 5000 cm so fast objects stay in
                // view. Otherwise it never goes below 100 cm.
                if (this.screenWidth_m < 250)
                {
                    this._autoZoomBuffer = 5000.0; //this is so planes don't just fly out of range.
                }
                if (this._autoZoomBuffer < 100.0)
                {
                    _autoZoomBuffer = 100.0;
                }
                bb.xmin -= (this._autoZoomBuffer + this._autoZoomOffset);
                bb.xmax += (this._autoZoomBuffer + this._autoZoomOffset);
                bb.ymin -= (this._autoZoomBuffer + this._autoZoomOffset);
                bb.ymax += (this._autoZoomBuffer + this._autoZoomOffset);
                this.ZoomTo(bb);
                // After fitting, the distance grows a further 10% as a margin.
                this.CameraDistance_cm += (this.CameraDistance_cm * 0.1);
            }

            // Linear speed scales with distance, so movement feels the same at every zoom. With
            // movementSpeed 2 at 90000 cm: max 1800 cm/tick, stop threshold 36, and acceleration
            // 180 at m_dSpeedScale 0.5.
            var calculatedSpeed_cm = movementSpeed * this.CameraDistance_cm / 100; //this might get bigger now, but that is ok.
            var c = calculatedSpeed_cm / 50;
            var acceleration = m_dSpeedScale * (calculatedSpeed_cm) / 5;

            var rotac = movementSpeed * 1.0;
            var c2 = 0.01;
            var acceleration2 = m_dSpeedScale * 0.1;

            var zoomscale = 1.05;
            var zoomFollowTransScale = 0d;

            // A hard camera keeps the decay factor at 0, so speed drops to zero on release. A soft
            // camera keeps 1 − 0.2·m_dSpeedScale of its speed per tick, for example 0.9 at 0.5,
            // and never less than 0.
            if (!hardCamera)
            {
                zoomFollowTransScale = 1.0 - m_dSpeedScale * 0.2;
                if (zoomFollowTransScale < 0)
                {
                    zoomFollowTransScale = 0;
                }
            }

            //set follow settings
            {
                var finfo = this.getFollowInfo();
                // An all-zero FollowInfo is treated as no data.
                if (finfo != null && finfo.isEmpty()) finfo = null;
                if (finfo != null)
                {
                    // The first frame with a follow target jumps straight to it with 0 frames.
                    // Later frames animate from the previous position.
                    if (oldpos == null)
                    {
                        var offsetAdd = this.followOffset.rotate(getFollowHeading(), new EVector3D(0, 0, 1));
                        doFlyTo(finfo.position + offsetAdd, 0);
                        oldpos = new EVector3D(finfo.position);
                        followInfo = (finfo);
                    }
                    else
                    {
                        if (finfo.position.equalTo(this.followInfo.position))
                        {
                            numEqualFrames++;
                        }
                        else
                        {
                            // While the middle button is held, follow updates are suspended so a
                            // manual pan is not overridden.
                            if (Control.MouseButtons != MouseButtons.Middle)
                            {
                                oldpos = new EVector3D(this.followInfo.position);
                                followInfo = (finfo);
                                followHeading = getFollowHeading();

                                var angle = followHeading + this.angledif;

                                if (this.viewZone)
                                {
                                    // With the view zone, the camera only moves once the object
                                    // leaves a circle around the target. Forward-looking then aims
                                    // 90% of the radius beyond the object in its direction of
                                    // travel.
                                    var d = this.getViewBoxRadius_cm();
                                    if (this.followInfo.position.Distance(this.TargetENZ_cm) > d)
                                    {
                                        //wait until position has left the view box
                                        EVector3D aim = this.followInfo.position;
                                        if (this.forwardLooking)
                                        {
                                            var dir2 = (finfo.position - TargetENZ_cm).normalize();
                                            aim = finfo.position + dir2 * (d * 0.9);
                                        }

                                        this.doFlyTo(aim, 0);
                                    }
                                }
                                else
                                {
                                    var translationScale = 1d;
                                    if (this.forwardLooking)
                                    {
                                        // Forward-looking scales the step between samples by
                                        // distance·0.003, overshooting along the motion when
                                        // zoomed out. Example: at 1000 cm the factor is 3.
                                        translationScale = this.CameraDistance_cm * 0.003;
                                    }
                                    var offsetAdd = this.followOffset.rotate(getFollowHeading(), new EVector3D(0, 0, 1));

                                    // Five seconds of frames at the measured rate, so the glide
                                    // lasts into the next sample.
                                    double transTimeFrames = 5.0 * fps;

                                    var dir1 = (finfo.position - oldpos);
                                    doFlyTo(oldpos + (dir1 * translationScale) + offsetAdd, (int)transTimeFrames);
                                }
                                // The heading turns over 4 frames per tick in which the position
                                // stood still, so irregular updates give a longer turn.
                                HeadTo(angle, numEqualFrames * 4);
                                numEqualFrames = 0;
                            }
                        }
                    }
                }
                else
                {
                    oldpos = null;
                }
            }

            speed fb = new speed(m_dSpeedF, this.hardCamera, c, calculatedSpeed_cm, acceleration);
            speed lr = new speed(m_dSpeedR, this.hardCamera, c, calculatedSpeed_cm, acceleration);
            speed ud = new speed(m_dSpeedU, this.hardCamera, c, calculatedSpeed_cm, acceleration);

            speed lra = new speed(m_dAZSpeed, this.hardCamera, c2, rotac, acceleration2);
            speed uda = new speed(m_dAXSpeed, this.hardCamera, c2, rotac, acceleration2);

            var l = Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.ControlKey).IsPressed;

            // Ctrl disables the movement keys, and so does a key still held from another consumer
            // (keytaken).
            if (bFocused && isKeyboardAvailable() && !l)
            {
                if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.Escape).IsPressed)
                {
                    circulateSpeed = 0;
                }
                if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.ShiftKey).IsPressed)
                {
                    if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.W).IsPressed || Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.Up).IsPressed)
                    {
                        ScaleZoomTarget(1 / zoomscale);
                    }
                    if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.S).IsPressed || Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.Down).IsPressed)
                    {
                        ScaleZoomTarget(zoomscale);
                    }
                    if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.R).IsPressed)
                    {
                        var t = new EVector3D(this.TargetENZ_cm) { z = 0 };
                        this.SetTarget(t);
                    }
                }
                else
                {
                    if (DisplaySideView)
                    {
                        //in sideview, W and S move the camera up/down
                        if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.S).IsPressed || Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.Down).IsPressed)
                        {
                            ud.backward();
                        }
                        if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.W).IsPressed || Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.Up).IsPressed)
                        {
                            ud.forward();
                        }
                    }
                    else
                    {
                        if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.S).IsPressed || Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.Down).IsPressed)
                        {
                            fb.backward();
                        }
                        if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.W).IsPressed || Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.Up).IsPressed)
                        {
                            fb.forward();
                        }
                    }
                    if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.A).IsPressed || Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.Left).IsPressed)
                    {
                        lr.backward();
                    }
                    if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.D).IsPressed || Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.Right).IsPressed)
                    {
                        lr.forward();
                    }
                    if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.V).IsPressed)
                    {
                        ud.backward();
                    }
                    if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.R).IsPressed)
                    {
                        ud.forward();
                    }
                    if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.Q).IsPressed)
                    {
                        lra.backward();
                    }
                    if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState(Keys.E).IsPressed)
                    {
                        lra.forward();
                    }
                }
            }

            m_dSpeedF = fb.end(zoomFollowTransScale);
            m_dSpeedR = lr.end(zoomFollowTransScale);
            m_dSpeedU = ud.end(zoomFollowTransScale);
            m_dAZSpeed = lra.end(zoomFollowTransScale);
            m_dAXSpeed = uda.end(zoomFollowTransScale);

            if (bFocused && s_SpaceNavigator != null)
            {
                handleSpaceNavigator();
            }

            if (m_dSpeedF != 0 || m_dSpeedR != 0 || m_dSpeedU != 0 || m_dAZSpeed != 0 || m_dAXSpeed != 0 || circulateSpeed != 0)
            {
                MoveForward(m_dSpeedF);
                MoveRight(m_dSpeedR);
                // Vertical speed is divided by the z scale so world movement matches what the
                // exaggerated view shows. A zero or negative scale skips it.
                if (m_dZScale > 0)
                {
                    MoveUp(m_dSpeedU / m_dZScale);
                }
                if (m_dSpeedF != 0 || m_dSpeedR != 0 || m_dSpeedU != 0)
                {
                    following = false;
                    if (m_dSpeedU != 0)
                    {
                        m_iVerticalPositionHost = null;
                    }
                }

                DrapeTarget();

                Rotate(m_dAZSpeed + circulateSpeed, m_dAXSpeed);
                m_bNeedUpdate = true;
            }

            // Listeners fire only when the target, an angle or the distance actually changed since
            // the last tick.
            changeCheck.begin();
            changeCheck.add(TargetENZ_cm.x);
            changeCheck.add(TargetENZ_cm.y);
            changeCheck.add(TargetENZ_cm.z);
            changeCheck.add(m_dXAngle_deg);
            changeCheck.add(m_dYAngle_deg);
            changeCheck.add(this.ZAngle_deg);
            changeCheck.add(CameraDistance_cm);
            if (changeCheck.isDirty())
            {
                foreach (var listen in m_iListener)
                {
                    listen.OnCameraChanged(this);
                }
            }

            bool ret = m_bNeedUpdate;
            m_bNeedUpdate = false;
            return ret;
        }

        /// <summary>
        /// Average frame rate over the last timestamps. It keeps at most 10 samples and drops
        /// samples older than 3 s. With fewer than 2 samples it returns 60. Example: 10 samples
        /// spanning 150 ms give 150/9≈16.7 ms, which is about 60 fps.
        /// </summary>
        private double getfps()
        {
            var d = System.DateTime.UtcNow;
            var currentTime_ms = d.Ticks / 10000.0;
            this.time_ms.Add(currentTime_ms);
            while (true)
            {
                if (this.time_ms.Count < 2)
                {
                    return 60.0;
                }
                double t = time_ms.Last() - time_ms.First();
                if (t > 3000)
                {
                    this.time_ms.RemoveAt(0);
                    continue;
                }
                if (this.time_ms.Count > 10)
                {
                    this.time_ms.RemoveAt(0);
                    continue;
                }
                t = t / (this.time_ms.Count - 1);
                return 1000 / t;
            }
        }

        /// <summary>
        /// Once keys are taken by others, the camera ignores the keyboard until every key is
        /// released.
        /// </summary>
        bool isKeyboardAvailable()
        {
            if (this.keytaken)
            {
                if (this.anykeydown())
                {
                    return false;
                }
                else
                {
                    this.keytaken = false;
                }
            }
            return true;
        }

        bool anykeydown()
        {
            // Scans every Keys value, so this costs one key-state query per enumeration member.
            foreach (var keyObj in Enum.GetValues(typeof(Keys)))
            {
                if (Alvetro.Utils.EUtil.KeyboardInfo.GetKeyState((Keys)keyObj).IsPressed) return true;
            }
            return false;
        }
        /// <summary>
        /// A null or NaN target is rejected without side effects. A valid one stops all animation,
        /// following and surface locking.
        /// </summary>
        public bool SetTarget(EVector3D enz_cm)
        {
            if (!isValidTarget(enz_cm))
            {
                return false;
            }
            EAnimationManager.Instance().Stop(this, null);
            following = false;
            m_iVerticalPositionHost = null;
            m_TargetENZ_cm = new EVector3D(enz_cm);
            m_bNeedUpdate = true;
            UpdatePosition();
            return true;
        }

        public enum ClipCode { Unknown, Inside, Outside, Intersecting };
        /// <summary>
        /// Classifies a box given by its corners against the view. The cheap plane test runs first,
        /// and only an undecided result falls through to projecting all eight corners. The loop
        /// reads corners[0..7], so fewer than eight corners throws.
        /// </summary>
        public ClipCode CalculateClipCode(EVector3D[] corners, EMatrix model = null, EMatrix proj = null, EVector3D offset = null, RectangleF screen = default(RectangleF))
        {
            var code = getFrustumPlanesClipCode(corners);
            if (code == ClipCode.Inside)
                return code;
            if (code == ClipCode.Outside)
                return code;

            if (model == null)
                model = m_Model;
            if (proj == null)
                proj = m_Projection;
            if (offset == null)
                offset = m_TargetENZ_cm;
            if (screen == default(RectangleF))
                screen = new RectangleF((float)-SCREEN_SIZE, (float)-SCREEN_SIZE, (float)SCREEN_SIZE * 2, (float)SCREEN_SIZE * 2);

            var Tscr_local = new EVector3D[8];
            EMatrix Tscr_camera;
            EMatrix Tscr_view;

            EMatrix TAbs = new EMatrix(4, 1);
            TAbs[3, 0] = 1;
            int i;
            {
                int nInside = 0;
                int numTooLow = 0;
                int numTooHigh = 0;
                double minx = double.MinValue;
                double maxx = double.MaxValue;
                double miny = double.MinValue;
                double maxy = double.MaxValue;

                for (i = 0; i < 8; i++)
                {
                    TAbs[0, 0] = corners[i].x - offset.x;
                    TAbs[1, 0] = corners[i].y - offset.y;
                    TAbs[2, 0] = corners[i].z - offset.z;
                    TAbs[3, 0] = 1;
                    Tscr_camera = model * TAbs;
                    Tscr_view = proj * Tscr_camera;

                    // Depth is taken with the signed w before w is made positive. This keeps
                    // points behind the eye distinguishable by z, while x and y keep their
                    // on-screen side.
                    var z = Tscr_view[2, 0] / Tscr_view[3, 0];
                    Tscr_view[3, 0] = Math.Abs(Tscr_view[3, 0]);
                    Tscr_view[0, 0] /= Tscr_view[3, 0];
                    Tscr_view[1, 0] /= Tscr_view[3, 0];

                    Tscr_local[i] = new EVector3D(Tscr_view[0, 0], Tscr_view[1, 0], z);

                    // The ±1.1 band gives a 10% margin beyond normalized depth −1..1 before a
                    // corner counts as in front of near or beyond far.
                    if (z < -1.1)
                    {
                        numTooHigh++;
                    }
                    if (z > 1.1)
                    {
                        numTooLow++;
                    }

                    if (minx < Tscr_local[i].x)
                    {
                        minx = Tscr_local[i].x;
                    }
                    if (maxx > Tscr_local[i].x)
                    {
                        maxx = Tscr_local[i].x;
                    }
                    if (miny < Tscr_local[i].y)
                    {
                        miny = Tscr_local[i].y;
                    }
                    if (maxy > Tscr_local[i].y)
                    {
                        maxy = Tscr_local[i].y;
                    }

                    if (
                        screen.Left <= Tscr_local[i].x
                        && screen.Right >= Tscr_local[i].x
                        && screen.Top <= Tscr_local[i].y
                        && screen.Bottom >= Tscr_local[i].y
                    )
                    {
                        nInside++;
                    }
                }
                // All eight corners inside the screen rectangle means Inside. Any one inside means
                // Intersecting.
                if (nInside == 8)
                {
                    return ClipCode.Inside;
                }
                if (nInside > 0)
                {
                    return ClipCode.Intersecting;
                }
                if (numTooHigh == 8) return ClipCode.Outside;
                if (numTooLow == 8) return ClipCode.Outside;
                if (!this.Display2D)
                {
                    // In perspective, corners on both sides of the depth range mean the box
                    // straddles the camera and must be treated as intersecting.
                    if (numTooHigh > 0 && numTooLow != 0) return ClipCode.Intersecting;
                }

                if (minx < screen.Left) return ClipCode.Outside;
                if (miny < screen.Top) return ClipCode.Outside;
                if (maxx > screen.Right) return ClipCode.Outside;
                if (maxy > screen.Bottom) return ClipCode.Outside;

                return ClipCode.Intersecting;
            }
        }
        /// <summary>
        /// Positive plane distance means outside. One plane with every corner outside proves
        /// Outside. Inside needs every corner on the inner side of every plane, and anything else
        /// is Unknown.
        /// </summary>
        public ClipCode getFrustumPlanesClipCode(EVector3D[] corners, EPlane[] planes = null)
        {
            if (planes == null) planes = this.frustumPlanes;
            // Before the first initMatrices there are no planes, so nothing can be decided.
            if (planes == null) return ClipCode.Unknown;
            int inside = 0;

            for (int i = 0; i < planes.Length; i++)
            {
                if (this.Display2D && i == 0) continue;
                int outside = 0;
                for (int k = 0; k < corners.Length; k++)
                {
                    var d = planes[i].DistanceToPoint(corners[k]);
                    if (d > 0)
                    {
                        outside++;
                    }
                    else
                    {
                        inside++;
                    }
                }
                if (outside == corners.Length)
                {
                    return ClipCode.Outside;
                }
            }

            // The inside count accumulates across all planes, so it equals corners × planes only
            // when nothing was outside anywhere.
            if (inside == corners.Length * planes.Length) return ClipCode.Inside;
            return ClipCode.Unknown;
        }
        /// <summary>
        /// An eye inside the box counts as intersecting without projection. A null box is Outside.
        /// </summary>
        public ClipCode CalculateClipCode(EBoundingBox box)
        {
            if (box == null)
            {
                return ClipCode.Outside;
            }
            if (box.Contains(m_PositionENZ_cm))
            {
                return ClipCode.Intersecting;
            }
            return CalculateClipCode(box.GetCorners(), m_Model, m_Projection, m_TargetENZ_cm);
        }
        /// <summary>Flies to x, y, z in 50 frames.</summary>
        public void FlyTo(double x, double y, double z) { FlyTo(x, y, z, 50); }

        public void FlyTo(double x, double y, double z, int nNumFrames)
        {
            FlyTo(new EVector3D(x, y, z), nNumFrames);
        }
        public void FlyTo(EVector3D p, int nNumFrames)
        {
            following = false;
            this.doFlyTo(p, nNumFrames);
        }
        public bool IsMoving()
        {
            bool ret = false;
            ret |= EAnimationManager.Instance().IsAnimating();
            ret |= m_dSpeedF != 0;
            ret |= m_dSpeedR != 0;
            ret |= m_dSpeedU != 0;
            ret |= m_dAZSpeed != 0;
            bool left = ((Control.MouseButtons & MouseButtons.Left) != 0);
            bool right = ((Control.MouseButtons & MouseButtons.Right) != 0);
            ret |= (left) && m_bLeftMouseRotation;
            ret |= (right) && m_bRightMouseRotation;
            ret |= ((Environment.TickCount - m_nWheelTime < 500));

            return ret;
        }
        /// <summary>
        /// Compares the raw heading, so a target equal only modulo 360 still animates, though along
        /// the short way.
        /// </summary>
        public void HeadTo(double dHeading, int nNumFrames)
        {
            if (dHeading == m_dZAngle_deg)
            {
                return;
            }
            double zAng = ConvertToShortestWay(m_dZAngle_deg, dHeading);
            
            animate("anglez", m_dZAngle_deg, zAng, nNumFrames, true);
        }
        /// <summary>
        /// Animation callback. It writes fields directly, bypassing the setters, so "dis" does not
        /// reset the wheel-zoom target. Its floor is 1 cm.
        /// </summary>
        public void SetAnimatingVariable(string sName, double dValue)
        {
            if (sName == "anglex")
            {
                this.XAngle_deg = dValue;
            }
            else if (sName == "anglez")
            {
                SetAngleZ(dValue);
            }
            else if (sName == "scalez")
            {
                m_dZScale = dValue;
            }
            else if (sName == "x")
            {
                m_TargetENZ_cm.x = dValue;
            }
            else if (sName == "y")
            {
                m_TargetENZ_cm.y = dValue;
            }
            else if (sName == "z")
            {
                m_TargetENZ_cm.z = dValue;
            }

            else if (sName == "dis")
            {
                m_dCameraDistance_cm = dValue;
                var minm = 1.0;
                if (m_dCameraDistance_cm < minm)
                {
                    m_dCameraDistance_cm = minm;
                }
            }

            this.UpdatePosition();
            m_bNeedUpdate = true;
        }
        /// <summary>
        /// Centres on the box. 2D fits the larger of width and height to the FOV with a 20% margin.
        /// 3D uses the box diagonal as the distance. A zero size keeps the current distance.
        /// </summary>
        public bool ZoomTo(EBoundingBox bb)
        {
            if (bb == null)
            {
                return false;
            }
            if (!bb.IsValidXY)
            {
                return false;
            }
            EAnimationManager.Instance().Stop(this, null);

            m_TargetENZ_cm = bb.Center;

            double m = 0;

            if (Display2D)
            {
                double d1 = bb.dx / (Math.Tan(m_dFOVx_deg * 0.5 * Math.PI / 180) * 2);
                double d2 = bb.dy / (Math.Tan(m_dFOVy_deg * 0.5 * Math.PI / 180) * 2);
                m = Math.Max(d1, d2) * 1.2;
            }
            else
            {
                m = bb.Diagonal();
            }
            if (m != 0)
            {
                this.CameraDistance_cm = m;
            }
            m_bNeedUpdate = true;
            this.following = false;
            m_iVerticalPositionHost = null;
            return true;
        }
        public bool TryGetScreenSize_px(double dSize_cm, EVector3D p, out double screenSize_px)
        {
            screenSize_px = ScreenSize_px(dSize_cm, p);
            return screenSize_px != 1e300;
        }
        /// <summary>
        /// Pixels covered by a world size at point p: k·size/depth. Depth is measured along the
        /// unscaled view axis, so p's height is first scaled by ZScale about the target to match
        /// that geometry.
        /// </summary>
        public double ScreenSize_px(double dSize_cm, EVector3D p)
        {
            if (Display2D)
            {
                // In 2D the depth is the camera distance everywhere. Example: k≈120.7 for a 100 px
                // high window, so 1000 cm at a distance of 90000 cm is about 1.3 px.
                return dSize_cm * k / CameraDistance_cm;
            }

            //since unscaledPosition and unscaledCamz is scaled by distance, we need to account for this here, too.
            p -= TargetENZ_cm;
            p.z *= this.ZScale;
            p += TargetENZ_cm;

            var dist = this.unscaledCamz.dot(p - unscaledPosition);
            if (dist <= 0)
            {
                // Points at or behind the eye report 1e300. TryGetScreenSize_px compares against
                // exactly this value.
                return 1e300; //max size                         
            }

            return k * dSize_cm / dist;
        }
        /// <summary>
        /// Inverse of ScreenSize_px. There is no guard for points behind the eye, so the result can
        /// be zero or negative there.
        /// </summary>
        public double LogicSize_cm(double dSize_px, EVector3D p)
        {
            if (Display2D)
            {
                return dSize_px * CameraDistance_cm / k;
            }

            //since unscaledPosition and unscaledCamz is scaled by distance, we need to account for this here, too.
            p -= TargetENZ_cm;
            p.z *= this.ZScale;
            p += TargetENZ_cm;

            var dist = this.unscaledCamz.dot(p - unscaledPosition);
            return dSize_px * dist / k;
        }
        public double LogicSizeFast_cm(double dSize_px, EVector3D p)
        {
            if (p == null)
            {
                p = GLCalculatePosition();
            }
            return LogicSize_cm(dSize_px, p);
        }
        public EVector2D getCurrentScreenPosition()
        {
            var vec = new EMatrix(4, 1);
            vec[0, 0] = 0;
            vec[1, 0] = 0;
            vec[2, 0] = 0;
            vec[3, 0] = 1;
            // Projects the current model-view origin. A point at or behind the eye (w ≤ 0) yields
            // null.
            var projm = eGl.GetModelProjectionMatrix();
            var viewm = eGl.GetModelViewMatrix();
            var proj = new EMatrix(4, 4, projm);
            var view = new EMatrix(4, 4, viewm);
            vec = proj.t() * view.t() * vec;
            if (vec[3, 0] <= 0)
            {
                return null;
            }
            double tx = (vec[0, 0] / vec[3, 0] + 1) * m_nWindowSizeX_px * 0.5;
            double ty = (1 - vec[1, 0] / vec[3, 0]) * m_nWindowSizeY_px * 0.5;
            return new EVector2D(tx, ty);
        }
        /// <summary>
        /// Projects with the cached view transform from initMatrices, relative to the current
        /// target. Screen y is flipped to grow downward.
        /// </summary>
        public EVector2D ProjectToScreen(EVector3D pos_cm)
        {
            var position = new EMatrix(4, 1);
            position[0, 0] = pos_cm.x - this.TargetENZ_cm.x;
            position[1, 0] = pos_cm.y - this.TargetENZ_cm.y;
            position[2, 0] = pos_cm.z - this.TargetENZ_cm.z;
            position[3, 0] = 1;

            var pos = this.getViewTransform() * position;
            if (pos[3, 0] <= 0)
            {
                return null;
            }
            var x = pos[0, 0] / pos[3, 0];
            var y = pos[1, 0] / pos[3, 0];
            var z = pos[2, 0] / pos[3, 0];

            var sx = (1 + x) * 0.5 * this.m_nWindowSizeX_px;
            var sy = (1 + y) * 0.5 * this.m_nWindowSizeY_px;

            sy = this.m_nWindowSizeY_px - sy;
            return new EVector2D(sx, sy);
        }
        /// <summary>
        /// Reads depth at the flipped pixel, since the GL window origin is bottom-left. Depth 1
        /// means the far plane, with nothing drawn there, and gives null. The result is in metres,
        /// not centimetres.
        /// </summary>
        public EVector3D unProject_m(double winx_px, double winy_px)
        { 
            winy_px = m_nWindowSizeY_px - winy_px;

            var depthBufferZ = eGl.getDepthBufferZ(winx_px, winy_px);
            if (depthBufferZ == 1)
                return null;

            var x = (2.0 * winx_px / m_nWindowSizeX_px) - 1.0;
            var y = (2.0 * winy_px / m_nWindowSizeY_px) - 1.0;
            var z = 2.0 * depthBufferZ - 1.0;
            var vec = new EMatrix(4, 1);
            vec[0, 0] = x;
            vec[1, 0] = y;
            vec[2, 0] = z;
            vec[3, 0] = 1;
            var mInv = this.getViewTransform().i();
            var inv = mInv * vec;
            var px = inv[0, 0] / inv[3, 0];
            var py = inv[1, 0] / inv[3, 0];
            var pz = inv[2, 0] / inv[3, 0];

            px += TargetENZ_cm.x;
            py += TargetENZ_cm.y;
            pz += TargetENZ_cm.z;
            return new EVector3D(px*0.01, py*0.01, pz*0.01);
        }
        public ScreenProjector getScreenProjecter()
        {
            return screenProjector;
        }

        ScreenProjector screenProjector;

        EMatrix viewMatrix;


        public EMatrix getViewTransform()
        {
            return viewMatrix;
        }

        /// <summary>
        /// Pixel-space overlay projection. x 0..W maps to −1..1 and y is flipped so the top is y=0.
        /// The array is column-major, so elements 12 and 13 are the translation. The same array is
        /// then reused as an identity-like model-view keeping mat[10] = −0.01. It pushes both
        /// stacks, so end2D must follow.
        /// </summary>
        public void begin2D()
        {
            double[] mat = new double[]{
                2.0/m_nWindowSizeX_px, 0,0,0, 
                0,-2.0/m_nWindowSizeY_px,0,0,
                0,0,0,0,
                -1,1,0,0
                };
            mat[10] = -.01;
            mat[15] = 1;
            eGl.MatrixModeProjection();
            eGl.PushMatrix();
            eGl.LoadMatrix(mat);
            eGl.MatrixModeModelView();
            mat[0] = 1;
            mat[5] = 1;
            mat[12] = 0;
            mat[13] = 0;
            eGl.PushMatrix();
            eGl.LoadMatrix(mat);
        }
        public void end2D()
        {
            eGl.MatrixModeProjection();
            eGl.PopMatrix();
            eGl.MatrixModeModelView();
            eGl.PopMatrix();
        }
        /// <summary>
        /// Turns a pixel into a world ray. Pixel y grows downward, so it is negated. Both axes are
        /// mapped to −1..1 around the window centre.
        /// </summary>
        public void getMouseRay(double x_px, double y_px, ref EVector3D pos, ref EVector3D ray)
        {
            double xc = m_nWindowSizeX_px / 2.0;
            double yc = m_nWindowSizeY_px / 2.0;
            double xp = x_px - xc;
            double yp = -(y_px - yc);
            var mi = new EMatrix3D();
            var view = m_Projection * m_Model;
            // In a straight-down 2D view, only the 2×2 horizontal part of the view is inverted.
            // The ray is vertical and its origin is the unprojected point on the plane of the
            // unscaled camera position.
            if (Display2D && this.XAngle_deg == 0)
            {
                try
                {
                    for (int i = 0; i < 2; i++)
                        for (int j = 0; j < 2; j++)
                            mi[i, j] = view[i, j];
                    mi[2, 2] = 1;
                    mi = mi.Inverse();

                    EVector3D p0 = new EVector3D(xp / xc, yp / yc, 0);
                    p0 = mi * p0;
                    p0 += this.unscaledPosition;

                    ray = new EVector3D(0, 0, GetUpDirection() * -1);
                    pos = (p0);
                }
                catch (Exception)
                {
                }
                // If the inverse throws, pos and ray are left unchanged.
                return;
            }
            else
            {
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        mi[i, j] = view[i, j];

                mi = mi.Inverse();

                // A singular view leaves pos and ray unchanged.
                if (mi == null)
                {
                    return;
                }

                // Depth 1 with the inverted 3×3 gives a direction through the pixel. The origin is
                // the eye position.
                EVector3D p = new EVector3D(xp / xc, yp / yc, 1);
                p = mi * p;
                p.normalize();
                ray = new EVector3D(p);
                pos = new EVector3D(m_PositionENZ_cm);
            }
        }
        public void DrawGL(GLParameters glp)
        {
            fps = getfps();
            CameraRenderer.DrawGL(this, glp);
        }

        public void DrawMouseRayCone(double dOpening)
        {
            CameraRenderer.DrawMouseRayCone(this, dOpening);
        }
        /// <summary>
        /// Maps the current model-view translation back through the inverse camera model into world
        /// space. If the inverse fails, it returns the target.
        /// </summary>
        public EVector3D GLCalculatePosition()
        {
            var pos = eGl.GetModelViewMatrix();
            EMatrix viewPoint = new EMatrix(4, 1);
            try
            {
                viewPoint[0, 0] = pos[12];
                viewPoint[1, 0] = pos[13];
                viewPoint[2, 0] = pos[14];
                viewPoint[3, 0] = 1;

                viewPoint = this.m_Model.i() * viewPoint;
                return m_TargetENZ_cm + new EVector3D(viewPoint[0, 0], viewPoint[1, 0], viewPoint[2, 0]);
            }
            catch (Exception)
            {
            }
            return m_TargetENZ_cm;
        }
        public ECoordSystem3D GLGetCurrentMatrix()
        {
            var cmat = new ECoordSystem3D();
            var mat = eGl.GetModelViewMatrix();
            // These assertions require an affine matrix with no projective row.
            Alvetro.Utils.EUtil.Assert(mat[3] == 0);
            Alvetro.Utils.EUtil.Assert(mat[7] == 0);
            Alvetro.Utils.EUtil.Assert(mat[11] == 0);
            Alvetro.Utils.EUtil.Assert(mat[15] == 1);
            cmat.X.set(mat[0], mat[1], mat[2]);
            cmat.Y.set(mat[4], mat[5], mat[6]);
            cmat.Z.set(mat[8], mat[9], mat[10]);
            cmat.P.set(mat[12], mat[13], mat[14]);
            return cmat;
        }
        #region followable
        /// <summary>Horisontal: the view turns with the followed object's gyro heading and looks level (X angle 90).</summary>
        public enum FollowMode { northup, runlineup, gyroup, cmgup, Horisontal };
        public class FollowInfo
        {
            public EVector3D position = null;
            public double gyro_deg;
            public double cmg_deg;
            public double routeheading_deg;

            /// <summary>
            /// Expects a non-null position. getFollowInfo filters null positions before this is
            /// called.
            /// </summary>
            public bool isEmpty() {
                if (position.isZero() && gyro_deg == 0 && cmg_deg==0 && this.routeheading_deg == 0)
                    return true; //empty, probably uninitialized. so we return null.
                return false;
            }
        }
        FollowInfo followInfo = null;
        WeakReference followObject_wr = null;
        public interface IFollowable
        {
            FollowInfo getFollowInfo();
            AutoZoomInfo getAutoZoomInfo();
        }
        public class AutoZoomInfo
        { 
            public List<EVector3D> ObjectsToAutoZoomTo;
        }
        public interface IListener
        {
            void OnCameraChanged(ECamera cam);
        }
        public interface IVerticalPositionHost
        {
            double GetVerticalPosition(double x, double y);
        }
        /// <summary>
        /// Held weakly, so a discarded followed object stops following by returning null.
        /// </summary>
        private IFollowable followObject
        {
            get
            {
                if (followObject_wr == null) return null;
                return followObject_wr.Target as IFollowable;
            }

            set
            {
                if (value == null)
                    followObject_wr = null;
                else
                    followObject_wr = new WeakReference(value);
            }
        }

        public IFollowable getFollowObject()
        {
            return followObject;
        }
        /// <summary>
        /// Each option is reported as active only while an object is set.
        /// </summary>
        public bool isFollowEnabled() { return followObject != null && following; }
        public bool isZoomToFitEnabled() { return followObject != null && _zoomToFit; }
        public bool isForwardLooking() { return followObject != null && forwardLooking; }
        public bool isViewZoneEnabled() { return followObject != null && viewZone; }

        EVector3D oldpos = null;


        double getFollowHeading()
        {
            if (followInfo == null) return 0;
            if (followMode == FollowMode.cmgup) return followInfo.cmg_deg;
            if (followMode == FollowMode.gyroup || followMode == FollowMode.Horisontal) return followInfo.gyro_deg;
            if (followMode == FollowMode.northup) return 0;
            if (followMode == FollowMode.runlineup) return followInfo.routeheading_deg;
            return 0;
        }

        private FollowInfo getFollowInfo()
        {
            if (!following) return null;
            if (followObject == null) return null;
            var info = followObject.getFollowInfo();
            if (info == null) return null;
            if (info.position == null) return null;
            return info;
        }

        public void onToggleFollow()
        {
            following = !following;
            if (!following)
            {
                EAnimationManager.Instance().Stop(this, null);
            }
        }
        public void setFollowMode(FollowMode fm)
        {
            this.followMode = fm;
            if (fm == FollowMode.Horisontal)
                XAngle_deg = 90;
            angledif = 0;
            this.followOffset.set(0, 0, 0);
            this.SetAngleZ(getFollowHeading());
            following = true;
            EAnimationManager.Instance().Stop(this, "anglez");
        }
        public FollowMode getFollowMode()
        {
            return this.followMode;
        }
        public void onResetFollowangle()
        {
            angledif = 0;
            this.followOffset.set(0, 0, 0);
            this.m_dZAngle_deg = getFollowHeading();
            EAnimationManager.Instance().Stop(this, "anglez");
        }

        public void onToggleForwardLooking()
        {
            this.forwardLooking = !this.forwardLooking;
        }

        public void onToggleViewZone()
        {
            this._viewZone = !this._viewZone;
            EAnimationManager.Instance().Stop(this, "x");
            EAnimationManager.Instance().Stop(this, "y");
            EAnimationManager.Instance().Stop(this, "z");
        }

        int m_nWheelTime = 0;


        EVector3D anim0 = null;
        EVector3D anim1 = null;
        FollowMode followMode = FollowMode.northup;
        public bool viewZone
        {
            get
            {
                return _viewZone;
            }
        }
        public EVector3D heading3D { get { return new EVector3D(m_dZAngle_deg); } }
        bool forwardLooking = false;

        /// <summary>
        /// Any finished animation drops the local-zoom anchor, so the next wheel notch re-anchors
        /// at the cursor.
        /// </summary>
        public void AnimationDone(string sName)
        {
            anim0 = null;
            anim1 = null;
        }

        bool _zoomToFit;
        /// <summary>
        /// Switching objects clears the offsets and surface lock and stops position animations.
        /// oldpos is reset so the first frame jumps.
        /// </summary>
        public void setFollowObject(IFollowable f)
        {
            angledif = 0;
            followOffset.set(0, 0, 0);
            m_iVerticalPositionHost = null;
            EAnimationManager.Instance().Stop(this, "x");
            EAnimationManager.Instance().Stop(this, "y");
            EAnimationManager.Instance().Stop(this, "z");
            oldpos = null;
            following = f != null;
            this.followObject = f;
        }
        public void LockToSurface(IVerticalPositionHost h)
        {
            m_iVerticalPositionHost = h == null ? null : new WeakReference(h);
            following = false;
        }
        /// <summary>
        /// Shares the followObject slot with following, so setting auto-zoom objects replaces the
        /// followed object.
        /// </summary>
        public void SetAutoZoomObjects(IFollowable f)
        {
            followObject = f;
            _zoomToFit = f != null;
            _autoZoomOffset = 500;
            this._autoZoomBuffer = 500;
        }
        #endregion

        /// <summary>
        /// Copies the transposed upper 3×3 of the model matrix. Rows of the view rotation become
        /// columns, that is, camera axes in world space.
        /// </summary>
        private static EMatrix3D calculateOrientation(EMatrix m_Model, double m_dCameraDistance_cm)
        {
            EMatrix3D MM = new EMatrix3D();
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    MM[c, r] = m_Model[r, c] * m_dCameraDistance_cm;
                }
            }
            return MM;
        }
        /// <summary>
        /// Scales the distance target, clamped to 2 cm..1e10 cm. Frames follow a line through (0.1,
        /// 80) and (0.5, 10): −175·m_dSpeedScale + 97.5, so 0.5 gives 10 frames and 0.1 gives 80.
        /// </summary>
        private int ScaleZoomTarget(double t)
        {
            this.m_dDistanceAnimateTarget_cm *= t;
            if (m_dDistanceAnimateTarget_cm < 2)
            {
                m_dDistanceAnimateTarget_cm = 2;
            }
            if (m_dDistanceAnimateTarget_cm > m_dMaxDistance_cm)
            {
                m_dDistanceAnimateTarget_cm = m_dMaxDistance_cm;
            }

            var maxms = 80.0;
            var mimi = 0.1;
            var mimix = 10.0;
            var mmx = 0.5;

            var m = (maxms - mimix) / (mimi - mmx);
            var k = mimix - m * mmx;

            var animationFrames = (int)(m * this.m_dSpeedScale + k);

            animate("dis", CameraDistance_cm, m_dDistanceAnimateTarget_cm, animationFrames, true);
            return animationFrames;
        }

        /// <summary>
        /// A hard camera collapses accepted animations to a single frame. The frame count is never
        /// below 1.
        /// </summary>
        void animate(string name, double valBeg, double valEnd, int numFrames, bool acceptHardCamera)
        {
            int nf = numFrames;
            if (acceptHardCamera && hardCamera)
            {
                nf = 1;
            }
            if (nf < 1)
            {
                nf = 1;
            }
            EAnimationManager.Instance().Animate(this, name, valBeg, valEnd, nf);
        }
        /// <summary>
        /// Shifts the destination by whole turns so the sweep is at most 180°. From 350 to 10 it
        /// returns 370.
        /// </summary>
        private double ConvertToShortestWay(double dFrom, double dTo)
        {
            while (dTo - dFrom > +180)
            {
                dTo -= 360;
            }
            while (dTo - dFrom < -180)
            {
                dTo += 360;
            }
            return dTo;
        }
        private double GetDnDirection()
        {
            return -(GetUpDirection());
        }
        /// <summary>
        /// Wraps into [min, max) by whole turns, so 360 becomes 0 and −90 becomes 270 for 0..360.
        /// </summary>
        private double NormalizeAngle(double dAngle, double dRangeMin, double dRangeMax)
        {
            while (dAngle < dRangeMin)
            {
                dAngle += 360;
            }
            while (dAngle >= dRangeMax)
            {
                dAngle -= 360;
            }
            return dAngle;
        }
        static private bool isValidTarget(EVector3D t)
        {
            if (t == null)
            {
                return false;
            }
            if (double.IsNaN(t.x))
            {
                return false;
            }
            if (double.IsNaN(t.y))
            {
                return false;
            }
            if (double.IsNaN(t.z))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lowers or raises the target to the ground. It samples 30 points on a circle of radius
        /// distance/10 and animates to the median height. int.MinValue from the host means no data
        /// there and is skipped. If the host has been collected, nothing happens.
        /// </summary>
        private void DrapeTarget()
        {
            if (m_iVerticalPositionHost == null)
            {
                return;
            }
            var h = m_iVerticalPositionHost.Target as IVerticalPositionHost;
            if (h == null)
            {
                return;
            }
            var count = 30;
            var rad = (this.CameraDistance_cm) / 10;
            List<double> z = new List<double>();
            for (int i = 0; i < count; i++)
            {
                var x1 = rad * Math.Cos(i * 2 * Math.PI / count) + m_TargetENZ_cm.x;
                var y1 = rad * Math.Sin(i * 2 * Math.PI / count) + m_TargetENZ_cm.y;
                var z1 = h.GetVerticalPosition(x1, y1);
                if (z1 != int.MinValue)
                {
                    z.Add(z1);
                }
            }
            if (z.Count > 0)
            {
                z.Sort();
                var tz = z[z.Count / 2] - m_TargetENZ_cm.z;
                animate("z", m_TargetENZ_cm.z, m_TargetENZ_cm.z + tz, 20, true);
            }
        }
        private void MoveRight(double dDelta_cm)
        {
            EVector2D r = new EVector2D(m_dZAngle_deg + 90);
            r.normalize(dDelta_cm);
            m_TargetENZ_cm.x += r.x;
            m_TargetENZ_cm.y += r.y;
            m_PositionENZ_cm.x += r.x;
            m_PositionENZ_cm.y += r.y;
        }
        /// <summary>
        /// Beyond −45° the view is flipped, so the vertical direction is inverted to match what the
        /// user sees.
        /// </summary>
        private void MoveUp(double dDelta_cm)
        {
            if (this.XAngle_deg < -45)
            {
                dDelta_cm *= -1;
            }
            m_PositionENZ_cm.z += dDelta_cm * GetUpDirection();
            m_TargetENZ_cm.z += dDelta_cm * GetUpDirection();
        }
        /// <summary>
        /// A destination more than twice the camera distance away is jumped to instantly instead of
        /// animated.
        /// </summary>
        private void doFlyTo(EVector3D p, int nNumFrames)
        {
            if (p == null)
            {
                return;
            }

            if (tooFarAwayFromCurrentPosition(p))
            {
                //skip this frame, since it is going to be too crazy of a fly.
                EAnimationManager.Instance().Stop(this, null);
                this.m_TargetENZ_cm = new EVector3D(p);
                this.UpdatePosition();
                m_bNeedUpdate = true;
            }
            else
            {
                animate("x", m_TargetENZ_cm.x, p.x, nNumFrames, true);
                animate("y", m_TargetENZ_cm.y, p.y, nNumFrames, true);
                animate("z", m_TargetENZ_cm.z, p.z, nNumFrames, true);
            }
        }

        /// <summary>
        /// Compares squared values. At 1000 cm distance the limit is 2000 cm, that is 4e6 squared.
        /// </summary>
        private bool tooFarAwayFromCurrentPosition(EVector3D flyTarget)
        {
            var d = CameraDistance_cm * 2;
            var maxDist = d * d;
            return m_TargetENZ_cm.SquaredDistance(flyTarget) > maxDist;
        }

        void get2D_near_far_clipping(out double n,out double f,double dScale)
        {
            get_near_far_clipping_from_absolute_z_limits(out n, out f, dScale, -10000, 10000);
        }

        private void get_near_far_clipping_from_absolute_z_limits(out double n, out double f, double dScale, double abs_n_m, double abs_f_m)
        {
            //absolute = real world coordinates, not target-relative
            var absNear = abs_n_m * 100 - this.m_TargetENZ_cm.z;
            var absFar = abs_f_m * 100 - this.m_TargetENZ_cm.z;
            // The model matrix translates by −1, so the target lies at depth 1. Adding 1 turns a
            // target-relative height into eye-relative depth. Example: at a distance of 1000 cm
            // with the target at z 0, the −10000 m limit gives n = 1 − 1000000/1000 = −999.
            n = 1 + absNear * dScale;//summated with 1 to make textured camera alter zoom less
            f = 1 + absFar * dScale;
        }
        
        static private void get_near_far_clipping_from_thickness_around_target(out double n, out double f, double dScale, double clip_thickness_m)
        {
            //rel
            n = 1 - clip_thickness_m * 100 * dScale;
            f = 1 + clip_thickness_m * 100 * dScale;
        }

        /// <summary>
        /// Heading input is mirrored past −45° X angle. The X angle only changes in 3D. angledif
        /// records the offset from the follow heading so following keeps the user's turn.
        /// </summary>
        private void Rotate(double dAngleDeltaZ_deg, double dAngleDeltaX_deg)
        {
            if (this.XAngle_deg < -45)
            {
                dAngleDeltaZ_deg *= -1;
            }
            SetAngleZ(m_dZAngle_deg + dAngleDeltaZ_deg);
            if (Display3D)
            {
                this.XAngle_deg = this.XAngle_deg + dAngleDeltaX_deg;
            }
            angledif = this.ZAngle_deg - followHeading;
            UpdatePosition();
        }

        public ITouchVolume getTouchVolume(double opening)
        {
            var mouseSource = this.MouseRaySource;
            var mouseDir = this.MouseRayDirection;
            if (Display2D)
            {
                var h = this.CameraDistance_cm * opening;
                return new CylinderVolume(mouseSource, mouseDir, h);
            }
            else
            {
                return new ConeVolume(mouseSource, mouseDir, opening);
            }
        }

        public bool pointInsideFrustum(EVector3D p_cm)
        {
            foreach (var v in this.frustumPlanes)
            {
                if (v.DistanceToPoint(p_cm) > 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Half the visible height at the target times the zone fraction. At 0.5 with a 745 m high
        /// view, that is about 186 m.
        /// </summary>
        public double getViewBoxRadius_cm()
        {
            double ret = viewZoneSize_pct * this.LogicSize_cm(m_nWindowSizeY_px, m_TargetENZ_cm) * 0.5;
            return ret;
        }

        /// <summary>
        /// In 2D the test is horizontal distance to the ray source. In 3D it is a ray–sphere test.
        /// </summary>
        public bool MouseCutsSphere(EVector3D spherecenter_cm, double r_cm)
        {
            if (Display2D)
            {
                return spherecenter_cm.squaredHorizontalDistance(this.MouseRaySource) < r_cm * r_cm;
            }
            else
            {
                return spherecenter_cm.RayCutsSphere(MouseRaySource, MouseRayDirection, r_cm);
            }
        }

        AutoZoomInfo getAutoZoomInfo()
        {
            var fo = followObject as ECamera.IFollowable;
            if (fo == null) return null;
            var az = fo.getAutoZoomInfo();
            if (az == null) return null;
            if (az.ObjectsToAutoZoomTo == null) return null;
            if (az.ObjectsToAutoZoomTo.Count == 0) return null;
            return az;
        }

        private void MoveForward(double dDelta_cm)
        {
            var n = new EVector2D(m_dZAngle_deg);
            n.normalize(dDelta_cm);
            if (this.XAngle_deg < -45) n.scale(-1);
            m_TargetENZ_cm.x += n.x;
            m_TargetENZ_cm.y += n.y;
            m_PositionENZ_cm.x += n.x;
            m_PositionENZ_cm.y += n.y;
        }

        /// <summary>
        /// Builds an OpenGL column-major projection into the shared projMatrix field and returns
        /// that same array. The model matrix scales the world by 1/distance, so n=0.1 and f=1000
        /// are in multiples of the camera distance. With a distance of 1000 m, the perspective
        /// range is 100 m to 1,000 km.
        /// </summary>
        private double[] calculateProjectionMatrix(bool is2D, double dScale)
        {
            double n = 0.1;
            double f = 1000.0;
            projMatrix[0] = 1.0 / Math.Tan(m_dFOVx_deg / 2.0 * Math.PI / 180.0);
            projMatrix[5] = 1.0 / Math.Tan(m_dFOVy_deg / 2.0 * Math.PI / 180.0);
            // The 2D branch is orthographic (element 11 = 0, element 15 = 1). Its near and far
            // come from fixed absolute heights, and far is floored at 1000 distance units.
            if (is2D)
            {
                get2D_near_far_clipping(out n, out f, dScale);
                if (f < 1000)
                {
                    f = 1000;
                }
                // This is a side effect: preparing a 2D frame always resets the vertical
                // exaggeration to 1.
                m_dZScale = 1;
                projMatrix[10] = -2 / (f - n);
                projMatrix[11] = 0;
                projMatrix[14] = -(f + n) / (f - n);
                projMatrix[15] = 1;
            }
            else
            {
                projMatrix[10] = -(f + n) / (f - n);
                projMatrix[11] = -1;
                projMatrix[14] = -2 * f * n / (f - n);
                projMatrix[15] = 0;
            }
            return projMatrix;
        }

        /// <summary>
        /// Target-relative model-view. It shifts by −1 so the target sits one unit in front of the
        /// eye, rotates by the Y, X and Z angles in that order, and then scales by 1/distance. The
        /// z scale carries the exaggeration and the up sign, so with PositiveUp false z is
        /// mirrored.
        /// </summary>
        private double[] calculateModelViewMatrix(double dScale)
        {
            var m = new ECoordSystem3D();
            m.Translate(0, 0, -1);
            m.RotateZ(m_dYAngle_deg - 90);
            m.RotateX(m_dXAngle_deg);
            m.RotateZ(-ZAngle_deg);

            m.Scale(dScale, dScale, dScale * m_dZScale * GetUpDirection());
            return new double[]{
                    m.X.x, m.X.y, m.X.z, 
                    0,
                    m.Y.x, m.Y.y, m.Y.z, 
                    0,
                    m.Z.x, m.Z.y, m.Z.z, 
                    0, 
                    m.P.x, m.P.y, m.P.z, 
                    1
            };
        }

        /// <summary>
        /// Converts the device rotation into rates. It turns the unit axes and takes the tilt of
        /// the rotated z against x and y. A read failure skips the tick.
        /// </summary>
        private void handleSpaceNavigator()
        {
            DeviceTransform trans;
            try
            {
                trans = s_SpaceNavigator.ReadTransform;
            }
            catch (Exception)
            {
                return;
            }

            if (trans.Angle != 0)
            {
                double dRadius = 1.0;
                EVector3D ux = new EVector3D(dRadius, 0, 0);
                EVector3D uy = new EVector3D(0, dRadius, 0);
                EVector3D uz = new EVector3D(0, 0, dRadius);
                EVector3D rotaxis = trans.rotaxis;
                double dAngle = trans.Angle * 0.01;

                EVector3D nx = ux.rotate(dAngle, rotaxis);
                EVector3D ny = uy.rotate(dAngle, rotaxis);
                EVector3D nz = uz.rotate(dAngle, rotaxis);

                double del = nx.dot(ux);
                double k = Math.Atan(nz.dot(ux) / del) * 5;
                m_dAZSpeed = k;
                del = ny.dot(uy);
                double f = Math.Atan(nz.dot(uy) / del) * 2;
                m_dAXSpeed = f;

                //spins too little
                double skaliermeInFalsch = 30;

                this.m_dAZSpeed *= skaliermeInFalsch;
                this.m_dAXSpeed *= skaliermeInFalsch;

            }
            
            if (trans.X != 0 || trans.Y != 0 || trans.Z != 0)
            {
                if (this.Display2D)
                {
                    
                    // In 2D the device Y axis zooms: |Y| = 200 gives a factor of 1.1, and negative
                    // Y gives its inverse.
                    var numb = CameraDistance_cm * 0.0005;
                    m_dSpeedF = -trans.Z * numb;
                    m_dSpeedR = +trans.X * numb;
                    double d = 1 + Math.Abs(trans.Y) * 0.0005;
                    if (trans.Y < 0)
                    {
                        d = 1 / d;
                    }
                    this.CameraDistance_cm *= d;
                }
                else
                {
                    var numb = CameraDistance_cm * 0.0004;
                    this.m_dSpeedF = -trans.Z * numb;
                    this.m_dSpeedR = +trans.X * numb;
                    this.m_dSpeedU = +trans.Y * numb;
                }
            }
        }

        public class ScreenProjector
        {
            EMatrix currentTransform;
            double x0;
            double y0;
            double z0;
            double rx;
            double ry;
            EMatrix k = new EMatrix(4, 1);

            public ScreenProjector(EVector3D target_cm, EMatrix currentTransform, int windowWidth_px, int windowHeight_px)
            {
                x0 = target_cm.x;
                y0 = target_cm.y;
                z0 = target_cm.z;
                this.currentTransform = currentTransform;
                rx = windowWidth_px * 0.5;
                ry = windowHeight_px * 0.5;
            }

            /// <summary>
            /// Same projection as ProjectToScreen, but with the target and transform fixed at
            /// construction.
            /// </summary>
            public EVector2D projectToScreen(EVector3D pENZ_cm)
            {
                if (k == null || currentTransform == null)
                {
                    return null;
                }
                k[0, 0] = pENZ_cm.x - x0;
                k[1, 0] = pENZ_cm.y - y0;
                k[2, 0] = pENZ_cm.z - z0;
                k[3, 0] = 1;

                var pos = currentTransform * k;
                if (pos[3, 0] <= 0)
                {
                    return null;
                }
                double sx = (1 + pos[0, 0] / pos[3, 0]) * rx;
                double sy = (1 - pos[1, 0] / pos[3, 0]) * ry;
                return new EVector2D(sx, sy);
            }
        }

        /// <summary>
        /// Per-axis speed for one tick. forward and backward set full speed on a hard camera, or
        /// add acceleration on a soft one. end decays untouched axes, snaps values under the
        /// minimum to 0, and clamps to ±max.
        /// </summary>
        private class speed
        {
            bool hardCamera;
            double currentSpeed;
            double dMinSpeed;
            double dMaxSpeed;
            double dAcceleration;
            bool breakit = true;

            public speed(double currentSpeed, bool hardCamera, double dMinSpeed, double dMaxSpeed, double dAcceleration)
            {
                this.currentSpeed = currentSpeed;
                this.hardCamera = hardCamera;
                this.dMaxSpeed = dMaxSpeed;
                this.dAcceleration = dAcceleration;
                this.dMinSpeed = dMinSpeed;
            }

            internal void forward()
            {
                if (hardCamera)
                {
                    currentSpeed = dMaxSpeed;
                }
                else
                {
                    currentSpeed += dAcceleration;
                }
                breakit = false;
            }

            internal void backward()
            {
                if (hardCamera)
                {
                    currentSpeed = -dMaxSpeed;
                }
                else
                {
                    currentSpeed -= dAcceleration;
                }
                breakit = false;
            }

            internal double end(double ss)
            {
                if (breakit)
                {
                    currentSpeed *= ss;
                    if (Math.Abs(currentSpeed) < dMinSpeed)
                    {
                        currentSpeed = 0;
                    }
                }
                if (currentSpeed > dMaxSpeed)
                {
                    currentSpeed = dMaxSpeed;
                }
                if (currentSpeed < -dMaxSpeed)
                {
                    currentSpeed = -dMaxSpeed;
                }
                return currentSpeed;
            }
        }
    }
}
