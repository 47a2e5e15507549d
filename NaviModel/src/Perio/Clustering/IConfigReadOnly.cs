/*
 * Reads the latest config revision and, when one is returned, the full config.
 */
namespace NaviModel.Perio.Clustering
{
    interface IConfigReadOnly
    {
        uint LatestRevision();
        bool GetLatestFullConfig(out PerioConfig config);
    }
}
