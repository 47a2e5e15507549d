/*
 * Keeps a point cloud in memory as an octree of OcNode objects rooted at m_rootNode, or as a
 * parent whose children are themselves MemoryPointCloud instances, and connects it to the model
 * tree, views, palette and editing tools. Each constructor builds a root OcNode around a centre
 * taken from the projection easting and northing scaled by 100, adds every point, and then hands
 * the root to Init or InitDb. Those prepare all nodes in parallel, optimize the tree, and derive
 * the centre and depth colouring from the bounding box before storing the root. Most display
 * settings store their value and then push the same value into every child cloud. Point queries
 * collect from the children first and then from this cloud's own root.
 */
namespace NaviModel.Pointcloud.Memory
{
    using NaviScanCommunication;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Reflection;
    using SelroNor;
    using CaltaTec;
    using Alvetro.Common.MGeometry;
    using Alvetro.Common.BasicStructure;
    using Alvetro.Common.Utils;
    using Alvetro.Utils;
    using VectorType = Alvetro.Common.MGeometry.EVector3D;
    using Color = System.Drawing.Color;
    using Alvetro.Common.ESerializer;
    using Alvetro.Common.PointCloud;
    using System.Collections.Immutable;
    using Alvetro.Common.DTM;
    using dbc = Alvetro.DBIO;
    using Alvetro.Common.Model;
    using Alvetro.MGeodesy;
    using Alvetro.MGeodesy;
    using Alvetro.MGeodesy.Definitions;
    using Alvetro.SVProfiles;

    /// <summary>
    /// Memory pointcloud
    /// </summary>
    public partial class MemoryPointCloud : ETopping, Importable, IManipulatable, EventSender.Listener, IPointcloudToolbar, IPaletteHost
    {
        int IntensityDecimals = 8;
        bool m_Faded = false;
        internal float FadeAmount = 0.4f;
        double m_PointSize_px = 2;
        double _detailScale = 1;
        CType m_ColorType = CType.Solid;
        int _depthColorRange;
        int _depthColorCenterOffset;

        Color m_Color = Color.LightSkyBlue;
        /// <summary>
        /// Set by SetCenter from the root bounding box in Init and InitDb; depth colour offsets are
        /// measured relative to its z.
        /// </summary>
        public VectorType Center = new VectorType();

        OcNode _m_rootNode;
        /// <summary>
        /// Null when this cloud only groups child clouds; the point queries below then draw on the
        /// children alone.
        /// </summary>
        MemoryPointCloud.OcNode m_rootNode { get { return _m_rootNode; } set { _m_rootNode = value; } }
        PointCloudType _pointCloudType;
        private MPCSelectTool SelectTool { get; set; }
        public Manipulator manipulator;
        /// <summary>
        /// Read through rotation, which builds a new EMatrix3D from this field on every access.
        /// </summary>
        EMatrix3D _rotation = EMatrix3D.EYE();

        public EMatrix3D rotation => new EMatrix3D(_rotation);

        public List<Tuple<VectorType, float>> TempAcceptPoints = new List<Tuple<VectorType, float>>();
        public List<Tuple<double[], float[], List<int>>> TTempAcceptPoints = new List<Tuple<double[], float[], List<int>>>(); // Arrays (XYZ - intensity), list (biggest voxel size)

        /// <summary>
        /// Both flags come from the type passed to a constructor; the parameterless constructor
        /// leaves the type at its default until Load fills the cloud.
        /// </summary>
        public bool HasIntensity => _pointCloudType.HasFlag(PointCloudType.Intensity);
        public bool HasRgb => _pointCloudType.HasFlag(PointCloudType.RGB);


        protected DirtyCheck dc = new DirtyCheck();

        bool _locked = false;
        double minIntensity;         //Deprecated!
        double maxIntensity;         //Deprecated!
        double? intensityWorth;

        /// <summary>
        /// Expose the range tracked by the constructors. The file constructor starts both at 0, so
        /// for intensities 5 to 20 IMin stays 0 and IMax becomes 20.
        /// </summary>
        public double IMin => minIntensity;
        public double IMax => maxIntensity;

