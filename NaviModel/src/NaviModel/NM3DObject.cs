using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using CaltaTec.Model3DStructure;
using SelroNor;
using Models3D;
using NaviModel.Models3D;
using NaviModel.Pointcloud;
using NaviModel.ProjectTree;

namespace NaviModel
{
    /// <summary>
    /// A 3D model in the project's model manager (E3DModelManager). The geometry, its databases and
    /// the GL buffers live in an E3DModelHandler; this node names the model, keeps the source file and
    /// the import option, draws it for the objects it is attached to (E3DLink, E3DModel,
    /// CoordinateSystemVector, WellPath ...) and lists its nodes and materials in the project tree.
    /// </summary>
    public class NM3DObject : ENMSelectable
    {
        /// <summary>
        /// Where the model's coordinates are put: Target = relative to the object it is attached to
        /// (vertices centred on the model centre), Absolute = at the coordinates in the file,
        /// OriginAtZero = the file's coordinates kept as they are relative to the origin (no centring).
        /// </summary>
        public enum ImportOptions
        {
            Target,
            Absolute,
            OriginAtZero,
        }

        public string m_sFile;
        public ImportOptions importOption = ImportOptions.Target;
        public E3DModelHandler modelHandler;
        public float alphaValue = 1f;
        public E3DModelHandler.CType colorType = E3DModelHandler.CType.Material;
        public float[] solidColor = new float[] { 0.7f, 0.7f, 0.7f, 1f };
        public bool drawNormals;
        public bool applyTextures = true;

        static readonly string[] readableExtensions = { ".3ds", ".fbx", ".obj", ".ply" };

        public NM3DObject() : base("3D Model") { }

        public static string s_GetTypeName() { return "NM3DObject"; }
        public override string GetTypeName() { return s_GetTypeName(); }
        public override string GetLabel() { return EModel.Name; }

