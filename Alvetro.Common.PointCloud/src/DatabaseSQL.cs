using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud.Helpers;
using Alvetro.Common.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Data.Common;
using System.Data.SQLite;
using Alvetro.Common.SystemExtensions;

namespace Alvetro.Common.PointCloud
{
    /// <summary>
    /// Point-cloud store on System.Data.SQLite; each SQLiteCommand field below is built once per
    /// opened connection and reused by every call that needs it, so it must not be used before
    /// InitializePreparedStatements or after CloseDatabase.
    /// </summary>
    public class DatabaseSQL : DatabasePipeline
    {
        /// <summary>
        /// File extension of the database; PrepareDatabase names the file pcName plus this, and
        /// StructureExists and LoadDatabaseInfo accept only files with it.
        /// </summary>
        public static readonly string databaseExt = ".pcdb";
        private SQLiteConnection database;
        private SQLiteCommand updateDatabasePointcloud;
        private SQLiteCommand updateBlob;
        private SQLiteCommand updateVisibility;
        private SQLiteCommand updateMetadata;
        private SQLiteCommand loadNodeGrid;
        private SQLiteCommand loadPCInfo;
        private SQLiteCommand loadMetadata;
        private SQLiteCommand loadNodeHierarchy;
        private SQLiteCommand loadNodeData;
        private SQLiteCommand updateDatabaseData;
        private SQLiteCommand insertData;
        private SQLiteCommand loadVisibilities;
        private SQLiteCommand loadAllPointsVisibility;
        private SQLiteCommand updateNodeRevision;
        private SQLiteCommand updatePointcloudRevision;
        private SQLiteCommand getAttributeValues;
        private SQLiteCommand getRecord;
        private SQLiteCommand getNrOfRecordsWithinBBox;
        private SQLiteCommand getRecordsWithinBBox;
        private SQLiteCommand getAllRecordsFromSource;
        private SQLiteCommand getCamCoveragePtsWithinBBox;
        private SQLiteCommand getFlags;
        private SQLiteCommand getBlob;
        private SQLiteCommand getNameFromInternalID;
        private SQLiteCommand insertSource;
        private SQLiteCommand loadSources;
        private SQLiteCommand getSourceIdFromName;
        private SQLiteCommand getSourceNameFromId;
        private SQLiteCommand getDatabaseVersion;
        private SQLiteCommand getNodeInfo;
        private SQLiteCommand getDataOfInternaID;
        private SQLiteCommand getInternalIDsFromNodes;
        private SQLiteCommand updateInternalIDsInNodes;
        private SQLiteCommand updateInternalIDsInData;
        private SQLiteCommand insertStartingIndexColumn;
        private SQLiteCommand upgradeNodesRevision;
        private SQLiteCommand getAllDataRows;
        private SQLiteCommand updateStartingIndexColumn;
        private SQLiteCommand updateVersionNumber;
        private SQLiteCommand updateMetaInfo;
        private SQLiteCommand insertMetaInfoColumns;
        /// <summary>
        /// Set only as the last step of InitializePreparedStatements and cleared by CloseDatabase;
        /// DatabaseIsConnected reports it, and CheckCorrectDatabaseInfo skips its checks while it
        /// is false.
        /// </summary>
        private bool databaseInitialized = false;

        private string pointcloudInfoText = "Pointcloud Info";
        /// <summary>
        /// Adds no work of its own: every argument, including the out flag, goes to the base
        /// constructor.
        /// </summary>
        public DatabaseSQL(string databaseDir, string pcName, DatabasePipelineUtil.PointcloudImportOptions pcImportInfo, DatabaseState dbState, out bool everythingOK, Action<string> logError = null, Func<string, string, string, int> userAction = null, string splitBlobsByAttribute = null) : base(databaseDir, pcName, pcImportInfo, dbState, out everythingOK, logError, userAction, splitBlobsByAttribute)
        {
        }

        /// <summary>
        /// Flat copy of one node's row values, filled in parallel inside UpdateDatabase so that the
        /// SQLite upserts which follow can run on one thread against the single updateDatabaseData
        /// command.
        /// </summary>
        private struct NodeHelper
        {
            public string Name { get; set; }
            public int AmountOfPoints { get; set; }
            public double Xmin { get; set; }
            public double Xmax { get; set; }
            public double Ymin { get; set; }
            public double Ymax { get; set; }
            public double Zmin { get; set; }
            public double Zmax { get; set; }
            public int Revision { get; set; }
            /// <summary>
            /// Grid cell ids flattened with BitConverter at four bytes per int; LoadNodeGrid turns
            /// them back with BitConverter.ToInt32 in steps of four, so both sides share the
            /// machine's byte order.
            /// </summary>
            public byte[] Cells { get; set; }
            /// <summary>
            /// UtilMethods.GetUniqueHashCode of Name; the same hash keys Nodes.internalID and the
            /// internalID of the node's Data rows.
            /// </summary>
            public long InternalID { get; set; }
        }

        /// <summary>
        /// Decides, when the target folder already exists, whether to wipe it, reuse it or give up,
        /// and leaves dbState set for what follows; every false return comes with dbState
        /// doNothing.
        /// </summary>
        protected override bool HandleExistingDatabase(string databaseDir, string pcName, Func<string, string, string, int> userAction = null)
        {
            if (Directory.Exists(databaseDir))
            {
                // With no callback to ask through, an existing folder is overwritten without a
                // prompt.
                if (userAction == null)
                {
                    //Overwrite
                    return Overwrite(databaseDir, pcName);
                }
                else
                {
                    // The answer is treated as the zero-based position in the '|'-separated option
                    // list: 0 overwrites, 1 reuses what is there, and any other value, Cancel
                    // included, ends with doNothing.
                    int result = userAction.Invoke("Pointcloud " + pcName + " already exists in the project folder", "Pointcloud warning", "Overwrite|Load Existing|Cancel");
                    //Overwrite
                    if (result == 0)
                    {
                        return Overwrite(databaseDir, pcName);
                    }
                    //Load Existing
                    else if (result == 1)
                    {
                        // Reuse needs a file named after the folder with the .pcdb extension; a
                        // caller asking to append keeps that state, any other state is turned into
                        // viewer, whose connection string lacks the WAL and page settings.
                        bool exists = StructureExists(databaseDir);
                        if (exists && dbState == DatabaseState.append)
                        {
                            return true;
                        }
                        else if (exists)
                        {
                            dbState = DatabaseState.viewer;
                            return true;
                        }
                        else
                        {
                            // The folder exists but lacks that file; answer 0 deletes the whole
                            // folder and its contents so a fresh database is built, anything else
                            // gives up.
                            int result2 = userAction.Invoke("Pointcloud " + pcName + " has wrong structure. Would you like to re-create it?", "Pointcloud warning", "Yes|No");
                            //Overwrite
                            if (result2 == 0)
                            {
                                try
                                {
                                    Directory.Delete(databaseDir, true);
                                }
                                catch (Exception ex)
                                {
                                    logError?.Invoke("Failed to delete directory " + databaseDir + " with message: " + ex.Message + ".\nIf this error persists please close and re-open software.");
                                    dbState = DatabaseState.doNothing;
                                    return false;
                                }

                                dbState = DatabaseState.newDb;
                                return true;
                            }
                            else
                            {
                                dbState = DatabaseState.doNothing;
                                return false;
                            }
                        }
                    }
                    //Unknown result
                    else
                    {
                        dbState = DatabaseState.doNothing;
                        return false;
                    }
                }
            }
            else
            {
                // No folder yet, so nothing needs protecting and a new database will be created.
                dbState = DatabaseState.newDb;
                return true;
            }
        }

        /// <summary>
        /// Compares the settings stored in the open database with those of the incoming import in
        /// pcInfo.pcImportInfo, and refuses with a logged message on a mismatch in CRS text, EPSG,
        /// Z convention, XY scale, Z scale or version.
        /// </summary>
        protected override bool CheckCorrectDatabaseInfo()
        {
            // With no open, initialized connection there is nothing stored to contradict, so the
            // check passes.
            if (database == null || !databaseInitialized) return true;
            
            DatabasePipelineUtil.PointcloudInfo pcInfoDb = LoadPointcloudInfoFromDatabase();
            var revision = pcInfoDb.revision;
            var totalPoints = pcInfoDb.totalPoints;
            var version = pcInfoDb.version;
            
            var crs = pcInfoDb.pcImportInfo.WellKnownText;
            var xyscale = pcInfoDb.pcImportInfo.XYscale;
            var zScale = pcInfoDb.pcImportInfo.Zscale;
            var zConv = pcInfoDb.pcImportInfo.ZconventionScale;
            var epsg = pcInfoDb.pcImportInfo.Epsg;

            var properties = base.pcInfo.pcImportInfo;

            // An empty stored CRS and a stored EPSG of -1 count as unrecorded and skip their
            // checks; the three scale checks compare doubles exactly, so a stored 1 against an
            // incoming 0.3048 aborts.
            if (!string.IsNullOrWhiteSpace(crs) && crs != properties.WellKnownText)
            {
                logError?.Invoke("New records registered in CRS: " + crs + " instead of existing database CRS: " + properties.WellKnownText + ". Execution aborted");
                return false;
            }
            if (epsg != -1 && epsg != properties.Epsg)
            {
                logError?.Invoke($"New records registered in EPSG: {epsg} instead of existing database EPSG: {properties.Epsg}. Execution aborted");
                return false;
            }
            if (zConv != properties.ZconventionScale)
            {
                logError?.Invoke($"New records registered with Z convention in: {zConv} instead of existing database Z convention in: {properties.ZconventionScale}. Execution aborted");
                return false;
            }
            if (xyscale != properties.XYscale)
            {
                logError?.Invoke($"New records registered with xy scale: {xyscale} instead of existing database xy scale: {properties.XYscale}. Execution aborted");
                return false;
            }
            if (zScale != properties.Zscale)
            {
                logError?.Invoke($"New records registered with z scale: {zScale} instead of existing database z scale: {properties.Zscale}. Execution aborted");
                return false;
            }

            // An empty stored version is accepted; otherwise the stored text must equal
            // latestVersion exactly, e.g. a file holding 'v7' is refused while latestVersion
            // differs.
            if (!string.IsNullOrWhiteSpace(version) && version != latestVersion)
            {
                logError?.Invoke("New records going to be pushed in database version: " + latestVersion + " instead of existing database version: " + version + ". Execution aborted");
                return false;
            }
            return true;
        }



        /// <summary>
        /// Removes this cloud's files from the folder so a new database can be written, keeping any
        /// .met file; while a connection object is still held it fails with doNothing, because
        /// CloseDatabase has not yet released the file.
        /// </summary>
        private bool Overwrite(string databaseDir, string pcName)
        {
            //Make sure database is closed
            if(database != null)
            {
                logError?.Invoke("Database is active and so it cannot be deleted at the moment.\nPlease remove pointcloud from project and try again.");
                dbState = DatabaseState.doNothing;
                return false;
            }
            // Only the top level of the folder is scanned; subfolders and their files stay.
            var files = Directory.EnumerateFiles(databaseDir);
            foreach (var file in files)
            {
                try
                {
                    if (Path.GetExtension(file) == ".met") continue;
                    // The test is a substring match on the full path that EnumerateFiles returns,
                    // directory part included, so the -wal and -shm files SQLite keeps next to the
                    // database are removed along with it.
                    if (file.Contains(pcName)) File.Delete(file);
                }
                catch(Exception ex)
                {
                    // The first failing delete stops the loop; files already deleted stay deleted
                    // and the state becomes doNothing.
                    logError?.Invoke("Failed to delete database " + pcName + " inside folder " + databaseDir + " with this message: " + ex.Message + ".\nIf this error persists please close and reopen software.");
                    dbState = DatabaseState.doNothing;
                    return false;
                }
            }

            dbState = DatabaseState.newDb;
            return true;
        }
         
        /// <summary>
        /// True when the folder holds a file whose name without extension equals the folder's own
        /// name and whose extension is .pcdb; e.g. folder 'scanA' needs 'scanA.pcdb'. The folder
        /// must exist, as Directory.GetFiles throws otherwise.
        /// </summary>
        public override bool StructureExists(string databaseDir)
        {
            var directoryName = Path.GetFileName(databaseDir);
            var files = Directory.GetFiles(databaseDir);
            bool foundDatabase = false;
            foreach (var file in files)
            {
                var fileName = Path.GetFileNameWithoutExtension(file);
                var ext = Path.GetExtension(file);
                if (directoryName == fileName && databaseExt == ext)
                {
                    foundDatabase = true;
                }
            }
            if (foundDatabase) return true;
            return false;
        }




        /// <summary>
        /// Creates the folder if needed, opens or creates pcName.pcdb with the connection string
        /// for the current dbState, builds the reusable commands and, for a new file only, the
        /// tables.
        /// </summary>
        protected override bool PrepareDatabase()
        {
            Directory.CreateDirectory(databaseDir);
            var db_file_name = pcName + databaseExt;
            var fullPathDB = Path.Combine(databaseDir, db_file_name);
            string connString = GetSQLconnectionWAL(fullPathDB, dbState);
            // A null string means dbState is none of newDb, append or viewer, doNothing for
            // example, so nothing is opened.
            if (connString == null)
            {
                DatabasePipelineUtil.LogErrorMessage(logError, $"Failed to prepare database because there was an uknown database state: {dbState}");
                return false;
            }

            // An existing connection is kept as it is, without rebuilding commands; the state
            // check above still runs first, so an unknown state fails even with an open
            // connection.
            if (database != null) return true;
            database = new SQLiteConnection(connString);
            

            // An open or command-building failure is logged and returns false, leaving the
            // unopened connection object in the field.
            try
            {
                database.Open();
                InitializePreparedStatements();
            }
            catch (Exception ex)
            {
                DatabasePipelineUtil.LogErrorMessage(logError, "Failed to prepare database because it could not open " + fullPathDB + " with this message: " + ex.Message);
                return false;
            }
            // CreateTables can come after InitializePreparedStatements because that method only
            // constructs command objects; nothing executes against the tables until later calls.
            if(dbState == DatabaseState.newDb)
            {
                CreateTables();
            }
            return true;
        }

