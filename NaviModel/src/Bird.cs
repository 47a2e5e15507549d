/*
 * A point object with a heading, drawn as a sphere. The grid shows its name, colour and position,
 * plus heading when motion data is supported. Position and heading are live-linked fields when
 * live data is supported and read-only values otherwise. The heading set by SetHeading is the
 * value the grid shows.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using System.Windows.Forms;

namespace NaviModel
{
    public class Bird : E3DLink
    {

        public Bird(string name, EVector3D posM) : base(name, posM)
        {
        }

        public void SetHeading(double heading)
        {
            // Writes into the same m_dG_deg the grid binds or reads, so the grid shows the new
            // heading.
            m_dG_deg.val = heading;
        }

        /// <summary>
        /// Left empty, so this object adds no context menu entries.
        /// </summary>
        override public void GetContextMenuItems(ToolStripItemCollection items)
        {
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.add("Name", "Name");
            dgc.addColor("Color", "m_WPColor", "Color of waypoint sphere");
            dgc.addCategory("Position");
            // The live-linked field binds to position_m by reference. The read-only branch passes
            // copies of its components instead.
            if (HasLiveDataSupport())
            {
                dgc.addLinkedPositionWithXYZUnit("Position", ref position_m, "Position");
            }
            else
            {
                dgc.addDoubleWithXYUnitReadOnly("Easting", position_m.X, 1d, "Easting");
                dgc.addDoubleWithXYUnitReadOnly("Northing", position_m.Y, 1d, "Northing");
                dgc.addDoubleWithZUnitReadOnly("Depth", position_m.Z, 1d, "Depth");
            }

            if (HasMotionDataSupport())
            {
                dgc.addCategory("Orientation");
                if (HasLiveDataSupport())
                {
                    dgc.addDoubleLiveDataLinked("Heading", m_dG_deg, "deg", "Heading");
                }
                else
                    dgc.addDoubleReadOnly("Heading", m_dG_deg.val, "deg", 1d, "Heading");

            }
        }

        public override void DrawGL(GLParameters Glp)
        {
            eGl.PushMatrix();
            EVector3D targetENZ = Glp.Camera.TargetENZ_cm;
            EVector3D centerPositionENZ_cm = GetCenterPositionENZ_cm();
            // The camera turns the logical size 5.0 and the sphere's position into the radius
            // passed to DrawSphere.
            double logicSz = Glp.Camera.LogicSize_cm(5.0, centerPositionENZ_cm);

            Glp.DrawSphere(centerPositionENZ_cm, targetENZ, logicSz);
            eGl.PopMatrix();
        }

    }
}
