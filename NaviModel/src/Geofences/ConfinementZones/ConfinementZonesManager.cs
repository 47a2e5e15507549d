/*
 * Container node for confinement zones, reporting the type name ConfinementZoneManager and setting
 * its model name on construction; the attribute's timer task adds new zones under it.
 */
using SelroNor;

namespace NaviModel.GeoFences.ConfinementZones
{
    public class ConfinementZonesManager : ENMSelectable
    {
        public static string s_GetTypeName()
        {
            return "ConfinementZoneManager";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public ConfinementZonesManager()
        {
            EModel.Name = "Confinement Zones Manager";
        }
    }
}
