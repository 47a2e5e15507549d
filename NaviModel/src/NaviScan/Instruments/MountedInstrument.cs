/*
 * Places an instrument at a fixed offset and fixed mount angles relative to the reference point of
 * the parent online connection, and draws it in the 3D view. Mount offsets are stored in metres,
 * while drawing positions are in centimetres. On each DrawGL call the current roll, pitch and
 * heading rotate the offset to give the instrument position. That position is stored in pos_m for
 * later centre queries.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using CaltaTec;
using Alvetro.Utils;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace NaviModel.NaviScan.Instruments
{
    public class MountedInstrument : InstrumentNode
    {
        /// <summary>
        /// Mount offset along each axis in metres, as set by SetMounting and shown read-only in the
        /// property grid.
        /// </summary>
        protected double dx_m = 0;
        protected double dy_m = 0;
        protected double dz_m = 0;

        /// <summary>
        /// World position in metres from the last DrawGL that found a connection; it stays null
        /// until then.
        /// </summary>
        protected EVector3D pos_m;
        public double MountRoll_deg;
        public double MountPitch_deg;
        public double MountHeading_deg;
        /// <summary>
        /// A non-zero value replaces the computed height of the instrument in DrawGL.
        /// </summary>
        protected double instrumentDepth = 0.0;

        public EVector3D GetMountedPosition_m()
        {
            return pos_m;
        }

        internal void SetMounting(float mntX_m, float mntY_m, float mntZ_m)
        {
            dx_m = mntX_m;
            dy_m = mntY_m;
            dz_m = mntZ_m;
        }

        internal void SetMountingAngles(float roll_deg, float pitch_deg, float heading_deg)
        {
            MountRoll_deg = roll_deg;
            MountPitch_deg = pitch_deg;
            MountHeading_deg = heading_deg;
        }

        /// <summary>
        /// The offsets are shown read-only here, so they change only through SetMounting.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Mounting");
            dgc.addDoubleReadOnly("X", dx_m, "m", 1, "");
            dgc.addDoubleReadOnly("Y", dy_m, "m", 1, "");
            dgc.addDoubleReadOnly("Z", dz_m, "m", 1, "");
        }

        public override void DrawGL(GLParameters glp)
        {
            // While this global flag is set, neither the base drawing nor the instrument is drawn.
            if (Alvetro.DBIO.hacks.jeffs_scale_hack)
            {
                return;
            }
            base.DrawGL(glp);

            var crp = getParent<NaviModel.OnlineConnection.NMOnlineConnection>()?.getCRP(false);

            // can't do anything without a connection
            if ((object)crp == null)
                return;

            double roll_deg = crp.Roll;
            double pitch_deg = crp.Pitch;
            double heading_deg = crp.Gyro;

            EVector3D mountvector_m = new EVector3D(dx_m, dy_m, dz_m);
            // The rotation uses the live vessel attitude, not the Mount*_deg angles.
            EMatrix3D rotation = EMatrix3D.rotationMatrixDEG(roll_deg, pitch_deg, heading_deg);

            EVector3D row0 = rotation.col(0);
            EVector3D row1 = rotation.col(1);
            EVector3D row2 = rotation.col(2);

            // GetDrawCenter is in centimetres, and the factor 0.01 turns it into metres to match
            // the offsets.
            EVector3D pos0_m = crp.GetDrawCenter() * 0.01;

            // Each step moves along one rotated axis by one offset, so the yellow lines trace the
            // lever arm axis by axis.
            EVector3D pos1_m = pos0_m + row0 * dx_m;
            EVector3D pos2_m = pos1_m + row1 * dy_m;
            EVector3D pos3_m = pos2_m + row2 * dz_m;

            // For example, with zero attitude and offsets (1, 2, 3), pos_m is the reference point
            // plus (1, 2, 3) metres.
            pos_m = rotation * mountvector_m + pos0_m;

            if (instrumentDepth != 0)
            {
                pos_m.z = instrumentDepth;
            }

            EVector3D cameratargetpos_cm = glp.Camera.TargetENZ_cm;

            glp.CameraLightBeg();
            GL.PushAttrib(AttribMask.CurrentBit);

            bool selected = IsSelected();
            // A selected instrument is drawn green with a sphere scale of 1.2, otherwise grey at
            // 1.
            Color color = selected ? CoreColors.Green : Color.FromArgb(180, 180, 180);
            double len = selected ? 1.2 : 1;
            eGl.glColor(color);
            glp.DrawSphereManip(pos_m * 100, len);
            eGl.PopAttributes();
            glp.CameraLightEnd();

            glp.DrawLine(pos0_m * 100, pos1_m* 100, CoreColors.Yellow, 2);
            glp.DrawLine(pos1_m* 100, pos2_m* 100, CoreColors.Yellow, 2);
            glp.DrawLine(pos2_m* 100, pos_m* 100, CoreColors.Yellow, 2);
        }

        /// <summary>
        /// Returns null until DrawGL has stored a position, so callers must handle that case.
        /// </summary>
        public override EVector3D GetCenterPositionENZ_cm()
        {
            if ((object)pos_m == null)
                return null;
            return pos_m * 100;
        }
    }
}
