/*
 * Exports in-memory point clouds as a world-file-referenced PNG heat map, as XYZ text or an ASCII
 * PCD file, or as a binary .pc file, and reads that binary format back. It also applies rotations,
 * translations and pivot moves through undo/redo history events. Each export command follows the
 * same path: a program-feature check, then getClouds to choose between the active selection and
 * the visible child clouds, then an AutoForm settings dialog, then one write per cloud with each
 * result logged. Point coordinates are held in centimetres and multiplied by 0.01 on output.
 * Translate, Rotate and UpdateTreeRotations keep Center, _rotation and the octree's 4x4 matrix in
 * step. SaveBinary and LoadBinary must write and read the fields in the same order.
 */
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using progressCallback = Alvetro.Common.MGeometry.progressCallback;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// Pointcloud wich sits in memory only and is used for exports
    /// </summary>
    public partial class MemoryPointCloud : ETopping, Importable, IManipulatable, EventSender.Listener, IPointcloudToolbar, CaltaTec.IPaletteHost
    {
        #region Common

        /// <summary>
        /// Show dialog with which the user can save the pointcloud in the parameterized graphics format as a georeferenced image.
        /// It uses .wld file for georeference and .png as the pointcloud format. A pseudo color ramp will be created from the the intensity of the PointCloud.
        /// </summary>
        public void onCreateHeatMapGeotiff()
        {
            if(!DataModel.CheckProgramFeature(true, DataModel.programFeatures.PointCloudSave)) return;

            var task = "Create heatmap (GeoTIFF)...";
            // When a selection is active, getClouds returns only this cloud and sets selected to
            // true; otherwise it returns the visible child clouds or this cloud. A null result
            // means the user cancelled the choice.
            var clouds = getClouds(task, out var selected);
            if (clouds == null)
                return;
            // The settings receive one bounding box per cloud, built from the same point set
            // (selected or all) that is exported below.
            var settings = new InterpolatedGeotiffSettings(clouds.Select(k => getbox(k, selected)).ToList());
            if (!new AutoForm(settings, task, asIChangeNotify: true).ShowDialog())
                return;
            // Despite its name, this list collects the paths written without error, and those
            // paths are handed to OnDragDrop at the end. Paths that failed are only logged.
            var fails = new List<string>();
            var count = 0;
            foreach (var cloud in clouds)
            {
                var points = selected ? cloud.getPointsSelected() : cloud.getPointsAll();
                var fn = settings.nn.getFn(cloud, "png");
                // The cell size is passed in metres. A null result means the image and its world
                // file were written.
                var err = saveInterpolatedGeotiff(fn, points, settings.cellsize_m);
                if (err == null)
                {
                    fails.Add(fn);
                    GlobalSingleton.LogMessage(fn);
                    count++;
                }
                else
                    GlobalSingleton.LogError(fn + " " + err);
            }

            GlobalSingleton.DataModel.OnDragDrop(fails);
        }

        /// <summary>
        /// Try to save the pointcloud in the parameterized graphics format as a georeferenced image.
        /// It uses .wld file for georeference and .png as the pointcloud format. A pseudo color ramp will be created from the the intensity of the PointCloud.
        /// The function will return an error in the case it fails to save the pointcloud.
        /// </summary>
        /// <param name="fn">
        /// Filename of where the pointcloud should be saved
        /// </param>
        /// <param name="points">
        /// Pointcloud point list
        /// </param>
        /// <param name="cellsize_m">
        /// Size of a raster cell in meters
        /// </param>
        /// <returns>
        /// Error as a string, null if sucessful
        /// </returns>
        public static string saveInterpolatedGeotiff(string fn, IEnumerable<rgbiPoint> points, double cellsize_m)
        {
            // Every exception from the actual work becomes the returned message, so callers only
            // need to check for a non-null string.
            try
            {
                return saveInterpolatedGeotiff_risky(points, fn, cellsize_m);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private static string saveInterpolatedGeotiff_risky(IEnumerable<rgbiPoint> points, string fn, double cellsize_m)
        {
            // Intensity takes the place of z, so the triangulated surface is intensity over x/y in
            // centimetres, and interpolating it gives the heat map.
            var verticies = points.Select(k => new EVector3D(k.x, k.y, k.i)).ToList();
            var triangles = new Triangulator(verticies);
            // The grid works in whole centimetres. For example, 0.25 m becomes 25 cm.
            int cellsize_cm = (int)Math.Round(cellsize_m * 100);
            var relmap = new ShadedRelief(new ShadedRelief.MapSettings() { cellSizeMode = 2, cellSize_cm = cellsize_cm });
            var bb = triangles.GetBoundingBox();
            // The box is snapped to the cell grid so that the sample positions below line up with
            // the raster cells.
            bb.SnapBounding(cellsize_cm);
            // Sampling happens at cell centres. With xmin = 0 and 25 cm cells, x runs 12.5, 37.5,
            // and so on, and stops once it passes xmax.
            for (double y = bb.ymin + cellsize_cm * 0.5; y <= bb.ymax; y += cellsize_cm)
            {
                for (double x = bb.xmin + cellsize_cm * 0.5; x <= bb.xmax; x += cellsize_cm)
                {
                    var z = triangles.getSourceZ(x, y);
                    // int.MinValue marks a position that the triangulation does not cover, and
                    // such cells get no point. Covered cells are added in metres, with the
                    // interpolated intensity as height.
                    if (z != int.MinValue)
                        relmap.addPoint(new EVector3D(x * 0.01, y * 0.01, z * 0.01));
                }
            }

            // With lighting off, the image colours come only from the depth ramp, which here is
            // the interpolated intensity.
            var light = new LightSettings();
            light.m_bLightEnabled = false;
            var lightedMap = relmap.getImage_depth(null, light);
            // The world file is anchored at the centre of the snapped box, converted from
            // centimetres to metres, and is written with rotation 0 and the cell size in
            // centimetres.
            var worldpos = new EVector2D(bb.Center * 0.01);
            WorldFileWriter wfw = new WorldFileWriter();
            wfw.writeWorldFile(fn, worldpos, 0, cellsize_cm, lightedMap.Width, lightedMap.Height);
            lightedMap.Save(fn);

            return null;
        }
        #endregion
        #region Save AS

        // Public

        public void onSaveAsXYZ()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.PointCloudSave)) return;

            const string task = "Export XYZ";
            var clouds = getClouds(task, out var selected);
            if (clouds == null)
                return;
            var settings = new XyzSettings();
            if (!new AutoForm(settings, task, asIChangeNotify: true).ShowDialog())
                return;
            // One transformer, built from the dialog settings, is shared by all the clouds in the
            // export.
            var transformer = settings.transformer.getTransformer();
            var count = 0;
            foreach (var cloud in clouds)
            {
                var fn = settings.nn.getFn(cloud, "xyz");
                // Passing simplePCD = false produces plain XYZ lines, with colour and intensity
                // columns added when present.
                var err = cloud.saveAsXYZ(fn, false, selected, transformer);
                if (err == null)
                {
                    GlobalSingleton.LogMessage(fn);
                    count++;
                }
                else
                    GlobalSingleton.LogError(fn + " " + err);
            }

            // A warning icon is shown as soon as any cloud failed to save.
            var icon = count == clouds.Count ? MessageIcon.Info : MessageIcon.Warning;

            // The buttons return 0 for OK, 1 to open the log window and 2 to open the output
            // folder.
            var result = EMessageBox.Show(count + "/" + clouds.Count + " File(s) successfully exported" + "\n" +
                                           "More details in log window.",
                                           task, "OK|Open log window|Open folder{folder}", icon);
            if (result == 1)
                GlobalSingleton.DataModel.showLogWindow();
            else if (result == 2)
                EUtil.OpenFolder(settings.nn.getFolder());
        }

        /// <summary>
        /// Returns 0 when there is no select tool or nothing is selected. Otherwise the dialog maps
        /// "Selection" (0) to 1, "Entire Point Cloud" (1) to 0, and Cancel or any other answer to
        /// -1.
        /// </summary>
        private int getAllOrSelected(string task)
        {
            if (SelectTool == null) return 0;

            if (!SelectTool.SomethingSelected()) return 0;

            int response = EMessageBox.Show("A selection is currently active, what to use?",
                                            task,
                                            "Selection|Entire Point Cloud|Cancel");

            return response == 1 ? 0 : (response == 0 ? 1 : -1);
        }

        /// <summary>
        /// Try to save the pointcloud in Asc-II format
        /// (X, Y, Z in meters with 2 decimals).
        /// The function will return an error in the case fails the save operation.
        /// </summary>
        /// <param name="fn">
        /// Filename of where the pointcloud should be saved
        /// </param>
        /// <returns>
        /// Error as a string, null in the case the operation is sucesssfull
        /// </returns>
        public string saveAsXYZ(string fn, bool simplePCD, bool selected, IPosTransform transformer = null)
        {
            if (transformer == null)
                transformer = new ENTransform(1.0, null); //default to 1:1
            string error = null;
            try
            {
                error = saveAsXYZ_risky(fn, simplePCD, selected, transformer);
            }
            catch (OutOfMemoryException)
            {
                return "Could not save PointCloud as you ran out of memory.";
            }
            return error;
        }

        public string saveAsXYZ_risky(string fn, bool simplePCD, bool selected, IPosTransform transformer)
        {
            // getPointsAll gathers points from every descendant cloud, while the selected set
            // carries only coordinates.
            IEnumerable<rgbiPoint> points = selected ? getPointsSelected() : getPointsAll();
            // Column presence is decided once over all points, so every line has the same columns.
            // A channel counts as present when any point has a nonzero value.
            getAttributePresence(out var hasIntensity, out var hasColors);

            int pointIdx = 0;
            // When writeFileStream returns null, the writer block is skipped.
            using (Stream s = EFile.writeFileStream(fn))
                if (s != null)
                using (StreamWriter sw = new StreamWriter(s))
                {
                    if (simplePCD)
                    {
                        //point cloud data document for cloudcompare:
                        //from http://docs.pointclouds.org/trunk/classpcl_1_1_p_c_d_writer.html#details
                        points = points.ToList();
                        var numberOfPoints = points.Count();
                        // The header declares four float fields (x y z rgb), an unorganized cloud
                        // (HEIGHT 1, WIDTH = POINTS = count) and ASCII data.
                        var headerData = "# .PCD v0.7 - Point Cloud Data file format\r\n" +
                                    "VERSION 0.7\r\n" +
                                    "FIELDS x y z rgb\r\n" +
                                    "SIZE 4 4 4 4\r\n" +
                                    "TYPE F F F F\r\n" +
                                    "COUNT 1 1 1 1\r\n" +
                                    "WIDTH " + numberOfPoints + "\r\n" +
                                    "HEIGHT 1\r\n" +
                                    "VIEWPOINT 0 0 0 1 0 0 0\r\n" +
                                    "POINTS " + numberOfPoints + "\r\n" +
                                    "DATA ascii\r\n";
                        sw.Write(headerData);
                    }
                    foreach (var _v in points)
                    {
                        pointIdx++;

                        // Stored centimetres are scaled to metres before the transformer is
                        // applied, and the transformer's own format method produces the text for
                        // each axis.
                        transformer.transform(_v.x * 0.01, _v.y * 0.01, _v.z * 0.01, out double tx, out double ty, out double tz);
                        transformer.format(tx, ty, tz, out string sx, out string sy, out string sz);

                        sw.Write(sx);
                        sw.Write(' ');
                        sw.Write(sy);
                        sw.Write(' ');
                        sw.Write(sz);

                        //simplePCD will cause rgb format problems with cloudcompare - so using these packs it back in as a single color
                        //see also
                        //https://stackoverflow.com/questions/42544292/how-do-i-use-rgb-color-streams-from-the-azure-kinect-sdk-with-pcl
                        //and https://stackoverflow.com/a/7725993
                        if (simplePCD)
                            sw.Write(" " + 0.ToString()); //FIELD SIZE TYPE 
                        else
                        {
                            // Colour channels are written as whole numbers using the invariant
                            // culture, so the output does not depend on the machine's locale.
                            if (hasColors)
                            {
                                sw.Write(' ');
                                sw.Write(_v.r.ToString(CultureInfo.InvariantCulture));
                                sw.Write(' ');
                                sw.Write(_v.g.ToString(CultureInfo.InvariantCulture));
                                sw.Write(' ');
                                sw.Write(_v.b.ToString(CultureInfo.InvariantCulture));
                            }

                            if (hasIntensity)
                            {
                                sw.Write(' ');
                                // Intensity is written with at most two decimals, for example
                                // 12.345 becomes "12.35" and 12 becomes "12".
                                sw.Write(_v.i.ToString("0.##", CultureInfo.InvariantCulture));
                            }
                        }

                        sw.WriteLine();
                    }
                    sw.Close();
                }

            return null;
        }
        #endregion

        /// <summary>
        /// Get Deteiled sources as list
        /// </summary>
        /// <param name="sources">The list</param>
        public override void getSourceDesctriptors(List<SourceDescriptor> sources)
        {
            base.getSourceDesctriptors(sources);
            // The descriptor for this cloud's points is added after those supplied by the base
            // class.
            sources.Add(new MemCloudSourceDescriptor(this, "Points"));
        }

        private List<MemoryPointCloud> getClouds(string task, out bool selected)
        {
            // An active selection takes priority, and in that case only this cloud is exported,
            // using its selected points.
            if (SelectTool != null && SelectTool.SomethingSelected())
            {
                selected = true;
                return new List<MemoryPointCloud>() { this };
            }

            selected = false;
            return getRoots(task);
        }

        /// <summary>
        /// Only visible MemoryPointCloud children are considered. With more than one, "Individual"
        /// (0) keeps the list, "Combined" (1) clears it so that this cloud alone is exported with
        /// all descendant points through getPointsAll, and "Cancel" (2) returns null. An empty list
        /// falls back to this cloud.
        /// </summary>
        private List<MemoryPointCloud> getRoots(string task)
        {
            var clouds = GetChildren<MemoryPointCloud>().Where(k => k.visible).ToList();
            if (clouds.Count > 1)
            {
                var result = EMessageBox.Show("Export " + clouds.Count + " files into...", task, "Individual|Combined|Cancel");
                if (result == 2)
                    return null;
                if (result == 1)
                    clouds.Clear();
            }
            if (clouds.Count == 0)
                clouds.Add(this);
            return clouds;
        }

        private static EBoundingBox getbox(MemoryPointCloud pc, bool selected)
        {
            // The box is built from raw point coordinates, in centimetres.
            var points = selected ? pc.getPointsSelected() : pc.getPointsAll();
            var box = new EBoundingBox();
            foreach (var pt in points)
                box.Add(pt.x, pt.y, pt.z);
            return box;
        }

        /// <summary>
        /// Used for saving - this way only the pointcloud itself is saved. Childs will be saved in other files.
        /// </summary>
        protected override string GetSaveFolderName()
        {
            // Only clouds nested under another MemoryPointCloud get a save folder; a top-level
            // cloud returns null.
            if (!(m_Parent is MemoryPointCloud))
                return null;
            return ProjectTree.MemPontcloudsManager.savefolder;
        }
        /// <summary>
        /// Get the Files File-Extension
        /// </summary>
        public override string GetFileExtension()
        {
            if (!(m_Parent is MemoryPointCloud))
                return null;
            return ProjectTree.MemPontcloudsManager.fileExtension;
        }
        /// <summary>
        /// Needed for Save Children Dialog - Saves the Pointcloud itself
        /// </summary>
        /// <param name="absolutePath">Path where file shall be saved to</param>
        protected override bool DoFileSave(string absolutePath)
        {
            return SaveBinary(absolutePath);
        }

        protected override void Save()
        {
        }

        /// <summary>
        /// Save the octree as binary
        /// </summary>
        /// <param name="fileNameAbs">Path where file shall be saved to</param>
        /// <param name="updateInternalFilename">Whether the stored file path is set to the saved file</param>
        internal bool SaveBinary(string fileNameAbs, bool updateInternalFilename = true)
        {
            // A null path is treated as a cancelled dialog and reported as false.
            if (fileNameAbs == null)
                return false; // calcelled

            var fi = new FileInfo(fileNameAbs);
            // An existing file gets its write time set to now before it is overwritten.
            if (fi.Exists)
                fi.LastWriteTime = DateTime.Now;

            {
                using (Stream s = EFile.writeFileStream(fileNameAbs))
                    if (s != null)
                        using (BinaryWriter bw = new BinaryWriter(s))
                        {
                            // The layout is: int version 3, a byte of type flags, the rotation
                            // doubles, Center x/y/z, a bool marking whether a root node follows
                            // (then its data), and, when the Intensity flag is set,
                            // intensityWorth, minIntensity, maxIntensity and IntensityDecimals.
                            bw.Write(3);
                            bw.Write((byte)_pointCloudType);

                            // LoadBinary reads back exactly nine doubles here, so rotation.data
                            // must hold nine values.
                            foreach (var d in rotation.data)
                            {
                                bw.Write(d);
                            }

                            bw.Write(Center.x);
                            bw.Write(Center.y);
                            bw.Write(Center.z);

                            if(m_rootNode != null)
                            {
                                bw.Write(true);
                                m_rootNode.SaveBinary(bw);
                            }
                            else
                                bw.Write(false);

                            if (_pointCloudType.HasFlag(PointCloudType.Intensity))
                            {
                                // A null intensityWorth is saved as 0.
                                bw.Write(intensityWorth.GetValueOrDefault());
                                bw.Write(minIntensity);
                                bw.Write(maxIntensity);
                                bw.Write(IntensityDecimals);
                            }

                            // Undo/redo snapshots pass false here, so writing a temporary file
                            // does not change the cloud's stored path.
                            if (updateInternalFilename)
                                selFileInfo.filepath = fileNameAbs;

                            s.Close();
                        }
            }

            return true;
        }

        internal void LoadBinary(BinaryReader br, progressCallback progress, string fileName = null)
        {
            // On an unreadable version, the model is renamed "LoadError" and nothing else is read
            // or changed.
            var version = br.ReadInt32();
            if (!CanReadFile(version))
            {
                GlobalSingleton.LogMessage("Could not load .pc file. Not a pointcloud or unextpected version: " + version);
                this.EModel.Name = "LoadError";
                return;
            }
            if (fileName != null)
                this.EModel.Name = fileName;

            var t = br.ReadByte();
            _pointCloudType = (PointCloudType)t;

            // These nine doubles are the matrix values that SaveBinary wrote from rotation.data.
            double[] v = new double[9];
            for (int i = 0; i < 9; i++)
            {
                v[i] = br.ReadDouble();
            }

            _rotation = new EMatrix3D(v);

            Center = new EVector3D
            {
                x = br.ReadDouble(),
                y = br.ReadDouble(),
                z = br.ReadDouble(),
            };

            OcNode rootNode = null;
            if(br.ReadBoolean())
            { 
                // The root node uses the same constant as onSaveAsPCOCT (0x80000000) and is
                // centred on the loaded Center.
                rootNode = new OcNode(2147483648u, Center, this);
                // The node loader receives the file version so it can read older layouts.
                rootNode.LoadBinary(br, version);
            }

            if (_pointCloudType.HasFlag(PointCloudType.Intensity))
            {
                // A file may end before the intensity block. In that case only IntensityDecimals
                // is set, to 5, and the other intensity fields keep their current values.
                if (br.BaseStream.Position != br.BaseStream.Length)
                {
                    intensityWorth = br.ReadDouble();
                    minIntensity = br.ReadDouble();
                    maxIntensity = br.ReadDouble();
                    IntensityDecimals = br.ReadInt32();
                }
                else
                    IntensityDecimals = 5;
            }

            if (rootNode != null)
            {
                rootNode.UpdateBoundingBox();
                // Files older than version 3 queue a background command that rebuilds the tree
                // layout. Since SaveBinary always writes version 3, a file saved again skips this
                // step.
                if (version < 3)
                {
                    GlobalSingleton.CmdManager.Add("Upgrading PointCloud", (o, cb) => UpgradeBinPointCloud(cb));
                }
            }

            _updateRotationRequired = true;
            // The loaded tree replaces m_rootNode only after all fields have been read, and cache
            // nodes are refreshed only when a tree exists.
            m_rootNode = rootNode;
            if (m_rootNode != null)
                UpdateCacheNodes();
        }

        private void UpgradeBinPointCloud(progressCallback cb)
        {
            // The tree is unoptimized first and then optimized again, with progress reported
            // before each step.
            cb.Invoke(-1, "Updating PointCloud");
            m_rootNode.UnOptimizeOcTree();
            cb.Invoke(0.5, "Updating PointCloud");
            m_rootNode.OptimizeOcTree();
        }

        #region ETopping Routine
        // This is used to save and load all the variables.
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Each value has a key and, where given, a default. The keys "minIntensity" and
            // "maxIntensity" store the fractions intensityfrac0/1, not the minIntensity and
            // maxIntensity fields.
            ser.SerializeDouble(ref m_PointSize_px, "PointSize", 2.0);
            ser.SerializeEnum<CType>(ref m_ColorType, "ColorMode", CType.Depth);
            ser.SerializeColor(ref m_Color, "SolidColor", Color.White);
            ser.SerializeInt(ref _depthColorCenterOffset, "DepthCenterOffset");
            ser.SerializeInt(ref _depthColorRange, "DepthRange");
            ser.SerializeSerializable(pb, "Palette");
            ser.SerializeDouble(ref _fadeDist, "FadeDistance", 2500);
            ser.SerializeBool(ref m_Faded, "faded");
            ser.SerializeDouble(ref _detailScale, "DetailScale", 1.0);
            ser.SerializeBool(ref _locked, "Locked");
            ser.SerializeDouble(ref intensityfrac0, "minIntensity");
            ser.SerializeDouble(ref intensityfrac1, "maxIntensity");
        }

        /// <summary>
        /// Handle the update calls from DataModel
        /// </summary>
        /// <param name="nEvent">Type of message</param>
        /// <param name="o">Object that the message refers to</param>
        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
        }
        #endregion

        #region Transformation

        /// <summary>
        /// Modyfies the rotation matrix of the pointcloud according to the angle (degrees presumably) and axis, and rotates the pointcloud correspondigly
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="axis"></param>
        public void ApplyRotation(double angle, Manipulator.Axis axis)
        {
            var action = "Rotate ";
            EVector3D delta_angle = null;
            // The axis picks a component of delta_angle, and the angle is always negated: X fills
            // the y component and Y fills the x component. For example, 10 about X gives (0, -10,
            // 0). An axis not listed leaves delta_angle null.
            switch (axis)
            {
                case Manipulator.Axis.X:
                    delta_angle = new EVector3D(0.0, -angle, 0.0);
                    action += "X";
                    break;
                case Manipulator.Axis.Y:
                    delta_angle = new EVector3D(-angle, 0.0, 0.0);
                    action += "Y";
                    break;
                case Manipulator.Axis.Z:
                    delta_angle = new EVector3D(0.0, 0.0, -angle);
                    action += "Z";
                    break;
            }

            // The history label reads, for example, "Rotate Z (10.00 deg)".
            action += " (" + angle.ToString("F2") + " deg)";
            var mat = EMatrix3D.rotationMatrixDEG(delta_angle);
            // The rotation pivot is the cloud's Center, taken from GetManipulatorPosition.
            RotateWithUndo(action, mat, GetManipulatorPosition());
        }

        public void ApplyTransformation(EVector3D translation)
        {
            var x = translation.x;
            var y = translation.y;
            var z = translation.z;
            var sx = x.ToString("F2");
            var sy = y.ToString("F2");
            var sz = z.ToString("F2");
            // The label reads, for example, "Translate (1.50;0.00;-2.00)". F2 formatting uses the
            // current culture.
            var s = "Translate (" + sx + ";" + sy + ";" + sz + ")";

            TranslateWithUndo(s, translation);
        }

        /// <param name="apply">Applies the transformation if set to true, if set to false, the transformation will serve as the default path of the pointcloud</param>
        public void TransformWithUndo(string name, EMatrix3D mat, EVector3D pivot, EVector3D translation, bool apply = true)
        {
            var pcTransformEvent = new PointCloudTransformEvent(this, name, mat, pivot, translation);
            // With apply = true the event goes to RedoEventQueue; otherwise it is added straight
            // to history with the flag set to false.
            if (apply) //asynchronous
                RedoEventQueue.Enqueue(pcTransformEvent);
            else //automatic method, synchronous
                GetDataModel().GetHistory().AddEvent(pcTransformEvent, false);
        }

        /// <summary>
        /// Rotates the pointcloud around its origin. Rendering live to the view
        /// </summary>
        public void RotateWithUndo(string name, EMatrix3D mat, EVector3D pivot)
        {
            // Redo rotates with the stored matrix and pivot, and Undo rotates with the matrix's
            // inverse about the same pivot.
            var pcRotationEvent = new PointCloudRotaionEvent(this, name, mat, pivot);
            pcRotationEvent.matrix = mat;
            pcRotationEvent.pivot = pivot;
            GetDataModel().GetHistory().AddEvent(pcRotationEvent, true);
        }

        /// <summary>
        /// Rotates a 4x4 matrix; with the rotation and pivot, creating a transformation matrix; applying it to the pointcloud.
        /// </summary>
        public void Rotate(EMatrix3D rot, EVector3D pivot)
        {
            // A cloud that has child clouds does not rotate itself; it passes the rotation and
            // pivot on to each child, so only leaf clouds accumulate a rotation.
            var subclouds = m_Children.OfType<MemoryPointCloud>();
            if (subclouds.Any())
                foreach(var sub in subclouds)
                {
                    sub.Rotate(rot, pivot);
                }
            else
            {
                // The new rotation is multiplied on the left, so it is applied after the existing
                // one.
                _rotation = rot * _rotation;
                // Rotating about a pivot other than Center also moves Center, so the cloud is
                // translated by the rotated Center minus the old Center. When the pivot equals
                // Center, the offset is zero.
                Translate(rot.RotateVector(GetManipulatorPosition(), pivot) - GetManipulatorPosition());

                UpdateTreeRotations();
            }
        }

        private void TranslateWithUndo(string name, EVector3D offset)
        {
            PointCloudTranslateEvent pointCloudTranslateEvent = new PointCloudTranslateEvent(this, name, offset);
            GetDataModel().GetHistory().AddEvent(pointCloudTranslateEvent, true);
        }

        #endregion

        private void UpdateTreeRotations()
        {
            // The translation column is set to C − R·C, so a point at Center maps to R·C + C − R·C
            // = C: the octree rotates about Center and Center stays in place.
            var transformation = rotation.To4DTransformationMatrix();

            var offset = new EVector3D();
            rotation.multiply(Center, offset);
            offset.Sub(Center);
            transformation[0, 3] = -offset.x;
            transformation[1, 3] = -offset.y;
            transformation[2, 3] = -offset.z;

            if (m_rootNode != null)
                m_rootNode.UpdateRotation(transformation);

            // Texture coordinates are refreshed once the octree has the new matrix.
            UpdateTexCoords();
        }


        public EVector3D GetManipulatorPosition() => new EVector3D(Center);

        private void onMoveManipulatorPivot(EVector3D target = null)
        {
            // Without a manipulator nothing happens; otherwise the target defaults to the camera's
            // target.
            if (manipulator == null)
                return;
            //Update behavior; pointcloud should remain at same relative position in camera view.

            if (target == null)
                target = GlobalSingleton.glp.Camera.TargetENZ_cm;
            var oldCenterInWorld = GetManipulatorPosition();
            var pivotMoveEvent = new PointCloudPivotMoveEvent(this);
            pivotMoveEvent.oldCenter = oldCenterInWorld;
            pivotMoveEvent.newCenter = target;
            // The history event records the old and new centres. Undo and Redo move the cloud by
            // the rotated difference and then set Center to the recorded value.
            GetDataModel().GetHistory().AddEvent(pivotMoveEvent, true);

            // pivotTranslation builds up the offset between the two centres, rotated by the
            // current rotation.
            this.pivotTranslation += rotation.RotateVector(pivotMoveEvent.newCenter - pivotMoveEvent.oldCenter, pivotMoveEvent.newCenter);

            SetSelected(true);
        }

        public override void Undo(UserEvent ue)
        {
            base.Undo(ue);
            // Each event type is checked on its own. A full transform is undone in reverse order,
            // translating back first and then rotating by the inverse matrix, which mirrors Redo's
            // rotate-then-translate.
            if (ue is PointCloudTransformEvent)
            {
                var evt = ue as PointCloudTransformEvent;
                Translate(evt.offset * -1); //unoffset
                Rotate(evt.matrix.Inverse(), evt.pivot); //unrotate
            }

            if (ue is PointCloudFullUndoEvent)
            {
                var evt = ue as PointCloudFullUndoEvent;
                // On the first undo, the current state is saved to a temporary redoCloud file,
                // without changing the stored path, before the undoCloud file replaces the whole
                // tree.
                if (evt.redoCloud == null)
                {
                    evt.redoCloud = EUtil.GetTempFileName("pc_cleaning", ".tmp");
                    SaveBinary(evt.redoCloud, false);
                }

                using (FileStream fs = new FileStream(evt.undoCloud, FileMode.Open, FileAccess.Read))
                using (BinaryReader br = new BinaryReader(fs))
                    LoadBinary(br, null);
            }

            if (ue is PointCloudRotaionEvent)
            {
                var evt = ue as PointCloudRotaionEvent;
                Rotate(evt.matrix.Inverse(), evt.pivot);
            }

            if (ue is PointCloudTranslateEvent)
            {
                EVector3D offset = (ue as PointCloudTranslateEvent).offset;
                offset *= -1;
                Translate(offset);
            }

            if (ue is PointCloudPivotMoveEvent)
            {
                EVector3D oldC = (ue as PointCloudPivotMoveEvent).oldCenter;
                EVector3D newC = (ue as PointCloudPivotMoveEvent).newCenter;
                // The old centre is rotated about the new one by the inverse rotation. The cloud
                // is then moved back by that difference, and Center is restored to the old value.
                EVector3D mewNewC = rotation.Inverse().RotateVector(oldC, newC);
                Translate((mewNewC - oldC) * -1);
                this.Center = oldC;
                UpdateTreeRotations();

                if (manipulator != null)
                    manipulator.UpdateManipulatorPosition();
            }
        }

        public override void Redo(UserEvent ue)
        {
            base.Redo(ue);
            if (ue is PointCloudTransformEvent)
            {
                var evt = ue as PointCloudTransformEvent;
                Rotate(evt.matrix, evt.pivot);
                Translate(evt.offset);
            }

            if (ue is PointCloudFullUndoEvent)
            {
                var evt = ue as PointCloudFullUndoEvent;
                // On the first redo, the current state is saved as undoCloud. The redoCloud file
                // is loaded only when an earlier undo has created it.
                if (evt.undoCloud == null)
                {
                    evt.undoCloud = EUtil.GetTempFileName("pc_cleaning", ".tmp");
                    SaveBinary(evt.undoCloud, false);
                }
                if (evt.redoCloud != null)
                {
                    using (FileStream fs = new FileStream(evt.redoCloud, FileMode.Open, FileAccess.Read))
                    using (BinaryReader br = new BinaryReader(fs))
                        LoadBinary(br, null);
                }
            }

            if (ue is PointCloudRotaionEvent)
            {
                var evt = ue as PointCloudRotaionEvent;
                Rotate(evt.matrix, evt.pivot);
            }

            if (ue is PointCloudTranslateEvent)
            {
                EVector3D offset = (ue as PointCloudTranslateEvent).offset;
                Translate(offset);
            }

            if (ue is PointCloudPivotMoveEvent)
            {
                EVector3D oldC = (ue as PointCloudPivotMoveEvent).oldCenter;
                EVector3D newC = (ue as PointCloudPivotMoveEvent).newCenter;
                // This mirrors the Undo branch: the same difference is applied forwards, and
                // Center becomes the new value.
                EVector3D mewNewC = rotation.Inverse().RotateVector(oldC, newC);
                Translate(mewNewC - oldC);
                this.Center = newC;
                UpdateTreeRotations();

                if (manipulator != null)
                    manipulator.UpdateManipulatorPosition();
            }
        }

        public void Translate(EVector3D translation)
        {
            // The octree and Center shift first, then the matrix is rebuilt, then child clouds
            // shift by the same offset, and finally the manipulator follows.
            if(m_rootNode != null)
                m_rootNode.Translate(translation);

            this.Center += translation;

            UpdateTreeRotations();

            foreach (var sub in m_Children.OfType<MemoryPointCloud>())
                sub.Translate(translation);

            if (manipulator != null)
                manipulator.UpdateManipulatorPosition();
        }

        /// <summary>
        /// Export a shifted and normalized XYZ file. Positions are rotated 180 degrees, shifted to a specific center and scaled by 0.25.
        /// </summary>
        public void onSaveAsXYZNormalized(string absFileName = null)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.PointCloudSave)) return;

            eList<rgbiPoint> exportList;
            try
            {
                // A null result means the user cancelled the selection prompt.
                IEnumerable<rgbiPoint> points = getSelectedOrAllPoints("Save as XYZ normalised");
                if (points == null)
                    return;

                // Points are copied inside the try block, so running out of memory while
                // collecting them shows a message instead of escaping.
                exportList = new eList<rgbiPoint>();
                exportList.AddRange(points);
            }
            catch (OutOfMemoryException ex)
            {
                Console.WriteLine(ex);
                EMessageBox.ShowError("Could not save normalised PointCloud as you ran out of memory.", "Out of memory");
                return;
            }

            if (exportList == null) return;

            string fn = absFileName;
            // A file dialog opens only when the caller gave no file name.
            if (absFileName == null)
                fn = EFile.saveFileDialog("XYZ Files (*.xyz)|*.xyz|All files (*.*)|*.*");

            // Export needs at least one point and a non-empty name. The actual writing is done by
            // the ExportNormalisedXYZ command once CmdManager runs it.
            if (exportList.Any() && (fn != string.Empty))
            {
                var exportCommand = new ExportNormalisedXYZ(exportList, fn);
                GlobalSingleton.CmdManager.AddCommand(exportCommand);
            }
        }

        #region Helpers

        private void getAttributePresence(out bool hasi, out bool hasrgb)
        {
            hasi = false;
            hasrgb = false;
            // All points are scanned, even for a selection-only export, and the loop stops as soon
            // as both channels are found. A cloud whose colour values are all zero counts as
            // having no colour.
            foreach (var p in getPointsAll())
            {
                hasrgb |= (p.r != 0); hasrgb |= (p.g != 0); hasrgb |= (p.b != 0);
                hasi |= p.i != 0;

                if (hasrgb && hasi) break;
            }
            return;
        }

        private IEnumerable<rgbiPoint> getSelectedOrAllPoints(string task)
        {
            // Answer 0 returns the selection, 2 returns null (cancelled), and any other answer
            // falls through to all points.
            if (this.SelectTool != null && SelectTool.SomethingSelected())
            {
                int response = EMessageBox.Show("A selection is currently active, what to use?",
                                                task,
                                                "Selection|Entire Point Cloud|Cancel");
                if (response == 2)
                    return null;

                if (response == 0)
                    return getPointsSelected();
            }

            return getPointsAll();
        }

        private IEnumerable<rgbiPoint> getPointsSelected()
        {
            // Only x, y and z are copied from the selected points, so r, g, b and i are left
            // unset.
            return getSelectedPoints("Export selected points").Select(p => new rgbiPoint() {x = p.x, y = p.y, z = p.z});
        }

        private IEnumerable<rgbiPoint> getPointsAll()
        {
            // The child clouds are collected into a list, and their points are flattened lazily,
            // so every enumeration reads the clouds again.
            var children = new List<MemoryPointCloud>();
            GetAllPointCloudChildren(children);
            return children.SelectMany(child => child.GetAllrgbiPoints());
        }

        #endregion
    }
}
