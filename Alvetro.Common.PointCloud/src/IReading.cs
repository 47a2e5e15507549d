using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;
using System.Collections.Generic;
using static Alvetro.Common.PointCloud.DatabasePipelineUtil;

namespace Alvetro.Common.PointCloud
{
    /// <summary>
    /// Read side of the point cloud database, covering the node hierarchy, blobs, records, flags
    /// and metadata.
    /// </summary>
    internal interface IReading
    {
        /// <summary>
        /// Lists all the values of the given attribute. If onlyAcceptedPoints==false, this means that all the points must returned
        /// disregarding whether they are deleted or not.
        /// </summary>
        /// <returns></returns>
        IEnumerable<double> GetAttributeValues(EAttribute attribute, bool onlyAcceptedPoints = true);

        /// <summary>
        /// Returns the visibility info of all nodes that match the given node name. If name is null, it grabs all visibility info
        /// from all nodes.
        /// </summary>
        /// <returns>KEY = internal ID, VALUE = [DELETED,VISIBLE] for each point within the node</returns>
        Dictionary<int, VisibilityFlagHelper> GetVisibilities(string name);

        /// <summary>
        /// Opens the database and loads all nodes hierarchy, meaning that it will need to create some octree nodes objects
        /// and update their fields as well as the octree structure itself.
        /// </summary>
        /// <returns></returns>
        bool LoadNodesHierarchy<T>(OctreeNodeBasic root, int revision, ref int deepestLevel, out List<T> newNodes, double bboxScale = 1) where T : OctreeNodeBasic;
        /// <summary>
        /// Returns false when loading fails.
        /// </summary>
        bool LoadMetadataInfo();
        PointcloudInfo LoadPointcloudInfoFromDatabase();

        /// <summary>
        /// recordSize is the byte length of one point record. A false return tells the caller that
        /// dataHelper may not hold the node's points.
        /// </summary>
        bool LoadDataFromDatabase(int amountOfPoints, int recordSize, long internalID, DataHelper dataHelper);
        DatabaseRecord GetRecord(double x, double y, double z);
        /// <summary>
        /// The box bounds are given per axis as minimum and maximum.
        /// </summary>
        long GetAmountOfRecordsWithinBBox(double xmin, double ymin, double zmin, double xmax, double ymax, double zmax);
        IEnumerable<DatabaseRecord> GetRecordsWithinBBOx(double xmin, double ymin, double zmin, double xmax, double ymax, double zmax);
        IEnumerable<DatabaseRecord> GetAllRecordsFromSource(string source);
        /// <summary>
        /// Our own unique coordinates
        /// </summary>
        List<CameraCoveragePoint> GetCameraCoveragePointsWithinBBox(double xmin, double ymin, double zmin, double xmax, double ymax, double zmax);
        /// <summary>
        /// Returns every record stored in the given blob.
        /// </summary>
        List<DatabaseRecord> GetRecordsInBlob(int blobID);

        // Node management

        string GetNodeNameFromInternalID(long internalID);

        /// <summary>
        /// Gives the raw contents of one blob.
        /// </summary>
        BlobData GetBlobData(int blobID);

        // Metadata
        int LoadDatabaseVersion();
        /// <summary>
        /// Returns false when no source matches, and sourceID is then not meaningful.
        /// </summary>
        bool GetSourceIdFromName(string source, out int sourceID);
        bool GetSourceNameFromId(int sourceID, out string source);
        bool LoadDatabaseInfo(string filepath);

        /// <summary>
        /// WARNING this function does not support recuperating RGB values since, those are only in the blob raw data
        /// Accesses all records based on attributes present within the pointcloud structure. If there are no matching
        /// attributes, then an empty pointcloud buffer is returned.
        /// </summary>
        /// <param name="source">Source id</param>
        /// <param name="attributesCondition">All attributes indicated must be present, attributes not
        /// indicated will be condisered as true for all the records.
        /// To indicate a condition the Key = attribute name is used, where the Value = value targeted. Use
        /// -1 to indicate that this attribute does not have a target value.</param>
        /// <returns></returns>
        IEnumerable<DatabaseRecord> GetRecordsByAttributesValues(string source, Dictionary<string, double> attributesCondition);
        /// <summary>
        /// This will check which points belong to that internal ID (equivalent to point cloud ID) and will return
        /// all the points found.
        /// </summary>
        /// <param name="internalID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        HashSet<int> GetRowsOfInternalIDAccordingToAttributeValue(long internalID, string attName, int value);
        /// <summary>
        /// The key is the internal ID, and the value is the set of row indices to fetch within it.
        /// </summary>
        List<DatabaseRecord> GetRecordsByInternalIDs(Dictionary<long, HashSet<int>> pointcloudInternalIDsAndRowsPair);

        /// <summary>
        /// Fills the given dictionary, which is keyed by node name, with nodes for that revision.
        /// </summary>
        void LoadOctreeNodes(IDictionary<string, OctreeNodeBasic> nodesDictionary, int revision);
    }
}