        public PointCloudMerger _pointCloudAlignForm;

        double intensityfrac0 = 0;
        double intensityfrac1 = 1;
        double _fadeDist = 2500;
        bool _pointSelect;
        bool _updateRotationRequired;

        bool _displayDisabled = false;
        bool _disableUndo;
        public bool debugBool = false;
        public bool debugBool2 = false;

        public bool _RemoveNoiseCalculationHasFinished = false;    //make false when start, make true when finished - lazy protection for parallel points removal
        public bool is3Dmodel = false;
        bool editingHappenedOnSelectedPoints = false;
        private double _intensityHistogramMultiplyer = 1;

        NaviModel.EC3D.EC3DForm ec3DForm;
        bool _hideOptimized;
        public int OptmizedPointsCount;
        public bool isCalculating;
        int _loadingLineNos;
        NaviModel.EC3D.EC3DEngine _ec3DEngine;
        OptimizeProgressHandler _currentOptimizeHandler;
        bool DrawRotatedBoundingBoxes;
        bool DrawBoundingBoxes;
        bool DrawOcTree;

        List<VectorType> _selectedPoints = new List<VectorType>();
        Queue<UserEvent> RedoEventQueue = new Queue<UserEvent>();
        PaletteBridge pb = new PaletteBridge();
        TagLibrary taglib = new TagLibrary();

        /// <summary>
        /// Like the other display settings, the setter recurses into every child cloud, so setting
        /// it on a parent reaches the whole subtree.
        /// </summary>
        public bool DisplayDisabled
        {
            get { return _displayDisabled; }
            set
            {
                _displayDisabled = value;
                foreach (var item in m_Children.OfType<MemoryPointCloud>())
                    item.DisplayDisabled = value;
            }
        }

        /// <summary>
        /// Besides recursing into children, locking disables the active manipulator and unlocking
        /// enables it again.
        /// </summary>
        public bool Locked
        {
            get { return _locked; }
            set
            {
                _locked = value;
                foreach (var item in m_Children.OfType<MemoryPointCloud>())
                    item.Locked = value;
                if (manipulator != null)
                {
                    if (value) manipulator.Disable();
                    else manipulator.Enable();
                }
            }
        }

        /// <summary>
        /// Only one tool object is live at a time. Switching drops both the manipulator and the
        /// select tool before storing the new value.
        /// </summary>
        public PointCloudTools CurrentTool
        {
            get
            {
                return __curentTool;
            }
            set
            {

                // Returning early keeps the current manipulator and select tool alive when the
                // same tool is chosen again.
                if (value == __curentTool) return;
                if (manipulator != null)
                {
                    manipulator.Disable();
                    manipulator = null;
                }
                if (SelectTool != null)
                {
                    SelectTool.Disable();
                    SelectTool = null;
                }
                __curentTool = value;

                // Reinitialize tool parent:
                SetSelected(true);
            }
        }

        SelroNor.HistogramForm _intensityHistogramForm, _zHistogramForm;
        private VectorType pivotTranslation = new VectorType();
        /// <summary>
        /// A value of zero or less is ignored and is not passed on to the children either, so the
        /// whole subtree keeps its old size.
        /// </summary>
        public double PointSize
        {
            get { return m_PointSize_px; }
            set
            {
                if (value <= 0) return;
                m_PointSize_px = value;
                foreach (var item in m_Children.OfType<MemoryPointCloud>())
                    item.PointSize = value;
            }
        }

        public int DepthColorRange
        {
            get { return _depthColorRange; }
            set
            {
                _depthColorRange = value;
                foreach (var item in m_Children.OfType<MemoryPointCloud>())
                    item.DepthColorRange = value;
            }
        }

        public int DepthColorCenterOffset
        {
            get { return _depthColorCenterOffset; ; }
            set
            {
                _depthColorCenterOffset = value;
                foreach (var item in m_Children.OfType<MemoryPointCloud>())
                    item.DepthColorCenterOffset = value;
            }
        }
        public CType ColorType
        {
            get { return m_ColorType; }
            set
            {
                m_ColorType = value;
                foreach (var item in m_Children.OfType<MemoryPointCloud>())
                    item.ColorType = value;
            }
        }

