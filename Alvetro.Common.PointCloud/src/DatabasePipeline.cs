/*
 * Buffers point records in a queue and files them into an octree whose nodes each hold a
 * 128×128×128 occupancy grid, and packs each stored point's bytes into fixed-size chunk buffers
 * that subclasses write to storage. The constructor checks or prepares storage through abstract
 * hooks chosen by the DatabaseState. ExecutePipeline creates the queue, loads the octree and
 * metadata, and starts a background task that drains the queue in batches; AddRecords feeds that
 * queue, and onDone marks input as finished so the task can drain what is left and close the
 * database. The read side walks the octree with an explicit stack, decodes each node's stored data
 * back into records and filters them by box, polygon or source.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using static Alvetro.Common.PointCloud.DatabasePipelineUtil;

namespace Alvetro.Common.PointCloud
{
    public abstract class DatabasePipeline : IReading, IUpdating, IWriting, IPointDB
    {

        #region Properties
        /// <summary>
        /// Cancelling this source ends the PointEater loop, whose finally block discards queued
        /// records, drops the octree root and closes the database.
        /// </summary>
        public CancellationTokenSource GetCancellationToken => cancelPipelineToken;

        /// <summary>
        /// Null after PointEater has finished, because its cleanup clears root;
        /// InitializeOctreeStructure creates it again on the next ExecutePipeline.
        /// </summary>
        public OctreeNodeBasic GetRoot => root;
        /// <summary>
        /// Gets the directory where the database is dir.
        /// </summary>
        public string DatabaseDir => databaseDir;
        /// <summary>
        /// Gets the pc name.
        /// </summary>
        public string PcName => pcName;
        /// <summary>
        /// Gets the db state.
        /// </summary>
        public DatabaseState GetDbState => dbState;
        /// <summary>
        /// Gets the version.
        /// </summary>
        public int GetVersion => (int)Char.GetNumericValue(latestVersion[1]);

        #endregion

        #region Variables

        /// <summary>
        /// Called with a title, a message and a value; PointEater passes -1 as the value when it
        /// reports a crash.
        /// </summary>
        protected Action<string, string, float> progressRegister;

        protected DatabaseState dbState;
        /// <summary>
        /// Serves three purposes: the number of records added since the last flush that forces a
        /// flush, the largest batch one Flush removes, and half the queue length at which a
        /// blocking AddRecords starts to wait.
        /// </summary>
        protected int recordsAutoFlush = 1000000;

        protected string pcName = "";

        protected string databaseDir = "";

        protected PointcloudInfo pcInfo = new PointcloudInfo();

        protected CancellationTokenSource cancelPipelineToken = new CancellationTokenSource();

        protected OctreeNodeBasic root;

        protected Action<string> logError;
        protected Task pipelineTask;

        public AttributesInfo attributesInfo;

        public static readonly string latestVersion = "v9";
        public static readonly Int16 gridSize = 128;
        /// <summary>
        /// 128³ = 2,097,152. A node stores a new point only while its count is below this number,
        /// which equals the number of cells in its grid.
        /// </summary>
        public static readonly int maximumPointsPerNode = gridSize * gridSize * gridSize;
        /// <summary>
        /// Capacity in points of each SplittedNode chunk buffer. When a chunk reaches this count,
        /// later points with the same key go into a new chunk.
        /// </summary>
        protected int maximumRecordsPerChunk = 400;
        /// <summary>
        /// PointEater sleeps 300 ms on each pass, so after the first pass more than this time has
        /// passed at every check, and each later pass flushes.
        /// </summary>
        double flushTimeInSec = 0.25;
        DateTime start;
        /// <summary>
        /// Written by AddRecords from any thread and drained only by Flush. It is replaced by a new
        /// empty queue in ExecutePipeline and in PointEater's cleanup.
        /// </summary>
        ConcurrentQueue<DatabaseRecord> records;
        /// <summary>
        /// Hash codes of the registered providers. onDone removes them one at a time and sets
        /// finished when the set becomes empty.
        /// </summary>
        HashSet<int> sourcesID = new HashSet<int>();
        /// <summary>
        /// AddRecords increments this atomically because several producers may call it. PointEater
        /// resets it after each flush.
        /// </summary>
        int recordCounter;

        /// <summary>
        /// The X, Y and Z attributes taken from attributesInfo in ExecutePipeline. UpdateMinMaxXYZ
        /// widens their min and max for every distributed record.
        /// </summary>
        EAttribute attE;
        EAttribute attN;
        EAttribute attD;
        /// <summary>
        /// Once this is set and the queue is empty, PointEater exits. It is set by onDone and by
        /// PointEater's own cleanup.
        /// </summary>
        bool finished;
        /// <summary>
        /// When not null, this names an attribute whose integer value is added to the chunk key, so
        /// points with different values go into separate chunks.
        /// </summary>
        private string splitBlobsByAttribute;

        /// <summary>
        /// In the constructor, newDb and append run HandleExistingDatabase, append and viewer load
        /// pcInfo from storage, and only append also checks that info. Every state whose checks
        /// pass runs PrepareDatabase.
        /// </summary>
        public enum DatabaseState
        {
            newDb,
            append,
            viewer,
            doNothing
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabasePipeline"/> class.
        /// </summary>
        /// <param name="databaseDir">The database dir.</param>
        /// <param name="pcName">Name of the pc.</param>
        /// <param name="pcImportOptions">The pc import options.</param>
        /// <param name="dbState">State of the db.</param>
        /// <param name="everythingOK">if set to <c>true</c> [everything ok].</param>
        /// <param name="logError">The log error.</param>
        /// <param name="userAction">The user action.</param>
        public DatabasePipeline(string databaseDir, string pcName, PointcloudImportOptions pcImportOptions, DatabaseState dbState, out bool everythingOK, Action<string> logError = null, Func<string, string, string, int> userAction = null, string splitBlobsByAttribute = null)
        {
            this.databaseDir = databaseDir;
            this.pcName = pcName;
            this.dbState = dbState;
            this.logError = logError;
            this.splitBlobsByAttribute = splitBlobsByAttribute;
            pcInfo.pcImportInfo = pcImportOptions;

            // The && operators short-circuit, so a failed step keeps allCorrect false and skips
            // the validation calls that follow it.
            var allCorrect = true;
            if (dbState == DatabaseState.newDb || dbState == DatabaseState.append)
                allCorrect = allCorrect && HandleExistingDatabase(databaseDir, pcName, userAction);

            if (allCorrect)
            {
                allCorrect = allCorrect && PrepareDatabase();
                if (dbState == DatabaseState.append || dbState == DatabaseState.viewer)
                {
                    // The loaded info replaces pcInfo as a whole, including the import options
                    // assigned above.
                    pcInfo = LoadPointcloudInfoFromDatabase();
                    if (dbState == DatabaseState.append)
                    {
                        allCorrect = allCorrect && CheckCorrectDatabaseInfo();
                    }
                }
            }

            // Failures are reported through this flag rather than by throwing, so the caller has
            // to check it before using the instance.
            everythingOK = allCorrect;
        }

        #endregion

        #region Methods
        /// <summary>
        /// The getEMin/getEMax, getNMin/getNMax and getZMin/getZMax methods read this box and
        /// multiply its coordinates by 100.
        /// </summary>
        public abstract EBoundingBox GetPointcloudBBox_m();


        /// <summary>
        /// Executes the pipeline.
        /// </summary>
        /// <param name="attributesInfo">The attributes info.</param>
        /// <param name="progressRegister">The progress register.</param>
        public void ExecutePipeline(AttributesInfo attributesInfo, Action<string, string, float> progressRegister)
        {
            this.attributesInfo = attributesInfo;
            this.progressRegister = progressRegister;

            // Until this queue exists, AddRecords drops every record, so ExecutePipeline has to
            // run before any producer starts.
            records = new ConcurrentQueue<DatabaseRecord>();

            InitializeOctreeStructure();
            LoadMetadataInfo(); //Load information from metadata table on database

            attE = this.attributesInfo.AttributeX;
            attN = this.attributesInfo.AttributeY;
            attD = this.attributesInfo.AttributeZ;

            // The whole CancellationTokenSource is passed in, and the loop polls
            // IsCancellationRequested on it. The running task is kept in pipelineTask.
            pipelineTask = Task.Factory.StartNew(() => PointEater(cancelPipelineToken));
        }
        /// <summary>
        /// Creates the root, named "1" at level 1, only when none exists, then lets the subclass
        /// load the stored hierarchy under it at revision 0. The deepest level and the list of new
        /// nodes are not used afterwards.
        /// </summary>
        private void InitializeOctreeStructure()
        {
            if (root == null)
            {
                root = new OctreeNodeBasic("1") { level = 1 };
            }
            int deepestLevel = 0;
            List<OctreeNodeBasic> nodes;
            LoadNodesHierarchy(root, 0, ref deepestLevel, out nodes);
        }
        /// <summary>
        /// Adds the provider source.
        /// </summary>
        public void AddProviderSource(object sourceObj)
        {
            // A source is keyed by its hash code, so onDone must receive the same object, and two
            // sources with equal hash codes count as one.
            sourcesID.Add(sourceObj.GetHashCode());
        }
        /// <summary>
        /// Points the eater.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        private void PointEater(CancellationTokenSource cancellationToken)
        {
            // Runs on the background task and polls rather than blocking. Each pass can flush one
            // batch of at most recordsAutoFlush records and then sleeps for 300 ms.
            try
            {
                this.start = DateTime.Now;
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Records that arrive after this exit are never stored, because the cleanup
                    // below replaces the queue.
                    if (finished && !records.Any())
                        break;

                    if (recordCounter >= recordsAutoFlush || (DateTime.Now - start).TotalSeconds >= flushTimeInSec)
                    {
                        Flush();

                        start = DateTime.Now;
                        recordCounter = 0;
                    }

                    Thread.Sleep(300);
                }
            }
            catch (Exception e)
            {
                // An exception ends the loop and is reported through progressRegister with a value
                // of -1 instead of being rethrown. The cleanup still runs.
                progressRegister?.Invoke(pcName + "/PointEater crashed", $"Point Eater crashed with this error message: {e.Message}",
                 -1);
            }
            finally
            {
                // Runs on normal exit, on cancellation and after a crash. It discards any pending
                // records, drops the in-memory octree, marks the pipeline finished and closes the
                // storage.
                records = new ConcurrentQueue<DatabaseRecord>();
                root = null;
                finished = true;
                CloseDatabase();
            }
        }

        /// <summary>
        /// Adds the records.
        /// </summary>
        /// <param name="record">The record.</param>
        public void AddRecords(DatabaseRecord record, bool blockBuffer = false)
        {
            // Records that arrive before ExecutePipeline has created the queue are silently
            // dropped.
            if (records == null)
                return;

            if (blockBuffer)
            {
                // Back-pressure: the caller polls once per second while 2,000,000 or more records
                // (twice recordsAutoFlush) are waiting.
                while (records.Count >= recordsAutoFlush * 2)
                    System.Threading.Thread.Sleep(1000);
            }

            records.Enqueue(record);
            Interlocked.Increment(ref recordCounter);
        }

        /// <summary>
        /// Flushes this instance.
        /// </summary>
        public void Flush()
        {
            // Count is a snapshot. The batch is the smaller of this count and recordsAutoFlush;
            // for example, with 1,500,000 records queued, 1,000,000 are taken now and the rest on
            // a later pass.
            int currentRecords = records.Count;
            if (currentRecords == 0)
                return;

            List<DatabaseRecord> flushRecords;
            if (currentRecords < recordsAutoFlush)
                flushRecords = records.DequeueChunk(currentRecords);
            else
                flushRecords = records.DequeueChunk(recordsAutoFlush);

            StoreInDatabase(flushRecords);
        }

        /// <summary>
        /// Stores to database.
        /// </summary>
        /// <param name="flushRecords">The flush records.</param>
        private void StoreInDatabase(List<DatabaseRecord> flushRecords)
        {
            // The steps must run in this order: placing points in the octree fills the chunk
            // buffers and widens the XYZ bounds, then metadata is written with those bounds, and
            // finally the chunk data is stored.
            var start = DateTime.Now;

            var count = flushRecords.Count();

            DistributionHelper distributionHelper;
            var timeTheNodesDistribution = DoTheNodesDistribution(flushRecords, out distributionHelper);

            var timeUpdateAttributesTable = DoUpdateAttributesTable();

            var timeUpdateDataTables = DoUpdateDataTables(distributionHelper);

            var timeTotal = (DateTime.Now - start).TotalMilliseconds;
        }

        /// <summary>
        /// The revision counter is raised atomically only when at least one node received points,
        /// and UpdateDatabase then stores the helper's chunks and changed nodes. The method returns
        /// the elapsed milliseconds.
        /// </summary>
        double DoUpdateDataTables(DistributionHelper distributionHelper)
        {
            var start = DateTime.Now;

            if (distributionHelper.nodesToUpdate.Any())
            {
                Interlocked.Increment(ref pcInfo.revision);
                UpdateDatabase(distributionHelper);
            }

            return (DateTime.Now - start).TotalMilliseconds;
        }

        double DoTheNodesDistribution(List<DatabaseRecord> flushRecords, out DistributionHelper distributionHelper)
        {
            var start = DateTime.Now;

            distributionHelper = new DistributionHelper();
            // The current node carries over between records through ref, so each record's search
            // starts where the previous record was stored. The first record has ascending set to
            // false, so it skips the parent check.
            var node = root;
            bool ascending = false;
            foreach (var record in flushRecords) //flushRecords is thread-safe because is isolated (not shared between threads)
            {
                DistributeRecordToNodes(ref node, distributionHelper, record, ascending);
                ascending = true;
            }

            return (DateTime.Now - start).TotalMilliseconds;
        }

        double DoUpdateAttributesTable()
        {
            var start = DateTime.Now;

            // The list includes X, Y and Z, so the bounds widened by UpdateMinMaxXYZ are stored
            // along with the other attributes.
            UpdateMetadata(attributesInfo.Attributes_Incl_XYZ);

            return (DateTime.Now - start).TotalMilliseconds;
        }

        /// <summary>
        /// Calculates the index.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        int CalculateIndex(double x, double y, double z, OctreeNodeBasic node)
        {
            // Returns -1 when the point is outside the node's cube; both edges count as inside.
            // Otherwise it returns gi + gj·128 + gk·16384. For example, with xmin 0 and size 10, x
            // = 2.5 gives 0.25 × 128 = 32.
            var bb = node.cubicBBox;
            var size = node.cubicSize;

            int inBBox = (bb.xmin <= x && x <= bb.xmax) && (bb.ymin <= y && y <= bb.ymax) && (bb.zmin <= z && z <= bb.zmax) ? 1 : 0;
            int index = (1 & inBBox);
            if (index == 0)
                return -1;

            var tmpX = (x - bb.xmin) / size;
            var tmpY = (y - bb.ymin) / size;
            var tmpZ = (z - bb.zmin) / size;
            // The clamp moves a point on the max edge into the last cell; for example, x = 10 in
            // the cube above gives 128, which is clamped to 127. The cube's size scales all three
            // axes.
            Int16 gi = (Int16)Math.Min(gridSize * tmpX, gridSize - 1);
            Int16 gj = (Int16)Math.Min(gridSize * tmpY, gridSize - 1);
            Int16 gk = (Int16)Math.Min(gridSize * tmpZ, gridSize - 1);
            return gi + gj * gridSize + gk * gridSize * gridSize;
        }

        /// <summary>
        /// Distributes the record to nodes.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="distributionHelper">The distribution helper.</param>
        /// <param name="record">The record.</param>
        private void DistributeRecordToNodes(ref OctreeNodeBasic node, DistributionHelper distributionHelper, DatabaseRecord record, bool ascending)
        {
            var x = record.X;
            var y = record.Y;
            var z = record.Z;

            var sourceID = record.sourceID;
            int splitValue = 0;
            if (splitBlobsByAttribute != null) splitValue = record.GetIntValue(splitBlobsByAttribute);

            // Bounds are widened before placement, so a point dropped below for lying outside the
            // root cube still changes the XYZ min and max.
            UpdateMinMaxXYZ(x, y, z);
            while (true)
            {
                // A null node means the search climbed past the root, so the point lies outside
                // the root's cube. It is not stored, and the next record starts again from the
                // root.
                if (node == null)
                {
                    node = root;
                    return;
                }

                // LoadNodeGrid has to leave gridCells set, because the code below calls Contains
                // and Add on it. Children created here start with an empty set and skip the load.
                if (node.gridCells == null)
                    LoadNodeGrid(node);

                //Check if point belongs to parent first
                if (node.parent != null && ascending)
                {
                    int parentGridIndex = CalculateIndex(x, y, z, node.parent);
                    if (!node.parent.gridCells.Contains(parentGridIndex))
                    {
                        ascending = true;
                        node = node.parent;
                        continue;
                    }
                }

                // Outside this node's cube, so the search moves up a level and tries again there.
                int gridIndex = CalculateIndex(x, y, z, node);
                if (gridIndex == -1)
                {
                    node = node.parent;
                    continue;
                }
                var nodePoints = node.amountOfPoints;
                // A point is stored here only if it claims a cell not yet used in this node and
                // the node is below capacity. Otherwise the search descends into the matching
                // child.
                if ((node.gridCells.Add(gridIndex) && nodePoints < maximumPointsPerNode))
                {
                    var nodeName = node.name;

                    //Split nodeName in multiple serializations split by sourceID if exists
                    string nodeNameForSplit = nodeName + "_" + sourceID;
                    if (splitBlobsByAttribute != null)
                        nodeNameForSplit += "_"+splitValue.ToString();

                    var indexesBinded = distributionHelper.splittedNodePosPair;
                    var splittedNodes = distributionHelper.splittedNodes;
                    var nodesToUpdate = distributionHelper.nodesToUpdate;

                    // The first point for a key in this flush opens a chunk, starting from the
                    // node's current point count.
                    if (!indexesBinded.ContainsKey(nodeNameForSplit))
                        AssignDistributionHelperInfo(nodeName, distributionHelper, sourceID, nodeNameForSplit, nodePoints);

                    var nodeSplittedIdx = indexesBinded[nodeNameForSplit];
                    var nodeSplitted = splittedNodes[nodeSplittedIdx];

                    pcInfo.totalPoints++;

                    //Populate nodePosition to look up nodeInternalID;
                    PlaceIntoDataArray(nodeSplitted, record);

                    // tightBBox grows around the points actually stored, while cubicBBox, which is
                    // used for grid indexing, stays fixed.
                    node.tightBBox.Add(x, y, z);
                    nodeSplitted.Bbox.Add(x, y, z);
                    nodeSplitted.AmountOfPoints++;
                    Interlocked.Increment(ref node.amountOfPoints);

                    // Each changed node is registered once per flush, under its name, for
                    // UpdateDatabase.
                    if (!nodesToUpdate.ContainsKey(nodeName))
                    {
                        nodesToUpdate[nodeName] = node;
                    }
                    // A full chunk stays in splittedNodes, and the key is pointed at a new chunk
                    // that starts from the node's updated count.
                    if (nodeSplitted.AmountOfPoints == maximumRecordsPerChunk)
                    {
                        AssignDistributionHelperInfo(nodeName, distributionHelper, sourceID, nodeNameForSplit, node.amountOfPoints);
                    }
                    return;
                }

                int childIndex;
                // The child's name is the parent's name followed by the octant digit; for example,
                // octant 5 of "1" is "15".
                GetChildIndex(x, y, z, node, out childIndex);
                if (node.children[childIndex] == null)
                {
                    //Create child
                    var child = new OctreeNodeBasic(node.name + childIndex.ToString());
                    child.gridCells = new HashSet<int>();

                    child.parent = node;
                    CalculateCorrectCubicBBox(childIndex, node, child);

                    node.children[childIndex] = child;
                }

                // After moving down, the next pass does not look back at the parent it just came
                // from.
                ascending = false;
                node = node.children[childIndex];
            }
        }

        /// <summary>
        /// Updates the min max xyz.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        private void UpdateMinMaxXYZ(double x, double y, double z)
        {
            // These writes go to the XYZ attribute objects captured in ExecutePipeline, which
            // DoUpdateAttributesTable later passes to UpdateMetadata.
            if (x < attE.min) attE.min = x;
            if (y < attN.min) attN.min = y;
            if (z < attD.min) attD.min = z;

            if (x > attE.max) attE.max = x;
            if (y > attN.max) attN.max = y;
            if (z > attD.max) attD.max = z;
        }

        private void AssignDistributionHelperInfo(string nodeName, DistributionHelper distributionHelper, int sourceID, string nodeNameForSplit, int nodePoints)
        {
            // The new chunk's index is the list count before the add; for example, with 3 chunks
            // already present it gets index 3. Assigning the key replaces any earlier mapping,
            // while the older chunk stays in the list.
            var initIndex = distributionHelper.splittedNodes.Count;
            distributionHelper.splittedNodes.Add(new SplittedNode(nodeName, maximumRecordsPerChunk, attributesInfo.Bytes, sourceID, nodePoints));
            distributionHelper.splittedNodePosPair[nodeNameForSplit] = initIndex;
        }

        /// <summary>
        /// Calculates the correct cubic bb.
        /// </summary>
        /// <param name="childIndex">Index of the child.</param>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="childNode">The child node.</param>
        protected void CalculateCorrectCubicBBox(int childIndex, OctreeNodeBasic parentNode, OctreeNodeBasic childNode)
        {
            var parentBB = parentNode.cubicBBox;
            var childBB = childNode.cubicBBox;
            var px = parentNode.cx;
            var py = parentNode.cy;
            var pz = parentNode.cz;

            // The cases follow GetChildIndex's bits: bit 0 is the upper half in x, bit 1 in y and
            // bit 2 in z, split at the parent's centre. Case 5 (1|4) is upper x, lower y and upper
            // z.
            switch (childIndex)
            {
                case 0:
                    {
                        childBB.xmin = parentBB.xmin;
                        childBB.ymin = parentBB.ymin;
                        childBB.zmin = parentBB.zmin;
                        childBB.xmax = px;
                        childBB.ymax = py;
                        childBB.zmax = pz;
                        break;
                    }
                case 1:
                    {
                        childBB.xmin = px;
                        childBB.ymin = parentBB.ymin;
                        childBB.zmin = parentBB.zmin;
                        childBB.xmax = parentBB.xmax;
                        childBB.ymax = py;
                        childBB.zmax = pz;
                        break;
                    }
                case 2:
                    {
                        childBB.xmin = parentBB.xmin;
                        childBB.ymin = py;
                        childBB.zmin = parentBB.zmin;
                        childBB.xmax = px;
                        childBB.ymax = parentBB.ymax;
                        childBB.zmax = pz;
                        break;
                    }
                case 3:
                    {
                        childBB.xmin = px;
                        childBB.ymin = py;
                        childBB.zmin = parentBB.zmin;
                        childBB.xmax = parentBB.xmax;
                        childBB.ymax = parentBB.ymax;
                        childBB.zmax = pz;
                        break;
                    }
                case 4:
                    {
                        childBB.xmin = parentBB.xmin;
                        childBB.ymin = parentBB.ymin;
                        childBB.zmin = pz;
                        childBB.xmax = px;
                        childBB.ymax = py;
                        childBB.zmax = parentBB.zmax;
                        break;
                    }
                case 5:
                    {
                        childBB.xmin = px;
                        childBB.ymin = parentBB.ymin;
                        childBB.zmin = pz;
                        childBB.xmax = parentBB.xmax;
                        childBB.ymax = py;
                        childBB.zmax = parentBB.zmax;
                        break;
                    }
                case 6:
                    {
                        childBB.xmin = parentBB.xmin;
                        childBB.ymin = py;
                        childBB.zmin = pz;
                        childBB.xmax = px;
                        childBB.ymax = parentBB.ymax;
                        childBB.zmax = parentBB.zmax;
                        break;
                    }
                case 7:
                    {
                        childBB.xmin = px;
                        childBB.ymin = py;
                        childBB.zmin = pz;
                        childBB.xmax = parentBB.xmax;
                        childBB.ymax = parentBB.ymax;
                        childBB.zmax = parentBB.zmax;
                        break;
                    }
            }

            // Example: for a parent cube 0..8 with centre 4, child 7 gets 4..8 on every axis, a
            // size of 4 and a centre of 6.
            childNode.cubicSize = Math.Max(Math.Max(childBB.xmax - childBB.xmin, childBB.ymax - childBB.ymin),
                                           childBB.zmax - childBB.zmin);
            childNode.cx = (childBB.xmax + childBB.xmin) * .5;
            childNode.cy = (childBB.ymax + childBB.ymin) * .5;
            childNode.cz = (childBB.zmax + childBB.zmin) * .5;
        }

        private void GetChildIndex(double x, double y, double z, OctreeNodeBasic node, out int childIndex)
        {
            childIndex = 0;

            // Coordinates exactly on the centre go to the upper half; for example, x ≥ cx, y < cy
            // and z ≥ cz give 1|4 = 5.
            if (x >= node.cx)
                childIndex |= 1;

            if (y >= node.cy)
                childIndex |= 2;

            if (z >= node.cz)
                childIndex |= 4;
        }

        /// <summary>
        /// Places the into data array.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="record">The record.</param>
        private void PlaceIntoDataArray(SplittedNode node, DatabaseRecord record)
        {
            record.nodeInternalID = node.InternalID;

            // Each point uses attributesInfo.Bytes bytes; with 40 bytes per point, slot 3 starts
            // at byte 120. X, Y and Z come first as 8-byte doubles, followed by the other
            // attributes.
            var offset = node.AmountOfPoints * attributesInfo.Bytes;

            //Store XYZ
            StoreIntoData(record.X, node.Data, ref offset);
            StoreIntoData(record.Y, node.Data, ref offset);
            StoreIntoData(record.Z, node.Data, ref offset);

            //Save the attributes present in the pointcloud
            StoreAttributesToBuffer(record, node.Data, ref offset);

            byte byteFlag = 0;
            if (record.deleted)
                byteFlag = 1;

            // Each slot has one visibility byte: 1 marks a deleted point and 0 a visible one,
            // matching how UnpackData reads it.
            node.Visibilities[node.AmountOfPoints] = byteFlag;
        }

        /// <summary>
        /// Stores the into data.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        private void StoreIntoData(double value, byte[] data, ref int offset)
        {
            // BitConverter uses the machine's byte order. The offset advances by the value's
            // length, which is 8 for a double.
            var valueBytes = BitConverter.GetBytes(value);

            int valueByteLength = valueBytes.Length;
            Buffer.BlockCopy(valueBytes, 0, data, offset, valueByteLength);
            offset += valueByteLength;
        }

        /// <summary>
        /// Stores the attributes to data.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        protected void StoreAttributesToBuffer(DatabaseRecord record, byte[] data, ref int offset)
        {
            //XYZ not included (excluded because they already exists in blob)
            foreach (var att in attributesInfo.Attributes_Excl_XYZ)
            {
                // Each attribute writes its own bytes and returns the offset where the next
                // attribute begins.
                offset = att.SerializeAttributeValueToByteArray(record, data, offset);
            }
        }

        public void onDone(object source = null)
        {
            // Called without a source, this ends input at once, whatever sources are still
            // registered.
            if (source == null)
            {
                sourcesID.Clear();
                finished = true;
                return;
            }

            sourcesID.Remove(source.GetHashCode());
            if (sourcesID.Count == 0)
                finished = true;
        }
        #endregion

        #region Abstract methods

        public abstract string GetDatabaseExtension();
        protected abstract bool HandleExistingDatabase(String databaseDir, String pcName, Func<String, String, String, int> userAction = null);

        protected abstract bool PrepareDatabase();

        protected abstract bool CheckCorrectDatabaseInfo(); //only used when it's append mode

        /// <summary>
        /// Must leave node.gridCells set, because DistributeRecordToNodes uses it right after this
        /// call.
        /// </summary>
        protected abstract void LoadNodeGrid(OctreeNodeBasic node);

        protected abstract void UpdateDatabase(DistributionHelper distributionHelper);
        protected abstract void UpdateMetadata(List<EAttribute> attributes);
        public abstract Dictionary<int, VisibilityFlagHelper> GetVisibilities(string name);

        /// <summary>
        /// Called from PointEater's cleanup and from closeConnection.
        /// </summary>
        public abstract bool CloseDatabase();
        public abstract bool DatabaseIsConnected();
        public abstract bool StructureExists(string databaseDir);
        public abstract bool LoadNodesHierarchy<T>(OctreeNodeBasic root, int revision, ref int deepestLevel, out List<T> newNodes, double bboxScale = 1) where T : OctreeNodeBasic;

        public abstract bool LoadMetadataInfo();

        public abstract PointcloudInfo LoadPointcloudInfoFromDatabase();

        public abstract bool LoadDataFromDatabase(int amountOfPoints, int recordSize, long internalID, DataHelper dataHelper);

        public abstract DatabaseRecord GetRecord(double x, double y, double z);
        public abstract long GetAmountOfRecordsWithinBBox(double xmin, double ymin, double zmin, double xmax, double ymax, double zmax);
        public abstract IEnumerable<DatabaseRecord> GetRecordsWithinBBOx(double xmin, double ymin, double zmin, double xmax, double ymax, double zmax);
        public abstract IEnumerable<DatabaseRecord> GetAllRecordsFromSource(string source);
        public abstract List<CameraCoveragePoint> GetCameraCoveragePointsWithinBBox(double xmin, double ymin, double zmin, double xmax, double ymax,
            double zmax);
        public abstract List<DatabaseRecord> GetRecordsInBlob(int blobID);
        public abstract string GetNodeNameFromInternalID(long internalID);

        public abstract BlobData GetBlobData(int blobID);
        public abstract int LoadDatabaseVersion();
        public abstract bool GetSourceIdFromName(string source, out int sourceID);
        public abstract bool GetSourceNameFromId(int sourceID, out string source);
        public abstract bool LoadDatabaseInfo(string filepath);

        public abstract long GetAcceptedPoints();
        public abstract bool DatabaseFinished();
        public abstract IEnumerable<DatabaseRecord> GetRecordsByAttributesValues(string source, Dictionary<string, double> attributesCondition);
        public abstract HashSet<int> GetRowsOfInternalIDAccordingToAttributeValue(long internalID, string attName, int value);
        public abstract List<DatabaseRecord> GetRecordsByInternalIDs(Dictionary<long, HashSet<int>> pointcloudInternalIDsAndRowsPair);

        public abstract void WaitToFinish();
        public abstract void LoadOctreeNodes(IDictionary<string, OctreeNodeBasic> nodesDictionary, int revision);

        /// <summary>
        /// Gets the attribute values.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <param name="onlyAcceptedPoints">if set to <c>true</c> [only accepted points].</param>
        /// <returns></returns>
        public abstract IEnumerable<double> GetAttributeValues(EAttribute attribute, bool onlyAcceptedPoints = true);

        public abstract void UpdateInternalIDsFromIntToLong();

        public abstract void InsertNewColumnStartingIndex();

        public abstract void UpgradeNodesRevisionStrategy();

        public abstract void UpdateDatabaseVersionNumber(string version);

        public abstract Task UpgradeDatabase(int currentversion, int latestVersion, Action<string> logInfo = null);

        public abstract void UpdateVisibilities(int rowid, byte[] visibilities, string nodeName);
        public abstract void UpdateFlagsByAttributes(Flag flag, Dictionary<string, double> conditions, string nodeName = null, int placementIdx = -1, AttributesInfo attributesInfo = null, OctreeNodeBasic root = null);

        public abstract void UpdateFlagsInNode(string name, List<int> indices, Flag flag, ref long totalAffectedPoints);

        public abstract bool UpdateFlagsOfRecords(Flag flag, List<DatabaseRecord> records, ref long totalAffectedPoints);

        public abstract bool UpdateFlagsOfRecords(Flag flag, List<double[]> vertices, ref long totalAffectedPoints);

        public abstract bool UpdateBlobs(List<DatabaseRecord> records, ref long rejectedPoints, ref long acceptedPoints);

        public abstract bool StoreSource(string source, out int sourceID);

        #endregion

        #region "IReading implementation"
        public void closeConnection()
        {
            CloseDatabase();
        }
        public void BatchInsert(int fileID, List<List<DatabaseRecord>> points)
        {
            for (int index = 0; index < points.Count; index++)
            {
                insert(fileID, points[index]);
            }
        }

        public AttributesInfo GetAttributesInfo(int fileID)
        {
            return attributesInfo;
        }

        /// <summary>
        /// Stores metadata for the attributes without X, Y and Z, whereas a flush stores the list
        /// that includes them.
        /// </summary>
        public void SetAttributesInfo(int fileID, AttributesInfo attributesInfo)
        {
            this.attributesInfo = attributesInfo;
            UpdateMetadata(this.attributesInfo.Attributes_Excl_XYZ);
        }

        public void deleteRawPoints(int sourceID)
        {
        }

        public void doOptimize(progressCallback cb)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// E, N and Z map to the x, y and z of the point cloud box and are scaled by 100; for
        /// example, xmax 12.5 gives 1250. The sourceID is ignored, and the method returns true.
        /// </summary>
        public bool getEMax(int sourceID, out double value)
        {
            var bb = GetPointcloudBBox_m();
            value = bb.xmax * 100;
            return true;
        }

        public bool getEMin(int sourceID, out double value)
        {
            var bb = GetPointcloudBBox_m();
            value = bb.xmin * 100;
            return true;
        }

        public bool getNbPoints(int sourceID, out int value)
        {
            throw new NotImplementedException();
        }

        public bool getNMax(int sourceID, out double value)
        {
            var bb = GetPointcloudBBox_m();
            value = bb.ymax * 100;
            return true;
        }

        public bool getNMin(int sourceID, out double value)
        {
            var bb = GetPointcloudBBox_m();
            value = bb.ymin * 100;
            return true;
        }

        /// <summary>
        /// The bool results of StoreSource and GetSourceIdFromName are ignored, and whatever the
        /// out parameter holds is returned.
        /// </summary>
        public int getFileID(string fileName, bool create = true)
        {
            int fileID;
            if (create)
            {
                StoreSource(fileName, out fileID);
                return fileID;
            }
            GetSourceIdFromName(fileName, out fileID);
            return fileID;
        }

        public string getFileName(int fileID)
        {
            string filename = null;
            GetSourceNameFromId(fileID, out filename);
            return filename;
        }

        public bool getZMax(int sourceID, out double value)
        {
            var bb = GetPointcloudBBox_m();
            value = bb.zmax * 100;
            return true;
        }

        public bool getZMin(int sourceID, out double value)
        {
            var bb = GetPointcloudBBox_m();
            value = bb.zmin * 100;
            return true;
        }

        public uint insert(int sourceID, List<DatabaseRecord> points)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<List<DatabaseRecord>> iteratePoints(progressCallback cb)
        {
            // Lazy, so no node is read until the caller starts enumerating.
            return iteratePointsInOctreeNode(root, cb);
        }

        /// <summary>
        /// Depth-first traversal with an explicit stack. Children are pushed before the node's own
        /// points are yielded, and null children are skipped when popped. Each node yields one
        /// list, which may be empty when sourceIDs filters out all its rows.
        /// </summary>
        IEnumerable<List<DatabaseRecord>> iteratePointsInOctreeNode(OctreeNodeBasic node, progressCallback cb, int[] sourceIDs = null)
        {
            Stack<OctreeNodeBasic> stack = new Stack<OctreeNodeBasic>();
            stack.Push(node);
            while (stack.Count > 0)
            {
                OctreeNodeBasic pick = stack.Pop();
                if(pick != null)
                {
                    foreach (var child in pick.children)
                    {
                        stack.Push(child);
                    }

                    IEnumerable<DatabaseRecord> records = UnpackData(pick, this, attributesInfo, sourceIDs);
                    yield return records.ToList();
                }
               
            }
        }


        public IEnumerable<List<DatabaseRecord>> iteratePoints(int[] sourceIDs, progressCallback cb)
        {
            return iteratePointsInOctreeNode(root, cb, sourceIDs);
        }
        
        public IEnumerable<List<DatabaseRecord>> iteratePointsInBox(EBoundingBox bb, progressCallback cb, bool includePointsOnMaxEdge = true)
        {
            // includePointsOnMaxEdge decides whether points lying exactly on the box's max edges
            // are kept.
            var filter = createBoxFilter(bb, includePointsOnMaxEdge);
            return iteratePointsInOctreeNodeWithinBoundingbox(root, bb, filter, cb);
        }

        private PointFilter createBoxFilter(EBoundingBox bb, bool includePointsOnMaxEdge)
        {
            if (includePointsOnMaxEdge)
                return new BoundingBoxFilter(bb);
            return new BoundingBoxFilterExclusive(bb);
        }
        IEnumerable<List<DatabaseRecord>> iteratePointsInOctreeNodeWithinBoundingbox(OctreeNodeBasic node, EBoundingBox bb, PointFilter f, progressCallback cb)
        {
            Stack<OctreeNodeBasic> stack = new Stack<OctreeNodeBasic>();
            // The traversal starts at root. A node and its whole subtree are skipped when
            // bb.Touch2D reports no contact with a new box built from the node's cube and scaled
            // by 100.
            stack.Push(root);
            while (stack.Count > 0)
            {
                OctreeNodeBasic pick = stack.Pop();
                if(pick != null)
                {
                    EBoundingBox octreeBb = new EBoundingBox(pick.cubicBBox);
                    octreeBb.Scale(100);

                    if (bb.Touch2D(octreeBb))
                    {
                        foreach (var child in pick.children)
                        {
                            stack.Push(child);
                        }

                        IEnumerable<DatabaseRecord> records = UnpackData(pick, this, attributesInfo);
                        yield return (f.selectBeams(records.ToList()));
                    }
                }
            }
        }

        public IEnumerable<List<DatabaseRecord>> iteratePointsInPolygon(EPolygon2D polygon, progressCallback cb)
        {
            var f = new PolygonFilter(polygon);
            return IteratePointsInOctreeNodeWithinPolygon(root, polygon, f, cb);
        }

        IEnumerable<List<DatabaseRecord>> IteratePointsInOctreeNodeWithinPolygon(OctreeNodeBasic node, EPolygon2D polygon, PointFilter f, progressCallback cb)
        {
            Stack<OctreeNodeBasic> stack = new Stack<OctreeNodeBasic>();
            stack.Push(node);
            while (stack.Count > 0)
            {
                OctreeNodeBasic pick = stack.Pop();
                if(pick != null)
                {
                    EBoundingBox octreeBb = new EBoundingBox(pick.cubicBBox);

                    octreeBb.Scale(100);
                    EPolygon2D.ClipCodes clipCode = polygon.calculateClipCode(octreeBb);
                    // Only a node whose scaled box lies completely outside the polygon is pruned
                    // together with its subtree. Nodes that overlap are unpacked, and
                    // PolygonFilter then selects their points.
                    if (clipCode != EPolygon2D.ClipCodes.BoxOusidePolygon)
                    {
                        foreach (var child in pick.children)
                        {
                            stack.Push(child);
                        }

                        IEnumerable<DatabaseRecord> records = UnpackData(pick, this, attributesInfo);
                        yield return (f.selectBeams(records.ToList()));
                    }
                }
            }
        }

        public List<DatabaseRecord> loadblob(int blobID)
        {
            return GetRecordsInBlob(blobID);
        }

        public void removeBeamFiles(progressCallback cb, int[] sourceIDs)
        {
            throw new NotImplementedException();
        }

        public void setEMax(int sourceID, double value)
        {
            throw new NotImplementedException();
        }

        public void setEMin(int sourceID, double value)
        {
            throw new NotImplementedException();
        }

        public void setNMax(int sourceID, double value)
        {
            throw new NotImplementedException();
        }

        public void setNMin(int sourceID, double value)
        {
            throw new NotImplementedException();
        }

        public void setZMax(int sourceID, double value)
        {
            throw new NotImplementedException();
        }

        public void setZMin(int sourceID, double value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The rejected and accepted counts from UpdateBlobs are discarded.
        /// </summary>
        public void update(List<DatabaseRecord> points)
        {
            long rejected = 0;
            long accepted = 0;
            UpdateBlobs(points, ref rejected, ref accepted);
        }
        #endregion

        private static IEnumerable<DatabaseRecord> UnpackData(OctreeNodeBasic node, DatabasePipeline pcDatabase, AttributesInfo attInfo, int[] sourceIDs = null)
        {
            OctreeLoader loader = new OctreeLoader(pcDatabase);
            OctreeLoader.OcNodeInfo nodeInfo = loader.GetNodeInfoRaw_m(node);
            // A node whose raw data reports an error yields no records.
            if (!String.IsNullOrWhiteSpace(nodeInfo.error))
            {
                yield break;
            }

            double[] easting = nodeInfo.easting;
            double[] northing = nodeInfo.northing;
            double[] depth = nodeInfo.depth;
            Dictionary<String, double[]> nodeAttInfo = nodeInfo.nodeAttInfo;
            byte[] visibilityFlags = nodeInfo.visibilityFlags;

            AttributesBuffer attBuffer = new AttributesBuffer(node.amountOfPoints, attInfo);
            int pointIndex = 0;

            // Each row holds a blob's points one after another in the node arrays. pointIndex
            // advances over every point, filtered out or not, so later rows stay aligned; with
            // rows of 400 and 150 points, the second row starts at index 400.
            foreach (var keyValue in nodeInfo.rowInfo)
            {
                int blobId = keyValue.Key;
                int numberOfPointsInRow = keyValue.Value.amount;
                int sourceId = keyValue.Value.sourceID;

                for (int blobIdx = 0; blobIdx < numberOfPointsInRow; blobIdx++)
                {
                    if (sourceIDs == null || sourceIDs.Contains(sourceId))
                    {
                        double x = easting[pointIndex];
                        double y = northing[pointIndex];
                        double z = depth[pointIndex];
                        bool deleted = visibilityFlags[pointIndex] == 1;

                        // All records from a node share one AttributesBuffer sized to the node's
                        // point count, and each record uses its pointIndex as its slot in that
                        // buffer.
                        var record = new DatabaseRecord(x, y, z, attBuffer, pointIndex)
                        {
                            blobID = blobId,
                            blobIndex = blobIdx,
                            deleted = deleted,
                            sourceID = sourceId,
                        };

                        foreach (var att in attInfo.Attributes_Excl_XYZ) //XYZ not Included because they were already present in the blob
                        {
                            att.SetValueAsDouble(record, nodeAttInfo[att.name][pointIndex]);
                        }
                        yield return (record);
                    }
                    pointIndex++;
                }
            }
        }

    }
}
