using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.BasicStructure.Models3D.Util;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.PointCloud.DatabasePipeline;
using Alvetro.Common.SystemExtensions;

namespace Models3D
{
    /// <summary>
    /// This is the base class implemented for 3D models that are stored in databases.
    /// To create a pipeline class extend from this class.
    /// </summary>
    public abstract class DatabaseModel3DPipeline
    {
        #region Class attributes

        /// <summary>
        /// The database directory full path. 
        /// </summary>
        protected string databaseDir = "";
        /// <summary>
        /// 3D model name without extension
        /// </summary>
        protected string model3dName = "";
        /// <summary>
        /// A log error action logger to write debug messages
        /// </summary>
        protected Action<string> logError;
        /// <summary>
        /// The current version of the database
        /// </summary>
        protected string version = "v1";
        /// <summary>
        /// The current revision of the asset.
        /// </summary>
        protected int modelRevision = 0;

        /// <summary>
        /// The state of the database this pipeline works on.
        /// </summary>
        protected DatabaseState dbState;
        /// <summary>
        /// It allows to cancel the pipeline with the giving token.
        /// </summary>
        protected CancellationTokenSource cancelPipelineToken = new CancellationTokenSource();
        /// <summary>
        /// Every time a progress has been made this action is called.
        /// In this way, it can be notified in the UI of what is going on.
        /// </summary>
        protected Action<string,string,float> progressRegister;
        /// <summary>
        /// Pipeline task
        /// </summary>
        protected Task pipelineTask;
        #region Data buffer management
        
        /// <summary>
        /// This is the time interval in which the data buffer gets stored in the database.
        /// 0.25 means flush every 0.25 seconds
        /// </summary>
        private double flushTimeInSec = 0.25;
        /// <summary>
        /// Every X data entries added, the DataEater is called to pickup this new data and store it in the database.
        /// It is used in order to reduce memory constraints.
        /// </summary>
        private int dataAutoFlush = 1000000;
        /// <summary>
        /// Timestamp of the last flush; DataEater resets it after each flush and compares against
        /// flushTimeInSec, so with 0.25 s and a 300 ms sleep a flush is due on almost every pass.
        /// </summary>
        private DateTime start;
        /// <summary>
        /// This variable is set to true when the pipeline has no more data to process.
        /// </summary>
        private bool finished = false;
        /// <summary>
        /// Node data buffer. This is where parser classes should put the nodes found
        /// </summary>
        private ConcurrentQueue<Node3D> dataNodes;
        /// <summary>
        /// This counter is used to control the amount of data in memory and if it is necessary to call the DataEater() method
        /// </summary>
        private int dataCounter = 0;
        #endregion
        #endregion

        #region Base constructor

        /// <summary>
        /// This is the default constructor that giving a database directory and state
        /// makes sure to initialize the database with the correct setup.
        /// Make sure to call <b>onDone()</b> when all data has been transferred, to force the database to flush all memory
        /// into disk.
        /// </summary>
        /// <param name="databaseDir">database directory full path</param>
        /// <param name="model3dName">3D model name without extension</param>
        /// <param name="dbState">database state</param>
        /// <param name="everythingOK">true if the database was initialized</param>
        /// <param name="logError">error logger</param>
        public DatabaseModel3DPipeline(string databaseDir,
                                        string model3dName,
                                        DatabaseState dbState,
                                        out bool everythingOK,
                                        Action<string> logError = null)
        {
            this.databaseDir = databaseDir;
            this.model3dName = model3dName;
            this.dbState = dbState;
            this.logError = logError;
            // Seeded true so the result reflects only InitDatabase; a false here means the derived
            // class could not prepare the database and the pipeline should not be executed.
            everythingOK = true;
            everythingOK = everythingOK && InitDatabase();
        }

        #endregion

