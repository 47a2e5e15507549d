/*
 * Scene node that anchors child CoordinateSystemVector items to a host waypoint (E3DLink). On each
 * timer tick UpdatePosition builds a frame from the host's centre position and its gyro, roll and
 * pitch, optionally mirrored in Z, and passes it to every child vector. DrawGL applies the
 * matching OpenGL transform before the base class draws the children. The context menu adds new
 * vectors, and the dynamic grid and Serialize expose and persist the host, orientation and draw
 * flags.
 */
using System.Linq;
using System.ComponentModel;
using SelroNor;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;

namespace NaviModel
{
    public class VectorHierarchy : ENMSelectable
    {
        /// <summary>
        /// The orientation type of the coordinate system
        /// </summary>
        public enum CoordinateSystemType
        {
            [Description("Left Handed")]
            LeftHanded,
            [Description("Right Handed")]
            RightHanded,
        }
        public static string s_GetTypeName()
        {
            return "VectorHierarchy";
        }
        public override string GetTypeName()
        {
            return VectorHierarchy.s_GetTypeName();
        }

        /// <summary>
        /// The type of coordinate system
        /// </summary>
        public CoordinateSystemType GetCoordinateSystemType()
        {
            return cstype;
        }
        /// <summary>
        /// Right-handed is both the field's starting value and the value Serialize uses when none
        /// is stored.
        /// </summary>
        protected CoordinateSystemType cstype = CoordinateSystemType.RightHanded;

        /// <summary>
        /// Only decides whether the dynamic grid lists the orientation field; the parameterless
        /// constructor sets it to true.
        /// </summary>
        public bool ShowCoordinateSystemTypeProperty {get;set;}

        public VectorHierarchy()
        {
            ShowCoordinateSystemTypeProperty = true;
        }
        /// <summary>
        /// Runs the parameterless constructor first, then overrides the flag.
        /// </summary>
        public VectorHierarchy(bool showCoordinateSystemTypeProperty):this()
        {
            ShowCoordinateSystemTypeProperty = showCoordinateSystemTypeProperty;
        }

        /// <summary>
        /// Starts true, but Serialize falls back to false when no value is stored.
        /// </summary>
        private bool _Draw3D = true;
        public bool Draw3D
        {
            get { return _Draw3D; }
            private set { _Draw3D = value; }
        }
        private bool _DrawVectors = false;
        public bool DrawVectors
        {
            get { return _DrawVectors; }
            private set { _DrawVectors = value; }
        }

        /// <summary>
        /// The grid and the serializer receive this reference object itself, not just its target.
        /// </summary>
        protected NMReference<E3DLink> _wp = new NMReference<E3DLink>();
        public E3DLink waypoint
        {
            get { return _wp.Target; }
            set { _wp.Target = value; }
        }


        /// <summary>
        /// Display method
        /// </summary>
        /// <param name="Glp"></param>
        public override void DrawGL(GLParameters Glp)
        {
            var refe = _wp.Target;
            // Without a host nothing is drawn, including the children drawn by the base class.
            if (refe == null) return;

            // These pushes are undone by the pops at the end, so the width and transforms do not
            // leak into later drawing.
            eGl.PushAttributes(eGl.AttributeMask.LineBit);
            eGl.PushMatrix();
            eGl.LineWidth(3.0f);


            //用戶所在點
            var userPosition = Glp.Camera.TargetENZ_cm;

            //計算waypoint和用戶的ENZ offset
            var waypointOffset = refe.GetCenterPositionENZ_cm();

            var gyro = refe.Gyro;
            var roll = refe.Roll;
            var pitch = refe.Pitch;

            // A host that has a manipulator applies its temporary transformations before this
            // node's own translate and rotate.
            if (refe.manipulator != null)
                refe.manipulator.ApplyTempTransformations();

            //以MotionSensor的位置為起始點，畫圖

            eGl.glTranslate(waypointOffset - userPosition);
            // The rotation comes after the translation, so it happens about the waypoint, which is
            // placed relative to the camera target in centimetres.
            eGl.glRotateToMotionSensor(roll, pitch, gyro);
            
            // The Z flip mirrors the frame the same way UpdatePosition does, so drawing and child
            // positions agree.
            if (cstype == CoordinateSystemType.RightHanded)
                eGl.Scale(1, 1, -1);

            // Axes of length 100 are drawn only while this node is selected.
            if (IsSelected(this))
                Glp.DrawCoordinateSystem(true, 100);

            // Children draw inside the transformed matrix, before the pops restore the state.
            base.DrawGL(Glp);

            eGl.PopMatrix();
            eGl.PopAttributes();
        }

        public override bool OnTimer(int ticks)
        {
            // The base result is kept and returned unchanged, and the position is refreshed on
            // every tick.
            var b = base.OnTimer(ticks);

            UpdatePosition();

            return b;
        }

        /// <summary>
        /// Updates the overall position of the coordinate system + all child coordinate systems
        /// </summary>
        public void UpdatePosition()
        {
            var refe = _wp.Target;
            // Without a host the children keep whatever position they last received.
            if (refe == null) return;

            var cs = new ECoordSystem3D();
            // The host position is in centimetres, unlike the frame: 12345 cm becomes 123.45 m.
            cs.P = refe.GetCenterPositionENZ_cm() * 0.01; //converted to m

            // The rotations are applied in the order Z by gyro, Y by roll, X by pitch.
            cs.RotateZ(refe.Gyro);
            cs.RotateY(refe.Roll);
            cs.RotateX(refe.Pitch);

            if (cstype == CoordinateSystemType.RightHanded)
                cs.Scale(1, 1, -1);

            // Only children of type CoordinateSystemVector receive the frame; other children are
            // skipped.
            foreach (var cs_vector in m_Children.OfType<CoordinateSystemVector>())
            {
                cs_vector.updatePosition(cs);
            }
        }
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add("Add Vector");
        }
        public override int OnContextMenuCommand(int nIndex)
        {
            // The index returned by the base is read as relative to this class's entries, so 0
            // selects "Add Vector". The value is decremented once before being returned, so a
            // further subclass sees its own first entry as 0.
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0) onAddCS();
            return nIndex;
        }

        public CoordinateSystemVector onAddCS()
        {
            // The new vector is added through AddChild with true and then selected, and it is
            // returned so callers can configure it.
            CoordinateSystemVector cs = new CoordinateSystemVector();
            AddChild(cs, true);
            Select(cs);
            return cs;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addReference<E3DLink>("Host", _wp, "Waypoint for offset of hierarchy");

            if (ShowCoordinateSystemTypeProperty)
                dgc.addEnum("Coordinate System", "cstype", "Orientation of coordinate system");
            dgc.addBool("Draw Vectors", "DrawVectors", "Draw vector hierarchy");
            dgc.addBool("Draw 3D Models", "Draw3D", "Draw models attached to vectors");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(_wp, "Host");
            // Each value is stored under the given key, and the last argument is the value used
            // when that key is missing.
            ser.SerializeEnum<CoordinateSystemType>(ref cstype, "Orientation", CoordinateSystemType.RightHanded);
            ser.SerializeBool(ref _Draw3D, "Draw3D", false);
            ser.SerializeBool(ref _DrawVectors, "DrawVectors", false);
        }
    }
}
