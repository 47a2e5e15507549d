/*
 * Keeps a list of intensity images, each a bitmap with a start and end time, a head number and a
 * bounding box, and shows them in one view window per distinct head. The list is persisted through
 * ESerializer. On load, entries whose bitmap could not be read are dropped. The object registers
 * itself as a timer target. Each tick, a DirtyCheck on the visibility flag opens the windows when
 * the flag turns on and closes them when it turns off. On every GL draw, once the camera target
 * has moved, each window is pointed at the image under the camera. Where a ROV track is available,
 * it also moves to the image row matching the time.
 */
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel.IntensityWaterfall
{
    /// <summary>
    /// Serves as both a selectable model node, with a context menu and GL drawing, and a timer
    /// target whose onTick is driven by the data model.
    /// </summary>
    public class IntensityWaterfall : ENMSelectable, DataModel.TimerTarget
    {
        public static new string s_GetTypeName() => "IntensityView";
        public override string GetTypeName() => s_GetTypeName();

        /// <summary>
        /// Holds the images of all heads mixed together; the views address images by their index in
        /// this list, so the order must not change while windows are open.
        /// </summary>
        private List<IntensityImage> images = new List<IntensityImage>();
        /// <summary>
        /// Holds one view per distinct head, in the order onOpenWaterfall finds the heads; the list
        /// is replaced each time the waterfall is opened.
        /// </summary>
        private List<IntensityWaterfallView> _imagingWindow = new List<IntensityWaterfallView>();

        /// <summary>
        /// Camera target at the last reselection; DrawGL does nothing new until the target has
        /// moved more than 0.1 in XY from this point.
        /// </summary>
        private EVector3D lastCamUpdatePosition = new EVector3D();

        public IntensityWaterfall()
        {
        }
        public override void Serialize(ESerializer ser)
        {
            // The images are read or written first so that, when loading, the cleanup below works
            // on the loaded list before the base state is handled.
            ser.SerializeList(ref images, "waterfallimages");

            if (ser.IsLoading())
            {
                GlobalSingleton.DataModel.addTimerTarget(this);
                // Walks backwards so RemoveAt does not shift entries that have not been checked
                // yet; a null bb is what IntensityImage.Serialize leaves behind when its bitmap
                // failed to load.
                for (int i = images.Count - 1; i >= 0; i--)
                {
                    if (images[i].bb == null)
                        images.RemoveAt(i);
                }

                if(images.Count == 0)
                {
                    // With nothing left to show, the node is hidden, so onTick will not try to
                    // open empty windows.
                    m_bVisible = false;
                }
            }
            base.Serialize(ser);
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base class consumes the indices of its own menu items first and returns what is
            // left, which matches GetContextMenuItems adding "Open waterfall" after the base
            // items.
            nIndex = base.OnContextMenuCommand(nIndex);

            // The post-decrement compares first: a remaining index of 0 is this item and returns
            // -1; any other value comes back reduced by one for whatever handles items further
            // down.
            if (nIndex-- == 0) { onOpenWaterfall(); return nIndex; }

            return nIndex;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

                items.Add("Open waterfall");
        }

        void onOpenWaterfall()
        {
            // Starts a fresh list, because OnDrawWindowChanged appends one window per head and the
            // loop below indexes windows by their position in heads.
            _imagingWindow = new List<IntensityWaterfallView>();

            // Heads keep the order of their first appearance in images; window i belongs to
            // heads[i].
            List<int> heads = images.Select(x => x.headNumber).Distinct().ToList();

            OnDrawWindowChanged(heads);

            for (int i = 0; i < heads.Count; i++)
            {
                // This never yields null, because every head was taken from images; the first
                // image of that head becomes the initial picture.
                var imageList = images.FirstOrDefault(x => x.headNumber == heads[i]);

                if (imageList.image != null)
                {
                    _imagingWindow[i].setImage(imageList.image);
                }
            }
        }


        /// <summary>
        /// Only appends; unlike the constructor below, it neither registers a timer target nor
        /// changes visibility.
        /// </summary>
        public void addImages(List<IntensityImage> WFimages)
        {
            images.AddRange(WFimages);
        }
        public IntensityWaterfall(List<IntensityImage> WFimages)
        {
            GlobalSingleton.DataModel.addTimerTarget(this);
            images.AddRange(WFimages);
        }

        /// <summary>
        /// Returns the index in images of the image for the given head at the given time. The first
        /// pass returns the first image whose open interval (StarTime, EndTime) contains the time.
        /// Otherwise the second pass picks the image with the smallest distance from the time to
        /// either end. Example: images of head 0 at 10:00–10:05 and 10:10–10:15, with time 10:07.
        /// Neither contains it, the distances are 120 s and 180 s, so the first image wins. Returns
        /// 0 when the list is empty or no image has that head.
        /// </summary>
        int SelectImageAtTime(DateTime time, int head)
        {
            if (images.Count == 0)
                return 0;
            double mindiff = double.MaxValue;
            int ret = 0;

            // Try to find an image that matches the timestamp
            for (int i = 0; i < images.Count; i++)
            {
                if (images[i].headNumber == head)
                {
                    TimeSpan diff1 = time - images[i].EndTime;
                    TimeSpan diff2 = time - images[i].StarTime;
                    // The comparisons are strict, so a time exactly on a start or end falls
                    // through to the second pass, where its distance is 0.
                    if (diff2.TotalSeconds > 0 && diff1.TotalSeconds < 0)
                        return i;
                }
            }

            // otherwise select the nearest image
            for (int i = 0; i < images.Count; i++)
            {
                if (images[i].headNumber == head)
                {
                    TimeSpan diff1 = time - images[i].EndTime;
                    TimeSpan diff2 = time - images[i].StarTime;
                    // The distance is taken to whichever end of the image is closer, not to the
                    // centre of its span.
                    double mindifftmp = Math.Min(Math.Abs(diff1.TotalSeconds), Math.Abs(diff2.TotalSeconds));
                    if (mindifftmp < mindiff)
                    {
                        mindiff = mindifftmp;
                        ret = i;
                    }
                }
            }
            return ret;
        }

        private void OnDrawWindowChanged(List<int> heads)
        {
            // Window titles name the head only when there is more than one; a single window takes
            // the model's name instead.
            int numheads = heads.Count;

            foreach (int head in heads)
            {
                string title = null;
                if (numheads > 1)
                    title = "head " + head;
                else
                    title = EModel.Name;

                IntensityWaterfallView imagingwindow = null;
                GlobalSingleton.MF_Invoke(() =>
                {
                    // Every view receives the whole images list, not just its own head's entries;
                    // selectedImageIndex refers into that shared list.
                    imagingwindow = new IntensityWaterfallView(title, images);

                    imagingwindow.ShowInTaskbar = false; // must be false, otherwise it hangs!

                    _imagingWindow.Add(imagingwindow);
                });

                // The window is toggled only if the MF_Invoke delegate actually created and
                // assigned it.
                if (imagingwindow != null)
                    GlobalSingleton.MF.toggleForm(imagingwindow);

            }
        }

        public override void DrawGL(GLParameters Glp)
        {
            EVector3D pos = GlobalSingleton.glp.Camera.TargetENZ_cm;

            // With no images, the method returns before anything else, including the base class
            // drawing, runs.
            if (images.Count == 0)
                return;

            // The 0.1 threshold is in the units of TargetENZ_cm and ignores depth, so small jitter
            // of the camera target does not trigger reselection.
            if ((lastCamUpdatePosition - pos).LengthXY > 0.1)
            {
                ETrack rtrk = GetDataModel().GetRovInfoProvider() as ETrack;

                // Selection falls back to bounding-box lookup when the ROV info provider is not an
                // ETrack or the first image has no start time (DateTime.MinValue).
                if (rtrk == null || images[0].StarTime == DateTime.MinValue)
                {
                    for (int winidx = 0; winidx < _imagingWindow.Count; winidx++)
                    {
                        for (int idx = 0; idx < images.Count; idx++)
                        {
                            // In this branch the window index is compared directly with the
                            // image's head number.
                            if (winidx == images[idx].headNumber)
                            {
                                if (images[idx].bb != null && images[idx].bb.Contains2D(pos))
                                {
                                    // The line is reset and the picture redrawn only when the
                                    // selection actually changes, not on every camera move.
                                    if (_imagingWindow[winidx].selectedImageIndex != idx)
                                    {
                                        _imagingWindow[winidx].selectedImageIndex = idx;
                                        _imagingWindow[winidx].currentImageLine = 0;
                                        _imagingWindow[winidx].updatePictureBoxImage();
                                    }
                                    // The first image of this head whose box contains the camera
                                    // target wins.
                                    break;
                                }
                            }
                        }
                    }
                    lastCamUpdatePosition = pos;
                }
                else
                {
                    TrackLine tl;

                    // Converts the camera position into a time along the ROV track; the returned
                    // TrackLine is not used here.
                    DateTime time = rtrk.getTimeForPosition(pos, out tl, false);

                    for (int winidx = 0; winidx < _imagingWindow.Count; winidx++)
                    {
                        // Here too the window index is passed as the head number; if no image
                        // matches, index 0 comes back.
                        int imageidx = SelectImageAtTime(time, winidx);
                        lastCamUpdatePosition = pos;

                        IntensityImage image = images[imageidx];

                        Bitmap imagerow = image.image;


                        // Gridded images are shown as a whole, so only the selected image changes.
                        // Other images also get a row computed from the time.
                        if (_imagingWindow[winidx].getImageType(imageidx) == IntensityImage.imageType.griddedIntensity)
                        {
                            //The image is stacked 
                            if (_imagingWindow[winidx].selectedImageIndex != imageidx)
                            {
                                _imagingWindow[winidx].selectedImageIndex = imageidx;
                                _imagingWindow[winidx].currentImageLine = 0;
                                _imagingWindow[winidx].updatePictureBoxImage();
                            }
                        }
                        else
                        {
                            // This stays 0 when the time lies outside the image's span.
                            int imageline = 0;

                            TimeSpan diff2 = time - image.StarTime;
                            TimeSpan diff1 = time - image.EndTime;

                            // Start minus end is a negative duration; only its absolute value, the
                            // span length, is used below.
                            TimeSpan diffcenter = image.StarTime - image.EndTime;

                            if (diff2.TotalSeconds > 0 && diff1.TotalSeconds < 0)
                            {
                                //Inside the image time span

                                double c = Math.Abs(diff2.TotalSeconds);
                                double t = Math.Abs(diffcenter.TotalSeconds);
                                // Spans shorter than one second are not divided; the line is set
                                // to the full height.
                                if (t < 1)
                                    imageline = imagerow.Height;
                                else
                                {
                                    // The elapsed fraction is counted from the bottom. Example:
                                    // height 1000, a 100 s span and a time 25 s after the start
                                    // give subline 0.25 and imageline 1000 - 250 = 750.
                                    double subline = c * 1 / t;
                                    imageline = imagerow.Height - (int)(subline * imagerow.Height);
                                }
                            }

                            // Unlike the gridded branch, this branch redraws on every reselection,
                            // because the line moves even when the image stays the same.
                            _imagingWindow[winidx].selectedImageIndex = imageidx;
                            _imagingWindow[winidx].currentImageLine = imageline;
                            _imagingWindow[winidx].updatePictureBoxImage();
                        }
                    }
                }
            }

            base.DrawGL(Glp);
        }

        /// <summary>
        /// Holds one waterfall image and its metadata. The bitmap is written to a PNG file by the
        /// full constructor, and only its path and the box corners are serialized; loading reads
        /// the bitmap back and rebuilds bb.
        /// </summary>
        public class IntensityImage : ESerializable
        {
            public enum imageType
            {
                stackedIntensity, griddedIntensity,
            }

            //Meta data
            public int headNumber;
            /// <summary>
            /// Taken from the constructor's Cellsize argument.
            /// </summary>
            public int cellsize_cm;
            public double mincornerEasting_m;
            public double mincornerNorthing_m;
            /// <summary>
            /// Depths are stored as 0 times the box z, which is zero for any finite z, so a box
            /// rebuilt on load lies flat at depth 0.
            /// </summary>
            public double mincornerDepth_m;

            public double maxcornerEasting_m;
            public double maxcornerNorthing_m;
            public double maxcornerDepth_m;

            public string BlockID;
            public string Name;


            /// <summary>
            /// Left null when loading the bitmap fails; IntensityWaterfall.Serialize removes such
            /// entries.
            /// </summary>
            public EBoundingBox bb;
            public Bitmap image;
            public DateTime StarTime;
            public DateTime EndTime;
            public imageType intensityimageType;
            /// <summary>
            /// Full path of the PNG file; this path is what is serialized in place of the pixels.
            /// </summary>
            public string path = "";

            public IntensityImage()
            {
            }

            /// <summary>
            /// Copies the metadata, then saves the bitmap as a PNG under a "WaterfallImages" folder
            /// in the WaterfallManager folder. The name argument is used only to replace a BlockID
            /// of "0"; the Name field is not set here.
            /// </summary>
            public IntensityImage(Bitmap Image, DateTime startTime, DateTime endTime, uint HeadNumber, int Cellsize, EBoundingBox bbox, imageType type, string NEBlockID, string name)
            {
                this.image = Image;
                this.StarTime = startTime;
                this.EndTime = endTime;
                // The head number arrives as uint and is stored as int.
                this.headNumber = (int)HeadNumber;
                this.cellsize_cm = Cellsize;
                this.mincornerEasting_m = bbox.MinVector.x;
                this.mincornerNorthing_m = bbox.MinVector.y;
                this.mincornerDepth_m = 0* bbox.MinVector.z;
                this.maxcornerEasting_m = bbox.MaxVector.x;
                this.maxcornerNorthing_m = bbox.MaxVector.y;
                this.maxcornerDepth_m = 0 * bbox.MaxVector.z;
                this.bb = bbox;
                this.intensityimageType = type;
                this.BlockID = NEBlockID;

                if (BlockID == "0") // This will be true when the Image is generated by the gridding process.
                    BlockID = name;

                string LogFolderPath = System.IO.Path.Combine(NaviModel.ProjectTree.WaterfallManager.GetFolderPath(true), "WaterfallImages");
                // The file name is built from the head number and the start and end times
                // formatted with ToStringUU.
                string path = "img" + HeadNumber.ToString() + startTime.ToStringUU() + "_" + endTime.ToStringUU() + ".png";

                // Without a start time, the name uses the current clock time to the millisecond
                // instead.
                if (startTime == DateTime.MinValue)
                    path = "img" + HeadNumber.ToString() + DateTime.Now.ToString("HH-mm-ss.fff") + ".png";

                // CreateDirectory does nothing if the folder already exists, so repeated saves
                // need no check.
                System.IO.Directory.CreateDirectory(LogFolderPath);
                this.path = System.IO.Path.Combine(LogFolderPath, path);

                // A failed save only shows a warning; path is still set. A later load of this
                // entry will then fail, leave bb null and get the entry dropped.
                try
                {
                    Image.Save(this.path, System.Drawing.Imaging.ImageFormat.Png);
                }
                catch (Exception)
                {
                    GlobalSingleton.MF_Invoke(delegate
                    {
                        EMessageBox.ShowWarning("Couldn't save image\n\n" + this.path + "\n\nMaybe in use in another application?", "Couldn't save image!");
                    });
                }

            }

            /// <summary>
            /// The key strings must match those already written to existing files. The two max
            /// easting and northing keys end in "_m" while the others do not.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeDateTime(ref this.StarTime, "starttime", DateTime.MinValue);
                ser.SerializeDateTime(ref this.EndTime, "endtime", DateTime.MinValue);
                ser.SerializeInt(ref this.headNumber, "head", 0);
                ser.SerializeInt(ref this.cellsize_cm, "cellsize", 0);
                ser.SerializeDouble(ref this.mincornerEasting_m, "mincornerEasting", 0);
                ser.SerializeDouble(ref this.mincornerNorthing_m, "mincornerNorthing", 0);
                ser.SerializeDouble(ref this.mincornerDepth_m, "mincornerDepth", 0);
                ser.SerializeDouble(ref this.maxcornerEasting_m, "maxcornerEasting_m", 0);
                ser.SerializeDouble(ref this.maxcornerNorthing_m, "maxcornerNorthing_m", 0);
                ser.SerializeDouble(ref this.maxcornerDepth_m, "maxcornerDepth", 0);
                ser.SerializeString(ref this.path, "imagePath", "");
                ser.SerializeString(ref this.BlockID, "BlockID", "");
                ser.SerializeString(ref this.Name, "Name", "");                

                ser.SerializeEnum(ref this.intensityimageType, "intensityimageType", imageType.stackedIntensity);


                if(ser.IsLoading())
                {
                    try
                    {
                        image = new Bitmap(path);
                        // bb is built only after the bitmap loaded, so bb == null marks a failed
                        // load.
                        bb = new EBoundingBox();
                        bb.Add(mincornerEasting_m, mincornerNorthing_m, mincornerDepth_m);
                        bb.Add(maxcornerEasting_m, maxcornerNorthing_m, maxcornerDepth_m);
                    }
                    catch (Exception)
                    {
                        GlobalSingleton.MF_Invoke(delegate
                        {
                            EMessageBox.ShowWarning("Couldn't load image\n\n" + path + "\n\nMaybe in use in another application?", "Couldn't load image!");
                        });
                    }
                }

            }

            /// <summary>
            /// Any call throws; this type does not support list serialization.
            /// </summary>
            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
                throw new NotSupportedException();
            }

            public string GetTypeName()
            {
                return "IntensityImage";
            }
        }

        /// <summary>
        /// DirtyCheck compares the visibility flag with its last value between begin and isDirty. A
        /// change opens fresh windows when the flag is on, or closes the existing ones when it is
        /// off.
        /// </summary>
        public void onTick()
        {
            dc.begin();

            dc.add(this.m_bVisible);

            if (dc.isDirty())
            {
                if (m_bVisible)
                {
                    onOpenWaterfall();
                }
                else
                {
                    // Closed windows stay in the list; the next onOpenWaterfall replaces the list.
                    for (int i = 0; i < _imagingWindow.Count; i++)
                    {
                        if (_imagingWindow[i] != null)
                            _imagingWindow[i].Close();
                    }
                }
            }
        }


        /// <summary>
        /// Holds the last seen visibility for onTick.
        /// </summary>
        DirtyCheck dc = new DirtyCheck();
    }
}
