/*
 * Stores a fixed east, north and depth point in metres, taken from the camera target when the node
 * is created. The values are shown and edited as strings in the current XY and Z units. Serialize
 * saves them together with the node path.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.ActionItems;
using System.Windows.Forms;

namespace NaviModel
{
    class WaypointDistance : ENMSelectable
    {
        double fixede_m;
        double fixedn_m;
        double fixedd_m;

        public static string s_GetTypeName()
        {
            return "WaypointDistance";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        string m_sNodePath;
        public string NodePath
        {
            get { return m_sNodePath; }
            set { m_sNodePath = value; }
        }

        public string Name
        {
            get { return EModel.Name; }
            set { EModel.Name = value; }
        }

        /// <summary>
        /// The camera target is in centimetres, so each axis is multiplied by 0.01: a target x of
        /// 123456 becomes 1234.56 m. GlobalSingleton.glp and its camera must exist.
        /// </summary>
        public WaypointDistance()
        {
            EVector3D pos = GlobalSingleton.glp.Camera.TargetENZ_cm;
            fixede_m = pos.x * 0.01;
            fixedn_m = pos.y * 0.01;
            fixedd_m = pos.z * 0.01;


            EModel.Name = "Waypoint Distance";

        }

        /// <summary>
        /// Formats the stored metres in the current XY unit and parses edits back into fixede_m.
        /// </summary>
        public string Easting
        {
            get { return EUtil.FormatWithXYUnit(fixede_m); }
            set { EUtil.ParseWithXYUnit(value, ref fixede_m); }
        }
        public string Northing
        {
            get { return EUtil.FormatWithXYUnit(fixedn_m); }
            set { EUtil.ParseWithXYUnit(value, ref fixedn_m); }
        }

        public string Depth
        {
            get { return EUtil.FormatWithZUnit(fixedd_m); }
            set { EUtil.ParseWithZUnit(value, ref fixedd_m); }
        }


        /// <summary>
        /// NodePath defaults to an empty string; E, N and D hold metres.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeString(ref m_sNodePath, "NodePath", "");
            ser.SerializeDouble(ref fixede_m, "E");
            ser.SerializeDouble(ref fixedn_m, "N");
            ser.SerializeDouble(ref fixedd_m, "D");
        }
    }
}
