/*
 * Gives the point cloud its interactive and special-purpose operations: selection tool commands,
 * manipulator handling, JSON and octree-tile exports, and creation of point clouds from snapshot
 * pictures. Selection commands create MPCSelectTool on demand or are ignored until it exists. The
 * JSON export follows the same dialog and per-cloud loop as the XYZ export, using getClouds and
 * the point getters. The privacy point cloud is built by SnapShotPoints, which projects sampled
 * pixels of each snapshot into space and collects coloured points, and the result is written with
 * a PNG or octree saver. onCreatePointCloud removes any existing MemoryPointCloud importable and
 * queues CreatNew as a command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DataIO;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using SelroNor;
using static SelroNor.AutoControl;
using Google.Protobuf.WellKnownTypes;
using JaldaZa;
using laszip.net;
using MetadataExtractor.Formats.Xmp;
using Alvetro.MGeodesy;
using NAudio.Midi;
using OpenTK;
using ProtoBuf;
using Color = System.Drawing.Color;

namespace NaviModel.Pointcloud.Memory
{
    using NaviModel.Pictures;

    public partial class MemoryPointCloud
    {
        #region IManipulatable Implementation

        public void MoveManipulatorPivot(EVector3D target = null)
        {
            // This goes through onMoveManipulatorPivot, so the pivot move is recorded in history.
            onMoveManipulatorPivot(target);
        }

        public void Rotate(EVector3D angle, EVector3D target, bool apply = false)
        {
            // The angles are in degrees and are turned into a matrix that is applied at once
            // through Rotate, with no history event.
            Rotate(EMatrix3D.rotationMatrixDEG(angle), target);
        }

        #endregion
        public void ShowSelectTool()
        {
            // The tool is created on first use, and each call then toggles its visibility.
            if (SelectTool == null)
                CreateSelectTool();

            SelectTool.Visible = !SelectTool.Visible;
        }

        public void HideSelectTool()
        {
            if (SelectTool == null)
                CreateSelectTool();

            SelectTool.Visible = false;
        }

        public void SelectInRect(bool enable)
        {
            if (SelectTool == null)
                CreateSelectTool();
            SelectTool.SelectInRect = enable;
        }

        public void SelectInPoly(bool enable)
        {
            if (SelectTool == null)
                CreateSelectTool();
            SelectTool.SelectInPoly = enable;
        }

        public void SelectInFree(bool enable)
        {
            if (SelectTool == null)
                CreateSelectTool();
            SelectTool.SelectInFree = enable;
        }

        private void CreateSelectTool()
        {
            //creates MPCSelectTool
            SelectTool = new MPCSelectTool(this);
            // The tool is added as a child, and rectangle selection starts switched off.
            AddChild(SelectTool);

            SelectTool.SelectInRect = false;
        }

        public void MouseDown(MouseEventArgs e)
        {
            // Mouse and key input is ignored until a select tool has been created.
            SelectTool?.MouseDown(e);
        }

        public void MouseMove(MouseEventArgs e)
        {
            SelectTool?.MouseMove(e);
        }

        public void MouseUp(MouseEventArgs e)
        {
            SelectTool?.MouseUp(e);
        }

        public void KeyDown(KeyEventArgs e)
        {
            SelectTool?.KeyDown(e);
        }

        public void KeyUp(KeyEventArgs e)
        {
            SelectTool?.KeyUp(e);
        }

        public void SelectAll()
        {
            SelectTool?.SelectAll();
        }

        public void UnselectAll()
        {
            SelectTool?.UnselectAll();
        }

        public void DeleteSelection()
        {
            SelectTool?.DeleteSelections();
        }

        public void InvertSelection()
        {
            SelectTool?.InvertSelection();
        }

        public void SelectInside()
        {
            SelectTool?.SelectInside();
        }

        public void SelectOutside()
        {
            SelectTool?.SelectOutside();
        }

        /// <summary>
        /// Called from DateModel; selected as object is de-selected.
        /// </summary>
        public void OnDeselect()
        {
            if (SelectTool != null)
                SelectTool.Visible = false;
            // Deselecting the cloud hides the select tool and removes the manipulator.
            DestroyManipulator();
        }

        /// <summary>
        /// If this method returns true - the even wont be handled in DataModel.MouseDown directly, else it will
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool HandleMenuClick(MouseEventArgs e)
        {
            // Returning false always leaves the click to DataModel.MouseDown.
            return false;
        }

        private void SelectionChanged()
        {
            // SelectTool must exist here. The manipulator is removed only once something is
            // selected.
            if (SelectTool.SomethingSelected() == false) return;

            DestroyManipulator();
        }

        public void DestroyManipulator()
        {
            if (manipulator == null)
                return;

            // The manipulator is disabled before it is removed from the children. Setting it to
            // null makes later calls return early.
            manipulator.Disable();
            m_Children.Remove(manipulator);
            manipulator = null;
        }

        public override void GetActions(ActionItems.ActionCollection ac)
        {
            base.GetActions(ac);
            ac.AddSeparator();
            return;
        }

        private void Fade()
        {
            // The toggled flag is persisted by Serialize under the key "faded".
            m_Faded = !m_Faded;
        }

        #region Special Actions

        public void onSaveAsPCJson()
        {
            const string task = "Export PointCloud as XYZRGB";
            // Uses the same choice of clouds and the same per-cloud result reporting as the XYZ
            // export.
            var clouds = getClouds(task, out bool selected);
            if (clouds == null)
                return;
            var settings = new GenericSaveSettingsModel();
            if (!new AutoForm(settings, task, asIChangeNotify: true).ShowDialog())
                return;
            var count = 0;
            foreach (var cloud in clouds)
            {
                var fn = settings.nn.getFn(cloud, "pc.json");
                var err = cloud.onSaveAsPCJson(fn, selected);
                if (err == null)
                {
                    GlobalSingleton.LogMessage(fn);
                    count++;
                }
                else
                    GlobalSingleton.LogError(fn + " " + err);
            }

            var icon = count == clouds.Count ? MessageIcon.Info : MessageIcon.Warning;

            var result = EMessageBox.Show(count + "/" + clouds.Count + " File(s) successfully exported" + "\n" + "More details in log window.",
                                          task, "OK|Open log window|Open folder{folder}", icon);
            if (result == 1)
                GlobalSingleton.DataModel.showLogWindow();
            else if (result == 2)
                EUtil.OpenFolder(settings.nn.getFolder());
        }

        /// <summary>
        /// Writes {"point_count":N,"points":[p1,p2,...]}. The points are enumerated twice, once by
        /// LongCount and once by the loop, so the lazy source is read twice.
        /// </summary>
        private string onSaveAsPCJson(string fileName, bool selected)
        {
            IEnumerable<rgbiPoint> points = selected ? getPointsSelected() : getPointsAll();

            using (var file = EFile.writeFileStream(fileName))
            using (var writer = new StreamWriter(file))
            {
                writer.Write("{\"point_count\":");
                writer.Write(points.LongCount());
                writer.Write(",\"points\":[");

                bool first = true;
                foreach (rgbiPoint point in points)
                {
                    // A comma goes before every point except the first, which keeps the array
                    // valid JSON, including when it is empty.
                    if (!first)
                        writer.Write(",");

                    first = false;
                    writer.Write(point.ToJson(isSvPoint: false));
                }

                writer.Write("]}");
            }

            // Write errors surface as exceptions rather than through the return value.
            return null;
        }

        /// <summary>
        /// Saves the point cloud as octree tiles together with their metadata.
        /// The tiles are written into a folder named after the file.
        /// </summary>
        /// <param name="fileName">Filename from which the output folder is derived.</param>
        /// <returns>Always null.</returns>
        public string onSaveAsPCOCT(string fileName)
        {
            OcNode rootNode;
            // When no tree is loaded, a temporary octree centred at the origin is built from
            // GetAllrgbiPoints, which covers this cloud's own points.
            if (m_rootNode == null)
            {
                //Create OcNode
                var timeOCNodeGeneration = System.Diagnostics.Stopwatch.StartNew();
                rootNode = new OcNode(0x80000000, new EVector3D(0, 0, 0), this);
                var points = GetAllrgbiPoints(); //this is IENumerable
                rootNode.Populate(points);
                var octreeGenerationTime = timeOCNodeGeneration.Elapsed.TotalSeconds;
                Debugger.Log(1, "", "Generated Octree in " + octreeGenerationTime + " [s]");
            }
            else
                rootNode = m_rootNode;

            //Check that the folder exists, and create it if it doesn't
            var savefolder = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
            if (Directory.Exists(savefolder) == false) //Create directory if it doesnt exist
            {
                Directory.CreateDirectory(savefolder);
            }

            var timeSaveBin = System.Diagnostics.Stopwatch.StartNew();

            // The tiles are written into the folder, and the returned value is turned into the
            // metadata below.
            var nr = rootNode.SaveAsBin(new PCSaveSettings(800000, 9), savefolder, Thread.CurrentThread);

            var saveAsBinTime = timeSaveBin.Elapsed.TotalSeconds;
            Debugger.Log(1, "", "Saving Octree bins in " + saveAsBinTime + " [s]");

            //metadata
            MetaData mt = new MetaData(true, true, false, 0, 0, 0, false);
            var md = mt.ConvertToOctMetadata(nr);

            {
                md.boundingSpherecenterX = rootNode.m_boundingBox.Center.x;
                md.boundingSpherecenterY = rootNode.m_boundingBox.Center.y;
                md.boundingSpherecenterZ = rootNode.m_boundingBox.Center.z;
                //get the longest radius
                var d = rootNode.m_boundingBox.MaxVector - rootNode.m_boundingBox.MinVector;
                var radius = System.Math.Max(System.Math.Max(d.x, d.y), d.z);
                md.boundingSphereradius = radius;

                md.MakeCesiumPointCloudTransform();
                EVector3D scalefactors = GetCenterTransformation();

                // Entries 0, 5 and 10 are scaled and entries 12 to 14 are reduced by Center, which
                // in a column-major 4x4 layout are the diagonal and the translation.
                md.PositionTransform[0] *= scalefactors.x;
                md.PositionTransform[5] *= scalefactors.y;
                md.PositionTransform[10] *= scalefactors.z;

                md.PositionTransform[12] -= Center.x;
                md.PositionTransform[13] -= Center.y;
                md.PositionTransform[14] -= Center.z;
            }

            var timeMetaDataSave = System.Diagnostics.Stopwatch.StartNew();
            md.Write(savefolder);
            var metadataSaveTime = timeMetaDataSave.Elapsed.TotalSeconds;
            Debugger.Log(1, "", "Saving Octree metadata in " + metadataSaveTime + " [s]");

            // The tree's bounding box is refreshed after the tiles and metadata have been saved.
            rootNode.UpdateBoundingBox();

            return null;
        }

        /// <summary>
        /// The x factor is the GL control's width divided by its height; the y and z factors are 1.
        /// </summary>
        public EVector3D GetCenterTransformation() => new EVector3D(GlobalSingleton.glp.Camera.OpenTKControl.Width / GlobalSingleton.glp.Camera.OpenTKControl.Height, 1, 1);

        #endregion Special actions
    }
    public partial class MemoryPointCloud
    {
        /// <summary>
        /// Make a hack that allows us to show a pointcloud of privacy filtred pictures
        /// </summary>
        public void onCreatePrivacyPointcloud()
        {
            const string task = "Privacy Filter - PointCloud";
            // Every SnapShot selectable in the data model contributes points.
            List<SnapShot> snaps = GetDataModel().getSelectables<SnapShot>();

            CreatPointcloudSettings settings = new CreatPointcloudSettings(GetScaleCentimeters());

            if (new AutoForm(settings, task).ShowDialog())
            {
                //get the points
                List<rgbiPoint> pixelCoordinates = new List<rgbiPoint>();
                // All snapshots add their projected pixel points to one shared list.
                foreach (SnapShot s in snaps) SnapShotPoints(s, pixelCoordinates);

                //points now ready

                var success = WriteFileStreamNoLock(settings.aprivacyfn, out Stream stream);
                if (success)
                    using (BinaryWriter bw = new BinaryWriter(stream))
                    {
                        // The png1310 setting chooses the PNG saver; otherwise the octree binary
                        // saver gets the full output path.
                        if (settings.png1310)
                        {
                            PNGPointCloudSave pcs = new PNGPointCloudSave(GetDataModel().GetProjectTree().pictureTransform, pixelCoordinates);
                            pcs.WriteOut(bw);
                        }
                        else
                        {
                            OctreeBinaryPointCloudSave pcs = new OctreeBinaryPointCloudSave(GetDataModel().GetProjectTree().pictureTransform, pixelCoordinates, Path.GetFullPath(settings.aprivacyfn));
                            pcs.WriteOut(bw);
                        }
                    }
                else
                {
                    EMessageBox.Show("Could not write file.", "Error");
                }
                GlobalSingleton.LogMessage("Privacy PointCloud success! File written: " + settings.aprivacyfn);

                // The path is replaced by the point cloud root found from the file's folder, and
                // the optional load below uses that root.
                settings.aprivacyfn = EUtil.FindPCRoot(new FileInfo(settings.aprivacyfn).DirectoryName);

                GlobalSingleton.LogMessage("Privacy PointCloud should load from : " + settings.aprivacyfn);

                if (settings.aload)
                {
                    // Loading is queued as a command that creates a point cloud from the root
                    // folder.
                    GlobalSingleton.CmdManager.AddCommand(new GenericCreateCommand(task, () => createPointCloudFromFile(settings.aprivacyfn, Path.GetDirectoryName(settings.aprivacyfn), useLastProject: true)));
                }
                else
                {
                    EMessageBox.Show("Uncheck 'Open as new pointcloud' for profiling please.", "Ready for profiling!");
                }
            }
        }

        /// <summary>
        /// Generate SnapShots at the positions for privacy editing
        /// </summary>
        public void onCreateViewPointcloud()
        {
            foreach (SnapShot ss in GetDataModel().getSelectables<SnapShot>())
            {
                // Only snapshots whose mask is not yet complete are processed. Their image is
                // stored as raw bytes, 4 per pixel, and the mask is marked complete, so later runs
                // skip them.
                PictureFileProperties pfp = GetDataModel().GetProjectTree().picturePropertyForComputerEdits.GetProperty(ss.fi.hash);
                if (pfp.privacyMaskComplete == false) //Create undistorted image for privacy masking experiment
                {
                    DataModel dataModel = GetDataModel();
                    Image image = ss.LoadCorrectOrientation(dataModel.getProjectFolder());
                    pfp.privacyMaskImageData = new byte[4 * image.Width * image.Height];
                    image.SaveAsBytes(pfp.privacyMaskImageData);
                    pfp.privacyMaskComplete = true;
                }
            }

            // The picture properties are written once, after all snapshots have been handled.
            GetDataModel().GetProjectTree().picturePropertyForComputerEdits.AutoWrite();

            DataModel.OpenString(GetDataModel().GetProjectTree().picturePropertyForComputerEdits.GetOptimalViewspacePath(), GetDataModel().GetSelectedItem().getNodePath());
        }

        /// <summary>
        /// Adjust the snapshots position
        /// </summary>
        public void onAdjustPointcloudbyPicture()
        {
            DataModel dataModel = GetDataModel();

            //make joined list
            PictureManager pic_locs = dataModel.GetPicturelocs();
            var pics = pic_locs.getItems().Cast<object>().ToList();
            SubsetSelectForm dlg = new SubsetSelectForm(pics, pics, "Select photo", o => ((PictureFile)o).fi.SimpleName);

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                var flaglist = dlg.getSelected();
                // Each chosen PictureFile becomes a saved and loaded SnapShot child of the data
                // model. Snapshot positions are updated afterwards even when the dialog was
                // cancelled.
                foreach (var v in flaglist)
                {
                    if (v is PictureFile p)
                    {
                        SnapShot s = new SnapShot(dataModel.GetProjectTree().alignments, p, p.fi);
                        s.SaveFullAndCopy();
                        s.LoadFast(dataModel.getProjectFolder());
                        dataModel.AddChild(s);
                    }
                }
            }

            dataModel.UpdateSnapshotPositons();

            EMessageBox.Show("Updated Snapshot Positons", "Important!");
        }

        private void SnapShotPoints(SnapShot s, List<rgbiPoint> pixelCoordinates)
        {
            ProjectTree prtree = GetDataModel().GetProjectTree();
            PictureFileProperties pfp = prtree.picturePropertyForComputerEdits.GetProperty(s.fi.hash);

            Image image = s.LoadCorrectOrientationPrivacyFix(GetDataModel().getProjectFolder());//load privacy fixed image

            {
                // The first block stores a grayscale PNG of the privacy-fixed image in
                // privacyMaskPNG, and also allocates privacyMaskImageData at 4 bytes per pixel.
                pfp.privacyMaskImageData = new byte[4 * image.Width * image.Height];
                Image im = image.Clone() as Image;
                im = im.ApplyGrayscale();

                using (Stream stream = new MemoryStream())
                {
                    im.SaveAsPng(stream);
                    stream.Position = 0;
                    using (BinaryReader io = new BinaryReader(stream))
                    {
                        // The whole PNG stream is read back into one byte array.
                        byte[] readValues = new byte[stream.Length];
                        io.Read(readValues, 0, readValues.Length);
                        pfp.privacyMaskPNG = readValues; //Store for future use
                    }
                }
            }

            {
                // The image is loaded again for sampling, separately from the copy used for the
                // PNG.
                image = s.LoadCorrectOrientationPrivacyFix(GetDataModel().getProjectFolder());//load privacy fixed image

                // Handle resizing
                ESize sz = new ESize(image.Width, image.Height);

                //resize
                if (Math.Max(sz.Width, sz.Height) > prtree.project.maxPicRes) sz = ESize.GetSizeOfImageAfterResize(sz, prtree.project.maxPicRes);

                //resize and write images here
                if (sz.Width < image.Width || sz.Height < image.Height)
                {
                    // When the longer side exceeds project.maxPicRes, the image is shrunk to the
                    // size returned by GetSizeOfImageAfterResize before sampling.
                    image = new Bitmap(image, sz.Width, sz.Height);
                }

                // This gives bytes per pixel; for example, a 32-bit format gives 4.
                int cpix = Image.GetPixelFormatSize(image.PixelFormat) / 8;

                // Every step-th pixel is sampled along both axes, so a step of 2 keeps about a
                // quarter of the pixels.
                int step = prtree.project.stepify;
                for (int j = 0; j < image.Height; j += step) //new pixel density set
                {
                    for (int i = 0; i < image.Width; i += step)
                    {
                        int index = j * image.Width + i;

                        // Pixel offsets are scaled by 0.0001 around imageCenter, and the direction
                        // (x, y, 1) is normalized and turned into world space by s.inv.
                        EVector2D px = new EVector2D(i * 0.0001f + s.imageCenter.x, j * 0.0001f + s.imageCenter.y);

                        Vector3 orgdir = new Vector3((float)px.x, (float)px.y, 1);

                        orgdir = orgdir.Normalized();

                        Vector3 v = Vector3.Transform(orgdir, s.inv);

                        // A depth of 2000 is used unless one of the branches below finds a better
                        // distance.
                        double dist = 2000; //depth

                        Vector3 projpos = (Vector3)s.GetPosition() + v * (float)dist;

                        //if we should use depth
                        if(this.EModel.Parent is WReaderLib.FileSystem.WFile)
                        {
                            // When the model's parent is a WFile, the distance comes from
                            // GlobalSingleton.MeasureTo, and the point is placed at that distance
                            // along the ray.
                            var clp = this.EModel.Parent as WReaderLib.FileSystem.WFile;
                            var sensor = GlobalSingleton.glp.LidarCoordinateRepresentation.PositionENZ;
                            double dist_actual = GlobalSingleton.MeasureTo(new Vector3D(sensor.x - projpos.X, -projpos.Z, sensor.z + projpos.Y));
                            {
                                projpos = (Vector3)s.GetPosition() + v * (float)dist_actual;
                            }
                        }
                        else //need to project on models!
                        {
                            // Otherwise, the ray from the snapshot to the projected point is
                            // tested against the model bounding box, and a hit with axis below 3
                            // moves the point to the intersection at t. The axes are swapped
                            // between Vector3 (X, Y, Z) and Vector3D (X, Z, −Y).
                            var bb = LabelWrapper.GetModelBoundingBox().bb;
                            Vector3D start = new Vector3D(s.GetPosition().X, s.GetPosition().Z, -s.GetPosition().Y);
                            Vector3D end = new Vector3D(projpos.X, projpos.Z, -projpos.Y);
                            if (bb.IntersectsRay(start, end - start, out int axis, out double t) && axis < 3)
                            {
                                var projvec3 = start + (end - start) * t;
                                projpos = new Vector3(projvec3.X, -projvec3.Z, projvec3.Y);
                            }
                        }

                        //add stuff
                        rgbiPoint pkbm = new rgbiPoint();

                        // r, g and b are read with Get3, Get2 and Get1 in that order, and
                        // intensity is set to 0.
                        pkbm.r = image.Get3(ref index);
                        pkbm.g = image.Get2(ref index);
                        pkbm.b = image.Get1(ref index);
                        pkbm.i = 0;

                        // The point is stored with x = X, y = Z and z = −Y, the same axis swap
                        // used for the model projection.
                        pkbm.x = projpos.X;
                        pkbm.y = projpos.Z;
                        pkbm.z = -projpos.Y;

                        pixelCoordinates.Add(pkbm);

                        index += cpix * step;
                    }
                }
            }
        }

        /// <summary>
        /// Create all new worth the settings list
        /// </summary>
        /// <param name="useLastProject"></param>
        public void onCreatePointCloud(bool useLastProject = false)
        {
            // Nothing happens without a full licence.
            if (!DataModel.CheckInputAvailable(true, DataModel.InputAvailable.HasFullLicence)) return;

            const string task = "Create PointCloud";

            CreatPointcloudSettings bs = new CreatPointcloudSettings();

            var dm = GetDataModel();
            if (dm.project != null)
                bs.Init(dm.project.cameraOrientationFactor);

            if (new AutoForm(bs, task).ShowDialog() == true)
            {
                ProjectTree project = GetDataModel().GetProjectTree();
                // Any existing MemoryPointCloud importable is removed before the new cloud is
                // created.
                var pc = GetDataModel().GetImportable<MemoryPointCloud>();
                if (!(pc is null))
                {
                    GetDataModel().RemoveImportable(pc);
                }

                // CreatNew runs as a command and reports progress through that command's callback.
                _ = GlobalSingleton.CmdManager.Add(task, (o, cb) => CreatNew(bs, project, cb));
                GlobalSingleton.LogMessage("Write PointCloud file finished..!");
            }
        }
    }
}
