/*
 * Holds the settings shared by AIS objects: how many minutes an object may go unseen (default 12)
 * and whether AIS objects are allowed in exclusion zones (default true). It shows both in the
 * property grid and saves them. The defaults passed to the serializer match the field
 * initializers, so a missing saved value gives the same result as a new node.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using static NaviModel.ENMSelectable;

namespace NaviModel
{
    public class AisConnectionType : NaviPacConnectionType
    {
        public bool AllowAISInExclusionZones = true;
        public int DefaultAliveTime = 12;

        public AisConnectionType() { }

        public AisConnectionType(string name)
        {
            EModel.Name = name;
        }

        /// <summary>
        /// Empty override, so no revision number is updated for this node.
        /// </summary>
        public override void UpdateRevisionNumber()
        {
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasName = false;
            pf.hasVisible = true;
            pf.saveChildren = false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The second argument names the field the grid edits, so it must stay equal to
            // DefaultAliveTime.
            dgc.addInt("AIS Alive time", "DefaultAliveTime", "min", 1, "If an AIS object has not been see for this about of time, it will be removed from the tree");
            dgc.addCategory("Exclusion Zones");
            dgc.addBool("Allow AIS Objects in Exclusion Zones", "AllowAISInExclusionZones", "");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeInt(ref DefaultAliveTime, "DefaultAliveTime", 12);
            ser.SerializeBool(ref AllowAISInExclusionZones, "AllowAISInExclusionZones", true);
        }

        public override void AddChild(ESelectable sel)
        {
            ((ENMSelectable)sel).m_bVisible = this.m_bVisible;
            AddChildNoLog(sel);
        }

        override public string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "AisConnectionType";
        }
    }
}
