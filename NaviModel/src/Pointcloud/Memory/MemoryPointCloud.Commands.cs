using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// The context menu commands of a memory point cloud (see OnContextMenuCommand): the tool switches,
    /// the depth colour range, the transforms with undo, grouping and merging.
    /// </summary>
    public partial class MemoryPointCloud
    {
        /// <summary>"Edit": the manipulator, or no tool when it is already on.</summary>
        void onTransformTool()
        {
            if (CurrentTool == PointCloudTools.Manipulator)
                onDisableTool();
            else
                setTransformTool();
        }

        /// <summary>"Select": the select tool, or no tool when it is already on.</summary>
        void onSelectTool()
        {
            ((IPointcloudToolbar)this).setSelectTool();
        }

        /// <summary>The top cloud of the point cloud tree.</summary>
        MemoryPointCloud getPointCloudRoot()
        {
            return pointCloudRoot_wr.Target as MemoryPointCloud;
        }

        class DepthColorSettings : Host
        {
            public double value_m;
            private readonly string caption;

            public DepthColorSettings(string caption, double value_m)
            {
                this.caption = caption;
                this.value_m = value_m;
            }

            public void ExposeGui(Handler v)
            {
                v.DoubleWithZUnit(caption, ref value_m);
            }
        }

        /// <summary>The height span (metres in the dialog, centimetres in the cloud) that the depth colours cover.</summary>
        void onSetDepthColorRange()
        {
            var s = new DepthColorSettings("Depth color range", DepthColorRange / 100.0);
            if (!new AutoForm(s, "Set Depth Color Range").ShowDialog(GlobalSingleton.MF))
                return;
            DepthColorRange = (int)Math.Round(s.value_m * 100);
            Refresh();
        }

        /// <summary>How far the middle of the depth colours lies above the cloud's centre.</summary>
        void onColorCenterDepthOffset()
        {
            var s = new DepthColorSettings("Color center offset", DepthColorCenterOffset / 100.0);
            if (!new AutoForm(s, "Set Color Center Offset").ShowDialog(GlobalSingleton.MF))
                return;
            DepthColorCenterOffset = (int)Math.Round(s.value_m * 100);
            Refresh();
        }

        /// <summary>Fits the depth colours to the cloud's height span again, as loading does.</summary>
        void onResetDepthColorRangeAndOffset()
        {
            if (m_rootNode == null)
                return;
            DepthColorRange = (int)(m_rootNode.m_boundingBox.zmax - m_rootNode.m_boundingBox.zmin);
            DepthColorCenterOffset = (int)(m_rootNode.m_boundingBox.Center.z - Center.z);
            Refresh();
        }

        /// <summary>Mirrors the cloud in height about its centre.</summary>
        void onFlipZ()
        {
            var mirror = EMatrix3D.EYE();
            mirror[2, 2] = -1;
            RotateWithUndo("Flip Z", mirror, GetManipulatorPosition());
        }

        class OffsetSettings : Host
        {
            public double x_m, y_m, z_m;

            public void ExposeGui(Handler v)
            {
                v.DoubleWithXYUnit("X offset", ref x_m);
                v.DoubleWithXYUnit("Y offset", ref y_m);
                v.DoubleWithZUnit("Z offset", ref z_m);
            }
        }

        /// <summary>Moves the cloud by an offset the user enters.</summary>
        void onOffsetXYZ()
        {
            var s = new OffsetSettings();
            if (!new AutoForm(s, "Offset xyz").ShowDialog(GlobalSingleton.MF))
                return;
            ApplyTransformation(new EVector3D(s.x_m * 100, s.y_m * 100, s.z_m * 100));
        }

        /// <summary>Takes back every rotation, about the cloud's centre.</summary>
        void onResetRotations()
        {
            RotateWithUndo("Reset rotations", rotation.t(), GetManipulatorPosition());
        }

        /// <summary>Moves the cloud's centre to the view's target.</summary>
        void onMovePointCloudHere()
        {
            TranslateWithUndo("Move point cloud here", GlobalSingleton.glp.Camera.TargetENZ_cm - GetManipulatorPosition());
        }

        /// <summary>
        /// The menu's entry for the wall snap the selection toolbar offers: rotates the cloud so the
        /// wall through the selected points lines up with an axis (with its dialog).
        /// </summary>
        void onTransformWalls()
        {
            onSnapWall();
        }

        class DetailSettings : Host
        {
            public double detail;

            public void ExposeGui(Handler v)
            {
                v.Double("Detail scale", ref detail);
            }
        }

        /// <summary>How much of each node is drawn (1 = as the view distance asks).</summary>
        internal void onDetailSlider()
        {
            var s = new DetailSettings { detail = DetailScale };
            if (!new AutoForm(s, "Detail Slider").ShowDialog(GlobalSingleton.MF))
                return;
            DetailScale = s.detail;
            Refresh();
        }

        /// <summary>Joins the points of the clouds in this group into one cloud that replaces them.</summary>
        void onMergeToOneCloud()
        {
            var merged = createMergedCloud(null);
            foreach (var child in m_Children.OfType<MemoryPointCloud>().ToList())
                RemoveChild(child);
            AddChild(merged);
            Refresh();
        }

        /// <summary>A new cloud, named as this one, with the points (and intensities and colours) of every cloud in this group.</summary>
        public MemoryPointCloud createMergedCloud(Alvetro.MGeodesy.SimpleGeodesy geo)
        {
            var clouds = new List<MemoryPointCloud>();
            GetAllPointCloudChildren(clouds);
            var type = clouds.Aggregate((PointCloudType)0, (t, c) => t | c._pointCloudType);
            var merged = new MemoryPointCloud(getPointsAll().ToList(), type, true, geo);
            merged.EModel.Name = EModel.Name;
            return merged;
        }

        /// <summary>The rotation of the plane through the selected points: heading, roll and pitch of its normal.</summary>
        void onDirectionOfSelectedPoints()
        {
            const string task = "Direction of selected points";
            var selected = getSelectedPoints(task, 3);
            if (selected == null)
                return;
            EPlane plane = Geometry.calculateBestFitPlane(selected);
            if (plane == null)
            {
                EMessageBox.ShowError("Couldn't create plane from points", task);
                return;
            }
            var d = new DirectionVector { numberOfPoints = selected.Count };
            EVector3D n = plane.m_N.z < 0 ? plane.m_N * -1 : plane.m_N;
            const double deg = 180 / Math.PI;
            // Seen as a wall (vertical plane): the heading the wall faces, its lean as pitch and roll 0.
            d.headingVertical = (Math.Atan2(n.x, n.y) * deg + 360) % 360;
            d.pitchVertical = Math.Atan2(n.z, Math.Sqrt(n.x * n.x + n.y * n.y)) * deg;
            // Seen as a floor (horizontal plane): its tilt along and across the heading of steepest slope.
            d.headingHorizontal = d.headingVertical;
            d.pitchHorizontal = Math.Atan2(n.y, n.z) * deg;
            d.rollHorizontal = Math.Atan2(n.x, n.z) * deg;
            var stats = new EStatistics(false);
            foreach (var p in selected)
                stats.AddValue(plane.DistanceToPoint(p));
            d.stdForFit = stats.StddevZero();
            new AutoForm(d, task).ShowDialog(GlobalSingleton.MF);
        }

        void getGroupWithItems(List<string> v)
        {
            v.AddRange(GetSiblings().Select(s => s.GetLabel()));
        }

        void getAlignWithItems(List<string> v)
        {
            v.AddRange(GetSiblings().Select(s => s.GetLabel()));
        }

        /// <summary>Puts this cloud and the sibling with this index in a new group in their place.</summary>
        void onGroupWithClick(int i)
        {
            var other = GetSiblings().ToList()[i];
            var parent = m_Parent;
            var group = new MemoryPointCloud();
            group.EModel.Name = "Group";
            parent.AddChildAt(group, parent.m_Children.IndexOf(this));
            MoveToGroup(group);
            other.MoveToGroup(group);
        }

        /// <summary>Whether this cloud is the group cloud or lies somewhere below it.</summary>
        public bool InGroup(MemoryPointCloud group)
        {
            for (ESelectable s = this; s != null; s = s.m_Parent)
                if (s == group)
                    return true;
            return false;
        }

        /// <summary>Memory point clouds are added to the "PointClouds" folder of the project tree.</summary>
        public string GetFolderTypeName()
        {
            return ProjectTree.PointCloudManager.s_GetTypeName();
        }

        /// <summary>
        /// Reads an ASCII point file by the template's columns (X, Y or lat/long, Z and optional red, green, blue
        /// and intensity) into this cloud.
        /// </summary>
        public void LoadFromTemplate(EImportTemplate it, string sFile)
        {
            var t = (ImportTemplate)it;
            var sr = EFile.readTextFile(sFile);
            if (sr == null)
                return;
            EModel.Name = System.IO.Path.GetFileName(sFile);
            var geodesy = t.m_bGeographic ? GlobalSingleton.DataModel.GetGeodesy() : null;
            bool rgb = t.m_sR != "" && t.m_sG != "" && t.m_sB != "";
            bool intensity = t.m_sI != "";
            var points = new List<rgbiPoint>();
            using (sr)
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] r = t.SplitLine(line);
                    if (!t.ParseEN(r, t.m_sX, t.m_sY, out double e, out double n, geodesy))
                        continue;
                    t.ParseDoubleWithZUnit(r, t.m_sZ, out double z, 0);
                    var p = new rgbiPoint { x = e * 100, y = n * 100, z = z * 100, index = points.Count };
                    if (rgb)
                    {
                        t.ParseInt(r, t.m_sR, out int red, 0);
                        t.ParseInt(r, t.m_sG, out int green, 0);
                        t.ParseInt(r, t.m_sB, out int blue, 0);
                        p.r = (byte)red; p.g = (byte)green; p.b = (byte)blue;
                    }
                    if (intensity)
                        t.ParseDouble(r, t.m_sI, out p.i, 0);
                    points.Add(p);
                }
            }
            _pointCloudType = (rgb ? PointCloudType.RGB : 0) | (intensity ? PointCloudType.Intensity : 0);
            m_ColorType = rgb ? CType.RGB : intensity ? CType.Intensity : CType.Depth;
            // As the constructors do: the root cell is centred on the projection's false origin, in centimetres.
            var projection = GlobalSingleton.DataModel.GetGeodesy().GetAlvetroReferenceSystem().Projection;
            var rootNode = new OcNode(0x80000000, new EVector3D(projection.Easting * 100, projection.Northing * 100, 0), this);
            minIntensity = intensity ? double.MaxValue : 0;
            maxIntensity = intensity ? double.MinValue : 0;
            foreach (var p in points)
            {
                if (intensity)
                {
                    minIntensity = Math.Min(minIntensity, p.i);
                    maxIntensity = Math.Max(maxIntensity, p.i);
                }
                rootNode.AddPointParallel(p);
            }
            Init(rootNode);
        }

        /// <summary>A histogram's range (RangeChanged: double[] { min, max }) sets the intensity or depth colour range.</summary>
        public void OnEvent(string name, object args)
        {
            if (name != "RangeChanged" || !(args is double[] range))
                return;
            if (ColorType == CType.Intensity)
                SetIntensityRange(range[0], range[1], true);
            else if (ColorType == CType.Depth || ColorType == CType.DynamicDepth)
            {
                DepthColorRange = (int)(range[1] - range[0]);
                DepthColorCenterOffset = (int)(range[0] + DepthColorRange / 2.0 - Center.Z);
                Refresh();
            }
        }

        /// <summary>Colours intensities from min to max (real values) over the palette, here and in the child clouds.</summary>
        void SetIntensityRange(double min, double max, bool refresh)
        {
            intensityfrac0 = IntensityToGl(min);
            intensityfrac1 = IntensityToGl(max);
            foreach (var child in m_Children.OfType<MemoryPointCloud>())
                child.SetIntensityRange(min, max, false);
            if (refresh)
                Refresh();
        }

        /// <summary>Recomputes the depth colour and fade coordinates of every point, here and in the child clouds.</summary>
        private void UpdateTextureCoordinates()
        {
            m_rootNode?.UpdateTextureCoordinates(_fadeDist, _depthColorRange);
            foreach (var child in m_Children.OfType<MemoryPointCloud>())
                child.UpdateTextureCoordinates();
            Refresh();
        }

        /// <summary>The cloud's centre (the manipulator's pivot) becomes the centre of the box.</summary>
        private void SetCenter(EBoundingBox bb)
        {
            Center = bb.Center;
        }

        /// <summary>
        /// Writes the points (metres, already shifted by the caller) as an ASCII PCD file named filename in the
        /// temporary folder, where the meshing tool reads them (see WriteValues). A ".pc" source is written the same
        /// way: the file holds coordinates only.
        /// </summary>
        public static void CreatePCDFile(MemoryPointCloud cloud, List<EVector3D> points, string filename, bool isPointCloudFile)
        {
            WriteValues(cloud, 3, points, filename);
        }

        /// <summary>
        /// Writes the selected points as CreatePCDFile does, first put in the frame of the full cloud's file:
        /// scaled from centimetres to metres and shifted by minvalues; selected holds them so afterwards.
        /// </summary>
        public static void CreatePCDOnSelected(MemoryPointCloud cloud, string filename, ref List<EVector3D> selected, EVector3D minvalues, bool isPointCloudFile)
        {
            selected = selected.Select(p => p * 0.01 - minvalues).ToList();
            WriteValues(cloud, 3, selected, filename);
        }

        /// <summary>A TIN surface through the points (the selected points when there is a selection), added to the surveys.</summary>
        void onCreateTIN()
        {
            const string task = "Create TIN";
            var clouds = getClouds(task, out var selected);
            if (clouds == null)
                return;
            foreach (var cloud in clouds)
            {
                var points = (selected ? cloud.getPointsSelected() : cloud.getPointsAll()).Select(p => new EVector3D(p.x, p.y, p.z)).ToList();
                // Triangulated from the points alone, as a dropped point file is (a TIN of outlines needs an outline).
                var tin = new TinSurvey(cloud.GetLabel());
                try
                {
                    tin.LoadPoints(points);
                }
                catch (Exception)
                {
                    GlobalSingleton.LogError(task + ": " + cloud.GetLabel() + " could not be triangulated");
                    continue;
                }
                GlobalSingleton.DataModel.GetSurveyManager(true).AddChild(tin);
            }
        }

        /// <summary>
        /// Opens the EC-3D noise removal on this cloud (its selected points when there is a selection), closing the one
        /// open before. topLevel tells a cloud of its own from one in a group; both are cleaned on their own points.
        /// </summary>
        internal void onEC3DRemoveNoise(bool topLevel, Dictionary<string, List<int>> allSelectedIndices)
        {
            ec3DForm?.Close();
            ec3DForm = new EC3D.EC3DForm(new EC3D.EC3DPointCloud(this, allSelectedIndices));
            ec3DForm.Show(GlobalSingleton.MF.DockPanel);
        }

        /// <summary>Reads the cloud from its .pc file (selFileInfo.filepath), the layout SaveBinary writes; false when the file is not one.</summary>
        protected override bool Load()
        {
            using (var br = new System.IO.BinaryReader(System.IO.File.OpenRead(selFileInfo.filepath)))
                LoadBinary(br, null, System.IO.Path.GetFileNameWithoutExtension(selFileInfo.filepath));
            return EModel.Name != "LoadError";
        }

        /// <summary>A DTM from the points (the selected ones when there is a selection), made by the DTM import.</summary>
        void onCreateDTM()
        {
            createDTM("Create DTM", false);
        }

        /// <summary>A DTM whose height is the intensity of the points, made by the DTM import.</summary>
        void onCreateHeatMapDTM()
        {
            createDTM("Create heatmap (DTM)", true);
        }

        /// <summary>
        /// Writes each cloud's points (metres; height up, or the intensity as height) to an XYZ file in the temporary
        /// folder and hands the files to the DTM import, which asks for the model's settings.
        /// </summary>
        private void createDTM(string task, bool intensityAsHeight)
        {
            var clouds = getClouds(task, out var selected);
            if (clouds == null)
                return;
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            var files = new List<EFileInfo>();
            foreach (var cloud in clouds)
            {
                var fn = EUtil.GetTempFileName(cloud.GetLabel(), ".xyz");
                using (var sw = new System.IO.StreamWriter(fn))
                    foreach (var p in selected ? cloud.getPointsSelected() : cloud.getPointsAll())
                        sw.WriteLine((p.x * 0.01).ToString(invariant) + " " + (p.y * 0.01).ToString(invariant) + " " + (intensityAsHeight ? p.i : p.z * 0.01).ToString(invariant));
                files.Add(new EFileInfo(fn));
            }
            var transform = new Alvetro.Common.Utils.SourceTransform(1.0, 1.0, GlobalSingleton.getPositiveUpScale());
            DBSurveyFactory.CreateDTM_Q(files, files.Select(f => transform).ToList(), GetLabel());
        }
    }
}
