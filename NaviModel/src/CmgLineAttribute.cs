/*
 * Draws a line or arrow from a vessel's center along its Cmg direction. The length is the distance
 * covered at Smg in len_sec seconds. The attribute is attached to a host held by weak reference,
 * and it exposes length, arrow mode and color through the property grid and the serializer.
 */
using Alvetro.Common.MGeometry;
using CaltaTec;
using static CaltaTec.eGl;
using Alvetro.Common.ESerializer;
using SelroNor;
using System.Drawing;

namespace NaviModel
{
    public class CmgLineAttribute : ECAttribute
    {
        double len_sec = 60; //[sec]
        Color _color = Color.Magenta;
        bool showArrow = true;

        public CmgLineAttribute()
        {
            Name = s_GetMenuName();
        }

        public override string GetTypeName() { return s_GetTypeName(); }

        public static new string s_GetTypeName() { return "CMGLINE"; }
        public override string GetMenuName() { return s_GetMenuName(); }
        internal static new string s_GetMenuName() { return "Cmg line"; }

        private Vessel getHost()
        {
            ENMSelectable host;
            // If the host has been collected or is not a Vessel, null is returned and nothing is
            // drawn.
            if (hostRef.TryGetTarget(out host))
            {
                return host as Vessel;
            }
            return null;
        }

        /// <summary>
        /// Draws a line that points to the ship course. Can drawn as arrow or solid line.
        /// </summary>
        /// <param name="Glp"></param>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            Vessel vssl = getHost();
            if (vssl == null) return;

            // Only the vessel with ObjectNo 0 gets the line.
            if (vssl.ObjectNo != 0) return;

            double cmg = vssl.Cmg; //[rad]
            double smg = vssl.Smg; //[m/s]1[kn] = 1.852[km/h] = 0.5145[m/s]
            EVector3D pos = vssl.GetCenterPositionENZ_cm();
            if (GlobalSingleton.glp.Camera.Display2D)
            {
                // In 2D display the start point's z is set to -1 before the end point is derived
                // from it.
                pos.z = -1;
            }
            EVector3D cmgv = new EVector3D(cmg);
            double dist_m = len_sec * smg; //[m/sec]*[sec] = [m] 
            // Example: 60 s at 5 m/s gives 300 m, so 30000 cm is added along the direction vector.
            double dist_cm = dist_m * 100;
            EVector3D cam = Glp.Camera.TargetENZ_cm;
            EVector3D pos2 = pos + cmgv * dist_cm;
            if (showArrow)
            {
                Glp.glColor(_color, 255);

                Glp.DrawArrow(pos, pos2);
                return;
            }
            PushAttributes(AttributeMask.CurrentBit, AttributeMask.LineBit);
            LineWidth(3);
            glColor(_color);

            BeginLines();
            {
                // The solid line is drawn relative to the camera target, while the arrow branch
                // passes absolute positions to DrawArrow.
                glVertex(pos - cam);
                glVertex(pos2 - cam);
            }
            End();
            // Pairs with PushAttributes, so the color and line width set here do not carry into
            // later drawing.
            PopAttributes();
            return;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory(Name);
            base.GetDynamicGrid(dgc);
            dgc.addDouble("Length", "len_sec", "sec", 1d, "");
            dgc.addBool("Show as arrow", "showArrow", "");
            dgc.addColor("Color", "_color", "Color");
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The serialized keys ("Len_sec", "Color", "ShowArrow") differ from the field names
            // used in the property grid.
            ser.SerializeDouble(ref len_sec, "Len_sec", 60);
            ser.SerializeColor(ref _color, "Color", Color.Magenta);
            ser.SerializeBool(ref showArrow, "ShowArrow", true);
        }
    }
}