        /// <summary>Source formats the model handler parses, or a model database already made.</summary>
        public static bool CanReadFile(string filepath)
        {
            if (string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
                return false;
            string ext = Path.GetExtension(filepath).ToLowerInvariant();
            return readableExtensions.Contains(ext) || ext.Equals(DatabaseModel3D_SQL.databaseExt, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Loads a model (source file or its .3Ddb database) and returns the model manager's object for
        /// it: a model already in the manager (same name) is reused, so attaching the same file twice
        /// shares one set of GPU buffers. The databases go to the manager's folder, one folder a model.
        /// askForUpgrade is passed on to the handler. Returns null when loading fails.
        /// </summary>
        public static NM3DObject Load3DModelInfo(string filepath, progressCallback cb, ImportOptions importOption, bool askForUpgrade = true)
        {
            string modelName = Path.GetFileNameWithoutExtension(filepath);
            E3DModelManager manager = GlobalSingleton.DataModel?.get3DModelManager(true);
            NM3DObject existing = manager?.m_Children.OfType<NM3DObject>().FirstOrDefault(o => string.Equals(o.GetLabel(), modelName, StringComparison.InvariantCultureIgnoreCase));
            if (existing != null)
                return existing;

            NM3DObject o3d = new NM3DObject();
            o3d.EModel.Name = modelName;
            o3d.m_sFile = filepath;
            o3d.importOption = importOption;
            if (!o3d.Load(cb, askForUpgrade))
                return null;
            manager?.AddChildNoLog(o3d);
            return o3d;
        }

        /// <summary>
        /// Imports a model file into the project (model manager) under modelName (default: the file
        /// name) and returns it; null when it can't be read.
        /// </summary>
        public static NM3DObject Import3DModel(ImportOptions importOption, EFileInfo file, string modelName = null, bool askForUpgrade = true)
        {
            if (!CanReadFile(file.fn))
                return null;
            NM3DObject o3d = Load3DModelInfo(file.fn, null, importOption, askForUpgrade);
            if (o3d != null && !string.IsNullOrEmpty(modelName))
                o3d.EModel.Name = modelName;
            GlobalSingleton.updateAllViews();
            return o3d;
        }

        /// <summary>
        /// A model database in the model's folder is reused (selection 1); otherwise the source file
        /// is parsed and the databases are made (selection -1).
        /// </summary>
        bool Load(progressCallback cb, bool askForUpgrade)
        {
            string modelName = GetLabel();
            string databaseDir = Path.Combine(E3DModelManager.GetFolderPath(true), modelName);
            Directory.CreateDirectory(databaseDir);
            var input = new E3DModelUtilities.Model3DInput(modelName, databaseDir, importOption, s => EMessageBox.ShowError(s, "3D Model"));
            modelHandler = new E3DModelHandler(input, askForUpgrade);
            bool haveDatabase = File.Exists(modelHandler.Model3DDatabaseFile) || m_sFile.EndsWith(DatabaseModel3D_SQL.databaseExt, StringComparison.InvariantCultureIgnoreCase);
            if (!modelHandler.Load3DModel(m_sFile, cb, haveDatabase ? 1 : -1))
            {
                modelHandler = null;
                return false;
            }
            BuildTree();
            return true;
        }

        /// <summary>The model's nodes and materials as children (NodeList, MaterialList).</summary>
        void BuildTree()
        {
            var structure = modelHandler?.Structure;
            if (structure == null) return;
            var nodes = new NodeList();
            foreach (var n in structure.allNodes.Where(n => n.Parent == null))
                nodes.AddChildNoLog(new NM3DNode(n));
            var materials = new MaterialList();
            foreach (var m in structure.allMaterials)
                materials.AddChildNoLog(new NM3DMaterial(m));
            AddChildNoLog(nodes);
            AddChildNoLog(materials);
        }

        public bool IsValid()
        {
            return modelHandler != null && modelHandler.Has3DInfo;
        }

        public bool DatabasesAndInfoReady()
        {
            return modelHandler != null && modelHandler.DatabasesFinished() && modelHandler.Has3DInfo;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref m_sFile, "File");
            string option = importOption.ToString();
            ser.SerializeString(ref option, "ImportOption", ImportOptions.Target.ToString());
            Enum.TryParse(option, out importOption);
            ser.SerializeFloat(ref alphaValue, "Alpha", 1f);
        }

        /// <summary>Draws the model at the current GL matrix (the owner has moved/rotated to its place).</summary>
        public void Render3DModel(GLParameters glp)
        {
            if (!DatabasesAndInfoReady()) return;
            modelHandler.DrawGL(glp, IsSelected(this), drawNormals, applyTextures, alphaValue, colorType, solidColor);
        }

        public override void DrawGL(GLParameters Glp)
        {
            Render3DModel(Glp);
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            modelHandler?.AbortDatabasesCreation();
            modelHandler?.OnRemoved();
            base.OnRemoved(mode);
        }

        /// <summary>
        /// Scales the model so its box is len_cm long (x), wide_cm wide (y) or high_cm high (z) (NaviCat
        /// items take the size the feed gives). The unscaled extent is the box divided by the scale now set.
        /// </summary>
        public void SetLength(double len_cm) { SetSize(0, len_cm); }
        public void SetWidth(double wide_cm) { SetSize(1, wide_cm); }
        public void SetHeight(double high_cm) { SetSize(2, high_cm); }

        void SetSize(int axis, double size_cm)
        {
            var th = modelHandler?.treeHandler;
            if (th == null || !modelHandler.worldBox_cm.IsValid) return;
            var box = modelHandler.worldBox_cm;
            double raw = axis == 0 ? box.dx / th.ScaleX : axis == 1 ? box.dy / th.ScaleY : box.dz / th.ScaleZ;
            if (raw <= 0) return;
            float scale = (float)(size_cm / raw);
            if (axis == 0) th.UpdateScaleX(scale);
            else if (axis == 1) th.UpdateScaleY(scale);
            else th.UpdateScaleZ(scale);
            modelHandler.UpdateWorldBox();
        }

        public void RefreshColor()
        {
            if (modelHandler?.Structure == null) return;
            modelHandler.RefreshColor(colorType, null, null, null, null, 0, 0, null, alphaValue, solidColor);
        }

        public void ResetCameraCoverage()
        {
            modelHandler?.Structure?.ResetCameraCoverage();
            RefreshColor();
        }

        /// <summary>The touched point under the mouse (world cm) and its hover text; both null when nothing is hit.</summary>
        public void RetrieveTouchedPointAndInfo(GLParameters glp, out Dictionary<string, string> hoverText, ref EVector3D touchedPoint, E3DModelUtilities.WaypointManipulation wpManip)
        {
            var tp = modelHandler?.RetrieveTouchedPointAndInfo(glp, wpManip);
            if (tp == null)
            {
                hoverText = null;
                touchedPoint = null;
                return;
            }
            hoverText = tp.hoverText;
            touchedPoint = new EVector3D(tp.x, tp.y, tp.z);
        }

        public bool AnyPointWithinGivenBoundingBox(EBoundingBox boundingBox, E3DModelUtilities.WaypointManipulation wpManip, E3DModelTreeHandler treeHandler)
        {
            return modelHandler != null && modelHandler.ArePointsWithinBoundingBox(boundingBox, wpManip, treeHandler);
        }

        IEnumerable<INode3D> MeshNodes()
        {
            var list = new List<INode3D>();
            if (modelHandler?.Structure != null)
                foreach (var n in modelHandler.Structure.allNodes.Where(n => n.Parent == null))
                    n.GetMeshNodesRecursively(list);
            return list;
        }

        /// <summary>
        /// A node's vertices in world cm: model vertices (cm, centred as imported) through the tree
        /// handler's rotation/scale and translation, then to the waypoint (as PcTransformation does).
        /// </summary>
        EVector3D[] WorldVertices(INode3D node, E3DModelUtilities.WaypointManipulation wpManip)
        {
            var tr = new PcTransformation(modelHandler.treeHandler, wpManip, modelHandler.ModelCenter_m);
            double[] v = modelHandler.GetNode3DInfo(node.nodeInternalID, E3DModelHandler.VerticesRequest.Scaled_cm).Vertices;
            var offset = new EVector3D(tr.TranslationX_cm, tr.TranslationY_cm, tr.TranslationZ_cm) + tr.Pivot_cm;
            var ret = new EVector3D[v.Length / 3];
            for (int i = 0; i < ret.Length; i++)
                ret[i] = tr.RotationScaleMatrix * new EVector3D(v[i * 3], v[i * 3 + 1], v[i * 3 + 2]) + offset;
            return ret;
        }

        public bool PointsHaveBeenSelected()
        {
            return MeshNodes().Any(n => n.selectedIndices != null && n.selectedIndices.Count > 0);
        }

        public void DeselectAllPoints()
        {
            modelHandler?.Structure?.DeselectAllPoints();
        }

        public IEnumerable<EVector3D> GetSelectedPoints(E3DModelUtilities.WaypointManipulation wpManip)
        {
            var ret = new List<EVector3D>();
            foreach (var n in MeshNodes().Where(n => n.selectedIndices != null && n.selectedIndices.Count > 0))
            {
                var world = WorldVertices(n, wpManip);
                ret.AddRange(n.selectedIndices.Where(i => i < world.Length).Select(i => world[i]));
            }
            return ret;
        }

        /// <summary>
        /// Selects the vertices on the negative side of every plane and, with a polygon, inside it on
        /// screen (as the point clouds do). Normal replaces the selection, Add adds, Subtract removes.
        /// A model whose box (bbox) has no point in the planes' volume is not searched.
        /// </summary>
        public void SelectPoints(EPlane[] boundingPlanes, SelectionModes action, EPolygon2D polygon, E3DModelUtilities.WaypointManipulation wpManip, E3DModelTreeHandler treeHandler, EBoundingBox bbox)
        {
            if (modelHandler?.Structure == null) return;
            if (action == SelectionModes.Normal)
                DeselectAllPoints();
            if (bbox != null && GlobalSingleton.glp.Camera.getFrustumPlanesClipCode(bbox.GetCorners(), boundingPlanes) == ECamera.ClipCode.Outside)
                return;
            foreach (var n in MeshNodes())
            {
                var world = WorldVertices(n, wpManip);
                if (n.selectedIndices == null) n.selectedIndices = new SortedSet<int>();
                for (int i = 0; i < world.Length; i++)
                {
                    if (!boundingPlanes.All(plane => plane.DistanceToPoint(world[i]) < 0)) continue;
                    if (polygon != null)
                    {
                        var p = GlobalSingleton.glp.Camera.ProjectToScreen(world[i]);
                        if (p == null || !polygon.pointInside(p)) continue;
                    }
                    if (action == SelectionModes.Subtract) n.selectedIndices.Remove(i);
                    else n.selectedIndices.Add(i);
                }
            }
        }

        /// <summary>The model's node hierarchy in the project tree.</summary>
        public class NodeList : ENMSelectable
        {
            public NodeList() : base("Nodes") { }
            public override string GetTypeName() { return "NM3DNodeList"; }
        }

        /// <summary>The model's materials in the project tree.</summary>
        public class MaterialList : ENMSelectable
        {
            public MaterialList() : base("Materials") { }
            public override string GetTypeName() { return "NM3DMaterialList"; }
        }

        /// <summary>One node of the model (eNode); its children are the node's children.</summary>
        public class NM3DNode : ENMSelectable
        {
            public INode3D eNode;

            public NM3DNode(INode3D node) : base(node.Name)
            {
                eNode = node;
                EModel.Name = node.Name;
                foreach (var c in node.ChildrenNodes)
                    AddChildNoLog(new NM3DNode(c));
            }

            public override string GetTypeName() { return "NM3DNode"; }
            public override string GetLabel() { return eNode.Name; }

            /// <summary>
            /// Sets a field of the node's user transformation (UserDefinedTransformation, e.g.
            /// m_fRotAnimZ_deg) by name; LivePropertyValueProvider drives nodes this way. An unknown
            /// name changes nothing.
            /// </summary>
            public void SetProperty(string propertyId, double value)
            {
                var m = eNode.Manipulation;
                var f = m?.GetType().GetField(propertyId);
                if (f == null) return;
                f.SetValue(m, Convert.ChangeType(value, f.FieldType));
                GlobalSingleton.updateAllViews();
            }
        }

        /// <summary>One material of the model.</summary>
        public class NM3DMaterial : ENMSelectable
        {
            public IMaterial3D material;

            public NM3DMaterial(IMaterial3D material) : base(material.Name)
            {
                this.material = material;
                EModel.Name = material.Name;
            }

            public override string GetTypeName() { return "NM3DMaterial"; }
            public override string GetLabel() { return material.Name; }
        }
    }
}
