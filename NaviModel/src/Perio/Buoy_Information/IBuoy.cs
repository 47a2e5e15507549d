/*
 * Internal buoy contract that combines refresh registration and cluster serialization. It adds
 * group membership, type, last-seen time, consistency state, settings, GUI exposure, and name,
 * MMSI and position queries. Deserialize rebuilds a buoy from an id and an XML element.
 */
using SelroNor;
using static SelroNor.AutoControl;
using NaviModel.Perio.Clustering;
using System;
using System.Xml.Linq;

namespace NaviModel.Perio.Buoy_Information
{
    interface IBuoy : IRefreshable, IClusterSerializable
    {
        Guid GroupId { get; set; }
        BuoyType BuoyType { get; set; }
        Guid ActiveGroupId { get; set; }
        DateTime LastSeen { get; set; }
        BuoyConsistencyState ConsistencyState { get; set; }
        /// <summary>
        /// Refresh is settable here as well as through RegisterRefreshAction from IRefreshable.
        /// </summary>
        Action Refresh { get; set; }
        BuoySettings Settings { get; set; }

        void ExposeGui(Handler handler);
        void GetDynamicGrid(dynamicGridContent dgc);
        bool IsActive(Guid groupId);
        bool IsAlwaysOn();
        BuoyConsistencyState GetConsistencyState();
        int GetTypeIndex();
        string GetName();
        string GetMMSI();
        double GetLongitude();
        double GetLatitude();
        void Update(BuoySettings settings);
        void SetAlwaysOn(bool alwaysOn);
        void Deserialize(Guid buoyId, XElement xElement);
    }
}
