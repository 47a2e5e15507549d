/*
 * Turns side-scan sonar packets into per-channel waterfall textures, renders stored scans
 * off-screen into PNG screenshots, and sends those screenshots to a DeepLearning model that
 * returns targets, which become georeferenced waterfall events with cropped images. Live data goes
 * through AddPacket into ChannelTextures. The timer drives MachineLearningTick once at least 800
 * unprocessed scans exist, and RunMLOnHistory processes the scans already loaded. The watermark
 * _processedScans is shared by both paths and decides which scans are still unanalysed. OpenGL
 * work is marshalled onto the main thread through MF_Invoke, while inference runs on worker
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.DBIO.Uniform;
using static Alvetro.AlvetroLock;
using Alvetro.Utils;

using NaviModel.DeepLearning;
using NaviModel.DeepLearning.SideScanSonar;
using NaviModel.ProjectTree;
using NaviModel.NaviScan.SideScan;
using Alvetro.Common.DTM;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils;
using NaviModel.NaviScan;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using CaltaTec.Shaders;
using CaltaTec.Textures;
using GL = OpenTK.Graphics.OpenGL.GL;
using ImageProcessing.Utils;
using NaviModel.Profiles;
using VelodyneLidar;
using CaltaTec;
using System.Drawing;
using System.Drawing.Imaging;
using NaviModel.Event;
using static NaviModel.EProfile;

namespace NaviModel.Waterfall
{
    /// <summary>
    /// Project-tree item owning one or more waterfall channels, plus the settings and state for
    /// automatic DeepLearning eventing.
    /// </summary>
    public class Waterfall : ENMSelectable
    {
        /// <summary>
        /// Keyed by the encoded channel number from ChannelCoder.Encode, or 0 for imported files
        /// and the channel used by the ML paths.
        /// </summary>
        private readonly Dictionary<uint, ChannelTextures> _channelTextures = new Dictionary<uint, ChannelTextures>();

        /// <summary>
        /// Per-scan navigation and acoustic values stored with each waterfall scan; AddPacket
        /// builds one per incoming packet.
        /// </summary>
        public class WaterfallHeader
        {
            /// <summary>Floats per scan in the info texture: three scan values and the average speed.</summary>
            public const int InfoSize = 4;
            public EVector3D CRP_m;
            public float Altitude_m;
            public float SampleInterval_sec;
            public float SoundVelocity_m_sec;
            public float Heading_deg;
            public int SampleCount;
            public int RelativeTime_ms;
            public float AvgSpeed_mPerScan;
            public bool IsSlantRangeCorrected;

            /// <summary>
            /// When sound velocity is zero, the constructor substitutes 1500 m/s and divides the
            /// interval by 1500, so Sample2Meter returns half the supplied interval value (0.02
            /// gives 0.02/1500*1500*0.5 = 0.01 m); the header is then flagged as slant-range
            /// corrected.
            /// </summary>
            public WaterfallHeader(EVector3D crp_m, float altitude_m, float sampleInterval_sec, float soundVelocity_m_sec, float heading_deg, int sampleCount, int relativeTime_ms)
            {
                this.CRP_m = crp_m;
                this.Altitude_m = altitude_m;
                this.SampleInterval_sec = sampleInterval_sec;
                this.SoundVelocity_m_sec = soundVelocity_m_sec;
                this.Heading_deg = heading_deg;
                this.SampleCount = sampleCount;
                this.RelativeTime_ms = relativeTime_ms;
                if (SoundVelocity_m_sec == 0)
                {
                    SoundVelocity_m_sec = 1500;
                    SampleInterval_sec /= 1500f;
                    IsSlantRangeCorrected = true;
                }
            }

            /// <summary>
            /// Metres per sample for a two-way travel time, e.g. 1e-5 s * 1500 m/s * 0.5 = 0.0075
            /// m.
            /// </summary>
            public float Sample2Meter() { return SampleInterval_sec * SoundVelocity_m_sec * 0.5f; }
        }

        /// <summary>
        /// Packs an instrument sequence number and channel number into one dictionary key and
        /// converts it to and from the "XX-YY" text form.
        /// </summary>
        public class ChannelCoder
        {
            /// <summary>
            /// Sequence goes in the high 16 bits and channel in the low bits, e.g. Encode(3, 2) =
            /// 3*65536 + 2 = 196610.
            /// </summary>
            public static uint Encode(uint instrumentSequenceNumber, uint instrumentChannelNumber)
            {
                return instrumentSequenceNumber << 16 | instrumentChannelNumber;
            }

            public static void Decode(uint encodedChannelNumber, out uint instrumentSequenceNumber, out uint instrumentChannelNumber)
            {
                instrumentSequenceNumber = encodedChannelNumber >> 16;
                // Only the low 8 bits are read back as the channel; Decode(196610) yields sequence
                // 3 and channel 2.
                instrumentChannelNumber = encodedChannelNumber & 255u;
            }

            /// <summary>
            /// Both parts are zero-padded to two digits, so 196610 becomes "03-02".
            /// </summary>
            public static string DecodeAsString(uint encodedSequenceAndChannel)
            {
                uint sequenceNumber;
                uint channelNumber;
                Decode(encodedSequenceAndChannel, out sequenceNumber, out channelNumber);
                return sequenceNumber.ToString("00", CultureInfo.InvariantCulture) + "-" + channelNumber.ToString("00", CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Input must contain a '-'; any parts after the second are ignored, and both halves
            /// must parse as unsigned integers or an ArgumentException is thrown.
            /// </summary>
            public static uint EncodeFromString(string sequenceAndChannelAsString)
            {
                string[] parts = sequenceAndChannelAsString.Split('-');
                uint sequenceNumber;
                uint channelNumber;
                if (uint.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out sequenceNumber)
                    && uint.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out channelNumber))
                {
                    return Encode(sequenceNumber, channelNumber);
                }
                throw new ArgumentException("Invalid string format (XX-YY) specified.", "sequenceAndChannelAsString");
            }
        }

        /// <summary>
        /// One of "Low", "Medium" or "High"; MachineLearningWork maps it to the detection threshold
        /// on every inference.
        /// </summary>
        private string _detectionSensitivity = "Medium";
        /// <summary>
        /// Overwritten from _detectionSensitivity before each target query, so the serialized value
        /// is replaced at the next inference.
        /// </summary>
        private double _mlDetectionThreshold = 5;
        /// <summary>
        /// Minimum distance in metres between an automatic event and every existing waterfall event
        /// of the same event type.
        /// </summary>
        private double _mlDistance = 5;

        private string _eventsSetup = "Default";
        /// <summary>
        /// Holds the event types that automatic detections use; edited through the setup dialog.
        /// </summary>
        private CreateSideScanSonarSettings _eventingSettings = new CreateSideScanSonarSettings(false);

        /// <summary>
        /// Created lazily by CreateScreenshot as a hidden window that supplies the OpenGL context,
        /// and used as the lock that serializes screenshot rendering.
        /// </summary>
        private GameWindow _screenshotRenderer;
        private WaterfallViewNode _screenshotViewNode;
        /// <summary>
        /// Recomputed on every timer tick from the enable flag and model availability.
        /// </summary>
        public bool _useMachineLearning;
        private SSSActivationMapViewNode _sssActivationMapViewNode;

        private const string _signature = "sss_targets";
        private const string _signatureJson = "sss_targets:json";
        private const string _signatureActivationMap = "sss_targets:activationmap";
        /// <summary>
        /// The settings-grid checkbox for automatic eventing is bound by this name and is saved as
        /// "automaticEventing".
        /// </summary>
        public bool _enableAutomaticEventing;

        /// <summary>
        /// Scan count up to which channel 0 has already been sent to inference;
        /// MachineLearningTick, MLHistoryThread and OnAutomaticEventingChanged all move it.
        /// </summary>
        private long _processedScans;

        public long ProcessedScans
        {
            get
            {
                return _processedScans;
            }
            set
            {
                _processedScans = value;
            }
        }

        /// <summary>
        /// Minimum count of new scans before a live inference runs, the chunk height for history
        /// processing, and the scan height of event screenshots.
        /// </summary>
        private const int MIN_HEIGHT = 800;
        /// <summary>
        /// Pixel width of every inference screenshot; MachineLearningWork divides by it to turn
        /// target columns and rows back into samples and scans.
        /// </summary>
        private const int SCREENSHOT_WIDTH = 4096;

        #region Register Type

        public static string s_GetTypeName() {
            return "Waterfall";
        }

        public override string GetTypeName() {
            return s_GetTypeName();
        }

        /// <summary>
        /// Offers a "Waterfall" load action for each dropped file whose extension matches the
        /// waterfall file extension.
        /// </summary>
        public static void _GetDropActions(DropInfo di, DropActions da) {
            foreach (EFileInfo fileInfo in di.Files)
            {
                if (fileInfo.FileExtension == WaterfallManager.fileExtension)
                {
                    da.Add(fileInfo, "Waterfall", LoadAction);
                }
            }
        }

        /// <summary>
        /// Each file becomes its own Waterfall with a single non-live channel 0 of height 3000,
        /// loaded from the file and then added under the project.
        /// </summary>
        private static void LoadAction(IEnumerable<EFileInfo> files)
        {
            foreach(EFileInfo file in files)
            {
                Waterfall importWaterfall = new Waterfall();
                
                ChannelTextures importChannel = importWaterfall.CreateChannel(channel: 0, height: ChannelHeight, live: false);
                importChannel.FilePath = file.fn;
                importChannel.LoadFromFile();

                GlobalSingleton.DataModel.getSelectable<EProject>().AddChild(importWaterfall);
            }
        }

        #endregion

        /// <summary>
        /// Uses the only waterfall directly. When several exist, the user picks one; online
        /// waterfalls are listed by their parent's name, and a cancelled selection opens nothing.
        /// </summary>
        public static void OnNewWaterfallView() {
            List<Waterfall> waterfalls = GlobalSingleton.DataModel.getSelectables<Waterfall>();
            if (waterfalls.Count == 0) {
                EMessageBox.Show("No waterfalls found.\nEither connect to NaviScan or import waterfall from NaviEdit", "Waterfall not found");
                return;
            }

            Waterfall waterfall = waterfalls.First();
            if (waterfalls.Count > 1)
            {
                int selectedIndex = EUtil.listSelectSingle(waterfalls.Select(x => x.EModel.Name == "Online Waterfall" ? x.m_Parent.EModel.Name : x.EModel.Name).ToList(), "Choose waterfall to show");
                if (selectedIndex < 0) return;
                waterfall = waterfalls[selectedIndex];
            }
            waterfall.OnOpenWaterfall();
        }

        /// <summary>
        /// Set by AddPacket after the first side-scan packet and never cleared here.
        /// </summary>
        public bool HasData { get; private set; }
        
        public ChannelTextures GetChannel(uint channel)
        {
            ChannelTextures result;
            if (!_channelTextures.TryGetValue(channel, out result))
                return null;
            return result;
        }

        public List<uint> GetChannelNumbers()
        {
            return _channelTextures.Keys.ToList();
        }

        /// <summary>
        /// An existing channel is returned unchanged, so height and live are used only when the
        /// channel is new.
        /// </summary>
        private ChannelTextures CreateChannel(uint channel, int height, bool live) {
            if (_channelTextures.ContainsKey(channel))
                return _channelTextures[channel];

            ChannelTextures channelTextures = new ChannelTextures(height, live, channel, EModel.Name);
            _channelTextures.Add(channel, channelTextures);
            return channelTextures;
        }


        private const int ChannelHeight = 3000;

        /// <summary>
        /// Forwards removal to each channel so that each one can react to the removal.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode) {
            base.OnRemoved(mode);
            foreach(ChannelTextures it in _channelTextures.Values)
            {
                it.OnRemoved(mode);
            }
        }

        /// <summary>
        /// Missing channels get the default height of 3000.
        /// </summary>
        public ChannelTextures GetChannelOrCreate(uint channel, bool live) {
            return GetChannel(channel) ?? CreateChannel(channel, ChannelHeight, live);
        }

        /// <summary>
        /// The second arguments of addBool, addDoubleWithXYUnit and addList equal the names of this
        /// class's fields.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc) {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Automatic Eventing");
            dgc.addTextButton("Event Collection Setup", GetSetup, onSetupSSSEvents, "Setup event collection and event types.");
            dgc.addTextButton("Deep Learning Server", GetAutomaticEventingStr, onAutomaticEventing, "Shows status of available DeepLearning servers with side scan sonar support.");
            dynamicEntry automaticEventingCheckbox = dgc.addBool("Automatic Eventing Enabled", "_enableAutomaticEventing", "Enable automatic eventing. Requires connection to a DeepLearning server which supports side scan sonar.");
            automaticEventingCheckbox.onChanged += OnAutomaticEventingChanged;
            dgc.addDoubleWithXYUnit("Minimum Distance", "_mlDistance", 1d, "Specifies the minimum distance between detected objects.");
            dgc.addList("Deep Learning Target Confidence", "_detectionSensitivity", new List<string>() { "Low", "Medium", "High" }, "Hyperparameter, which defines target confidence level of the deep learning model." +
                " Low indicates more potential targets are found, whereas high requires a sufficient confidence level before the model specifies an object as being a target.");
        }

        /// <summary>
        /// Moves the watermark to the current scan count on every toggle, so live eventing only
        /// looks at scans arriving afterwards; history processing runs only if the user confirms
        /// while eventing is enabled.
        /// </summary>
        private void OnAutomaticEventingChanged()
        {
            _processedScans = GetChannel(0)?.ScanCount ?? 0;
            if (_enableAutomaticEventing && EMessageBox.Show("Run automatic eventing on already loaded data?", "Automatic Eventing", MessageBoxButtons.YesNo) == DialogResult.Yes)
                RunMLOnHistory();
        }

        /// <summary>
        /// Channel entries are written as "key|relative path|texture height". Nothing is written
        /// when the parent is a SideScanInstrument, so those channels are not reloaded from the
        /// project.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeBool(ref _enableAutomaticEventing, "automaticEventing");
            // The third argument is the value used when the entry is absent.
            ser.SerializeDouble(ref _mlDistance, "MLminDistance", 5);
            ser.SerializeDouble(ref _mlDetectionThreshold, "MLtagetThresshold", 5);

            List<string> channelFilePaths = new List<string>();
            if (ser.IsSaving() && !(this.m_Parent is SideScanInstrument))
            {
                foreach (KeyValuePair<uint, ChannelTextures> channel in _channelTextures)
                {
                    // SaveLookup runs before the path is recorded, so the saved file matches the
                    // project entry.
                    channel.Value.SaveLookup();
                    string fp = GlobalSingleton.DataModel.getRelativePath(channel.Value.FilePath);
                    channelFilePaths.Add(string.Format("{0}|{1}|{2}", channel.Key, fp, ((Texture2D)channel.Value.ScanTex).Height));
                }
            }
            ser.SerializeStringList(ref channelFilePaths, "channels");

            // A missing file skips only that channel, while a parse or load exception stops the
            // remaining channels and registers one problem.
            if (ser.IsLoading())
            {
                try
                {
                    foreach (string channelStr in channelFilePaths)
                    {
                        string[] sArr = channelStr.Split('|');
                        // The key is parsed as int and cast back to uint, so it has to be written
                        // in decimal as shown above.
                        int channelNum = int.Parse(sArr[0]);
                        int height = int.Parse(sArr[2]);
                        ChannelTextures newChannelTextures = CreateChannel(channel: (uint)channelNum, height: height, live: false);
                        newChannelTextures.FilePath = GlobalSingleton.DataModel.getAbsolutePath(sArr[1]);
                        if (!File.Exists(newChannelTextures.FilePath))
                        {
                            ser.RegisterProblem("Could not find waterfall file: " + newChannelTextures.FilePath);
                            continue;
                        }
                        newChannelTextures.LoadFromFile();
                    }
                }
                catch (Exception ex)
                {
                    ser.RegisterProblem("Error loading waterfall: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Renders the scans of one channel that end at newestScan into a width x height off-screen
        /// buffer and writes the result as PNG to the stream, leaving the stream position at its
        /// end. It also returns the headers of the rendered scans. It needs the OpenGL context, so
        /// callers on other threads go through MF_Invoke.
        /// </summary>
        public void CreateScreenshot(
            uint channel,
            int width,
            int height,
            long newestScan,
            Stream streamToWriteTo,
            out WaterfallHeader[] headers,
            float? avgSpeed_mPerScan = null)
        {
            // The first call creates the hidden 10x10 window with an OpenGL 3.0 context, a view
            // node set up for screenshots, and an FBO of the requested size; if init fails, no
            // colour attachment is created.
            if (_screenshotRenderer is null)
            {
                ColorFormat accumulationBufferColorBits = new ColorFormat(8, 8, 8, 8);
                int depthBufferBits = 24;
                int stencilBufferBits = 8;
                int aaSamples = 4;
                ColorFormat colorFormat = new ColorFormat(8, 8, 8, 8);
                int stereoBuffers = 2;
                GraphicsMode graphicsMode = new GraphicsMode(colorFormat, depthBufferBits, stencilBufferBits, aaSamples, accumulationBufferColorBits, stereoBuffers);

                _screenshotRenderer = new GameWindow(10, 10, graphicsMode, "", GameWindowFlags.Default, DisplayDevice.Default, 3, 0, GraphicsContextFlags.Default);
                _screenshotRenderer.Visible = false;
                _screenshotViewNode = new WaterfallViewNode();
                _screenshotViewNode.SetHost(this);
                _screenshotViewNode.SetupForScreenshots();
                _screenshotFbo = new Fbo();
                if (_screenshotFbo.init(width, height))
                {
                    _screenshotFbo.initColor(PixelInternalFormat.Rgba, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, TextureMagFilter.Nearest);
                }
            }

            // Locking on the renderer keeps a resize, render and read-back from interleaving with
            // another screenshot.
            lock (_screenshotRenderer)
            {
                _screenshotRenderer.Width = width;
                _screenshotRenderer.Height = height;
                _screenshotRenderer.MakeCurrent();

                // Runs again on every call, as well as at creation.
                _screenshotViewNode.SetupForScreenshots();

                // The FBO is rebuilt only when the requested size differs from its current size,
                // so repeated calls of the same size reuse it.
                if (_screenshotFbo.Width != width || _screenshotFbo.Height != height)
                {
                    if (_screenshotFbo.init(width, height))
                    {
                        _screenshotFbo.initColor(PixelInternalFormat.Rgba, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, TextureMagFilter.Nearest);
                    }
                }

                _screenshotFbo.Start();

                // Tells the view node which scan is newest; the rendered rows and the returned
                // headers are taken from the history ending there.
                _screenshotViewNode.SetHistory(newestScan);

                GL.ClearColor(0, 0, 0, 1);
                GL.Enable(EnableCap.Blend);
                GL.Viewport(0, 0, width, height);
                GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                GL.CullFace(CullFaceMode.FrontAndBack);
                GL.DepthFunc(DepthFunction.Lequal);
                GL.Enable(EnableCap.DepthTest);
                GL.LoadIdentity();

                float left = -1;
                float right = 1;
                float bottom = -1;
                float top = 1;
                // A -1..1 orthographic projection with depth 0..1, into which the view node draws
                // in normalized coordinates.
                GL.Ortho(left, right, bottom, top, 0.0, 1.0);
                GL.Clear(ClearBufferMask.ColorBufferBit);

                // A non-null avgSpeed_mPerScan is passed through so that the scan spacing can
                // follow a chosen speed, as event screenshots do.
                _screenshotViewNode?.RenderScene(width, height, avgSpeed_mPerScan);

                _screenshotFbo.Stop();

                // Read after rendering, so the headers match the history set by SetHistory.
                headers = _screenshotViewNode.GetHistoryHeaders();

                int renderedImageTexture = _screenshotFbo.GetColorTexture();

                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, renderedImageTexture);

                using (System.Drawing.Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                {
                    // The 24-bit bitmap is locked in 32-bit ARGB layout; GDI+ converts the buffer
                    // back when it is unlocked, and BGRA bytes match that layout in memory.
                    BitmapData bmp_data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    GL.GetTexImage(TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, bmp_data.Scan0);
                    bmp.UnlockBits(bmp_data);
                    // Rotating 180 degrees and flipping X amounts to a vertical flip, which turns
                    // OpenGL's bottom-up rows into top-down image rows.
                    bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
                    bmp.Save(streamToWriteTo, ImageFormat.Png);
                }

                GL.Finish();
            }
        }

        
        private Fbo _screenshotFbo;

        /// <summary>
        /// Checks model availability on each tick, so connecting to or losing a server takes effect
        /// without toggling the checkbox.
        /// </summary>
        public override bool OnTimer(int ticks) {
            bool modelsAvailable = DeepLearningModel.GetModelsWithSignature(_signature).Count > 0;
            _useMachineLearning = _enableAutomaticEventing & modelsAvailable;
            UpdateActivationMapLabel(modelsAvailable);
            if (_useMachineLearning)
                MachineLearningTick();
            return base.OnTimer(ticks);
        }

        private void UpdateActivationMapLabel(bool modelsAvailable)
        {
            if (_sssActivationMapViewNode != null)
            {
                if (_enableAutomaticEventing && !modelsAvailable)
                {
                    _sssActivationMapViewNode.UpdateStatusLabel("No connection to DeepLearning server.");
                }
                else if (!_enableAutomaticEventing)
                {
                    _sssActivationMapViewNode.UpdateStatusLabel("Automatic eventing with DeepLearning disabled.");
                }
                else
                {
                    _sssActivationMapViewNode.UpdateStatusLabel("Connected to DeepLearning server. Incoming images...");
                }
            }
        }
        /// <summary>
        /// History inference covers only channel 0 and blocks the UI with a progress form while it
        /// cuts the channel into MIN_HEIGHT chunks.
        /// </summary>
        private void RunMLOnHistory()
        {
            uint channelNumber = 0;
            if (GetChannel(channelNumber) == null)
                return;

            ProgressForm.StartBlocking("Machine Learning", "Finding events in SideScan history", x => MLHistoryThread(x, this, channelNumber, MIN_HEIGHT), true, null, GlobalSingleton.MF);
        }

        /// <summary>
        /// One screenshot chunk waiting for inference, with the newest scan it ends at, its
        /// rendered headers and its pixel height.
        /// </summary>
        private class MLHistoryJob
        {
            public MemoryStream ScreenShot;
            public long TopScan;
            public WaterfallHeader[] Headers;
            public int Height;

            public MLHistoryJob(MemoryStream inferenceStream, long topScan, WaterfallHeader[] headers, int height)
            {
                ScreenShot = inferenceStream;
                TopScan = topScan;
                Headers = headers;
                Height = height;
            }
        }

        /// <summary>
        /// Runs in two passes: first every chunk is rendered on the main thread and kept in memory,
        /// then each chunk is inferred in turn on this thread.
        /// </summary>
        private static void MLHistoryThread(ProgressForm.ThreadInfo ti, Waterfall waterfall, uint channelNumber, int height)
        {
            long totalScans = waterfall.GetChannel(channelNumber).ScanCount;

            DeepLearningModel model = null;
            GlobalSingleton.MF_Invoke(() => { model = DeepLearningModel.GetModelsWithSignature(_signature).FirstOrDefault(); });
            Thread.Sleep(100);

            var jobs = new List<MLHistoryJob>();
            long scans = 0;
            while (scans < totalScans)
            {
                // The last chunk takes whatever is left; 2000 scans give chunks of 800, 800 and
                // 400 ending at scans 800, 1600 and 2000.
                int tempHeight = (scans + height) > totalScans ? (int)(totalScans - scans) : height;
                scans += tempHeight;
                MemoryStream inferenceStream = new MemoryStream();
                long topScan = scans;
                Waterfall.WaterfallHeader[] headers = null;
                // Screenshot rendering needs the main thread's OpenGL context, so it is invoked
                // there and this thread waits for it.
                GlobalSingleton.MF_Invoke(() => waterfall.CreateScreenshot(channelNumber, SCREENSHOT_WIDTH, tempHeight, topScan, inferenceStream, out headers, null));
                if (inferenceStream.Length > 0)
                {
                    jobs.Add(new MLHistoryJob(inferenceStream, topScan, headers, tempHeight));
                }
                // Advancing the watermark here stops the timer from reprocessing history scans
                // once eventing is live.
                waterfall.ProcessedScans = scans;
                ti.onProgress((float)(scans / (float)totalScans), "Gathering data");
                Thread.Sleep(2);
            }

            foreach (MLHistoryJob job in jobs)
            {
                // The screenshot stream was left at its end after PNG writing, so it is rewound
                // before inference reads it.
                job.ScreenShot.Position = 0;
                waterfall.MachineLearningWork(channelNumber, job.ScreenShot, job.TopScan, job.Headers, SCREENSHOT_WIDTH, job.Height);
            }
        }

        /// <summary>
        /// Sends one screenshot to the model, turns each returned target above the threshold into
        /// an event, and in parallel requests an activation map when that view is open. It blocks
        /// on the JSON request, so it is called from worker threads.
        /// </summary>
        private void MachineLearningWork(uint channelNumber, Stream screenshot, long newestScan, WaterfallHeader[] headerArray, int width, int height)
        {
            Stream screenshot_stream = screenshot;
            MemoryStream activationMapStream = new System.IO.MemoryStream();
            MemoryStream jsonStream = new System.IO.MemoryStream();

            // Two copies are taken first: one for the asynchronous activation-map request, and one
            // holding the same PNG that CreateEventWithScreenshot crops instead of rendering
            // again.
            screenshot_stream.CopyTo(activationMapStream);
            screenshot_stream.Position = 0;
            screenshot_stream.CopyTo(jsonStream);
            screenshot_stream.Position = 0;

            DeepLearningModel model = null;
            GlobalSingleton.MF_Invoke(() => { model = DeepLearningModel.GetModelsWithSignature(_signature).FirstOrDefault(); });
            if (model != null && screenshot_stream.Length > 1)
            {
                screenshot_stream.Position = 0;

                Task<string> request_task = model.InferSSSTargetsJson(screenshot_stream, _signatureJson);
                // Blocks this worker until the server answers.
                request_task.Wait();

                DeepLearningSSSData output = new DeepLearningSSSData(request_task.Result);

                // High sensitivity uses the strictest threshold of 8 and low the loosest of 2; any
                // other text falls back to 5.
                switch (_detectionSensitivity.ToLower())
                {
                    case "high":
                        _mlDetectionThreshold = 8;
                        break;
                    case "medium":
                        _mlDetectionThreshold = 5;
                        break;
                    case "low":
                        _mlDetectionThreshold = 2;
                        break;
                    default:
                        _mlDetectionThreshold = 5;
                        break;
                }

                List<DeepLearningSSSObject> targets = output?.GetTargets((float)_mlDetectionThreshold);

                if (targets != null)
                {
                    foreach (var target in targets)
                    {
                        // The event type is resolved on the main thread for each target.
                        EventType et = _eventingSettings.etMine;
                        GlobalSingleton.MF_Invoke(() => { et = CreateSideScanSonarSettings.getEventType(et, "MILEC", "Side Scan Sonar (DeepLearning)"); });

                        var header = headerArray.Last();

                        //calculate y coordinate location
                        float actualDistRange = (float)header.SampleCount / width * header.Sample2Meter() / header.AvgSpeed_mPerScan;
                        // actualDistRange is scans per screenshot row: with 4096 samples, a width
                        // of 4096, 0.05 m per sample and 0.1 m per scan it is 0.5, so a target at
                        // row 200 lies 100 scans before newestScan, clamped at 0.
                        int actualScanOffset = (int)(target.Row * actualDistRange);
                        long eventScan = newestScan - actualScanOffset > -1 ? newestScan - actualScanOffset : 0;

                        // Column and row are normalized to 0..1 of the screenshot, which is the
                        // form CreateEventWithScreenshot expects.
                        float textXCoord = target.Column / (float)width;
                        float textYCoord = target.Row / (float)height;

                        // The headers end just before newestScan, so the event header sits
                        // actualScanOffset entries from their end; targets outside the headers are
                        // dropped silently.
                        long headerIndex = headerArray.Length - actualScanOffset;
                        // With 800 headers and an offset of 100, index 700 is used; scan 0 never
                        // produces an event.
                        if (headerIndex >= 0 && headerIndex < headerArray.Length && eventScan > 0)
                            CreateEventWithScreenshot(channelNumber, eventScan, textXCoord, true, headerArray[headerIndex], et, EventSources.Automatic, textYCoord, jsonStream);
                    }
                }
            }

            // The activation map is fire-and-forget; its result is shown on the main thread when
            // it arrives, and requests are only made while the activation-map view exists.
            if (_sssActivationMapViewNode != null && model != null)
            {
                Task.Run(async () =>
                {
                    if (activationMapStream.Length > 1)
                    {
                        activationMapStream.Position = 0;
                        var activationMap = await model.InferSSSTargetsActivationMap(activationMapStream, _signatureActivationMap);
                        GlobalSingleton.MF_Invoke(() => { _sssActivationMapViewNode.ShowImageFromStream(activationMap); });
                    }
                });
            }
        }

        public enum EventSources
        {
            User,
            Automatic
        }

        /// <summary>
        /// Live inference for channel 0: once at least MIN_HEIGHT scans are new, all of them are
        /// rendered in one screenshot and inferred on a worker task.
        /// </summary>
        private void MachineLearningTick()
        {
            uint channelNumber = 0;
            var waterfallChannel = GetChannel(channelNumber);
            if (waterfallChannel == null) return;

            // Headers are captured before rendering and passed on as the header list that
            // MachineLearningWork offsets back from.
            var headerArray = waterfallChannel.HeaderQueue.ToArray();

            long nrOfNewScans = waterfallChannel.ScanCount - _processedScans;
            long currentScanCount = waterfallChannel.ScanCount;

            // With a ScanCount of 2500 and a watermark of 1600, 900 scans are new, so a 900-row
            // screenshot ending at scan 2500 is produced.
            if (_useMachineLearning && nrOfNewScans >= MIN_HEIGHT)
            {
                int height = (int)nrOfNewScans;
                // The watermark moves before rendering and inference, so the next tick does not
                // pick up the same scans.
                _processedScans = currentScanCount;

                MemoryStream inferenceStream = new System.IO.MemoryStream();
                // The stream is rewound inside the invoked action, so it is ready for reading when
                // the task starts.
                GlobalSingleton.MF_Invoke(() => { CreateScreenshot(channelNumber, SCREENSHOT_WIDTH, height, currentScanCount, inferenceStream, out WaterfallHeader[] _, null); inferenceStream.Position = 0; });

                Task.Run(() => { MachineLearningWork(channelNumber, inferenceStream, currentScanCount, headerArray, SCREENSHOT_WIDTH, height); });
            }
        }


        #region UI

        private string GetSetup()
        {
            return _eventsSetup;
        }

        /// <summary>
        /// The label changes to "Custom" only after the dialog is accepted with at least one event
        /// type set.
        /// </summary>
        private void onSetupSSSEvents()
        {
            AutoForm form = new AutoForm(_eventingSettings, "Create Side Scan Sonar Events Settings", 300, true, null, null, 2 * 300);
            if (!form.ShowDialog(GlobalSingleton.MF))
                return;
            if (_eventingSettings.etMine != null || _eventingSettings.etUnknown != null || _eventingSettings.etNatural != null)
                _eventsSetup = "Custom";
        }
        private string GetAutomaticEventingStr()
        {
            
            string str;
            if (DeepLearningModel.GetModelsWithSignature(_signature).Count > 0)
                str = "Connected";
            else
                str = "Unconnected";
            return str;
        }

        /// <summary>
        /// Starts a server connection job only when no model with the side-scan signature is
        /// available.
        /// </summary>
        private void onAutomaticEventing()
        {
            if (DeepLearningModel.GetModelsWithSignature(_signature).Count < 1)
                DeepLearningConnection.NewDeepLearningConnectionJob(false).ConnectComplete += onConnectionComplete;
        }

        /// <summary>
        /// Runs on the main thread. After a successful connection that still lacks the signature it
        /// shows an error; otherwise it calls onAutomaticEventing again, which finds the model and
        /// starts no new job.
        /// </summary>
        private void onConnectionComplete(object sender, DeepLearningConnectionReadyEventArgs e)
        {
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                if (e.IsReady)
                {
                    if (DeepLearningModel.GetModelsWithSignature(_signature).Count < 1)
                    {
                        EMessageBox.ShowError("The chosen Deep Learning server does not support automatic eventing for side scan sonar data.", "Server Error");
                    }
                    else
                    {
                        onAutomaticEventing();
                    }
                }
            });
        }
        #endregion

        public override void GetContextMenuItems(ToolStripItemCollection items) {
            base.GetContextMenuItems(items);
            items.Add("Open Waterfall");
            items.Add("Open Profile");
            items.Add("Open DeepLearning Activation Map");
        }

        /// <summary>
        /// The base class consumes its own entries and returns the index relative to this class's
        /// items, so the checks must keep the order of GetContextMenuItems; after a match the
        /// post-decrements leave the returned value negative.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex) {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0) {
                OnOpenWaterfall();
            }
            if(nIndex-- == 0)
            {
                OnOpenProfile();
            }
            if(nIndex-- == 0)
            {
                OnOpenActivationMap();
            }
            return nIndex;
        }

        public void OnOpenWaterfall() {
            WaterfallViewNode waterfallViewNode = new WaterfallViewNode();
            waterfallViewNode.SetHost(this);
            GlobalSingleton.DataModel.GetViews().AddChild(waterfallViewNode);
        }

        public void OnOpenProfile()
        {
            SingleSelectableProfile ssProfile = new SingleSelectableProfile();
            ssProfile.Reference.Target = this;
            GlobalSingleton.DataModel.GetViews().AddChild(ssProfile);
        }

        /// <summary>
        /// Sorts channel 0's last scan into ten bins scaled by its maximum and prints statistics to
        /// the console; the histogram form is filled only when more than half of the samples land
        /// in bin 0.
        /// </summary>
        public void OnOpenHistogram()
        {
            Histogram hist = new Histogram();
            float[] lastScanData = GetChannel(0).LastScan;
            float max = lastScanData.Max();
            int[] temphist = new int[10];
            foreach (float f in lastScanData)
            {
                float f2 = (f / max) * 10;
                // A sample equal to the maximum gives 10 and is put in the top bin 9.
                if ((int)f2 == 10) f2 = 9;
                temphist[(int)f2]++;
            }

            int nrZero = 0;
            foreach (int i in temphist)
            {
                if (i == 0) nrZero++;
            }
            System.Console.WriteLine((nrZero / 10f) + " Percent");
            // For 2000 samples, more than 1000 must fall below a tenth of the maximum.
            if (((float)temphist[0]) / (float)lastScanData.Length > 0.5)
            {
                hist.addRange(lastScanData.Select(x => (int)((x / max) * 10)).ToList());
            }

            double avg = hist.getAverage();
            System.Console.WriteLine("Histogram");
            System.Console.WriteLine(avg);
            System.Console.WriteLine(hist.getCount(10));

            HistogramForm histForm = new HistogramForm(hist, "Values", 1, false);
            histForm.Show(GlobalSingleton.MF);
        }

        public void OnOpenActivationMap()
        {
            // Replaces any earlier activation-map view reference, so later maps go to the newest
            // view; a missing model only produces an asynchronous warning.
            _sssActivationMapViewNode = new SSSActivationMapViewNode();
            GlobalSingleton.DataModel.GetViews().AddChild(_sssActivationMapViewNode);

            if (DeepLearningModel.GetModelsWithSignature(_signature).Count < 1)
            {
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    EMessageBox.ShowWarning("No available DeepLearning models with correct signature available.", "Missing Connection");
                });
            }
        }

        /// <summary>
        /// Plots channel 0's last scan and its auto-gain curve across the track, with nadir lines
        /// at plus and minus altitude. Any exception, including a missing channel, is reported as
        /// an alert, and the base profile is always drawn.
        /// </summary>
        public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
        {
            try
            {
                SingleSelectableProfile ssProfile = profile.parent as SingleSelectableProfile;
                if (ssProfile != null)
                {
                    GraphicsWrapper.GraphicsBrush brush = g.CreateBrush(ssProfile.ProfileColor);
                    GraphicsWrapper.GraphicsPen nadirPen = g.CreatePen(System.Drawing.Color.Blue);
                    profileSegment profileSeg = profile.segments.FirstOrDefault();

                    ChannelTextures channel = GetChannel(0);
                    float[] lastScanData = channel.LastScan;
                    if (lastScanData == null) return;
                    WaterfallHeader header = channel.LastHeader;

                    //World width of the channel
                    double metersPerSample = header.SampleInterval_sec * header.SoundVelocity_m_sec * 0.5;
                    int channelCenter = lastScanData.Length / 2;
                    // For 2000 samples at 0.05 m each, the centre is sample 1000 and the half
                    // width 50 m, so the profile spans -50 to 50.
                    double channelHalfWidth = channelCenter * metersPerSample;

                    ssProfile.startX = (int)(-channelHalfWidth);
                    ssProfile.endX = (int)channelHalfWidth;

                    float maxCap = 1;
                    float[] autoGainData = channel.AutoGain;
                    // maxCap is 1, so the intensity and gain divisions leave the values unchanged.
                    float maxAutoGainScale = autoGainData.Max() / maxCap;

                    profile.globalToLocalCoordinate(header.Altitude_m, 0, 0, profileSeg, out double leftNadirPosX, out double leftNadirPosY);

                    profile.globalToLocalCoordinate(-header.Altitude_m, 0, maxAutoGainScale, profileSeg,
                                                    out double rightNadirPosX, out double rightNadirPosY);

                    g.DrawLine(nadirPen, leftNadirPosX, leftNadirPosY, leftNadirPosX, rightNadirPosY);
                    g.DrawLine(nadirPen, rightNadirPosX, leftNadirPosY, rightNadirPosX, rightNadirPosY);

                    GraphicsWrapper.GraphicsBrush redBrush = g.CreateBrush(System.Drawing.Color.Red);
                    // The auto-gain table can be shorter than the scan; with 2000 samples and 500
                    // gain values, sample i uses gain entry i/4.
                    float scaleFactor = lastScanData.Length / (float)autoGainData.Length;
                    //Data is written from right to left
                    for (int i = 0; i < lastScanData.Length; i++)
                    {
                        float intensity = lastScanData[i] / maxCap;
                        double location = (i * metersPerSample) - (channelCenter * metersPerSample);
                        int lookupNr = (int)(i / scaleFactor);
                        float autoGain = autoGainData[lookupNr];
                        autoGain /= maxCap;

                        profile.globalToLocalCoordinate(location, 0, intensity, profileSeg, out double posX, out double posY);
                        g.FillRectangle(brush, posX - 1.5, posY - 1.5, 2, 2);

                        profile.globalToLocalCoordinate(location, 0, autoGain, profileSeg, out posX, out posY);
                        g.FillRectangle(redBrush, posX - 1.5, posY - 1.5, 2, 2);

                    }
                }
            }
            catch (Exception ex)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("84563412 Waterfall drawprofile", ex.Message);
            }
            base.drawProfile(g, profile);
        }

        /// <summary>
        /// Builds a georeferenced event for a point given in normalized screenshot coordinates,
        /// crops a target image from the supplied PNG or from a freshly rendered 800-scan
        /// screenshot, and adds the event on the main thread. It returns null when the position
        /// cannot be computed, when an automatic event is too close to an existing one, or when no
        /// crop is produced.
        /// </summary>
        public WaterfallEvent CreateEventWithScreenshot(uint channelNo, long eventScanNo, float eventXCoord, bool slantRangeCorrected, WaterfallHeader eventHeader, EventType et, EventSources source, float eventYCoord = 0, MemoryStream ms = null)
        {
            EVector3D pos_m;
            EventType et_02 = et;

            WaterfallEvent waterfallEvent = null;

            ChannelTextures clickedChannel = GetChannel(channelNo);

            //get velocity at event
            float vel_ms = eventHeader.AvgSpeed_mPerScan;

            //get metersPerSample at event
            float metersPerSample = eventHeader.SampleInterval_sec * eventHeader.SoundVelocity_m_sec * 0.5f;
            // Heading and altitude are copied from the event header into the new event.
            float headingAtEvent_deg = eventHeader.Heading_deg;
            float altitudeAtEvent_m = eventHeader.Altitude_m;

            // The height of the screenshot rendered when no image is supplied, in scans.
            int scanHeight = MIN_HEIGHT;
            float samplesPerScan = metersPerSample;

            // Stays 0 at zero or negative speed, in which case the screenshot height fraction
            // below becomes 0/0 and the event is dropped at the NaN check.
            float scansPerSecond = 0;
            if (vel_ms > 0)
                scansPerSecond = samplesPerScan / vel_ms;

            float xScale = 0;
            float yScale = 0;

            //SCREENSHOT CENTER X COORDINATE
            float eventXValue = 0f;
            float altitude_samples = eventHeader.Altitude_m / eventHeader.Sample2Meter();
            // The horizontal coordinate becomes a sample index, and its distance from the middle
            // sample is taken as a non-negative value on either side.
            float clickXCoord = eventXCoord * eventHeader.SampleCount;
            int middleLine = eventHeader.SampleCount / 2;
            float distFromCenter = clickXCoord - middleLine;

            if (clickXCoord < middleLine)
            {
                distFromCenter = middleLine - clickXCoord;
            }

            if (slantRangeCorrected)
            {

                distFromCenter = (float)Math.Sqrt(distFromCenter * distFromCenter + altitude_samples * altitude_samples);
                eventXValue = ((distFromCenter + middleLine) / eventHeader.SampleCount);

                if (clickXCoord < middleLine)
                {
                    eventXValue = ((middleLine - distFromCenter) / eventHeader.SampleCount);
                }
                eventXValue = eventXCoord;

            }
            else
            {
                // Slant range is converted to ground range in samples. A 300-sample range at 100
                // samples of altitude gives 282.8; on the right of middle 1000 out of 2000
                // samples, that places the point at 1282.8/2000 = 0.641.
                distFromCenter = (float)Math.Sqrt(distFromCenter * distFromCenter - altitude_samples * altitude_samples);
                eventXValue = ((distFromCenter + middleLine) / eventHeader.SampleCount);
                if (clickXCoord < middleLine)
                {
                    eventXValue = ((middleLine - distFromCenter) / eventHeader.SampleCount);
                }

            }

            // The position is computed from the input coordinate, not from the adjusted
            // eventXValue.
            pos_m = GetPosition_m(eventXCoord, slantRangeCorrected, eventHeader);


            if (pos_m != null)
            {
                if (source == EventSources.Automatic)
                {
                    bool targetAny = false;
                    // The check passes only when every existing waterfall event of this type is
                    // farther than _mlDistance from the new position.
                    GlobalSingleton.MF_Invoke(() => targetAny = et.GetEvents().OfType<WaterfallEvent>().ToList().TrueForAll(x => x.GetLocation().Distance(pos_m) > _mlDistance));
                    if (!targetAny)
                        return null;
                }

                // Centres the rendered screenshot half a screenshot height past the event scan,
                // scaled by scansPerSecond and clamped to the newest scan.
                long centerFrame = (long)(eventScanNo + (scanHeight / 2.0) * scansPerSecond);
                if (centerFrame > clickedChannel.ScanCount)
                    centerFrame = clickedChannel.ScanCount;

                float height = eventYCoord;
                Image pics = null;
                if (ms == null)
                {
                    MemoryStream tempMs = new MemoryStream();
                    {
                        WaterfallHeader[] onScreenWaterfallHeaders;
                        this.CreateScreenshot(channelNo, eventHeader.SampleCount, scanHeight, centerFrame, tempMs, out onScreenWaterfallHeaders, eventHeader.AvgSpeed_mPerScan);
                        ms = tempMs;
                        pics = Image.FromStream(ms);
                        // The event's vertical fraction inside the rendered screenshot, found from
                        // how far the centre frame lies past the event scan.
                        height = ((centerFrame - eventScanNo) / (scanHeight * scansPerSecond));
                    }
                }
                else
                {
                    ms.Position = 0;
                    pics = Image.FromStream(ms);
                }

                xScale = 0.5f;
                yScale = 0.5f;

                if (float.IsNaN(height)) return null;


                // Crops are 400 pixels square unless the image is shorter than 800 rows, in which
                // case they use half its height.
                int cropSize = 400;
                if (scanHeight > pics.Height)
                {
                    cropSize = pics.Height / 2;
                }

                // The crop helper writes back through xScale and yScale where the target lies in
                // the crop, starting from its centre at 0.5.
                Bitmap croppedImage = pics != null ? global::ImageProcessing.Utils.ImageExt.WaterfallTargetCrop(pics, new Point((int)(eventXValue * (double)pics.Width),
                    (int)(height * (float)pics.Height)), cropSize, cropSize, ref yScale, ref xScale) : null;
                if (croppedImage == null) return null;

                waterfallEvent = new WaterfallEvent(et_02.GetName(), pos_m)
                {
                    Sample2Meter = metersPerSample,
                    Heading = headingAtEvent_deg,
                    Altitude_m = altitudeAtEvent_m,
                    OrgImageWidth = pics.Width,
                    OrgImageHeight = pics.Height,
                    EventReferenceX_pix = (int)(eventXValue * pics.Width),
                    EventReferenceY_pix = (int)(eventYCoord * pics.Height),
                    EventImageLocX_pix = (int)(xScale * croppedImage.Width),
                    EventImageLocY_pix = (int)(yScale * croppedImage.Height),
                    TargetImage = croppedImage
                };
                // Adding the event and announcing it both run on the main thread, so listeners see
                // the event already in the tree.
                GlobalSingleton.MF_Invoke(() => { et_02.AddChild(waterfallEvent); EventManager.SendEvent(EventManager.EventNoticeType.EventAdded, waterfallEvent); });
            }

            return waterfallEvent;
        }

        /// <summary>
        /// Only side-scan waterfall packets are used. The packet's seq and flags values form the
        /// channel key, and a new key creates a non-live channel of default height.
        /// </summary>
        public void AddPacket(UniformPacket packet) {
            if (!(packet is SideScanWaterfallPacket))
                return;
            SideScanWaterfallPacket swp = packet as SideScanWaterfallPacket;
            
            uint channelEncoded = ChannelCoder.Encode(swp.Header.seq, swp.Header.flags);

            WaterfallHeader hdr = new WaterfallHeader(new EVector3D(swp.Header.easting_m, swp.Header.northing_m, swp.Header.depth_m),
                swp.Header.altitude_m, swp.Header.sampleInterval_sec, swp.Header.soundVelocity_m_sec,
                swp.Header.heading_deg, (int)swp.Header.points, swp.Header.relativeTime_ms);

            GetChannelOrCreate(channelEncoded, false).AddScan(hdr, swp.Intensity);

            HasData = true;
        }

        //calculates position (meters) of event on screenshot of waterfall    
        public static EVector3D GetPosition_m(float xCoord, bool slantRangeCorrected, WaterfallHeader clickedHeader) 
        {
            // Returns the world position of a normalized screenshot x coordinate, or null when the
            // ground range cannot be formed. With 2000 samples, x = 0.75 is 500 samples from the
            // centre; without slant correction and at 100 samples of altitude this becomes 489.9,
            // which at 0.05 m per sample is a 24.5 m offset.
            EVector3D crp_m = clickedHeader.CRP_m;
            double metersPerSample = clickedHeader.SampleInterval_sec * clickedHeader.SoundVelocity_m_sec * 0.5;
            double altSamples = clickedHeader.Altitude_m / metersPerSample;

            int samplePerLine = clickedHeader.SampleCount / 2;
            float clickXCoord = xCoord * clickedHeader.SampleCount;

            float mouseToCenter = clickXCoord - samplePerLine;
            if (clickXCoord < samplePerLine)
            {
                mouseToCenter = samplePerLine - clickXCoord;
            }

            if (!slantRangeCorrected)
            {
                // Inside the nadir, where the range is shorter than the altitude, the root is NaN
                // and no position is returned.
                mouseToCenter = (float)Math.Sqrt(mouseToCenter * mouseToCenter - altSamples * altSamples);
            }

            if (float.IsNaN(mouseToCenter)) return null;
            // The across-track offset starts on the x axis and is rotated by the heading about the
            // vertical axis.
            EVector3D pos_off = new EVector3D(mouseToCenter * metersPerSample, 0, 0).rotate(clickedHeader.Heading_deg, new EVector3D(0, 0, 1));

            // The right half of the image lies on the positive side of the offset and the left
            // half on the negative side; at exactly 0.5 the offset is zero either way.
            if (xCoord > 0.5)
                crp_m += pos_off;
            else
                crp_m -= pos_off;
            return crp_m;
        }
        #region UI setup
        /// <summary>
        /// Opens an activation-map view if none exists and switches automatic eventing on, at once
        /// when a model is available, or else once a new connection delivers one.
        /// </summary>
        public bool MachineLearningSetupSteps()
        {
            if (_sssActivationMapViewNode == null)
            {
                _sssActivationMapViewNode = new SSSActivationMapViewNode();
                GlobalSingleton.MF_Invoke(() => { GlobalSingleton.DataModel.GetViews().AddChild(_sssActivationMapViewNode); });
            }
            if (DeepLearningModel.GetModelsWithSignature(_signature).Count < 1)
            {
                var job = DeepLearningConnection.NewDeepLearningConnectionJob(true);
                // When a job starts, enabling happens later in its completion handler, so this
                // call returns the flag as it was before.
                if (job != null)
                    job.ConnectComplete += delegate (object sender, DeepLearningConnectionReadyEventArgs args)
                    {
                        GlobalSingleton.MF_Invoke(() =>
                        {
                            if (DeepLearningModel.GetModelsWithSignature(_signature).Count > 0)
                            {
                                GetAutomaticEventingStr();
                                _enableAutomaticEventing = true;
                                OnAutomaticEventingChanged();
                            }
                        });
                    };
            }
            else
            {
                // Setting the flag and then calling OnAutomaticEventingChanged resets the
                // watermark and offers to process the history.
                GlobalSingleton.MF_Invoke(() =>
                {
                    GetAutomaticEventingStr();
                    _enableAutomaticEventing = true;
                    OnAutomaticEventingChanged();
                });
            }

            return _enableAutomaticEventing;
        }

        #endregion
    }
}