        private void InitializePreparedStatements()
        {
            // Node upsert keyed on name: ON CONFLICT(name) needs the unique_name index that
            // CreateTables makes, and on conflict every column except internalID is replaced.
            updateDatabaseData = new SQLiteCommand(string.Format("INSERT INTO Nodes (name, points, xmin, ymin, zmin, xmax, ymax, zmax, revision, usedCells, internalID) VALUES (@name, @points, @xmin, @ymin, @zmin, @xmax, @ymax, @zmax, @revision, @usedCells, @internalID) ON CONFLICT(name) DO UPDATE SET points=excluded.points, xmin=excluded.xmin, ymin=excluded.ymin, zmin=excluded.zmin, xmax=excluded.xmax, ymax=excluded.ymax, zmax=excluded.zmax, revision=excluded.revision, usedCells=excluded.usedCells"), database);
            // On conflict only revision and totalPoints change, so EPSG, CRS, scales and version
            // keep the values of the first insert; UpdateDatabaseVersionNumber and
            // UpgradeImportOptions are the ones that rewrite those later.
            updateDatabasePointcloud = new SQLiteCommand(string.Format("INSERT INTO Pointcloud (name, revision, totalPoints, epsg, crs, zConventionToDepth, xyScaleToMeters, zScaleToMeters, version) VALUES (@name, @revision, @totalPoints, @epsg, @crs, @zConventionToDepth, @xyScaleToMeters, @zScaleToMeters, @version) ON CONFLICT(name) DO UPDATE SET revision=excluded.revision, totalPoints=excluded.totalPoints"), database);
            // An attribute row is created once per name; later calls only replace its stored min
            // and max.
            updateMetadata = new SQLiteCommand(string.Format("INSERT INTO Attributes (name, type, size, min, max, description) VALUES (@name, @type, @size, @min, @max, @description)  ON CONFLICT(name) DO UPDATE SET min=excluded.min, max=excluded.max"), database);
            insertData = new SQLiteCommand(string.Format("INSERT INTO Data (internalID, data, visibility, startingIndex, sourceID, amount, xmin, ymin, zmin, xmax, ymax, zmax) VALUES (@internalID, @data, @visibility, @startingIndex, @sourceID, @amount, @xmin, @ymin, @zmin, @xmax, @ymax, @zmax)"), database);
            insertSource = new SQLiteCommand(string.Format("INSERT INTO Sources (source) VALUES (@source)"), database);
            

            getAttributeValues = new SQLiteCommand("SELECT data, visibility, amount data from Data", database);
            // Selects every Data row whose stored extent contains the point; GetRecord then
            // searches each such row point by point.
            getRecord = new SQLiteCommand("SELECT rowid, internalID, data, visibility, startingIndex, amount, sourceID from Data where xmin <= @x and xmax >= @x and ymin <= @y and ymax >= @y and zmin <= @z and zmax >= @z", database);
            // Overlap test used by the box queries: a row's box meets the query box when its min
            // is at most the query max and its max at least the query min on all three axes; e.g.
            // row x 0..10 meets query x 8..20 but not 11..20.
            getNrOfRecordsWithinBBox = new SQLiteCommand("SELECT COUNT(*) FROM Data WHERE  xmin <= @xmax AND xmax >= @xmin AND ymin <= @ymax AND ymax >= @ymin AND zmin <= @zmax AND zmax >= @zmin", database);
            getRecordsWithinBBox = new SQLiteCommand("SELECT rowid, internalID, data, visibility, startingIndex, amount, sourceID from Data WHERE  xmin <= @xmax AND xmax >= @xmin AND ymin <= @ymax AND ymax >= @ymin AND zmin <= @zmax AND zmax >= @zmin", database);
            getAllRecordsFromSource = new SQLiteCommand("SELECT rowid, internalID, data, visibility, startingIndex, amount data from Data WHERE sourceID=@sourceID", database);
            getCamCoveragePtsWithinBBox = new SQLiteCommand("SELECT internalID, data, visibility, startingIndex, amount from Data WHERE  xmin <= @xmax AND xmax >= @xmin AND ymin <= @ymax AND ymax >= @ymin AND zmin <= @zmax AND zmax >= @zmin", database);

            // Lookups by rowID use SQLite's implicit rowid of Data, the value carried as blobID by
            // DatabaseRecord.
            getFlags = new SQLiteCommand("SELECT internalID, visibility, amount FROM Data where rowID=@rowID", database);
            getBlob = new SQLiteCommand("SELECT internalID, data, visibility, startingIndex, amount, sourceID FROM Data where rowID=@rowID", database);
            getNameFromInternalID = new SQLiteCommand("SELECT name FROM Nodes where internalID=@internalID", database);

            getDatabaseVersion = new SQLiteCommand("SELECT version from Pointcloud WHERE name=@name", database);

            getSourceIdFromName = new SQLiteCommand("SELECT ROWID FROM Sources Where source=@sourceName", database);
            getSourceNameFromId = new SQLiteCommand("SELECT source FROM Sources WHERE ROWID=@sourceID", database);

            getInternalIDsFromNodes = new SQLiteCommand("SELECT name, internalID From Nodes", database);

            getNodeInfo = new SQLiteCommand("SELECT rowid, amount FROM Data WHERE internalID=@internalID", database);
            getAllDataRows = new SQLiteCommand("SELECT rowid, internalID FROM Data", database);
            getDataOfInternaID = new SQLiteCommand("SELECT rowID, data, amount FROM Data WHERE internalID=@internalID", database);

            loadSources = new SQLiteCommand("SELECT source FROM Sources", database);
            loadNodeGrid = new SQLiteCommand("SELECT usedCells from Nodes WHERE internalID=@internalID", database);
            loadMetadata = new SQLiteCommand("SELECT name, type, size, min, max, description FROM Attributes", database);
            // Returns only nodes stamped with a revision above the caller's, which lets a reader
            // fetch just the nodes changed since its last load; passing 0 returns every node whose
            // revision is above 0.
            loadNodeHierarchy = new SQLiteCommand("SELECT name, points, xmin, ymin, zmin, xmax, ymax, zmax, revision, internalID FROM Nodes WHERE revision>@revision", database);
            loadPCInfo = new SQLiteCommand("SELECT revision, totalPoints, epsg, crs, zConventionToDepth, xyScaleToMeters, zScaleToMeters, version from Pointcloud WHERE name=@name", database);
            loadNodeData = new SQLiteCommand("SELECT rowid, data, visibility, startingIndex, amount, sourceID from Data WHERE internalID=@internalID", database);
            loadVisibilities = new SQLiteCommand("SELECT rowid, visibility, amount from Data WHERE internalID=@internalID", database);
            loadAllPointsVisibility = new SQLiteCommand("SELECT visibility, amount FROM Data", database);

            updateBlob = new SQLiteCommand("UPDATE Data SET data=@data, visibility=@visibility WHERE rowID=@rowID", database);
            updateVisibility = new SQLiteCommand("UPDATE Data SET visibility=@visibility WHERE rowid=@rowid", database);
            updateNodeRevision = new SQLiteCommand("UPDATE Nodes SET revision=@revision WHERE internalID=@internalID", database);
            updateMetaInfo = new SQLiteCommand("UPDATE Pointcloud SET zConventionToDepth=@zConventionToDepth, xyScaleToMeters=@xyScaleToMeters, zScaleToMeters=@zScaleToMeters", database);

            updatePointcloudRevision = new SQLiteCommand("UPDATE Pointcloud SET revision=@revision WHERE name=@name", database);
            updateInternalIDsInNodes = new SQLiteCommand("UPDATE Nodes SET internalID=@newID WHERE internalID=@internalID", database);
            updateInternalIDsInData = new SQLiteCommand("UPDATE Data SET internalID=@newID WHERE internalID=@internalID", database);
            updateStartingIndexColumn = new SQLiteCommand("UPDATE Data SET startingIndex=@startingIndex WHERE rowID=@rowID", database);
            updateVersionNumber = new SQLiteCommand("UPDATE Pointcloud SET version=@version", database);

            upgradeNodesRevision = new SQLiteCommand("UPDATE Nodes SET revision=@revision", database);

            // Used only by the migrations in UpgradeDatabase; the second command holds three ALTER
            // TABLE statements in one command text.
            insertStartingIndexColumn = new SQLiteCommand("ALTER TABLE Data ADD COLUMN startingIndex int", database);
            insertMetaInfoColumns = new SQLiteCommand("ALTER TABLE Pointcloud ADD COLUMN zConventionToDepth real;ALTER TABLE Pointcloud ADD COLUMN xyScaleToMeters real;ALTER TABLE Pointcloud ADD COLUMN zScaleToMeters real;", database);

            // These commands always address the single Pointcloud row, so their @name is bound
            // once here rather than on each call.
            updatePointcloudRevision.Parameters.AddWithValue("@name", pointcloudInfoText);

            loadPCInfo.Parameters.AddWithValue("@name", pointcloudInfoText);
            getDatabaseVersion.Parameters.AddWithValue("@name", pointcloudInfoText);
            databaseInitialized = true;
        }


        /// <summary>
        /// Builds the connection string for a state: newDb adds New=True to create the file, append
        /// opens an existing file with the same WAL, page and memory settings, viewer sets only
        /// Synchronous=OFF, and every other state returns null.
        /// </summary>
        public static string GetSQLconnectionWAL(string fullPathDB, DatabaseState dbState)
        {
            string returnVal = null;
            if (dbState == DatabaseState.newDb)
            {
                returnVal = @"Data Source=" + fullPathDB + "; New=True; Compress=True; Synchronous=OFF; Journal Mode=WAL; page_size=32768; temp_store=memory; mmap_size=30000000000";
            }
            else if (dbState == DatabaseState.append)
            {
                returnVal = @"Data Source=" + fullPathDB + "; Compress=True; Synchronous=OFF; Journal Mode=WAL; page_size=32768; temp_store=memory; mmap_size=30000000000";
            }
            else if (dbState == DatabaseState.viewer)
            {
                returnVal = @"Data Source=" + fullPathDB + "; Synchronous=OFF;";
            }

            return returnVal;
        }

        /// <summary>
        /// Reports whether the prepared commands were built on this connection, not whether the
        /// connection itself is currently open.
        /// </summary>
        public override bool DatabaseIsConnected()
        {
            return databaseInitialized;
        }
        /// <summary>
        /// Checkpoints, disposes commands and closes the connection, then drops the reference so
        /// Overwrite and PrepareDatabase see no connection; if closing throws, the error is logged,
        /// the field is kept and false is returned.
        /// </summary>
        public override bool CloseDatabase()
        {
            //Close and dispose database
            try
            {
                if (database != null) ForceDatabaseDisposal(database, DisposeDatabaseCommands);
            }
            catch (Exception e)
            {
                DatabasePipelineUtil.LogErrorMessage(logError, "Failed to close database: " + databaseDir + " for this reason: " + e.Message);
                return false;
            }
            ReleaseDatabase(ref database);
            databaseInitialized = false;
            return true;
        }

        /// <summary>
        /// Clears the caller's reference, which is why it takes the connection by ref, and then
        /// forces a garbage collection.
        /// </summary>
        public static void ReleaseDatabase(ref SQLiteConnection database)
        {
            database = null;
            GC.Collect();
        }

        /// <summary>
        /// Closing order: a full WAL checkpoint first copies the write-ahead log into the main
        /// file, then the caller's commands are disposed, and only after that is the connection
        /// closed.
        /// </summary>
        public static void ForceDatabaseDisposal(SQLiteConnection database, Action commandsDisposal)
        {
            //Try to free memory for writes manually
            SQLiteCommand checkpoint_cmd = new SQLiteCommand("PRAGMA wal_checkpoint(FULL)", database);
            checkpoint_cmd.ExecuteNonQuery();
            checkpoint_cmd.Dispose();

            commandsDisposal.Invoke();
            //Close and dispose database
            database.Close();
        }

        /// <summary>
        /// Disposes each command field that was built; null fields are skipped, so this also runs
        /// when InitializePreparedStatements never did.
        /// </summary>
        private void DisposeDatabaseCommands()
        {
            this.loadAllPointsVisibility?.Dispose();
            this.updateDatabaseData?.Dispose();
            this.insertData?.Dispose();
            this.updateDatabasePointcloud?.Dispose();
            this.updateMetadata?.Dispose();
            this.getAttributeValues?.Dispose();
            this.getRecord?.Dispose();
            this.getRecordsWithinBBox?.Dispose();
            this.getAllRecordsFromSource?.Dispose();
            this.getNrOfRecordsWithinBBox?.Dispose();
            this.getCamCoveragePtsWithinBBox?.Dispose();
            this.getFlags?.Dispose();
            this.getBlob?.Dispose();
            this.getDatabaseVersion?.Dispose();
            this.getNameFromInternalID?.Dispose();
            this.loadSources?.Dispose();
            this.getSourceIdFromName?.Dispose();
            this.getSourceNameFromId?.Dispose();
            this.loadNodeGrid?.Dispose();
            this.loadMetadata?.Dispose();
            this.loadNodeHierarchy?.Dispose();
            this.loadPCInfo?.Dispose();
            this.updateBlob?.Dispose();
            this.updateVisibility?.Dispose();
            this.loadNodeData?.Dispose();
            this.loadVisibilities?.Dispose();
            this.updateNodeRevision?.Dispose();
            this.updatePointcloudRevision?.Dispose();
            this.insertSource?.Dispose();
            this.getInternalIDsFromNodes?.Dispose();
            this.updateInternalIDsInData?.Dispose();
            this.updateInternalIDsInNodes?.Dispose();
            this.insertStartingIndexColumn?.Dispose();
            this.getNodeInfo?.Dispose();
            this.getAllDataRows?.Dispose();
            this.updateStartingIndexColumn?.Dispose();
            this.updateVersionNumber?.Dispose();
            this.getDataOfInternaID?.Dispose();
            this.upgradeNodesRevision?.Dispose();
            this.updateMetadata?.Dispose();
            this.insertMetaInfoColumns?.Dispose();
        }

