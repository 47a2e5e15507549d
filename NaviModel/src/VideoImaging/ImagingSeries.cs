/*
 * Holds the still images from one camera, reads a timestamp for each image from its path, and
 * places each still along a smoothed vehicle track so it can be drawn as a textured tile near the
 * view target. SortAndGetImageTimes sorts the paths, builds imageTimeList in the same order and
 * estimates the capture rate. DrawGL queues SetupPreviewTiles as a background command, which uses
 * Tiler to build Textures and the cached CurvedAxis. Each frame, DrawGL keeps a window of up to
 * 100 textures around the image nearest the target, frees the rest and queues loads for the
 * closest ones. Time lookups binary-search imageTimeList, and saving stores image folders rather
 * than single paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
using static CaltaTec.eGl;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using CaltaTec;
using NaviModel.ActionItems;
using System.Threading;
using System.IO.Abstractions;
using NaviModel.VideoImaging;
using NaviModel.DeepLearning;
using Alvetro.Common.Utils;
using NaviModel.ProjectTree;

namespace NaviModel.VideoImaging
{
    public partial class ImagingSeries : ENMSelectable
    {
        /// <summary>
        /// Only after SortAndGetImageTimes does index i here match index i of imageTimeList;
        /// AddImage appends without updating the time list.
        /// </summary>
        public List<string> ImagePaths = new List<string>();
        /// <summary>
        /// Null until SetupPreviewTiles has run on the command queue; built in ImagePaths order, so
        /// a texture index can be used as an image index.
        /// </summary>
        public List<ImagingTexture> Textures;
        /// <summary>
        /// The binary searches below need this list in ascending order, which holds when sorting
        /// the paths also sorts their times.
        /// </summary>
        List<DateTime> imageTimeList = null;

        /// <summary>
        /// The median capture rate from calculateFrequency, with its interval rounded to whole
        /// milliseconds in ms_between_images; both are only shown in the property grid.
        /// </summary>
        double frequency_hz = 0;
        int ms_between_images = 0;
        /// <summary>
        /// The smoothed track axis from Tiler, used for along-track (dal) and offset (dol)
        /// conversions; null until the first tiling finishes.
        /// </summary>
        CurvedAxis _curvedTrackCached;
        /// <summary>
        /// DrawGL stops queueing load commands once the draw-command queue holds more than this
        /// many entries.
        /// </summary>
        private const int MaxLoadingTiles = 12;
        public string CameraName { get { return EModel.Name; } }
        CameraType _cameraT = new CameraType();
        bool _draw3D = false;

        bool _imagingUseGyro;

        enum ImagingHeading
        {
            Gyro = 0,
            CMG = 1,
        }

        /// <summary>
        /// Exposes the serialized bool as an enum so the property grid can show a choice: Gyro when
        /// the bool is true, CMG otherwise.
        /// </summary>
        ImagingHeading _imagingHeading
        {
            get
            {
                if (!_imagingUseGyro)
                    return ImagingHeading.CMG;

                return ImagingHeading.Gyro;
            }
            set
            {
                _imagingUseGyro = value == ImagingHeading.Gyro;
            }
        }

        /// <summary>
        /// Gives the camera type this series' name the first time it is read without one.
        /// </summary>
        public CameraType cameraTypeForDraping { get { if (_cameraT.m_sName == null) _cameraT.m_sName = CameraName; return _cameraT; } }

        /// <summary>
        /// These flags are kept in Temp settings, not in the serialized series.
        /// </summary>
        bool DEBUG_drawSegments
        {
            get { return Temp.getBool("DrawSegments", false); }
            set { Temp.setBool("DrawSegments", value); }
        }

        bool DEBUG_drawAttributes
        {
            get { return Temp.getBool("DrawAttributes", false); }
            set { Temp.setBool("DrawAttributes", value); }
        }

        public CameraParameters cameraParameters = new CameraParameters();
        bool _updateTextures = true;
        /// <summary>
        /// Skew and yCenter_pct are percentages; Draw3D divides both by 100 before passing them to
        /// ImagingTexture.Draw.
        /// </summary>
        int _skew = 20;
        public double pixelsize_mm = 1;
        private double _offset = -0.5;
        private int yCenter_pct = 50;
        /// <summary>
        /// Reads the time from the first path, so it is the earliest time only when the paths are
        /// sorted; MinValue when there are no images.
        /// </summary>
        public DateTime t0
        {
            get
            {
                var times = ImagePaths;
                if (times == null) return DateTime.MinValue;
                if (times.Count == 0) return DateTime.MinValue;
                return ImagingSeriesManager.GetDateTimeFromPath(times.First());
            }
        }

        public DateTime t1
        {
            get
            {
                var times = ImagePaths;
                if (times == null) return DateTime.MinValue;
                if (times.Count == 0) return DateTime.MinValue;
                return ImagingSeriesManager.GetDateTimeFromPath(times.Last());
            }
        }

        /// <summary>
        /// Passed to Geometry.Smooth when tiling; changing it marks the tiles dirty in DrawGL.
        /// </summary>
        int _trackSmoothing = 50;

        /// <summary>
        /// The texture index nearest the target horizontally, updated by each DrawGL once textures
        /// exist; -1 before that. onExploreNearestImage uses it as an ImagePaths index.
        /// </summary>
        public int nearestIndex = -1;

        PipeWrapDrawing pwd = new PipeWrapDrawing();

        /// <summary>
        /// Incremented atomically after each tiling, so other code can tell that Textures and the
        /// track axis have been replaced.
        /// </summary>
        public int trackrev = 0;
        /// <summary>
        /// Links the pipe-wrap drawing back to this series; the parameterless constructor does not,
        /// and Serialize makes the link when loading.
        /// </summary>
        public ImagingSeries(string cameraName)
        {
            EModel.Name = cameraName;
            pwd.imagingOwner = this;
        }
        public ImagingSeries()
        {
            EModel.Name = "Camera";
        }

        public static string s_GetTypeName()
        {
            return "ImagingSeries";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public void AddImage(string path)
        {
            ImagePaths.Add(path);
        }

        /// <summary>
        /// Must run after ImagePaths changes. Example: images at 0, 0.5, 1.0 and 2.0 s give
        /// intervals 0.5, 0.5 and 1.0 s; the median is 0.5 s, so 2 Hz and 500 ms between images.
        /// </summary>
        public void SortAndGetImageTimes()
        {
            ImagePaths.Sort();
            imageTimeList = getImageTimeList(ImagePaths);

            var frequency_hz = calculateFrequency(imageTimeList.Select(k => k.Ticks).ToList());

            this.frequency_hz = frequency_hz;
            // Zero frequency (fewer than two images) gives 0 ms instead of dividing by zero.
            this.ms_between_images = frequency_hz == 0 ? 0 : (int)Math.Round(1000 / frequency_hz);

            RefreshTextures();
        }





        /// <summary>
        /// Takes the median of consecutive tick differences, so a few long gaps in recording do not
        /// distort the rate; with an even count the upper middle value is taken, e.g. four
        /// intervals use the third smallest.
        /// </summary>
        private double calculateFrequency(List<long> v)
        {
            if (v == null) return 0;
            if (v.Count < 2) return 0;

            var dt = new List<long>(v.Count - 1);

            for (int i = 1; i < v.Count; i++)
            {
                dt.Add(v[i] - v[i - 1]);
            }

            dt.Sort();

            // A .NET tick is 100 ns, so 10,000,000 ticks make one second.
            var dt_sec = (double)dt[dt.Count / 2] / 10000000.0; // ticks to seconds
            var frequency_hz = 1.0 / dt_sec;

            return frequency_hz;
        }

        /// <summary>
        /// The photogrammetry and deep-learning entries appear only when those features report
        /// themselves available.
        /// </summary>
        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            ac.Add("Move to start", onMoveToStart);
            ac.Add("Move to end", onMoveToEnd);
            ac.AddSeparator();
            ac.Add("Mosaic sliders", onImagingSliders);
            ac.AddSeparator();
            ac.Add("Nearest image view", onNearestImageView);
            ac.Add("Explore nearest image", onExploreNearestImage);
            ac.Add(pwd);
            ac.Add("Create track for images", onCreateTrackForImages);
            if (Photogrammetry.PhotogrammetryHandler.IsPhotogrammetryAvailable())
            {
                ac.Add("Create point cloud from images", onCreatePointCloud);
                ac.Add("Create point cloud from images in area...", onCreatePointCloudInArea);
            }
            if (DeepLearning.Utils.Enabled())
                ac.Add("Track pipeline from images...", onTrackPipelineFromVideo);
            var vac = ac.AddSubMenu("View");
            vac.Add("Centre Mosaic", () => onWaterfall(0));
            vac.Add("Port Mosaic", () => onWaterfall(2));
            vac.Add("Starboard Mosaic", () => onWaterfall(1));
            vac.AddSeparator();
            vac.Add("Nearest Image", () => onWaterfall(3));



        }

        /// <summary>
        /// When images come from several folders, only the first distinct folder is returned.
        /// </summary>
        protected override string getFileOrFolderAssociated()
        {
            var folders = ImagePaths.Select(k => Path.GetDirectoryName(k)).Distinct().ToList();
            if (folders.Count > 0) return folders[0];
            return null;
        }

        /// <summary>
        /// Direction codes follow the View menu: 0 centre, 2 port, 1 starboard, 3 nearest image;
        /// any other value keeps the title "View".
        /// </summary>
        public void onWaterfall(int direction)
        {
            string title = "View";
            if (direction == 0) title = GetLabel() + " Mosaic";
            if (direction == 2) title = GetLabel() + " Mosaic";
            if (direction == 1) title = GetLabel() + " Mosaic";
            if (direction == 3) title = GetLabel() + " Nearest";
            GlobalSingleton.DataModel.GetViews().AddChild(
                new StackPaintViewNode(this, direction, title)
                );
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Files");
            dgc.addIntReadOnly("Images", ImagePaths.Count, "", 1, "Number of images in series").setReadOnly(true);
            dgc.addStringReadOnly("Frequency", Math.Round(frequency_hz, 3) + " Hz (" + ms_between_images + " ms)");
            dgc.addStringReadOnly("Camera name", CameraName).setReadOnly(true);
            dgc.addClass(cameraParameters);

            dgc.addCategory("Mosaicking");
            dgc.addBool("Show in 3D", "_draw3D", "Show an image from the camera beside the current track");
            dgc.addEnum("Imaging Heading", "_imagingHeading", "How each still gets it's heading");
            dgc.addInt("Smoothness", "_trackSmoothing", "", 1, "How much to smooth track before placing stills");
            dgc.addClass(pwd);
        }


        /// <summary>
        /// Does nothing until DrawGL has set nearestIndex to a valid image.
        /// </summary>
        void onExploreNearestImage()
        {
            if (0 <= nearestIndex && nearestIndex < ImagePaths.Count)
            {
                var fn = ImagePaths[nearestIndex];
                GlobalSingleton.LogMessage("Opening folder at: " + fn);
                Alvetro.Utils.EUtil.OpenFolder(fn);
            }

        }

        void onTrackPipelineFromVideo()
        {
            ImageObjectTracking.OnTrackObject(this, "pipeline");
        }

        void onCreatePointCloud()
        {
            Photogrammetry.PhotogrammetryHandler.ProcessAllImages(this, new Photogrammetry.PhotogrammetryHandler.MakeAll());
        }

        void onCreatePointCloudInArea()
        {
            Photogrammetry.PhotogrammetryHandler.ProcessAllImages(this, new Photogrammetry.PhotogrammetryHandler.MakeInArea());

        }

        /// <summary>
        /// Prefers a track built from image GPS data or synthetic positions; when neither passes
        /// isSensibleTrack, a track is created over this series' time range instead. Errors are
        /// logged on the main form's thread.
        /// </summary>
        void onCreateTrackForImages()
        {
            try
            {
                var records = getRecords();
                if (records.Count == 0)
                {
                    var sel = new List<ENMSelectable>() { this };
                    GetDataModel().createTrackForSelectablesWithTimeRange(sel, "Images Track");
                }
                else
                {
                    GetDataModel().addTrackData(records, "Images Track");
                }
            }
            catch (Exception ex)
            {
                GlobalSingleton.MF_BeginInvoke(()=>
                {
                    GlobalSingleton.LogError("Something went wrong while trying to create track from images with this message: "+ex.Message);
                });
            }

        }
        /// <summary>
        /// Tries GPS metadata first, then synthetic positions, and returns an empty list when both
        /// fail, never null.
        /// </summary>
        List<TrackRecord> getRecords()
        {
            List<TrackRecord> res = null;
            if (res == null) res = tryGetFromFiles(ImagePaths);
            if (res == null) res = tryGetDefault(ImagePaths);
            if (res == null) res = new List<TrackRecord>();
            return res;
        }

        /// <summary>
        /// Each parallel iteration writes only its own array slot, so no locking is needed; images
        /// without a GPS position are dropped before sorting by time.
        /// </summary>
        static List<TrackRecord> tryGetFromFiles(List<string> ImagePaths)
        {
            var v = new TrackRecord[ImagePaths.Count];
            Parallel.For(0, v.Length, (int i) =>
            {
                v[i] = GetTrackRecordFromImage(ImagePaths[i]);
            });
            var res = v.Where(k => k != null).OrderBy(k => k.time).ToList();

            if (isSensibleTrack(res)) return res;
            return null;
        }

        static TrackRecord GetTrackRecordFromImage(string imagePath)
        {
            var t0 = ImagingSeriesManager.GetDateTimeFromPath(imagePath);
            var c = EMetadataExtractor.GetGpsPositionFromFile(imagePath);
            // A zero coordinate is treated as no GPS position in the file.
            if (!c.isZero())
            {
                var rec = new TrackRecord() { time = t0 };
                rec.set(c.X, c.Y, c.Z);
                rec.m_roll = 0;
                rec.m_pitch = 0;
                rec.m_heading = 0;
                return rec;
            }
            return null;
        }

        /// <summary>
        /// Builds a synthetic straight track, 100 units along x per path index; because the index
        /// comes from the path list, skipped images leave gaps, e.g. valid images 0, 1 and 3 get x
        /// = 0, 100 and 300.
        /// </summary>
        static List<TrackRecord> tryGetDefault(List<string> ImagePaths)
        {
            var v = new List<TrackRecord>(ImagePaths.Count);
            for (int i = 0; i < ImagePaths.Count; i++)
            {
                var t0 = ImagingSeriesManager.GetDateTimeFromPath(ImagePaths[i]);
                if (t0 != DateTime.MinValue)
                {
                    var rec = new TrackRecord();
                    rec.time = t0;
                    rec.set(i * 100, 0, 0);
                    rec.m_roll = 0;
                    rec.m_pitch = 0;
                    rec.m_heading = 0;
                    v.Add(rec);
                }
            }
            v = v.OrderBy(k => k.time).ToList();
            if (isSensibleTrack(v)) return v;
            return null;
        }

        /// <summary>
        /// A track passes only when it is non-empty, has no null records, its last time is later
        /// than its first (so one record fails) and its bounding box has extent along some axis.
        /// </summary>
        static bool isSensibleTrack(List<TrackRecord> v)
        {
            if (v == null) return false;
            if (v.Any(k => k == null)) return false;
            if (v.Count == 0) return false;
            if (v.Last().time > v.First().time)
            {
                var g = new EBoundingBox();
                g.Add(v);
                if (g.dx > 0 || g.dy > 0 || g.dz > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The index must be valid for ImagePaths; only the empty list is guarded. The camera
        /// targets any track's position at that image's time.
        /// </summary>
        void onMoveTo(int index)
        {
            if (ImagePaths.Any())
            {
                var time = ImagingSeriesManager.GetDateTimeFromPath(ImagePaths[index]);
                TrackRecord pos = GlobalSingleton.DataModel.GetAnyTrackPositionForTime(time);
                GlobalSingleton.glp.Camera.SetTarget(pos);
            }
        }

        void onMoveToEnd()
        {
            onMoveTo(ImagePaths.Count - 1);
        }

        void onMoveToStart()
        {
            onMoveTo(0);
        }

        public void onNearestImageView()
        {
            var m = new NMNearestImageView();
            m.series = this;
            m.EModel.Name = GetLabel();
            GetDataModel().GetViews().AddChild(m, true);
        }


        /// <summary>
        /// Model-mode serialization is skipped. Saving writes only the folder list, so files saved
        /// here load through the folder branch; the imgPaths branch runs when no folders are
        /// stored. Reads and writes must stay in the same order.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            if (ser.isModel()) return;

            base.Serialize(ser);
            
            if (ser.IsLoading()) System.Diagnostics.Debug.WriteLine("ImagingSeries_load1:\t" + ImagePaths.Count);

            cameraParameters.Serialize(ser);

            if (ser.IsLoading())
            {

                List<string> folders = new List<string>();
                ser.SerializeStringList(ref folders, "imgFolders");
                folders = folders.Select(x => ser.GetAbsolutePath(x)).ToList();

                if (folders.Count > 0)
                {
                    // The image list is rebuilt from the stored folders rather than kept per file.
                    var images = CameraType.GetImagesFromFolders(folders);
                    this.ImagePaths = images;
                    SortAndGetImageTimes();
                }
                else
                {
                    ser.SerializeStringList(ref ImagePaths, "imgPaths");
                    ImagePaths = ImagePaths.Select(x => ser.GetAbsolutePath(x)).ToList();
                    SortAndGetImageTimes();
                    if (ImagePaths.Count > 0)
                    {
                        // Only the first image is checked. Button 0 is "Find...": if the user
                        // picks a file with the same name, the old folder text is replaced by the
                        // new one in every path; any other outcome clears the list.
                        var s = ImagePaths.First();
                        if (!File.Exists(s))
                        {

                            var result = EMessageBox.Show(
                                    "Could not find image path:\n" + s + "\n"
                                    , "Image not found", "Find...|Ignore");
                            if (result == 0)
                            {
                                var file = new OpenFileDialog();
                                file.FileName = Path.GetFileName(s);
                                if (file.ShowDialog() == DialogResult.OK)
                                {
                                    if (File.Exists(file.FileName))
                                    {
                                        if (Path.GetFileName(file.FileName) == Path.GetFileName(s))
                                        {
                                            var old = Path.GetDirectoryName(s);
                                            var newf = Path.GetDirectoryName(file.FileName);

                                            for (int j = 0; j < ImagePaths.Count; j++)
                                                ImagePaths[j] = ImagePaths[j].Replace(old, newf);
                                        }
                                        else
                                            ImagePaths.Clear();
                                    }
                                    else
                                        ImagePaths.Clear();
                                }
                                else
                                    ImagePaths.Clear();
                            }
                            else
                                ImagePaths.Clear();
                        }
                        // Re-sorts and recomputes the times after the paths were relocated or
                        // cleared.
                        SortAndGetImageTimes();
                    }
                }
            }
            else
            {
                // Paths are reduced to their folders and stored relative to the project file.
                var folders = CameraType.GetFoldersFromPaths(ImagePaths);
                folders = folders.Select(x => ser.GetRelativePath(x)).ToList();
                ser.SerializeStringList(ref folders, "imgFolders");
            }

            
            if (ser.IsLoading()) System.Diagnostics.Debug.WriteLine("ImagingSeries_load2:\t" + ImagePaths.Count);
            // The defaults here apply when a key is missing on load.
            ser.SerializeBool(ref _draw3D, "draw3D", false);
            ser.SerializeInt(ref _skew, "skew", 20);
            ser.SerializeInt(ref yCenter_pct, "center", 50);
            ser.SerializeDouble(ref pixelsize_mm, "PixelSize_mm", 1);
            ser.SerializeDouble(ref _offset, "offset", -0.5);
            ser.SerializeInt(ref _trackSmoothing, "trackSmoothing", 50);

            ser.SerializeBool(ref _imagingUseGyro, "useGyro", false);

            pwd.Serialize(ser);
            // Needed because loaded series come from the parameterless constructor, which does not
            // set the owner.
            if (ser.IsLoading()) pwd.imagingOwner = this;
            _cameraT.Serialize(ser);

        }



        void onImagingSliders()
        {
            new AutoForm(new ImagingSliders(this), "Mosaic sliders").Show(GlobalSingleton.MF, true);
        }

        /// <summary>
        /// Binds sliders by reference straight to the series' fields, so moving one changes the
        /// drawing settings at once; every change redraws all views.
        /// </summary>
        private class ImagingSliders : AutoForm.Host
        {
            readonly ImagingSeries host;
            public ImagingSliders(ImagingSeries h) { this.host = h; }
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Slider("Skew", ref host._skew, -50, 50);
                v.Slider("Pixel size", ref host.pixelsize_mm, 0.1, 5d, sigdec: 5);
                v.Separator("rrr");
                v.Slider("X Offset", ref host._offset, -2d, 2d, sigdec: 5);
                v.Slider("Y Center", ref host.yCenter_pct, 0, 100);
                if (v.action == AutoControl.exposeaction.change)
                {
                    GlobalSingleton.updateAllViews();
                }
            }
        }


        /// <summary>
        /// Only sets the flag; the next DrawGL starts the tiling.
        /// </summary>
        void RefreshTextures()
        {
            _updateTextures = true;
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Each frame, this re-tiles when needed, finds the nearest still, keeps a 100-image window
        /// loaded and frees textures outside it, then optionally draws the tiles.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            pwd.DrawGl(Glp);

            var trackLabel = GlobalSingleton.DataModel.getTrack(null)?.GetLabel();
            // Tiling is also redone when the gyro choice, the smoothing or the label of the
            // current track changes.
            bool isDirty = DirtyCheck.begin(this, "newtiles").add(_imagingUseGyro).add(_trackSmoothing).add(trackLabel).isDirty();
            if (_updateTextures || isDirty)
            {
                _updateTextures = false;
                // Tiling runs as a background command with progress; Textures and the track axis
                // are replaced when it finishes.
                GlobalSingleton.CmdManager.Add("Tileing previews", (o, progress) =>
                {
                    SetupPreviewTiles(progress);
                });
            }

            // Until the first tiling finishes, the cached axis is null and the method returns
            // here.
            var trackpos = _curvedTrackCached?.findNearestAlong(GlobalSingleton.getTargetENZ_cm(null));
            EVector3D near = trackpos?.alongPoint;
            if (near == null) return;
            if (Textures == null) return;
            this.nearestIndex = findNearestIndex(near);

            int imin, imax;
            findTextureRange_maxImages(near, out imin, out imax, 100);

            prepareList.Clear();
            // Textures in the window that are not yet loaded become candidates; those outside are
            // deleted, which frees only loaded (state 2) textures.
            for (int i = 0; i < Textures.Count; i++)
            {
                var t = Textures[i];
                if (imin <= i && i <= imax)
                {
                    if (t.state == 0) // not started
                        prepareList.Add(t);
                }
                else
                {
                    t.delete();
                }
            }
            // Nearest first, so the closest stills load before the far ones.
            prepareList = prepareList.OrderBy(x => x.pos.SquaredDistance(near)).ToList();
            var p = GlobalSingleton.glp;
            if (p != null)
            {
                p.AddDebugMessage("Prepare: " + prepareList.Count);
                p.AddDebugMessage("Textures: " + countTexturesInMemory());
                p.AddDebugMessage(imin + "-" + imax + " (" + (imax - imin + 1) + ")");
            }
            var dc = GlobalSingleton.glp?.m_DrawCmds;
            if (dc != null)
            {
                foreach (var t in prepareList)
                {
                    // Candidates left over keep state 0 and are offered again on a later frame.
                    if (dc.queueSize() > MaxLoadingTiles) break;
                    // State 1 marks the texture as queued, so later frames do not queue it twice.
                    t.state = 1;
                    dc.Add("prepare", this.loadTexture, t);
                }
            }
            prepareList.Clear();

            if (_draw3D) Draw3D();
        }

        /// <summary>
        /// Uses horizontal distance only; returns -1 for an empty list.
        /// </summary>
        private int findNearestIndex(EVector3D p)
        {
            int nearest = -1;
            double nearestDist2 = double.MaxValue;
            for (int i = 0; i < Textures.Count; i++)
            {
                var d = Textures[i].pos.squaredHorizontalDistance(p);
                if (d < nearestDist2)
                {
                    nearestDist2 = d;
                    nearest = i;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Returns the distance along the cached curved track at the current target, or NaN when
        /// there is no target or no track yet.
        /// </summary>
        /// <summary>
        /// Draws the loaded stills around the target as textured tiles beside the track, with the
        /// imaging settings: skew and vertical centre (percent), x offset and pixel size.
        /// </summary>
        void Draw3D()
        {
            // Drawing is translated to the target's point on the track, and each tile is placed
            // relative to that point; only loaded textures (state 2) are drawn, always with
            // rotation 0.
            var c = _curvedTrackCached?.findNearestAlong(GlobalSingleton.getTargetENZ_cm(null))?.alongPoint;
            if (c == null || Textures == null) return;
            eGl.PushMatrix();
            eGl.glTranslate(c.x, c.y, c.z);
            eGl.EnableTexture2D();
            foreach (var t in Textures.Where(x => x.state == 2))
                t.Draw(this, c, _skew / 100.0, yCenter_pct / 100.0, _offset, pixelsize_mm, 0);
            eGl.DisableTexture2D();
            eGl.PopMatrix();
        }

        public double calculateDal()
        {
            var near = GlobalSingleton.getTargetENZ_cm(null);
            if (near == null) return double.NaN;
            // The returned vector's x is distance along the track and y the sideways offset.
            var stz = _curvedTrackCached?.xyz2stz(near);
            if (stz == null) return double.NaN;
            return stz.x;
        }

        /// <summary>
        /// Inverse of xyz2stz at zero height; null before the first tiling.
        /// </summary>
        public EVector3D getPositionAtDal(double dal, double dol)
        {
            return _curvedTrackCached?.stz2xyz(dal, dol, 0);
        }

        /// <summary>
        /// Returns false with NaN outputs when no track axis exists yet.
        /// </summary>
        public bool getDalDolAtPosition(EVector3D pos_cm, out double dal, out double dol)
        {
            var p = _curvedTrackCached?.xyz2stz(pos_cm);
            if (p == null) { dal = double.NaN; dol = double.NaN; return false; }
            dal = p.x;
            dol = p.y;
            return true;
        }

        /// <summary>
        /// Needs a ROV track with records; Tiler's outputs go straight into Textures and the cached
        /// axis before trackrev is bumped.
        /// </summary>
        void SetupPreviewTiles(progressCallback progress)
        {
            var track = GetRovTrack();
            if (track == null) return; //no track
            if (track.Count == 0) return; //no track
            Tiler.aaa(ImagePaths, track, _trackSmoothing, _imagingUseGyro, out Textures, out this._curvedTrackCached, allocator);
            Interlocked.Increment(ref trackrev);
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Grows a window from nearestIndex one image at a time, each step toward the neighbour
        /// nearer the target, until it holds numImages or the whole list. Example: five textures,
        /// nearest 0, numImages 3 gives imin 0 and imax 2. Expects nearestIndex to be a valid
        /// index.
        /// </summary>
        void findTextureRange_maxImages(EVector3D near, out int imin, out int imax, int numImages)
        {
            imin = this.nearestIndex;
            imax = this.nearestIndex;

            while (true)
            {
                var currentSize = imax - imin + 1;
                if (currentSize == numImages) return;
                if (imin == 0)
                {
                    if (imax == Textures.Count - 1) break;
                    imax++;
                    continue;
                }
                if (imax == Textures.Count - 1)
                {
                    if (imin == 0) break;
                    imin--;
                    continue;
                }
                var dmax = Textures[imax + 1].pos.squaredHorizontalDistance(near);
                var dmin = Textures[imin - 1].pos.squaredHorizontalDistance(near);
                if (dmax < dmin)
                    imax++;
                else
                    imin--;
            }
        }

        List<ImagingTexture> prepareList = new List<ImagingTexture>();

        /// <summary>
        /// Counts pixel arrays held in memory (raw and rotated), not GL textures.
        /// </summary>
        int countTexturesInMemory()
        {
            int ret = 0;

            for (int i = 0; i < Textures.Count; i++)
                ret += Textures[i].numTextures;
            return ret;
        }



        public override bool OnTimer(int ticks)
        {
            return false;
        }






        public override void getTimeRange(ref DateTime t0, ref DateTime t1)
        {
            t0 = this.t0;
            t1 = this.t1;
        }

        /// <summary>
        /// Shared by all textures of this series; their pixel arrays are taken from it and returned
        /// to it on delete.
        /// </summary>
        readonly MemoryAllocator allocator = new MemoryAllocator();
        public ImageLoader loader = new SmartLoader();

        /// <summary>
        /// Runs on the draw-command queue. State becomes 2 even when loading fails; Draw then skips
        /// the texture because its pixels are null.
        /// </summary>
        void loadTexture(object obj, progressCallback progress)
        {
            (obj as ImagingTexture).LoadImage(loader);
            var p = obj as ImagingTexture;
            GlobalSingleton.updateAllViews();
            p.state = 2;
        }



        /// <summary>
        /// Null when there is no ROV provider that is a track, or it has no data.
        /// </summary>
        IReadOnlyList<TrackRecord> GetRovTrack()
        {
            var rov = GetDataModel().GetRovInfoProvider() as ETrack;
            if (rov == null) return null; //no rov found
            if (!rov.hasData()) return null; //no rov found
            return rov.getRecords();
        }

        /// <summary>
        /// Sorts the requested times, keeps only those strictly inside the image time span and maps
        /// each to its nearest image time, so the result can contain repeats; null when no image
        /// times exist.
        /// </summary>
        public List<DateTime> GetNearestTimesofImages(List<DateTime> times)
        {

            if (imageTimeList == null || imageTimeList.Count == 0) return null;
            return times.OrderBy(t => t).Where(t => t > imageTimeList.First() && t < imageTimeList.Last()).Select(t => GetNearestTimeOfImage(t)).ToList();
        }

        /// <summary>
        /// A negative BinarySearch result is the complement of the insertion index. Example: images
        /// at 10, 20 and 30 s and a query at 24 s give index 2; 20 s is 4 s away and 30 s is 6 s,
        /// so 20 s wins. Ties go to the later image, and there is no 10 s limit here.
        /// </summary>
        public DateTime GetNearestTimeOfImage(DateTime time)
        {
            if (imageTimeList == null || imageTimeList.Count == 0) return new DateTime();

            var ind = imageTimeList.BinarySearch(time);

            if (ind < 0)
                ind = ~ind;

            if (ind > imageTimeList.Count - 1)
                return imageTimeList.Last();

            if (ind == 0)
                return imageTimeList[ind];

            var t1 = imageTimeList[ind - 1] - time;
            var t2 = imageTimeList[ind] - time;

            if (t1.Duration() < t2.Duration()) return imageTimeList[ind - 1];
            else return imageTimeList[ind];
        }

        /// <summary>
        /// Lazy: each file is read only when enumerated, and times without an image within 10 s or
        /// without a file on disk are skipped.
        /// </summary>
        public IEnumerable<Tuple<DateTime,byte[]>> ReadImagesForTimes(IEnumerable<DateTime> times)
        {
            foreach (var t in times)
            {
                var path = getNearestImageFn(t);
                if (path != null && File.Exists(path))
                    yield return new Tuple<DateTime, byte[]>(t, File.ReadAllBytes(path));
            }
        }

        /// <summary>
        /// Same selection as ReadImagesForTimes, but each image is converted to PNG with its
        /// resolution limited by ImagingSeriesManager.
        /// </summary>
        public IEnumerable<Tuple<DateTime, byte[]>> ReadAsPNGAndLimitResolutionForTimes(IEnumerable<DateTime> times, (int, int) targetResolution, (int, int) maxResolution)
        {
            foreach (var t in times)
            {
                var path = getNearestImageFn(t);
                if (path != null && File.Exists(path))
                    yield return new Tuple<DateTime, byte[]>(t, ImagingSeriesManager.ReadAsPNGAndLimitResolution(path, targetResolution, maxResolution));
            }
        }

        /// <summary>
        /// Picks the nearer of the two images around dt and returns null when that image is more
        /// than 10 s away; a query after the last image is compared against the last two.
        /// </summary>
        public string getNearestImageFn(DateTime dt)
        {
            if (imageTimeList == null || imageTimeList.Count == 0) return null;

            //using binary search we search for the datetime nearest to our datetime
            var ind = imageTimeList.BinarySearch(dt);

            //sometimes BinarySearch return a negative number, actually returns a negative `bitwise complements` of the number
            if (ind < 0)
                ind = ~ind;

            if (ind > imageTimeList.Count - 1)
                ind = imageTimeList.Count - 1;

            //if Binary search returns 0, the the first image is the nearest
            if (ind == 0)
            {
                if ((imageTimeList[ind] - dt).TotalMilliseconds > 10000) //cap at 10 s
                    return null;
                return ImagePaths[ind];
            }

            //else, one of the prev or next image is the nearest one, we test which one is nearest
            var t1 = imageTimeList[ind - 1] - dt;
            var t2 = imageTimeList[ind] - dt;

            var t1_ms = Math.Abs(t1.TotalMilliseconds);
            var t2_ms = Math.Abs(t2.TotalMilliseconds);

            if (t1_ms < t2_ms)
            {
                if(t1_ms > 10000) //cap at 10 s
                    return null;

                return ImagePaths[ind - 1];
            }
            
            if (t2_ms > 10000) //cap at 10 s
                return null;

            return ImagePaths[ind];
        }

        /// <summary>
        /// Same search and 10 s limit as getNearestImageFn, but returns the index, path and time
        /// together.
        /// </summary>
        public ImageInfo getNearestImage(DateTime dt)
        {
            if (imageTimeList == null || imageTimeList.Count == 0) return null;

            //using binary search we search for the datetime nearest to our datetime
            var ind = imageTimeList.BinarySearch(dt);

            //sometimes BinarySearch return a negative number, actually returns a negative `bitwise complements` of the number
            if (ind < 0)
                ind = ~ind;

            if (ind > imageTimeList.Count - 1)
                ind = imageTimeList.Count - 1;

            //if Binary search returns 0, the the first image is the nearest
            if (ind == 0)
            {
                if ((imageTimeList[ind] - dt).TotalMilliseconds > 10000) //cap at 10 s
                    return null;
                return getImageAt(ind);
            }

            //else, one of the prev or next image is the nearest one, we test which one is nearest
            var t1 = imageTimeList[ind - 1] - dt;
            var t2 = imageTimeList[ind] - dt;

            var t1_ms = Math.Abs(t1.TotalMilliseconds);
            var t2_ms = Math.Abs(t2.TotalMilliseconds);

            if (t1_ms < t2_ms)
            {
                if (t1_ms > 10000) //cap at 10 s
                    return null;

                return getImageAt(ind - 1);
            }

            if (t2_ms > 10000) //cap at 10 s
                return null;

            return getImageAt(ind);

        }

        /// <summary>
        /// Relies on ImagePaths and imageTimeList being parallel, as SortAndGetImageTimes leaves
        /// them.
        /// </summary>
        public ImageInfo getImageAt(int i)
        {
            return new ImageInfo(i, ImagePaths[i], this.imageTimeList[i]);
        }

        public class ImageInfo
        {
            public int index;
            public string fn;
            public DateTime time;

            public ImageInfo(int index, string fn, DateTime time)
            {
                this.index = index;
                this.fn = fn;
                this.time = time;
            }

        }

        /// <summary>
        /// One time per path in the same order; paths without a readable time still get an entry,
        /// so the lists stay parallel.
        /// </summary>
        static List<DateTime> getImageTimeList(List<string> ImagePaths)
        {
            if (ImagePaths == null) return null;

            var ret = new List<DateTime>(ImagePaths.Count);

            foreach (var path in ImagePaths)
            {
                var dateParts = ImagingSeriesManager.GetDateTimeFromPath(path);
                ret.Add(dateParts);
            }


            return ret;
        }

        /// <summary>
        /// On delete, nearest-image views whose name equals this series' name are deleted too.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            if (mode == RemoveEvents.ByDelete)
            {
                var sel = GlobalSingleton.DataModel.getSelectables<NMNearestImageView>();
                foreach (var s in sel)
                {
                    if (s.EModel.Name.Equals(EModel.Name)) s.OnDelete(this, EventArgs.Empty);
                }
            }
            base.OnRemoved(mode);
        }

        /// <summary>
        /// Forward shrinks the pixel size, backward grows it; the fine step is 1% and the coarse
        /// step 10%, e.g. 1 mm coarse forward becomes about 0.909 mm.
        /// </summary>
        public void scalePixels(bool isFine, bool isForward)
        {
            double factor = isFine ? 1.01 : 1.1;

            if (isForward) factor = 1 / factor;

            pixelsize_mm *= factor;
        }

        /// <summary>
        /// Turns image times and a track into positioned textures and the smoothed track axis.
        /// </summary>
        private class Tiler
        {
            /// <summary>
            /// Smooths the track positions, builds the curved axis and cumulative along-track
            /// distances, and measures record times in milliseconds from the earliest record. CMG
            /// headings come from the smoothed track's normals, made continuous so interpolation
            /// does not jump at the wrap-around.
            /// </summary>
            public static void aaa(List<string> ImagePaths, IReadOnlyList<TrackRecord> track, int _trackSmoothing, bool _imagingUseGyro, out List<ImagingTexture> ttt, out CurvedAxis ca, MemoryAllocator allocator)
            {
                var track_xyz = track.Select(x => new EVector3D(x.x, x.y, x.z)).ToList();

                var smoothtrack_xyz = Geometry.Smooth(track_xyz, 7, _trackSmoothing);
                ca = new CurvedAxis(smoothtrack_xyz);
                var track_dal = Geometry.calculateDal(smoothtrack_xyz);

                var t0 = track.Min(x => x.time);
                var track_dt = track.Select(x => (x.time - t0).TotalMilliseconds).ToList();
                var datlist = track.ToList();

                var cmgheadings = Geometry.CalculateNormalList(smoothtrack_xyz).Select(x => x.hat().heading()).ToList();
                cmgheadings = Geometry.continuousAngle(cmgheadings);

                var v = new List<ImagingTexture>();


                for (int i = 0; i < ImagePaths.Count; i++)
                {
                    string Path = ImagePaths[i];
                    var imageTime = ImagingSeriesManager.GetDateTimeFromPath(Path);

                    var filename = System.IO.Path.GetFileNameWithoutExtension(Path);
                    // GetFileNameWithoutExtension gives null only for a null path, so such entries
                    // get no texture.
                    if (filename != null)
                    {
                        // tiden i millisekunder sedan starten

                        var milliseconds = (imageTime - t0).TotalMilliseconds;

                        // Gives the segment index and fraction for the image time. Example:
                        // records at 0 and 1000 ms and an image at 250 ms give fraction 0.25, so
                        // the position is a quarter of the way between the two smoothed points.
                        Geometry.PointAlongLine(track_dt, milliseconds, out int index, out double fraction);

                        var track_pos = (smoothtrack_xyz[index + 1] - smoothtrack_xyz[index]) * fraction + smoothtrack_xyz[index];

                        TrackRecord t2 = new TrackRecord();
                        t2.set(track_pos);
                        t2.time = imageTime;

                        // The heading comes from the recorded gyro or from the track's course,
                        // interpolated as an angle.
                        if (_imagingUseGyro)
                            t2.m_heading = Geometry.InterpolateAngle(datlist[index].m_heading, datlist[index + 1].m_heading, fraction, true);
                        else
                            t2.m_heading = Geometry.InterpolateAngle(cmgheadings[index], cmgheadings[index + 1], fraction, true);

                        // Pitch, roll and tide are interpolated linearly over the same segment.
                        double pitch = (datlist[index + 1].m_pitch - (datlist[index].m_pitch)) * fraction + (datlist[index].m_pitch);
                        double roll = (datlist[index + 1].m_roll - (datlist[index].m_roll)) * fraction + (datlist[index].m_roll);
                        double tide = (datlist[index + 1].m_tide - (datlist[index].m_tide)) * fraction + (datlist[index].m_tide);

                        t2.m_pitch = pitch;
                        t2.m_roll = roll;
                        t2.m_tide = tide;

                        var texture = new ImagingTexture(i, t2, Path, allocator);
                        texture.dal_cm = (track_dal[index + 1] - track_dal[index]) * fraction + track_dal[index];
                        v.Add(texture);


                    }

                }

                calculateDal(v);


                ttt = v;
            }
            /// <summary>
            /// Bounds each texture's along-track extent by the midpoints to its neighbours.
            /// Example: dal 0, 100 and 300 give the middle texture 50 to 200. End textures extend
            /// half the gap to their one neighbour on both sides, here -50 to 50 and 200 to 400.
            /// With two textures or fewer the bounds keep their default 0.
            /// </summary>
            static void calculateDal(List<ImagingTexture> v)
            {
                for (int i = 1; i <= v.Count - 2; i++)
                {
                    var d0 = v[i - 1].dal_cm;
                    var d1 = v[i + 0].dal_cm;
                    var d2 = v[i + 1].dal_cm;
                    v[i].dal_prev = (d0 + d1) * 0.5;
                    v[i].dal_next = (d1 + d2) * 0.5;
                }
                if (v.Count > 2)
                {
                    {
                        int i = 0;
                        setr(v[i], (v[i + 1].dal_cm - v[i].dal_cm) * 0.5);
                    }
                    {
                        int i = v.Count - 1;
                        setr(v[i], (v[i].dal_cm - v[i - 1].dal_cm) * 0.5);
                    }
                }
            }
            /// <summary>
            /// Sets an extent of r either side of the texture's along-track position.
            /// </summary>
            public static void setr(ImagingTexture t, double r)
            {
                t.dal_prev = t.dal_cm - r;
                t.dal_next = t.dal_cm + r;
            }
        }

        /// <summary>
        /// One still with its interpolated pose; ImagingSeries sets state to 0 (unloaded), 1
        /// (queued) or 2 (loaded).
        /// </summary>
        public class ImagingTexture
        {
            public readonly string fn;
            readonly TrackRecord trec;
            public double m_heading { get { return trec.m_heading; } }
            public EVector3D pos { get { return trec; } }
            public DateTime time { get { return trec.time; } }
            public double dal_cm;

            public double dal_prev;
            public double dal_next;






            GlTextureMap _textureMap = null;
            int[] _PixelsRaw = null;
            double _textureMap_angle;

            int[] _PixelsRotated = null;
            double _PixelsRotatedAngle;


            /// <summary>
            /// Counts pixel arrays held, raw and rotated.
            /// </summary>
            public int numTextures
            {
                get
                {
                    int n = 0;
                    if (_PixelsRaw != null) n++;
                    if (_PixelsRotated != null) n++;
                    return n;
                }
            }

            public int resx, resy;

            /// <summary>
            /// Distances from the texture to the midpoints with its neighbours, used by Draw to
            /// crop the tile.
            /// </summary>
            public double dist_prev_cm { get { return this.dal_cm - dal_prev; } }
            public double dist_next_cm { get { return this.dal_next - dal_cm; } }

            public ImagingTexture(int index, TrackRecord trec, string fn, MemoryAllocator allocator)
            {
                this.trec = trec;
                this.fn = fn;
                this.allocator = allocator;
            }

            DateTime tlastload = DateTime.MinValue;
            /// <summary>
            /// Returns at once for a missing file or when pixels are already loaded; the loader
            /// fills resx and resy and takes the array from the shared allocator.
            /// </summary>
            public void LoadImage(ImageLoader loader)
            {
                if (!File.Exists(fn))
                {
                    return;
                }
                if (_PixelsRaw != null) return;
                diagnistics_check_for_hyperload();

                
                _PixelsRaw = loader.loadPixels(fn, out resx, out resy, allocator);
                if (_PixelsRaw == null)
                {
                    GlobalSingleton.LogMessage("Could not load image: " + fn);
                }
            }

            void diagnistics_check_for_hyperload()
            {
                var nn = DateTime.Now;
                var dt = nn - tlastload;
                tlastload = nn;
            }

            private MemoryAllocator allocator;

            public int state = 0;

            /// <summary>
            /// Rotation 0 returns the raw pixels. Any other angle uses one cached buffer the size
            /// of the raw array, recomputed only when the angle changes.
            /// </summary>
            public int[] GetPixels(double rotation)
            {
                if (_PixelsRaw == null) return null;
                if (rotation == 0) return _PixelsRaw;
                if (rotation != _PixelsRotatedAngle || _PixelsRotated == null)
                {
                    _PixelsRotatedAngle = rotation;

                    if (_PixelsRotated == null)
                    {
                        _PixelsRotated = allocator.getIntArray(_PixelsRaw.Length);
                    }

                    LocalGeometry.RotateImage(_PixelsRaw, _PixelsRotated, resx, resy, rotation);
                }
                return _PixelsRotated;
            }

            void Return(ref int[] a)
            {
                allocator.Return(ref a);
            }

            /// <summary>
            /// Only loaded textures are freed, so queued ones are left alone; the GL texture is
            /// deleted and both arrays go back to the allocator, and state 0 lets DrawGL queue the
            /// texture again.
            /// </summary>
            internal void delete()
            {
                if (state != 2) return;

                if (_textureMap != null)
                    _textureMap.delete();
                _textureMap = null;

                Return(ref _PixelsRaw);

                Return(ref _PixelsRotated);
                state = 0;

            }

            /// <summary>
            /// Creates and uploads the GL texture on first draw, since it needs the GL context, and
            /// re-uploads it when the rotation changes. The tile sits at the texture's along-track
            /// position shifted by posy_m times 100, converting metres to centimetres.
            /// </summary>
            public void Draw(ImagingSeries ims, EVector3D c, double skew, double vcenter, double xOffset, double pixelsize_mm, double rotation)
            {
                if (_PixelsRaw == null) return;

                if (_textureMap == null)
                {
                    _textureMap = eGl.glGenTextures();
                    eGl.BindTexture2D(_textureMap.ID);
                    eGl.Texture2DWrap(eGl.eTextureWrapMode.Repeat);
                    eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);
                    eGl.TexImage2DAlpha(resx, resy, GetPixels(rotation));
                    _textureMap_angle = rotation;
                }
                eGl.BindTexture2D(_textureMap.ID);

                if (_textureMap_angle != rotation)
                {
                    eGl.SubImage2DAlpha(GetPixels(rotation), resx, resy);
                    _textureMap_angle = rotation;
                }

                if (_textureMap == null) return;

                if (resx == 0 || resy == 0) return;

                var dal = this.dal_cm + ims.cameraParameters.posy_m * 100;
                var kui = ims.getPositionAtDal(dal, 0);

                if (kui == null) return;

                // Tile length along the track and width across it in cm: pixels times mm per pixel
                // divided by 10, e.g. 1000 rows at 1 mm make 100 cm.
                var pp = resy * pixelsize_mm / 10;
                var wpp = resx * pixelsize_mm / 10;
                // Neighbour midpoint distances in image heights, e.g. 25 cm with a 100 cm tile
                // gives 0.25; texture coordinates use them to crop the image to the span between
                // midpoints.
                var bbnext = dist_next_cm / pp;
                var bbprev = dist_prev_cm / pp;
                var zmove1 = 0.5 * pp;
                var vcenter2 = vcenter - 0.5;

                // xOffset is a fraction of the tile width, so the default -0.5 centres the tile on
                // the track.
                var u = (xOffset) * wpp;
                var xmin = u;
                var xmax = xmin + wpp;
                // These simplify to xn = dist_next_cm and xp = -dist_prev_cm, so the quad runs
                // from the previous midpoint to the next one.
                var xn = zmove1 - pp * (0.5 - bbnext);
                var xp = zmove1 - pp * (0.5 + bbprev);


                // The skew insets the texture's u-range on each edge, in proportion to that edge's
                // cropped height, making a trapezoid in texture space.
                var s00 = new EVector2D(0 + skew * (0.5 + bbnext), (1 - (0.5 + bbnext)) + vcenter2); //m
                var s11 = new EVector2D(1 - skew * (0.5 + bbnext), (1 - (0.5 + bbnext)) + vcenter2); //n

                var m = skew * (1 - (bbprev + 0.5));


                var s10 = new EVector2D(1 - m, 0.5 + bbprev + vcenter2); //ac
                var s01 = new EVector2D(0 + m, 0.5 + bbprev + vcenter2);//p


                // Splits the tile into 8 strips across its width, each stepping its texture
                // coordinates linearly along the two edges of the trapezoid.
                const int N = 8;
                var dS1 = (s11 - s00) / N;
                var dS2 = (s10 - s01) / N;

                // Clamping is chosen by GL version: ClampToEdge for 120 and above, plain Clamp
                // otherwise.
                if (GlobalSingleton.glp.m_nGLVersion >= 120)
                    eGl.Texture2DWrap(eGl.eTextureWrapMode.ClampToEdge);
                else
                    eGl.Texture2DWrap(eGl.eTextureWrapMode.Clamp);

                eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Nearest);
                eGl.PushMatrix();
                eGl.glTranslate(kui.x - c.x, kui.y - c.y, kui.z - c.z);
                // Rotates by the negative heading about the vertical axis, so the tile's local y
                // axis follows the image's heading.
                eGl.Rotate(-this.m_heading, 0, 0, 1);

                eGl.BeginQuads();
                for (int i = 0; i < N; i++)
                {
                    double x0, x1, zz;
                    x0 = xmin + i * (xmax - xmin) / N;
                    x1 = xmin + (i + 1) * (xmax - xmin) / N;

                    zz = xn;

                    var tcA = s00 + dS1 * i; eGl.TexCoord(tcA.x, tcA.y); eGl.glVertex(x0, zz, 0);
                    var tcB = s00 + dS1 * (i + 1); eGl.TexCoord(tcB.x, tcB.y); eGl.glVertex(x1, zz, 0);
                    zz = xp;
                    var tc2A = s01 + dS2 * (i + 1); eGl.TexCoord(tc2A.x, tc2A.y); eGl.glVertex(x1, zz, 0);
                    var tc2B = s01 + dS2 * (i); eGl.TexCoord(tc2B.x, tc2B.y); eGl.glVertex(x0, zz, 0);
                }

                eGl.End();
                eGl.PopMatrix();


            }

        }
    }
}