        #region Abstract Interface
        /// <summary>
        /// Returns full database file path with extension
        /// </summary>
        public abstract string GetDatabaseFilepath();
        /// <summary>
        /// This returns the database cancel token to cancel the pipeline executed inside
        /// </summary>
        /// <returns>cancellation token source</returns>
        public CancellationTokenSource GetCancellationToken
        {
            // Cancelling this source stops DataEater at its next loop check, after which the
            // buffers are discarded and the database is closed without a final flush.
            get { return cancelPipelineToken; }
        }
        /// <summary>
        /// Returns true when the database is already filled up and ready to be used.
        /// It returns false when the database is still pending, meaning new data can arrive.
        /// </summary>
        public abstract bool DatabaseFinished();
        /// <summary>
        /// Returns the database directory full path.
        /// </summary>
        public string DatabaseDir
        {
            get { return databaseDir; }
        }
        /// <summary>
        /// Returns the version number of the DB e.g: 1 for v1
        /// </summary>
        public int GetVersion
        {
            // Reads only the second character of version, so "v1" gives 1, but "v12" would also
            // give 1 and a non-digit character gives -1.
            get { return (int)Char.GetNumericValue(version[1]); }
        }
        /// <summary>
        /// Initialize database, here an override could happen to initialize other parameters needed to be populated before load
        /// </summary>
        /// <returns>true if every operation has been successfull</returns>
        protected abstract bool InitDatabase();
        /// <summary>
        /// Stores the given nodes in the database
        /// </summary>
        /// <param name="nodes">nodes to be stored</param>
        protected abstract void UpdateNodes(List<Node3D> nodes);
        /// <summary>
        /// Stores the given materials in the database
        /// </summary>
        /// <param name="materials">materials to be stored with its correspondent revision</param>
        protected abstract void UpdateMaterial(List<DatabaseModel3DUtilities.Material3D> materials);
        /// <summary>
        /// Updating of the absolute position
        /// </summary>
        /// <param name="absolutePosition">I.e the position offset that will be added to the local position </param>
        /// <param name="version">version number to be stored</param>
        protected abstract void UpdateGeneralInfo(EVector3D absolutePosition, int version);
        /// <summary>
        /// Closes the database.
        /// </summary>
        /// <returns>True, if is closed, false otherwise or not initialized</returns>
        public abstract bool CloseDatabase();
        /// <summary>
        /// Loads the current version of the database and returns it.
        /// </summary>
        /// <returns>Returns the current version. In case of errors -1.</returns>
        public abstract int LoadDatabaseVersion();
        /// <summary>
        /// Loads all available materials with the latest revision saved.
        /// </summary>
        /// <returns>Returns all the latest materials in a list</returns>
        public abstract List<IMaterial3D> LoadMaterials();
        /// <summary>
        /// Returns the absolute position of the 3D object.
        /// </summary>
        /// <param name="pointcloud">The point cloud name</param>
        /// <returns>EVector3D position of the object in world coordinates</returns>
        public abstract EVector3D LoadAbsolutePos(string pointcloud);
        /// <summary>
        /// Updates a textures path, based on the materialID.
        /// </summary>
        /// <param name="texturePath">texture path</param>
        /// <param name="textureBumpPath">bump texture path</param>
        /// <param name="materialID">material ID</param>
        public abstract void UpdateTexturesPath(string texturePath, string textureBumpPath, int materialID);
        /// <summary>
        /// Awaits all threads to finish, this is important before closing the database or processing the data further 
        /// </summary>
        public abstract void WaitToFinish();
        /// <summary>
        /// Load whole node information one by one. 
        /// </summary>
        public abstract List<Node3D> LoadAllNodesInfo();
        /// <summary>
        /// Loads a given node3D info (vertices, faces, normals, uv)
        /// </summary>
        /// <param name="nodeID">Node ID to load from the database</param>
        /// <returns>Node 3D info</returns>
        public abstract DatabaseModel3DUtilities.Node3DInfo LoadNode3DInfo(int nodeID);
        /// <summary>
        /// Loads the information linked to the given node.
        /// </summary>
        /// <param name="nodeID">Node ID to query</param>
        public abstract Dictionary<long, HashSet<int>> LoadNodeLinkedInfo(int nodeID);
        #endregion

