/*
 * Selectable model node named "Geofences Manager". It adds a "Manage Categories" action that hands
 * off to the project's geofence settings. It also appends the general geofence options to its
 * dynamic grid after the base entries.
 */
using SelroNor;
using NaviModel.ActionItems;

namespace NaviModel.Geofences
{
    public class GeofencesManager : ENMSelectable
    {
        public new static string s_GetTypeName()
        {
            return "GeofencesManager";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public GeofencesManager()
        {
            EModel.Name = "Geofences Manager";
        }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            ac.Add(new ActionItem("Manage Categories", DataModel.programFeatures.General, OnManageCategories));
        }

        private void OnManageCategories()
        {
            GlobalSingleton.DataModel.projectSettings.geofenceSettings.ManageExclusionZoneCategories();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            GlobalSingleton.NaviModelOptions.GetGeneralSettings().GetDynmaicGridForGeofences(dgc);
        }
    }
}
