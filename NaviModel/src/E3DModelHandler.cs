/*
 * Loads a 3D model in one of two ways: by parsing a source file (.3ds, .obj, .fbx, .stp/.step,
 * .ply), or by reopening databases built by an earlier import. It then draws, colors and queries
 * that model. On a fresh parse, the node tree is given unique names, transformed, centered and
 * tagged with per-point node and index attributes. It is then written into two databases: a
 * point-cloud database holding every vertex as a record, and a model database holding nodes,
 * materials and each node's link to its point-cloud rows. The in-memory Model3DStructure keeps the
 * hierarchy, bounding boxes and materials, while vertex data is read back through GetNode3DInfo
 * whenever buffers, colors or attributes are built. Every per-mesh walk (EBO ids, index buffers,
 * vertex and color buffers) goes depth-first over the roots in the same order, so these walks must
 * stay in step.
 */
using System;
using OpenTK.Graphics.OpenGL;
using CaltaTec;
using CaltaTec.Model3DStructure;
using Alvetro.Common.Utils;
using Models3D;
using Alvetro.Common.PointCloud;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Linq;
using Alvetro.Common.BasicStructure.Models3D.Util;
using Utils = Alvetro.Common.Utils.Utils;
using Alvetro.Common.BasicStructure.Models3D;
using NaviModel.Models3D;

namespace NaviModel
{
    public partial class E3DModelHandler : IWeb3DModel
    {
        /// <summary>
        /// Starts as an empty Model3DStructure from the constructor and is replaced as a whole by
        /// each successful load, so a reference taken before loading points to the old tree.
        /// </summary>
        public Model3DStructure Structure { get { return structure; } }

        /// <summary>
        /// True only once a load has put at least one root node in the structure; the
        /// null-conditional chain turns a missing structure or node list into false instead of
        /// throwing.
        /// </summary>
        public bool Has3DInfo { get { return structure?.allNodes?.Count > 0; } }

        public EVector3D ModelCenter_m { get { return modelCenter_m; } }

        /// <summary>
        /// Null until a point-cloud database reader has been opened, because the read goes through
        /// a null-conditional on the reader.
        /// </summary>
        public AttributesInfo AttributesInfo { get { return pcDatabaseReader?.attributesInfo; } }

        public DatabasePipeline PcDatabaseReader { get { return pcDatabaseReader; } }

        public DatabaseModel3DPipeline ModelDatabaseReader { get { return modelDatabaseReader; } }

        /// <summary>
        /// Reads the import info from the database on every access instead of caching it; it needs
        /// an open reader, as nothing here checks PcDatabaseReader for null.
        /// </summary>
        public double GetZconventionScale { get { return PcDatabaseReader.LoadPointcloudInfoFromDatabase().pcImportInfo.ZconventionScale; } }
        /// <summary>
        /// When no model reader exists yet, the path is rebuilt from the input's database folder,
        /// model name and the SQL database extension, the same folder and name that
        /// DatabaseModel3D_SQL is given when it is created.
        /// </summary>
        public string Model3DDatabaseFile { get { return modelDatabaseReader != null ? modelDatabaseReader?.GetDatabaseFilepath() : Path.Combine(model3DInput.databaseDir, model3DInput.modelName + DatabaseModel3D_SQL.databaseExt); } }


        Model3DStructure structure;
        /// <summary>
        /// Model position in metres, measured from the transformed nodes on import or read back
        /// from the model database; GetNode3DInfo subtracts it from vertices unless the import
        /// option is OriginAtZero.
        /// </summary>
        EVector3D modelCenter_m;
        DatabasePipeline pcDatabaseReader;
        DatabaseModel3DPipeline modelDatabaseReader;
        E3DModelUtilities.Model3DInput model3DInput;
        /// <summary>
        /// Cancellation sources taken from the two writers while the databases are being built,
        /// kept so AbortDatabasesCreation can stop a build that is still running.
        /// </summary>
        CancellationTokenSource pcDatabaseCreationToken;
        CancellationTokenSource modelDatabaseCreationToken;
        /// <summary>
        /// Progress callback stored by Load3DModel and used by every later loading step; each
        /// report passes -1 as its first argument.
        /// </summary>
        progressCallback cb;
        /// <summary>
        /// GPU buffer and texture ids; an id of 0 means that buffer has not been created, which
        /// DrawGL, DrawNode and DeleteBuffers all test.
        /// </summary>
        VBOs allVBOs = new VBOs();
        /// <summary>
        /// Union of every root's hierarchy box in local model coordinates, rebuilt by
        /// UpdateBoundingBoxes and mapped into worldBox_cm by UpdateWorldBox.
        /// </summary>
        EBoundingBox localTotalHierarchyBox = new EBoundingBox();
        /// <summary>
        /// Set by MandatoryInitialize at the end of loading and read by DrawGL; volatile makes the
        /// write visible to a draw running on another thread. Until it is true, DrawGL draws
        /// nothing.
        /// </summary>
        volatile bool dataReadyForGPU = false;
        /// <summary>
        /// Cleared while CreateModel3DDatabases runs and set again when it returns, whether or not
        /// the writers could be opened; DatabasesFinished reports it.
        /// </summary>
        bool databasesReady = true;
        /// <summary>
        /// Cache from node id to mesh node for UpdateColoring; it stays null until
        /// RefreshNodesCache creates it.
        /// </summary>
        Dictionary<long, Model3DNode> idNodePair;

        /// <summary>
        /// World-space box in centimetres of the whole model after the tree handler's scale,
        /// rotation and translation.
        /// </summary>
        public EBoundingBox worldBox_cm = new EBoundingBox();
        public E3DModelTreeHandler treeHandler;
        public SourceTransform sourceTransform;

        public E3DModelHandler(E3DModelUtilities.Model3DInput model3DInput, bool askForUpgrade = true)
        {
            this.model3DInput = model3DInput;
            // Uses the input's own source transform when given, otherwise the
            // project-unit-to-metre import transform, which Initialize later applies to every
            // parsed node.
            sourceTransform = model3DInput.srcTransform ?? Alvetro.Utils.EUtil.GetImportTransformFromProjectUnitToMeter();
            treeHandler = new E3DModelTreeHandler();
            structure = new Model3DStructure();
        }

        public void OnRemoved()
        {
            BeforeDeleteSelectable();
        }

        /// <summary>
        /// Order matters here: GPU buffers are released first, then any running database build is
        /// cancelled, and only then are the two readers closed.
        /// </summary>
        public void BeforeDeleteSelectable()
        {
            DeleteGPUBuffers();
            AbortDatabasesCreation();

            pcDatabaseReader?.CloseDatabase();
            modelDatabaseReader?.CloseDatabase();
        }

        /// <summary>
        /// Runs DeleteBuffers directly on the calling thread, unlike Load3DModel, which queues the
        /// same deletion.
        /// </summary>
        public void DeleteGPUBuffers()
        {
            DeleteBuffers();
        }

        /// <summary>
        /// Returns false when the parse fails, when a database step fails, or when any exception is
        /// thrown; exceptions are logged with the model name. A selection of -1 parses the source
        /// file; any other value goes through ActOnUserChoice.
        /// </summary>
        public bool Load3DModel(string filepath, progressCallback cb, int selection = -1)
        {
            this.cb = cb;
            Action<string> logError = model3DInput.logError;

            bool res = true;

            try
            {
                // Existing GPU buffers are dropped through the same MF_BeginInvoke path used for
                // GPU uploads, so the deletion is queued rather than done before loading starts.
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => DeleteBuffers()));

                cb?.Invoke(-1, "Checking databases existance");

                if (selection != -1)
                    ActOnUserChoice(ref res,filepath, selection);
                else
                    res &= LoadFromOriginalFile(filepath, true);

                // MandatoryInitialize runs only after a successful load, so a failure leaves
                // dataReadyForGPU unchanged and DrawGL keeps skipping a model that was never
                // finished.
                if (!res)
                    return false;

                MandatoryInitialize();
            }
            catch (Exception e)
            {
                logError?.Invoke("Failed to load 3D model " + model3DInput.modelName + " with this error message: " + e.Message);
                return false;
            }

