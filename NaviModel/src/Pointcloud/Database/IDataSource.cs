/*
 * Named data source that opens an IConnection and describes its AttributesInfo.
 */
using Alvetro.Common.BasicStructure;

namespace NaviModel.Pointcloud.Database
{
    public interface IDataSource
    {
        IConnection Connect();
        string Name { get; }
        AttributesInfo GetAttributesInfo();
    }
}
