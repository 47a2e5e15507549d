/*
 * Stores a 3D model in one SQLite file per model and reads it back. The file has three tables: one
 * for nodes with their geometry blobs and bounding boxes, one for materials with their colour
 * parts, and one for model-wide position and version. InitDatabase must run first: it opens the
 * connection, builds each reusable command once, and creates the tables only for a new database.
 * Write methods bind values into those shared commands, and read methods run the matching SELECTs
 * and rebuild objects, unpacking blobs into arrays sized from stored counts. Database errors are
 * logged through logError rather than thrown, so loaders return whatever they had built so far.
 */
using static Models3D.DatabaseModel3DUtilities;
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.BasicStructure.Models3D.Util;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using static Alvetro.Common.PointCloud.DatabasePipeline;
using Alvetro.Common.SystemExtensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Data;

namespace Models3D
{
    /// <summary>
    /// SQLite-backed store for one model's nodes, materials and general info, driven by the
    /// inherited pipeline task.
    /// </summary>
    public class DatabaseModel3D_SQL : DatabaseModel3DPipeline
    {
        /// <summary>
        /// File extension added to the model name to form the database file name.
        /// </summary>
        public static readonly string databaseExt = ".3Ddb";

        /// <summary>
        /// Stays null until InitDatabase opens it; a non-null value makes a later InitDatabase call
        /// return early without rebuilding the commands.
        /// </summary>
        private SQLiteConnection database;
        /// <summary>
        /// Commands built once in InitDatabase and reused on every call; only their parameter
        /// values change between executions. Despite the "update" names, the nodes, materials and
        /// general-info commands are INSERT statements.
        /// </summary>
        private SQLiteCommand updateNodes; 
        private SQLiteCommand updateMaterials; 
        private SQLiteCommand updateGeneralInfo; 
        private SQLiteCommand updateTexturesPath; 
        private SQLiteCommand getDatabaseVersion; 
        /// <summary>
        /// Read commands; the ones with a WHERE clause get their parameter bound just before each
        /// execution.
        /// </summary>
        private SQLiteCommand loadAllInfoOfNodes;
        private SQLiteCommand loadLinkedInfo;
        private SQLiteCommand loadNodeArraysInfo;
        private SQLiteCommand loadMaterials;
        private SQLiteCommand loadAbsolutePos;

        /// <summary>
        /// All setup is left to the base constructor, which reports its result through
        /// everythingOK.
        /// </summary>
        public DatabaseModel3D_SQL(string databaseDir, string modelName, DatabaseState dbState, out bool everythingOK, Action<string> logError = null) : base(databaseDir, modelName, dbState, out everythingOK, logError)
        {
        }

        /// <summary>
        /// Builds the same path InitDatabase opens, e.g. directory "models" and name "house" give
        /// "models" joined with "house.3Ddb".
        /// </summary>
        public override string GetDatabaseFilepath()
        {
            return Path.Combine(databaseDir, model3dName + databaseExt);
        }

