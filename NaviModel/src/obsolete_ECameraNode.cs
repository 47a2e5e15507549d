/*
 * A node registered under the "Camera" type name. It only carries data: it saves and loads a
 * position, a target and several camera settings, filling in defaults for missing entries. No
 * method in the class acts on those values.
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using SelroNor;
using CaltaTec;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class obsolete_ECameraNode : ENMSelectable
    {
        public int TravelTimeFrames;
        public bool ShowCameraPath;
        public int FollowTime;
        public bool PositiveUp;
        public bool Display2D;
        public string Follow;

        #region ENMselectable interface
        public static string s_GetTypeName()
        {
            return "Camera";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Missing entries load as a position of (0, -1000, -1000), a target at the origin, a
            // 50-frame travel time, a follow time of 90, the three flags false and an empty Follow
            // string.
            ser.SerializeDouble(ref position.x, "positionx", 0);
            ser.SerializeDouble(ref position.y, "positiony", -1000);
            ser.SerializeDouble(ref position.z, "positionz", -1000);
            ser.SerializeDouble(ref target.x, "targetx", 0);
            ser.SerializeDouble(ref target.y, "targety", 0);
            ser.SerializeDouble(ref target.z, "targetz", 0);
            ser.SerializeInt(ref TravelTimeFrames, "TravelTimeFrames", 50);
            ser.SerializeBool(ref ShowCameraPath, "ShowCameraPath", false);
            ser.SerializeInt(ref FollowTime, "FollowTime", 90);
            ser.SerializeBool(ref PositiveUp, "PositiveUp",false);
            ser.SerializeBool(ref Display2D, "Display2D", false);
            ser.SerializeString(ref Follow, "Follow", "");
        }

        #endregion

        /// <summary>
        /// Declared after Serialize but initialized on construction, so both vectors exist before
        /// any load writes into them.
        /// </summary>
        public EVector3D position = new EVector3D();
        public EVector3D target = new EVector3D();

        public obsolete_ECameraNode()
            : base()
        {
        }

    }



}