        #region Adding and Closing data into the database
        
        /// <summary>
        /// Called when all data has been loaded and the thread can wait until all data is flushed on disk
        /// </summary>
        public void onDone()
        {
            // DataEater exits only once this is set and both queues are empty, so without this
            // call the background task keeps polling until cancelled.
            finished = true;
        }
        /// <summary>
        /// Adds a material to the internal buffer, which is processed in a separate thread.
        /// When blockBuffer is set, waits while the buffer holds twice the auto flush amount.
        /// </summary>
        /// <param name="material">Material to be added</param>
        /// <param name="blockBuffer">wait while the buffer is full</param>
        public void AddMaterial(DatabaseModel3DUtilities.Material3D material, bool blockBuffer = false)
        {
            // Before ExecutePipeline creates the queue, materials are silently dropped.
            if (dataMaterials == null) return;

            if (blockBuffer)
            {
                // With dataAutoFlush at 1,000,000 this blocks at 2,000,000 queued materials,
                // polling once a second until DataEater drains the queue below that count.
                while (dataMaterials.Count >= (dataAutoFlush * 2))
                {
                    Thread.Sleep(1000);
                }
            }

            dataMaterials.Enqueue(material);
            // Nodes and materials share this counter, so a flush is triggered by their combined
            // total reaching dataAutoFlush.
            Interlocked.Increment(ref dataCounter);
        }
        /// <summary>
        /// Adds a node to the internal buffer, which is processed in a separate thread.
        /// When blockBuffer is set, waits while the buffer holds twice the auto flush amount.
        /// </summary>
        /// <param name="node">node to be added</param>
        /// <param name="blockBuffer">wait while the buffer is full</param>
        public void AddNodes(Node3D node, bool blockBuffer = false)
        {
            // Before ExecutePipeline creates the queue, nodes are silently dropped.
            if (dataNodes == null) return;

            if (blockBuffer)
            {
                // Blocks at 2,000,000 queued nodes, polling once a second; cancelling the pipeline
                // replaces the queue with an empty one, which releases any waiting caller.
                while (dataNodes.Count >= (dataAutoFlush * 2))
                {
                    Thread.Sleep(1000);
                }
            }

            dataNodes.Enqueue(node);
            Interlocked.Increment(ref dataCounter);
        }
        #endregion

