/*
 * Cluster config change: add or update, or remove.
 */
namespace NaviModel.Perio.Clustering
{
    public enum ClusterConfigActionType
    {
        AddOrUpdate,
        Remove
    }
}
