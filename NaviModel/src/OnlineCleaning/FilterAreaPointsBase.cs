using System.Collections.Generic;

using Alvetro.Common.ESerializer;

using SelroNor;
using Alvetro.DBIO.Filtering;

using NaviModel.EC3D;

// the reason this is called filter setting and not filter is because the word filter means different things
// in the context of dynamic grid and reflection

namespace NaviModel.OnlineCleaning
{
    /// <summary>
    /// A filter applied to batches of scans. DoFilter returns the scan list with the filtered
    /// points.
    /// </summary>
    public abstract class FilterAreaPointsBase : ESerializable, dynamicGridContent.IPropertyHost
    {
        public abstract List<ScanToFilter> DoFilter(List<ScanToFilter> pts);
        public abstract CleaningMethod GetCleaningMethod();
        public abstract void Serialize(ESerializer ser);
        public abstract void SerializeList(string sListName, List<ESerializable> v, bool bSaving);
        public abstract string GetTypeName();
        public abstract void GetDynamicGrid(dynamicGridContent dgc);
    }
}