        #region Pipeline Process
        /// <summary>
        /// Executes the pipeline.
        /// This is where the pipeline finally gets executed and all imported modules get called.
        /// </summary>
        /// <param name="absolutePos">absolute position of the model</param>
        /// <param name="progressRegister">register the actions in the progress panel</param>
        public void ExecutePipeline(EVector3D absolutePos, Action<string,string,float> progressRegister)
        {
            this.progressRegister = progressRegister;
            // Queues are created here rather than in the constructor, so AddNodes and AddMaterial
            // do nothing until the pipeline is executed.
            dataNodes = new ConcurrentQueue<Node3D>();
            dataMaterials = new ConcurrentQueue<DatabaseModel3DUtilities.Material3D>();
            // General info is written synchronously before the background task starts, so it is
            // stored ahead of any buffered node or material.
            UpdateGeneralInfo(absolutePos, modelRevision);
            // The cancellation source is passed in so the loop and its exit path observe the same
            // token that GetCancellationToken hands out.
            pipelineTask = Task.Factory.StartNew( () => DataEater(cancelPipelineToken));
        }
        /// <summary>
        /// This process is responsible for eating all the data from a buffer to make it persistent in the database.
        /// We did it like this, because when we are opening very big 3D Models we need to make sure it fits on memory.
        /// </summary>
        private void DataEater(CancellationTokenSource cancellationToken)
        {
            try
            {
                start = DateTime.Now;
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Checking the queues as well as finished lets items added before onDone still
                    // be flushed on later passes before the loop ends.
                    if (finished && dataNodes.Count == 0 && dataMaterials.Count == 0) break;
                    // Flushes either when the combined count reaches dataAutoFlush or when
                    // flushTimeInSec has passed since the last flush, whichever comes first.
                    if (dataCounter >= dataAutoFlush || (DateTime.Now - start).TotalSeconds >= flushTimeInSec)
                    {
                        Flush();
                        // Resetting dataCounter to 0 here is not atomic with the Interlocked
                        // increments in the Add methods, so the count only approximates the queued
                        // items.
                        start = DateTime.Now; dataCounter = 0;
                    }
                    // This sleep sets the real polling rate: the loop wakes at most about three
                    // times per second regardless of flushTimeInSec.
                    Thread.Sleep(300);
                }
            }
            catch (Exception e)
            {
                // Errors, including those from derived UpdateNodes or UpdateMaterial, are reported
                // only through progressRegister with progress -1; if no register is set they are
                // swallowed.
                if (progressRegister != null)
                    progressRegister(model3dName + "/DataEater crashed", "Data Eater crashed with this error message: " + e.Message, -1);
            }
            finally
            {
                // Any items still queued after a cancel or crash are dropped; the fresh queues
                // keep later Add calls and blocked waits from failing.
                dataNodes = new ConcurrentQueue<Node3D>();
                dataMaterials = new ConcurrentQueue<DatabaseModel3DUtilities.Material3D>();
                finished = true;
                // The database is closed on every exit path, so the pipeline cannot be resumed
                // once DataEater returns.
                CloseDatabase();
            }
        }
        /// <summary>
        /// Allows for a 3D model to flush its internal information, so we dequeue the items and insert them 
        /// in the database
        /// </summary>
        public void Flush()
        {
            // Counts are read once so the chunk sizes below stay fixed even while producers keep
            // enqueueing.
            int countNodes = dataNodes.Count;
            int countMaterials = dataMaterials.Count;

            //All data has been flushed or does not exist
            if (countNodes == 0 && countMaterials == 0)
                return;

            List<Node3D> tmpDataNodes;
            List<DatabaseModel3DUtilities.Material3D> tmpDataMaterials;

            // At most dataAutoFlush items of each kind go into one call, e.g. 2,500,000 queued
            // nodes take three flushes of 1,000,000, 1,000,000 and 500,000.
            if (countNodes < dataAutoFlush)
                tmpDataNodes = dataNodes.DequeueChunk(countNodes);
            else
                tmpDataNodes = dataNodes.DequeueChunk(dataAutoFlush);

            if (countMaterials < dataAutoFlush)
                tmpDataMaterials = dataMaterials.DequeueChunk(countMaterials);
            else
                tmpDataMaterials = dataMaterials.DequeueChunk(dataAutoFlush);

            // Nodes are always written before materials within a single flush.
            StoreInDatabase(tmpDataNodes, tmpDataMaterials);
        }

        private ConcurrentQueue<DatabaseModel3DUtilities.Material3D> dataMaterials;

        private void StoreInDatabase(List<Node3D> tmpDataNodes, List<DatabaseModel3DUtilities.Material3D> tmpDataMaterials)
        {
            DateTime tnodes = DateTime.Now;
            DateTime tmaterials = DateTime.Now;
            // The measured times are kept only in locals and are not reported anywhere.
            int count = tmpDataNodes.Count();
            UpdateNodes(tmpDataNodes);
            var totalnodes = (DateTime.Now - tmaterials).TotalMilliseconds;
            tmaterials = DateTime.Now;
            UpdateMaterial(tmpDataMaterials);
            DateTime single = DateTime.Now;
            var totalMaterials = (single - tmaterials).TotalMilliseconds;
            var timespan = (single - tnodes).TotalMilliseconds;
        }

        #endregion
    }
}
