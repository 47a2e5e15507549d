/*
 * Cluster-serializable group that has settings and fills a dynamic grid.
 */
using SelroNor;
using static SelroNor.AutoControl;
using NaviModel.Perio.Clustering;

namespace NaviModel.Perio.Group_Information
{
    interface IGroup : IClusterSerializable
    {
        GroupSettings Settings { get; set; }

        void GetDynamicGrid(dynamicGridContent dgc);
    }
}