            return res;
        }

        /// <summary>
        /// Writes its outcome through res. Choice 0 deletes this model's database files and
        /// reparses the source, 1 opens the databases as they are, and any other value just sets
        /// res to false.
        /// </summary>
        void ActOnUserChoice(ref bool res, string filepath, int sel)
        {
            var databaseDir = model3DInput.databaseDir;
            var modelName = model3DInput.modelName;
            
            if (sel == 0)
            {
                // paranoid->delete databases and recreate
                var files = Directory.EnumerateFiles(databaseDir);
                // A file is deleted when its full path contains the model name; .met files are
                // kept because they hold the model's metadata, which GetMetaFileSavePath places in
                // this same folder.
                foreach (var f in files)
                {
                    try
                    {
                        if (Path.GetExtension(f) == ".met")
                            continue;

                        if (f.Contains(modelName))
                            File.Delete(f);
                    }
                    catch (Exception e)
                    {
                        GlobalSingleton.LogError("Failed to delete database " + modelName + " inside folder " + databaseDir + " with this message: " + e.Message + ".\nIf this error persists please close and reopen software.");
                        // One failed delete stops both the loop and the load; files deleted before
                        // it stay deleted.
                        res = false;
                        return;
                    }
                }

                res &= LoadFromOriginalFile(filepath, true);
            }
            else if (sel == 1)
            {
                // local->load databases as they are
                res &= LoadExistingDatabases();
            }
            else
                res = false;
        }

        /// <summary>
        /// ixrarioHackActive matters only for .ply input, where it makes CallCorrectParser copy the
        /// source file into the project folder before parsing.
        /// </summary>
        public bool LoadFromOriginalFile(string filepath, bool ixrarioHackActive = true)
        {
            Action<string> logError = model3DInput.logError;
            // filepath must exists (must have been checked before)
            if (!File.Exists(filepath))
            {
                logError?.Invoke("File " + filepath + " does not exist");
                return false;
            }

            return CallCorrectParser(filepath, ixrarioHackActive);
        }

        /// <summary>
        /// Each open and metadata step is ANDed into res and logged when the running result is
        /// false. The structure is then built from the model database, and the combined result is
        /// returned.
        /// </summary>
        bool LoadExistingDatabases()
        {
            Action<string> logError = model3DInput.logError;

            string modelName = model3DInput.modelName;

            bool res = true;

            // Progress text only; the readers opened below are the ones every later vertex,
            // attribute and coverage query uses.
            cb?.Invoke(-1, "Creating database readers for " + modelName);

            bool pcDatabaseRes;
            pcDatabaseReader = NaviModel.Pointcloud.Database.DatabaseManager.GetConverter(model3DInput.databaseDir, modelName, DatabasePipeline.DatabaseState.viewer, out pcDatabaseRes, null);
            bool modelDatabaseRes;
            modelDatabaseReader = new DatabaseModel3D_SQL(model3DInput.databaseDir, modelName, DatabasePipeline.DatabaseState.viewer, out modelDatabaseRes, model3DInput.logError);

            res &= pcDatabaseRes;
            if (!res)
                logError?.Invoke("Failed create reader for pointcloud database " + modelName);
            res &= modelDatabaseRes;
            if (!res)
                logError?.Invoke("Failed create reader for model3D database " + modelName);

            res &= pcDatabaseReader.LoadMetadataInfo();
            if (!res)
                logError?.Invoke("Failed to load attributes from pointcoud database " + modelName);

            NaviModel.Pointcloud.Database.DatabaseManager.CheckAndDoUpdateOfDatabase(pcDatabaseReader);

            cb?.Invoke(-1, "Building 3D model structure");

            // Here modelCenter_m comes from the stored absolute position rather than from
            // geometry, so it matches the center used when the database was written.
            modelCenter_m = modelDatabaseReader.LoadAbsolutePos(modelName);

            var node3Ds = modelDatabaseReader.LoadAllNodesInfo();
            var allMaterials = modelDatabaseReader.LoadMaterials();
            // Each stored node is wrapped with a used flag so DecodeNodes can tell which nodes
            // have already been attached as children.
            var allNodes3D = new List<E3DModelUtilities.Node3DChecker>(node3Ds.Count);
            foreach (var node in node3Ds)
            {
                E3DModelUtilities.Node3DChecker check = new E3DModelUtilities.Node3DChecker
                {
                    node3D = node,
                    used = false,
                };
                allNodes3D.Add(check);
            }
            // The decoded structure replaces the field only after every node has been converted.
            structure = DecodeNodes(allNodes3D, allMaterials);

            return res;
        }

        /// <summary>
        /// Rebuilds roots from the flat list. ConvertToModel3DNode marks each child it attaches as
        /// used, and the loop skips those when it reaches them. Example: for a list holding A (with
        /// child B), B and C (no parent), A is converted with B under it, B is skipped, and A and C
        /// become roots.
        /// </summary>
        private Model3DStructure DecodeNodes(List<E3DModelUtilities.Node3DChecker> allNodes3D, List<IMaterial3D> allMaterials)
        {
            cb?.Invoke(-1, "Load data from databases into structure");

            Model3DStructure res = new Model3DStructure();
            res.allMaterials = allMaterials;
            res.allNodes = new List<INode3D>();
            foreach (var node3D in allNodes3D)
            {
                if (node3D.used)
                    continue;

                var n = node3D.node3D;
                var node = ConvertToModel3DNode(n, allNodes3D, allMaterials);
                // let's not forget, only top most (parent's) nodes are part of the hierarchy
                if (node.Parent == null)
                    res.allNodes.Add(node);
            }

            return res;
        }

        /// <summary>
        /// Picks a parser by the lower-cased extension, so ".OBJ" and ".obj" behave alike. An
        /// unsupported extension logs two messages and returns false. When the parse yields 3D
        /// data, Initialize converts and stores it, then any metadata file found with the source is
        /// copied beside the databases.
        /// </summary>
        bool CallCorrectParser(string filepath, bool ixrarioHackActive = true)
        {
            Action<string> logError = model3DInput.logError;

            string extension = Path.GetExtension(filepath).ToLower();
            IModel3DParser parser = null;

            switch (extension)
            {
                case ".3ds": parser = new E3DSFile(); break;
                case ".obj": parser = new EObjFile(); break;
                case ".fbx": parser = new EFbxFile(); break;
                case ".stp":
                case ".step":
                    parser = new EStpFile();
                    break;
                case ".ply":
                    {
                        if (ixrarioHackActive)
                            IxrarioHackCopyPasteOriginalPLYFileToProjectFolder(filepath);
                        parser = new EPLYFile();
                        break;
                    }
                default: logError?.Invoke("Extension " + extension + " is not supported at the moment"); break;
            }

            if (parser == null)
            {
                logError?.Invoke("Extension's " + extension + " loader could not be found");
                return false;
            }

            // Parsing runs synchronously on the caller's thread; only progress text is reported.
            cb?.Invoke(-1, "Parsing file " + filepath);

            ParsedInfo info3D = parser.ParseFile(filepath);

            // Parser errors are only logged; whether loading goes on depends on Has3DInfo alone.
            foreach (string err in info3D.errors)
                logError?.Invoke(err);

            if (info3D.Has3DInfo())
            {
                Initialize(info3D);
                // Runs after Initialize, so a metadata file from the source replaces the .met path
                // that MandatoryInitialize will later read.
                SavePotentialInitialMetaFile(filepath);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the .ply source into the folder returned by E3DModelManager.GetFolderPath(true),
        /// overwriting a file of the same name; a missing source returns quietly.
        /// </summary>
        private void IxrarioHackCopyPasteOriginalPLYFileToProjectFolder(string filepath)
        {
            if (!File.Exists(filepath))
                return;

            string filename = Path.GetFileName(filepath);
            var folder = NaviModel.ProjectTree.E3DModelManager.GetFolderPath(true);
            var targetPath = Path.Combine(folder, filename);

            File.Copy(filepath, targetPath, overwrite: true);
        }

        /// <summary>
        /// The order of steps matters. Names are made unique before anything keyed by name, and
        /// transforms are applied before the center is measured. Bounding boxes are then shifted by
        /// that center, and the point attributes must exist before the databases are written.
        /// ClearData at the end drops the parsed data once it has been stored.
        /// </summary>
        void Initialize(ParsedInfo info3D)
        {
            cb?.Invoke(-1, "Convert 3D file data to our own structure");

            // Node ids are hashed from names and per-node records are keyed by name, so two meshes
            // with the same name would collide without this step.
            EnsureUniqueNodeNamesRecursively(info3D.allNodes);
            ApplyFileTransformation(info3D.allNodes);

            if (sourceTransform != null)
                ApplySourceTransform(info3D.allNodes);

            modelCenter_m = GetModelCenter(info3D.allNodes);
            // Bounding boxes are shifted by the model center unless the import option is
            // OriginAtZero, matching how GetNode3DInfo later treats vertices.
            PrepareNodesBboxes(info3D.allNodes, model3DInput.importOption != NM3DObject.ImportOptions.OriginAtZero);
            PreparePointsAttributes(info3D);
            // Blocks until both databases are written, so Assign3DStructure below can open them as
            // viewers.
            CreateModel3DDatabases(info3D, model3DInput);

            structure = Assign3DStructure(info3D);

            info3D.ClearData();
        }

        private void EnsureUniqueNodeNamesRecursively(List<ENode> allNodes)
        {
            // One dictionary is shared across all roots, so names are made unique across the whole
            // tree, not per root.
            var nameHashesDict = new Dictionary<string, int>();
            foreach (var node in allNodes)
                node.EnsureUniqueNames(nameHashesDict);
        }

        private void PrepareNodesBboxes(List<ENode> allNodes, bool centralize)
        {
            foreach (var node in allNodes)
                node.ModifyBBoxWithModelCenterRecursively(modelCenter_m, centralize);
        }

        private void ApplyFileTransformation(List<ENode> allNodes)
        {
            foreach (var node in allNodes)
            {
                // Each root starts with an empty list, so nothing gathered while walking one root
                // carries into the next.
                var nodesData = new List<ECoordSystem3D>();
                node.ApplyFileTransformationRecursively(nodesData);
            }
        }

        private void ApplySourceTransform(List<ENode> allNodes)
        {
            foreach (var node in allNodes)
                node.ApplySourceTransformRecursively(sourceTransform);
        }

        /// <summary>
        /// Opens viewer readers on the databases just written, converts materials and the ENode
        /// tree to Model3DNode, and loads the point-cloud metadata. Both open results are written
        /// into the same res.
        /// </summary>
        private Model3DStructure Assign3DStructure(ParsedInfo info3D)
        {
            string modelName = model3DInput.modelName;

            cb?.Invoke(-1, "Creating database readers for " + modelName);

            bool res;
            pcDatabaseReader = NaviModel.Pointcloud.Database.DatabaseManager.GetConverter(model3DInput.databaseDir, modelName, DatabasePipeline.DatabaseState.viewer, out res, null);
            modelDatabaseReader = new DatabaseModel3D_SQL(model3DInput.databaseDir, modelName, DatabasePipeline.DatabaseState.viewer, out res, model3DInput.logError);

            cb?.Invoke(-1, "Initialize 3D model structure");

            Model3DStructure structure = new Model3DStructure();

            // Materials are converted first because node conversion looks up each mesh's material
            // by name in this list.
            foreach (var mat in info3D.allMaterials)
                structure.allMaterials.Add(mat.ToModel3DMaterial());

            foreach (var enode in info3D.allNodes)
            {
                var node = ConvertToModel3DNode(enode, structure.allMaterials);
                structure.allNodes.Add(node);
            }

            // Loads attribute metadata into the reader so that AttributesInfo is available to
            // coloring and attribute queries.
            pcDatabaseReader.LoadMetadataInfo();

            return structure;
        }

        /// <summary>
        /// Builds a node from its stored record: the id is hashed from the name, and a node with
        /// points gets the material whose MaterialID matches. Each child id is searched in the full
        /// checker list, marked used and converted recursively. A child id with no match is logged
        /// and skipped.
        /// </summary>
        private Model3DNode ConvertToModel3DNode(Node3D node3D, List<E3DModelUtilities.Node3DChecker> allNodes3D, List<IMaterial3D> allMaterials)
        {
            Action<string> logError = model3DInput.logError;

            Model3DNode node = new Model3DNode
            {
                nodeInternalID = UtilMethods.GetUniqueIntHashCode(node3D.Name),
                Name = node3D.Name,
                Points = node3D.Points,
                FaceIndices = node3D.FaceIndices,
                Revision = 0,
            };

            node.AssignLocalBoundingBox(node3D.MinBB, node3D.MaxBB);

            if (node3D.Points > 0)
            {
                // With no match, FirstOrDefault gives null, so Material stays null.
                var mat = allMaterials.Where(x => x.MaterialID == node3D.MaterialID).FirstOrDefault();
                node.Material = mat;
            }

            var childrenNodes = new List<Node3D>(node3D.ChildrenNr);
            foreach (var childID in node3D.Children)
            {
                var allNodes3DTemp = allNodes3D;
                // Linear search per child, so decoding costs about nodes times children
                // comparisons.
                var check = allNodes3DTemp.Where(x => x.node3D.InternalID == childID).FirstOrDefault();
                if (check == null)
                {
                    logError?.Invoke("Failed to decode children nodes of node: " + node3D.Name);
                    continue;
                }

                var c = check.node3D;
                // Marking the child here is what lets DecodeNodes skip it instead of adding it
                // again as a root.
                check.used = true;
                childrenNodes.Add(c);
            }

            var children = new List<INode3D>(node3D.ChildrenNr);
            foreach (var c in childrenNodes)
            {
                var child = ConvertToModel3DNode(c, allNodes3D, allMaterials);
                // Parent is set only on children, so a node returned at the top level of the
                // recursion has no parent.
                child.Parent = node;
                children.Add(child);
            }
            node.ChildrenNodes = children;

            return node;
        }

        /// <summary>
        /// Same conversion for freshly parsed nodes, except that the material is matched by name
        /// instead of id and the ENode's own child list is walked.
        /// </summary>
        private Model3DNode ConvertToModel3DNode(ENode eNode, List<IMaterial3D> allMaterials)
        {
            Model3DNode node = new Model3DNode
            {
                nodeInternalID = UtilMethods.GetUniqueIntHashCode(eNode.Name),
                Name = eNode.Name,
                Points = eNode.Points,
                FaceIndices = eNode.FaceIndices,
                Revision = 0,
            };

            node.AssignLocalBoundingBox(eNode.LocalBoundingBox);

            if (eNode.HasMesh)
            {
                // The first material with that name wins, so materials sharing a name resolve to
                // the same entry.
                var mat = allMaterials.Where(x => x.Name == eNode.mesh.material.Name).FirstOrDefault();
                node.Material = mat;
            }

            var children = new List<INode3D>(eNode.ChildrenNodes.Count);
            foreach (ENode enode in eNode.ChildrenNodes)
            {
                var child = ConvertToModel3DNode(enode, allMaterials);
                child.Parent = node;
                children.Add(child);
            }
            node.ChildrenNodes = children;

            return node;
        }

        /// <summary>
        /// Final steps shared by both load paths. EBO ids are numbered before any draw, and
        /// metadata is loaded into treeHandler before UpdateBoundingBoxes uses its transform for
        /// the world box. dataReadyForGPU is set last, so DrawGL uploads only a complete model.
        /// </summary>
        void MandatoryInitialize()
        {
            cb?.Invoke(-1, "Finalize data for visualization");

            AssignEboIDs();
            LoadMetaData();
            UpdateBoundingBoxes();
            LoadOctreeHierarchy();
            dataReadyForGPU = true;
        }

        /// <summary>
        /// Passes structure.root, a start value of 0 and a running counter to the reader's
        /// hierarchy load, and discards the list it returns. The OctreeLoader created afterwards is
        /// what RetrieveTouchedPoint uses.
        /// </summary>
        private void LoadOctreeHierarchy()
        {
            int counter = 0;
            List<OctreeNodeBasic> nodes;
            pcDatabaseReader.LoadNodesHierarchy(structure.root, 0, ref counter, out nodes);

            structure.octreeLoader = new OctreeLoader(pcDatabaseReader);
        }

        /// <summary>
        /// Adds the two integer attributes that tie each stored point to its mesh and to its
        /// position in that mesh; GetNode3DInfo relies on the second one to rebuild vertex order.
        /// </summary>
        void PreparePointsAttributes(ParsedInfo info)
        {
            /*
             * Each point should have nodeID and pointIdx attributes
             */

            EAttribute attNodeID = new EAttributeInt(DatabaseModel3DUtilities.nodeIDAtt);
            EAttribute attPointIdx = new EAttributeInt(DatabaseModel3DUtilities.pointIdxAtt);
            info.allAttributes.Add(attNodeID);
            info.allAttributes.Add(attPointIdx);

            foreach (var node in info.allNodes)
                AssignNodeIdToPointsRecursively(node);
        }

        /// <summary>
        /// For a mesh with 3 points and id 42, this fills nodeID with 42, 42, 42 and pointIdx with
        /// 0, 1, 2. Both lists are created with a capacity only, so the Adds fill them from empty.
        /// </summary>
        void AssignNodeIdToPointsRecursively(ENode node)
        {
            if (node.HasMesh)
            {
                var mesh = node.mesh;
                var points = node.Points;
                // Entries are replaced, not merged, so any attribute of the same name from the
                // parser is overwritten.
                mesh.attributes[DatabaseModel3DUtilities.nodeIDAtt] = new List<double>(points);
                mesh.attributes[DatabaseModel3DUtilities.pointIdxAtt] = new List<double>(points);

                int id = node.nodeInternalID;
                var nodeID_atts = mesh.attributes[DatabaseModel3DUtilities.nodeIDAtt];
                var pointIdx_atts = mesh.attributes[DatabaseModel3DUtilities.pointIdxAtt];
                for (int i = 0; i < points; i++)
                {
                    nodeID_atts.Add(id);
                    pointIdx_atts.Add(i);
                }
            }

            foreach (ENode n in node.ChildrenNodes)
                AssignNodeIdToPointsRecursively(n);
        }

        /// <summary>
        /// Opens new point-cloud and model database writers, with the point cloud given the node id
        /// attribute, registers the model database as a recent file and fills both, blocking until
        /// they finish. If either writer fails to open, only an error is logged.
        /// </summary>
        void CreateModel3DDatabases(ParsedInfo info, E3DModelUtilities.Model3DInput model3DInput)
        {
            cb?.Invoke(-1, "Creating 3D model databases");

            // Cleared before any writer exists so DatabasesFinished reports false for the whole
            // build.
            databasesReady = false;

            string targetDir = model3DInput.databaseDir;
            string modelName = model3DInput.modelName;
            Action<string> logError = model3DInput.logError;
            var importOptions = NaviModel.Pointcloud.Database.DatabaseManager.GetPointcloudImportOptions(model3DInput.srcTransform);
            DatabasePipeline pcDatabase;
            bool pcDatabaseRes;
            pcDatabase = NaviModel.Pointcloud.Database.DatabaseManager.GetConverter(model3DInput.databaseDir, modelName, DatabasePipeline.DatabaseState.newDb, out pcDatabaseRes, null, importOptions, DatabaseModel3DUtilities.nodeIDAtt);
            DatabaseModel3DPipeline modelDatabase;
            bool modelDatabaseRes;
            modelDatabase = new DatabaseModel3D_SQL(targetDir, modelName, DatabasePipeline.DatabaseState.newDb, out modelDatabaseRes, logError);

            if (pcDatabaseRes && modelDatabaseRes)
            {
                RecentMenu.AddRecent(RecentMenu.RecentMenuTypes.RecentFiles, modelDatabase.GetDatabaseFilepath(), true);

                // The tokens are kept before storing starts so AbortDatabasesCreation can cancel a
                // build that is still running.
                pcDatabaseCreationToken = pcDatabase.GetCancellationToken;
                modelDatabaseCreationToken = modelDatabase.GetCancellationToken;
                StoreInfoInDBsAndWaitUntilTheyFinish(info, pcDatabase, modelDatabase, modelName);
            }
            else
                logError?.Invoke("Failed to create the database writers");

            databasesReady = true;
        }

        /// <summary>
        /// The point cloud is written first and must finish before the model database is filled,
        /// because each node's row links are read back from the finished point-cloud database.
        /// Materials have their textures copied beside the model database and get ids hashed from
        /// their names.
        /// </summary>
        void StoreInfoInDBsAndWaitUntilTheyFinish(ParsedInfo info, DatabasePipeline pcDatabase, DatabaseModel3DPipeline modelDatabase, string modelName, Action<string, string, float> progressRegister = null)
        {
            var attInfo = new AttributesInfo(info.allAttributes);
            pcDatabase.ExecutePipeline(attInfo, progressRegister);
            pcDatabase.AddProviderSource(info);
            int srcID;
            // The srcID returned here is stamped on every record written below.
            pcDatabase.StoreSource(modelName, out srcID);
            modelDatabase.ExecutePipeline(modelCenter_m, progressRegister);

            foreach (var mat in info.allMaterials)
            {
                string targetDir = modelDatabase.DatabaseDir;
                // The material's paths are overwritten with the copied, project-relative paths, or
                // with an empty string when no texture could be copied.
                mat.TexPath = SaveTextureFiles(mat.TexPath, targetDir);
                mat.TexBumpPath = SaveTextureFiles(mat.TexBumpPath, targetDir);

                var dbMat = new DatabaseModel3DUtilities.Material3D
                {
                    Name = mat.Name,
                    TexPath = mat.TexPath,
                    TexBumpPath = mat.TexBumpPath,
                    AmbientRGBA = mat.AmbientRGBA,
                    DiffuseRGBA = mat.DiffuseRGBA,
                    SpecularRGBA = mat.SpecularRGBA,
                    Shininess = mat.Shininess,
                    MaterialID = UtilMethods.GetUniqueIntHashCode(mat.Name),
                    Revision = 0,
                };

                modelDatabase.AddMaterial(dbMat, false);
            }

            cb?.Invoke(-1, "Pointcloud database is being created");

            // Keyed by node name and filled with every record written for each mesh, so the model
            // database step can find which point-cloud nodes hold that mesh.
            var recordsPerNode = new Dictionary<string, List<DatabaseRecord>>();
            var allNodes = info.allNodes;
            foreach (var n in allNodes)
                InsertInPointcloudDatabaseRecursively(pcDatabase, srcID, n, recordsPerNode);
            pcDatabase.onDone(info);
            // The model database step reads nodeInternalID from these records, so it starts only
            // after this wait returns.
            pcDatabase.WaitToFinish();

            cb?.Invoke(-1, "Model 3D database is being created");

            {
                bool res;
                // The local variable is reused for a viewer on the finished database so rows can
                // be queried; that viewer is closed once all nodes are added.
                pcDatabase = NaviModel.Pointcloud.Database.DatabaseManager.GetConverter(model3DInput.databaseDir, modelName, DatabasePipeline.DatabaseState.viewer, out res, null);
                res &= pcDatabase.LoadMetadataInfo();
            }
            foreach (var n in allNodes)
                InsertInModel3DDatabaseRecursively(pcDatabase, modelDatabase, srcID, n, recordsPerNode);
            modelDatabase.onDone();
            pcDatabase.CloseDatabase();

            // Returns only when the model database writer is done, which is what makes
            // CreateModel3DDatabases blocking.
            modelDatabase.WaitToFinish();
        }

        /// <summary>
        /// Builds each node's record. A mesh node also gets a map from every point-cloud internal
        /// id that holds some of its points to the rows whose node id attribute equals this node's
        /// id. A node without a mesh is stored with an empty map. Children follow recursively in
        /// the same depth-first order.
        /// </summary>
        private void InsertInModel3DDatabaseRecursively(DatabasePipeline pcDatabase, DatabaseModel3DPipeline modelDatabase, int srcID, ENode node, Dictionary<string, List<DatabaseRecord>> recordsPerNode)
        {
            var node3D = node.ToNode3D();
            node3D.PointcloudInternalIDsAndRowsPair = new Dictionary<long, HashSet<int>>(0);

            if (node.HasMesh)
            {
                // Throws KeyNotFoundException if InsertInPointcloudDatabaseRecursively did not
                // register this mesh's name.
                var records = recordsPerNode[node.Name];

                // A HashSet, so each point-cloud internal id is queried once however many of the
                // mesh's records share it.
                HashSet<long> pointcloudInternalIDs = new HashSet<long>();
                foreach (var r in records)
                     pointcloudInternalIDs.Add(r.nodeInternalID);

                foreach (var pointcloudInternalID in pointcloudInternalIDs)
                {
                    var pointcloudInternalIDAndRows = pcDatabase.GetRowsOfInternalIDAccordingToAttributeValue(pointcloudInternalID, DatabaseModel3DUtilities.nodeIDAtt, node3D.InternalID);
                    node3D.PointcloudInternalIDsAndRowsPair.Add(pointcloudInternalID, pointcloudInternalIDAndRows);
                }
            }

            modelDatabase.AddNodes(node3D, false);

            foreach (ENode n in node.ChildrenNodes)
                InsertInModel3DDatabaseRecursively(pcDatabase, modelDatabase, srcID, n, recordsPerNode);
        }

        /// <summary>
        /// Copies a texture into databaseDir and returns its path relative to the project folder. A
        /// null or missing path, or a failed copy, gives an empty string; a failed copy is also
        /// logged.
        /// </summary>
        private string SaveTextureFiles(string texturePath, string databaseDir)
        {
            Action<string> logError = model3DInput.logError;
            if (texturePath != null && File.Exists(texturePath))
            {
                try
                {
                    string fileName = Path.GetFileName(texturePath);
                    string targetPath = Path.Combine(databaseDir, fileName);
                    // A texture already there (shared by another material, or from an earlier
                    // import) is replaced; one that already is the target is kept as it is.
                    if (Path.GetFullPath(texturePath) != Path.GetFullPath(targetPath))
                        File.Copy(texturePath, targetPath, true);

                    // StoreTexturesInGPU turns this relative path back into an absolute one
                    // against the same project folder.
                    var projectDir = GlobalSingleton.DataModel.getProjectFolder();
                    return PathTool.getRelativePath(targetPath, projectDir);
                }
                catch (Exception e)
                {
                    logError?.Invoke("Failed to copy texture file: " + texturePath + " with this error message: " + e.Message);
                }
            }

            return "";
        }
        
        /// <summary>
        /// Streams one mesh's vertices into the point-cloud writer through an 800-point buffer with
        /// one attribute slot per mesh attribute. Example: a mesh of 2000 vertices flushes at 800
        /// and 1600 inside the loop, and the last 400 after it.
        /// </summary>
        private void InsertInPointcloudDatabaseRecursively(DatabasePipeline pcDatabase, int srcID, ENode node, Dictionary<string, List<DatabaseRecord>> recordsPerNode)
        {
            if (node.HasMesh)
            {
                recordsPerNode[node.Name] = new List<DatabaseRecord>();

                var mesh = node.mesh;
                double[] vertices = mesh.vertices;
                var attributes = mesh.attributes;
                AttributesInfo atInfo = pcDatabase.attributesInfo;

                int numberOfAttributes = attributes.Count;
                var pb = new LoaderPointsBuffer(800, numberOfAttributes);
                // Vertices are flat x, y, z triples, so vertex i sits at elements 3i to 3i+2.
                for (int i = 0, end = vertices.Length / 3; i < end; i++)
                {
                    double x = vertices[i * 3 + 0];
                    double y = vertices[i * 3 + 1];
                    double z = vertices[i * 3 + 2];

                    pb.XArray[pb.Counter] = x;
                    pb.YArray[pb.Counter] = y;
                    pb.ZArray[pb.Counter] = z;
                    int attID = 0;
                    // Values are copied in the dictionary's value order, and AddRecordsInBuffer
                    // writes slot j into Attributes_Excl_XYZ[j], so both orders must agree.
                    foreach (var att in attributes.Values)
                        pb.AttributesArray[pb.Counter][attID++] = att[i];

                    if (++pb.Counter >= pb.Capacity)
                    {
                        AddRecordsInBuffer(pcDatabase, pb, atInfo, srcID, recordsPerNode[node.Name]);
                        // Resetting the counter reuses the same arrays; this works because
                        // AddRecordsInBuffer copies every value into a new record.
                        pb.Counter = 0;
                    }
                }

                if (pb.Counter > 0)
                    AddRecordsInBuffer(pcDatabase, pb, atInfo, srcID, recordsPerNode[node.Name]);
            }

            foreach (ENode n in node.ChildrenNodes)
                InsertInPointcloudDatabaseRecursively(pcDatabase, srcID, n, recordsPerNode);
        }

        /// <summary>
        /// Creates one record per buffered point, all sharing an AttributesBuffer sized to the fill
        /// count, with row i used for point i. Each record gets the source id and every non-XYZ
        /// attribute, then goes to the writer and is also kept in the node's list.
        /// </summary>
        private void AddRecordsInBuffer(DatabasePipeline pcDatabase, LoaderPointsBuffer pb, AttributesInfo attributesInfo, int srcID, List<DatabaseRecord> nodeRecords)
        {
            AttributesBuffer attBuffer = new AttributesBuffer(pb.Counter, attributesInfo);
            for (int i = 0; i < pb.Counter; i++)
            {
                DatabaseRecord record = new DatabaseRecord(pb.XArray[i], pb.YArray[i], pb.ZArray[i], attBuffer, i);
                record.sourceID = srcID;
                for (int j = 0; j < attributesInfo.Attributes_Excl_XYZ.Count; j++)
                    attributesInfo.Attributes_Excl_XYZ[j].SetValueAsDouble(record, pb.AttributesArray[i][j]);
                
                pcDatabase.AddRecords(record, true);
                nodeRecords.Add(record);
            }
        }

        EVector3D GetModelCenter(List<ENode> allNodes)
        {
            // The helper's result holds x, y and z in its first three elements.
            double[] res = E3DModelUtilities.FindAbsolutePositionFor3DModel(allNodes);
            return new EVector3D(res[0], res[1], res[2]);
        }

        /// <summary>
        /// Numbers meshes 0, 1, 2 and so on, depth-first across all roots; nodes without a mesh get
        /// no id. DrawNode uses the id as its index into indicesBufferIDs, which StoreInfoInGPU
        /// fills in the same walk order.
        /// </summary>
        void AssignEboIDs()
        {
            int eboID = 0;
            foreach (Model3DNode node in structure.allNodes)
                AssignEboIDsRecursively(node, ref eboID);
        }

        void AssignEboIDsRecursively(Model3DNode node, ref int eboID)
        {
            if (node.HasMesh)
            {
                node.EboID = eboID;
                eboID++;
            }

            foreach (Model3DNode child in node.ChildrenNodes)
                AssignEboIDsRecursively(child, ref eboID);
        }

        /// <summary>
        /// Rebuilds the local total box from each root's hierarchy box, then refreshes the world
        /// box. Call it after nodes or the tree handler's transform change.
        /// </summary>
        public void UpdateBoundingBoxes()
        {
            localTotalHierarchyBox.Reset();

            for (int i = 0; i < structure.allNodes.Count; i++)
            {
                var bbox = E3DModelUtilities.GetHierachyBBoxOfNode(structure.allNodes[i]);
                localTotalHierarchyBox.Add(bbox);
            }

            UpdateWorldBox();
        }

        /// <summary>
        /// Builds a coordinate system from the tree handler's scale, negated rotations and
        /// translation. It maps the eight corners (24 doubles) of the local box through that system
        /// and takes their bounding box. An invalid local box leaves worldBox_cm reset and empty.
        /// </summary>
        public void UpdateWorldBox()
        {
            ECoordSystem3D coord = new ECoordSystem3D();
            var sx = treeHandler.ScaleX;
            var sy = treeHandler.ScaleY;
            var sz = treeHandler.ScaleZ;
            coord.Scale(sx, sy, sz);
            coord.Rotate(-treeHandler.RotX_deg,coord.X);
            coord.Rotate(-treeHandler.RotY_deg,coord.Y);
            coord.Rotate(-treeHandler.RotZ_deg,coord.Z);
            var tx = treeHandler.TransX_cm;
            var ty = treeHandler.TransY_cm;
            var tz = treeHandler.TransZ_cm;
            coord.Translate(tx, ty, tz);

            worldBox_cm.Reset();
            if (localTotalHierarchyBox.IsValid)
            {
                var corners = new double[24];
                var newCorners = new double[24];
                localTotalHierarchyBox.GetCorners(corners);
                coord.TransformC2P(corners, newCorners);
                worldBox_cm.Add(newCorners);
            }
        }

        #region VBOs

        /// <summary>
        /// Returns positions in centimetres, three floats per vertex, for every mesh in depth-first
        /// order; each mesh costs one database read.
        /// </summary>
        public List<float> GetVBO()
        {
            List<float> vbo = new List<float>();
            foreach (INode3D node in structure.allNodes)
                CollectInfoRecursivelyVBO(node, vbo);

            return vbo;
        }

        void CollectInfoRecursivelyVBO(INode3D node, List<float> vbo)
        {
            if (node.HasMesh)
            {
                var node3D = GetNode3DInfo(node.nodeInternalID, VerticesRequest.Scaled_cm);
                double[] vertices = node3D.Vertices;

                int vertexSize = vertices.Length / 3;
                for (int i = 0; i < vertexSize; i++)
                {
                    float x = (float)vertices[i * 3 + 0];
                    float y = (float)vertices[i * 3 + 1];
                    float z = (float)vertices[i * 3 + 2];
                    vbo.Add(x);
                    vbo.Add(y);
                    vbo.Add(z);
                }
            }

            foreach (INode3D child in node.ChildrenNodes)
                CollectInfoRecursivelyVBO(child, vbo);
        }

        /// <summary>
        /// Normals are appended as stored, in the same mesh order as GetVBO.
        /// </summary>
        public List<float> GetNBO()
        {
            List<float> nbo = new List<float>();
            foreach (INode3D node in structure.allNodes)
                CollectInfoRecursivelyNBO(node, nbo);

            return nbo;
        }

        void CollectInfoRecursivelyNBO(INode3D node, List<float> nbo)
        {
            if (node.HasMesh)
            {
                var node3D = GetNode3DInfo(node.nodeInternalID, VerticesRequest.Raw);
                nbo.AddRange(node3D.Normals);
            }

            foreach (INode3D child in node.ChildrenNodes)
                CollectInfoRecursivelyNBO(child, nbo);
        }

        public List<float> GetUVBO()
        {
            List<float> uvbo = new List<float>();
            foreach (INode3D node in structure.allNodes)
                CollectInfoRecursivelyUVBO(node, uvbo);

            return uvbo;
        }

        void CollectInfoRecursivelyUVBO(INode3D node, List<float> uvbo)
        {
            if (node.HasMesh)
            {
                var node3D = GetNode3DInfo(node.nodeInternalID, VerticesRequest.Raw);
                uvbo.AddRange(node3D.UVs);
            }

            foreach (INode3D child in node.ChildrenNodes)
                CollectInfoRecursivelyUVBO(child, uvbo);
        }

        /// <summary>
        /// Each mesh gets its own index array, offset by the vertex count of all meshes before it.
        /// Example: after a first mesh of 100 points, the second mesh's index 0 becomes 100.
        /// </summary>
        public List<uint[]> GetEBOs()
        {
            List<uint[]> ebos = new List<uint[]>();
            int faceIdxStep = 0;

            foreach (INode3D node in structure.allNodes)
                CollectInfoRecursivelyEBOs(node, ebos, ref faceIdxStep);

            return ebos;
        }

        void CollectInfoRecursivelyEBOs(INode3D node, List<uint[]> ebos, ref int faceIdxStep)
        {
            if (node.HasMesh)
            {
                var node3D = GetNode3DInfo(node.nodeInternalID, VerticesRequest.Raw);

                int pointsNr = node.Points;
                var intArr = node3D.Faces;
                var copy = new uint[intArr.Length];
                for (int i = 0; i < copy.Length; i++)
                    copy[i] = intArr[i] + (uint)faceIdxStep;

                ebos.Add(copy);
                faceIdxStep += pointsNr;
            }

            foreach (INode3D child in node.ChildrenNodes)
                CollectInfoRecursivelyEBOs(child, ebos, ref faceIdxStep);
        }

        /// <summary>
        /// Fills the parallel lists in material order, one entry per material in each list; a
        /// missing texture gives an empty byte array so the indices stay aligned.
        /// </summary>
        public void GetMaterialsInfo(List<string> names, List<float[]> ambients, List<float[]> diffuses, List<float[]> speculars, List<float> shininesses, List<byte[]> texturesInBytes)
        {
            foreach (var mat in structure.allMaterials)
            {
                string name = mat.Name;
                names.Add(name);

                string texturePath = mat.TexPath;
                if (texturePath != null && !string.IsNullOrWhiteSpace(texturePath) && File.Exists(texturePath))
                {
                    var texBytes = File.ReadAllBytes(texturePath);
                    texturesInBytes.Add(texBytes);
                }
                else
                    texturesInBytes.Add(new byte[0]);

                float[] amb = mat.AmbientRGBA;
                float[] dif = mat.DiffuseRGBA;
                float[] spec = mat.SpecularRGBA;

                ambients.Add(amb);
                diffuses.Add(dif);
                speculars.Add(spec);
                shininesses.Add(mat.Shininess);
            }
        }

        #endregion

        #region GPU

        /// <summary>
        /// Returns early when vertexBufferID is 0, since that means nothing was uploaded. Otherwise
        /// it deletes every index buffer and the six fixed buffers in one call, zeroes their ids so
        /// DrawGL uploads again, and deletes all textures listed in texturesIDs.
        /// </summary>
        private void DeleteBuffers()
        {
            if (allVBOs == null)
                return;

            if (allVBOs.vertexBufferID == 0)
                return;

            // With 3 meshes the array holds 3 + 6 = 9 ids: the index buffers first, then the
            // vertex, normal, uv and three color buffers.
            int totalSize = allVBOs.indicesBufferIDs.Count + 6;
            var deleteBuffs = new int[totalSize];
            int idx = 0;
            for (int i = 0; i < allVBOs.indicesBufferIDs.Count; i++)
                deleteBuffs[idx++] = allVBOs.indicesBufferIDs[i];

            deleteBuffs[idx++] = allVBOs.vertexBufferID;
            deleteBuffs[idx++] = allVBOs.normalBufferID;
            deleteBuffs[idx++] = allVBOs.uvBufferID;
            deleteBuffs[idx++] = allVBOs.diffColorID;
            deleteBuffs[idx++] = allVBOs.ambColorID;
            deleteBuffs[idx++] = allVBOs.specColorID;
            eGl.DeleteBuffers(totalSize, deleteBuffs);

            allVBOs.vertexBufferID = 0;
            allVBOs.normalBufferID = 0;
            allVBOs.uvBufferID = 0;
            allVBOs.diffColorID = 0;
            allVBOs.ambColorID = 0;
            allVBOs.specColorID = 0;
            for (int i = 0; i < allVBOs.indicesBufferIDs.Count; i++)
                allVBOs.indicesBufferIDs[i] = 0;

            int sizeTextures = allVBOs.texturesIDs.Count;
            var textureIDs = new int[sizeTextures];
            int texID = 0;
            for (int i = 0; i < sizeTextures; i++)
                textureIDs[texID++] = allVBOs.texturesIDs.ElementAt(i).Value;
            GL.DeleteTextures(sizeTextures, textureIDs);
        }

        /// <summary>
        /// The first draw after loading uploads the geometry once dataReadyForGPU is set; before
        /// that an empty error list is returned. Errors from each stage are collected instead of
        /// thrown. The matrix push and pop keep the model's transform from reaching later drawing.
        /// </summary>
        public List<string> DrawGL(GLParameters glp, bool isSelected, bool drawNormals, bool applyTextures, float alphaValue, CType colorType, float[] solidColor)
        {
            var errors = new List<string>();

            if (allVBOs.vertexBufferID == 0)
            {
                if (dataReadyForGPU)
                    StoreInfoInGPU();
                else
                    return errors;
            }

            eGl.PushMatrix();

            {
                // The shader is loaded on first use; RenderEachNode draws nothing if it is still
                // null.
                if (ShadersManager.modelShader == null)
                    ShadersManager.LoadModels3DShader();
            }

            ApplyMetaDataTransformation(glp, isSelected, errors);
            RenderEachNode(glp, errors, drawNormals, applyTextures, alphaValue, colorType, solidColor);
            
            eGl.PopMatrix();

            return errors;
        }

        /// <summary>
        /// Draws the coordinate axes when the model is selected, then applies the tree handler's
        /// scale, X, Y and Z rotations and translation to the current matrix. A failure is added to
        /// errors and drawing goes on.
        /// </summary>
        void ApplyMetaDataTransformation(GLParameters glp, bool isSelected, List<string> errors)
        {
            try
            {
                if (isSelected)
                {
                    bool normalize = true;
                    double size = 100;
                    glp.DrawCoordinateSystem(normalize, size);
                }

                double sx = treeHandler.ScaleX, sy = treeHandler.ScaleY, sz = treeHandler.ScaleZ;
                eGl.Scale(sx, sy, sz);

                double rx = treeHandler.RotX_deg, ry = treeHandler.RotY_deg, rz = treeHandler.RotZ_deg;
                eGl.Rotate(rx, 1.0, 0.0, 0.0);
                eGl.Rotate(ry, 0.0, 1.0, 0.0);
                eGl.Rotate(rz, 0.0, 0.0, 1.0);

                double tlx = treeHandler.TransX_cm, tly = treeHandler.TransY_cm, tlz = treeHandler.TransZ_cm;
                eGl.glTranslate(tlx, tly, tlz);
            }
            catch (Exception e)
            {
                errors.Add(string.Format("Failed to applied metaData manipulation with this message: {0}", e).ToString());
            }
        }

        void RenderEachNode(GLParameters glp, List<string> errors, bool drawNormals, bool applyTextures, float alphaValue, CType colorType, float[] solidColor)
        {
            try
            {
                var rootNodes = structure.allNodes;
                // Nothing is drawn, not even bounding boxes, when there are no roots or no shader.
                if (rootNodes.Count > 0 && ShadersManager.modelShader != null)
                {
                    ShadersManager.modelShader.Start();

                    // The view position uniforms get the camera position, and the light position
                    // uniforms get the camera's m_CamZ vector.
                    var camPos = glp.Camera.PositionENZ_cm;
                    ShadersManager.modelShader.SetUniform("ViewPosX", (float)camPos.X);
                    ShadersManager.modelShader.SetUniform("ViewPosY", (float)camPos.Y);
                    ShadersManager.modelShader.SetUniform("ViewPosZ", (float)camPos.Z);

                    ShadersManager.modelShader.SetUniform("lightPosX", (float)glp.Camera.m_CamZ.X);
                    ShadersManager.modelShader.SetUniform("lightPosY", (float)glp.Camera.m_CamZ.Y);
                    ShadersManager.modelShader.SetUniform("lightPosZ", (float)glp.Camera.m_CamZ.Z);

                    for (int i = 0; i < rootNodes.Count; i++)
                    {
                        INode3D root = rootNodes[i];
                        if (root.IsVisible)
                            DrawNode(glp, root, errors, alphaValue, colorType, solidColor, applyTextures);
                    }

                    ShadersManager.modelShader.Stop();

                    // Bounding boxes, and normals when asked for, are drawn after the shader
                    // stops, for every root whether visible or not.
                    DrawExtraInfo(glp, rootNodes, drawNormals);
                }
            }
            catch (Exception e)
            {
                errors.Add(string.Format("Failed to render the nodes with this message: {0}", e).ToString());
            }
        }

        void DrawExtraInfo(GLParameters glp, List<INode3D> rootNodes, bool drawNormals)
        {
            for (int i = 0; i < rootNodes.Count; i++)
            {
                INode3D root = rootNodes[i];
                DrawLocalBoundingBoxes(glp, root);

                if (drawNormals)
                    DrawNormals(root);
            }
        }

        /// <summary>
        /// Saves the current model-view matrix as the node's PivotCS and applies the node's own
        /// manipulation, then draws the mesh if there is one. Visible children are drawn under that
        /// same matrix, so they inherit this node's transform. Finally the saved matrix is
        /// restored.
        /// </summary>
        void DrawNode(GLParameters glp, INode3D node, List<string> errors, float alphaValue, CType colorType, float[] solidColor, bool applyTextures)
        {
            try
            {
                double[] currentModelView = eGl.GetModelViewMatrix();
                node.PivotCS = currentModelView;
                GotoMatrix(node);

                if (node.HasMesh)
                {
                    IMaterial3D mat = node.Material;

                    {
                        // The alpha argument replaces each color's fourth component; the white
                        // fallback is used when mat is null.
                        var color = colorType == CType.Solid ? solidColor : mat.AmbientRGBA;
                        ShadersManager.modelShader.SetUniform("ambCol", mat != null ? new float[] { color[0], color[1], color[2], alphaValue } : new float[] { 1, 1, 1, alphaValue }, 4);
                        color = colorType == CType.Solid ? solidColor : mat.DiffuseRGBA;
                        ShadersManager.modelShader.SetUniform("difCol", mat != null ? new float[] { color[0], color[1], color[2], alphaValue } : new float[] { 1, 1, 1, alphaValue }, 4);
                        color = colorType == CType.Solid ? solidColor : mat.SpecularRGBA;
                        ShadersManager.modelShader.SetUniform("specCol", mat != null ? new float[] { color[0], color[1], color[2], alphaValue } : new float[] { 1, 1, 1, alphaValue }, 4);
                        ShadersManager.modelShader.SetUniform("shine", mat != null ? mat.Shininess : 0);
                    }

                    eGl.PushMatrix();
                    // Texture and enable state are pushed so EnableTexture2D does not stay on
                    // after this node.
                    eGl.PushAttributes(eGl.AttributeMask.TextureBit, eGl.AttributeMask.EnableBit);
                    eGl.EnableTexture2D();
                    {
                        ShadersManager.modelShader.SetUniformMat4x4("modelViewMatrix", eGl.GetModelViewMatrixF(), false);
                        ShadersManager.modelShader.SetUniformMat4x4("projectionMatrix", eGl.GetModelProjectionMatrixF(), false);

                        // Each optional attribute buffer is bound only if it was created, since an
                        // id of 0 means it is absent.
                        if (allVBOs.normalBufferID != 0)
                        {
                            GL.BindBuffer(BufferTarget.ArrayBuffer, allVBOs.normalBufferID);
                            int normalLoc = eGl.GetAttribLocation(ShadersManager.modelShader, "normalAtt");
                            GL.EnableVertexAttribArray(normalLoc);
                            GL.VertexAttribPointer(normalLoc, 3, VertexAttribPointerType.Float, false, 12, IntPtr.Zero);

                            eGl.ResetBinding(BufferTarget.ArrayBuffer);
                        }

                        if (allVBOs.uvBufferID != 0)
                        {
                            GL.BindBuffer(BufferTarget.ArrayBuffer, allVBOs.uvBufferID);
                            int uvLoc = eGl.GetAttribLocation(ShadersManager.modelShader, "uvAtt");
                            GL.EnableVertexAttribArray(uvLoc);
                            GL.VertexAttribPointer(uvLoc, 3, VertexAttribPointerType.Float, false, 12, IntPtr.Zero);

                            eGl.ResetBinding(BufferTarget.ArrayBuffer);
                        }

                        // disabledMaterial is 0 only for CType.Material; every other mode sets it
                        // to 1.
                        if (colorType == CType.Material)
                            ShadersManager.modelShader.SetUniform("disabledMaterial", 0);
                        else
                            ShadersManager.modelShader.SetUniform("disabledMaterial", 1);

                        if (allVBOs.diffColorID != 0)
                        {
                            GL.BindBuffer(BufferTarget.ArrayBuffer, allVBOs.diffColorID);
                            int diffLoc = eGl.GetAttribLocation(ShadersManager.modelShader, "diffAtt");
                            GL.EnableVertexAttribArray(diffLoc);
                            GL.VertexAttribPointer(diffLoc, 4, VertexAttribPointerType.Float, false, 16, IntPtr.Zero);

                            eGl.ResetBinding(BufferTarget.ArrayBuffer);
                        }

                        if (allVBOs.ambColorID != 0)
                        {
                            GL.BindBuffer(BufferTarget.ArrayBuffer, allVBOs.ambColorID);
                            int ambLoc = eGl.GetAttribLocation(ShadersManager.modelShader, "ambAtt");
                            GL.EnableVertexAttribArray(ambLoc);
                            GL.VertexAttribPointer(ambLoc, 4, VertexAttribPointerType.Float, false, 16, IntPtr.Zero);

                            eGl.ResetBinding(BufferTarget.ArrayBuffer);
                        }

                        if (allVBOs.specColorID != 0)
                        {
                            GL.BindBuffer(BufferTarget.ArrayBuffer, allVBOs.specColorID);
                            int specLoc = eGl.GetAttribLocation(ShadersManager.modelShader, "specAtt");
                            GL.EnableVertexAttribArray(specLoc);
                            GL.VertexAttribPointer(specLoc, 4, VertexAttribPointerType.Float, false, 16, IntPtr.Zero);

                            eGl.ResetBinding(BufferTarget.ArrayBuffer);
                        }

                        // A texture is bound only when textures are on and one was uploaded under
                        // this material's name.
                        if (applyTextures && allVBOs.texturesIDs.Count > 0 && allVBOs.texturesIDs.ContainsKey(mat.Name))
                        {
                            ShadersManager.modelShader.SetUniform("activeTexture", 1);
                            ShadersManager.modelShader.SetUniform("texture0", 0);
                            GL.ActiveTexture(TextureUnit.Texture0);
                            GL.BindTexture(TextureTarget.Texture2D, allVBOs.texturesIDs[mat.Name]);
                        }
                        else
                            ShadersManager.modelShader.SetUniform("activeTexture", 0);

                        GL.BindBuffer(BufferTarget.ArrayBuffer, allVBOs.vertexBufferID);
                        int posLoc = eGl.GetAttribLocation(ShadersManager.modelShader, "positionAtt");
                        GL.EnableVertexAttribArray(posLoc);
                        GL.VertexAttribPointer(posLoc, 3, VertexAttribPointerType.Float, false, 12, IntPtr.Zero);

                        eGl.ResetBinding(BufferTarget.ArrayBuffer);

                        // node.EboID picks this mesh's index buffer, and FaceIndices is the number
                        // of elements drawn from it.
                        GL.BindBuffer(BufferTarget.ElementArrayBuffer, allVBOs.indicesBufferIDs[node.EboID]);
                        GL.DrawElements(PrimitiveType.Triangles, node.FaceIndices, DrawElementsType.UnsignedInt, IntPtr.Zero);

                        eGl.ResetBinding(BufferTarget.ElementArrayBuffer);

                        // Disabling all six attribute arrays keeps a buffer bound for this node
                        // from feeding the next draw.
                        eGl.DisableAttributes(ShadersManager.modelShader, new List<string>() { "positionAtt", "normalAtt", "uvAtt", "diffAtt", "ambAtt", "specAtt" });
                    }
                    eGl.PopAttributes();
                    eGl.PopMatrix();
                }

                for (int i = 0; i < node.ChildrenNodes.Count; i++)
                {
                    INode3D child = node.ChildrenNodes[i];
                    if (child.IsVisible)
                        DrawNode(glp, child, errors, alphaValue, colorType, solidColor, applyTextures);
                }

                // Restoring the saved matrix undoes GotoMatrix, so the next sibling starts from
                // the parent's transform.
                eGl.LoadMatrix(currentModelView);
            }
            catch (Exception e)
            {
                errors.Add(string.Format("Failed to render {0} node with this message: {1}", node.Name, e).ToString());
            }
        }

        /// <summary>
        /// Applies the node's translation, then its X, Y and Z rotations, then its scale, in that
        /// call order.
        /// </summary>
        private void GotoMatrix(INode3D node)
        {
            UserDefinedTransformation metadataTransf = node.Manipulation;

            eGl.glTranslate(metadataTransf.TransX_cm, metadataTransf.TransY_cm, metadataTransf.TransZ_cm);
            eGl.Rotate(metadataTransf.RotX_deg, 1.0, 0.0, 0.0);
            eGl.Rotate(metadataTransf.RotY_deg, 0.0, 1.0, 0.0);
            eGl.Rotate(metadataTransf.RotZ_deg, 0.0, 0.0, 1.0);
            eGl.Scale(metadataTransf.ScaleX, metadataTransf.ScaleY, metadataTransf.ScaleZ);
        }

        #endregion

        #region Common


        /// <summary>
        /// Gathers all meshes' positions, normals, UVs and offset index arrays on the calling
        /// thread, then queues the GL uploads through MF_BeginInvoke. vertexBufferID stays 0 until
        /// the queued work has run.
        /// </summary>
        void StoreInfoInGPU()
        {
            var allNodes = structure.allNodes;
            var allVertices = new List<float>();
            var allNormals = new List<float>();
            var allUVs = new List<float>();
            var allFinalIndices = new List<uint[]>();

            int faceIdxStep = 0;
            foreach (var node in allNodes)
                CollectInfoFromENodes(node, allVertices, allNormals, allUVs, allFinalIndices, ref faceIdxStep);

            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => 
            { 
                eGl.StoreVertexDataInGPU(ref allVBOs.vertexBufferID, allVertices.ToArray(), BufferUsageHint.StaticDraw);
                eGl.StoreVertexDataInGPU(ref allVBOs.normalBufferID, allNormals.ToArray(), BufferUsageHint.StaticDraw);
                eGl.StoreVertexDataInGPU(ref allVBOs.uvBufferID, allUVs.ToArray(), BufferUsageHint.StaticDraw);

                // One index buffer per mesh is appended to indicesBufferIDs, in the walk order
                // that AssignEboIDs numbered.
                foreach (var finalIndices in allFinalIndices)
                    eGl.StoreElementDataInGPU(allVBOs.indicesBufferIDs, finalIndices, BufferUsageHint.StaticDraw);

                StoreTexturesInGPU();
            }));
        }

        /// <summary>
        /// Uploads one texture per material whose resolved path exists and whose pixels load with a
        /// positive size, storing its id under the material name. Materials sharing a name keep the
        /// last upload.
        /// </summary>
        void StoreTexturesInGPU()
        {
            foreach (var mat in structure.allMaterials)
            {
                string texturePath = mat.TexPath;
                texturePath = Alvetro.Common.Utils.PathTool.getAbsolutePath(GlobalSingleton.DataModel.getProjectFolder(), texturePath);
                if (texturePath != null && !string.IsNullOrWhiteSpace(texturePath) && File.Exists(texturePath))
                {
                    int width = 0;
                    int height = 0;
                    int[] intPixels = GLTexture.loadPixels(texturePath, ref width, ref height);
                    // A failed pixel load or a zero size skips the material, so it draws without a
                    // texture.
                    if (intPixels != null && width > 0 && height > 0)
                    {
                        eGl.PushAttributes(eGl.AttributeMask.TextureBit);
                        {
                            var texObject = GL.GenTexture();
                            GL.BindTexture(TextureTarget.Texture2D, texObject);
                            eGl.Texture2DWrap(eGl.eTextureWrapMode.Repeat);
                            eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);
                            eGl.TexImage2DAlpha(width, height, intPixels);
                            allVBOs.texturesIDs[mat.Name] = texObject;
                        }
                        eGl.PopAttributes();
                    }
                }
            }
        }

        /// <summary>
        /// Meshes whose database info is not valid are skipped, which also leaves them out of the
        /// index offset. Example: a first mesh of 300 floats (100 vertices) moves the next mesh's
        /// indices up by 100.
        /// </summary>
        void CollectInfoFromENodes(INode3D node, List<float> allVertices, List<float> allNormals, List<float> allUVs, List<uint[]> allFinalIndices, ref int faceIdxStep)
        {
            if (node.HasMesh)
            {
                var node3D = GetNode3DInfo(node.nodeInternalID, VerticesRequest.Scaled_cm);
                if (node3D.IsValid())
                {
                    var vertices = node3D.Vertices;
                    var faces = node3D.Faces;

                    for (int i = 0; i < vertices.Length; i++)
                        allVertices.Add((float)vertices[i]);

                    allNormals.AddRange(node3D.Normals);
                    allUVs.AddRange(node3D.UVs);

                    var copy = new uint[faces.Length];
                    for (int i = 0; i < copy.Length; i++)
                        copy[i] = faces[i] + (uint)faceIdxStep;

                    faceIdxStep += vertices.Length / 3;
                    allFinalIndices.Add(copy);
                }
            }

            var children = node.GetChildrenNodes();
            foreach (INode3D child in children)
                CollectInfoFromENodes(child, allVertices, allNormals, allUVs, allFinalIndices, ref faceIdxStep);
        }

        /// <summary>
        /// Example: a vertex x of 105 m with a center x of 100 and scale 100 gives 500, in
        /// centimetres relative to the center.
        /// </summary>
        double[] CentralizeVerticesAndScale(double[] vertices, double scale = 1.0)
        {
            var vSize = vertices.Length / 3;
            var newVertices = new double[vertices.Length];
            for (int i = 0; i < vSize; i++)
            {
                newVertices[i * 3 + 0] = (vertices[i * 3 + 0] - modelCenter_m.X) * scale;
                newVertices[i * 3 + 1] = (vertices[i * 3 + 1] - modelCenter_m.Y) * scale;
                newVertices[i * 3 + 2] = (vertices[i * 3 + 2] - modelCenter_m.Z) * scale;
            }
            return newVertices;
        }

        /// <summary>
        /// Same as CentralizeVerticesAndScale without subtracting the center; a scale of 1 returns
        /// an unchanged copy.
        /// </summary>
        double[] ScaleVertices(double[] vertices, double scale = 1.0)
        {
            var vSize = vertices.Length / 3;
            var newVertices = new double[vertices.Length];
            for (int i = 0; i < vSize; i++)
            {
                newVertices[i * 3 + 0] = vertices[i * 3 + 0] * scale;
                newVertices[i * 3 + 1] = vertices[i * 3 + 1] * scale;
                newVertices[i * 3 + 2] = vertices[i * 3 + 2] * scale;
            }
            return newVertices;
        }

        #endregion

        #region MetaDataFile

        /// <summary>
        /// Writes the tree handler's state to the model's .met file beside the databases and
        /// returns whether that save succeeded.
        /// </summary>
        public bool SaveMetaData()
        {
            var metaFile = new CaltaTec.Model3DStructure.Utilities.MetaFile(treeHandler);
            return metaFile.save(GetMetaFileSavePath());
        }

        /// <summary>
        /// The result of the load is ignored, so a missing .met file leaves treeHandler with its
        /// current values.
        /// </summary>
        void LoadMetaData()
        {
            var metaFile = new CaltaTec.Model3DStructure.Utilities.MetaFile(treeHandler);
            metaFile.load(GetMetaFileSavePath());
        }

        /// <summary>
        /// The .met file sits in the database folder and is named after the model, which is why
        /// ActOnUserChoice keeps .met files when it wipes a model's databases.
        /// </summary>
        string GetMetaFileSavePath()
        {
            string databaseDir = model3DInput.databaseDir;
            string modelName = model3DInput.modelName;
            string metaFileName = modelName + ".met";

            var res = Path.Combine(databaseDir, metaFileName);
            return res;
        }

        /// <summary>
        /// If the source file has a metadata file next to it, it is copied over the model's .met,
        /// replacing any existing one.
        /// </summary>
        void SavePotentialInitialMetaFile(string filepath)
        {
            string srcMetaFile;
            if (E3DModelUtilities.MetaFileExists(filepath, out srcMetaFile))
            {
                var newPath = GetMetaFileSavePath();
                File.Copy(srcMetaFile, newPath, true);
            }
        }

        #endregion

        #region Color
        /// <summary>
        /// Chooses where per-vertex diffuse colors come from in RefreshColor; Material adds none
        /// and leaves DrawNode's material uniforms in charge.
        /// </summary>
        public enum CType
        {
            Material,
            RGB,
            Solid,
            Attribute,
            CameraCoverage,
        }

        /// <summary>
        /// Returns without change if RGB mode lacks a channel name or Attribute mode lacks its
        /// attribute name. Colors are computed here for all meshes in depth-first order. The GPU
        /// buffers are then created or updated, and the views refreshed, in the queued call. An
        /// empty list leaves its buffer untouched.
        /// </summary>
        public void RefreshColor(CType colorType, EAttribute red,EAttribute green, EAttribute blue, EAttribute coloringAttribute, double coloringAttributeMin, double coloringAttributeMax, int[] paletteColors, float alpha, float[] solidColor)
        {
            if (colorType == CType.RGB)
            {
                if (string.IsNullOrWhiteSpace(red?.name) || string.IsNullOrWhiteSpace(green?.name) || string.IsNullOrWhiteSpace(blue?.name))
                    return;
            }
            else if (colorType == CType.Attribute)
            {
                if (string.IsNullOrWhiteSpace(coloringAttribute?.name))
                    return;
            }

            var allDiffColors = new List<float>();
            var allAmbColors = new List<float>();
            var allSpecColors = new List<float>();

            foreach (var node in structure.allNodes)
                CollectColorInfoFromENodes(colorType, node, allDiffColors, allAmbColors, allSpecColors, red, green, blue, coloringAttribute, coloringAttributeMin, coloringAttributeMax, paletteColors, alpha, solidColor);

            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
            {
                if (allDiffColors.Count > 0)
                {
                    if (allVBOs.diffColorID == 0)
                        eGl.StoreVertexDataInGPU(ref allVBOs.diffColorID, allDiffColors.ToArray(), BufferUsageHint.StaticDraw);
                    else
                        eGl.UpdateVertexDataInGPU(allVBOs.diffColorID, allDiffColors.ToArray(), BufferUsageHint.StaticDraw);
                }

                if (allAmbColors.Count > 0)
                {
                    if (allVBOs.ambColorID == 0)
                        eGl.StoreVertexDataInGPU(ref allVBOs.ambColorID, allAmbColors.ToArray(), BufferUsageHint.StaticDraw);
                    else
                        eGl.UpdateVertexDataInGPU(allVBOs.ambColorID, allAmbColors.ToArray(), BufferUsageHint.StaticDraw);
                }

                if (allSpecColors.Count > 0)
                {
                    if (allVBOs.specColorID == 0)
                        eGl.StoreVertexDataInGPU(ref allVBOs.specColorID, allSpecColors.ToArray(), BufferUsageHint.StaticDraw);
                    else
                        eGl.UpdateVertexDataInGPU(allVBOs.specColorID, allSpecColors.ToArray(), BufferUsageHint.StaticDraw);
                }

                GlobalSingleton.updateAllViews();
            }));
        }

        /// <summary>
        /// Appends four floats per vertex for each mesh, in the same depth-first order as the
        /// vertex buffer, so colors line up with positions.
        /// </summary>
        void CollectColorInfoFromENodes(CType colorType, INode3D node, List<float> allDiffColors, List<float> allAmbColors, List<float> allSpecColors, EAttribute red, EAttribute green, EAttribute blue, EAttribute coloringAttribute, double coloringAttributeMin, double coloringAttributeMax, int[] paletteColors, float alpha, float[] solidColor)
        {
            if (node.HasMesh)
            {
                int vSize = node.Points;
                if (colorType == CType.CameraCoverage)
                {
                    // Every vertex starts at palette[0], and each covered vertex index takes
                    // palette[count], capped at the last entry. Example: with a 5-color palette, a
                    // count of 2 picks palette[2] and a count of 7 picks palette[4].
                    int psize = paletteColors.Length;
                    float[] diffArray = new float[vSize * 4];
                    var startPalette = Color.FromArgb(paletteColors[0]);
                    for (int i = 0; i < vSize; i++)
                    {
                        diffArray[i * 4 + 0] = startPalette.R / 255f;
                        diffArray[i * 4 + 1] = startPalette.G / 255f;
                        diffArray[i * 4 + 2] = startPalette.B / 255f;
                        diffArray[i * 4 + 3] = alpha;
                    }

                    var cameraColorization = node.CameraColorization;
                    var indices = new List<int>( cameraColorization.Keys);

                    if (indices != null && indices.Count > 0)
                    {
                        foreach (var index in indices)
                        {
                            Color projectedColor = new Color();
                            int value = cameraColorization[index];
                            if (value < psize)
                                projectedColor = Color.FromArgb(paletteColors[value]);
                            else
                                projectedColor = Color.FromArgb(paletteColors[psize - 1]);
                            diffArray[index * 4 + 0] = projectedColor.R / 255f;
                            diffArray[index * 4 + 1] = projectedColor.G / 255f;
                            diffArray[index * 4 + 2] = projectedColor.B / 255f;
                        }
                    }

                    allDiffColors.AddRange(diffArray);
                }
                else if (colorType == CType.Attribute)
                {
                    // Attribute values are read from the databases per node and indexed by point
                    // index; a node without the chosen attribute is colored white.
                    var values = GetNode3DAttributesValues(AttributesInfo.Attributes_Excl_XYZ, node.nodeInternalID);
                    if (values.AttributeValues.TryGetValue(coloringAttribute.name, out double[] attArray))
                        allDiffColors.AddRange(AssignColorArrayFromAttribute(attArray, coloringAttributeMin, coloringAttributeMax, paletteColors, vSize, alpha));
                    else
                        allDiffColors.AddRange(AssignDefaultWhiteColor(vSize));
                }

                else if (colorType == CType.RGB)
                {
                    // All three channels must be found for the node; if any is missing, the whole
                    // mesh is colored white.
                    var values = GetNode3DAttributesValues(AttributesInfo.Attributes_Excl_XYZ, node.nodeInternalID);
                    bool redCheck = values.AttributeValues.TryGetValue(red.name, out double[] rArray);
                    bool greenCheck = values.AttributeValues.TryGetValue(green.name, out double[] gArray);
                    bool blueCheck = values.AttributeValues.TryGetValue(blue.name, out double[] bArray);
                    if (redCheck && greenCheck && blueCheck)
                        allDiffColors.AddRange(AssignColorArrayFromRGB(rArray, gArray, bArray, vSize, alpha));
                    else
                        allDiffColors.AddRange(AssignDefaultWhiteColor(vSize));
                }

                else if (colorType == CType.Solid)
                    allDiffColors.AddRange(AssignSolidColor(solidColor, vSize, alpha));
            }

            foreach (var child in node.ChildrenNodes)
                CollectColorInfoFromENodes(colorType,child, allDiffColors, allAmbColors, allSpecColors, red, green, blue, coloringAttribute, coloringAttributeMin, coloringAttributeMax, paletteColors, alpha, solidColor);
        }

        /// <summary>
        /// solidColor must hold at least three components; the alpha argument fills the fourth.
        /// </summary>
        private float[] AssignSolidColor(float[] solidColor, int numPoints, float alpha)
        {
            float[] res = new float[numPoints * 4];
            int c = 0;
            for (int i = 0; i < numPoints; i++)
            {
                res[c++] = solidColor[0];
                res[c++] = solidColor[1];
                res[c++] = solidColor[2];
                res[c++] = alpha;
            }
            return res;
        }

        /// <summary>
        /// Values above 255 are first divided by 255. Example: 128 gives about 0.502, and 32768
        /// becomes 128.5 and then about 0.504.
        /// </summary>
        private IEnumerable<float> AssignColorArrayFromRGB(double[] redValues, double[] greenValues, double[] blueValues, int numPoints, float alpha)
        {
            float[] res = new float[numPoints * 4];
            int counter = 0;
            for (int i = 0; i < numPoints; i++)
            {
                double r = redValues[i];
                double g = greenValues[i];
                double b = blueValues[i];

                res[counter++] = (float)((r > 255 ? r / 255 : r) / 255);
                res[counter++] = (float)((g > 255 ? g / 255 : g) / 255);
                res[counter++] = (float)((b > 255 ? b / 255 : b) / 255);
                res[counter++] = alpha;
            }

            return res;
        }

        /// <summary>
        /// Opaque white; the alpha argument plays no part here.
        /// </summary>
        private float[] AssignDefaultWhiteColor(int numPoints)
        {
            float[] res = new float[numPoints * 4];
            for (int j = 0; j < numPoints; j++)
            {
                res[j * 4 + 0] = 1.0f;
                res[j * 4 + 1] = 1.0f;
                res[j * 4 + 2] = 1.0f;
                res[j * 4 + 3] = 1.0f;
            }
            return res;
        }

        /// <summary>
        /// Each value is mapped through the palette between min and max. A resulting pure black
        /// color gets alpha 0, and any other color gets the given alpha. A null attribute array
        /// returns all zeros.
        /// </summary>
        private float[] AssignColorArrayFromAttribute(double[] attributes, double min, double max, int[] paletteColors, int numPoints, float alpha)
        {
            float[] res = new float[numPoints * 4];
            var hasResult = attributes != null;
            if (hasResult)
            {
                for (int j = 0; j < numPoints; j++)
                {
                    var value = UtilMethods.ConvertObjectToFloat(attributes[j]);
                    Color color = Color.FromArgb(EPaletteUtils.GetPaletteColorFromValue(value, paletteColors, (float)min, (float)max));
                    var startIdx = 4 * j;
                    var rGb = (float)color.R / 255.0f;
                    var gRb = (float)color.G / 255.0f;
                    var bRb = (float)color.B / 255.0f;
                    res[startIdx] = rGb;
                    res[startIdx + 1] = gRb;
                    res[startIdx + 2] = bRb;
                    res[startIdx + 3] = (rGb == 0 && gRb == 0 && bRb == 0) ? 0.0f : alpha;
                }
            }
            return res;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Method used for 3D interaction
        /// </summary>
        public Utils.TouchedPoint RetrieveTouchedPointAndInfo(GLParameters glp, E3DModelUtilities.WaypointManipulation wpManip)
        {
            // Passes the handler's own treeHandler as the model transform.
            return RetrieveTouchedPoint(glp, wpManip, treeHandler);
        }

        /// <summary>
        /// This method is used for interacting with this 3d model. It takes the current mouse center point in 3d space and find the most likely touched position on this model.
        /// </summary>
        Utils.TouchedPoint RetrieveTouchedPoint(GLParameters glp, E3DModelUtilities.WaypointManipulation wpManip, E3DModelTreeHandler treeHandler)
        {
            // The loader is null until LoadOctreeHierarchy has run, so before loading finishes
            // nothing can be touched.
            var loader = structure?.octreeLoader;

            if (loader == null)
                return null;

            // One transformation built from the tree handler, the waypoint manipulation and the
            // model center serves both to test octree nodes against the mouse ray and to transform
            // their points.
            IPCTransformation ipcTransformation = new PcTransformation(treeHandler, wpManip, modelCenter_m);
            var source = glp.Camera.MouseRaySource;
            var direction = glp.Camera.MouseRayDirection;
            var cameraDistance_cm = glp.Camera.CameraDistance_cm;
            var mouseRayTolerance_px = GLParameters.mouseTouchDistance_px;

            var touchedNodes = new List<OctreeNodeBasic>();
            {
                this.structure.root?.CollectTouchedNodes(source, direction, touchedNodes, cameraDistance_cm, ipcTransformation);
            }

            DatabasePipelineUtil.FoundInfo fi = new DatabasePipelineUtil.FoundInfo();
            DatabasePipelineUtil.MapViewCriteria criteria = new DatabasePipelineUtil.MapViewCriteria(source, direction, GlobalSingleton.glp.Camera.LogicSizeFast_cm, mouseRayTolerance_px);

            // The same fi is passed for every touched node, so each node's points can update the
            // result.
            foreach (OctreeNodeBasic node in touchedNodes)
            {
                var ninfo = loader.GetNodeInfoAppliedTransformation_cm(node, ipcTransformation);
                DatabasePipelineUtil.GetTouchPoint_cm(criteria, fi, ninfo);
            }
            Utils.TouchedPoint res = null;
            if (fi.touchedPoint != null)
                res = new Utils.TouchedPoint(fi.touchedPoint.x, fi.touchedPoint.y, fi.touchedPoint.z, fi.attInfo);
            return res;
        }

        /// <summary>
        /// Collects meshes whose box, moved by the waypoint and tree transforms and inflated by a
        /// thousandth of the camera distance, is hit by the ray. Example: a camera 5000 cm away
        /// inflates each box by 5 cm. A null or missed box also skips that node's children, while
        /// an invalid box still lets the children be checked.
        /// </summary>
        private void CollectTouchedNodesRecursively(INode3D node, double cameraDistance_cm, EVector3D source, EVector3D direction, List<INode3D> touchedNodes, E3DModelUtilities.WaypointManipulation wptManipulation, E3DModelTreeHandler treeHandler)
        {
            if (node.HasMesh)
            {
                var box = E3DModelUtilities.GetBBoxOfNode_cm(node);

                if (box == null)
                    return;

                E3DModelUtilities.ApplyTransformation_cm(box, wptManipulation);
                E3DModelUtilities.ApplyTransformation_cm(box, treeHandler);
                if (box.IsValid)
                {
                    box.Inflate(cameraDistance_cm / 1000);
                    if (!box.Intersects(source, direction))
                        return;

                    touchedNodes.Add(node);
                }
            }

            foreach (var child in node.ChildrenNodes)
                CollectTouchedNodesRecursively(child, cameraDistance_cm, source, direction, touchedNodes, wptManipulation, treeHandler);
        }

        #endregion

        #region Backups

        /// <summary>
        /// Method used whenever the model 3D is ready to be closed. Running database creation will be stopped
        /// </summary>
        public void AbortDatabasesCreation()
        {
            // Either token is null when no build has started; the null-conditional calls make that
            // case do nothing.
            pcDatabaseCreationToken?.Cancel();
            modelDatabaseCreationToken?.Cancel();
        }

        public bool DatabasesFinished()
        {
            return databasesReady;
        }

        /// <summary>
        /// Keeps only each texture's file name and points it into targetDir in the model database;
        /// a material without a texture gets an empty path.
        /// </summary>
        public void UpdateTexturesPath(string targetDir)
        {
            foreach (var mat in Structure.allMaterials)
            {
                string newTexturePath = Path.GetFileName(mat.TexPath);
                string newTexBumpPath = Path.GetFileName(mat.TexBumpPath);
                string tex = string.IsNullOrWhiteSpace(newTexturePath) ? "" : Path.Combine(targetDir, newTexturePath);
                string bumpPath = string.IsNullOrWhiteSpace(newTexBumpPath) ? "" : Path.Combine(targetDir, newTexBumpPath);
                modelDatabaseReader.UpdateTexturesPath(tex, bumpPath, mat.MaterialID);
            }
        }
        
        /// <summary>
        /// Closes any open readers and reopens both as viewers. The point-cloud reader opens in the
        /// input's database folder, the model reader in targetDir. Metadata is loaded only if both
        /// opened.
        /// </summary>
        internal bool OpenNewDatabase(string targetDir, string modelName)
        {
            var res = true;

            pcDatabaseReader?.CloseDatabase();
            modelDatabaseReader?.CloseDatabase();

            bool pcDatabaseRes;
            pcDatabaseReader = NaviModel.Pointcloud.Database.DatabaseManager.GetConverter(model3DInput.databaseDir, modelName, DatabasePipeline.DatabaseState.viewer, out pcDatabaseRes, null);
            bool modelDatabaseRes;
            modelDatabaseReader = new DatabaseModel3D_SQL(targetDir, modelName, DatabasePipeline.DatabaseState.viewer, out modelDatabaseRes, model3DInput.logError);

            res &= pcDatabaseRes;
            res &= modelDatabaseRes;

            if (res)
                res &= pcDatabaseReader.LoadMetadataInfo();

            return res;
        }

        /// <summary>
        /// Maps a box given relative to the waypoint into database coordinates by removing the
        /// waypoint translation and adding the model center on each axis. Both mapped corners are
        /// added, so the result spans them whichever is larger. Example: xmin 1, TransX_m 10 and
        /// center x 100 give 91.
        /// </summary>
        public EBoundingBox GetBoundingBoxRelativeToWaypoint(EBoundingBox sourceBBox, E3DModelUtilities.WaypointManipulation wpManip)
        {
            var sxmax = sourceBBox.xmin - wpManip.TransX_m;
            var symax = sourceBBox.ymin - wpManip.TransY_m;
            var szmax = sourceBBox.zmin - wpManip.TransZ_m;
            var sxmin = sourceBBox.xmax - wpManip.TransX_m;
            var symin = sourceBBox.ymax - wpManip.TransY_m;
            var szmin = sourceBBox.zmax - wpManip.TransZ_m;
            var newsxmax = sxmax + modelCenter_m.x;
            var newsymax = symax + modelCenter_m.y;
            var newszmax = szmax + modelCenter_m.z;
            var newsxmin = sxmin + modelCenter_m.x;
            var newsymin = symin + modelCenter_m.y;
            var newszmin = szmin + modelCenter_m.z;

            EBoundingBox res = new EBoundingBox();
            res.Add(newsxmax, newsymax, newszmax);
            res.Add(newsxmin, newsymin, newszmin);

            return res;
        }

        /// <summary>
        /// Queries stored points inside the mapped box and turns each into model-local metres by
        /// removing the center. Each point is then moved through the waypoint and tree handler
        /// transforms into world coordinates, keeping its point index and node id.
        /// </summary>
        public List<CameraCoveragePoint> GetCameraCoveragePointsByBoundingBox(EBoundingBox boundingBox, E3DModelUtilities.WaypointManipulation wpManip)
        {
            List<CameraCoveragePoint> res = new List<CameraCoveragePoint>();

            EBoundingBox base_box = GetBoundingBoxRelativeToWaypoint(boundingBox, wpManip);

            var recordEnumerator = PcDatabaseReader.GetRecordsWithinBBOx(base_box.xmin, base_box.ymin, base_box.zmin, base_box.xmax, base_box.ymax, base_box.zmax);
            
            List<CameraCoveragePoint> localPoints = new List<CameraCoveragePoint>();
            foreach (var r in recordEnumerator)
            {
                var nodeIndex = r.GetIntValue(DatabaseModel3DUtilities.nodeIDAtt);
                var pointIndex = r.GetIntValue(DatabaseModel3DUtilities.pointIdxAtt);
                double x = r.X - modelCenter_m.X;
                double y = r.Y - modelCenter_m.Y;
                double z = r.Z - modelCenter_m.Z;
                CameraCoveragePoint p = new CameraCoveragePoint(x, y, z, pointIndex, nodeIndex);
                localPoints.Add(p);
            }

            ECoordSystem3D transform = new ECoordSystem3D();
            E3DModelUtilities.ApplyTransformationToCoordinateSystem(wpManip, transform);
            E3DModelUtilities.ApplyTransformationToCoordinateSystem(treeHandler, transform);
            // A separate copy of the combined transform does the per-point mapping; the single
            // EVector3D is reused for every point.
            ECoordSystem3D toWorld = new ECoordSystem3D(transform);

            EVector3D point = new EVector3D();
            foreach (var p in localPoints)
            {
                point.x = p.x;
                point.y = p.y;
                point.z = p.z;
                point = toWorld.TransformC2P(point);

                CameraCoveragePoint ccp = new CameraCoveragePoint(point.x, point.y, point.z, p.nodeIndex, p.nodeInternalID);
                res.Add(ccp);
            }
            return res;
        }

        /// <summary>
        /// Must run before UpdateColoring, which both reads and fills this cache; calling it again
        /// clears earlier lookups.
        /// </summary>
        public void RefreshNodesCache()
        {
            idNodePair = new Dictionary<long, Model3DNode>();
        }

        /// <summary>
        /// Searches only the given flat list and does not descend into children.
        /// </summary>
        private Model3DNode FindNode(int targetOwnerID, List<INode3D> allNodes)
        {
            foreach (var node in allNodes)
            {
                var curID = node.nodeInternalID;
                if (curID == targetOwnerID)
                    return node as Model3DNode;
            }

            return null;
        }

        /// <summary>
        /// The owner node is looked up only when a record's owner id differs from the previous
        /// record's: first in the cache, then in the mesh list. A record whose owner cannot be
        /// found is skipped. Returns how many vertex indices were covered for the first time.
        /// </summary>
        public long UpdateColoring(IEnumerable<CameraCoveragePoint> records)
        {
            int latestOwnerID = 0;
            Model3DNode node = structure.allNodes[0] as Model3DNode;
            long counter = 0;
            var allNodes = structure.GetAllMeshes();
            foreach (var r in records)
            {
                var ownerID = (int)r.nodeInternalID;
                if (ownerID != latestOwnerID)
                {
                    latestOwnerID = ownerID;

                    Model3DNode mesh;
                    if (idNodePair.TryGetValue(latestOwnerID, out mesh))
                        node = mesh;
                    else
                    {
                        var foundNode = FindNode(latestOwnerID, allNodes);
                        if (foundNode == null)
                            continue;

                        node = foundNode;
                        idNodePair[latestOwnerID] = node;
                    }    
                }

                int idx = r.nodeIndex;
                if (!node.CameraColorization.ContainsKey(idx))
                {
                    node.CameraColorization.Add(idx, 1);
                    counter++;
                }

                node.CameraColorization[idx]++;
            }

            return counter;
        }

        public bool ArePointsWithinBoundingBox(EBoundingBox boundingBox, E3DModelUtilities.WaypointManipulation wptManipulation, E3DModelTreeHandler treeHandler)
        {
            EBoundingBox base_box = GetBoundingBoxRelativeToWaypoint(boundingBox, wptManipulation);
            var amount = pcDatabaseReader.GetAmountOfRecordsWithinBBox(base_box.xmin, base_box.ymin, base_box.zmin, base_box.xmax, base_box.ymax, base_box.zmax);
            return (amount > 0);
        }

        public enum VerticesRequest
        {
            Raw,
            Scaled_m,
            Scaled_cm,
        }

        /// <summary>
        /// Reads the node's info and its linked point-cloud rows, then puts each record's XYZ at
        /// its pointIdx slot, so vertex order matches the source mesh whatever order the records
        /// come back in. Raw keeps stored coordinates; the scaled kinds subtract the model center
        /// unless the import option is OriginAtZero, and Scaled_cm also multiplies by 100.
        /// </summary>
        public DatabaseModel3DUtilities.Node3DInfo GetNode3DInfo(int nodeInternalID, VerticesRequest verticesRequest)
        {
            var node3D = modelDatabaseReader.LoadNode3DInfo(nodeInternalID);
            var pointcloudInternalIDsAndRows = modelDatabaseReader.LoadNodeLinkedInfo(nodeInternalID);
            var records = pcDatabaseReader.GetRecordsByInternalIDs(pointcloudInternalIDsAndRows);

            // The array is sized from the record count, so each point index must be below the
            // number of records returned.
            double[] vertices = new double[records.Count * 3];
            foreach (var r in records)
            {
                int nodeIdx = r.GetIntValue(DatabaseModel3DUtilities.pointIdxAtt);
                vertices[nodeIdx * 3 + 0] = r.X;
                vertices[nodeIdx * 3 + 1] = r.Y;
                vertices[nodeIdx * 3 + 2] = r.Z;
            }

            switch (verticesRequest)
            {
                case VerticesRequest.Raw: node3D.Vertices = vertices; break;
                case VerticesRequest.Scaled_m: 
                    if (model3DInput.importOption == NM3DObject.ImportOptions.OriginAtZero)
                        node3D.Vertices = ScaleVertices(vertices);
                    else
                        node3D.Vertices = CentralizeVerticesAndScale(vertices); 
                    break;
                case VerticesRequest.Scaled_cm:
                    if (model3DInput.importOption == NM3DObject.ImportOptions.OriginAtZero)
                        node3D.Vertices = ScaleVertices(vertices, 100);
                    else
                        node3D.Vertices = CentralizeVerticesAndScale(vertices, 100); 
                    break;
            }

            return node3D;
        }

        /// <summary>
        /// Returns one array per attribute plus x, y and z, each indexed by point index.
        /// Dictionary.Add throws if an attribute name repeats or equals one of the coordinate keys.
        /// </summary>
        public DatabaseModel3DUtilities.Node3DAttributes GetNode3DAttributesValues(List<EAttribute> allAttributes, int nodeInternalID)
        {
            var pointcloudInternalIDsAndRows = modelDatabaseReader.LoadNodeLinkedInfo(nodeInternalID);
            var records = pcDatabaseReader.GetRecordsByInternalIDs(pointcloudInternalIDsAndRows);

            int atSize = allAttributes.Count;
            int rLength = records.Count;
            var attValues = new Dictionary<string, double[]>(atSize + 3);

            attValues[AttributesInfo.x] = new double[rLength];
            attValues[AttributesInfo.y] = new double[rLength];
            attValues[AttributesInfo.z] = new double[rLength];

            foreach (var att in allAttributes)
                attValues.Add(att.name, new double[rLength]);

            foreach (var r in records)
            {
                int nodeIdx = r.GetIntValue(DatabaseModel3DUtilities.pointIdxAtt);
                attValues[AttributesInfo.x][nodeIdx] = r.X;
                attValues[AttributesInfo.y][nodeIdx] = r.Y;
                attValues[AttributesInfo.z][nodeIdx] = r.Z;
                for (int i = 0; i < atSize; i++)
                {
                    var attInfo = allAttributes[i];
                    var value = r.GetValueAsDouble(attInfo);
                    attValues[attInfo.name][nodeIdx] = value;
                }
            }

            var res = new DatabaseModel3DUtilities.Node3DAttributes(attValues);
            return res;
        }
        #endregion
    }
}
