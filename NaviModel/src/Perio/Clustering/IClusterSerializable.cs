/*
 * Item with an id and a cluster data type that serializes to XML.
 */
using System;
using System.Xml.Linq;

namespace NaviModel.Perio.Clustering
{
    public interface IClusterSerializable
    {
        XElement Serialize();
        Guid Id { get; }
        ClusterConfigDataType ClusterType { get; }
    }
}
