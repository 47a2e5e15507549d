using Alvetro.Common.BasicStructure;
using System.Collections.Generic;
using static Alvetro.Common.PointCloud.DatabasePipelineUtil;

namespace Alvetro.Common.PointCloud
{
    /// <summary>
    /// Write side of the point cloud database: flags, blobs and sources.
    /// </summary>
    internal interface IWriting
    {
        /// <summary>
        /// Deletes this node and stores the update at the BLOB level
        /// </summary>
        /// <param name="rowid"></param>
        /// <param name="visibilities">Visibility</param>
        void UpdateVisibilities(int rowid, byte[] visibilities, string nodeName);

        /// <summary>
        /// You can specify Flag to specify whether to erase or undelete the points that match the attributes
        /// Attribute values must be specified
        /// </summary>
        /// <param name="flag"></param>
        void UpdateFlagsByAttributes(Flag flag, Dictionary<string, double> conditions, string nodeName = null, int placementIdx = -1, AttributesInfo attributesInfo = null, OctreeNodeBasic root = null);

        /// <summary>
        /// indices are point positions inside the named node. The affected count is added onto
        /// totalAffectedPoints rather than replacing it.
        /// </summary>
        void UpdateFlagsInNode(string name, List<int> indices, DatabasePipelineUtil.Flag flag, ref long totalAffectedPoints);

        /// <summary>
        /// Erase (or Undelete) the list of records must represent UNIQUE points.
        /// totalAffectedPoints only holds points that within the canopy have a visiblebit = 1 (ie. not yet deleted)
        /// regardless of their deleted bit
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="records">Unique points</param>
        /// <param name="totalAffectedPoints">Total points marked permanently as DELETED = visiblebit = 1</param>
        /// <returns></returns>
        bool UpdateFlagsOfRecords(DatabasePipelineUtil.Flag flag, List<DatabaseRecord> records, ref long totalAffectedPoints);

        /// <summary>
        /// Works like the record overload but takes raw vertices; each array is expected to hold
        /// one point's coordinates.
        /// </summary>
        bool UpdateFlagsOfRecords(DatabasePipelineUtil.Flag flag, List<double[]> vertices, ref long totalAffectedPoints);

        /// <summary>
        /// The rejected and accepted counts are added onto the values passed in by ref.
        /// </summary>
        bool UpdateBlobs(
            List<DatabaseRecord> records,
            ref long rejectedPoints,
            ref long acceptedPoints);

        /// <summary>
        /// On success, sourceID holds the id of the stored source.
        /// </summary>
        bool StoreSource(string source, out int sourceID);
    }
}
