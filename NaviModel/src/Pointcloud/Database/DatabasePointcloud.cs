using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using NaviModel.Pointcloud.Database.ColorModes;
using GLParameters = CaltaTec.GLParameters;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace NaviModel.Pointcloud.Database
{
    /// <summary>
    /// A point cloud held in an octree database (DatabaseManager builds it; the tree node opens it
    /// as a viewer once the build has finished). The octree is drawn, picked and selected through
    /// OctreeNodeRendering, with the user transformation in DrawInfoNodes.
    /// </summary>
    public partial class DatabasePointcloud : ETopping, PointSelectable, IPointcloudToolbar
    {
        /// <summary>
        /// Drawing parameters and the user transformation (translation/pivot in cm, rotation in
        /// degrees, scale about the pivot) of the nodes.
        /// </summary>
        public class DrawInfoNodes : IPCTransformation
        {
            public double TranslationX_cm { get; set; }
            public double TranslationY_cm { get; set; }
            public double TranslationZ_cm { get; set; }
            public float RotationX_deg { get; set; }
            public float RotationY_deg { get; set; }
            public float RotationZ_deg { get; set; }
            public float ScaleX { get; set; } = 1;
            public float ScaleY { get; set; } = 1;
            public float ScaleZ { get; set; } = 1;
            public EVector3D Pivot_cm { get; set; } = new EVector3D();
            public EVector3D PointOffset_m { get; set; }

            /// <summary>
            /// Scale first, then rotation (as PcTransformation builds it), from the current values.
            /// </summary>
            public EMatrix3D RotationScaleMatrix
            {
                get
                {
                    EMatrix3D scaleMatrix = EMatrix3D.EYE();
                    scaleMatrix.data[0] *= ScaleX;
                    scaleMatrix.data[4] *= ScaleY;
                    scaleMatrix.data[8] *= ScaleZ;
                    return new EMatrix3D(RotationZ_deg, RotationY_deg, RotationX_deg, 0) * scaleMatrix;
                }
            }

            public double pointSize = 1;
            public bool drawOctree;
            /// <summary>Frames a node may stay undrawn before its GPU buffers are released.</summary>
            public int memoryReleaseInFrames = 100;
            /// <summary>Screen size (px) a node's box must exceed to be drawn.</summary>
            public double requiredPixelSizeInOrderToDraw = 100;
            /// <summary>The point shader's attributes that a node binds (OctreeNodeRendering.BindBuffers) and frees after drawing.</summary>
            public List<string> ShaderAttributes = new List<string> { "positionAtt", "colorAtt" };
        }

        private readonly string databaseDir;
        private readonly string pcName;
        private readonly Func<bool> databaseFinished;
        private readonly CancellationTokenSource cancelPipelineToken;
        private readonly DrawInfoNodes drawInfo = new DrawInfoNodes();
        private DatabasePipeline viewer;
        private OctreeLoader octreeLoader;
        /// <summary>Octree root (null until the finished database has been opened).</summary>
        public OctreeNodeRendering root;
        /// <summary>The tight box of all the octree's nodes (cm, untransformed).</summary>
        private EBoundingBox cloudBox_cm;
        private PointSelectTool selectTool;
        private PointCloudTools currentTool = PointCloudTools.None;
        private EVector3D clickedPoint;

        public PointcloudColorMode ColorMode;
        public bool SetSavedProjectLoaded { get; set; }
        public event EventHandler onMouseDownEvent;

        public DatabasePointcloud(string databaseDir, string pcName, Func<bool> databaseFinished = null, CancellationTokenSource cancelPipelineToken = null, bool createSpatialDB = false, bool createDisplayDBUnlessCreateSpatialDB = false)
        {
            this.databaseDir = databaseDir;
            this.pcName = pcName;
            this.databaseFinished = databaseFinished;
            this.cancelPipelineToken = cancelPipelineToken;
            EModel.Name = pcName;
        }

        public string DatabaseDirAbs => databaseDir;

        public DrawInfoNodes GetDrawInfoNodes => drawInfo;

        /// <summary>
        /// The database opened for reading (null while it is still being built).
        /// </summary>
        public DatabasePipeline databaseViewer => OpenViewer() ? viewer : null;

        public long TotalPointCount => OpenViewer() ? viewer.LoadPointcloudInfoFromDatabase().totalPoints : 0;

        /// <summary>
        /// A database opened from disk (no builder attached) is finished.
        /// </summary>
        public bool DatabaseFinished()
        {
            return databaseFinished == null || databaseFinished();
        }

        /// <summary>
        /// Opens the finished database as a viewer and loads its octree, once, its boxes in cm (as
        /// OctreeNodeRendering draws them). A database that holds no octree yet (its build not
        /// started: the pipeline counts as finished before it runs) is closed and tried again later.
        /// </summary>
        private bool OpenViewer()
        {
            if (viewer != null) return true;
            if (!DatabaseFinished()) return false;
            var db = DatabaseManager.GetConverter(databaseDir, pcName, DatabasePipeline.DatabaseState.viewer, out bool ok);
            if (!ok || db == null || !db.LoadMetadataInfo()) return false;
            var newRoot = new OctreeNodeRendering(OctreeNodeBasic.RootNodeName);
            newRoot.ScaleCubicBBoxToCM();
            int deepestLevel = 0;
            bool loaded = db.LoadNodesHierarchy(newRoot, 0, ref deepestLevel, out List<OctreeNodeRendering> nodes, 100);
            var box = new EBoundingBox(newRoot.tightBBox);
            nodes.ForEach(n => box.Add(n.tightBBox));
            if (!loaded || !box.IsValid)
            {
                db.CloseDatabase();
                return false;
            }
            root = newRoot;
            cloudBox_cm = box;
            octreeLoader = new OctreeLoader(db);
            drawInfo.Pivot_cm = box.Center;
            ColorMode = new SolidColorMode(() => root.NeedColorRefresh(), db.attributesInfo);
            viewer = db;
            return true;
        }

        private bool wasFinished;

        /// <summary>
        /// The tick on which the database's build ends asks for a frame, which opens and draws it.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool finished = DatabaseFinished(), changed = finished && !wasFinished;
            wasFinished = finished;
            return base.OnTimer(ticks) | changed;
        }

        public void CancelTokens()
        {
            cancelPipelineToken?.Cancel();
        }

        public void onStopPointcloudCreation()
        {
            CancelTokens();
        }

        public void BeforeDeleteSelectable()
        {
            CancelTokens();
            root?.DeleteBuffers();
            viewer?.CloseDatabase();
            viewer = null;
            root = null;
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            BeforeDeleteSelectable();
            base.OnRemoved(mode);
        }

        public override EBoundingBox GetBoundingBox()
        {
            if (!OpenViewer()) return new EBoundingBox();
            var bbox = new EBoundingBox(cloudBox_cm);
            DatabaseUtil.TransformBBox(ref bbox, drawInfo);
            return bbox;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            new ContextWrap(this, items).add("Export points...", () => Exporters.PointExportFactory.ExportPoints(new List<object> { this }, Exporters.PointExportFactory.FactoryTypes.PointCloud, GetLabel()));
        }

        public override void DrawGL(GLParameters Glp)
        {
            if (!OpenViewer()) return;
            root.UpdateBBoxes(drawInfo);
            if (ShadersManager.pointCloudShader == null)
                ShadersManager.LoadPointcloudShader();
            ShadersManager.pointCloudShader.Start();
            root.DrawGL(Glp, drawInfo);
            ShadersManager.pointCloudShader.Stop();
            // The nodes this frame found in view load their points; their upload asks for the frame that draws them.
            root.RefreshNodes(octreeLoader, ColorMode);
        }

        #region Points

        /// <summary>
        /// All accepted points, transformed, in metres.
        /// </summary>
        public IEnumerable<DatabaseRecord> GetRecords_IEnumerable_m()
        {
            if (!OpenViewer()) return Enumerable.Empty<DatabaseRecord>();
            return root.GetAllGlobalPoints_m(drawInfo, viewer, octreeLoader);
        }

        public IEnumerable<DatabaseRecord> GetRecordsByBoundingBox(EBoundingBox bb)
        {
            if (!OpenViewer()) return Enumerable.Empty<DatabaseRecord>();
            return viewer.GetRecordsWithinBBOx(bb.xmin, bb.ymin, bb.zmin, bb.xmax, bb.ymax, bb.zmax);
        }

        /// <summary>
        /// The selected points (all points when nothing is selected), every step-th one, in metres;
        /// selectedIndices gets the selection per node name.
        /// </summary>
        public IEnumerable<EVector3D> GetPoints_IEnumerable(out Dictionary<string, List<int>> selectedIndices, int step)
        {
            selectedIndices = new Dictionary<string, List<int>>();
            if (!OpenViewer()) return null;
            root.GetAllSelectedIndices(selectedIndices);
            bool somethingSelected = false;
            root.PointsHaveBeenSelected(ref somethingSelected);
            var records = somethingSelected
                ? root.GetGlobalSelectedPoints_m(drawInfo, viewer, octreeLoader, selectedIndices)
                : root.GetAllGlobalPoints_m(drawInfo, viewer, octreeLoader);
            return records.Where((r, i) => i % Math.Max(step, 1) == 0).Select(r => new EVector3D(r.X, r.Y, r.Z));
        }

        /// <summary>
        /// The point picked by the last mouse click (null when none); reading it clears it.
        /// </summary>
        public EVector3D GetClickedPointAndReset
        {
            get
            {
                var p = clickedPoint;
                clickedPoint = null;
                return p;
            }
        }

        /// <summary>
        /// Picks the point nearest to the mouse ray among the nodes the ray touches and reports the
        /// click to onMouseDownEvent's listeners.
        /// </summary>
        public override bool OnMouseDown(GLParameters Glp, MouseEventArgs e)
        {
            if (onMouseDownEvent == null || e.Button != MouseButtons.Left || !OpenViewer())
                return base.OnMouseDown(Glp, e);

            var source = Glp.Camera.MouseRaySource;
            var direction = new EVector3D(Glp.Camera.MouseRayDirection);
            direction.normalize(1);
            var touched = new List<OctreeNodeBasic>();
            root.CollectTouchedNodes(source, direction, touched, Glp.Camera.CameraDistance_cm, drawInfo);

            clickedPoint = null;
            double best = double.MaxValue;
            foreach (var node in touched)
            {
                var info = octreeLoader.GetNodeInfoAppliedTransformation_cm(node, drawInfo);
                if (info.easting == null) continue;
                for (int i = 0; i < info.easting.Length; i++)
                {
                    var p = new EVector3D(info.easting[i], info.northing[i], info.depth[i]);
                    var toPoint = p - source;
                    double along = toPoint.dot(direction);
                    double distance = (toPoint - direction * along).Length;
                    if (along > 0 && distance < best)
                    {
                        best = distance;
                        clickedPoint = p * 0.01;
                    }
                }
            }
            onMouseDownEvent?.Invoke(this, e);
            return true;
        }

        #endregion

        #region PointSelectable

        public void DeselectAllPoints()
        {
            root?.DeselectPoints();
        }

        public void SelectPoints(EPlane[] boundingPlanes, SelectionModes action, EPolygon2D polygon)
        {
            if (!OpenViewer()) return;
            if (action == SelectionModes.Normal) root.DeselectPoints();
            root.SelectPoints(drawInfo, octreeLoader, viewer, GlobalSingleton.glp.Camera.getScreenProjecter(), boundingPlanes, action, polygon);
            GlobalSingleton.updateAllViews();
        }

        #endregion

        #region IPointcloudToolbar

        /// <summary>
        /// Flags the selected points as rejected in the database and clears the selection.
        /// </summary>
        public void onRejectSelection()
        {
            if (!OpenViewer()) return;
            var selected = new Dictionary<string, List<int>>();
            root.GetAllSelectedIndices(selected);
            long rejected = 0;
            root.RejectSelectedPoints(viewer, selected, ref rejected);
            root.DeselectPoints();
            GlobalSingleton.LogMessage($"{rejected} points rejected in {pcName}");
            GlobalSingleton.updateAllViews();
        }

        public void onPointCloudInvertSelection()
        {
            root?.InvertSelection();
            GlobalSingleton.updateAllViews();
        }

        public void onIncreasePointSize()
        {
            drawInfo.pointSize++;
            GlobalSingleton.updateAllViews();
        }

        public void onDecreasePointSize()
        {
            if (drawInfo.pointSize > 1) drawInfo.pointSize--;
            GlobalSingleton.updateAllViews();
        }

        public void setSelectTool()
        {
            selectTool?.Disable();
            selectTool = new PointSelectTool(this);
            selectTool.Enable();
            currentTool = PointCloudTools.Selector;
        }

        public void onDisableTool()
        {
            selectTool?.Disable();
            selectTool = null;
            currentTool = PointCloudTools.None;
        }

        public PointCloudTools GetCurrentTool() => currentTool;

        public ArrayList GetChildren() => m_Children;

        // Toolbar commands no code of the program carries out for database point clouds.
        public void onSaveAsXYZ() => throw new NotSupportedException();
        public void setTransformTool() => throw new NotSupportedException();
        public void onOptimizePointCloud() => throw new NotSupportedException();
        public void onPointCloudAlign() => throw new NotSupportedException();
        public void onPointcloudCopySelection() => throw new NotSupportedException();
        public void onCutoutSelection() => throw new NotSupportedException();
        public void onPointcloudLevelToSelection() => throw new NotSupportedException();
        public void onPointcloudSnapWall() => throw new NotSupportedException();
        public void onPointcloudRadiusRegion() => throw new NotSupportedException();
        public void onPointcloudAttributeSelect() => throw new NotSupportedException();
        public void onPointcloudAutoRegister() => throw new NotSupportedException();
        public ISelectTool GetSelectTool() => null;

        #endregion
    }
}
