/*
 * Filter contract that may rewrite a point through ref and returns a bool for each point.
 */
namespace NaviModel.Pointcloud.Exporters
{
    public interface IPointProviderFilter
    {
        bool ApplyFilter(ref double[] pointToFilter);
    }
}