        /// <summary>
        /// Creates the directory, opens a WAL-mode connection for the current state, builds every
        /// command, and creates tables for a new database; returns false if any of this fails.
        /// </summary>
        protected override bool InitDatabase()
        {
            // Makes sure the folder exists before SQLite tries to create the file in it; an
            // existing folder is left as it is.
            Directory.CreateDirectory(databaseDir);
            var filepath = Path.Combine(databaseDir, model3dName + databaseExt);
            // The helper picks the connection settings from dbState and returns null for a state
            // it does not handle, which ends setup here.
            var databaseSql = DatabaseSQL.GetSQLconnectionWAL(filepath, this.dbState);

            if (databaseSql == null)
            {
                DatabasePipelineUtil.LogErrorMessage(logError, $"Failed to prepare database because there was an uknown database state: {this.dbState}");
                return false;
            }

            //The database was already opened - the program trying to open it again does not know this though
            if (this.database != null)
            {
                return true;
            }

            //Open the database
            this.database = new SQLiteConnection(databaseSql);
            try
            {
                // A failure to open, or an exception while building any command below, is caught,
                // logged with the file path, and reported as false.
                this.database.Open();

                // Inserts one row per node; bounding boxes go into six real columns and the
                // variable-length arrays into blob columns.
                updateNodes = new SQLiteCommand("INSERT INTO Nodes (internalID, name, points, faceIndices, childrenNr, minX," +
                    " minY, minZ, maxX, maxY, maxZ, normals, uvs, faces, materialID, children, parentID, revision, pcInternalIDs) " +
                 "VALUES (@internalID, @name, @points, @faceIndices, @childrenNr, @minX," +
                 " @minY, @minZ, @maxX, @maxY, @maxZ, @normals, @uvs, @faces, @materialID, @children, @parentID, @revision, @pcInternalIDs)", this.database);

                this.updateMaterials = new SQLiteCommand(
                    "INSERT INTO Materials (materialID, name, texPath, texBumpPath, shininess, " +
                    "ambR, ambG, ambB, diffR, diffG, diffB, specR, specG, specB, revision) " +
                    "VALUES (@materialID, @name, @texPath, @texBumpPath, @shininess, " +
                    "@ambR, @ambG, @ambB, @diffR, @diffG, @diffB, @specR, @specG, @specB, @revision)", this.database);

                this.updateGeneralInfo = new SQLiteCommand(
                    "INSERT INTO Model3D (pointcloud, absolutePosX, absolutePosY, absolutePosZ, version) " +
                    "VALUES (@pointcloud, @absolutePosX, @absolutePosY, @absolutePosZ, @version)", this.database);

                // The only true UPDATE: it rewrites the two texture paths of the material with the
                // given ID and leaves every other column unchanged.
                this.updateTexturesPath = new SQLiteCommand(
                    "UPDATE Materials SET texPath=@texPath, texBumpPath=@texBumpPath " +
                    "WHERE materialID=@materialID", this.database);


                this.getDatabaseVersion = new SQLiteCommand(
                    "SELECT version from Model3D WHERE pointcloud=@pointcloud", this.database
                    );

                // Selects every node column except pcInternalIDs; LoadAllNodesInfo reads the
                // results by position, so the column order here must match the indices used there.
                loadAllInfoOfNodes = new SQLiteCommand("SELECT internalID, name, points, faceIndices, childrenNr, minX," +
                    " minY, minZ, maxX, maxY, maxZ, normals, uvs, faces, materialID, children, parentID, revision from Nodes", this.database);

                this.loadNodeArraysInfo = new SQLiteCommand(
                    "SELECT points, faceIndices, normals, uvs, faces from Nodes WHERE internalID=@internalID", this.database);

                this.loadMaterials = new SQLiteCommand(
                    "SELECT materialID, name, texPath, texBumpPath, shininess, " +
                    "ambR, ambG, ambB, diffR, diffG, diffB, specR, specG, specB, revision from Materials", this.database);

                this.loadAbsolutePos = new SQLiteCommand(
                    "SELECT absolutePosX, absolutePosY, absolutePosZ from Model3D WHERE pointcloud=@pointcloud", this.database);


                this.loadLinkedInfo = new SQLiteCommand(
                    "SELECT pcInternalIDs FROM Nodes WHERE internalID=@internalID", this.database);

                // The model name is bound here once, so reading the version and writing general
                // info both target this model's row.
                this.updateGeneralInfo.Parameters.AddWithValue("@pointcloud", model3dName);
                getDatabaseVersion.Parameters.AddWithValue("@pointcloud", model3dName);
            }
            catch (Exception e)
            {
                DatabasePipelineUtil.LogErrorMessage(logError, $"Failed to prepare database because it could not open {filepath} with this message: " + e.Message);
                return false;
            }

            //If creating a new database - create the tables
            if (this.dbState == DatabaseState.newDb)
            {
                this.CreateTables();
            }

            return true;
        }

