using NaviModel.GeoFences.NoGoZones;
using NaviModel.Geofences;
using NaviModel.ProjectTree;
using System.Collections.Generic;


namespace NaviModel.MissionPlan.GeoFenceManagement
{
    static class ExclusionManagement_Helper
    {
        /// <summary>
        /// Gets all CollidableObject of type ExclusionZone for easy collision detection with routes.
        /// </summary>
        public static IList<ICollidableObject> GetCollidableObjects()
        {
            // The exclusion zone manager is fetched directly here, while GetExclusionZoneManager
            // below reaches it through the geofences manager.
            var exclusionZoneManager = GlobalSingleton.DataModel.GetManager<ExclusionZonesManager>(true);


            IList<ICollidableObject> collidableObjects = new List<ICollidableObject>();

            foreach(var element in exclusionZoneManager.GetChildren<ExclusionZone>())
            {
                // Only zones that implement ICollidableObject are returned; an empty list means
                // there is nothing to test routes against.
                if (element is ICollidableObject collidableObject)
                {
                    collidableObjects.Add(collidableObject);
                }
            }
            return collidableObjects;
        }

        /// <summary>
        /// Gets the Exclusion zone manager that is a child of mission plan
        /// </summary>
        public static IExclusionZoneManager GetExclusionZoneManager()
        {
            return GlobalSingleton.DataModel.GetManager<GeofencesManager>(true).GetChild<ExclusionZonesManager>(true);
        }
    }
}