        public PointCloudType PointCloudAttributes
        {
            get { return _pointCloudType; }
        }

        public Color SolidColor
        {
            get { return m_Color; }
            set
            {
                m_Color = value;
                foreach (var item in m_Children.OfType<MemoryPointCloud>())
                    item.SolidColor = value;
            }
        }

        public bool Faded
        {
            get { return m_Faded; }
            set
            {
                m_Faded = value;
                foreach (var item in m_Children.OfType<MemoryPointCloud>())
                    item.Faded = value;
            }
        }

        public double DetailScale
        {
            get { return _detailScale; }
            set
            {
                _detailScale = value;
                foreach (var item in m_Children.OfType<MemoryPointCloud>())
                    item.DetailScale = value;
            }
        }

        public bool PointSelectMode
        {
            get { return _pointSelect; }
            set
            {
                _pointSelect = value;
                foreach (var item in m_Children.OfType<MemoryPointCloud>())
                    item.PointSelectMode = value;
            }
        }

        /// <summary>
        /// Counts the points in this cloud's own root when one exists, otherwise sums the children
        /// recursively.
        /// </summary>
        private int NumberOfPoints
        {
            get
            {
                try
                {
                    if (m_rootNode != null)
                        return m_rootNode.GetNumberOfPoints();
                    // Enumerable.Sum over int uses checked arithmetic, so two children with 1.5
                    // billion points each overflow into the catch below.
                    return m_Children.OfType<MemoryPointCloud>().Sum(x => x.NumberOfPoints);
                }
                catch (OverflowException)
                {
                    // The error is logged through MF_BeginInvoke, and 0 is returned in place of a
                    // count. GetAllxyzPoints then simply starts with an empty list capacity.
                    GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                    {
                        GlobalSingleton.LogError("Pointcloud (memory) cannot handle more than integer max value points: 2,147,483,647");
                    }));
                    return 0;
                }
            }
        }

        /// <summary>
        /// Used by LoadPcFiles, which sets the file path and calls Load to fill the cloud
        /// afterwards.
        /// </summary>
        public MemoryPointCloud()
        {
            EModel.Name = "Point Cloud";
        }

        /// <summary>
        /// Returns the empty root through tmpRootNode and does not call Init, so the caller must
        /// add the points and initialize the cloud itself. RGB overrides Intensity, which overrides
        /// Depth, when choosing the colour type.
        /// </summary>
        public MemoryPointCloud(string name, PointCloudType type, out OcNode tmpRootNode)
        {
            minIntensity = 0;
            maxIntensity = 0;
            EModel.Name = Path.GetFileName(name);
            this._pointCloudType = type;

            m_ColorType = CType.Depth;
            if (type.HasFlag(PointCloudType.Intensity))
                m_ColorType = CType.Intensity;
            if (type.HasFlag(PointCloudType.RGB))
                m_ColorType = CType.RGB;
            VectorType bCenter = new VectorType(0, 0, 0);
            // getProjection throws if the data model, geodesy, reference system or projection is
            // missing, so this constructor needs a loaded project.
            var proj = getProjection();
            bCenter.x += proj.Easting * 100;  //IN CM !
            bCenter.y += proj.Northing * 100;
            tmpRootNode = new OcNode(0x80000000, bCenter, this);
        }


        /// <summary>
        /// Points are expected in centimetres, the same unit as the projection centre.
        /// </summary>
        public MemoryPointCloud(IEnumerable<EVector3D> vPoints_cm, bool isTest = false, bool onlyRootNode = false)
        {
            EModel.Name = "Point Cloud";

            minIntensity = 0;
            maxIntensity = 0;
            m_ColorType = CType.Depth;

            var geodesy = GlobalSingleton.DataModel.GetGeodesy();
            VectorType bCenter = new VectorType(0, 0, 0);
            bCenter.x += geodesy.GetAlvetroReferenceSystem().Projection.Easting * 100;  //IN CM !
            bCenter.y += geodesy.GetAlvetroReferenceSystem().Projection.Northing * 100;
            OcNode rootNode = new OcNode(0x80000000, bCenter, this);

            // Add points to tree:
            foreach (var point in vPoints_cm)
            {
                // onlyRootNode switches to AddPoint and to Init with random set to false. isTest
                // skips the view refresh so the cloud can be built without updating the views.
                if (!onlyRootNode)
                    rootNode.AddPointParallel(new rgbiPoint() { x = point.X, y = point.Y, z = point.Z, r = 0, g = 0, b = 0, i = 0 });
                else
                    rootNode.AddPoint(new rgbiPoint() { x = point.X, y = point.Y, z = point.Z, r = 0, g = 0, b = 0, i = 0 });
            }

            if (onlyRootNode)
                Init(rootNode, random: false);
            else
                Init(rootNode);

            if (!isTest)
                GlobalSingleton.updateAllViews();
        }

        MemoryPointCloud(IEnumerable<MempcPoint> Points, bool fileHasColor)
        {
            minIntensity = 0;
            maxIntensity = 0;

            EModel.Name = "Point Cloud";

            // Intensity is always assumed for file data; RGB is added only when fileHasColor is
            // set.
            _pointCloudType = PointCloudType.Intensity;
            m_ColorType = CType.Intensity;
            if (fileHasColor)
            {
                _pointCloudType |= PointCloudType.RGB;
                m_ColorType = CType.RGB;
            }

            var geodesy = GlobalSingleton.DataModel.GetGeodesy();
            VectorType bCenter = new VectorType(0, 0, 0);
            bCenter.x += geodesy.GetAlvetroReferenceSystem().Projection.Easting * 100;  //IN CM !
            bCenter.y += geodesy.GetAlvetroReferenceSystem().Projection.Northing * 100;
            OcNode rootNode = new OcNode(0x80000000, bCenter, this);

            foreach (var po in Points)
            {
                rgbiPoint p = new rgbiPoint();
                p.x = po.X;
                p.y = po.Y;
                p.z = po.Z;

                var p0 = po.PointAttributes[0];
                // Attribute 0 carries the intensity; a null entry leaves the point's intensity at
                // its default.
                if (p0 != null)
                {
                    float intensity = (float)p0.Item1;
                    if (intensity < minIntensity) minIntensity = intensity;
                    if (intensity > maxIntensity) maxIntensity = intensity;
                    p.i = intensity;
                }
                if (fileHasColor)
                {
                    var p1 = po.PointAttributes[1];
                    var p2 = po.PointAttributes[2];
                    var p3 = po.PointAttributes[3];
                    double rf = p1.Item1;
                    double gf = p2.Item1;
                    double bf = p3.Item1;
                    // Colour channels are scaled from a 16-bit range to a byte and truncated:
                    // 65535 becomes 255 and 32768 becomes 127.
                    double gt = 255.0 / 65535.0;
                    p.r = (byte)(rf * gt);
                    p.g = (byte)(gf * gt);
                    p.b = (byte)(bf * gt);
                }
                rootNode.AddPointParallel(p);
            }
            Init(rootNode);
        }

        /// <summary>
        /// type defaults to no flags, which gives depth colouring. A geodesy passed in takes
        /// precedence over the project's. If neither exists, the tree is centred on the origin.
        /// </summary>
        public MemoryPointCloud(IEnumerable<rgbiPoint> vPoints, PointCloudType type = 0, bool fitIntensity = true, SimpleGeodesy geo = null)
        {
            minIntensity = 0;
            maxIntensity = 0;
            EModel.Name = "Point Cloud";
            _pointCloudType = type;
            m_ColorType = CType.Depth;

            var hasIntensity = type.HasFlag(PointCloudType.Intensity);
            var hasRgb = type.HasFlag(PointCloudType.RGB);

            if (hasIntensity)
                m_ColorType = CType.Intensity;

            if (hasRgb)
                m_ColorType = CType.RGB;

            // The range starts at opposite extremes only when the Intensity flag is set. Without
            // it, it starts at 0, and the loop below still widens it from each point's i.
            if (hasIntensity)
            {
                minIntensity = double.MaxValue;
                maxIntensity = double.MinValue;
            }
            VectorType bCenter = new VectorType(0, 0, 0);

            var g = geo ?? GlobalSingleton.DataModel?.GetGeodesy();

            if (g != null)
            {
                bCenter.x += g.GetAlvetroReferenceSystem().Projection.Easting * 100;  //IN CM !
                bCenter.y += g.GetAlvetroReferenceSystem().Projection.Northing * 100;
            }

            OcNode rootNode = new OcNode(0x80000000, bCenter, this);

            foreach (rgbiPoint it in vPoints)
            {
                if (it.i < minIntensity) minIntensity = it.i;
                if (it.i > maxIntensity) maxIntensity = it.i;
                rootNode.AddPointParallel(it);
            }

            // With fitIntensity false, Init overwrites the measured range with 0 to 1. On empty
            // input with the Intensity flag and fitIntensity true, both bounds keep their starting
            // extremes.
            if (fitIntensity)
                Init(rootNode);
            else
                Init(rootNode, 0.0, 1.0);
        }

        /// <summary>
        /// Unlike the other constructors, this one centres the root at the origin rather than at
        /// the projection, and it leaves the cloud type unset.
        /// </summary>
        public MemoryPointCloud(IEnumerable<DatabaseRecord> vPoints)
        {
            EModel.Name = "Point Cloud";
            VectorType bCenter = new VectorType(0, 0, 0);
            OcNode rootNode = new OcNode(0x80000000, bCenter, this);

            // i counts every record, rejected ones included, so the index passed with each
            // accepted point is its position in the input sequence.
            var i = 0;
            foreach (var it in vPoints)
            {
                if (it.IsAccepted)
                {
                    // Records are converted from metres to centimetres to match the tree's unit.
                    var point = it.ToEVector3D_m() * 100;
                    rootNode.AddPointParallel(new rgbiPoint() { x = point.X, y = point.Y, z = point.Z, r = 0, g = 0, b = 0, i = 0 }, i);
                }
                i++;
            }
            InitDb(rootNode);
        }

        /// <summary>
        /// Attaches the cloud under the data model's memory point cloud manager node.
        /// </summary>
        public override void addToProject()
        {
            var node = GlobalSingleton.DataModel.GetMemPointcloudManager(true);
            node.AddChild(this);
        }

        /// <summary>
        /// Each missing link in the chain from data model to projection throws with its own
        /// message, so the failing step can be told apart.
        /// </summary>
        AlvetroReferenceSystem.AlvetroProjection getProjection()
        {
            var dm = GlobalSingleton.DataModel;
            if (dm == null)
            {
                throw new Exception("E68932 DataModel is null");
            }

            var geo = dm.GetGeodesy();
            if (geo == null)
            {
                throw new Exception("E68932 GetGeodesy() returned null");
            }

            var ers = geo.GetAlvetroReferenceSystem();
            if (ers == null)
            {
                throw new Exception("E68932 GetAlvetroReferenceSystem() returned null");
            }

            var ep = ers.Projection;
            if (ep == null)
            {
                throw new Exception("E68932 Projection is null");
            }

            return ep;
        }

        public void RequireRotationUpdate()
        {
            _updateRotationRequired = true;
        }

        /// <summary>
        /// The setter moves the cloud by the difference from the manipulator position on this axis
        /// only. With the manipulator at x = 10, setting 15 translates by (5, 0, 0). Ypos and Zpos
        /// work the same way.
        /// </summary>
        private double Xpos
        {
            get { return GetManipulatorPosition().x; }
            set { Translate(new VectorType(value - GetManipulatorPosition().x, 0, 0)); }
        }

        private double Ypos
        {
            get { return GetManipulatorPosition().y; }
            set { Translate(new VectorType(0, value - GetManipulatorPosition().y, 0)); }
        }

        private double Zpos
        {
            get { return GetManipulatorPosition().z; }
            set { Translate(new VectorType(0, 0, value - GetManipulatorPosition().z)); }
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasName = true;
            pf.hasVisible = true;
            pf.saveChildren = true;
        }

        /// <summary>
        /// Offers a single load option carrying every dropped file that CanReadFile accepts, and
        /// offers nothing when none qualify.
        /// </summary>
        public static void getDropOptions(string[] vFiles, List<DropGeneration2_jek.DropOption> options)
        {
            List<string> good = new List<string>();
            foreach (var f in vFiles)
            {
                if (CanReadFile(f)) good.Add(f);
            }
            if (good.Count == 0) return;

            LoadPointCloudsOption o = new LoadPointCloudsOption();
            o.pcfiles = good;
            options.Add(o);
        }

        /// <summary>
        /// Each file is handled on its own: missing paths are skipped, and an exception while
        /// loading one file moves the loop on to the next.
        /// </summary>
        public static void LoadPcFiles(List<string> vPointCloudFiles)
        {
            if (vPointCloudFiles.Any())
            {
                foreach (var pointCloudFilePath in vPointCloudFiles)
                {
                    try
                    {
                        if (!File.Exists(pointCloudFilePath))
                        {
                            continue;
                        }
                        //Pointcloud Create and Laod
                        var memPointCloud = new MemoryPointCloud();
                        memPointCloud.selFileInfo.filepath = pointCloudFilePath;
                        memPointCloud.Load();

                        string typeName = memPointCloud.GetFolderTypeName();
                        // The target folder is the first selectable of the cloud's folder type.
                        // The cloud is added, refreshed and selected only when it is not already a
                        // child of that folder and is not the folder itself.
                        var folder = GlobalSingleton.DataModel.GetSelectables(typeName)[0];
                        bool folderContainsChild = folder.m_Children.IndexOf(memPointCloud) != -1;
                        bool selectedNodeIsFolder = folder == memPointCloud;
                        if (!folderContainsChild && !selectedNodeIsFolder)
                        {
                            folder.AddChild(memPointCloud);
                            folder.Refresh(folder);
                            GlobalSingleton.DataModel.Select(memPointCloud);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Disables the manipulator before the base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            if (manipulator != null)
            {
                manipulator.Disable();
            }
            base.Dispose();
        }

        /// <summary>
        /// Each value goes through its property setter, so the copied settings also reach this
        /// cloud's own children.
        /// </summary>
        void GetSettingsFromPointCloud(MemoryPointCloud copyCloud)
        {
            EModel.Name = copyCloud.EModel.Name;
            this.ColorType = copyCloud.GetValueOrChildValue<CType>(nameof(ColorType));
            this.PointSize = copyCloud.GetValueOrChildValue<double>(nameof(PointSize));
            this.SolidColor = copyCloud.GetValueOrChildValue<Color>(nameof(SolidColor));
            this.DepthColorCenterOffset = copyCloud.GetValueOrChildValue<int>(nameof(DepthColorCenterOffset));
            this.DepthColorRange = copyCloud.GetValueOrChildValue<int>(nameof(DepthColorRange));
            this.DetailScale = copyCloud.GetValueOrChildValue<double>(nameof(DetailScale));
        }

        /// <summary>
        /// If object and all it's children has the same value return that value otherwise return objects value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propName"></param>
        /// <returns></returns>
        T GetValueOrChildValue<T>(string propName)
        {
            // Reads the named public property by reflection; a name with no matching property
            // makes GetProperty return null and the call fail. The result of ValueDiffInChildren
            // is returned only when its runtime type equals that of this object's value; otherwise
            // this object's own value is returned.
            var value = this.GetType().GetProperty(propName).GetValue(this, null);
            var childValue = ValueDiffInChildren(propName);
            if (value == null && childValue == null) return (T)value;
            if (value.GetType() != childValue.GetType()) return (T)value;
            return (T)childValue;
        }

        public override void OnDelete(object sender, EventArgs e)
        {
            // Closes the alignment form first, so it does not outlive the deleted cloud.
            if(_pointCloudAlignForm != null) _pointCloudAlignForm.Close();
            base.OnDelete(sender, e);
        }

        /// <summary>
        /// Explicit intensity bounds override the ones gathered by a constructor. Every node is
        /// prepared in parallel before the tree is optimized.
        /// </summary>
        public void Init(OcNode rootNode, double? minIntensity = null, double? maxIntensity = null, bool random = true)
        {
            if (minIntensity.HasValue)
                this.minIntensity = minIntensity.Value;
            if (maxIntensity.HasValue)
                this.maxIntensity = maxIntensity.Value;

            var nodes = new List<OcNode>();
            rootNode.GetAllNodes(ref nodes);
            nodes.AsParallel().ForAll(node => node.PreparePointsParrallel(random));

            // OptimizeOcTree can return a different root, so the returned node is the one used
            // from here on.
            rootNode = rootNode.OptimizeOcTree();
            rootNode.UpdateBoundingBox();
            SetCenter(rootNode.m_boundingBox);
            // The depth range is the z extent truncated to int. For zmin 100 and zmax 350.6 it is
            // 250, and the offset is the box centre z minus Center.z. The fields are written
            // directly, so children are not updated.
            _depthColorRange = (int)(rootNode.m_boundingBox.zmax - rootNode.m_boundingBox.zmin);
            _depthColorCenterOffset = (int)(rootNode.m_boundingBox.Center.z - Center.z);
            // The root is stored only after the tree is optimized and measured, and the tree
            // rotations are updated last.
            m_rootNode = rootNode;
            UpdateTreeRotations();
        }

        /// <summary>
        /// Follows the same steps as Init but prepares the nodes with the database variant and no
        /// random option. It sets _updateRotationRequired in place of calling UpdateTreeRotations.
        /// </summary>
        public void InitDb(OcNode rootNode, double? minIntensity = null, double? maxIntensity = null)
        {
            if (minIntensity.HasValue)
                this.minIntensity = minIntensity.Value;
            if (maxIntensity.HasValue)
                this.maxIntensity = maxIntensity.Value;

            var nodes = new List<OcNode>();
            rootNode.GetAllNodes(ref nodes);
            nodes.AsParallel().ForAll(node => node.PreparePointsParrallelDb());

            rootNode = rootNode.OptimizeOcTree();
            rootNode.UpdateBoundingBox();
            SetCenter(rootNode.m_boundingBox);
            _depthColorRange = (int)(rootNode.m_boundingBox.zmax - rootNode.m_boundingBox.zmin);
            _depthColorCenterOffset = (int)(rootNode.m_boundingBox.Center.z - Center.z);
            _updateRotationRequired = true;
            m_rootNode = rootNode;
        }

        /// <summary>
        /// The result is lazy: child points come first, then this cloud's own points, and nothing
        /// is read until the caller enumerates it.
        /// </summary>
        public IEnumerable<rgbiPoint> GetAllrgbiPoints()
        {
            var childPoints = m_Children.OfType<MemoryPointCloud>()
                .Where(x => x.m_rootNode != null)
                .SelectMany(x => x.m_rootNode.GetAllrgbiPoints());
            if (m_rootNode == null)
                return childPoints;
            return childPoints.Concat(m_rootNode.GetAllrgbiPoints());
        }

        /// <summary>
        /// The list is pre-sized from NumberOfPoints. This cloud is passed for every child's nodes
        /// as well as its own.
        /// </summary>
        public List<VectorType> GetAllxyzPoints()
        {
            var points = new List<VectorType>(NumberOfPoints);
            foreach (var child in m_Children.OfType<MemoryPointCloud>().Where(x => x.m_rootNode != null))
                child.m_rootNode.GetAllxyzPoints(points, this, null, true);
            if (m_rootNode != null)
                m_rootNode.GetAllxyzPoints(points, this, null, true);
            return points;
        }

        /// <summary>
        /// Walks the subtree depth first, adding a parent before its children and including only
        /// clouds that hold their own root.
        /// </summary>
        public void GetAllPointCloudChildren(List<MemoryPointCloud> v)
        {
            if (m_rootNode != null)
                v.Add(this);
            foreach (var item in m_Children.OfType<MemoryPointCloud>())
                item.GetAllPointCloudChildren(v);
        }

        /// <summary>
        /// Moves the point to manipulator-relative coordinates, applies the transpose of rotation,
        /// and moves it back, so the result is rotated about the manipulator position.
        /// </summary>
        public VectorType GetAbsolutePoint(VectorType input)
        {
            var result = new VectorType();
            input = new VectorType(input.x, input.y, input.z);
            input.Sub(GetManipulatorPosition());
            rotation.t().multiply(input, result);
            result.Add(GetManipulatorPosition());
            rotation.RotateVector(input);
            rotation.RotateVector(GetManipulatorPosition());
            return result;
        }

        /// <summary>
        /// Only file versions 1 to 3 inclusive are readable.
        /// </summary>
        public static bool CanReadFile(int version)
        {
            return version >= 1 && version <= 3;
        }

        /// <summary>
        /// The extension check ignores case. The version is the first four bytes read as an Int32,
        /// so a shorter file makes ReadInt32 throw EndOfStreamException.
        /// </summary>
        public static bool CanReadFile(string sPath)
        {
            if (!sPath.ToLower().EndsWith(".pc"))
                return false;

            int version;
            using (var stream = new FileStream(sPath, FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(stream))
            {
                version = reader.ReadInt32();
            }
            return CanReadFile(version);
        }

        #region Input handling

        public override bool OnKeyDown(KeyEventArgs e)
        {
            // The base handler gets the key first; if it handles the key, none of the shortcuts
            // below run.
            if (base.OnKeyDown(e))
                return true;

            // Space fits the palette only for intensity and depth colouring; with other colour
            // types it falls through and returns false.
            if (e.KeyCode == Keys.Space)
            {
                if (ColorType == CType.Intensity || ColorType == CType.Depth || ColorType == CType.DynamicDepth)
                {
                    FitPalette();
                    e.Handled = true;
                    return true;
                }
            }

            // Y and H switch tools and report the key as used, but they do not set e.Handled.
            if (e.KeyCode == Keys.Y)
            {
                onTransformTool();
                return true;
            }

            if (e.KeyCode == Keys.H)
            {
                onSelectTool();
                return true;
            }
            return false;

        }
        #endregion

        #region PointCloud Calculations
        /// <summary>
        /// Without children the cloud's own root is scanned, so it must not be null. With children,
        /// every selectable MemoryPointCloud with a root adds to the shared depth bounds and
        /// intensity histogram.
        /// </summary>
        void FitPalette()
        {
            double dmin = double.MaxValue, dmax = double.MinValue;
            AdaptiveHistogram imin = new AdaptiveHistogram();
            if (m_Children.Count == 0)
            {
                m_rootNode.FitPalette(ref dmin, ref dmax, imin);
            }
            else
            {
                foreach (MemoryPointCloud so in this.getSelectables<MemoryPointCloud>())
                {
                    if (so.m_rootNode != null)
                        so.m_rootNode.FitPalette(ref dmin, ref dmax, imin);
                }
            }
            
            // The intensity range is set from the 1% and 99% fractiles, so the extreme 1% at each
            // end does not stretch the palette.
            if (ColorType == CType.Intensity)
            {
                var fractilMin = imin.getFractil(0.01);
                var fractilMax = imin.getFractil(0.99);
                SetIntensityRange(fractilMin, fractilMax, false);
            }

            // Depth colouring spans the measured z range centred on its midpoint. With dmin 1000,
            // dmax 1400 and Center.Z 1100, the range is 400 and the offset is 1000 + 200 - 1100 =
            // 100. These setters pass the values on to the children.
            if (ColorType == CType.Depth || ColorType == CType.DynamicDepth)
            {
                DepthColorRange = (int)(dmax - dmin);
                DepthColorCenterOffset = (int)(dmin + DepthColorRange / 2.0 - Center.Z);
            }
        }
        #endregion
    }
}
