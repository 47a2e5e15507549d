/*
 * Gives outside code a public static entry to the inherited OnOkClicked, which builds an exclusion
 * zone from the given settings.
 */
using System.Runtime.InteropServices.ComTypes;
using SelroNor;
using NaviModel.Geofences;

namespace NaviModel.Geofences
{
    public class ExclusionZoneUtility : ExclusionZone
    {
        public static void CreateExclusionZone(ExclusionZoneSettings s)
        {
            OnOkClicked(s);
        }
    }
}