        /// <summary>
        /// Finished means there is no pipeline task or it reached a terminal status: canceled,
        /// faulted or run to completion.
        /// </summary>
        public override bool DatabaseFinished()
        {
            if (pipelineTask == null) return true;

            var status = pipelineTask.Status;
            if (status == TaskStatus.Canceled || status == TaskStatus.RanToCompletion || status == TaskStatus.Faulted)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// With no pipeline task there is nothing to wait for; DatabaseFinished counts that as finished too.
        /// </summary>
        public override void WaitToFinish()
        {
            pipelineTask?.Wait();
        }

        /// <summary>
        /// Creates the schema of a new file: Nodes keyed by internalID with a unique name, Data
        /// with one row per point blob and no declared key so that its implicit rowid serves as
        /// blob id, and the Pointcloud, Attributes and Sources tables.
        /// </summary>
        private void CreateTables()
        {
            DbCommand create_table = database.CreateCommand();

            create_table.CommandText = "CREATE TABLE Nodes (name text, points int, xmin real, ymin real, zmin real, xmax real, ymax real, zmax real, revision int, usedCells blob, internalID int PRIMARY KEY)";
            create_table.ExecuteNonQuery();

            // Required by the ON CONFLICT(name) clause of the node upsert in updateDatabaseData.
            create_table.CommandText = "CREATE UNIQUE INDEX unique_name ON Nodes (name)";
            create_table.ExecuteNonQuery();

            create_table.CommandText = "CREATE TABLE Data (internalID int, data blob, visibility blob, startingIndex int, sourceID int, amount int, xmin real, ymin real, zmin real, xmax real, ymax real, zmax real)";
            create_table.ExecuteNonQuery();

            // These indexes serve the internalID lookups of node data, the revision filter and
            // column list of loadNodeHierarchy, and the box-overlap queries on Data;
            // UpgradeNodesRevisionStrategy adds the two Nodes ones to older files.
            create_table.CommandText = "CREATE INDEX nameID ON Data (internalID)";
            create_table.ExecuteNonQuery();

            create_table.CommandText = "CREATE INDEX RevisionIndexNodes ON Nodes (revision)";
            create_table.ExecuteNonQuery();

            create_table.CommandText = "CREATE INDEX LoadNodeHierarchy ON Nodes (name, points, xmin, ymin, zmin, xmax, ymax, zmax, revision, internalID)";
            create_table.ExecuteNonQuery();

            create_table.CommandText = "CREATE INDEX pointsdata_xminxmaxyminymaxzminzmax ON Data (xmin, xmax, ymin, ymax, zmin, zmax)";
            create_table.ExecuteNonQuery();

            create_table.CommandText = "CREATE TABLE Pointcloud (name TEXT PRIMARY KEY, revision int, totalPoints int, epsg int, crs text, zConventionToDepth real, xyScaleToMeters real, zScaleToMeters real, version text)";
            create_table.ExecuteNonQuery();

            create_table.CommandText = "CREATE TABLE Attributes (name TEXT PRIMARY KEY, type text, size int, min real, max real, description text)";
            create_table.ExecuteNonQuery();

            // Sources has no declared key either; its rowid is the source id kept in
            // Data.sourceID.
            create_table.CommandText = "CREATE TABLE Sources (source text)";
            create_table.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the node name for an internalID: null when no node has it, when more than one
        /// does (after logging), or when the query fails.
        /// </summary>
        public override string GetNodeNameFromInternalID(long internalID)
        {
            string name = null;
            try
            {
                lock(getNameFromInternalID)
                {
                    getNameFromInternalID.Parameters.AddWithValue("@internalID", internalID);
                    using (var reader = getNameFromInternalID.ExecuteReader())
                    {
                        int nrOfRows = 0;
                        while (reader.Read())
                        {
                            nrOfRows++;
                            name = reader.GetString(0);
                        }
                        if (nrOfRows > 1)
                        {
                            logError?.Invoke(string.Format("Internal ID: {0} found in more than 1 node names which is illegal", internalID));
                            // Thrown only to reach the catch below, which turns the duplicate case
                            // into a null result.
                            throw new Exception();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return name;
        }


        /// <summary>
        /// Maps each Data rowid of the named node to its visibility bytes and point count; the node
        /// is found through the hash of its name, the key UpdateDatabase stores for its rows.
        /// </summary>
        public override Dictionary<int, DatabasePipelineUtil.VisibilityFlagHelper> GetVisibilities(string name)
        {
            var dict = new Dictionary<int, DatabasePipelineUtil.VisibilityFlagHelper>();
            try
            {
                lock(loadVisibilities)
                {
                    var internalID = UtilMethods.GetUniqueHashCode(name);
                    loadVisibilities.Parameters.AddWithValue("@internalID", internalID);
                    using (var reader = loadVisibilities.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int rowid = reader.GetInt32(0);
                            // The row's point count sizes the visibility read at one byte per
                            // point, e.g. 500 points read 500 bytes.
                            int amount = reader.GetInt32(2);
                            //Only read once for each batch of data: gives a performance boost anyways!
                            var flags = GetBytes(reader, 1, amount, 1);
                            dict.Add(rowid, new DatabasePipelineUtil.VisibilityFlagHelper(flags, amount));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the rows read so far are returned, possibly none, and the error is
                // only logged.
                logError?.Invoke("Failed to load nodes data from database because it could not read the Nodes table with this message: " + ex.Message);
            }
            return dict;
        }        

        //This function requires lock access! 
        //So come to this function only in single threaded environment
        public override void UpdateVisibilities(int rowid, byte[] visibilities, string nodeName)
        {
            // Writes the new flags, bumps the shared revision and stamps it on the Pointcloud row
            // and on the node, all in one transaction, so a reader comparing revisions sees the
            // change together with the flags.
            using (SQLiteTransaction transaction = database.BeginTransaction())
            {
                updateVisibility.Parameters.AddWithValue("@rowid", rowid);
                updateVisibility.Parameters.AddWithValue("@visibility", visibilities);
                updateVisibility.ExecuteNonQuery();
                //update our points revision/strategy
                Interlocked.Increment(ref pcInfo.revision);
                updatePointcloudRevision.Parameters.AddWithValue("revision", pcInfo.revision);
                updatePointcloudRevision.ExecuteNonQuery();
                //update our node revision
                var internalID = UtilMethods.GetUniqueHashCode(nodeName);
                updateNodeRevision.Parameters.AddWithValue("revision", pcInfo.revision);
                updateNodeRevision.Parameters.AddWithValue("internalID", internalID);
                updateNodeRevision.ExecuteNonQuery();

                //Commit
                transaction.Commit();
            }
        }



        /// <summary>
        /// Persists one distribution step in a single transaction: upserts every touched node,
        /// appends each non-empty split blob as a new Data row, and finally upserts the Pointcloud
        /// row with the current revision, point total, import settings and latestVersion.
        /// </summary>
        protected override void UpdateDatabase(DatabasePipelineUtil.DistributionHelper distributionHelper)
        {
            var allNodes = distributionHelper.nodesToUpdate.Values;
            using (var transaction = database.BeginTransaction())
            {
                //------------- 1.Create NodeHelpers in parallel -----------
                var nodeHelpers = new List<NodeHelper>(allNodes.Count);
                // Only building the helpers runs in parallel; the shared list is locked on each
                // add, so its order is not fixed, and all SQLite writes follow on this thread.
                Parallel.ForEach(allNodes, (node) =>
                {
                    string name = node.name;
                    var bbox = node.tightBBox;

                    // Each grid cell int becomes four bytes, e.g. 3 used cells give a 12-byte
                    // usedCells blob.
                    byte[] cells = node.gridCells.SelectMany(cell => { return BitConverter.GetBytes(cell); }).ToArray();
                    long id = UtilMethods.GetUniqueHashCode(name);

                    var nodeHelper = new NodeHelper
                    {
                        Name = name,
                        AmountOfPoints = node.amountOfPoints,
                        Xmin = bbox.xmin,
                        Xmax = bbox.xmax,
                        Ymin = bbox.ymin,
                        Ymax = bbox.ymax,
                        Zmin = bbox.zmin,
                        Zmax = bbox.zmax,
                        Revision = node.revision,
                        Cells = cells,
                        InternalID = id
                    };

                    lock(nodeHelpers) { nodeHelpers.Add(nodeHelper); }
                    //Free memory
                    node.gridCells = null;
                });
                //-------- 1.End parallel creation of nodeHelpers ---------

                foreach (var nodeHelper in nodeHelpers)
                {
                    updateDatabaseData.Parameters.AddWithValue("@name", nodeHelper.Name);
                    updateDatabaseData.Parameters.AddWithValue("@points", nodeHelper.AmountOfPoints);
                    updateDatabaseData.Parameters.AddWithValue("@xmin", nodeHelper.Xmin);
                    updateDatabaseData.Parameters.AddWithValue("@ymin", nodeHelper.Ymin);
                    updateDatabaseData.Parameters.AddWithValue("@zmin", nodeHelper.Zmin);
                    updateDatabaseData.Parameters.AddWithValue("@xmax", nodeHelper.Xmax);
                    updateDatabaseData.Parameters.AddWithValue("@ymax", nodeHelper.Ymax);
                    updateDatabaseData.Parameters.AddWithValue("@zmax", nodeHelper.Zmax);

                    // Every node row gets the current point-cloud revision rather than the
                    // helper's own, which is the value loadNodeHierarchy's revision filter
                    // compares against.
                    updateDatabaseData.Parameters.AddWithValue("@revision", pcInfo.revision);
                    updateDatabaseData.Parameters.AddWithValue("@usedCells", nodeHelper.Cells);
                    updateDatabaseData.Parameters.AddWithValue("@internalID", nodeHelper.InternalID);
                    updateDatabaseData.ExecuteNonQuery();
                }

                //---------- Insert Blobs ----------
                foreach (var node in distributionHelper.splittedNodes)
                {
                    int amount = node.AmountOfPoints;
                    // Empty blobs are never written, so every Data row holds at least one point.
                    if (amount == 0) continue;
                    //Don't remove these news as they are needed to break the reference tree!
                    //Try to remove others from memory
                    byte[] data = new byte[amount * attributesInfo.Bytes];
                    byte[] visibilityFlags = new byte[amount];
                    Buffer.BlockCopy(node.Data, 0, data, 0, data.Length);
                    Buffer.BlockCopy(node.Visibilities, 0, visibilityFlags, 0, visibilityFlags.Length);
                    //Grab bounding box before updating
                    var bbox = node.Bbox;
                    // Each blob is a new Data row; rows already stored for the same node stay, so
                    // a node's points are the union of all its rows.
                    insertData.Parameters.AddWithValue("@internalID", node.InternalID);
                    insertData.Parameters.AddWithValue("@data", data);
                    insertData.Parameters.AddWithValue("@visibility", visibilityFlags);
                    insertData.Parameters.AddWithValue("@startingIndex", node.startingIndex);
                    insertData.Parameters.AddWithValue("@sourceID", node.SourceID);
                    insertData.Parameters.AddWithValue("@amount", amount);
                    insertData.Parameters.AddWithValue("@xmin", bbox.xmin);
                    insertData.Parameters.AddWithValue("@ymin", bbox.ymin);
                    insertData.Parameters.AddWithValue("@zmin", bbox.zmin);
                    insertData.Parameters.AddWithValue("@xmax", bbox.xmax);
                    insertData.Parameters.AddWithValue("@ymax", bbox.ymax);
                    insertData.Parameters.AddWithValue("@zmax", bbox.zmax);

                    insertData.ExecuteNonQuery();
                }

                // The Pointcloud row is written after all node and blob rows, inside the same
                // transaction, so it commits together with them.
                var pc = pcInfo.pcImportInfo;
                updateDatabasePointcloud.Parameters.AddWithValue("@name", pointcloudInfoText);
                updateDatabasePointcloud.Parameters.AddWithValue("@revision", pcInfo.revision);
                updateDatabasePointcloud.Parameters.AddWithValue("@totalPoints", pcInfo.totalPoints);
                updateDatabasePointcloud.Parameters.AddWithValue("@epsg", pc.Epsg);
                updateDatabasePointcloud.Parameters.AddWithValue("@crs", pc.WellKnownText);
                updateDatabasePointcloud.Parameters.AddWithValue("@zConventionToDepth", pc.ZconventionScale);
                updateDatabasePointcloud.Parameters.AddWithValue("@xyScaleToMeters", pc.XYscale);
                updateDatabasePointcloud.Parameters.AddWithValue("@zScaleToMeters", pc.Zscale);
                updateDatabasePointcloud.Parameters.AddWithValue("@version", latestVersion);
                updateDatabasePointcloud.ExecuteNonQuery();

                //Commit
                transaction.Commit();
            }
        }
        /// <summary>
        /// Upserts each attribute's name, type, size, range and description in one transaction;
        /// rows that already exist only take the new min and max.
        /// </summary>
        protected override void UpdateMetadata(List<EAttribute> attributes)
        {
            using (var transaction = database.BeginTransaction())
            {
                foreach (var att in attributes)
                {
                    updateMetadata.Parameters.AddWithValue("@name", att.name);
                    updateMetadata.Parameters.AddWithValue("@type", EAttribute.GetAttributeTypename(att.type));
                    updateMetadata.Parameters.AddWithValue("@size", att.size);
                    updateMetadata.Parameters.AddWithValue("@min", att.min);
                    updateMetadata.Parameters.AddWithValue("@max", att.max);
                    updateMetadata.Parameters.AddWithValue("@description", att.description);
                    updateMetadata.ExecuteNonQuery();
                }
                //Commit
                transaction.Commit();
            }
        }


        /// <summary>
        /// Rebuilds the node's set of used grid cells from its usedCells blob, reading
        /// amountOfPoints four-byte ints; with no Nodes row the node gets an empty set.
        /// </summary>
        protected override void LoadNodeGrid(OctreeNodeBasic node)
        {
            var internalID = UtilMethods.GetUniqueHashCode(node.name);
            loadNodeGrid.Parameters.AddWithValue("@internalID", internalID);

            using (var reader = loadNodeGrid.ExecuteReader())
            {
                int definedMaximumPoints = node.amountOfPoints;
                HashSet<int> gridCells = new HashSet<int>(definedMaximumPoints);

                if (reader.Read())
                {
                    // The read size comes from the node's point count, e.g. 250 points read 1000
                    // bytes, which become 250 cell ids.
                    byte[] cells = GetBytes(reader, 0, definedMaximumPoints, 4);

                    //Convert blob into array and get the usedcells for that node
                    for (int i = 0; i < cells.Length; i += 4)
                    {
                        gridCells.Add(BitConverter.ToInt32(cells, i));
                    }
                }
                node.gridCells = gridCells;
            }
        }

        //Adapted from this solution: 
        // https://stackoverflow.com/questions/5318692/sqlitedatareader-getbytes-for-storing-serialized-objects
        private byte[] GetBytes(SQLiteDataReader reader, int columnIdx, int points, int sizePerPoint)
        {
            // Reads the column from byte 0 into a buffer of points times sizePerPoint bytes; the
            // caller's counts decide the buffer size, not the stored blob length.
            byte[] buffer = new byte[points * sizePerPoint];
            reader.GetBytes(columnIdx, 0, buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// Turns the stored version text into a number from its second character, e.g. 'v8' gives
        /// 8, matching the 'v' plus number that UpgradeDatabase writes; no row or a failed read
        /// gives -1.
        /// </summary>
        public override int LoadDatabaseVersion()
        {
            try
            {
                using(var reader = getDatabaseVersion.ExecuteReader())
                {
                    if(reader.Read())
                    {
                        var version = reader.GetString(0);
                        //Just take character one, this is actually easier to handle than full string!
                        return (int)char.GetNumericValue(version[1]);
                    }
                }
            }
            catch(Exception ex)
            {
                logError?.Invoke("Failed to load database version because it could not read the Pointcloud table with this message: " + ex.Message);
                return -1;
            }
            return -1;
        }
        /// <summary>
        /// Reads the single Pointcloud row into a PointcloudInfo; with no row, or on a read error
        /// that is logged, a default PointcloudInfo is returned.
        /// </summary>
        public override DatabasePipelineUtil.PointcloudInfo LoadPointcloudInfoFromDatabase()
        {
            try
            {
                using (var reader = loadPCInfo.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        int revision = reader.GetInt32(0);
                        long totalPoints = reader.GetInt64(1);
                        int epsg = reader.GetInt32(2);
                        string crs = reader.GetString(3);

                        double zConventionToDepth = reader.GetDouble(4);
                        double xyScaleToMeters = reader.GetDouble(5);
                        double zScaleToMeters = reader.GetDouble(6);
                        string version = reader.GetString(7);

                        return new DatabasePipelineUtil.PointcloudInfo(revision, totalPoints, epsg, crs, zConventionToDepth, xyScaleToMeters, zScaleToMeters, version);
                    }
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to load pointcloud revision from database because it could not read the Pointcloud table with this message: " + ex.Message);
            }
            return new DatabasePipelineUtil.PointcloudInfo();
        }

        /// <summary>
        /// Concatenates all Data rows of one node into dataHelper, filling data and visibility
        /// buffers sized for amountOfPoints, and records each row's point count and source id under
        /// its rowid.
        /// </summary>
        public override bool LoadDataFromDatabase(int amountOfPoints, int recordSize, long internalID, DatabasePipelineUtil.DataHelper dataHelper)
        {
            dataHelper.data = new byte[amountOfPoints * recordSize];
            dataHelper.visibilities = new byte[amountOfPoints];
            dataHelper.rowInfo = new Dictionary<int, DatabasePipelineUtil.RowInfo>();
            int byteDataIdx = 0;
            int byteVisibilityIdx = 0;
            int rowCount = 0;
            try
            {
                lock (loadNodeData)
                {
                    //Fill buffer for node
                    loadNodeData.Parameters.AddWithValue("@internalID", internalID);
                    using (var reader = loadNodeData.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            //Get rowID
                            int rowid = reader.GetInt32(0);
                            int startingIndex = reader.GetInt32(3);
                            int amount = reader.GetInt32(4);
                            int sourceID = reader.GetInt32(5);
                            // Overwritten on each row, so the helper ends with the starting index
                            // of the last row read.
                            dataHelper.startingIndex = startingIndex;
                            dataHelper.rowInfo[rowid] = new DatabasePipelineUtil.RowInfo(amount, sourceID);
                            rowCount += amount;
                            // Checked before copying so the buffers never overflow; e.g.
                            // amountOfPoints 100 with rows of 60 and 50 copies the first row, then
                            // returns false at 110 with a partly filled helper.
                            if (rowCount > amountOfPoints) return false;

                            //Make modifications in bulk manner, performance speed-up!
                            //SQLite "BLOB I/O INTERFACE"
                            byte[] data = GetBytes(reader, 1, amount, recordSize);
                            byte[] visibilityFlags = GetBytes(reader, 2, amount, 1);

                            int dataLength = data.Length;
                            int visibilityLength = visibilityFlags.Length;
                            // Rows are packed back to back in reader order; the byte offsets
                            // advance by each row's length, e.g. 60 points of 40 bytes move the
                            // data offset to 2400 and the visibility offset to 60.
                            Buffer.BlockCopy(data, 0, dataHelper.data, byteDataIdx, dataLength);
                            Buffer.BlockCopy(visibilityFlags, 0, dataHelper.visibilities, byteVisibilityIdx, visibilityLength);

                            byteDataIdx += dataLength;
                            byteVisibilityIdx += visibilityLength;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to load nodes data from database because it could not read the Nodes table with this message: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads attribute ranges: with no attributes known yet it builds the whole list from the
        /// Attributes table, otherwise it copies min and max onto the existing list by position,
        /// which assumes the table rows come in the same order as that list.
        /// </summary>
        public override bool LoadMetadataInfo()
        {
            bool success = true;
            try
            {
                var attributesList = attributesInfo?.Attributes_Incl_XYZ;
                bool createAttributes = false;
                if (attributesList == null)
                {
                    attributesList = new List<EAttribute>();
                    createAttributes = true;
                }
                using (var reader = loadMetadata.ExecuteReader())
                {
                    int cnt = 0;
                    while (reader.Read())
                    {
                        string name = reader.GetString(0);
                        string type = reader.GetString(1);
                        int size = reader.GetInt32(2);
                        double min = reader.GetDouble(3);
                        double max = reader.GetDouble(4);
                        string description = reader.GetString(5);
                        //These are very common values in las files, just increment max value!
                        if (name == "gps-time" && min == max)
                        {
                            // E.g. a gps-time attribute stored with min and max both 5 gets max 6,
                            // so its range is never zero.
                            max += 1;
                        }

                        if (createAttributes)
                        {
                            var att = EAttribute.NewAttributeByTypeSize(name, EAttribute.TypenameToType(type));
                            att.min = min;
                            att.max = max;
                            att.description = description;
                            attributesList.Add(att);
                        }
                        else
                        {
                            var att = attributesList[cnt];
                            att.min = min;
                            att.max = max;
                        }
                        cnt++;
                    }
                }
                if (createAttributes)
                {
                    // Replaces attributesInfo only when the list was built here; an existing
                    // layout keeps its object and just gets new ranges.
                    attributesInfo = new AttributesInfo(attributesList);
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to load metadata info from database because it could not read the Attributes table with this message: " + ex.Message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Attaches every node whose revision is above requestedRevision to the tree under root,
        /// updating known nodes in place and returning the new ones in newNodes; deepestLevel only
        /// grows.
        /// </summary>
        public override bool LoadNodesHierarchy<T>(OctreeNodeBasic root, int requestedRevision, ref int deepestLevel, out List<T> newNodes, double bboxScale = 1)
        {
            newNodes = new List<T>();
            var currentNodes = root.MapOctreeStructure();
            bool success = true;
            try
            {
                loadNodeHierarchy.Parameters.AddWithValue("@revision", requestedRevision);

                using (var reader = loadNodeHierarchy.ExecuteReader())
                {
                    //Start by building up the tree
                    success &= BuildHierarchy(reader, root, currentNodes, ref deepestLevel, newNodes, bboxScale);
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to load nodes hierarchy from database because it could not read the Nodes table info with this message: " + ex.Message);
                return success;
            }
            return success;
        }

        /// <summary>
        /// Reads all changed node rows first, then walks them sorted by name, so a new parent is
        /// already in allNodes before any new child whose name extends it.
        /// </summary>
        private bool BuildHierarchy<T>(SQLiteDataReader reader, OctreeNodeBasic current, Dictionary<string, OctreeNodeBasic> allNodes, ref int deepestLevel, List<T> newNodes, double bboxScale) where T: OctreeNodeBasic
        {
            //Load all candidates for current:
            SortedDictionary<string, OctreeNodeBasic> candidates = new SortedDictionary<string, OctreeNodeBasic>();
            while (reader.Read())
            {
                //Create all candidate children of the "current" node!
                string name = reader.GetString(0);
                int nodeAmount = reader.GetInt32(1);
                int revision = reader.GetInt32(8);
                long internalID = reader.GetInt64(9);
                // A node's level is its name length and its name encodes its path: the root is '1'
                // and each child appends its slot digit; e.g. '1302' is level 4 and child 2 of
                // '130'.
                int level = name.Length;
                if (level > deepestLevel) deepestLevel = level;
                // T needs a public constructor taking the name; Activator throws otherwise and
                // LoadNodesHierarchy logs the failure.
                var child = (T)Activator.CreateInstance(typeof(T), new object[] { name });
                child.level = level;
                UpdateNodeTightBbox(child, reader, bboxScale);
                child.amountOfPoints = nodeAmount;
                child.revision = revision;
                child.internalID = internalID;
                child.needRefresh = true;
                candidates.Add(name, child);
            }
            //Loop with children and try to attach them in the tree structure
            //Any known child nodes i.e. exists in the "allNodes", is just updated info in that node.
            foreach (var candidate in candidates.Values)
            {
                //They are known in allNodes, so update their info
                if(allNodes.TryGetValue(candidate.name, out OctreeNodeBasic node))
                {
                    // A known node keeps its object and links; only its revision, id, point count
                    // and tight box are replaced and it is marked for refresh.
                    node.revision = candidate.revision;
                    node.internalID = candidate.internalID;
                    node.amountOfPoints = candidate.amountOfPoints;
                    node.tightBBox = candidate.tightBBox;
                    node.needRefresh = true;
                }
                //This is a new node, which should be attached to the tree
                else
                {
                    string name = candidate.name;
                    int lastIdx = name.Length - 1;
                    var parentName = name.Substring(0, lastIdx);
                    // The last character is the child slot, so it indexes parent.children
                    // directly.
                    int idx = (int)char.GetNumericValue(name[lastIdx]);
                    allNodes.TryGetValue(parentName, out OctreeNodeBasic parent);
                    if (parent != null)
                    {
                        //ADD
                        CalculateCorrectCubicBBox(idx, parent, candidate);
                        parent.children[idx] = candidate;
                        candidate.parent = parent;
                        // Added to allNodes at once, so later candidates in sorted order can find
                        // this node as their parent.
                        allNodes.Add(name, candidate);
                        //This will be registered by pointcloud
                        newNodes.Add((T)candidate);
                    }
                    //if we didn't find any parents, then something very odd happened!
                    else
                    {
                        // A new node whose parent is neither in the tree nor among earlier
                        // candidates ends the load with false; candidates already attached stay
                        // attached.
                        logError?.Invoke("Broken octree hierarchy structure!!!");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the row's stored extent, columns 2 to 7, into the node's tightBBox after
        /// resetting it, then applies bboxScale.
        /// </summary>
        private void UpdateNodeTightBbox(OctreeNodeBasic node, SQLiteDataReader reader, double bboxScale)
        {
            EBoundingBox bbox = node.tightBBox;
            bbox.Reset();
            bbox.xmin = reader.GetDouble(2);
            bbox.ymin = reader.GetDouble(3);
            bbox.zmin = reader.GetDouble(4);
            bbox.xmax = reader.GetDouble(5);
            bbox.ymax = reader.GetDouble(6);
            bbox.zmax = reader.GetDouble(7);
            bbox.Scale(bboxScale);
        }

        public override string GetDatabaseExtension()
        {
            return databaseExt;
        }

        /// <summary>
        /// Opens an existing .pcdb file by path, builds the reusable commands, and loads the whole
        /// node tree and attribute list, creating a root named '1' when there is none.
        /// </summary>
        public override bool LoadDatabaseInfo(string filepath)
        {
            if (!File.Exists(filepath))
            {
                logError?.Invoke("Pointcloud database: " + filepath + " does not exist");
                return false;
            }
            var extension = Path.GetExtension(filepath);
            if (extension != DatabaseSQL.databaseExt)
            {
                logError?.Invoke("Pointcloud database: " + filepath + " does not have correct extension which should be: " + DatabaseSQL.databaseExt);
                return false;
            }
            string connString = @"Data Source=" + filepath + "; Version=3; Compress=True; Synchronous=OFF; Journal Mode=WAL; page_size=32768; temp_store=memory; mmap_size=30000000000";

            // An existing connection object is reused, so the string built above applies only when
            // none exists yet.
            if (database == null) database = new SQLiteConnection(connString);
            try
            {
                database.Open();
            }
            catch (Exception ex)
            {
                // An Open failure is only logged; loading continues with whatever connection the
                // field holds.
                logError?.Invoke("Database is already open. Exception message: " + ex.Message);
            }
            try
            {
                InitializePreparedStatements();

                if (root == null) root = new OctreeNodeBasic("1") { level = 1 };

                int dummyTotalDeepestLevel = 0;
                // Revision 0 requests every node with a revision above 0, and a bboxScale of 1
                // keeps extents as stored.
                LoadNodesHierarchy(root, 0, ref dummyTotalDeepestLevel, out List<OctreeNodeBasic> tmp, 1);
                LoadMetadataInfo();
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to load pointcloud info of database " + filepath + " with this message: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Without nodeName, every node is searched in turn. With it, one node is searched, or
        /// only the point at placementIdx is flagged.
        /// </summary>
        public override void UpdateFlagsByAttributes(DatabasePipelineUtil.Flag flag, Dictionary<string, double> conditions, string nodeName = null, int placementIdx = -1, AttributesInfo attributesInfo = null, OctreeNodeBasic root = null)
        {
            // Missing arguments fall back to this instance's root and attributes; an attributes
            // object with zero bytes counts as missing.
            var refRoot = root;
            if (refRoot == null) refRoot = this.root;
            var attInfoSource = attributesInfo;
            if (attInfoSource == null || attInfoSource.Bytes == 0) attInfoSource = this.attributesInfo;

            // Nothing is flagged without a tree or with an empty record layout.
            if (refRoot == null || attInfoSource.Bytes == 0) return;
            
            //Update all nodes
            if (nodeName == null)
            {
                List<OctreeNodeBasic> allNodes = new List<OctreeNodeBasic>();
                // Every node is collected in pre-order and searched in turn, each with its own
                // data load and flag writes.
                GetAllNodesInACollection(refRoot, allNodes);
                foreach (var node in allNodes)
                {
                    SearchAttributesConditionAndUpdate(flag, node, attInfoSource, conditions);
                }
            }
            //Update a single node or a single point in node!
            else
            {
                OctreeNodeBasic node = refRoot;
                bool found = false;
                OctreeNodeBasic.FindNodeByNameRecursively(nodeName, ref node, ref found);
                if (found && placementIdx == -1)
                {
                    SearchAttributesConditionAndUpdate(flag, node, attInfoSource, conditions);
                }
                else if (found)
                {
                    // Only the point at placementIdx is flagged; the conditions are not tested on
                    // this path.
                    long totalAffectedPoints = 0;
                    UpdateFlagsInNode(node.name, new List<int> { placementIdx }, flag, ref totalAffectedPoints);
                }
            }
        }
        /// <summary>
        /// Loads a node's decoded records and flags each visible one that meets every condition;
        /// each match is its own UpdateFlagsInNode call, so its own visibility load and, when a
        /// flag flips, its own transaction.
        /// </summary>
        private void SearchAttributesConditionAndUpdate(DatabasePipelineUtil.Flag flag, OctreeNodeBasic node, AttributesInfo attInfoSource, Dictionary<string, double> conditions)
        {
            var data = node.GetNodeData_m(this, attInfoSource);
            foreach (var record in data)
            {
                // GetNodeData_m leaves hidden points out, so the record's own nodeIndex, not a
                // count of the records returned, gives its place in the node.
                if (record.deleted) continue;
                bool foundCandidate = CheckupConditions(attInfoSource, conditions, record);

                if (foundCandidate)
                {
                    long totalAffectedPoints = 0;
                    UpdateFlagsInNode(node.name, new List<int> { record.nodeIndex }, flag, ref totalAffectedPoints);
                }
            }
        }

        //This function requires lock access! 
        //So come to this function only in single threaded environment
        public override void UpdateFlagsInNode(string name, List<int> indices, DatabasePipelineUtil.Flag flag, ref long totalAffectedPoints)
        {
            // Maps node-wide indices onto the node's Data rows; an empty list changes nothing and
            // adds nothing to totalAffectedPoints.
            if (indices.Count <= 0) return;

            // attributeOffset counts the points in earlier rows and iterator is the next index to
            // place; indices are consumed in list order, so they must ascend. E.g. rows of 100 and
            // 50 points with indices 20 and 130: 20 lands in row one at 20, 130 stops that row and
            // lands in row two at 30.
            long affectedPoints = 0;
            int iterator = 0;
            int attributeOffset = 0;
            var visibilities = GetVisibilities(name);
            foreach (var visibility in visibilities)
            {
                bool isAffected = false;
                int amount = visibility.Value.amount;
                byte[] visibilityFlags = visibility.Value.visibilityFlags;
                int revisedAmount = attributeOffset + amount;
                for (int nextIdx = iterator; nextIdx < indices.Count; nextIdx++)
                {
                    int nextLocation = indices[nextIdx];
                    if (nextLocation >= revisedAmount) break;
                    int newLocation = nextLocation - attributeOffset;

                    // Rejected only hides visible points and Accepted only shows hidden ones; a
                    // point already in the target state is neither counted nor changed.
                    switch (flag)
                    {
                        case DatabasePipelineUtil.Flag.Rejected:
                            if (visibilityFlags[newLocation] == (byte)ViewingConfiguration.Visibility.visible)
                            {
                                affectedPoints++;
                                visibilityFlags[newLocation] = (byte)ViewingConfiguration.Visibility.hidden;
                                isAffected = true;
                            }
                            break;
                        case DatabasePipelineUtil.Flag.Accepted:
                            if (visibilityFlags[newLocation] == (byte)ViewingConfiguration.Visibility.hidden)
                            {
                                affectedPoints++;
                                visibilityFlags[newLocation] = (byte)ViewingConfiguration.Visibility.visible;
                                isAffected = true;
                            }
                            break;
                    }
                    iterator++;
                }
                // Only rows with a change are written, each through UpdateVisibilities with its
                // own transaction and revision bump.
                if (isAffected) UpdateVisibilities(visibility.Key, visibilityFlags, name);
                attributeOffset += amount;
            }
            totalAffectedPoints += affectedPoints;
        }

        /// <summary>
        /// A record matches when each condition equals it exactly: x, y and z compare against its
        /// coordinates, any other name against that attribute's value as a double; an empty
        /// condition set matches every record.
        /// </summary>
        private bool CheckupConditions(AttributesInfo attInfoSource, Dictionary<string, double> conditions, DatabaseRecord record)
        {
            //Part I: loop through all conditions given
            bool foundCandidate = true;
            foreach (var condition in conditions)
            {
                string conditionName = condition.Key;
                double conditionValue = condition.Value;
                if (conditionName == AttributesInfo.x)
                {
                    double x = Convert.ToDouble(conditionValue);
                    if (record.X == x)
                    {
                        continue;
                    }
                    foundCandidate = false;
                    break;
                }
                if (conditionName == AttributesInfo.y)
                {
                    double y = Convert.ToDouble(conditionValue);
                    if (record.Y == y)
                    {
                        continue;
                    }
                    foundCandidate = false;
                    break;
                }
                if (conditionName == AttributesInfo.z)
                {
                    double z = Convert.ToDouble(conditionValue);
                    if (record.Z == z)
                    {
                        continue;
                    }
                    foundCandidate = false;
                    break;
                }

                //Finally loop through attributes and check that record values are consistent
                attInfoSource.GetAttribute(conditionName, out var att);
                double value = att.GetValueAsDouble(record);
                if (value != conditionValue)
                {
                    foundCandidate = false;
                    break;
                }
            }
            return foundCandidate;
        }

        /// <summary>
        /// Pre-order walk: the node first, then each non-null child with its subtree.
        /// </summary>
        private void GetAllNodesInACollection(OctreeNodeBasic root, List<OctreeNodeBasic> allNodes)
        {
            allNodes.Add(root);
            foreach (var child in root.children)
            {
                if (child != null)
                {
                    GetAllNodesInACollection(child, allNodes);
                }
            }
        }

        /// <summary>
        /// The cloud's box is built from the stored min and max of the X, Y and Z attributes, not
        /// from the nodes; null when there is no record layout or one of the three is missing.
        /// </summary>
        public override EBoundingBox GetPointcloudBBox_m()
        {
            if (attributesInfo.Bytes == 0) return null;

            EAttribute x = attributesInfo.AttributeX;
            EAttribute y = attributesInfo.AttributeY;
            EAttribute z = attributesInfo.AttributeZ;
            if (x == null || y == null || z == null) return null;
            EBoundingBox bbox = new EBoundingBox();
            bbox.Add(x.min, y.min, z.min);
            bbox.Add(x.max, y.max, z.max);
            return bbox;
        }

        /// <summary>
        /// Lazily filters a source's records to those whose every named attribute equals the given
        /// value exactly; an unknown attribute name excludes the record, and an empty condition set
        /// yields all of them.
        /// </summary>
        public override IEnumerable<DatabaseRecord> GetRecordsByAttributesValues(string source, Dictionary<string, double> attributesCondition)
        {
            var records = GetAllRecordsFromSource(source);
            foreach (var record in records)
            {
                bool foundCorrect = true;
                foreach (var conditionName in attributesCondition.Keys)
                {
                    if (!attributesInfo.GetAttribute(conditionName, out var att))
                    {
                        foundCorrect = false;
                        break;
                    }
                    double value = record.GetValueAsDouble(att);
                    foundCorrect &= value == attributesCondition[conditionName];
                    if (!foundCorrect) break;
                }
                if (foundCorrect)
                {
                    yield return record;
                }
            }
        }

        /// <summary>
        /// Finds the stored point at exactly (x, y, z): rows whose extent holds the point are
        /// decoded one at a time and the first row with a match returns it; null when none matches
        /// or on a read error.
        /// </summary>
        public override DatabaseRecord GetRecord(double x, double y, double z)
        {
            try
            {
                lock(getRecord)
                {
                    getRecord.Parameters.AddWithValue("@x", x);
                    getRecord.Parameters.AddWithValue("@y", y);
                    getRecord.Parameters.AddWithValue("@z", z);
                    using (var reader = getRecord.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int rowid = reader.GetInt32(0);
                            long internalID = reader.GetInt64(1);
                            int startingIndex = reader.GetInt32(4);
                            int amount = reader.GetInt32(5);
                            int sourceID = reader.GetInt32(6);
                            byte[] data = GetBytes(reader, 2, amount, attributesInfo.Bytes);
                            byte[] visibilityFlags = GetBytes(reader, 3, amount, 1);
                            var rowInfo = new Dictionary<int, DatabasePipelineUtil.RowInfo>(1) { { rowid, new DatabasePipelineUtil.RowInfo(amount, sourceID) } };
                            DatabasePipelineUtil.DataHelper dataHelper = new DatabasePipelineUtil.DataHelper { data = data, visibilities = visibilityFlags, startingIndex = startingIndex, rowInfo = rowInfo };
                            OctreeLoader octreeLoader = new OctreeLoader(this);
                            //Decode data
                            OctreeLoader.OcNodeInfo decodedInfo = octreeLoader.Decode(dataHelper, amount, attributesInfo);
                            double[] xValues = decodedInfo.easting;
                            double[] yValues = decodedInfo.northing;
                            double[] zValues = decodedInfo.depth;
                            byte[] visibilityFlags2 = decodedInfo.visibilityFlags;
                            object foundIdx = null;
                            // The parallel search stops at a hit; if one row holds the point more
                            // than once, whichever index is stored last wins.
                            Parallel.For(0, amount, (idx, state) =>
                            {
                                if (x == xValues[idx] && y == yValues[idx] && z == zValues[idx])
                                {
                                    foundIdx = idx;
                                    state.Stop();
                                }
                            });
                            if (foundIdx != null)
                            {
                                int idx = (int)foundIdx;
                                var nodeAttInfo = decodedInfo.nodeAttInfo;
                                var attBuffer = new AttributesBuffer(1, attributesInfo);
                                double xdec = xValues[idx];
                                double ydec = yValues[idx];
                                double zdec = zValues[idx];
                                byte visibilityFlag = visibilityFlags2[idx];
                                // The record gets its own one-slot attribute buffer at slot 0;
                                // nodeIndex is its place across the whole node, the row's
                                // startingIndex plus its index in the row.
                                var record = new DatabaseRecord(xdec, ydec, zdec, attBuffer, 0) { blobID = rowid, blobIndex = idx, nodeIndex = startingIndex + idx, nodeInternalID = internalID, deleted = visibilityFlag == (byte)ViewingConfiguration.Visibility.hidden };
                                foreach (var att in attributesInfo.Attributes_Excl_XYZ)
                                {
                                    att.SetValueAsDouble(record, nodeAttInfo[att.name][idx]);
                                }
                                return record;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke($"Failed to get back record: {x} {y} {z} from database because it could not read the Data table with this message: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Collects the visible points inside the box as CameraCoveragePoint values with their
        /// node-wide index, reading coordinates straight from the record bytes rather than through
        /// OctreeLoader.Decode.
        /// </summary>
        public override List<CameraCoveragePoint> GetCameraCoveragePointsWithinBBox(double xmin, double ymin, double zmin, double xmax, double ymax, double zmax)
        {
            var points = new List<CameraCoveragePoint>();
            lock(getCamCoveragePtsWithinBBox)
            {
                getCamCoveragePtsWithinBBox.Parameters.AddWithValue("@xmin", xmin);
                getCamCoveragePtsWithinBBox.Parameters.AddWithValue("@ymin", ymin);
                getCamCoveragePtsWithinBBox.Parameters.AddWithValue("@zmin", zmin);
                getCamCoveragePtsWithinBBox.Parameters.AddWithValue("@xmax", xmax);
                getCamCoveragePtsWithinBBox.Parameters.AddWithValue("@ymax", ymax);
                getCamCoveragePtsWithinBBox.Parameters.AddWithValue("@zmax", zmax);
                using (var reader = getCamCoveragePtsWithinBBox.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        long internalID = reader.GetInt64(0);
                        int startingIndex = reader.GetInt32(3);
                        int amount = reader.GetInt32(4);
                        byte[] data = GetBytes(reader, 1, amount, attributesInfo.Bytes);
                        byte[] visibilityFlags = GetBytes(reader, 2, amount, 1);
                        // The 8 goes in as the byte width of each value and idx as the running
                        // offset within a record, so x comes from bytes 0-7, y from 8-15 and z
                        // from 16-23 of each record.
                        int attributeOffSet = 8;

                        int idx = 0;
                        var xValues = ByteArrayToDoubleArray(amount, data, attributeOffSet, ref idx);
                        var yValues = ByteArrayToDoubleArray(amount, data, attributeOffSet, ref idx);
                        var zValues = ByteArrayToDoubleArray(amount, data, attributeOffSet, ref idx);

                        for (int i = 0; i < amount; i++)
                        {
                            byte visibilityFlag = visibilityFlags[i];
                            // Hidden points are never reported as coverage.
                            if (visibilityFlag == (byte)ViewingConfiguration.Visibility.hidden) continue;

                            double x = xValues[i];
                            double y = yValues[i];
                            double z = zValues[i];

                            bool inX = x >= xmin && x <= xmax;
                            bool inY = y >= ymin && y <= ymax;
                            bool inZ = z >= zmin && z <= zmax;

                            if (inX && inY && inZ)
                            {
                                // Node-wide index of the point, the row's startingIndex plus its
                                // index in the row, e.g. 200 plus 5 gives 205.
                                int nodePointIndex = startingIndex + i;
                                CameraCoveragePoint point = new CameraCoveragePoint(x, y, z, nodePointIndex, internalID);
                                points.Add(point);
                            }
                        }
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Copies the field at attributeOffset of each record into a double array and advances
        /// attributeOffset by byteSize for the next field; e.g. with 40-byte records and offset 8,
        /// point 2 is read from bytes 88-95 and written at byte 16 of the result.
        /// </summary>
        private double[] ByteArrayToDoubleArray(int amount, byte[] data, int byteSize, ref int attributeOffset)
        {
            double[] values = new double[amount];
            for (int i = 0; i < amount; i++)
            {
                int dataIdx = i * attributesInfo.Bytes;
                int valueIdx = i * byteSize;
                Buffer.BlockCopy(data, dataIdx + attributeOffset, values, valueIdx, byteSize);
            }
            attributeOffset += byteSize;
            return values;
        }

        /// <summary>
        /// Counts Data rows, that is blobs, whose extent overlaps the box, not points; SQLite
        /// returns COUNT(*) as a 64-bit integer, hence the cast to long.
        /// </summary>
        public override long GetAmountOfRecordsWithinBBox(double xmin, double ymin, double zmin, double xmax, double ymax, double zmax)
        {
            lock (getNrOfRecordsWithinBBox)
            {
                getNrOfRecordsWithinBBox.Parameters.AddWithValue("@xmin", xmin);
                getNrOfRecordsWithinBBox.Parameters.AddWithValue("@ymin", ymin);
                getNrOfRecordsWithinBBox.Parameters.AddWithValue("@zmin", zmin);
                getNrOfRecordsWithinBBox.Parameters.AddWithValue("@xmax", xmax);
                getNrOfRecordsWithinBBox.Parameters.AddWithValue("@ymax", ymax);
                getNrOfRecordsWithinBBox.Parameters.AddWithValue("@zmax", zmax);
                return (long)getNrOfRecordsWithinBBox.ExecuteScalar();
            }
        }
        

        /// <summary>
        /// Lazily yields every point of the rows stored for a source, hidden ones included with
        /// deleted set; an unknown name yields nothing, and a failed or duplicate lookup is also
        /// logged. The command lock is held until enumeration ends or the enumerator is disposed.
        /// </summary>
        public override IEnumerable<DatabaseRecord> GetAllRecordsFromSource(string source)
        {
            bool gotSourceID = GetSourceIdFromName(source, out int sourceID);
            if (!gotSourceID)
            {
                logError?.Invoke("Failed to get back records from source: " + source + " because could not find the source within pointcloud database");
            }
            else
            {
                lock (getAllRecordsFromSource)
                {
                    getAllRecordsFromSource.Parameters.AddWithValue("@sourceID", sourceID);
                    using (var reader = getAllRecordsFromSource.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int rowid = reader.GetInt32(0);
                            long internalID = reader.GetInt64(1);
                            int startIndex = reader.GetInt32(4);
                            int amount = reader.GetInt32(5);

                            byte[] data = GetBytes(reader, 2, amount, attributesInfo.Bytes);
                            byte[] visibilityFlags = GetBytes(reader, 3, amount, 1);
                            var rowInfo = new Dictionary<int, DatabasePipelineUtil.RowInfo>(1) { { rowid, new DatabasePipelineUtil.RowInfo(amount, sourceID) } };
                            DatabasePipelineUtil.DataHelper dataHelper = new DatabasePipelineUtil.DataHelper { data = data, visibilities = visibilityFlags, startingIndex = startIndex, rowInfo = rowInfo };
                            OctreeLoader octreeLoader = new OctreeLoader(this);
                            //Decode data
                            OctreeLoader.OcNodeInfo decodedInfo = octreeLoader.Decode(dataHelper, amount, attributesInfo);
                            double[] xValues = decodedInfo.easting;
                            double[] yValues = decodedInfo.northing;
                            double[] zValues = decodedInfo.depth;
                            byte[] visibilityFlags2 = decodedInfo.visibilityFlags;

                            // One attribute buffer of amount slots is shared by the row's records,
                            // record i using slot i.
                            var attBuffer = new AttributesBuffer(amount, attributesInfo);
                            var nodeAttInfo = decodedInfo.nodeAttInfo;
                            for (int i = 0; i < amount; i++)
                            {
                                double xdec = xValues[i];
                                double ydec = yValues[i];
                                double zdec = zValues[i];
                                byte visibilityFlag = visibilityFlags2[i];
                                var record = new DatabaseRecord(xdec, ydec, zdec, attBuffer, i) { blobID = rowid, blobIndex = i, nodeIndex = startIndex + i, nodeInternalID = internalID, deleted = visibilityFlag == (byte)ViewingConfiguration.Visibility.hidden };
                                foreach (var att in attributesInfo.Attributes_Excl_XYZ)
                                {
                                    att.SetValueAsDouble(record, nodeAttInfo[att.name][i]);
                                }

                                yield return record;
                            }
                        }
                    }
                }
            }
        }
        
        

        /// <summary>
        /// Yields the points inside the box, hidden ones included with deleted set: overlapping
        /// rows are found by extent, decoded, and filtered point by point in parallel, so within a
        /// row the order is not fixed. The lock is held while the caller enumerates.
        /// </summary>
        public override IEnumerable<DatabaseRecord> GetRecordsWithinBBOx(double xmin, double ymin, double zmin, double xmax, double ymax, double zmax)
        {
            lock (getRecordsWithinBBox)
            {
                getRecordsWithinBBox.Parameters.AddWithValue("@xmin", xmin);
                getRecordsWithinBBox.Parameters.AddWithValue("@ymin", ymin);
                getRecordsWithinBBox.Parameters.AddWithValue("@zmin", zmin);
                getRecordsWithinBBox.Parameters.AddWithValue("@xmax", xmax);
                getRecordsWithinBBox.Parameters.AddWithValue("@ymax", ymax);
                getRecordsWithinBBox.Parameters.AddWithValue("@zmax", zmax);
                using (var reader = getRecordsWithinBBox.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int rowid = reader.GetInt32(0);
                        long internalID = reader.GetInt64(1);
                        int startingIndex = reader.GetInt32(4);
                        int amount = reader.GetInt32(5);
                        int sourceID = reader.GetInt32(6);
                        byte[] data = GetBytes(reader, 2, amount, attributesInfo.Bytes);
                        byte[] visibilityFlags = GetBytes(reader, 3, amount, 1);
                        var rowInfo = new Dictionary<int, DatabasePipelineUtil.RowInfo>(1) { { rowid, new DatabasePipelineUtil.RowInfo(amount, sourceID) } };
                        DatabasePipelineUtil.DataHelper dataHelper = new DatabasePipelineUtil.DataHelper { data = data, visibilities = visibilityFlags, startingIndex = startingIndex, rowInfo = rowInfo };
                        OctreeLoader octreeLoader = new OctreeLoader(this);
                        //Decode data
                        OctreeLoader.OcNodeInfo decodedInfo = octreeLoader.Decode(dataHelper, amount, attributesInfo);
                        double[] xValues = decodedInfo.easting;
                        double[] yValues = decodedInfo.northing;
                        double[] zValues = decodedInfo.depth;
                        byte[] visibilityFlags2 = decodedInfo.visibilityFlags;
                        var foundRecords = new ConcurrentQueue<DatabaseRecord>();
                        Parallel.For(0, amount, (idx, state) =>
                        {
                            double x = xValues[idx];
                            double y = yValues[idx];
                            double z = zValues[idx];
                            bool inX = x >= xmin && x <= xmax;
                            bool inY = y >= ymin && y <= ymax;
                            bool inZ = z >= zmin && z <= zmax;
                            if (inX && inY && inZ)
                            {
                                var nodeAttInfo = decodedInfo.nodeAttInfo;
                                var attBuffer = new AttributesBuffer(1, attributesInfo);
                                byte visibilityFlag = visibilityFlags2[idx];
                                var record = new DatabaseRecord(x, y, z, attBuffer, 0) { blobID = rowid, blobIndex = idx, nodeIndex = startingIndex + idx, nodeInternalID = internalID, deleted = visibilityFlag == (byte)ViewingConfiguration.Visibility.hidden };
                                foreach (var att in attributesInfo.Attributes_Excl_XYZ)
                                {
                                    att.SetValueAsDouble(record, nodeAttInfo[att.name][idx]);
                                }
                                foundRecords.Enqueue(record);
                            }
                        });
                        foreach (var record in foundRecords)
                        {
                            yield return record;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups records by blob, then for each blob flips the matching visibility bytes and
        /// writes the blob back once if anything changed; null records and rows that no longer
        /// exist are skipped.
        /// </summary>
        public override bool UpdateFlagsOfRecords(DatabasePipelineUtil.Flag flag, List<DatabaseRecord> records, ref long totalAffectedPoints)
        {
            Dictionary<int, List<int>> recordsPerBlob = new Dictionary<int, List<int>>();
            foreach (var rec in records)
            {
                if (rec == null) continue;
                int blobID = rec.blobID;
                if (!recordsPerBlob.ContainsKey(blobID)) recordsPerBlob[blobID] = new List<int> { rec.blobIndex };
                else recordsPerBlob[blobID].Add(rec.blobIndex);
            }
            try
            {
                foreach (var blobID in recordsPerBlob.Keys)
                {
                    lock (getFlags)
                    {
                        getFlags.Parameters.AddWithValue("@rowID", blobID);
                        using (var reader = getFlags.ExecuteReader())
                        {
                            // continue moves to the next blob when its row is gone; the using and
                            // the lock are left normally.
                            if (!reader.Read()) continue;
                            bool recordsChanged = false;
                            long internalID = reader.GetInt64(0);
                            int amount = reader.GetInt32(2);
                            byte[] visibilityFlags = GetBytes(reader, 1, amount, 1);
                            var nodeName = GetNodeNameFromInternalID(internalID);
                            foreach (var blobIndex in recordsPerBlob[blobID])
                            {
                                switch (flag)
                                {
                                    case DatabasePipelineUtil.Flag.Rejected:
                                        if (visibilityFlags[blobIndex] == (byte)ViewingConfiguration.Visibility.visible)
                                        {
                                            // totalAffectedPoints is added to in place; a record
                                            // listed twice flips nothing the second time and is
                                            // counted once.
                                            totalAffectedPoints++;
                                            visibilityFlags[blobIndex] = (byte)ViewingConfiguration.Visibility.hidden;
                                            recordsChanged = true;
                                        }
                                        break;
                                    case DatabasePipelineUtil.Flag.Accepted:
                                        if (visibilityFlags[blobIndex] == (byte)ViewingConfiguration.Visibility.hidden)
                                        {
                                            totalAffectedPoints++;
                                            visibilityFlags[blobIndex] = (byte)ViewingConfiguration.Visibility.visible;
                                            recordsChanged = true;
                                        }
                                        break;
                                }
                            }
                            // The node name lets UpdateVisibilities stamp the new revision on the
                            // owning node.
                            if (recordsChanged) UpdateVisibilities(blobID, visibilityFlags, nodeName);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logError?.Invoke("Failed to update flags of record in database because it could not read the Data table with this message: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves each xyz vertex to its record through GetRecord; vertices that are not of
        /// length 3 are skipped, and points not found become null and are skipped by the other
        /// overload.
        /// </summary>
        public override bool UpdateFlagsOfRecords(DatabasePipelineUtil.Flag flag, List<double[]> vertices, ref long totalAffectedPoints)
        {
            List<DatabaseRecord> records = new List<DatabaseRecord>(vertices.Count);
            foreach (var vertex in vertices)
            {
                if (vertex.Length != 3) continue;
                records.Add(GetRecord(vertex[0], vertex[1], vertex[2]));
            }
            return UpdateFlagsOfRecords(flag, records, ref totalAffectedPoints);
        }

        /// <summary>
        /// Reads one Data row by rowid as raw record and visibility bytes; null when no such row
        /// exists.
        /// </summary>
        public override DatabasePipelineUtil.BlobData GetBlobData(int blobID)
        {
            lock (getBlob)
            {
                getBlob.Parameters.AddWithValue("@rowID", blobID);
                using (var reader = getBlob.ExecuteReader())
                {
                    if (!reader.Read()) return null;
                    long internalID = reader.GetInt64(0);
                    int amount = reader.GetInt32(4);
                    int sourceID = reader.GetInt32(5);
                    int startingIndex = reader.GetInt32(3);
                    byte[] data = GetBytes(reader, 1, amount, attributesInfo.Bytes);
                    byte[] visibilityFlags = GetBytes(reader, 2, amount, 1);

                    return new DatabasePipelineUtil.BlobData(internalID, data, visibilityFlags, startingIndex, amount, sourceID);
                }
            }
        }

        /// <summary>
        /// Decodes all points of one blob into records sharing one attribute buffer; a missing blob
        /// or a decode failure is logged and returns null.
        /// </summary>
        public override List<DatabaseRecord> GetRecordsInBlob(int blobID)
        {
            try
            {
                var blob = GetBlobData(blobID);
                int amount = blob.amountOfPoints;
                int sourceID = blob.sourceID;
                byte[] data = blob.data;
                byte[] visibilityFlags = blob.visibilities;
                int startingIndex = blob.startingIndex;


                var rowInfo = new Dictionary<int, DatabasePipelineUtil.RowInfo>(1) { { blobID, new DatabasePipelineUtil.RowInfo(amount, sourceID) } };
                DatabasePipelineUtil.DataHelper dataHelper = new DatabasePipelineUtil.DataHelper { data = data, visibilities = visibilityFlags, startingIndex = startingIndex, rowInfo = rowInfo };
                OctreeLoader octreeLoader = new OctreeLoader(this);
                //Decode data
                OctreeLoader.OcNodeInfo decodedInfo = octreeLoader.Decode(dataHelper, amount, attributesInfo);
                double[] xValues = decodedInfo.easting;
                double[] yValues = decodedInfo.northing;
                double[] zValues = decodedInfo.depth;
                byte[] visibilityFlags2 = decodedInfo.visibilityFlags;
                List<DatabaseRecord> records = new List<DatabaseRecord>(amount);
                var attBuffer = new AttributesBuffer(amount, attributesInfo);
                var nodeAttInfo = decodedInfo.nodeAttInfo;
                for (int i = 0; i < amount; i++)
                {
                    double xdec = xValues[i];
                    double ydec = yValues[i];
                    double zdec = zValues[i];
                    byte visibilityFlag = visibilityFlags2[i];
                    var record = new DatabaseRecord(xdec, ydec, zdec, attBuffer, i) { blobID = blobID, blobIndex = i, nodeIndex = startingIndex + i, nodeInternalID = blob.internalID, deleted = visibilityFlag == (byte)ViewingConfiguration.Visibility.hidden };
                    foreach (var att in attributesInfo.Attributes_Excl_XYZ)
                    {
                        att.SetValueAsDouble(record, nodeAttInfo[att.name][i]);
                    }
                    records.Add(record);
                }
                return records;
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to get records from a blobID in database because it could not read the Data table with this message: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes edited records back: per blob, each record's non-XYZ values and visibility are
        /// written into the stored bytes, the blob is saved with a revision bump, and finally the
        /// attribute ranges are saved; hidden and restored counts go to rejectedPoints and
        /// acceptedPoints.
        /// </summary>
        public override bool UpdateBlobs(List<DatabaseRecord> records, ref long rejectedPoints, ref long acceptedPoints)
        {
            try
            {
                //Group records per blob!
                var recordsPerBlob = records.GroupByAttribute(o => o.blobID);
                var bytes = attributesInfo.Bytes;
                EAttribute attX = attributesInfo.AttributeX;
                EAttribute attY = attributesInfo.AttributeY;
                EAttribute attZ = attributesInfo.AttributeZ;
                if (attX == null || attY == null || attZ == null) return false;
                // X, Y and Z are taken to fill the first bytes of each record, so the other
                // attributes start after their combined size.
                int totalBytesXYZ = attX.size + attY.size + attZ.size;
                //Update blob points and visibilities
                foreach (var blobRecords in recordsPerBlob)
                {
                    //Get the blob data:
                    if (blobRecords == null || blobRecords.Count == 0) continue;
                    int blobID = blobRecords[0].blobID;
                    //Skip records without blob!
                    if (blobID == -1) continue;
                    var blob = GetBlobData(blobID);
                    //Update individual points
                    foreach (var record in blobRecords)
                    {
                        int blobIndex = record.blobIndex;
                        // E.g. 40-byte records with 8-byte X, Y and Z and blobIndex 3 start
                        // writing at 3*40+24 = 144; each serializer returns the offset for the
                        // next attribute.
                        int byteDataIdx = blobIndex * bytes + totalBytesXYZ;
                        //Serialize records into blob visibilities
                        foreach (var att in attributesInfo.Attributes_Excl_XYZ)
                        {
                            byteDataIdx = att.SerializeAttributeValueToByteArray(record, blob.data, byteDataIdx);
                        }
                        byte visibilityUpdateValue = (byte)(record.deleted ? ViewingConfiguration.Visibility.hidden : ViewingConfiguration.Visibility.visible);
                        byte originalVisibility = blob.visibilities[blobIndex];
                        // Only real changes are counted; writing back the flag a point already has
                        // adds nothing.
                        if(visibilityUpdateValue != originalVisibility)
                        {
                            if (visibilityUpdateValue == (byte)ViewingConfiguration.Visibility.hidden) rejectedPoints++;
                            else acceptedPoints++;
                        }
                        blob.visibilities[blobIndex] = visibilityUpdateValue;
                    }
                    //Memory update blob back into database
                    UpdateBlob(blobID, blob.data, blob.visibilities, blob.internalID);
                }
                //Update metadata bounds for each attribute
                UpdateMetadata(attributesInfo.Attributes_Excl_XYZ);
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to update blobs in database with this error message: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces a blob's data and visibility and, in the same transaction, bumps the revision
        /// on the Pointcloud row and on the owning node so readers reload that node.
        /// </summary>
        private bool UpdateBlob(int blobID, byte[] data, byte[] visibilities, long internalID)
        {
            try
            {
                using (SQLiteTransaction transaction = database.BeginTransaction())
                {
                    updateBlob.Parameters.AddWithValue("@rowid", blobID);
                    updateBlob.Parameters.AddWithValue("@data", data);
                    updateBlob.Parameters.AddWithValue("@visibility", visibilities);
                    updateBlob.ExecuteNonQuery();

                    //update our points revision/strategy
                    Interlocked.Increment(ref pcInfo.revision);
                    updatePointcloudRevision.Parameters.AddWithValue("revision", pcInfo.revision);
                    updatePointcloudRevision.ExecuteNonQuery();

                    updateNodeRevision.Parameters.AddWithValue("revision", pcInfo.revision);
                    updateNodeRevision.Parameters.AddWithValue("internalID", internalID);
                    updateNodeRevision.ExecuteNonQuery();

                    //Commit
                    transaction.Commit();
                }
            }
            catch(Exception ex)
            {
                logError?.Invoke($"Failed to update blob {blobID} in database with this message: {ex.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends a source name and reports its id as one more than the rows already stored, e.g.
        /// 1 for an empty table or 4 after three; this matches the new row's rowid while existing
        /// rowids run 1..n.
        /// </summary>
        public override bool StoreSource(string source, out int sourceID)
        {
            sourceID = 1;
            try
            {
                lock(loadSources)
                {
                    //Get how many sources there is
                    using (var reader = loadSources.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            sourceID++;
                        }
                    }
                }
                //Insert source at back
                using (SQLiteTransaction transaction = database.BeginTransaction())
                {
                    lock(insertSource)
                    {
                        insertSource.Parameters.AddWithValue("@source", source);
                        insertSource.ExecuteNonQuery();
                    }

                    //Commit
                    transaction.Commit();
                }
            }
            catch(Exception ex)
            {
                logError?.Invoke("Failed to store source: " + source + " in database with this error message: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives the rowid of the source name; no match still returns true with -1, while a name
        /// stored twice or a read error returns false.
        /// </summary>
        public override bool GetSourceIdFromName(string source, out int sourceID)
        {
            sourceID = -1;
            try
            {
                lock(getSourceIdFromName)
                {
                    getSourceIdFromName.Parameters.AddWithValue("@sourceName", source);
                    using (var reader = getSourceIdFromName.ExecuteReader())
                    {
                        int numberOfRows = 0;
                        while (reader.Read())
                        {
                            numberOfRows++;
                            sourceID = reader.GetInt32(0);
                        }
                        if (numberOfRows > 1)
                        {
                            logError?.Invoke("GetSourceIdFromName: " + source + " found in more than 1 node names which is illegal");
                            return false;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logError?.Invoke("Failed to GetSourceIdFromName: " + source + " in database with this error message: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// No match returns true with an empty name; a duplicate row or a read error returns false.
        /// </summary>
        public override bool GetSourceNameFromId(int sourceID, out string source)
        {
            source = "";
            try
            {
                lock (getSourceNameFromId)
                {
                    getSourceNameFromId.Parameters.AddWithValue("@sourceID", sourceID);
                    using (var reader = getSourceNameFromId.ExecuteReader())
                    {
                        int numberOfRows = 0;
                        while (reader.Read())
                        {
                            numberOfRows++;
                            source = reader.GetString(0);
                        }
                        if (numberOfRows > 1)
                        {
                            logError?.Invoke("GetSourceNameFromId: " + source + " found in more than 1 node names which is illegal");
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to GetSourceNameFromId: " + source + " in database with this error message: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces each node's old int internalID with the 64-bit hash of its name, in Nodes and
        /// Data alike; if one old id appears under two names, the first name read decides.
        /// </summary>
        public override void UpdateInternalIDsFromIntToLong()
        {
            Dictionary<int, long> internalIDTranslation = new Dictionary<int, long>();
            try
            {
                //Load all node names
                lock (getInternalIDsFromNodes)
                {
                    using (var reader = getInternalIDsFromNodes.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string name = reader.GetString(0);
                            int oldID = reader.GetInt32(1);
                            if (!internalIDTranslation.ContainsKey(oldID))
                            {
                                internalIDTranslation.Add(oldID, UtilMethods.GetUniqueHashCode(name));
                            }
                        }
                    }
                }

                // Nodes and Data are rewritten in one transaction so rows keep pointing at an
                // existing node id; on an exception the transaction is disposed uncommitted and
                // both tables keep their old ids.
                using (SQLiteTransaction transaction = database.BeginTransaction())
                {
                    lock (updateInternalIDsInNodes)
                    {
                        foreach (var id in internalIDTranslation.Keys)
                        {
                            var newId = internalIDTranslation[id];
                            updateInternalIDsInNodes.Parameters.AddWithValue("internalID", id);
                            updateInternalIDsInNodes.Parameters.AddWithValue("newID", newId);
                            updateInternalIDsInNodes.ExecuteNonQuery();
                        }
                    }
                    lock (updateInternalIDsInData)
                    {
                        foreach (var id in internalIDTranslation.Keys)
                        {
                            var newId = internalIDTranslation[id];
                            updateInternalIDsInData.Parameters.AddWithValue("internalID", id);
                            updateInternalIDsInData.Parameters.AddWithValue("newID", newId);
                            updateInternalIDsInData.ExecuteNonQuery();
                        }
                    }

                    //Commit
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to updateInternalIDs in database with this error message: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the revision and hierarchy indexes a new file has, then stamps every node with the
        /// point cloud's current revision, giving later loads a revision to compare against.
        /// </summary>
        public override void UpgradeNodesRevisionStrategy()
        {
            try
            {
                //Add indices
                DbCommand create_indices = database.CreateCommand();
                create_indices.CommandText = "CREATE INDEX RevisionIndexNodes ON Nodes (revision)";
                create_indices.ExecuteNonQuery();
                create_indices.CommandText = "CREATE INDEX LoadNodeHierarchy ON Nodes (name, points, xmin, ymin, zmin, xmax, ymax, zmax, revision, internalID)";
                create_indices.ExecuteNonQuery();
                lock (upgradeNodesRevision)
                {
                    int pcRevision = GetRevisionFromPointcloudTable();
                    upgradeNodesRevision.Parameters.AddWithValue("@revision", pcRevision);
                    upgradeNodesRevision.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                logError?.Invoke("Failed to upgrade the nodes revision number to new way in database with this error message: " + ex.Message);
            }
        }
        /// <summary>
        /// Revision of the first Pointcloud row, or 0 when the table is empty.
        /// </summary>
        private int GetRevisionFromPointcloudTable()
        {
            using (SQLiteCommand sqlite_cmd = new SQLiteCommand("SELECT revision FROM Pointcloud", database))
            {
                using (SQLiteDataReader reader = sqlite_cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        int rev = reader.GetInt32(0);
                        return rev;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Adds Data.startingIndex and fills it for every row with the number of points in the same
        /// node's earlier rows, caching each node's row list on first use; all updates share one
        /// transaction.
        /// </summary>
        public override void InsertNewColumnStartingIndex()
        {
            try
            {
                //Insert new starting index column
                lock (insertStartingIndexColumn)
                {
                    insertStartingIndexColumn.ExecuteNonQuery();
                }
                lock (getAllDataRows)
                {
                    using (SQLiteTransaction transaction = database.BeginTransaction())
                    {
                        Dictionary<long, Dictionary<int, int>> nodeRows = new Dictionary<long, Dictionary<int, int>>();
                        //Load all rows
                        using (var reader = getAllDataRows.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int rowid = reader.GetInt32(0);
                                long internalID = reader.GetInt64(1);
                                if (!nodeRows.TryGetValue(internalID, out Dictionary<int, int> nodeInfo))
                                {
                                    nodeInfo = GetNodeRowsAndAmounts(internalID);
                                    nodeRows.Add(internalID, nodeInfo);
                                }

                                // E.g. a node with rows 5, 9 and 12 holding 100, 50 and 30 points
                                // gets starting indexes 0, 100 and 150.
                                int startingIndex = Get_Node_Points_Amount_Until_Specific_Row(rowid, nodeInfo);
                                lock (updateStartingIndexColumn)
                                {
                                    updateStartingIndexColumn.Parameters.AddWithValue("startingIndex", startingIndex);
                                    updateStartingIndexColumn.Parameters.AddWithValue("rowID", rowid);
                                    updateStartingIndexColumn.ExecuteNonQuery();
                                }
                            }
                        }
                        //Commit
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to insert new column startingIndex in database with this error message: " + ex.Message);
            }
        }
        public override void UpdateDatabaseVersionNumber(string version)
        {
            try
            {
                lock (updateVersionNumber)
                {
                    updateVersionNumber.Parameters.AddWithValue("version", version);
                    updateVersionNumber.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                logError?.Invoke("Failed to update database version with this error message: " + ex.Message);
            }
        }
        /// <summary>
        /// Sums the point counts of rows before rowid, stopping at the first key not below it, so
        /// it needs the dictionary to list rows in ascending rowid, the order they were read in.
        /// </summary>
        private int Get_Node_Points_Amount_Until_Specific_Row(int rowid, Dictionary<int, int> nodeInfo)
        {
            int startingIndex = 0;
            foreach(var row in nodeInfo.Keys)
            {
                if (row >= rowid) break;
                int amount = nodeInfo[row];
                startingIndex += amount;
            }
            return startingIndex;
        }
        
        /// <summary>
        /// Maps each Data rowid of a node to its point count, in the order the query returns them.
        /// </summary>
        private Dictionary<int, int> GetNodeRowsAndAmounts(long internalID)
        {
            Dictionary<int, int> nodeRowsAmounts = new Dictionary<int, int>();
            lock(getNodeInfo)
            {
                getNodeInfo.Parameters.AddWithValue("@internalID", internalID);
                using (var reader = getNodeInfo.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int rowid = reader.GetInt32(0);
                        int amount = reader.GetInt32(1);
                        nodeRowsAmounts[rowid] = amount;
                    }
                }
            }
            return nodeRowsAmounts;
        }

        /// <summary>
        /// Adds the Z convention and XY and Z scale columns to the Pointcloud table and sets all
        /// three to 1 on the existing row; a failure goes to logInfo, not logError.
        /// </summary>
        private void UpgradeImportOptions(Action<string> logInfo = null)
        {
            DateTime start = DateTime.Now;

            //Insert new meta info columns
            try
            {
                lock (insertMetaInfoColumns)
                {
                    insertMetaInfoColumns.ExecuteNonQuery();
                }
                using (SQLiteTransaction transaction = database.BeginTransaction())
                {
                    lock (updateMetaInfo)
                    {
                        updateMetaInfo.Parameters.AddWithValue("zConventionToDepth", 1);
                        updateMetaInfo.Parameters.AddWithValue("xyScaleToMeters", 1);
                        updateMetaInfo.Parameters.AddWithValue("zScaleToMeters", 1);
                        updateMetaInfo.ExecuteNonQuery();
                    }
                    //Commit
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                logInfo?.Invoke("Failed to update database meta info with this error message: " + ex.Message);
            }

            double costTime = (DateTime.Now - start).TotalSeconds;
        }

        /// <summary>
        /// Applies the migrations a file still needs, each branch running every step from its
        /// version on, then writes 'v' plus latestVersion; e.g. version 7 runs the revision
        /// strategy and import options steps. All work is synchronous and a completed task is
        /// returned.
        /// </summary>
        public override async Task UpgradeDatabase(int currentversion, int latestVersion, Action<string> logInfo = null)
        {
            DateTime start = DateTime.Now;

            if(currentversion < 6)
            {
                // Ids are rewritten before starting indexes are computed, since that step groups
                // Data rows by internalID.
                UpdateInternalIDs(logInfo);
                InsertStartIndexColumn(logInfo);
                UpdateNodesRevisionStrategy(logInfo);
                UpgradeImportOptions(logInfo);
            }
            else if(currentversion < 7)
            {
                InsertStartIndexColumn(logInfo);
                UpdateNodesRevisionStrategy(logInfo);
                UpgradeImportOptions(logInfo);
            }
            else if (currentversion < 8)
            {
                UpdateNodesRevisionStrategy(logInfo);
                UpgradeImportOptions(logInfo);
            }
            else if(currentversion < 9)
            {
                UpgradeImportOptions(logInfo);
            }


            //Update meta data
            var latestVersionString = "v" + latestVersion.ToString();
            // The version text is written whatever branch ran, including none for version 9 and
            // above.
            UpdateDatabaseVersionNumber(latestVersionString);
            //Complete
            double costTime = (DateTime.Now - start).TotalSeconds;
            logInfo?.Invoke($"Finished database upgrade in {costTime} seconds");

            await Task.CompletedTask;
        }
        private void UpdateNodesRevisionStrategy(Action<string> logInfo)
        {
            DateTime start = DateTime.Now;
            UpgradeNodesRevisionStrategy();
            double totalSeconds = (DateTime.Now - start).TotalSeconds;
        }
        private void InsertStartIndexColumn(Action<string> logInfo = null)
        {
            DateTime start = DateTime.Now;
            InsertNewColumnStartingIndex();
            double totalSeconds = (DateTime.Now - start).TotalSeconds;
        }
        private void UpdateInternalIDs(Action<string> logInfo = null)
        {
            DateTime start = DateTime.Now;
            UpdateInternalIDsFromIntToLong();
            double totalSeconds = (DateTime.Now - start).TotalSeconds;
        }

        /// <summary>
        /// Counts visible flags across every Data row; on a read error the count so far is returned
        /// after logging.
        /// </summary>
        public override long GetAcceptedPoints()
        {
            long total_accepted = 0;
            try
            {
                lock(loadAllPointsVisibility)
                {
                    using (var reader = loadAllPointsVisibility.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int amount = reader.GetInt32(1);
                            byte[] visibilityFlags = GetBytes(reader, 0, amount, 1);
                            for (int i = 0; i < amount; i++)
                            {
                                if (visibilityFlags[i] == (byte)ViewingConfiguration.Visibility.visible) total_accepted++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to load nodes data from database because it could not read the Nodes table with this message: " + ex.Message);
            }
            return total_accepted;
        }

        /// <summary>
        /// Returns the rowids of a node's Data rows whose first point has the given attribute
        /// value; only index 0 of each decoded row is compared.
        /// </summary>
        public override HashSet<int> GetRowsOfInternalIDAccordingToAttributeValue(long internalID, string attName, int value)
        {
            HashSet<int> rows = new HashSet<int>();
            int pointSize = attributesInfo.Bytes;
            int offSet = attributesInfo.GetOffSet(attName);
            attributesInfo.GetAttribute(attName, out var att);
            try
            {
                lock (getDataOfInternaID)
                {
                    getDataOfInternaID.Parameters.AddWithValue("@internalID", internalID);
                    using (var reader = getDataOfInternaID.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int rowid = reader.GetInt32(0);
                            int testAmount = reader.GetInt32(2);
                            byte[] testData = GetBytes(reader, 1, testAmount, pointSize);
                            double[] uValue = att.DeserializeByteArrayToDoubleArray(testData, testAmount, offSet, pointSize);
                            if (uValue[0] == value)
                            {
                                rows.Add(rowid);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to retrieve internalIDs from pointcloud database with this error message: " + ex.Message);
            }
            return rows;
        }

        /// <summary>
        /// For each node id, decodes only the listed rowids and returns all their points as
        /// records, hidden ones included with deleted set; one loadNodeData lock covers the whole
        /// call.
        /// </summary>
        public override List<DatabaseRecord> GetRecordsByInternalIDs(Dictionary<long, HashSet<int>> pointcloudInternalIDsAndRowsPair)
        {
            List<DatabaseRecord> dbRecords = new List<DatabaseRecord>();
            try
            {
                lock (loadNodeData)
                {
                    foreach (var internalID in pointcloudInternalIDsAndRowsPair.Keys)
                    {
                        //New way of loading nodes:
                        //1. Load all results
                        HashSet<int> rows = pointcloudInternalIDsAndRowsPair[internalID];
                        //2. Update node using internalID, but read only these amounts!
                        loadNodeData.Parameters.AddWithValue("@internalID", internalID);
                        using (var reader = loadNodeData.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int rowid = reader.GetInt32(0);
                                // Rows that were not requested are skipped before their blobs are
                                // read.
                                if (!rows.Contains(rowid)) continue;
                                int startingIndex = reader.GetInt32(3);
                                int amount = reader.GetInt32(4);
                                int sourceID = reader.GetInt32(5);

                                //Make modifications in bulk manner, performance speed-up!
                                //SQLite "BLOB I/O INTERFACE"
                                byte[] data = GetBytes(reader, 1, amount, attributesInfo.Bytes);
                                byte[] visibilityFlags = GetBytes(reader, 2, amount, 1);
                                var rowInfo = new Dictionary<int, DatabasePipelineUtil.RowInfo>(1) { { rowid, new DatabasePipelineUtil.RowInfo(amount, sourceID) } };
                                DatabasePipelineUtil.DataHelper dataHelper = new DatabasePipelineUtil.DataHelper { data = data, visibilities = visibilityFlags, startingIndex = startingIndex, rowInfo = rowInfo };
                                OctreeLoader octreeLoader = new OctreeLoader(this);
                                //Decode data
                                OctreeLoader.OcNodeInfo decodedInfo = octreeLoader.Decode(dataHelper, amount, attributesInfo);
                                double[] xValues = decodedInfo.easting;
                                double[] yValues = decodedInfo.northing;
                                double[] zValues = decodedInfo.depth;
                                byte[] visibilityFlags2 = decodedInfo.visibilityFlags;

                                var attBuffer = new AttributesBuffer(amount, attributesInfo);
                                var nodeAttInfo = decodedInfo.nodeAttInfo;
                                for (int i = 0; i < amount; i++)
                                {
                                    double xdec = xValues[i];
                                    double ydec = yValues[i];
                                    double zdec = zValues[i];
                                    byte visibilityFlag = visibilityFlags2[i];
                                    var record = new DatabaseRecord(xdec, ydec, zdec, attBuffer, i) { blobID = rowid, blobIndex = i, nodeIndex = startingIndex + i, nodeInternalID = internalID, deleted = visibilityFlag == (byte)ViewingConfiguration.Visibility.hidden };
                                    foreach (var att in attributesInfo.Attributes_Excl_XYZ)
                                    {
                                        att.SetValueAsDouble(record, nodeAttInfo[att.name][i]);
                                    }
                                    dbRecords.Add(record);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logError?.Invoke("Failed to retrieve data from internalIDs from pointcloud database with this error message: " + ex.Message);
            }
            return dbRecords;
        }

        /// <summary>
        /// Adds or replaces, by name, a bare node holding name, revision, internalID and point
        /// count for each node above currentRevision; no extent, level or links are set.
        /// </summary>
        public override void LoadOctreeNodes(IDictionary<string, OctreeNodeBasic> nodesDictionary, int currentRevision)
        {
            lock(loadNodeHierarchy)
            {
                loadNodeHierarchy.Parameters.AddWithValue("revision", currentRevision);
                using (var reader = loadNodeHierarchy.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name = reader.GetString(0);
                        int nodeAmount = reader.GetInt32(1);
                        int revision = reader.GetInt32(8);
                        long internalID = reader.GetInt64(9);
                        var node = new OctreeNodeBasic(name) { revision = revision, internalID = internalID, amountOfPoints = nodeAmount};
                        nodesDictionary[name] = node;
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields one attribute's values over every Data row, optionally only for points not
        /// hidden; the lock is held while the caller enumerates.
        /// </summary>
        public override IEnumerable<double> GetAttributeValues(EAttribute attribute, bool onlyAcceptedPoints = true)
        {
            lock (getAttributeValues)
            {
                using (var reader = getAttributeValues.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        //Read columns into data!!
                        DecodeAttributeData(attribute, reader, out byte[] visibilityFlags, out var values);
                        int length = values.Length;
                        if (onlyAcceptedPoints)
                        {
                            for (int i = 0; i < length; i++)
                            {
                                byte visibility = visibilityFlags[i];
                                if (visibility != (byte)ViewingConfiguration.Visibility.hidden) yield return values[i];
                            }
                        }
                        else
                        {
                            for (int i = 0; i < length; i++)
                            {
                                yield return values[i];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a row's point count from column 2, its record and visibility bytes, and
        /// deserializes the attribute at its offset in each record into one double per point.
        /// </summary>
        private void DecodeAttributeData(EAttribute attribute, SQLiteDataReader reader, out byte[] visibilityFlags, out double[] array)
        {
            //Read columns into data!!
            int amount = reader.GetInt32(2);
            byte[] data = GetBytes(reader, 0, amount, attributesInfo.Bytes);
            visibilityFlags = GetBytes(reader, 1, amount, 1);
            int attOffSet = attributesInfo.GetOffSet(attribute.name);
            array = attribute.DeserializeByteArrayToDoubleArray(data, amount, attOffSet, attributesInfo.Bytes);
        }
    }
}
