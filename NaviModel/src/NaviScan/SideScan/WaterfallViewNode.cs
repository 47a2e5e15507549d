/*
 * Shows one sonar channel of a waterfall host as an OpenGL textured quad drawn through the
 * "waterfall" shader, and lets the user place and see target events on it. SetHost chooses the
 * channel, and RenderScene pulls that channel's textures, runs gain detection, rebuilds the
 * palette texture when it changes, sets shader uniforms and draws. Scrolling, SetPosition and
 * camera sync only set _historyScan and _updateHistory through SetHistory, and the next
 * RenderScene loads the matching history textures and headers. In history mode those headers drive
 * the text overlay, event placement and event markers. A static reference shared by every instance
 * remembers which view last had its gain edited, and SetupForScreenshots copies its gain settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

using System.Windows.Forms;
using OpenTK.Graphics.OpenGL;
using System.Threading;

using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Common.Model;
using CaltaTec;
using CaltaTec.Textures;
using CaltaTec.Shaders;

using NaviModel;
using NaviModel.Event;
using NaviModel.Waterfall;
using Alvetro.Common.SystemExtensions;


namespace NaviModel.NaviScan.SideScan
{
    public class WaterfallViewNode : ENMSelectable, SyncedView
    {
        /// <summary>
        /// Gain mode sent to the shader as an integer through the "GainType" uniform, so the order
        /// of the members decides the value the shader receives.
        /// </summary>
        private enum GainTypes
        {
            Manual,
            [FriendlyName("AutoGain")]
            AVG,
            TVG
        }

        /// <summary>
        /// Encoded channel number that ChannelAsString keeps in step; GetChannelTexture and event
        /// creation use it to address the host's channel.
        /// </summary>
        public UInt32 Channel = 0;      // default channel

        WaterfallForm _form;
        Shader _waterFallShader;
        MGLFont _glFont;

        /// <summary>
        /// The property grid edits this string, and the setter re-encodes it into Channel so the
        /// two never drift apart.
        /// </summary>
        public string ChannelAsString { get => _channelAsString;
            set {
                _channelAsString = value;
                Channel = Waterfall.Waterfall.ChannelCoder.EncodeFromString(_channelAsString);
            }
        }
        private string _channelAsString = "00-00";    // default string channel

        /// <summary>
        /// Waterfall this view displays; while its target is null, rendering, history loading and
        /// event creation return early.
        /// </summary>
        readonly NMReference<Waterfall.Waterfall> _host = new NMReference<Waterfall.Waterfall>();

        readonly PaletteBridge _palette = new PaletteBridge();
        /// <summary>
        /// Zero-width placeholder until RenderScene sees a palette change and replaces it with a
        /// texture one texel per palette colour wide.
        /// </summary>
        Texture2D _palTex = new Texture2D(0, 1);

        /// <summary>
        /// History textures are filled by the channel's GetHistory in UpdateHistoryTex and stand in
        /// for the live textures while the view is not live.
        /// </summary>
        public Texture2D HistoryScanTex;
        public Texture2D HistoryInfoTex;
        public Texture2D HistoryAutoGainTex;
        /// <summary>
        /// Count returned by GetHistory; in history mode it replaces the live ring index as
        /// NextIndex and as the top texture coordinate of the quad.
        /// </summary>
        private int _historyScanCount;
        
        /// <summary>
        /// When true, the next RenderScene runs DetectAutoGain; SetHost sets it, and any user gain
        /// edit or screenshot setup clears it.
        /// </summary>
        bool DetectGain = true;

        bool _slantRangeCorrection = true;
        bool _alongLineCorrection = true;

        /// <summary>
        /// Scan number the history view ends at; _updateHistory asks the next RenderScene to reload
        /// the history textures for it.
        /// </summary>
        long _historyScan = 0;
        bool _updateHistory = false;

        /// <summary>
        /// Headers of the loaded history window, ordered so the last entry is the newest scan.
        /// </summary>
        Waterfall.Waterfall.WaterfallHeader[] _historyHeaders;

        float _manualGain = 1.0f;
        float _manualMaxIntensity = 0;
        /// <summary>
        /// A stored value of zero or less means "not set", so the channel's own MaxIntensity is
        /// used, or 0 when there is no channel.
        /// </summary>
        float manualMaxIntensity { get {
                if (_manualMaxIntensity > 0)
                {
                    return _manualMaxIntensity;
                }

                return GetChannelTexture()?.MaxIntensity ?? 0;
            } set => _manualMaxIntensity = value; }
        double _agvIntensity = 0.25;

        float _manualMinIntensity = float.NaN;
        /// <summary>
        /// NaN is the "not set" marker here, so the channel's MinIntensity is used; Serialize also
        /// loads NaN when the key is missing.
        /// </summary>
        float manualMinIntensity
        {
            get
            {
                if (!float.IsNaN(_manualMinIntensity))
                {
                    return _manualMinIntensity;
                }
                return GetChannelTexture()?.MinIntensity ?? 0;
            }
            set => _manualMinIntensity = value;
        }

        bool _zoom = false;
        double _contrast = 0;
        double _brightness = 0;


        /// <summary>
        /// TVG coefficients are cast to int when passed to the shader, so fractional slider values
        /// are truncated.
        /// </summary>
        double tvgA = 50, tvgB = 51, tvgC = 40;

        GainTypes _gainType = GainTypes.AVG;

        int _zoomSize = 150;
        bool _zoomScale = true;

        bool _enableManualEventing = false;
        string _eventsSetup = "Default";
        CreateSideScanSonarSettings _eventingSettings = new CreateSideScanSonarSettings(false);

        bool _isLive   = true;

        public bool IsLive => _isLive;

        public WaterfallForm Form => _form;

        public long HistoryScan => _historyScan;

        public bool DebugSaveFile = true;
        Point _mouseLoc;
        bool toolbarvisible = true;

        public WaterfallViewNode() : base()
        {
            this.EModel.Name = "Waterfall View";
            this._palette.EModel.Name = "Sonar";
        }

        /// <summary>
        /// Created lazily on first request; OnTimer calls this every tick, so the form exists after
        /// the first timer tick.
        /// </summary>
        public override EDockForm getForm()
        {
            if (_form == null)
                _form = new WaterfallForm(this);
            return _form;
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
        }

        /// <summary>
        /// Example: if the host offers channels decoding to "01-00" and "01-01" and the current
        /// string is "00-00", the view switches to the first one in encoded-number order; a null
        /// host or a host with no channels leaves the channel unchanged.
        /// </summary>
        public void SetHost(Waterfall.Waterfall host)
        {
            this._host.Target = host;

            var channelStrings = host?.GetChannelNumbers().OrderBy(a => a).Select(x => Waterfall.Waterfall.ChannelCoder.DecodeAsString(x)).ToList();

            if (channelStrings != null && channelStrings.Count > 0 && !channelStrings.Contains(_channelAsString))
            {
                ChannelAsString = channelStrings.First();
            }

            // A new host may carry different data, so gain detection runs again on the next frame.
            this.DetectGain = true;
        }

        /// <summary>
        /// Returns null when there is no host or the host has no data for Channel; callers treat
        /// null as "nothing to draw".
        /// </summary>
        private ChannelTextures GetChannelTexture()
        {
            return this._host.Target?.GetChannel(Channel);
        }

        /// <summary>
        /// Sorts the last scan's samples into ten bins by their fraction of the maximum and picks
        /// AVG gain when more than half fall in the lowest bin. Example: with max 100, a sample of
        /// 5 gives 0.5 and lands in bin 0, while 100 gives 10 and is capped into bin 9.
        /// </summary>
        private void DetectAutoGain()
        {
            var ls = GetChannelTexture()?.LastScan;
            if (ls == null)
                return;

            float max = ls.Max();
            float min = ls.Min();

            // A flat scan has no spread to judge, so the method leaves DetectGain set and tries
            // again on the next frame.
            if (max == min)
                return;


            int[] counter = new int[10];
            foreach (float x in ls)
            {
                var y = (x / max) * 10;
                if ((int)y >= 10)
                    y = 9;

                counter[(int)y]++;
            }

            // Only ever switches to AVG; in any other case the current gain type stays as it is.
            if (((float)counter[0] / (float)ls.Length) > 0.5)
            {
                this._gainType = GainTypes.AVG;
            }

            this.DetectGain = false;
        }

        /// <summary>
        /// Builds the property grid from the current state, so the gain controls shown depend on
        /// the gain type selected when the grid is built. Every gain control hooks
        /// SetScreenShotGainNode so the edit marks this view as the gain source for screenshots.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addReference("Host", this._host, "").setReadOnly(true);

            // Falls back to an empty list when there is no host, so the channel drop-down still
            // builds.
            var channelStrings = _host.Target?.GetChannelNumbers().OrderBy(a => a).Select(x => Waterfall.Waterfall.ChannelCoder.DecodeAsString(x)).ToList() ?? new List<string>();

            dgc.addList("Channel", nameof(ChannelAsString), channelStrings, "Channel of sensor to display in view, <Instrument#>-<Channel#>");

            dgc.addCategory("Gain");
            var gainTypeEntry = dgc.addEnum("Type", nameof(_gainType), "");
            gainTypeEntry.onChanged += SetScreenShotGainNode;

            if (this._gainType == GainTypes.Manual)
            {
                var manualMin = dgc.addFloat("Min intensity", nameof(manualMinIntensity), "");
                manualMin.onChanged += SetScreenShotGainNode;

                var manualMax = dgc.addFloat("Max intensity", nameof(manualMaxIntensity), "");
                manualMax.onChanged += SetScreenShotGainNode;

                var manualGainEntry = dgc.addSlider("Manual Gain", nameof(this._manualGain), "", 1, 0.1, 100);
                manualGainEntry.onChanged += SetScreenShotGainNode;
            }



            if (this._gainType == GainTypes.TVG)
            {
                var tvga = dgc.addSlider("A", nameof(this.tvgA), "", 1, 0, 100);
                tvga.onChanged += SetScreenShotGainNode;
                var tvgb = dgc.addSlider("B", nameof(this.tvgB), "", 1, 0, 100);
                tvgb.onChanged += SetScreenShotGainNode;
                var tvgc = dgc.addSlider("C", nameof(this.tvgC), "", 1, 0, 100);
                tvgc.onChanged += SetScreenShotGainNode;
            }


            if (this._gainType == GainTypes.AVG)
            {
                var agvIntensity = dgc.addSlider("Intensity", nameof(_agvIntensity), "", 1, 0, 1);
                agvIntensity.onChanged += SetScreenShotGainNode;
            }

            dgc.addCategory("Zoom");
            dgc.addBool("Always Zoom", nameof(this._zoom), "If enabled, always zoom at mouse pointer, otherwise zoom on rightclick");
            dgc.addSlider("Size", nameof(this._zoomSize), "px", 1, 50, 400, "Size of magnifying glass on waterfall");
            dgc.addBool("Scale Y", nameof(this._zoomScale), "When zooming, should the along line also be scaled");


            dgc.addCategory("Scaling range");
            dgc.addBool("Slant range correction", nameof(_slantRangeCorrection), "");
            dgc.addBool("Along line correction", nameof(_alongLineCorrection), "Correct the waterfall along line according to speed");

            dgc.addCategory("Palette");
            dgc.addClass(this._palette);
            dgc.addSlider("Contrast", nameof(this._contrast), "", 1, -1, 1);
            dgc.addSlider("Brightness", nameof(this._brightness), "", 1, -1, 1);

            


            dgc.addCategory("Eventing");

            dgc.addTextButton("Event Collection Setup", GetSetup, onSetupSSSEvents, "Setup event collection and event types");
            dgc.addBool("Manual Eventing Enabled", nameof(_enableManualEventing), "Click the mouse on the waterfall view to place target events");

            dgc.addCategory("View");
            dgc.addBool("Toolbar", nameof(toolbarvisible), "");
        }

        /// <summary>
        /// Shared by every instance: the view whose gain the user last changed, which
        /// SetupForScreenshots copies from.
        /// </summary>
        private static NMReference<WaterfallViewNode> _lastGainChangeViewNode = new NMReference<WaterfallViewNode>();
        /// <summary>
        /// Called on every user gain edit; it also stops automatic detection from overriding the
        /// user's choice.
        /// </summary>
        void SetScreenShotGainNode()
        {
            this.DetectGain = false;
            _lastGainChangeViewNode.Target = this;
        }

        private string GetSetup()
        {
            return _eventsSetup;
        }

        /// <summary>
        /// Shows a modal settings dialog that edits _eventingSettings in place; the label becomes
        /// "Custom" only when the dialog is accepted and at least one event type is set, and
        /// nothing here sets it back to "Default".
        /// </summary>
        private void onSetupSSSEvents()
        {

            var af = new AutoForm(
                _eventingSettings,
                "Create Side Scan Sonar Events Settings",
                300, true, null, null, 600
            );

            var dr = af.ShowDialog(GlobalSingleton.MF);
            if (dr)
            {
                if (_eventingSettings.etMine != null || _eventingSettings.etUnknown != null || _eventingSettings.etNatural != null)
                {
                    _eventsSetup = "Custom";
                }
            }
        }


        /// <summary>
        /// Invalidating the form each tick is what drives redraws; a pending classifier-tool
        /// request is consumed once here so the toggle happens on the timer.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            _form?.Invalidate();

            if (_openClassifierTool)
            {
                _openClassifierTool = false;
                GlobalSingleton.MF.toggleForm(GlobalSingleton.MF.ClassifierToolView);
            }

            (this.getForm() as WaterfallForm)?.showToolbar(toolbarvisible);


            return base.OnTimer(ticks);
        }

        /// <summary>
        /// F11 toggles the toolbar flag that OnTimer applies; the method returns false in every
        /// case.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.F11) {
                toolbarvisible = !toolbarvisible;
                this.Refresh();
            }
            return false;
        }

        /// <summary>
        /// Performs the setup steps for machine learning right click on waterfall
        /// </summary>
        public void MachineLearningSetupSteps()
        {
            if (_host.Target != null)
            {
                _host.Target.MachineLearningSetupSteps();
                
            }
            else
            {
                Alvetro.Utils.EMessageBox.ShowError("Missing", "Missing waterfall in project");
            }
        }

        public void On3DMouseMove(MouseEventArgs e)
        {
            _mouseLoc = e.Location;
        }


        /// <summary>
        /// With manual eventing on, a left-button release turns the pixel row into a scan offset
        /// through the form and places a mine-type event at that point.
        /// </summary>
        public void On3DMouseUp(MouseEventArgs e)
        {
            if (_enableManualEventing)
            {
                if ((e.Button & MouseButtons.Left) != 0)
                {
                    var s = _form.GetScanNumber(e.Y);
                    CreatePointEvent(e.X, s, _eventingSettings.etMine);
                }
            }

                    
        }

        /// <summary>
        /// Steps through history by wheel movement. Example: Delta -120 gives size 24 and moves 24
        /// scans back; Delta 120 moves 24 scans forward; holding Ctrl divides the step by ten with
        /// integer division, so 24 becomes 2.
        /// </summary>
        public void On3DScroll(MouseEventArgs se)
        {
            // The whole scroll history feature is gated on DebugSaveFile, and SetHistory checks
            // the same flag.
            if (!DebugSaveFile)
                return;

            int size = -se.Delta / 5;
            if ((Control.ModifierKeys & Keys.Control) != 0)
                size = size / 10;

            var tex = GetChannelTexture();
            if (tex == null)
                return;

            var scanCount = tex.ScanCount;
            var s = _isLive ? scanCount : _historyScan;

            s = (long)(s - size);

            // The position is clamped to scan 1 at the old end, and reaching or passing the
            // current scan count returns to live mode.
            if (s <= 0)
                s = 1;

            if (s >= scanCount)
            {
                SetLive();
            }
            else
            {
                this.SetHistory(s);
            }
        }

        /// <summary>
        /// Only records the target and raises _updateHistory; the history textures are loaded on
        /// the next RenderScene.
        /// </summary>
        public void SetHistory(long scanNumber)
        {
            if (!DebugSaveFile) return;
            _historyScan = scanNumber;
            this._updateHistory = true;
            _isLive = false;
        }

        public void SetLive()
        {
            _isLive = true;
        }

        /// <summary>
        /// Fills the three history textures and _historyHeaders for the window ending at
        /// _historyScan and keeps the returned count for texture addressing.
        /// </summary>
        private void UpdateHistoryTex()
        {
            var tex = GetChannelTexture();
            if (tex == null)
                return;

            _historyScanCount = tex.GetHistory(_historyScan, ref HistoryScanTex, ref HistoryInfoTex, ref HistoryAutoGainTex, out _historyHeaders);
        }
            
        internal Waterfall.Waterfall.WaterfallHeader[] GetHistoryHeaders()
        {
            return _historyHeaders;
        }
        /// <summary>
        /// Pushes this view's automatic-eventing flag to the host; nothing happens without a host.
        /// </summary>
        public void SetAtrOnHost()
        {
            var host = _host?.Target;
            if (host == null) return;

            host._enableAutomaticEventing = AtrEventing;
        }

        /// <summary>
        /// Places a user event at a clicked point: x becomes a fraction of the GL width (x 300 on a
        /// 600 wide view gives 0.5, the track line) and the row is turned into a scan number
        /// counted back from the newest scan. This view also becomes the gain source for the event
        /// screenshot.
        /// </summary>
        public void CreatePointEvent(int x, int scanNumberFromTop, EventType et)
        {
            Waterfall.Waterfall host = this._host?.Target;
            if (host == null)
                return;

            if (_form == null)
                return;

            var tWidth = (float)x / (float)(_form.GetGLBounds().Width);
            SetScreenShotGainNode();

            var tex = GetChannelTexture();
            if (tex == null)
                return;
            // Reversing puts the newest header at index 0, so the row offset from the top indexes
            // straight into the array; history mode uses the loaded history headers the same way.
            var histUnordered = tex.HeaderQueue.Reverse().ToArray();
            Int64 currentScanNumber = tex.ScanCount;

            if (!IsLive)
            { 
                histUnordered = _historyHeaders.AsEnumerable().Reverse().ToArray();
                currentScanNumber = _historyScan;
            }

            var h = histUnordered.FirstOrDefault();

            if (h == null)
                return;
            
            // Converts screen rows to scans so the across and along scales match. Example: 1200
            // samples on a 600 px wide view at 0.05 m per sample is 0.1 m per pixel; at 0.05 m per
            // scan each row spans 2 scans, so row 100 becomes scan offset 200.
            if (_alongLineCorrection)
            {
                var speedChangeCorrection = (float)h.SampleCount / (float)_form.GetGLBounds().Width * h.Sample2Meter() / h.AvgSpeed_mPerScan;
                scanNumberFromTop = (int)(scanNumberFromTop * speedChangeCorrection);

            }

            if (scanNumberFromTop >= histUnordered.Length)
                return;

            // Offsets outside the available headers cannot be mapped to a scan, so no event is
            // created.
            if (scanNumberFromTop < 0 || histUnordered.Length <= scanNumberFromTop)
                return;

            var header = histUnordered[scanNumberFromTop];
            var scanNumber = currentScanNumber - scanNumberFromTop;

            et = CreateSideScanSonarSettings.getEventType(et, "MILEC", "Side Scan Sonar (Manual)");
            WaterfallEvent evt = null;

            // A failing event creation is shown to the user and logged, and evt stays null so the
            // classifier tool is not updated.
            try {
                evt = host.CreateEventWithScreenshot(this.Channel, scanNumber, tWidth, this._slantRangeCorrection, header, et, Waterfall.Waterfall.EventSources.User, 0, null);
            } catch (Exception e) {
                EMessageBox.ShowError("Could not create waterfall event here.", "Event error");
                ECrashLog.sLogMessage($"Waterfallevent - create event with screenshot: {e}");
            }
            
            if (evt != null)
                GlobalSingleton.MF.ClassifierToolView.UpdateFromManualEventing(evt);
        }

        public void On3DMouseDown(MouseEventArgs e)
        {

        }


        /// <summary>
        /// Draws the waterfall at the form's GL size and then the text overlay on top.
        /// </summary>
        public void RenderScene()
        {
            var b = this._form.GetGLBounds();
            
            RenderScene(b.Width, b.Height);
            Render2d();
        }

        /// <summary>
        /// Draws the elapsed time and scan number in the top-left corner; the speed readout appears
        /// only while Scroll Lock is toggled on and DataModel.IsTestVersion() is true.
        /// </summary>
        private void Render2d()
        {
            var b = this._form.GetGLBounds();

            if (_glFont == null)
                _glFont = new MGLFont();

            var tex = GetChannelTexture();
            if (IsLive && tex == null)
                return;

            // The overlay shows the live scan count, or the scan the history view ends at.
            var scanCount = IsLive ? tex.ScanCount : _historyScan;
            var s = scanCount.ToString();
            

            var header = IsLive ? tex.LastHeader : _historyHeaders?.LastOrDefault() ;

            if (!IsLive && header == null) {
                return;
            }

            var timeSpan = TimeSpan.FromMilliseconds(header.RelativeTime_ms);
            s = $"+{timeSpan:g}\n{s}";

            var speed = $"{header.AvgSpeed_mPerScan:F} m/scan";
            

            GL.PushAttrib(AttribMask.AllAttribBits);
            GL.PushMatrix();
            
            // Translate and negative Y scale turn pixel coordinates into -1..1 with the origin at
            // the top-left and y growing downwards, so (0,0) is the top-left pixel.
            GL.Translate(-1, 1, 0);
            GL.Scale(2.0 / b.Width, -2.0 / b.Height, 1);

            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.Blend);

            {
                GL.PushMatrix();
                {
                    _glFont.DrawString(
                      b.Width, b.Height, new EVector2D(0, 0),
                      s, MGLFont.size.MEDIUM, 0, 0, false, Color.White, Color.FromArgb(20, 20, 20), false, 0);

                    if (System.Windows.Input.Keyboard.IsKeyToggled(System.Windows.Input.Key.Scroll) && DataModel.IsTestVersion())
                    {
                        _glFont.DrawString(
                        b.Width, b.Height, new EVector2D(b.Width, 0),
                        speed, MGLFont.size.MEDIUM, 2, 0, false, Color.White, Color.FromArgb(20, 20, 20), false, 0);
                    }
                }
                GL.PopMatrix();
            }

            GL.PopMatrix();

            // Restores the attributes pushed at the start of the method; the matrix was already
            // popped just above.
            eGl.PopAttributes();
        }


        /// <summary>
        /// Draws each event from GetDrawEvents as a 20-segment circle of radius 30 in its symbol
        /// colour; the red set first is replaced by each event's own colour.
        /// </summary>
        private void DrawEvents(ChannelTextures textures)
        {
            var drawEvents = GetDrawEvents(textures);
            if (!drawEvents.Any()) {
                return;
            }

            GL.PushMatrix();
            GL.LineWidth(5);
            GL.Color3(1.0, 0.0, 0.0);

            int circleSize = 30;
            foreach(var d in drawEvents) {
                GL.Color3(d.Event.m_EventGui.SymbolColor);
                GL.PushMatrix();
                {
                    GL.Translate(d.X, d.Y, 0);
                    DrawCircle(circleSize, 20); 
                }
                GL.PopMatrix();
            }

            GL.PopMatrix();
        }
        

        /// <summary>
        /// Maps the model's visible events to waterfall coordinates: X in pixels across the view
        /// and Y in scans from the top. Each displayed scan becomes a plane through its position
        /// with the heading as normal; an event is tied to the plane it lies closest to.
        /// </summary>
        private List<DrawWaterfallEvent> GetDrawEvents(ChannelTextures textures) {
            var list = new List<DrawWaterfallEvent>();
            var bounds = this._form.GetGLBounds();
            // Header order is oldest first, so Last is the newest scan and the end of the array is
            // the top of the view.
            var h = _isLive ? textures?.HeaderQueue.ToArray() : _historyHeaders;

            if (h == null) {
                return list;
            }
            
            var mostRecentHeader = h.Last();
            int textureHeight = bounds.Height;
            // Events further from the chosen scan's position than half the swath (SampleCount ×
            // Sample2Meter / 2, the same range passed to SetRange) cannot appear on screen.
            double maxDistanceFromEvent_m = (double)mostRecentHeader.SampleCount * mostRecentHeader.Sample2Meter() * 0.5f;

            float lineRatio = 1;
            // With along-line correction one pixel row spans lineRatio scans, so the visible
            // window covers that many more headers; it is then capped to the headers available.
            if (this.SpeedCorrection) {
                lineRatio = (float)mostRecentHeader.SampleCount / (float)_form.GetGLBounds().Width * mostRecentHeader.Sample2Meter() / mostRecentHeader.AvgSpeed_mPerScan;
                textureHeight = (int)(textureHeight * lineRatio);
            }


            if (textureHeight > h.Length)
                textureHeight = h.Length;

            List<Waterfall.Waterfall.WaterfallHeader> affectedScans = h.Skip(h.Length - textureHeight).ToList();

            var planes = affectedScans.Select(x     => new EPlane(x.CRP_m, new EVector3D(x.Heading_deg))).ToList();
            foreach (var e in GlobalSingleton.DataModel.GetVisibleEvents()) {
                var ePoint = e.Location_m;

                if (ePoint == null || !planes.Any())
                    continue;
                // Here we select the nearest receive point. 
                var nearestPlane = planes.MinBy(plane => Math.Abs(plane.DistanceToPoint(ePoint)));
                
                
                var distance = nearestPlane.m_P.horizontalDistance(ePoint);
                if (distance > maxDistanceFromEvent_m) {
                    continue;
                }

                // The signed-distance test rejects events behind the oldest displayed scan or
                // ahead of the newest, even if some plane is near them.
                if (planes.First().DistanceToPoint(ePoint) < 0 || planes.Last().DistanceToPoint(ePoint) > 0) {
                    continue;
                }


                var nearestPlaneIndex = planes.IndexOf(nearestPlane);
                // Planes run oldest to newest, so the newest plane gets Y 1 and the oldest gets
                // the full count, matching a display with the newest scan at the top.
                var yTextureIndex = planes.Count - nearestPlaneIndex;
                var relevantHeader = affectedScans[nearestPlaneIndex];
                var scansFromTop = yTextureIndex;
                var sample2m = relevantHeader.Sample2Meter();

                var distance_samples = distance / sample2m;
                // Without slant-range correction the image shows slant distance, so the horizontal
                // distance is combined with the altitude, both in samples, before it is converted
                // to pixels.
                if (!this._slantRangeCorrection) {
                    var height_samples = relevantHeader.Altitude_m / relevantHeader.Sample2Meter();
                    distance_samples = (float)Math.Sqrt(distance_samples*distance_samples + height_samples * height_samples);
                }
                
                // Should be the resulting textureHeight of the waterfall, rendered in the specific viewport
                var heightRatio = (float)mostRecentHeader.SampleCount / (float)bounds.Width;

                double distance_pixels = distance_samples / heightRatio;
                if(IsPointLeftOfLine(nearestPlane.m_P, nearestPlane.m_P + nearestPlane.m_N, ePoint)) { // If the point is on the "left-side" of the waterfall
                    distance_pixels = -distance_pixels;
                }

                var xWaterfallIndex = bounds.Width * 0.5 + distance_pixels;

                list.Add(new DrawWaterfallEvent(xWaterfallIndex, scansFromTop, e));
            }
            return list;
        }


        /// <summary>
        /// Sign of the 2D cross product in the X/Y plane; positive means p is on the left of the
        /// line from a towards b.
        /// </summary>
        private bool IsPointLeftOfLine(EVector3D a, EVector3D b, EVector3D p) { // p is to the left of line from a to b (defining positive y direction)
            return ((b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X)) > 0;
        }

        /// <summary>
        /// Emits num_segments vertices on a circle of radius r around the current origin as a
        /// closed line loop.
        /// </summary>
        private void DrawCircle(float r, int num_segments)
        {
            GL.Begin(PrimitiveType.LineLoop);
            for (int ii = 0; ii < num_segments; ii++)
            {
                float theta = 2.0f * 3.1415926f * ii / num_segments;//get the current angle

                double x = r * Math.Cos(theta);//calculate the x component
                double y = r * Math.Sin(theta);//calculate the y component

                GL.Vertex2(x, y);//output vertex
            }
            GL.End();
        }  

        /// <summary>
        /// Renders the waterfall in this order: follow the channel into history when it stops being
        /// live, reload flagged history textures, detect gain, rebuild the palette, set shader
        /// uniforms, bind textures and draw a viewport-filling quad. A non-null avgSpeed_mPerScan
        /// overrides the speed taken from the data.
        /// </summary>
        public void RenderScene(int width, int height, float? avgSpeed_mPerScan = null)
        {
            if (_host.Target == null)
                return;

            var texture = GetChannelTexture();
            if (texture == null)
                return;

            // When the channel texture itself stops being live, the view freezes at the current
            // scan count instead of continuing to show live data.
            if (!texture.IsLive && this.IsLive)
            {
                this.SetHistory(texture.ScanCount);
            }

            if (!_isLive && this._updateHistory)
            {
                this.UpdateHistoryTex();

                this._updateHistory = false;
            }

            if (this.DetectGain)
                this.DetectAutoGain();

            // The palette texture is rebuilt only when the palette's hash differs from the one
            // recorded under this node and "paletteChange".
            var changed = Alvetro.Common.Utils.DirtyCheck.begin(this, "paletteChange")
            .add(_palette.getHash())
            .isDirty();

            if (changed)
            {
                var data = _palette.getColors();

                int l = data.Length;
                this._palTex = new Texture2D(l, 1);
                _palTex.TextureFilterMin = TextureMinFilter.Linear;
                _palTex.TextureFilterMag = TextureMagFilter.Linear;
                _palTex.TextureWrapModeT = TextureWrapMode.ClampToEdge;
                _palTex.TextureWrapModeS = TextureWrapMode.ClampToEdge;
                _palTex.BorderColor = new float[] { 1.0f, 0f, 0f, 1f };
                _palTex.SetValuesByte(data, PixelFormat.Bgra);
            }

            if (this._waterFallShader == null)
                this._waterFallShader = Shader.Load("waterfall");

            
            if (this._waterFallShader == null)
                return;
            
            // History mode needs loaded headers and a scan texture; before UpdateHistoryTex has
            // filled them nothing is drawn.
            if (!_isLive && this._historyHeaders == null)
                return;
            
            if (!_isLive && (HistoryScanTex == null || _historyHeaders.Length == 0))
            {
                return;
            }
            
            // Every early return is above this push, so each push here is matched by the
            // PopAttributes at the end of the method.
            GL.PushAttrib(AttribMask.TextureBit | AttribMask.CurrentBit);
            GL.Disable(EnableCap.Lighting); // Turn off lighting for net

            GL.Color3(0.01f, 1f, 0f); // Set default color to wet grass
            GL.Enable(EnableCap.Texture2D);

            var scanTexture = _isLive ? texture.ScanTex : HistoryScanTex;
            var infoTexture = _isLive ? texture.InfoTex : HistoryInfoTex;
            var autoGainTexture = _isLive ? texture.AutoGainTex : HistoryAutoGainTex;
            float textureAvgSpeed = _isLive ? texture.AvgSpeed_mPerScan : _historyHeaders.Last().AvgSpeed_mPerScan;
            if(avgSpeed_mPerScan != null) {
                textureAvgSpeed = (float)avgSpeed_mPerScan;
            }

            var header = _isLive ? texture.LastHeader : _historyHeaders.Last();
            // One-side range in metres shown by the form. Example: 1200 samples at 0.05 m per
            // sample is 60 m of swath, reported as 30.
            var range = Math.Round((header.SampleCount * header.Sample2Meter() / 2.0f)); 
            _form?.SetRange((int)range);

            if (this._waterFallShader != null)
            {
                _waterFallShader.Start();

                // Sampler uniforms name texture units 0 to 3, and they must match the
                // ActiveTexture units bound below: data 0, info 1, palette 2, auto gain 3.
                _waterFallShader.SetUniform("texData", 0);
                _waterFallShader.SetUniform("texInfo", 1);
                _waterFallShader.SetUniform("texPalette", 2);
                _waterFallShader.SetUniform("texAutoGain", 3);

                _waterFallShader.SetUniform("maxIntensity", this.manualMaxIntensity);
                _waterFallShader.SetUniform("minIntensity", this.manualMinIntensity);

                _waterFallShader.SetUniform("texHeight", scanTexture.Height);
                _waterFallShader.SetUniform("texWidth", scanTexture.Width);
                _waterFallShader.SetUniform("scanCount", (int)texture.ScanCount);

                _waterFallShader.SetUniform("speed_mPerScan", textureAvgSpeed);

                _waterFallShader.SetUniform("GainType", (int)this._gainType);
                // The shader's slant-range correction is switched off when the channel hard-codes
                // slant range, and that case is signalled through its own uniform instead.
                _waterFallShader.SetUniform("SlantRangeCorrection", (this._slantRangeCorrection && !texture.IsHardcodedSlantRange) ? 1 : 0);
                _waterFallShader.SetUniform("AlongLineCorrection", (this._alongLineCorrection) ? 1 : 0);
                _waterFallShader.SetUniform("HardCodedSlantRangeCorrection", (texture.IsHardcodedSlantRange) ? 1 : 0);

                _waterFallShader.SetUniform("ManualGain", this._manualGain);
                _waterFallShader.SetUniform("AgvIntensity", (float)this._agvIntensity);

                _waterFallShader.SetUniform("tvgA", (int)this.tvgA);
                _waterFallShader.SetUniform("tvgB", (int)this.tvgB);
                _waterFallShader.SetUniform("tvgC", (int)this.tvgC);

                bool zoomActive = this._zoom;

                // Holding the right mouse button inverts the Always Zoom setting for as long as it
                // is held.
                if (MouseButtons.Right == Control.MouseButtons)
                    zoomActive = !zoomActive;

                _waterFallShader.SetUniform("ZoomEnabled", zoomActive ? 1 : 0);
                _waterFallShader.SetUniform("ZoomSize", this._zoomSize);
                _waterFallShader.SetUniform("ZoomScale", this._zoomScale ? 1 : 0);

                _waterFallShader.SetUniform("Brightness", (float)this._brightness);
                _waterFallShader.SetUniform("Contrast", (float)this._contrast);
                // The mouse position reaches the shader only while the pointer is over the GL
                // control; otherwise (0,0) is sent.
                _waterFallShader.SetUniform("iMouse", MouseIsOverControl() ? new float[] { _mouseLoc.X, _mouseLoc.Y } : new float[] { 0, 0 }, 2);
                _waterFallShader.SetUniform("iResolution", new float[] { width, height }, 2);


            }



            GL.Color3(1f, 1f, 1f);
            GL.Disable(EnableCap.Lighting);

            
            // Event markers are sent to the shader as pairs: x as a fraction of the view width and
            // y as 1 minus scans from the top over the texture height. Example: X 400 on 600 px
            // and Y 100 on a 2048-row texture gives (0.667, 0.951).
            if (_form != null) {
                var floatData = new List<float>();
                var drawEvents = GetDrawEvents(texture);
                var colors = new List<int>();
                foreach(var evt in drawEvents)
                {
                    floatData.Add((float)evt.X / _form.GetGLBounds().Width);
                    floatData.Add(1.0f - (float)evt.Y / texture.ScanTex.Height);
                    colors.Add(evt.Event.m_EventGui.SymbolColor.ToArgb());
                }

                _waterFallShader.SetUniform("eventCount", floatData.Count / 2);
                _waterFallShader.SetUniform("eventColors", colors.ToArray(), 1);
                _waterFallShader.SetUniform("events", floatData.ToArray(), 2);

            }

            GL.ActiveTexture(TextureUnit.Texture0);
            scanTexture.Bind();

            GL.ActiveTexture(TextureUnit.Texture1);
            infoTexture.Bind();

            GL.ActiveTexture(TextureUnit.Texture3);
            autoGainTexture.Bind();
            var nextIndex = _isLive ? texture.ScanTex.NextIndex : _historyScanCount;
            _waterFallShader?.SetUniform("NextIndex", nextIndex);


            if (_palTex != null)
            {
                GL.ActiveTexture(TextureUnit.Texture2);
                _palTex.Bind();
            }



            GL.ActiveTexture(TextureUnit.Texture0);

            GL.PushMatrix();
            GL.PixelStore(PixelStoreParameter.PackSkipPixels, 0);
            // Scaling by 2 and shifting by -0.5 maps the unit quad 0..1 onto -1..1.
            GL.Scale(2, 2, 2);
            GL.Translate(-0.5, -0.5, 0);
            
            // Texture V coordinate of the newest row: the ring buffer's next write index over its
            // height, or the history count in history mode.
            double fractionalIndex = (double)texture.ScanTex.NextIndex/(double)texture.ScanTex.Height;
            if (!_isLive) {
                fractionalIndex = (double)_historyScanCount / (double)texture.ScanTex.Height; 
            }
            
            // The bottom edge sits one texture row per screen pixel below the newest row. Example:
            // index 512 of 2048 and a 400 px view gives top 0.25 and bottom about 0.055.
            double b = (fractionalIndex) - (double)height / (double)texture.ScanTex.Height;


            GL.ColorMaterial(MaterialFace.FrontAndBack, ColorMaterialParameter.AmbientAndDiffuse);
            GL.Color3(1.0, 1.0, 1.0);

            // Pick the texture and normal for ground
            GL.Begin(PrimitiveType.Quads);
            GL.TexCoord2(0.0, fractionalIndex);
            GL.Vertex2(0.0, 1.0); // C
            GL.TexCoord2(0.0, b);
            GL.Vertex2(0.0, 0.0); // a
            GL.TexCoord2(1.0, b);
            GL.Vertex2(1.0, 0.0); // D
            GL.TexCoord2(1.0, fractionalIndex);
            GL.Vertex2(1.0, 1.0); // B
            GL.End();

            GL.PopMatrix();

            GL.Disable(EnableCap.Texture2D);

            _waterFallShader?.Stop();

            eGl.PopAttributes();
        }

        /// <summary>
        /// False when there is no form.
        /// </summary>
        private bool MouseIsOverControl()
        {
            return this._form?.MouseOverGL() ?? false;
        }

        /// <summary>
        /// The same method loads and saves, reading or writing each field by reference; the default
        /// given is used when a key is missing, and a missing gain type loads as Manual.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(_host, "Host");

            ser.SerializeEnum(ref _gainType, "gainType", GainTypes.Manual);
            ser.SerializeFloat(ref _manualGain, "manualGain", 1.0f);
            ser.SerializeFloat(ref this._manualMaxIntensity, "manualMaxIntensity");
            ser.SerializeFloat(ref this._manualMinIntensity, "manualMinIntensity", float.NaN);

            ser.SerializeBool(ref this._isLive, "liveView", true);
            ser.SerializeLong(ref this._historyScan, "historyScan", 0);

            ser.SerializeBool(ref this._slantRangeCorrection, "slantRangeCorrection", true);
            ser.SerializeBool(ref this._alongLineCorrection, "alongLineCorrection", true);

            ser.SerializeDouble(ref this._agvIntensity, "_agvIntensity", 0.25);
            ser.SerializeDouble(ref this._brightness, "brightness", 0);
            ser.SerializeDouble(ref this._contrast, "contrast", 0);

            ser.SerializeSerializable(this._palette, "Palette");

            ser.SerializeDouble(ref this.tvgA, "tvgA", 50);
            ser.SerializeDouble(ref this.tvgB, "tvgB", 51);
            ser.SerializeDouble(ref this.tvgC, "tvgC", 40);

            ser.SerializeBool(ref this._zoom, "zoom");
            ser.SerializeInt(ref this._zoomSize, "zoomSize", 150);
            ser.SerializeBool(ref this._zoomScale, "zoomScale", true);
            
            ser.SerializeBool(ref this._enableManualEventing, "ManualEventing");
            ser.SerializeString(ref this._eventsSetup, "eventsSetup", "Default");


            // After loading a history view, the stored scan is flagged again so the next
            // RenderScene loads its history textures; this must come after _historyScan is read.
            if (!this._isLive && ser.IsLoading())
            {
                this.SetHistory(this._historyScan);
            }

            ser.SerializeBool(ref toolbarvisible, "Toolbar", true);
        }

        /// <summary>
        /// Prepares the view for event screenshots with an inverted grey palette and both
        /// corrections on. It takes gain settings from the view the user last adjusted, and clears
        /// DetectGain so detection does not override them.
        /// </summary>
        public void SetupForScreenshots()
        {
            this._palette.EModel.Name = "GreyScale";
            this._palette.EModel.invert = true;

            this.SlantRangeCorrection = true;
            this._alongLineCorrection = true;

            var changeNode = _lastGainChangeViewNode.Target;
            if (changeNode != null)
            {
                this._gainType = changeNode._gainType;
                this._agvIntensity = changeNode._agvIntensity;
                this._manualGain = changeNode._manualGain;
                this.tvgA = changeNode.tvgA;
                this.tvgB = changeNode.tvgB;
                this.tvgC = changeNode.tvgC;
                this._manualMaxIntensity = changeNode._manualMaxIntensity;
            }

            this.DetectGain = false;
        }

        public bool ManualEventing
        {
            get => this._enableManualEventing;
            set => this._enableManualEventing = value;
        }

        private bool _atrEventing = false;
        public bool AtrEventing
        {
            get => this._atrEventing;
            set => this._atrEventing = value;
        }

        /// <summary>
        /// Reads true whenever the channel hard-codes slant range, and assignments are ignored in
        /// that case.
        /// </summary>
        public bool SlantRangeCorrection
        {
            get => this._slantRangeCorrection || (this.GetChannelTexture()?.IsHardcodedSlantRange ?? false);
            set
            {
                if (this.GetChannelTexture()?.IsHardcodedSlantRange ?? false)
                {
                    return;
                }
                _slantRangeCorrection = value;
            }
        }
        
        /// <summary>
        /// Another name for the along-line correction flag; GetDrawEvents reads it through this
        /// property.
        /// </summary>
        public bool SpeedCorrection
        {
            get => this._alongLineCorrection;
            set => this._alongLineCorrection = value;
        }

        public void ToggleEventing()
        {
            this._enableManualEventing = !this._enableManualEventing;
        }

        public bool ZoomEnabled
        {
            get => this._zoom;
            set => this._zoom = value;
        }

        public void ToggleZoom()
        {
            this._zoom = !this._zoom;
        }

        /// <summary>
        /// Request flag set through ClassifierTool and cleared by OnTimer when it toggles the
        /// classifier tool form.
        /// </summary>
        private bool _openClassifierTool = false;
        public bool ClassifierTool
        {
            get => this._openClassifierTool;
            set => this._openClassifierTool = value;
        }

        /// <summary>
        /// Event position for drawing: X in pixels across the view, Y in scans from the top.
        /// </summary>
        private class DrawWaterfallEvent {
            public double X;
            public double Y;

            public NaviModel.Event.Event Event;
            public DrawWaterfallEvent(double x, double y, NaviModel.Event.Event e) {
                this.Event = e;
                this.X = x;
                this.Y = y;
            }
        }

        public Waterfall.Waterfall GetHost()
        {
            return this._host.Target;
        }

        Thread _syncThread = null;
        /// <summary>
        /// Returns null.
        /// </summary>
        public string getSyncedViewKey()
        {
            return null;
        }

        /// <summary>
        /// Only a history view reports a position, the newest loaded header's position; in live
        /// mode cd is left unchanged.
        /// </summary>
        public void getCameraDetails(CameraDetails cd)
        {
            if (!this.IsLive) {
                var currentHeader = _historyHeaders?.LastOrDefault();
                if (currentHeader != null) {
                    cd.pos_m = currentHeader.CRP_m;
                }
            }
        }

        /// <summary>
        /// Only a history view follows a synced camera, by moving its history window to the camera
        /// position.
        /// </summary>
        public void setCameraDetails(CameraDetails cd)
        {
            if (!this.IsLive)
            {
                this.SetPosition(cd.pos_m);
                _syncThread?.Abort();
                if (DateTime.Now < DateTime.MinValue)
                {
                    _syncThread = new Thread(() => { this.SetPosition(cd.pos_m); });
                    
                }

            }
        }

        /// <summary>
        /// In live mode, jumps to the channel's scan closest to pos_m, which also puts the view
        /// into history mode.
        /// </summary>
        internal void SetPosition(EVector3D pos_m)
        {
            if (IsLive)
            {
                var channel = this.GetChannelTexture();
                if (channel != null)
                {
                    var scanNumber = channel.GetScanClosetsTo(pos_m);
                    this.SetHistory(scanNumber);
                }

                return;
            }
            var i = 0;

            if (_historyHeaders != null && _historyHeaders.Any())
            {
                var closetsHeader = _historyHeaders.MinBy(x => x.CRP_m.Distance(pos_m));
                i = Array.IndexOf(_historyHeaders, closetsHeader);
            }
            
            // A nearest header at either end of the loaded window means the target may lie outside
            // it, so the channel is searched for the closest scan instead; with no headers i stays
            // 0 and takes this path too.
            if (i == 0 || i == _historyHeaders?.Length - 1)
            {
                var channel = this.GetChannelTexture();
                if (channel != null)
                {
                    var scanNumber = channel.GetScanClosetsTo(pos_m);
                    this.SetHistory(scanNumber);
                }

                return;
            }

            // Scan number from the header's place in the window. Example: _historyScan 1000, 200
            // headers and i 150 give 1000 - 200 - 1 + 150 = 949.
            var nh = _historyScan - _historyHeaders.Length - 1 + i;
            
            this.SetHistory(nh);

        }

        /// <summary>
        /// Null in live mode; otherwise the position of the newest loaded history header, or null
        /// when no headers are loaded.
        /// </summary>
        public EVector3D GetCenterOfWaterfall3DPosition() {
            if (this._isLive) {
                return null;
            }
            
            return this._historyHeaders?.LastOrDefault()?.CRP_m;
            
        }
    }
}
