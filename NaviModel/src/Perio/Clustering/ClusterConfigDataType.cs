/*
 * Kind of cluster config data: buoy, group or radio.
 */
namespace NaviModel.Perio.Clustering
{
    public enum ClusterConfigDataType
    {
        Buoy,
        Group,
        Radio
    }
}
