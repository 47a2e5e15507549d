/*
 * Wraps a VLC player in a WinForms control that plays files or streams, reports position and play
 * state, and can carry a WPF overlay window. A transparent control is stacked on the player to
 * catch mouse input. Position comes from VLC's fractional position times the length, plus a
 * forward estimate for the time since that fraction last changed. VideoImagePixelGetter builds
 * textures for a pipe model from timestamped JPEG images. It works out which image's time is
 * nearest each texture row and resamples that image's row between detected pipe edges. Texture
 * building runs as a queued draw command, one load at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class VlcPlayerControl : VideoControl, NaviModel.VideoDisplay.IStreamingAndVideoControl
    {
        #region Fields

        /// <summary>
        /// == NULL if the control is used outside NaviModel environment
        /// </summary>
        protected readonly VideoForm _nmVideo;
        public VLC.Player vlcControl1;
        /// <summary>
        /// Added to Controls before the player, so it sits above it in z-order and receives the
        /// click, enter and move handlers wired below.
        /// </summary>
        private TranspCtrl control;
        public VideoOverlayWPF overlayForm;
        /// <summary>
        /// Gives the WPF overlay a WinForms owner window. UpdateOverlay sets the owner to this
        /// control's parent, and Kill clears it again.
        /// </summary>
        private System.Windows.Interop.WindowInteropHelper wiHelper;
        #endregion

        public VlcPlayerControl(VideoForm nmVideo, NaviModel.VideoDisplay.InterfacesAbstractsStructs.IOverlayPainter paintowner)
        {
            control = new TranspCtrl();
            control.Location = new Point(13, 13);
            control.Name = "control";
            control.Size = new Size(505, 317);
            control.TabIndex = 0;
            control.Text = "control";
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
            control.MouseClick += Control_Click;
            control.MouseEnter += OnControlMouseEnter;
            control.MouseMove += OnControlMouseMove;
            _nmVideo = nmVideo;
            vlcControl1 = new VLC.Player();
            vlcControl1.Location = new Point(13, 13);
            vlcControl1.Name = "vlcControl1";
            vlcControl1.Size = new Size(505, 317);
            vlcControl1.TabIndex = 0;
            vlcControl1.Text = "vlcControl1";
            vlcControl1.Dock = DockStyle.Fill;
            vlcControl1.InitVLC();
            Controls.Add(vlcControl1);
            if (paintowner != null)
            {
                // The overlay only exists when a painter is supplied. Every overlay call in this
                // class is guarded by a null check or by the overlay field itself.
                overlayForm = new VideoOverlayWPF(new System.Windows.Point(AccessibilityObject.Bounds.Location.X, AccessibilityObject.Bounds.Location.Y), new System.Windows.Size(Size.Width, Size.Height), paintowner);
                wiHelper = new System.Windows.Interop.WindowInteropHelper(overlayForm);
            }
        }

        public override void InitVideo(String sVideoFile)
        {
            m_sCurrentFile = sVideoFile;
            GlobalSingleton.LogMessage("Initialize VideoFile: " + sVideoFile);

            vlcControl1?.loadFile(sVideoFile);
            // Passing the file lets the overlay load a subtitle file of the same name.
            // InitOverlayForm ignores this once a controller is bound.
            overlayForm?.InitOverlayForm(this, sVideoFile);


        }
        public override void UpdateVlcInstance()
        {
            vlcControl1?.initVLCInstance();

        }

        public override void UpdateOverlay()
        {
            if (overlayForm == null)
                return;

            overlayForm.InvalidateVisual();//only needed for overlay with changing Background like ScaleColorWidget, Visual and interactable look are not synced anymore

            // The owner is reassigned on every update, so the overlay follows the control after it
            // moves to another parent.
            if (Parent != null)
                wiHelper.Owner = this.Parent.Handle;

            // Without a loaded media player there is no position to sync subtitles or recording
            // to, so only the invalidate above is done.
            if (vlcControl1.MediaPlayer == null)
                return;

            overlayForm.UpdateOverlay();
        }

        public override void JumpTo(TimeSpan time)
        {
            // VLC takes position as a fraction of the length. For example, 30 s into a 120 s video
            // sets 0.25.
            vlcControl1.Position = time.TotalSeconds / this.GetLength().TotalSeconds;
        }

        public override TimeSpan GetPosition()
        {
            // A NaN fails both comparisons below, which is why it needs its own check before the
            // multiplication.
            double p = vlcControl1.Position;
            if (p >= 1.0)
                return GetLength();
            else if (p <= 0.0)
                return TimeSpan.Zero;
            else if (double.IsNaN(p))
                return TimeSpan.Zero;

            double Alength = GetLength().TotalSeconds;
            // Example: p = 0.25 of a 200 s video gives 50 s, plus any seconds the calculator
            // estimates since p last changed.
            double posms = (p * Alength) + fc.getSecondsAheadNow(p, vlcControl1);
            return TimeSpan.FromSeconds(posms);
        }

        /// <summary>
        /// VLC's reported position changes in steps. This class remembers when the fraction last
        /// changed and extrapolates the time played since then at the current rate.
        /// </summary>
        class ForwardCalculator
        {
            double t0;
            /// <summary>
            /// Starts at a value that no position fraction reaches, so the first call always
            /// records a start time.
            /// </summary>
            double lastpos = Int32.MinValue;

            public double getSecondsAheadNow(double d, VLC.Player p)
            {
                if (p.getState() != VLC.Player.state.PLAYING)
                    return 0;

                if (d != lastpos)
                {
                    lastpos = d;
                    t0 = Alvetro.Utils.HiPerfTimer.GetTime_ms();
                }

                // Example: if the fraction has not changed for 300 ms at rate 2, 0.6 s is added.
                // When not playing, nothing is added.
                return p.Rate * (Alvetro.Utils.HiPerfTimer.GetTime_ms() - t0) * 0.001;

            }

        }
        ForwardCalculator fc = new ForwardCalculator();

        public override TimeSpan GetLength()
        {
            // The video model's duration is used when one is attached. Otherwise the length comes
            // from the player.
            if (_nmVideo?.m_Video != null)
                return _nmVideo.m_Video.Duration;
            else
                return this.vlcControl1.Duration;
        }

        public DockState GetDockState()
        {
            return (FindForm() as SelroNor.EDockForm).DockState;
        }

        /// <summary>
        /// Outside NaviModel the hosting form acts as manager. Inside, the shared video window
        /// does.
        /// </summary>
        public SelroNor.EDockForm GetManagerForm()
        {
            if (_nmVideo == null)
                return FindForm() as SelroNor.EDockForm;
            else
                return VideoWindow.Instance;
        }

        public override void Mute(bool bMute)
        {
            vlcControl1.Mute(bMute);
        }

        public override void Kill()
        {
            vlcControl1?.Kill();
            overlayForm?.Kill();

            // Clears the overlay's owner so the WPF window no longer follows this control.
            if (wiHelper != null)
                wiHelper.Owner = (IntPtr)0;
        }

        protected override void Dispose(bool disposing)
        {
            // The overlay window is not a child control, so it is killed explicitly after the base
            // disposal.
            base.Dispose(disposing);
            if (overlayForm != null)
                overlayForm.Kill();
        }

        //----------------------------------
        // Playing Functions
        //----------------------------------
        public override void SetSpeed(double dSpeed)
        {
            vlcControl1.Rate = (float)dSpeed;
        }
        public override double GetSpeed()
        {
            return vlcControl1.Rate;
        }
        public override void Pause()
        {
            vlcControl1.pause();
        }
        public override void Play()
        {
            vlcControl1.play();
        }
        public override void Stop()
        {
            // Recording ends before playback stops, so the subtitle writer is closed while the
            // stream still exists.
            overlayForm?.StopRecordint();
            vlcControl1.stop();
        }
        public override bool Ended()
        {
            return vlcControl1.getState() == VLC.Player.state.ENDED;
        }
        public override void AddOption(string option)
        {
            vlcControl1.AddOption(option);
        }
        public override void Record(string url, string[] options, string fileName)
        {
            m_sCurrentFile = url;
            vlcControl1.PlayUrl(url, options);
            // The overlay writes its widget subtitle file next to fileName while the url plays.
            overlayForm?.StartRecording(fileName);
        }

        public override VideoWindow.VideoState GetPlayState()
        {
            // Stopping counts as paused and buffering as mixed. Every state not listed, including
            // playing, maps to playing.
            switch (vlcControl1.getState())
            {
                case VLC.Player.state.PAUSED:
                    return VideoWindow.VideoState.Paused;
                case VLC.Player.state.STOPPING:
                    return VideoWindow.VideoState.Paused;
                case VLC.Player.state.ENDED:
                    return VideoWindow.VideoState.Ended;
                case VLC.Player.state.ERROR:
                    return VideoWindow.VideoState.Unknown;
                case VLC.Player.state.BUFFERING:
                    return VideoWindow.VideoState.Mixed;
                default:
                    return VideoWindow.VideoState.Playing;
            }
        }
        public override void Playstream(string url, string[] options)
        {
            m_sCurrentFile = url;
            GlobalSingleton.LogMessage("Initialize VideoFile: " + url);

            vlcControl1.PlayUrl(url, options);
            if (!vlcControl1.Visible)
                vlcControl1.Show();

            // No file is passed, so streams get no recorded subtitles.
            overlayForm?.InitOverlayForm(this);
        }

        public Control GetController()
        {
            return this;
        }

        /// <summary>
        /// These delegate to the shared video window, and the overlay uses them to leave room for
        /// the slider.
        /// </summary>
        public int GetSliderHeight() { return VideoWindow.Instance.GetSliderHeight(); }
        public bool IsSliderVisible() { return VideoWindow.Instance.IsSliderVisible(); }
    }

    /// <summary>
    /// Supplies textures for pipe segments by resampling camera images whose timestamps fall within
    /// each segment's time range.
    /// </summary>
    class VideoImagePixelGetter : CaltaTec.EPolyline3D.PixelGetter
    {
        /// <summary>
        /// Cached texture returned by getEmptyTexture, created on first request.
        /// </summary>
        CaltaTec.eGl.GlTextureMap emptyID;
        List<ImageFrame> frames;
        public double diameter_cm;
        /// <summary>
        /// One camera image. Pixels and edge info are loaded lazily and can be released with clear
        /// to limit memory.
        /// </summary>
        class ImageFrame
        {
            public string fn;
            public double t;
            public double diameter_m;
            int bmw;
            int bmh;
            public int[] pixels;
            EdgeInfo edgeinfo;

            /// <summary>
            /// Returns at once when the pixels are already loaded, so repeated rows from the same
            /// frame reuse one decode.
            /// </summary>
            public void load()
            {
                if (pixels != null)
                    return;

                using (Bitmap b = new Bitmap(this.fn))
                {
                    pixels = Alvetro.Utils.EUtil.getPixelsFromBitmap(b, out bmw, out bmh);
                    edgeinfo = new EdgeInfo(this.fn, diameter_m, bmw);
                }
            }

            public void clear()
            {
                pixels = null;
                edgeinfo = null;
            }

            /// <summary>
            /// Returns w pixels for the image row that lies delta_m metres from the image centre
            /// along the pipe. The middle half of the output spans the two pipe edges. Example: w =
            /// 8 gives centerW = 4, ex0 = 2 and ex1 = 6, so columns 2 to 5 are sampled between
            /// edgex0 and edgex1.
            /// </summary>
            internal int[] getPixelRow(double delta_m, int w)
            {
                load();
                double edgex0, edgex1, row;
                edgeinfo.getEdgesAt(delta_m, out edgex0, out edgex1, out row);

                // Row offsets count up from the image centre. For example, bmh = 480 and row = 10
                // give y = 230.
                int y = (int)Math.Round(this.bmh * 0.5 - row);
                int iw = y * bmw;

                int centerW = w / 2;
                int ex0 = (w - centerW) / 2;
                int ex1 = (w + centerW) / 2;

                int[] ret = new int[w];
                // Rows outside the image come back as a fixed opaque colour.
                if (y < 0 || y >= bmh)
                    return buildEmptyRow(ret);


                for (int i = 0; i < ret.Length; i++)
                {
                    if (ex0 <= i && i < ex1)
                    {
                        // Maps column i linearly from edgex0 at ex0 towards edgex1 at ex1. Columns
                        // that land outside the image stay 0.
                        var val = Math.Round((edgex1 - edgex0) * (i - ex0) / (ex1 - ex0) + edgex0);
                        int u = (int)val;
                        if (0 <= u && u < bmw)
                        {
                            int di = iw + u;
                            if (0 <= di && di < pixels.Length)
                                ret[i] = pixels[di];
                        }
                    }
                }

                //for each n pixels outside edge do the linear interpolation/extrapolation
                //between the pixel in front of the edge and the first pixel that was found
                //in the picture
                var S = ret[ex1 - 1];
                // S is the colour at the right edge. E runs from it to the colour at the left
                // edge, both treated as vectors.
                var E = new Alvetro.Common.MGeometry.EVector3D(ret[ex0]) - new Alvetro.Common.MGeometry.EVector3D(S);

                // Fills the columns outside the edges, starting at ex1 and wrapping to 0. With w =
                // 8 that is columns 6, 7, 0 and 1 at weights 0.2, 0.4, 0.6 and 0.8, blending from
                // the right-edge colour towards the left-edge colour.
                int extrapolationPixels = ret.Length - ex1 + ex0;
                int j = ex1;
                for (int n = 1; n <= extrapolationPixels; n++)
                {
                    double a = n / (extrapolationPixels + 1.0); //wichtung
                    var color = E * a + new Alvetro.Common.MGeometry.EVector3D(S);
                    ret[j] = color.toArgb();
                    j++;
                    if (j == ret.Length)
                        j = 0;
                }

                return ret;
            }

            /// <summary>
            /// Fills the whole row with a fixed opaque colour and returns the same array.
            /// </summary>
            static int[] buildEmptyRow(int[] row)
            {
                for (int i = 0; i < row.Length; i++)
                    row[i] = unchecked((int)(0xFF000000 | 0xA01F10));

                return row;
            }
        }

        /// <summary>
        /// Models the two pipe edges in one image as straight lines, with a table turning a
        /// distance along the pipe into an image row.
        /// </summary>
        class EdgeInfo
        {
            List<double> metersAlong_m;

            double pxperyL = 0;
            double pxperyR = 0;
            double startxL_px = 0;
            double startxR_px = 0;


            /// <summary>
            /// For rows y = -100 to 100, each row spans diameter_m / (x1 - x0) metres, because the
            /// pipe's pixel width between the edges equals its diameter. These spans are summed
            /// into metersAlong_m.
            /// </summary>
            public EdgeInfo(string fn, double diameter_m, int w)
            {
                metersAlong_m = new List<double>();
                Alvetro.Utils.EdgeDetector.edgeline le, re;
                Alvetro.Utils.EdgeDetector.findEdges(fn, out le, out re,w);

                pxperyL = le.dxdy;
                pxperyR = re.dxdy;
                startxL_px = le.centerx;
                startxR_px = re.centerx;

                double lastdelta_m = 0;

                for (int y = -100; y <= 100; y++)
                {
                    this.metersAlong_m.Add(lastdelta_m);
                    int x0 = le.getx(y);
                    int x1 = re.getx(y);

                    double delta_m = diameter_m / (x1 - x0);
                    lastdelta_m = lastdelta_m + delta_m;
                }

                // The middle entry, index 100 or y = 0, becomes zero, so distances are measured
                // from the image centre.
                double zeroValue = metersAlong_m[metersAlong_m.Count / 2];
                for (int i = 0; i < metersAlong_m.Count; i++)
                {
                    this.metersAlong_m[i] -= zeroValue;
                }
            }

            internal void getEdgesAt(double delta_m, out double x0, out double x1, out double row)
            {
                int n;
                double w;
                Alvetro.Common.MGeometry.Geometry.PointAlongLine(metersAlong_m, delta_m, out n, out w);
                // List index 0 was built for y = -100, so subtracting 100 turns the index back
                // into a row offset. The weight w adds the fractional part.
                n -= 100;
                row= n + w;

                // Edge x positions follow the detected lines as slope times row plus the centre
                // position.
                x0 = pxperyL * row + startxL_px;
                x1 = pxperyR * row + startxR_px;
                return;
            }
        }

        /// <summary>
        /// Set while a texture build is queued or running. startLoadTexture ignores requests while
        /// it is set.
        /// </summary>
        bool loading;
        public VideoImagePixelGetter(double diameter_cm, List<string> images)
        {
            init(diameter_cm, images);
        }

        public VideoImagePixelGetter(double diameter_cm, string wrapImagesFolder)
        {
            // Searches the folder and its subfolders for JPEG images.
            var filelist = this.collectImages(wrapImagesFolder);
            init(diameter_cm, filelist);
        }

        private void init(double diameter_cm, List<string> files)
        {
            this.diameter_cm = diameter_cm;
            frames = indexImages(files);
        }

        /// <summary>
        /// Keeps only files whose names parse as a timestamp. t is seconds from a fixed reference
        /// time, and the diameter is converted from cm to m.
        /// </summary>
        private List<ImageFrame> indexImages(List<string> files)
        {
            List<ImageFrame> ret = new List<ImageFrame>(files.Count);
            DateTime start = new DateTime(2010, 1, 1);
            foreach (var fn in files)
            {
                DateTime parsed = Alvetro.Common.Utils.ParsingTool.parseTime(System.IO.Path.GetFileName(fn), "yyyyMMdd-HHmmss.fff");
                if (parsed != DateTime.MinValue)
                {
                    ImageFrame image = new ImageFrame();
                    image.t = (parsed - start).TotalSeconds;
                    image.fn = fn;
                    image.diameter_m = this.diameter_cm * 0.01;

                    // Frames are sorted by time below; findFrame's binary search requires that
                    // order to be ascending in time.
                    ret.Add(image);
                }
            }
            ret.Sort((a, b) => a.t.CompareTo(b.t));
            return ret;
        }

        /// <summary>
        /// Recurses into subdirectories first. A directory that cannot be read ends its own search
        /// but keeps what was already collected.
        /// </summary>
        private List<string> collectImages(string dir)
        {
            List<string> images = new List<string>();

            try
            {
                foreach (var d in System.IO.Directory.GetDirectories(dir))
                {
                    images.AddRange(collectImages(d));
                }

                var files = System.IO.Directory.GetFiles(dir, "*.jpg");
                images.AddRange(files);
            }
            catch (Exception)
            {

            }
            return images;
        }

        /// <summary>
        /// Builds a 128x128 texture once: a base colour with a lighter diagonal line wherever x + y
        /// is a multiple of 8. It uses clamp wrapping and nearest filtering, and later calls return
        /// the cached ID.
        /// </summary>
        public int getEmptyTexture()
        {
            if (emptyID == null)
            {
                int[] emptyPixels;
                int emptyW = 128;
                int emptyH = 128;
                emptyPixels = new int[emptyW * emptyH];
                int i = 0;
                for (int y = 0; y < emptyH; y++)
                {
                    for (int x = 0; x < emptyW; x++)
                    {
                        int c = 0x808080;
                        if ((x + y) % 8 == 0)
                        {
                            c += 0x202020;
                        }
                        emptyPixels[i++] = (int)(c | 0xFF000000);
                    }
                }
                emptyID = CaltaTec.eGl.glGenTextures();
                CaltaTec.eGl.BindTexture2D(emptyID.ID);
                CaltaTec.eGl.Texture2DWrap(CaltaTec.eGl.eTextureWrapMode.Clamp);
                CaltaTec.eGl.Texture2DMinMagFilter(CaltaTec.eGl.eTextureMinFilter.Nearest);
                CaltaTec.eGl.TexImage2DAlpha(emptyW, emptyH, emptyPixels);
            }

            return emptyID.ID;
        }

        /// <summary>
        /// Marks the segment as loading and queues the build as a draw command under one fixed key.
        /// A second request while a build is pending returns without queuing.
        /// </summary>
        public void startLoadTexture(CaltaTec.EPolyline3D.PLDrawNode.TextureSegment.Load load)
        {
            if (loading)
                return;

            loading = true;
            load.segment.loading = load;
            GlobalSingleton.glp.m_DrawCmds?.Add("texturedpipeprepare", new Alvetro.Utils.simpleCommand((object o, Alvetro.Common.MGeometry.progressCallback cb) =>
            {
                this.wgetPixels(load);
            }));
        }

        private void wgetPixels(CaltaTec.EPolyline3D.PLDrawNode.TextureSegment.Load load)
        {
            try
            {
                // done is set only after the pixels are assigned, so readers of done always find
                // the pixel array in place.
                load.pixels = this.buildTexture_Method1(load.segment, load.i);
                load.done = true;
            }
            finally
            {
                // The flag is cleared only once the build ends, also when it fails, so the next
                // load waits for this one.
                loading = false;
            }
            // Views are redrawn so the new texture is shown.
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// The first and last circles' att values bound the segment's time range. The texture is
        /// square with side 2^textureIndex; for example, index 8 gives 256x256. deltam_px is metres
        /// per texture row, so 512 cm over 256 rows gives 0.02 m.
        /// </summary>
        private int[] buildTexture_Method1(CaltaTec.EPolyline3D.PLDrawNode.TextureSegment textureSegment, int textureIndex)
        {
            var attbeg = textureSegment.circles.First().att;
            var attend = textureSegment.circles.Last().att;
            int texW = 1 << textureIndex;
            int texH = texW;
            double deltam_px = textureSegment.segmentLength_cm * 0.01 / texW;
            int[] pixels = new int[texW * texH];

            // Without any frames the texture is random opaque noise.
            if (frames == null || frames.Count == 0)
            {
                var r = new Random();
                for (int i = 0; i < pixels.Length; i++)
                {
                    int argb = r.Next();
                    pixels[i] = (int)(argb | 0xFF000000);
                }
                return pixels;
            }


            int lastframe = -1;
            ImageFrame srcImage = null;
            for (int row = 0; row < texH; row++)
            {
                // Each row's target time is interpolated linearly from attbeg to attend.
                double optimalt = row * (attend - attbeg) / texH + attbeg;

                int frame = this.findFrame(optimalt);
                if (frame != lastframe)
                {
                    // When the nearest frame changes, the previous frame's pixels are released, so
                    // this loop keeps one decoded image at a time.
                    if (srcImage != null)
                        srcImage.clear();

                    srcImage = this.frames[frame];
                    lastframe = frame;
                }

                // Distance in metres between this row and the row where the frame's time falls.
                // Example: a frame a quarter of the way through a 256-row texture sits at row 64,
                // so row 60 gives 4 × 0.02 = 0.08 m. It is passed negated.
                double deltam = ((texH * (frames[frame].t - attbeg) / (attend - attbeg) - row) * deltam_px);
                var srcPixelRow = srcImage.getPixelRow(-deltam, texW);
                // Row 0 is written to the last texture line, so rows fill the texture from the
                // bottom up.
                int trg = (texH - 1 - row) * texW;
                for (int x = 0; x < texW; x++)
                {
                    pixels[trg + x] = (int)(srcPixelRow[x] | 0xFF000000);
                }
            }

            return pixels;
        }

        /// <summary>
        /// Produces the same random opaque noise as the no-frame case. The time arguments are not
        /// read.
        /// </summary>
        private int[] buildTexture_Random(int textureIndex, double attbeg, double attend)
        {
            int texW = 1 << textureIndex;
            var pixels = new int[texW * texW];
            var r = new Random();
            for (int i = 0; i < pixels.Length; i++)
            {
                int argb = r.Next();
                pixels[i] = (int)(argb | 0xFF000000);
            }
            return pixels;
        }

        /// <summary>
        /// Returns the index of the frame nearest in time, or -1 with no frames. Times outside the
        /// range clamp to the first or last frame.
        /// </summary>
        private int findFrame(double optimalt)
        {
            if (this.frames == null || this.frames.Count == 0)
                return -1;

            if (optimalt <= this.frames.First().t)
                return 0;

            if (optimalt >= this.frames.Last().t)
                return this.frames.Count - 1;


            int minindex = 0;
            int maxindex = this.frames.Count - 1;

            // The loop keeps frames[minindex].t < optimalt <= frames[maxindex].t until the two
            // indices are neighbours.
            while ((maxindex - minindex) > 1)
            {
                int center = (minindex + maxindex) >> 1;
                var centerv = this.frames[center].t;
                if (optimalt > centerv)
                    minindex = center;
                else
                    maxindex = center;
            }

            double distmin = optimalt - this.frames[minindex].t;
            double distmax = this.frames[maxindex].t - optimalt;
            // Example: with times 0, 10 and 20 and optimalt 14, the indices end at 1 and 2. The
            // distances are 4 and 6, so 1 is returned. Ties go to maxindex.
            if (distmin < distmax)
                return minindex;

            return maxindex;


        }


        /// <summary>
        /// A fixed upper bound of 1024 reported to callers.
        /// </summary>
        public int maxResolution()
        {
            return 1024;
        }
    }
}
