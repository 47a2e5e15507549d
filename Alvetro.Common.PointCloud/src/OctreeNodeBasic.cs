/*
 * Represents one node of a point cloud octree: up to eight children, a parent link, bounding
 * boxes, and the database identity used to load the node's points. GetNodeData_m and its
 * attribute-free variant load the node through OctreeLoader. They stream its non-deleted points as
 * DatabaseRecords tagged with the blob each came from. The recursive helpers search the tree by
 * name and collect nodes whose centimeter-space box meets a camera ray under a point cloud
 * transformation. They also flatten the tree into a dictionary keyed by node name.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using static Alvetro.Common.PointCloud.DatabasePipelineUtil;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.PointCloud
{
    public class OctreeNodeBasic
    {

        #region Attributes

        /// <summary>
        /// Eight child slots, any of which may be null; every traversal here checks for null before
        /// descending.
        /// </summary>
        public OctreeNodeBasic[] children = new OctreeNodeBasic[8];
        /// <summary>
        /// Only a node constructed with this name gets the initial root bounding box.
        /// </summary>
        public const string RootNodeName = "1";
        public string name = "";

        public long internalID;
        public int amountOfPoints;
        public int revision;
        public int level;

        public EBoundingBox cubicBBox = new EBoundingBox();
        public EBoundingBox tightBBox = new EBoundingBox();
        /// <summary>
        /// Half-extent of the root's initial cube, so the root starts as a cube 40,000,000 units
        /// wide centered on the origin.
        /// </summary>
        public const int BboxInitValue = 20000000;

        /// <summary>
        /// Set by OctreeLoader when loading this node's data from the database fails.
        /// </summary>
        public bool needRefresh;

        public HashSet<int> gridCells;

        public OctreeNodeBasic parent;

        public double cx;
        public double cy;
        public double cz;

        public double cubicSize;

        #endregion

        #region Constructor
        public OctreeNodeBasic(string name)
        {
            this.name = name;
            if (name == RootNodeName)
            {
                InitRootBBoxInfo();
            }
        }

        /// <summary>
        /// Multiplies the cubic box and its size by 100 in place; each call multiplies again, so
        /// two calls scale by 10,000.
        /// </summary>
        public void ScaleCubicBBoxToCM()
        {
            cubicBBox.Scale(100.0);
            cubicSize *= 100.0;
        }

        private void InitRootBBoxInfo()
        {
            cubicBBox.xmin = -BboxInitValue;
            cubicBBox.ymin = -BboxInitValue;
            cubicBBox.zmin = -BboxInitValue;

            cubicBBox.xmax = BboxInitValue;
            cubicBBox.ymax = BboxInitValue;
            cubicBBox.zmax = BboxInitValue;

            cubicSize = 2 * BboxInitValue;
        }

        #endregion


        /// <summary>
        /// Returns the node data as DatabaseRecords and have access to the attributes stored on this PointCloud.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DatabaseRecord> GetNodeData_m(DatabasePipeline pcDatabase, AttributesInfo attInfo)
        {
            // A new loader is built per call, so the attribute layout is read from the pipeline
            // each time. Any error, including a failed decode, ends the sequence without yielding
            // anything.
            var loader = new OctreeLoader(pcDatabase);
            var nodeInfo = loader.GetNodeInfoRaw_m(this);

            if (!string.IsNullOrWhiteSpace(nodeInfo.error))
            {
                yield break;
            }

            double[] easting = nodeInfo.easting;
            double[] northing = nodeInfo.northing;
            double[] depth = nodeInfo.depth;

            var attributesDict = nodeInfo.nodeAttInfo;

            // Decode can return null arrays with an empty error, for example for an empty buffer,
            // so this check is needed besides the error check.
            if (easting == null || northing == null || depth == null)
            {
                yield break;
            }

            var visibilityFlags = nodeInfo.visibilityFlags;
            int sum = 0;

            // Walks rowInfo in enumeration order, taking points to be laid out blob after blob in
            // that order; sum is the node index where the current blob starts. ElementAt(0) throws
            // if rowInfo is empty.
            var rowStep = 0;
            var rowInfo = nodeInfo.rowInfo;
            var rowInfoByte = 0;
            var rowInfoKV = rowInfo.ElementAt(rowStep++);
            int loop = easting.Length;
            // One attributes buffer sized for the whole node is shared by every record; each
            // record uses its own slot through index i.
            var attBuffer = new AttributesBuffer(loop, attInfo);
            for (int i = 0; i < loop; i++)
            {
                // Flag value 1 marks a deleted point. Such points are skipped before blob
                // tracking, which the while loop below allows for.
                if (visibilityFlags[i] == 1)
                {
                    // this is a point that has been deleted by the user, so it is ignored!
                    continue;
                }

                rowInfoByte = rowInfoKV.Value.amount;

                // The switch to the next blob happens once i reaches the end of the current
                // blob, so a deleted point at that index does not hold it back.
                while (i >= sum + rowInfoByte)
                {
                    // Advances across as many blobs as needed, since skipped points can jump over
                    // a whole blob. Example: with blob amounts 3 and 5, i = 4 moves sum from 0 to
                    // 3, so the record gets the second blob and blobIndex 1. The sum < loop guard
                    // stops reading past the last entry.
                    sum += rowInfoByte;
                    if (sum < loop)
                    {
                        rowInfoKV = rowInfo.ElementAt(rowStep++);
                        rowInfoByte = rowInfoKV.Value.amount;
                    }
                }

                double ex = easting[i];
                double no = northing[i];
                double de = depth[i];

                bool onCanopy = visibilityFlags[i] == 1;

                // blobIndex is the position inside the blob; nodeIndex is the position inside the
                // whole node.
                DatabaseRecord dt = new DatabaseRecord(ex, no, de, attBuffer, i)
                {
                    blobID = rowInfoKV.Key,
                    blobIndex = i - sum,
                    nodeIndex = i,
                    deleted = onCanopy
                };

                foreach (var attInfoItem in attInfo.Attributes_Excl_XYZ)
                {
                    // Copies each non-coordinate attribute value for point i into the record
                    // through that attribute's own setter.
                    attInfoItem.SetValueAsDouble(dt, attributesDict[attInfoItem.name][i]);
                }

                yield return dt;
            }
        }


        /// <summary>
        /// Returns the node data as DatabaseRecords ignoring the attributes values stored on this PointCloud.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DatabaseRecord> GetNodeData_m_FastWithoutAttributesValues(DatabasePipeline pcDatabase, AttributesInfo attInfo)
        {
            // Loads directly instead of through GetNodeInfoRaw_m. A failed load ends the sequence
            // without setting needRefresh. Only X, Y and Z are decoded, so the records carry no
            // attribute values.
            var dataHelper = new DataHelper();
            if (!pcDatabase.LoadDataFromDatabase(amountOfPoints, attInfo.Bytes, internalID, dataHelper))
            {
                yield break;
            }

            var loader = new OctreeLoader(pcDatabase);
            var nodeInfo = loader.RetrieveNodeDataFastWithoutAttributesValues(name, dataHelper, amountOfPoints);

            double[] easting = nodeInfo.easting;
            double[] northing = nodeInfo.northing;
            double[] depth = nodeInfo.depth;

            if (easting == null || northing == null || depth == null)
            {
                yield break;
            }

            var visibilityFlags = nodeInfo.visibilityFlags;
            int sum = 0;
            var rowInfo = nodeInfo.rowInfo;
            var rowInfoByte = 0;
            var rowStep = 0;
            // Same blob walk as GetNodeData_m; see the example there.
            var rowInfoKV = rowInfo.ElementAt(rowStep++);
            int loop = easting.Length;
            var attBuffer = new AttributesBuffer(loop, attInfo);
            for (int i = 0; i < loop; i++)
            {
                if (visibilityFlags[i] == 1)
                {
                    // this is a point that has been deleted by the user, so it is ignored!
                    continue;
                }

                rowInfoByte = rowInfoKV.Value.amount;

                while (i >= sum + rowInfoByte)
                {
                    sum += rowInfoByte;
                    if (sum < loop)
                    {
                        rowInfoKV = rowInfo.ElementAt(rowStep++);
                        rowInfoByte = rowInfoKV.Value.amount;
                    }
                }

                double ex = easting[i];
                double no = northing[i];
                double de = depth[i];

                bool onCanopy = visibilityFlags[i] == 1;

                DatabaseRecord dt = new DatabaseRecord(ex, no, de, attBuffer, i)
                {
                    blobID = rowInfoKV.Key,
                    blobIndex = i - sum,
                    nodeIndex = i,
                    deleted = onCanopy
                };

                yield return dt;
            }
        }





        /// <summary>
        /// Find a node OctreeNodeBasic based on its unique unindexed binary name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="node"></param>
        /// <param name="found"></param>
        public static void FindNodeByNameRecursively(string name, ref OctreeNodeBasic node, ref bool found)
        {
            // Depth-first, pre-order search over the children in slot order. node is reassigned to
            // each visited child, so on success it holds the match. When found stays false, node
            // is left at the last visited node rather than the start, so callers must check found.
            if (node.name == name)
            {
                found = true;
                return;
            }

            foreach (var child in node.children)
            {
                if (child != null)
                {
                    node = child;
                    FindNodeByNameRecursively(name, ref node, ref found);

                    if (found)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Tests this node's cube, moved into the transformation's centimeter space, against the
        /// camera ray, and recurses into the children only on a hit. The box math follows the point
        /// transform in GetNodeInfoAppliedTransformation_cm without translation or rotation:
        /// subtract the point offset in meters, scale by 100, then add the pivot.
        /// </summary>
        public virtual void CollectTouchedNodes(
            EVector3D source,
            EVector3D direction,
            List<OctreeNodeBasic> touchedNodes,
            double cameraDistance_cm,
            IPCTransformation pcTransformation)
        {
            // Works on a copy, so cubicBBox stays in its stored units.
            EBoundingBox bbox = new EBoundingBox(cubicBBox);
            var offset = pcTransformation.PointOffset_m;
            if (offset is not null)
            {
                bbox.xmin -= offset.x;
                bbox.ymin -= offset.y;
                bbox.zmin -= offset.z;
                bbox.xmax -= offset.x;
                bbox.ymax -= offset.y;
                bbox.zmax -= offset.z;

                bbox.Scale(100.0);

                bbox.xmin += pcTransformation.Pivot_cm.x;
                bbox.ymin += pcTransformation.Pivot_cm.y;
                bbox.zmin += pcTransformation.Pivot_cm.z;
                bbox.xmax += pcTransformation.Pivot_cm.x;
                bbox.ymax += pcTransformation.Pivot_cm.y;
                bbox.zmax += pcTransformation.Pivot_cm.z;
            }
            else
            {
                bbox.Scale(100.0);
            }

            // A node with an invalid box is neither added nor pruned; its children are still
            // visited.
            if (bbox.IsValid)
            {
                // The margin is cameraDistance_cm divided by 1000; for example, 5000 gives 5.
                bbox.Inflate(cameraDistance_cm / 1000.0);
                // A miss prunes the whole subtree below this node.
                if (!bbox.Intersects(source, direction))
                {
                    return;
                }
                else
                {
                    touchedNodes.Add(this);
                }
            }

            foreach (var child in children)
            {
                child?.CollectTouchedNodes(source, direction, touchedNodes, cameraDistance_cm, pcTransformation);
            }
        }

        /// <summary>
        /// Flattens this subtree into a dictionary keyed by node name, in pre-order; a later node
        /// with a duplicate name replaces the earlier one.
        /// </summary>
        public Dictionary<string, OctreeNodeBasic> MapOctreeStructure()
        {
            var allNodes = new Dictionary<string, OctreeNodeBasic>();
            MapOctreeStructureRecursively(this, allNodes);

            return allNodes;
        }

        private void MapOctreeStructureRecursively(OctreeNodeBasic startingNode, Dictionary<string, OctreeNodeBasic> allNodes)
        {
            allNodes[startingNode.name] = startingNode;

            foreach (var child in startingNode.children)
            {
                if (child != null)
                {
                    MapOctreeStructureRecursively(child, allNodes);
                }
            }
        }
    }
}