        /// <summary>
        /// Defines the schema for a new file: Nodes keyed by internalID with a unique index on
        /// name, Materials keyed by materialID, and Model3D with no key.
        /// </summary>
        private void CreateTables()
        {
            var command = this.database.CreateCommand();
            command.CommandText =
                "CREATE TABLE Nodes (internalID int PRIMARY KEY, name text, points int, faceIndices int, childrenNr int, minX real, " +
                "minY real, minZ real, maxX real, maxY real, maxZ real, normals blob, uvs blob, faces blob, materialID int, children blob, " +
                "parentID int, revision int, pcInternalIDs blob)";
            command.ExecuteNonQuery();

            // Two nodes with the same name make the second insert fail with a constraint error.
            command.CommandText = "CREATE UNIQUE INDEX unique_name ON Nodes (name)";
            command.ExecuteNonQuery();

            command.CommandText =
                "CREATE TABLE Materials (materialID int PRIMARY KEY, name text, texPath text, texBumpPath text, shininess real, ambR real, ambG real, ambB real, diffR real, diffG real, diffB real, specR real, specG real, specB real, revision int)";
            command.ExecuteNonQuery();

            // With no key on this table, each UpdateGeneralInfo call adds another row rather than
            // replacing one.
            command.CommandText = "CREATE TABLE Model3D (pointcloud text, absolutePosX real, absolutePosY real, absolutePosZ real, version int)";
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Disposes the commands and the connection and returns false only if that disposal throws.
        /// </summary>
        public override bool CloseDatabase()
        {
            try
            {
                if (this.database != null)
                {
                    // The command disposal callback is handed to the helper, so the commands are
                    // released together with the connection.
                    DatabaseSQL.ForceDatabaseDisposal(this.database, this.DisposeDatabaseCommands);
                }
            }
            catch (Exception e)
            {
                DatabasePipelineUtil.LogErrorMessage(logError, $"Failed to close database: {this.databaseDir} for this reason: " + e.Message);
                return false;
            }
            // Reached only after disposal succeeded; the field is passed by reference to the
            // helper.
            DatabaseSQL.ReleaseDatabase(ref database);

            return true;
        }

        /// <summary>
        /// Null-conditional calls let this run even if InitDatabase failed before building every
        /// command.
        /// </summary>
        private void DisposeDatabaseCommands()
        {
            updateNodes?.Dispose();
            updateMaterials?.Dispose();
            updateGeneralInfo?.Dispose();
            updateTexturesPath?.Dispose();
            getDatabaseVersion?.Dispose();
            loadAbsolutePos?.Dispose();
            loadMaterials?.Dispose();
            loadAllInfoOfNodes?.Dispose();
            loadNodeArraysInfo?.Dispose();
            loadLinkedInfo?.Dispose();
        }

        /// <summary>
        /// Writes both texture paths of one material in its own transaction; failures are logged,
        /// not thrown.
        /// </summary>
        public override void UpdateTexturesPath(string texturePath, string textureBumpPath, int materialID)
        {
            try
            {
                // Locking on the command object keeps concurrent callers from binding parameters
                // on the same command at once.
                lock (this.updateTexturesPath)
                {
                    using (var transaction = this.database.BeginTransaction())
                    {
                        this.updateTexturesPath.Parameters.AddWithValue("@materialID", materialID);
                        this.updateTexturesPath.Parameters.AddWithValue("@texPath", texturePath);
                        this.updateTexturesPath.Parameters.AddWithValue("@texBumpPath", textureBumpPath);
                        this.updateTexturesPath.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                DatabasePipelineUtil.LogErrorMessage(logError, $"Failed to update textures path in database with this error message: " + e.Message);
            }
        }

        protected override void UpdateNodes(List<Node3D> nodes)
        {
            try
            {
                lock (this.updateNodes)
                {
                    // All rows go in one transaction: if any insert throws, Commit is never
                    // reached and disposing the transaction rolls back the whole list.
                    using (var transaction = this.database.BeginTransaction())
                    {
                        // Serializes every node first, then writes them in a second pass; a queue
                        // keeps the same order as the list.
                        var nodeSerializedFields = new ConcurrentQueue<NodeHelper>();
                        foreach (var node in nodes)
                        {
                            var info = node.SerializeFields();
                            nodeSerializedFields.Enqueue(info);
                        }

                        // Pairs each serialized helper with its node by position, e.g. the second
                        // helper dequeued in order is written with nodes[1].
                        int nodeIndex = 0;
                        foreach (var nodeInfos in nodeSerializedFields)
                        {
                            var node = nodes[nodeIndex++];
                            // Scalar fields come straight from the node, while normals, UVs,
                            // faces, children and linked IDs come from the serialized helper as
                            // blobs.
                            this.updateNodes.Parameters.AddWithValue("@internalID", node.InternalID);
                            this.updateNodes.Parameters.AddWithValue("@materialID", node.MaterialID);
                            this.updateNodes.Parameters.AddWithValue("@name", node.Name);
                            this.updateNodes.Parameters.AddWithValue("@points", node.Points);
                            this.updateNodes.Parameters.AddWithValue("@faceIndices", node.FaceIndices);
                            this.updateNodes.Parameters.AddWithValue("childrenNr", node.ChildrenNr);
                            // MinBB and MaxBB must hold at least three values, read as X, Y and Z.
                            this.updateNodes.Parameters.AddWithValue("@minX", node.MinBB[0]);
                            this.updateNodes.Parameters.AddWithValue("@minY", node.MinBB[1]);
                            this.updateNodes.Parameters.AddWithValue("@minZ", node.MinBB[2]);
                            this.updateNodes.Parameters.AddWithValue("@maxX", node.MaxBB[0]);
                            this.updateNodes.Parameters.AddWithValue("@maxY", node.MaxBB[1]);
                            this.updateNodes.Parameters.AddWithValue("@maxZ", node.MaxBB[2]);
                            this.updateNodes.Parameters.AddWithValue("@normals", nodeInfos.Normals);
                            this.updateNodes.Parameters.AddWithValue("@uvs", nodeInfos.UVs);
                            this.updateNodes.Parameters.AddWithValue("@faces", nodeInfos.Faces);
                            this.updateNodes.Parameters.AddWithValue("@children", nodeInfos.Children);
                            this.updateNodes.Parameters.AddWithValue("@parentID", node.ParentID);
                            this.updateNodes.Parameters.AddWithValue("@revision", node.Revision);
                            this.updateNodes.Parameters.AddWithValue("@pcInternalIDs", nodeInfos.PcInternalIDs);
                            // A node whose internalID or name is already stored fails here, and
                            // that failure rolls back the whole batch.
                            this.updateNodes.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                DatabasePipelineUtil.LogErrorMessage(logError, $"Failed to update nodes in database with this error message: " + e.Message);
            }
        }

        /// <summary>
        /// Inserts all materials in one transaction, under the same all-or-nothing rule as
        /// UpdateNodes.
        /// </summary>
        protected override void UpdateMaterial(List<Material3D> materials)
        {
            try
            {
                lock (this.updateMaterials)
                {
                    using (var transaction = this.database.BeginTransaction())
                    {
                        foreach (var material in materials)
                        {
                            this.updateMaterials.Parameters.AddWithValue("@materialID", material.MaterialID);
                            this.updateMaterials.Parameters.AddWithValue("@name", material.Name);
                            this.updateMaterials.Parameters.AddWithValue("@texPath", material.TexPath);
                            this.updateMaterials.Parameters.AddWithValue("@texBumpPath", material.TexBumpPath);
                            this.updateMaterials.Parameters.AddWithValue("@shininess", material.Shininess);
                            // Only the red, green and blue parts of each colour are stored; the
                            // fourth value of each RGBA array is dropped, and LoadMaterials sets
                            // it back to 1.
                            this.updateMaterials.Parameters.AddWithValue("@ambR", material.AmbientRGBA[0]);
                            this.updateMaterials.Parameters.AddWithValue("@ambG", material.AmbientRGBA[1]);
                            this.updateMaterials.Parameters.AddWithValue("@ambB", material.AmbientRGBA[2]);
                            this.updateMaterials.Parameters.AddWithValue("@diffR", material.DiffuseRGBA[0]);
                            this.updateMaterials.Parameters.AddWithValue("@diffG", material.DiffuseRGBA[1]);
                            this.updateMaterials.Parameters.AddWithValue("@diffB", material.DiffuseRGBA[2]);
                            this.updateMaterials.Parameters.AddWithValue("@specR", material.SpecularRGBA[0]);
                            this.updateMaterials.Parameters.AddWithValue("@specG", material.SpecularRGBA[1]);
                            this.updateMaterials.Parameters.AddWithValue("@specB", material.SpecularRGBA[2]);
                            this.updateMaterials.Parameters.AddWithValue("@revision", material.Revision);

                            this.updateMaterials.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                DatabasePipelineUtil.LogErrorMessage(logError, $"Failed to update materials in database with this error message: " + e.Message);
            }
        }

        /// <summary>
        /// Inserts one Model3D row holding the absolute position and version; it runs without a
        /// transaction and commits right away.
        /// </summary>
        protected override void UpdateGeneralInfo(EVector3D absolutePosition, int version)
        {
            try
            {
                lock (this.updateGeneralInfo)
                {
                    this.updateGeneralInfo.Parameters.AddWithValue("pointcloud", model3dName);
                    // The vector is read by index, with 0, 1 and 2 as X, Y and Z.
                    this.updateGeneralInfo.Parameters.AddWithValue("@absolutePosX", absolutePosition[0]);
                    this.updateGeneralInfo.Parameters.AddWithValue("@absolutePosY", absolutePosition[1]);
                    this.updateGeneralInfo.Parameters.AddWithValue("@absolutePosZ", absolutePosition[2]);
                    this.updateGeneralInfo.Parameters.AddWithValue("@version", version);
                    this.updateGeneralInfo.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                DatabasePipelineUtil.LogErrorMessage(logError, $"Failed to update general info in database with this error message: " + e.Message);
            }
        }
        /// <summary>
        /// Returns a version stored as a number directly. For version text, returns the numeric
        /// value of the second character of the stored text. Any other
        /// character or a one-character string does not give a version number. With no matching row
        /// or an error, the result is -1.
        /// </summary>
        public override int LoadDatabaseVersion()
        {
            try
            {
                using (var reader = this.getDatabaseVersion.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The version column may hold a number or text, so the type is checked
                        // before converting.
                        var value = reader.GetValue(0);
                        if (!(value is string))
                        {
                            return Convert.ToInt32(value);
                        }
                        var info = (string)value;
                        // For stored text "v3" this reads '3' and returns 3; a letter there gives
                        // -1.0, cast to -1, and a one-character string throws into the catch
                        // below.
                        return (int)char.GetNumericValue(info[1]);
                    }
                }
            }
            catch (Exception e)
            {
                logError?.Invoke("Failed to load model3D database version with this error message: " + e.Message);
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// Reads one node's normals, UVs and face indices; with no matching row or on error it
        /// returns the Node3DInfo built by the default constructor.
        /// </summary>
        public override Node3DInfo LoadNode3DInfo(int nodeID)
        {
            Node3DInfo info = new Node3DInfo();
            try
            {
                this.loadNodeArraysInfo.Parameters.AddWithValue("@internalID", nodeID);
                using (var reader = this.loadNodeArraysInfo.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Stored points count vertices, so float arrays hold three values per
                        // vertex, e.g. 100 points give 300 floats, or 1200 bytes.
                        var points = reader.GetInt32(0) * 3;
                        // faceIndices already counts single uint indices, so it is not multiplied.
                        var faces = reader.GetInt32(1);

                        var normals = Node3D.Unpack<float>(GetBytes(reader, 2, points, sizeof(float)));
                        // UVs are read with the same three-per-vertex length as normals.
                        var uvs = Node3D.Unpack<float>(GetBytes(reader, 3, points, sizeof(float)));
                        var faces_arr = Node3D.Unpack<uint>(GetBytes(reader, 4, faces, sizeof(uint)));

                        info.Normals = normals;
                        info.UVs = uvs;
                        info.Faces = faces_arr;
                    }
                }
            }
            catch (Exception e)
            {
                logError?.Invoke("Failed to load nodes arrays info from model3D database with this error message: " + e.Message);
            }
            return info;
        }

        /// <summary>
        /// Returns the node's point-cloud links unpacked from the pcInternalIDs blob, or an empty
        /// dictionary when no row matches or reading fails.
        /// </summary>
        public override Dictionary<long, HashSet<int>> LoadNodeLinkedInfo(int nodeID)
        {
            var dict = new Dictionary<long, HashSet<int>>();
            try
            {
                this.loadLinkedInfo.Parameters.AddWithValue("@internalID", nodeID);
                using (var reader = this.loadLinkedInfo.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Reading the column by name; a stored NULL would fail this cast and be
                        // logged by the catch below.
                        var blob = (byte[])reader["pcInternalIDs"];
                        dict = Node3D.Unpack(blob);
                    }
                }
            }
            catch (Exception e)
            {
                logError?.Invoke("Failed to load node's linked info from model3D database with this error message: " + e.Message);
            }
            return dict;
        }

        /// <summary>
        /// Rebuilds every node row into a Node3D; pcInternalIDs is not loaded here and is read per
        /// node through LoadNodeLinkedInfo.
        /// </summary>
        public override List<Node3D> LoadAllNodesInfo()
        {
            var nodes = new List<Node3D>();
            try
            {
                using (var reader = this.loadAllInfoOfNodes.ExecuteReader())
                {
                    // If any row throws, reading stops and the nodes already read are still
                    // returned.
                    while (reader.Read())
                    {
                        int internalID = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        int points = reader.GetInt32(2);
                        int dataArrSize = points * 3;
                        int faces = reader.GetInt32(3);
                        int childrenNr = reader.GetInt32(4);
                        float minX = reader.GetFloat(5);
                        float minY = reader.GetFloat(6);
                        float minZ = reader.GetFloat(7);
                        float maxX = reader.GetFloat(8);
                        float maxY = reader.GetFloat(9);
                        float maxZ = reader.GetFloat(10); 
                        // Indices 11 to 13 and 15 are blob columns, read below through GetBytes.
                        int materialID = reader.GetInt32(14);
                        int parentID = reader.GetInt32(16);
                        int revision = reader.GetInt32(17);

                        var normals = Node3D.Unpack<float>(GetBytes(reader, 11, dataArrSize, sizeof(float)));
                        var uvs = Node3D.Unpack<float>(GetBytes(reader, 12, dataArrSize, sizeof(float)));
                        var faces_arr = Node3D.Unpack<uint>(GetBytes(reader, 13, faces, sizeof(uint)));
                        // The children blob holds childrenNr ints, e.g. 4 children give 16 bytes.
                        var children = Node3D.Unpack<int>(GetBytes(reader, 15, childrenNr, sizeof(int)));

                        var node = new Node3D
                        {
                            InternalID = internalID,
                            Name = name,
                            Points = points,
                            FaceIndices = faces,
                            ChildrenNr = childrenNr,
                            MinBB = new float[] { minX, minY, minZ },
                            MaxBB = new float[] { maxX, maxY, maxZ },
                            Normals = normals,
                            UVs = uvs,
                            Faces = faces_arr,
                            MaterialID = materialID,
                            Children = children,
                            ParentID = parentID,
                            Revision = revision
                        };

                        nodes.Add(node);
                    }
                }
            }
            catch (Exception e)
            {
                logError?.Invoke("Failed to load nodes from model3D database with this error message: " + e.Message);
            }
            return nodes;
        }

        /// <summary>
        /// Allocates a buffer of count times element size and fills it from the blob, starting at
        /// its first byte.
        /// </summary>
        private byte[] GetBytes(SQLiteDataReader reader, int columnIdx, int points, int sizePerPoint)
        {
            var bytes = new byte[points * sizePerPoint];
            reader.GetBytes(columnIdx, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Reads every material row into a Model3DMaterial; a failure stops the loop but keeps the
        /// materials read before it.
        /// </summary>
        public override List<IMaterial3D> LoadMaterials()
        {
            var materials = new List<IMaterial3D>();
            try
            {
                using (var reader = this.loadMaterials.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int materialID = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        string texPath = reader.GetString(2);
                        string texBumpPath = reader.GetString(3);
                        float shininess = reader.GetFloat(4);
                        float ambR = reader.GetFloat(5);
                        float ambG = reader.GetFloat(6);
                        float ambB = reader.GetFloat(7);
                        float diffR = reader.GetFloat(8);
                        float diffG = reader.GetFloat(9);
                        float diffB = reader.GetFloat(10);
                        float specR = reader.GetFloat(11);
                        float specG = reader.GetFloat(12);
                        float specB = reader.GetFloat(13);
                        int revision = reader.GetInt32(14);

                        Model3DMaterial material = new Model3DMaterial()
                        {
                            MaterialID = materialID,
                            Name = name,
                            TexPath = texPath,
                            TexBumpPath = texBumpPath,
                            AmbientRGBA = new float[] { ambR, ambG, ambB, 1 },
                            SpecularRGBA = new float[] { specR, specG, specB, 1 },
                            DiffuseRGBA = new float[] { diffR, diffG, diffB, 1 },
                            Shininess = shininess,
                            Revision = revision
                        };

                        materials.Add(material);
                    }
                }
            }
            catch (Exception e)
            {
                logError?.Invoke("Failed to load materials from model3D database with this error message: " + e.Message);
            }
            return materials;
        }

        /// <summary>
        /// Looks up the position stored for the given name, which need not be this model's; with no
        /// row or on error, the parameterless EVector3D is returned.
        /// </summary>
        public override EVector3D LoadAbsolutePos(string pointcloud)
        {
            EVector3D pos = new EVector3D();
            try
            {
                this.loadAbsolutePos.Parameters.AddWithValue("@pointcloud", pointcloud);
                using (var reader = this.loadAbsolutePos.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        float absolutePosX = reader.GetFloat(0);
                        float absolutePosY = reader.GetFloat(1);
                        float absolutePosZ = reader.GetFloat(2);
                        pos = new EVector3D(absolutePosX, absolutePosY, absolutePosZ);
                    }
                }
            }
            catch (Exception e)
            {
                logError?.Invoke("Failed to load absolute position info from model3D database with this error message: " + e.Message);
            }
            return pos;
        }
        /// <summary>
        /// Reports true when there is no pipeline task or when it has ended in any way: cancelled,
        /// completed or faulted.
        /// </summary>
        public override bool DatabaseFinished()
        {
            if (this.pipelineTask == null)
            {
                return true;
            }
            var status = this.pipelineTask.Status;
            if(status == TaskStatus.Canceled || status == TaskStatus.RanToCompletion || status == TaskStatus.Faulted)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blocks until the pipeline task ends; Task.Wait rethrows a fault or cancellation as an
        /// AggregateException, and nothing here catches it.
        /// </summary>
        public override void WaitToFinish()
        {
            this.pipelineTask?.Wait();
        }
    }
}
