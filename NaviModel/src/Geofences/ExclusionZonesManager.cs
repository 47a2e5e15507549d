/*
 * Selectable model node named "Exclusion Zones Manager". It raises OnExclusionZoneCreated whenever
 * a child added to it is an ExclusionZone, while other children are added without the event.
 */
using SelroNor;
using NaviModel.MissionPlan.GeoFenceManagement;

namespace NaviModel.Geofences
{
    public class ExclusionZonesManager : ENMSelectable, IExclusionZoneManager
    {
        public event ExclusionZoneCreated OnExclusionZoneCreated;

        public new static string s_GetTypeName()
        {
            return "ExclusionZoneManager";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public ExclusionZonesManager()
        {
            EModel.Name = "Exclusion Zones Manager";
        }

        public override void AddChild(ESelectable sel)
        {
            base.AddChild(sel);
            // The event fires after base.AddChild, so handlers get a zone that has already been
            // added.
            ExclusionZone ez = sel as ExclusionZone;
            if (ez != null)
                OnExclusionZoneCreated?.Invoke(ez);
        }
    }
}
