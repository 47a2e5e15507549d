/*
 * Online cleaning filters are serializable. A filter takes a scan, returns a filtered scan and
 * fills a dynamic grid. FilterOutputType lists DTM, point cloud, digitized line and events.
 */
using Alvetro.Common.ESerializer;
using Alvetro.DBIO.Filtering;
using SelroNor;
using static Alvetro.Utils.Extensions;
using Alvetro.Common.MGeometry;
using System.Collections.Concurrent;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.DrawingStructure;

namespace NaviModel.OnlineCleaning
{
    public enum FilterOutputType
    {
        DTM,
        PointCloud,
        DigitizedLine,
        Events
    }

    public interface IFilterScanPoints : ESerializable
    {
        ScanToFilter DoFilter(ScanToFilter s);
        void GetDynamicGrid(dynamicGridContent dgc);
    }
}
