/*
 * Holds the per-view OpenGL render state of a 3D map view (camera, static and dynamic parameter
 * sets, a worker command manager) and the helpers that draw spheres, arrows, boxes, point lists,
 * grids, legends and text. Each frame runs BeginRender, which pushes GL attributes, resets
 * per-frame counters, messages and queued strings, and paints the background. The scene's draw
 * calls follow, then EndRender, which pops those attributes and reads the stencil value under the
 * mouse. Most helpers take absolute cm positions and subtract Camera.TargetENZ_cm before sending
 * vertices. Reusable geometry is recorded into GLPlayList objects once and replayed.
 */
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using SelroNor;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Utils;
using DataIO;
using System.Diagnostics;

namespace CaltaTec
{
    /// <summary>
    /// Most drawing helpers read Camera, so it must be assigned before the first frame. The
    /// view-related helpers (mouse tests, slider placement, north arrow) also need m_MapView3D to
    /// be set.
    /// </summary>
    public class GLParameters
    {
        /// <summary>
        /// Shared by all instances; it is the next id the constructor hands out.
        /// </summary>
        private static int _nextId = 0;
        private int _id;
        /// <summary>
        /// Setting an id also pushes the shared counter past it, so ids handed out later by the
        /// constructor do not collide with it. With _nextId at 5, setting id to 10 moves _nextId to
        /// 11, while setting it to 3 leaves the counter at 5.
        /// </summary>
        public int id
        {
            get { return _id; }
            set
            {
                _id = value;

                if (value >= _nextId)
                    _nextId = value + 1;
            }
        }

        /// <summary>
        /// Creates its own command manager, so a default-constructed instance starts its own worker
        /// threads.
        /// </summary>
        public GLParameters():this(new ECmdManager("GLP DrawCmds"))
        {


        }

        public  DateTime frametime = DateTime.MinValue;
        /// <summary>
        /// Takes the next id from the shared counter; the setter then sees a value below _nextId
        /// and leaves the counter alone. It creates both parameter sets with a back-reference to
        /// this instance and starts the command manager's workers at once, so every constructed
        /// instance has running workers until StopThread is called.
        /// </summary>
        public GLParameters(ECmdManager cmdManager)
        {
			id = _nextId++;
            m_DynamicParameters = new EDynamicParaters(this);
            m_StaticParameters = new EStaticParameters(this);
            StartThread(cmdManager);
        }

        /// <summary>
        /// Sets the counter unconditionally, so instances created afterwards get ids starting at
        /// startValue even if live instances already hold them; only assigning id through the
        /// setter moves the counter forward again.
        /// </summary>
        public static void ResetIdCounter(int startValue = 0)
        {
            _nextId = startValue;
        }

        /// <summary>
        /// Forwards to the overlay object together with this instance; the paint callback receives
        /// a GraphicsWrapper and the overlay's parameters.
        /// </summary>
        public void DrawOverlay(Action<GraphicsWrapper, Overlay.Parameters> onPaint)	
            => overlay.onPaint(this, onPaint);

        Overlay overlay = new Overlay();

        public BufferPool bufferpool = new BufferPool();

        public List<Action<GLParameters>> transparentDraw = new List<Action<GLParameters>>();

        /// <summary>
        /// Named timing histograms, created on first request by getDrawHistogram and drawn by
        /// DrawFrameTimingHistograms in the order the dictionary enumerates them.
        /// </summary>
        Dictionary<string, Histogram> drawHistograms = new Dictionary<string, Histogram>();

        public BeamRanges beamRanges = new BeamRanges();

        public class BeamRanges
        {
            public int head1min = 10;
            public int head1max = 20;
            public int head2min = 10;
            public int head2max = 20;
        }

        /// <summary>
        /// Replaces the dictionary instead of clearing it. A Histogram a caller obtained earlier
        /// keeps accepting Add calls but is no longer drawn, and the next getDrawHistogram with
        /// that name creates a fresh, empty one.
        /// </summary>
        public void clearDrawHistograms()
        {
            drawHistograms = new Dictionary<string, Histogram>();
        }

        /// <summary>
        /// Lays the histograms out in window pixels, two per row, each 400 by 200 with 50 px gaps.
        /// The third histogram gets idx 0 and linecounter 1, so its origin is x0 = 50, y0 = 1 *
        /// (200 + 50) + 50 = 300.
        /// </summary>
        public void DrawFrameTimingHistograms()
        {
            double graphw = 400;
            double graphh = 200;
            double paddingx = 50;
            double paddingy = 50;

            // Switches to the window-pixel projection; it is matched by OrthoEnd after the loop.
            OrthoBeg();



            int idx = 0;
            int linecounter = 0;
            foreach (var h in drawHistograms.Values)
            {
                double x0 = idx * (graphw + paddingx) + paddingx;
                double y0 = linecounter * (graphh + paddingy) + paddingy;

                // Each graph draws from its own origin, so the translation is pushed and popped
                // per histogram rather than accumulated.
                eGl.PushMatrix();
                eGl.glTranslate(x0, y0, 0);
                h.DrawGL(this, graphw, graphh);
                eGl.PopMatrix();

                idx++;
                if (idx == 2)
                {
                    idx = 0;
                    linecounter++;
                }
            }

            OrthoEnd();
        }

        /// <summary>
        /// Returns the histogram for name, creating and registering an empty one on the first
        /// request, so callers can fetch and Add in one step each frame.
        /// </summary>
        public Histogram getDrawHistogram(string name)
        {
            Histogram h;
            if (!drawHistograms.TryGetValue(name, out h))
            {
                h = new Histogram(name);
                drawHistograms.Add(name, h);
            }

            return h;
        }

        /// <summary>
        /// Builds numcolors RGB byte triples by interpolating along fifteen fixed control colors;
        /// the first entry is the first control color and the last entry the last one. The step
        /// divides by numcolors - 1, so the spread assumes numcolors of at least 2.
        /// </summary>
        public static byte[][] calcRainbowPalette(int numcolors)
        {
            int[,] rgb = new int[,]
            {
                { 172, 41, 40 },
                { 203, 44, 30 },
                { 238, 67, 21 },
                { 248, 115, 13 },
                { 250, 192, 17 },
                { 247, 220, 87 },
                { 205, 230, 98 },
                { 162, 241, 110 },
                { 105, 242, 163 },
                { 68, 239, 221 },
                { 42, 232, 255 },
                { 42, 210, 255 },
                { 0, 176, 220 },
                { 0, 131, 173 },
                { 0, 90, 132 }
            };

            List<EVector3D> colors = new List<EVector3D>();
            List<double> positions = new List<double>();
            // Each control color gets a position equal to its index, so positions run 0 to 14 and
            // t below is measured in control-color steps.
            for (int i = 0; i < rgb.GetLength(0); i++)
            {
                colors.Add(new EVector3D(rgb[i, 0], rgb[i, 1], rgb[i, 2]));
                positions.Add(positions.Count);
            }

            byte[][] palette = new byte[numcolors][];
            for (int i = 0; i < numcolors; i++)
            {
                palette[i] = new byte[3];
                // Maps entry i evenly onto 0..14. With numcolors = 29, t = i * 14 / 28 = i / 2, so
                // every even entry lands exactly on a control color and every odd one halfway
                // between two.
                double t = (double)i * (positions.Count - 1) / (numcolors - 1);
                EVector3D c = Geometry.PointAlongLine(colors, positions, t);
                // The casts truncate the interpolated doubles toward zero rather than rounding.
                palette[i][0] = (byte)c.x;
                palette[i][1] = (byte)c.y;
                palette[i][2] = (byte)c.z;
            }
            return palette;
        }

        /// <summary>
        /// Delegates to the map view, so m_MapView3D must be assigned before this is called.
        /// </summary>
        public bool MouseInView()
        {
            return m_MapView3D.MouseInView();
        }

        /// <summary>
        /// Holds what StaticPar.SaveOverlayState returned until ResetOverlayState hands it back;
        /// null when nothing is saved.
        /// </summary>
        private Queue<object> _overlayState;

        public void SaveOverlayState()
        {
            _overlayState = StaticPar.SaveOverlayState();
        }

        /// <summary>
        /// Restores the state saved by the last SaveOverlayState and forgets it. Calls pair
        /// one-to-one: a second reset without a new save passes null to RestoreOverlayState.
        /// </summary>
        public void ResetOverlayState()
        {
            StaticPar.RestoreOverlayState(_overlayState);
            _overlayState = null;
        }

        public void DisableOverlay(BgMode bgmode)
        {
            StaticPar.DisableOverlay(bgmode);
        }

        /// <summary>
        /// Counts integer samples in 100 buckets (0 to 99). It keeps the largest bucket count for
        /// scaling the vertical axis and remembers the last three values added, so DrawGL can mark
        /// them.
        /// </summary>
        public class Histogram
        {
            int m_nMaxCount;
            int[] m_aValueCounts = new int[100];
            string m_sTitle;
            public Histogram(string title)
            {
                m_sTitle = title;
            }

            int[] m_aPrevValues = new int[3];
            /// <summary>
            /// Values above 99 are counted in bucket 99; values must be zero or more, because they
            /// index the array directly.
            /// </summary>
            public void Add(int nValue)
            {
                if (nValue > m_aValueCounts.Length - 1)
                {
                    nValue = m_aValueCounts.Length - 1;
                }

                m_aValueCounts[nValue]++;
                if (m_aValueCounts[nValue] > m_nMaxCount)
                {
                    m_nMaxCount = m_aValueCounts[nValue];
                }

                // Shifts the three-entry window left, so index 2 always holds the newest value and
                // index 0 the oldest of the last three.
                m_aPrevValues[0] = m_aPrevValues[1];
                m_aPrevValues[1] = m_aPrevValues[2];
                m_aPrevValues[2] = nValue;
            }

            /// <summary>
            /// Draws in the caller's current matrix, with the origin at the graph's lower-left
            /// corner: three frame edges, the title, bucket labels, a base-2 logarithmic grid and
            /// one vertical bar per non-empty bucket. The current color is pushed here and restored
            /// at the end.
            /// </summary>
            public void DrawGL(GLParameters glp, double graphw, double graphh)
            {
                eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
                eGl.BeginLines();

                // The three edges are drawn as line pairs (left side, right side and bottom); the
                // top edge is left open.
                eGl.glVertex(0, 0);
                eGl.glVertex(0, graphh);
                eGl.glVertex(graphw, 0);
                eGl.glVertex(graphw, graphh);
                eGl.glVertex(0, 0);
                eGl.glVertex(graphw, 0);


                eGl.End();

                eGl.PushMatrix();
                // The title is centred above the graph, 2 units over its top edge.
                eGl.glTranslate(graphw * 0.5d, graphh + 2, 0);
                glp.DrawString(m_sTitle, 1, 2);
                eGl.PopMatrix();

                // Labels every tenth bucket (0, 10, ..., 90) at its x position along the bottom.
                for (int i = 0; i < m_aValueCounts.Length; i += 10)
                {
                    eGl.PushMatrix();
                    eGl.glTranslate(i * graphw / m_aValueCounts.Length, 0, 0);
                    glp.DrawString("" + i, 1, 0);
                    eGl.PopMatrix();
                }
                int nLineCount = 3;

                if (m_nMaxCount > 0)
                {
                    // There are at least three grid lines; for larger counts the line count is
                    // floor(log2(max)) + 2. With a maximum bucket count of 20, log2 is about 4.32,
                    // giving 4 + 2 = 6 lines labelled 1, 2, 4, 8, 16 and 32.
                    int l2MaxCount = (int)(Math.Log(m_nMaxCount, 2)) + 2;

                    if (l2MaxCount > nLineCount)
                    {
                        nLineCount = l2MaxCount;
                    }
                }

                for (int i = 0; i < nLineCount; i++)
                {
                    eGl.PushMatrix();
                    // Line i sits at (i + 1) / nLineCount of the height and is labelled 2^i, so it
                    // marks the height that a bucket with count 2^i reaches.
                    double y = (i + 1) * graphh / nLineCount;
                    eGl.glTranslate(-5, y, 0);
                    glp.DrawString("" + (1 << i), 2, 1);
                    eGl.PopMatrix();

                    eGl.BeginLines();

                    eGl.glVertex(0, y);
                    eGl.glVertex(graphw, y);


                    eGl.End();

                }

                eGl.BeginLines();

                for (int i = 0; i < m_aValueCounts.Length; i++)
                {
                    int count = m_aValueCounts[i];
                    if (count > 0)
                    {
                        double x = i * graphw / m_aValueCounts.Length;
                        // Bar height uses the same log scale as the grid: (log2(count) + 1) /
                        // nLineCount of graphh. With 6 lines, a count of 1 reaches 1/6 of the
                        // height, level with the line labelled 1, and a count of 16 reaches 5/6,
                        // level with the line labelled 16.
                        float h = (float)(graphh * (Math.Log(count, 2) + 1) / nLineCount);

                        bool bIsCurrentValue = false;

                        // Buckets that received one of the last three added values are drawn red;
                        // the color is then set back to white for the following bars.
                        for (int j = 0; j < m_aPrevValues.Length; j++)
                        {
                            if (m_aPrevValues[j] == i)
                            {
                                bIsCurrentValue = true;
                                break;
                            }
                        }

                        if (bIsCurrentValue)
                        {
                            eGl.glColor(255, 0, 0);
                        }

                        eGl.glVertex(x, 0);
                        eGl.glVertex(x, h);

                        if (bIsCurrentValue)
                        {
                            eGl.glColor(255, 255, 255);
                        }
                    }
                }

                eGl.End();

                eGl.PopAttributes();
            }

        }

        /// <summary>
        /// Opens three sliders (ambient, diffuse, specular), each with integer range 0 to 1000 and
        /// initialised from the current light factor times 1000. Every slider move arrives in
        /// sf_SliderChanged.
        /// </summary>
        public void openLightSliders(Form parentForm)
        {
            SliderForm.showSliders(new[] {new  SliderForm( "Ambient", "a", 0,1000, (int)(light_ambient*1000),false),
                new SliderForm( "Diffuse","d", 0,1000, (int)(light_diffuse*1000), false),
				new SliderForm( "Specular", "s", 0,1000, (int)(light_specular*1000),false) }.ToArray(), parentForm, new SliderForm.OnSliderChanged(sf_SliderChanged));
        }
        /// <summary>
        /// Maps slider ids a, d and s back to factors by dividing by 1000 (a slider value of 150
        /// gives light_ambient 0.15), then flags the view for redraw.
        /// </summary>
        void sf_SliderChanged(string id, double k)
        {
            if (id == "a")
                light_ambient = k / 1000;
            if (id == "d")
                light_diffuse = k / 1000;
            if (id == "s")
                light_specular = k / 1000;
            m_bNeedsUpdate = true;
        }
        /// <summary>
        /// Light factors passed to every CameraLightBeg call; each stays in 0..1 when set from the
        /// sliders.
        /// </summary>
        double light_ambient = 0.15;
        double light_diffuse = 0.77;
        double light_specular = 0.5;
        /// <summary>
        /// Must be paired with CameraLightEnd; the helpers in this file call both around their lit
        /// geometry.
        /// </summary>
        public void CameraLightBeg()
        {
            eGl.BeginCameraLight(light_ambient, light_diffuse, light_specular,null);
        }
        public void CameraLightEnd()
        {
            eGl.EndCameraLight();
        }
        public EStaticParameters StaticPar { get { return m_StaticParameters; } }
        public EDynamicParaters DynamicPar { get { return m_DynamicParameters; } }
        /// <summary>Where the lidar sensor sits in the view.</summary>
        public LidarCoordinateRepresentation LidarCoordinateRepresentation { get; } = new LidarCoordinateRepresentation();
        public ECamera Camera
        {
            get
            {
                return m_Camera;
            }
            set { m_Camera = value; }
        }

        /// <summary>
        /// Uses the three-digit encoding that BeginRender builds into m_nGLVersion, so 300 reads as
        /// version 3.0.0.
        /// </summary>
        public const int RecommendedGlVersion = 300;

        public string m_sGLVendor = "N/A";
        public string m_sGLRenderer = "N/A";
        public string m_sGLVersion = "N/A";
        /// <summary>
        /// -1 means the driver strings have not been read yet. BeginRender fills these fields on
        /// its first run and encodes the version as a three-digit number.
        /// </summary>
        public int m_nGLVersion = -1;

        /// <summary>
        /// Shared by all instances and parsed once from the first GL context queried; GLextensions
        /// is built against it.
        /// </summary>
        public static Version GLVersion = null;
        public static bool ShowFPS = false;

        /// <summary>
        /// Frames per second over the last 30-frame window, recomputed in BeginRender.
        /// </summary>
        double fps;

        DateTime fpsTime = DateTime.Now;
        /// <summary>
        /// Marks the view as needing a redraw; the flag is read and cleared by clearUpdateFlag.
        /// </summary>
        public void updateView()
        {
            m_bNeedsUpdate = true;
        }
        /// <summary>
        /// Returns whether a redraw was requested since the last call and clears the request in the
        /// same step, so each request is reported once.
        /// </summary>
        public bool clearUpdateFlag()
        {
            bool b = m_bNeedsUpdate;
            m_bNeedsUpdate = false;
            return b;
        }
        /// <summary>
        /// Starts true, so the first check after construction reports a redraw.
        /// </summary>
        private bool m_bNeedsUpdate = true;
        public TimeTaker m_TimeTaker = new TimeTaker();
        public string m_sDebugMessage = "";
        public string m_sMessage = "";
        public List<IShadowObject> m_vShadowObjects = new List<IShadowObject>();

        public ArrayList CleanColorArray = new ArrayList();

        /// <summary>
        /// Strings queued during a frame with their screen positions; cleared in BeginRender and
        /// drawn by DrawPostStrings.
        /// </summary>
        List<PostString> m_vPostStrings = new List<PostString>();

        public int m_nMessageLegendTextAlignmentX = 2;
        public int m_nMessageLegendPosAlignmentY;
        public int m_nMessageLegendTextAlignmentY;
        public int m_nMessageLegendPosAlignmentX = 2;

        public int m_nMessageLiftTextAlignmentX = 2;
        public int m_nMessageLiftTextAlignmentY = 2;
        public int m_nMessageLiftPosAlignmentX = 2;
        public int m_nMessageLiftPosAlignmentY = 2;

        public List< List<EVector3D>> DebugLines = new List<List<EVector3D>>();
        public List< List<EVector3D>> DebugLinesNoDelete = new List<List<EVector3D>>();
        public List<Vector3d> DebugLinesStructAlwaysAddTwo = new List<Vector3d>();    
        public List<EVector3D> DebugPoints = new List<EVector3D>();
        public List<EVector3D> DebugPointsNoDelete = new List<EVector3D>();
        /// <summary>
        /// Display-list caches: the sphere list is rebuilt by buildStandardPlaylists, and the
        /// others are recorded on first use.
        /// </summary>
        private GLPlayList m_nListSphere = new GLPlayList();
        private GLPlayList arrowPlaylist = new GLPlayList();
        private GLPlayList m_nCSArrow = new GLPlayList();
        /// <summary>
        /// Size the cube list was recorded at. The initial value matches no real size, so the first
        /// DrawLightenedCube call records the list.
        /// </summary>
        private double m_dListCubeSize_cm = 1e300;
        private GLPlayList m_nCubeList = new GLPlayList();
        private GLPlayList m_nCircleList = new GLPlayList();

        private ECamera m_Camera;

        public int m_nContourEdgeBufferSize;
        public double[] m_aContourEdgeBuffer;
        public bool m_bClicked;
        public ECamera.ClipCode m_nParentClipCode;

        public Vector3d currentPosInWorld;
        public Vector3d currentRotInWorld;
        public Guid GuidOnWhoIsCallingThisDraw;

        /// <summary>
        /// When false, the screen-text DrawString overload returns without drawing, which also
        /// silences DrawPostStrings.
        /// </summary>
        public bool textEnabled = true;

        /// <summary>
        /// Per-file counters for raw points: how many were drawn this frame and their z minimum,
        /// maximum and sum. BeginRender resets them, and AddRawPointsDrawn merges results in under
        /// a lock on the list.
        /// </summary>
        public class RawFileRecord
        {
            public int m_nIndex;
            public string m_sName;
            public int m_nNumDrawn;
            public int m_nColor;
            public int minz;
            public int maxz;
            public long sumz;

            /// <summary>
            /// Orders records by ascending m_nNumDrawn.
            /// </summary>
            public class SortNumDrawn : IComparer<RawFileRecord>
            {
                public int Compare(RawFileRecord x, RawFileRecord y)
                {
                    if (x.m_nNumDrawn < y.m_nNumDrawn)
                    {
                        return -1;
                    }
                    else if (x.m_nNumDrawn > y.m_nNumDrawn)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            /// <summary>
            /// Orders records by ascending m_nIndex.
            /// </summary>
            public class SortIndex : IComparer<RawFileRecord>
            {
                public int Compare(RawFileRecord x, RawFileRecord y)
                {
                    if (x.m_nIndex < y.m_nIndex)
                    {
                        return -1;
                    }
                    else if (x.m_nIndex > y.m_nIndex)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            public RawFileRecord(int nIndex, string sName, int nColor)
            {
                m_nIndex = nIndex;
                m_sName = sName;
                m_nColor = nColor;
            }

            /// <summary>
            /// Sets minz and maxz to the opposite extremes, so the first merged batch replaces
            /// both, and zeroes the count and sum.
            /// </summary>
            internal void reset()
            {
                m_nNumDrawn = 0;
                minz = Int32.MaxValue;
                maxz = Int32.MinValue;
                sumz = 0;
            }
        }
        public List<RawFileRecord> m_vRawFileRecords = new List<RawFileRecord>();

        /// <summary>
        /// Merges one batch into the record at nFileIndex, which must be a valid index into
        /// m_vRawFileRecords. The lock serialises this with the reset loop in BeginRender, which
        /// locks the same list. A record holding minz 50 and maxz 80 that receives minz 40 and maxz
        /// 70 ends with 40 and 80.
        /// </summary>
        public void AddRawPointsDrawn(int nFileIndex, int nNumDrawn, int minz, int maxz, long sumz)
        {
            lock (m_vRawFileRecords)
            {
                RawFileRecord rec = m_vRawFileRecords[nFileIndex];
                rec.m_nNumDrawn += nNumDrawn;
                rec.sumz += sumz;
                if (minz < rec.minz)
                {
                    rec.minz = minz;
                }

                if (maxz > rec.maxz)
                {
                    rec.maxz = maxz;
                }
            }
        }

        /// <summary>
        /// Sends text datagrams over UDP to a fixed loopback endpoint; no reply is read.
        /// </summary>
        class RemoteDebugger
        {
            System.Net.Sockets.Socket s = null;
            System.Net.IPEndPoint ep = null;

            public RemoteDebugger()
            {

                s = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

                // Binding to port 0 lets the operating system pick any free local port for the
                // sending side.
                s.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0));

                ep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), 911);
            }

            public void debugMessage(String str)
            {
                // Serialises sends on the shared socket. Each string is encoded as ASCII, so
                // characters outside ASCII are replaced.
                lock (s)
                {
                    s.SendTo(System.Text.Encoding.ASCII.GetBytes(str), ep);
                }
            }

        }

        static RemoteDebugger _DEBUGGER_ = null;
        /// <summary>
        /// Creates the shared RemoteDebugger on the first call and sends s as one datagram.
        /// </summary>
        public static void DebugRemote(String s)
        {
            if (_DEBUGGER_ == null)
                _DEBUGGER_ = new RemoteDebugger();

            _DEBUGGER_.debugMessage(s);

        }
        /// <summary>
        /// Appends a line to the debug text; BeginRender empties it each frame and starts it with
        /// the frame number and FPS.
        /// </summary>
        public void AddDebugMessage(string s)
        {
            m_sDebugMessage = m_sDebugMessage + s + "\n";
        }

        /// <summary>
        /// Appends a line to the message text, which BeginRender also empties each frame; with
        /// ShowFPS set, the text starts with the FPS line.
        /// </summary>
        public void AddMessage(string s)
        {
            m_sMessage = m_sMessage + s + "\n";
        }


        /// <summary>
        /// Depth color range in cm, set from the depth slider and kept between 1 and 1000 there.
        /// </summary>
        public int depthColorModeRange_cm = 200;
        /// <summary>
        /// The font and the sky dome are created on first access and stored in static fields, so
        /// every instance shares one of each.
        /// </summary>
        public MGLFont m_glf { get { if (_glf == null) { _glf = new MGLFont(); } return _glf; } }
        static MGLFont _glf = null;
        ESkyDome m_skydome { get { if (_skydome == null) { _skydome = new ESkyDome(); } return _skydome; } }
        static ESkyDome _skydome = null;

        /// <summary>
        /// Returns the color the background shows: the sky dome's color in Sky mode, the fog color
        /// in Fog mode, otherwise StaticPar.BackgroundColor.
        /// </summary>
        public Color getBackgroundColor()
        {
            Color color = StaticPar.BackgroundColor;
            if (StaticPar.EnvironmentType == EStaticParameters.efog.Sky)
            {
                byte[] rgb = m_skydome.SkyBackgroundColor;
                color = Color.FromArgb(255, rgb[0], rgb[1], rgb[2]);
            }
            else if (StaticPar.EnvironmentType == EStaticParameters.efog.Fog)
            {
                float[] fog = StaticPar.m_aFogColor;
                // A missing or wrongly sized fog array falls back to opaque black.
                if (fog == null || fog.Length != 4)
                {
                    fog = new float[] { 0, 0, 0, 1 };
                }
                // Fog components are 0..1 floats scaled to 0..255 (0.5 gives 127). The fog alpha
                // is not used, and components must stay within 0..1 for Color.FromArgb to accept
                // them.
                color = Color.FromArgb((int)(255 * fog[0]), (int)(255 * fog[1]), (int)(255 * fog[2]));
            }
            return color;
        }

        public int m_nSewsInFrame;
        public int e0, n0, z0;
        public ECmdManager m_DrawCmds;
		
		public enum BgMode { Black, White, Transparent, User }

        /// <summary>
        /// Parses the version from the first space-separated token of the GL version string, so
        /// "4.6.0 Build 1" gives 4.6.0. A first token without a dot leaves GLVersion unchanged.
        /// Needs a current GL context.
        /// </summary>
        private static void UpdateGlVersion()
        {
            string versionString = GL.GetString(StringName.Version);
            string[] versionStringArray = versionString.Split(' ');
            if (versionStringArray.Length > 0 && versionStringArray[0].Contains('.'))
            {
                GLVersion = new Version(versionStringArray[0]);
            }
        }
        
        static List<string> GLextensions = null;

        /// <summary>
        /// Loads the extension list on first use, which requires a current GL context at that time.
        /// Later calls search the cached list, which all instances share.
        /// </summary>
        public static bool SupportsGlExtension(string extension)
        {
            if (GLextensions == null)
                UpdateGlExtensionSupport();
            return GLextensions.Contains(extension);
        }

        private static void UpdateGlExtensionSupport()
        {
            if (GLVersion == null)
                UpdateGlVersion();
            GLextensions = new List<string>();
            // From version 3.0 on, extensions are read one by one with the indexed query; older
            // contexts return them as one space-separated string.
            if (GLVersion >= new Version(3, 0))
            {
                int n;
                GL.GetInteger(GetPName.NumExtensions, out n);

                for (int i = 0; i < n; i++)
                {
                    string name = GL.GetString(StringNameIndexed.Extensions, i);
                    GLextensions.Add(name);
                }
            }
            else
            {
                string extensions = GL.GetString(StringName.Extensions);
                string[] extensionsArray = extensions.Split(' ');
                foreach(string e in  extensionsArray)
                    GLextensions.Add(e);
            }  
        }

        /// <summary>
        /// Counts GL contexts seen. It increases whenever updateContextId finds its sentinel list
        /// missing, and it tags display lists queued by deletePlaylist.
        /// </summary>
        public static int context_id = 0;
        static int first_id = 0;
        /// <summary>
        /// Detects a context change with a sentinel display list. If first_id is not a list in the
        /// current context, context_id goes up and a new sentinel list holding only a LoadIdentity
        /// is compiled.
        /// </summary>
        private static void updateContextId()
        {
            if (!GL.IsList(first_id))
            {
                context_id++;
                first_id = GL.GenLists(1);
                GL.NewList(first_id, ListMode.Compile);
                eGl.LoadIdentity();
                GL.EndList();
            }
        }




        /// <summary>
        /// Spreads overlapping text rectangles apart. It measures each label with the font, then
        /// for 10 rounds compares every ordered pair, accumulates a push for each overlapping pair
        /// and applies all pushes at the end of the round. Labels are moved in place, so the
        /// returned list holds the same objects as v.
        /// </summary>
        List<PostString> organizeLabels(List<PostString> v)
        {
            List<PostString> ov = new List<PostString>(v.Count);
            foreach (PostString p in v)
            {
                p.calculateScreenRect(m_glf);
                ov.Add(p);
            }
            int nIters = 10;
            for (int l = 0; l < nIters; l++)
            {
                for (int i = 0; i < ov.Count; i++)
                {
                    for (int j = 0; j < ov.Count; j++)
                    {
                        if (ov[i] != ov[j])
                        {
                            // Any of these four tests means the rectangles are separated on one
                            // axis, so the pair does not overlap and is skipped.
                            if (ov[j].x0 > ov[i].x1) continue;
                            if (ov[j].y0 > ov[i].y1) continue;
                            if (ov[j].x1 < ov[i].x0) continue;
                            if (ov[j].y1 < ov[i].y0) continue;

                            PostString vi = ov[i];
                            PostString vj = ov[j];

                            // Only label i is pushed here; the pair is visited again with roles
                            // swapped, which pushes j the other way. The vertical strength 0.4 is
                            // four times the horizontal 0.1, so overlapping labels separate mainly
                            // vertically.
                            vi.dy += calculateDelta(vi.cy, vj.cy, vi.h, vj.h, 0.4f);
                            vi.dx += calculateDelta(vi.cx, vj.cx, vi.w, vj.w, 0.1f);

                        }
                    }
                }
                // Shifts are applied only after every pair has been checked, so all pairs in one
                // round see the same rectangles.
                foreach (var v1 in v)
                {
                    v1.applyDelta();
                }
            }
            return ov;
        }

        /// <summary>
        /// Returns how far label a moves along one axis: (mean extent - centre distance) *
        /// strength, negated when a lies before b. Centres 10 and 14 with extents 10 and 10 at
        /// strength 0.4 give (10 - 4) * 0.4 = 2.4, returned as -2.4 because 10 &lt; 14, so a moves
        /// away from b.
        /// </summary>
        private static float calculateDelta(float centera, float centerb, float ha, float hb, float strength)
        {
            float h = (ha + hb) / 2;
            float d0 = Math.Abs(centerb - centera);
            float dd = (h - d0) * strength;
            if (centera < centerb)
            {
                dd *= -1;
            }
            return dd;
        }

        /// <summary>
        /// Opens a point or line batch anchored at firstPoint. It pushes attributes and the matrix,
        /// translates to firstPoint relative to the camera target, turns off texturing and
        /// lighting, and sets point size and line width. Callers must pop both the matrix and the
        /// attributes afterwards, through DrawListEnd or directly.
        /// </summary>
        private void DrawListBegin(EVector3D firstPoint, float pointsize)
        {
            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LightingBit,
                eGl.AttributeMask.CurrentBit, eGl.AttributeMask.PointBit, eGl.AttributeMask.LineBit);

            eGl.PushMatrix();

            EVector3D T = firstPoint - Camera.TargetENZ_cm;
            eGl.glTranslate(T.x, T.y, T.z);
            eGl.DisableTexture2D();
            eGl.DisableLighting();
            eGl.PointSize(pointsize);
            eGl.LineWidth(pointsize);
        }
        bool bErrorMessageShown = false;
        /// <summary>
        /// Forwards only the first GL error this instance sees to the listener; once
        /// bErrorMessageShown is set, later errors are not forwarded. The id and optional message
        /// are appended, so the report shows where the check ran.
        /// </summary>
        public void CheckGraphicsError(uint id, string message = null)
        {
            string sError = eGl.SanityCheckOpenGL();

            if (sError != null && !bErrorMessageShown)
            {
                bErrorMessageShown = true;

                string sErrorID = sError + " (id=" + id + ")";

                if (message != null)
                {
                    sErrorID += "_" + message;
                }

                m_iGraphicsErrorListener?.OnGraphicsError(sErrorID);
            }
        }

        public interface IGraphicsErrorListener
        {
            void OnGraphicsError(string sDescription);
        }

        public IGraphicsErrorListener m_iGraphicsErrorListener;

        int[] m_aShadowTexture;
        public const int s_iAngleMax = 4095;

        public static eGl.GlTextureMap m_nShadowTextureName = new eGl.GlTextureMap();

        /// <summary>
        /// Orders queued commands for the worker threads. Nulls and commands that are not
        /// simpleWorkerThread sort last, followed by those without an execute object. Two DBNode
        /// jobs follow DBNode.loadPriorityCompareTo, and every other pair counts as equal.
        /// </summary>
        private class myThreadSorter : IComparer<Command>
        {
            public int Compare(Command x, Command y)
            {
                if (x == y) return 0;
                if (x == null) return 1;
                if (y == null) return -1;
                ECmdManager.simpleWorkerThread sx = x as ECmdManager.simpleWorkerThread, sy = y as ECmdManager.simpleWorkerThread;
                if (sx == null) return 1;
                if (sy == null) return -1;
                if (sx.executeObject == null)
                {
                    if (sy.executeObject == null) return 0;
                    return 1;
                }
                if (sy.executeObject == null) return -1;

                if (sx.executeObject.GetType() == typeof(DBNode) &&
                    sy.executeObject.GetType() == typeof(DBNode))
                {
                    return ((DBNode)sx.executeObject).loadPriorityCompareTo(((DBNode)sy.executeObject));
                }
                return 0;
            }
        }

        /// <summary>
        /// Stops the workers and drops the manager; later m_DrawCmds_Add calls then return without
        /// queuing.
        /// </summary>
        public void StopThread()
        {
            if(m_DrawCmds != null)
            {
              m_DrawCmds.stop();
            }
            m_DrawCmds = null;
            Console.WriteLine("exit was good");
        }

        /// <summary>
        /// Add a simple command to the manager machinery
        /// </summary>
        /// <param name="name">the name used for identification</param>
        /// <param name="sc">the simpleCommand delegate to be called</param>
        /// <param name="ob">the command parameter object</param>
        public void m_DrawCmds_Add(string name, simpleCommand sc, object ob)
        {
            // Reads the field once, so the null check and the Add use the same manager even if
            // StopThread clears the field in between.
            ECmdManager DrawCmds = m_DrawCmds;
            if (DrawCmds == null) return;
            DrawCmds.Add(name, sc, ob);
        }
        /// <summary>
        /// Installs the priority sorter and starts one worker per reported CPU, but never fewer
        /// than two.
        /// </summary>
        public void StartThread(ECmdManager drawCmds)
        {
            m_DrawCmds = drawCmds;
            int n = m_DrawCmds.nCpus();
            m_DrawCmds.sorterClass = new myThreadSorter();
            if (n < 2)
            {
                n = 2;
            }
            m_DrawCmds.start(n);
        }

        /// <summary>
        /// Starts a frame. Its attribute push is undone by the PopAttributes in EndRender, so the
        /// two must be paired. The context check runs first so context_id is current for the rest
        /// of the frame. Counters, messages and queues are cleared before any draw call of the
        /// frame adds to them.
        /// </summary>
        public void BeginRender()
        {
            // Drops labels collected in the previous frame that drawLabelClusters never consumed.
            labelClusterer = null;
            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.TextureBit,
                eGl.AttributeMask.CurrentBit, eGl.AttributeMask.PolygonBit,
                eGl.AttributeMask.ColorBufferBit);

            updateContextId();

            eGl.GlTextureMap.cleanup();

            buildStandardPlaylists();

            // Tube side count follows the circle-detail setting each frame.
            WGle.gle.numTubeSides = StaticPar.get_circle_detail();

            // Runs once per instance. It records the driver strings in the crash log and encodes
            // the version, so "4.6.0" becomes 460 and "3.3" becomes 330.
            if (m_nGLVersion == -1)
            {
                m_sGLVendor = eGl.GetVendor();
                m_sGLRenderer = eGl.GetRenderer();

                m_sGLVersion = eGl.GetVersion();

                ECrashLog.AddKeyVal("Graphics Vendor", m_sGLVendor);
                ECrashLog.AddKeyVal("Graphics Renderer", m_sGLRenderer);
                ECrashLog.AddKeyVal("Graphics Version", m_sGLVersion);

                string[] parts = m_sGLVersion.Split('.');

                // The shared extension list is filled here if the version has not been parsed yet,
                // which also sets GLVersion.
                if(GLVersion == null)
                {
                    UpdateGlExtensionSupport();
                }

                m_nGLVersion = 0;

                // Each of the first three dot-separated parts adds one decimal digit. A part that
                // does not parse as an integer (such as "0 Build") counts as 0, and so does a
                // missing part.
                for (int i = 0; i < 3; i++)
                {
                    m_nGLVersion *= 10;
                    if (i < parts.Length)
                    {
                        int nPart = 0;
                        Int32.TryParse(parts[i], out nPart);
                        m_nGLVersion += nPart;
                    }
                }


            }

            eGl.DefaultState();

            if (StaticPar.m_bPointSmooth)
            {
                eGl.EnablePointSmooth();
            }
            else
            {
                eGl.DisablePointSmooth();
            }

            // Clears the per-file raw point stats under the same lock that AddRawPointsDrawn uses.
            lock (m_vRawFileRecords)
            {

                for (int i = 0, nCount = m_vRawFileRecords.Count; i < nCount; i++)
                {
                    m_vRawFileRecords[i].reset();
                }
            }

            // Opposite extremes, so the first raw point z values seen this frame replace both
            // bounds.
            DynamicPar.m_dRawPointsZ0 = Int32.MaxValue;
            DynamicPar.m_dRawPointsZ1 = Int32.MinValue;

            DynamicPar.m_nNumNodesDrawn = 0;
            DynamicPar.m_nNumCullsIgnored = 0;

            DynamicPar.m_nNumRawPointsDrawn = 0;
            DynamicPar.m_nNumRawPointsChecked = 0;
            DynamicPar.m_nNumOcNodesDrawn = 0;
            DynamicPar.m_nNumShadowNodesDrawn = 0;
            DynamicPar.m_bCameraMoving = Camera.IsMoving();

            m_sDebugMessage = "";
            m_sMessage = "";

            AddDebugMessage("FRAME " + DynamicPar.m_nFrameCount);
            // Every 30th frame, FPS = 30 / seconds since the last update, so 30 frames in 0.5 s
            // give 60. Between updates, the previous value is reported.
            int FPSERSIZE = 30;
            if (DynamicPar.m_nFrameCount % FPSERSIZE == 0)
            {
                TimeSpan dt = DateTime.Now - fpsTime;
                fpsTime = DateTime.Now;
                fps = FPSERSIZE / dt.TotalSeconds;
            }

            AddDebugMessage("FPS " + fps.ToString("F1"));
            if (ShowFPS)
            {
                AddMessage("FPS " + fps.ToString("F1"));
            }

            m_nParentClipCode = ECamera.ClipCode.Intersecting;
            m_nSewsInFrame = 0;

            m_vShadowObjects.Clear();
            m_vPostStrings.Clear();

            m_TimeTaker.BeginFrame(DynamicPar.m_nFrameCount);

            for (int i = 0; i < DynamicPar.m_vClipCodeCounts.Length; i++)
            {
                DynamicPar.m_vClipCodeCounts[i] = 0;
            }

            // With fog or a solid background, the frame is cleared to a flat color: the fog color
            // wins over the solid color, which wins over the sky dome's color. Otherwise the sky
            // dome is rendered as the background.
            if (StaticPar.Fog ||
                StaticPar.m_bSolidBackground)
            {
                byte[] rgb = m_skydome.SkyBackgroundColor;

                float[] c = new float[]{ ((float)rgb[0]) / 255, ((float)rgb[1]) / 255, ((float)rgb[2]) / 255};
                if (StaticPar.m_bSolidBackground)
                {
                    c[0] = (float)((double)StaticPar.BackgroundColor.R / 255.0D);
                    c[1] = (float)((double)StaticPar.BackgroundColor.G / 255.0D);
                    c[2] = (float)((double)StaticPar.BackgroundColor.B / 255.0D);
                }
                if(StaticPar.Fog)
                {
                    c = StaticPar.m_aFogColor;
                }
                eGl.Clear(c);
            }
            else
            {
                m_skydome.Render(m_Camera);
            }

            // The camera sets up its matrices first; then the front face is set to clockwise and
            // stencil testing is enabled for the rest of the frame. EndRender reads the stencil
            // buffer under the mouse.
            m_Camera.PrepareRender(this);           
            GL.FrontFace(FrontFaceDirection.Cw);

            eGl.EnableStencilTest();
        }


        /// <summary>
        /// Draws a labelled grid in the x-z plane after rotating by the camera's heading. The frame
        /// is P high (window height converted to cm at the target, times profileGridSize) and Q = P
        /// * aspect wide, centred on the target. Horizontal lines use a nice step near P / 15;
        /// vertical lines use a nice step near Q / 15.
        /// </summary>
        public void DrawProfileGrid()
        {
            EVector3D T0 = m_Camera.TargetENZ_cm;
            eGl.PushAttributes(eGl.AttributeMask.LineBit);
            eGl.PushMatrix();

            eGl.Rotate(-m_Camera.ZAngle_deg, 0, 0, 1.0d);
            double S = m_Camera.m_nWindowSizeX_px * 1.0 / m_Camera.m_nWindowSizeY_px;
            double P = m_Camera.LogicSize_cm(m_Camera.m_nWindowSizeY_px, m_Camera.TargetENZ_cm) * StaticPar.profileGridSize;
            double Q = P * S;
            double Y0 = 0;
            double Z0 = (T0.z);
            double X0 = (Q / 2);
            double Y1 = (P / 2);
            double Z00 = Z0 - Y1;
            double Z11 = Z0 + Y1;
            double Y00 = Y0 - X0;
            double Y11 = Y0 + X0;
            // Text size is 12 * CameraDistance_cm / Camera.k, so it grows in proportion to the
            // camera distance.
            double textSize = 12 * m_Camera.CameraDistance_cm / m_Camera.k;

            eGl.LineWidth(2);
            eGl.glColor(255, 255, 255);
            eGl.BeginLineLoop();
            eGl.glVertex(-X0, 0, -Y1);
            eGl.glVertex(-X0, 0, Y1);
            eGl.glVertex(X0, 0, Y1);
            eGl.glVertex(X0, 0, -Y1);
            eGl.End();
            eGl.LineWidth(1.5f);

            double GLOBALConversionFactor = GlobalUnitScheme.GetXYUnitScale();

            double QQQQQ = (P / 15);
            double SSSSSI = Geometry.FindNiceStep(QQQQQ, GLOBALConversionFactor);
            double SSSSSJ = Geometry.FindNiceStep((QQQQQ) * Q / P, GLOBALConversionFactor);
            eGl.glColor(200, 200, 200);
            double angle_deg = m_Camera.PositiveUp ? 180 : 0;

            // Starts at the multiple of the step nearest the target height, then steps outward by
            // i steps on both sides. Lines outside Z00..Z11 are counted, and the search ends after
            // two misses or 100 steps.
            double ZZ0 = Math.Round(Z0 / SSSSSI) * SSSSSI;
            double cnt = 0;
            for (int i = 0; i < 100 && cnt < 2; i++)
            {
                for (int s = -1; s <= 1; s += 2)
                {
                    double ZZ = ZZ0 + s * i * SSSSSI;
                    if (Z00 <= ZZ && ZZ <= Z11)
                    {
                        eGl.BeginLines();
                        eGl.glVertex(-X0, 0, ZZ - Z0);
                        eGl.glVertex(X0, 0, ZZ - Z0);
                        eGl.End();
                        // Labels convert the cm value to metres (* 0.01) and then scale it by
                        // GLOBALConversionFactor.
                        double VVV = ZZ * 0.01 * GLOBALConversionFactor;
                        eGl.DrawString(X0, 0, ZZ - Z0, "" + VVV, 0, angle_deg, textSize
                            , textSize, eGl.xAlign.Left, eGl.yAlign.Middle);
                    }
                    else
                    {
                        cnt++;
                    }
                    if (i == 0)
                        break;//prevents drawing twice
                }
            }

            // Vertical lines repeat the same search around 0 across the width Y00..Y11.
            double YY0 = Math.Round(Y0 / SSSSSJ) * SSSSSJ;
            cnt = 0;
            for (int i = 0; i < 100 && cnt < 2; i++)
            {
                for (int s = -1; s <= 1; s += 2)
                {
                    double YY = YY0 + s * i * SSSSSJ;
                    if (Y00 <= YY && YY <= Y11)
                    {
                        eGl.BeginLines();
                        eGl.glVertex(YY, 0, Z00 - Z0);
                        eGl.glVertex(YY, 0, Z11 - Z0);
                        eGl.End();
                        double VVV = YY * 0.01 * GLOBALConversionFactor;
                        // Only lines at an even step count from the centre get a label along the
                        // bottom edge.
                        if (i % 2 == 0)
                            eGl.DrawString(YY, 0, Z00 - Z0, "" + VVV, 0, angle_deg, textSize,
                                textSize, eGl.xAlign.Middle, eGl.yAlign.Bottom);
                    }
                    else
                    {
                        cnt++;
                    }
                    if (i == 0)
                        break;//prevents drawing twice
                }
            }


            eGl.PopMatrix();
            eGl.PopAttributes();
        }

        /// <summary>
        /// Pixel sizes for the mouse hit distance and for manipulator spheres; static, so they
        /// apply to all views.
        /// </summary>
        public static double mouseTouchDistance_px = 10;
        public static double manipSphereSize_px = 12;




        /// <summary>
        /// Queues a display list for deletion as a (context, id) pair in one flat list. Deletion
        /// happens in EndRender through playlistCleanup, in whichever context is current then.
        /// </summary>
        public static void deletePlaylist(int context, int id)
        {
            lock (m_deleteablePlaylists)
            {
                m_deleteablePlaylists.Add(context);
                m_deleteablePlaylists.Add(id);
            }
        }
        static List<int> m_deleteablePlaylists = new List<int>();
        /// <summary>
        /// Deletes every queued list whose context tag equals the current context_id, then empties
        /// the queue, so entries for other contexts are dropped without being deleted.
        /// </summary>
        static void playlistCleanup()
        {
            lock (m_deleteablePlaylists)
            {
                int i = 0;
                while (i < m_deleteablePlaylists.Count)
                {
                    int ctx = m_deleteablePlaylists[i++];
                    int pl = m_deleteablePlaylists[i++];
                    if (ctx == context_id)
                    {
                        eGl.DeleteList(pl);
                    }
                }
                m_deleteablePlaylists.Clear();
            }
        }

		/// <summary>
		/// Draws a bracket-shaped range arrow between p0 and p3: down from p0 to a level below the
		/// lower point, across to below p3 with an arrowhead, then up to p3. Nothing is drawn
		/// unless both points lie inside the view frustum.
		/// </summary>
		public void drawRangeArrow(EVector3D p0,EVector3D p3)
        {
            if (p0 == null) return;
            if (p3 == null) return;
            EVector3D [] points  = new EVector3D[2];
            points[0] = p0;
            points[1] = p3;
            var v = Camera.getFrustumPlanesClipCode(points, null);
            if (v != ECamera.ClipCode.Inside) return;
            EVector3D o= Camera.TargetENZ_cm;
			eGl.PushMatrix();
			// wpix is 100 px expressed in cm at p0; the bracket's horizontal run sits that far
			// below the lower of the two points.
			double wpix = Camera.LogicSize_cm(100, p0);
			double z = Math.Min(p0.z, p3.z)-wpix;
			EVector3D _p0= new EVector3D(p0);
			EVector3D _p3 = new EVector3D(p3);
			_p0.z = z;
			_p3.z = z;
			eGl.BeginLineStrip();
            eGl.glVertex(p0.x - o.x, p0.y - o.y, p0.z - o.z);
            eGl.glVertex(_p0.x -o.x, _p0.y -o.y, _p0.z -o.z);
            eGl.glVertex(_p3.x -o.x, _p3.y -o.y, _p3.z -o.z);
            EVector3D dir = _p3 - _p0;
            dir.normalize(1);

            double aSize = Camera.LogicSize_cm(20, _p3);

            // With camera tilt under 45 degrees, the head opens horizontally (side = dir x up).
            // Otherwise side is recomputed as side x dir, which lies in the vertical plane through
            // dir.
            bool canSeeEverything = Math.Abs(Camera.XAngle_deg) < 45;
            EVector3D arrow;			
			EVector3D side = null;
            {
                side = dir.cross(new EVector3D(0,0,1));
            }
            if (canSeeEverything)
            {
                
                // The head has two barbs, aSize (20 px at _p3) back from the tip and aSize / 2 to
                // either side, and then returns to the tip.
                arrow = _p3 - dir * aSize + side * aSize * 0.5;
                eGl.glVertex(arrow.x - o.x, arrow.y - o.y, arrow.z - o.z);

                arrow = _p3 - dir * aSize - side * aSize * 0.5;
                eGl.glVertex(arrow.x - o.x, arrow.y - o.y, arrow.z - o.z);

                arrow = _p3;
                eGl.glVertex(arrow.x - o.x, arrow.y - o.y, arrow.z - o.z);
            }
            else
            {                
                side = side.cross(dir);
                arrow = _p3 - dir * aSize + side * aSize *0.5;
                eGl.glVertex(arrow.x - o.x, arrow.y - o.y, arrow.z - o.z);

                arrow = _p3 - dir * aSize - side * aSize *0.5;
                eGl.glVertex(arrow.x - o.x, arrow.y - o.y, arrow.z - o.z);

                arrow = _p3;
                eGl.glVertex(arrow.x - o.x, arrow.y - o.y, arrow.z - o.z);
            }

            // The strip ends by climbing from below p3 back to p3 itself.
            eGl.glVertex(p3.x - o.x, p3.y - o.y, p3.z - o.z);
            eGl.End();
            eGl.PopMatrix();
            
        }

        LabelClusterer labelClusterer;
        /// <summary>
        /// Collects a label for clustering this frame; the text and color callbacks are stored, not
        /// called here. The collector is created on demand and discarded by BeginRender and after
        /// drawLabelClusters.
        /// </summary>
        public void DrawStringClustered(EVector3D p_cm, Func<string> getTextFunc, Func<Color> getTextColorFunc = null, Func<Color> getBackgroundColorFunc = null, int yalignment = 2)
        {
            if (labelClusterer == null)
                labelClusterer = new LabelClusterer();

            labelClusterer.add(p_cm, getTextFunc, getTextColorFunc, getBackgroundColorFunc, yalignment);
        }

        /// <summary>
        /// Draws and discards the collected labels, so a second call in the same frame draws
        /// nothing.
        /// </summary>
        public void drawLabelClusters()
        {
            if (labelClusterer == null)
                return;
            
            labelClusterer.DrawGL(this);
            labelClusterer = null;
        }


        /// <summary>
        /// Sizes the sphere in pixels: manipSphereSize_px * size_scale is converted to cm at pos,
        /// so the sphere keeps the same screen size at any distance. This overload also sets the
        /// color and restores it afterwards.
        /// </summary>
        public void DrawSphereManip(EVector3D pos, double size_scale, Color c)
        {
            if (pos == null) return;
            double myDistance = Camera.LogicSizeFast_cm(manipSphereSize_px * size_scale, pos);

            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
	        eGl.glColor(c);
	        DrawSphere(pos, Camera.TargetENZ_cm, myDistance);
            eGl.PopAttributes();
        }
        public void DrawSphereManip(EVector3D pos, double size_scale = 1)
        {
            if (pos == null) return;
            double myDistance = Camera.LogicSizeFast_cm(manipSphereSize_px * size_scale, pos);
            DrawSphere(pos, Camera.TargetENZ_cm, myDistance);
        }

        public void DrawSphere(EVector3D p_cm, double dSize_cm, Color c)
        {
            DrawSphere(p_cm, Camera.TargetENZ_cm, c, dSize_cm);
        }

        /// <summary>
        /// Translates by p - o before drawing; with o null, the sphere is drawn at the current
        /// origin and p only guards against null.
        /// </summary>
        public void DrawSphere(EVector3D p, EVector3D o, double dSize_cm)
        {
            if (p == null) return;
			eGl.PushMatrix();
            if (o != null)
            {
                eGl.glTranslate(p.x - o.x, p.y - o.y, p.z - o.z);
            }
            DrawSphere(dSize_cm);
			eGl.PopMatrix();			
        }
        public void DrawSphere(EVector3D p, EVector3D o, Color col, double dSize_cm)
        {
            eGl.PushMatrix();
            if (o != null)
            {
                eGl.glTranslate(p.x - o.x, p.y - o.y, p.z - o.z);
            }

            eGl.glColor(col);
            DrawSphere(dSize_cm);
            eGl.PopMatrix();
        }

        /// <summary>
        /// Draws a test sphere of radius 100 spanning latitudes -70 to +70 degrees, with 60 slices
        /// and 20 stacks per hemisphere, plus a white line along each face normal. Points, normals
        /// and face centres are cached in fields and rebuilt when Slices or Stacks differ from
        /// nPointsUsed and nBandsUsed.
        /// </summary>
        public void DrawSphereNoGlu()
        {
            double Radius = 70, toR = 0.0174532925199433d;
            int Slices = 60, Stacks = 20;
            bool bRecalc = Slices != nPointsUsed || Stacks != nBandsUsed;
            int QUADS = Slices * Stacks * 2;
            // 41 rings (j = -20..20) of 61 points each, with the seam point repeated, give 2501
            // points; 60 x 40 faces give 2400 quads.
            int NP = (Slices + 1) * (2 * Stacks + 1);
            if (bRecalc)
            {
                points = new double[NP * 3];
                int ip = 0;
                for (int j = -Stacks; j <= Stacks; j++)
                {
                    // Latitude steps by 70 / 20 = 3.5 degrees per stack and is converted to
                    // radians.
                    double LAT = j * Radius / Stacks;
                    LAT *= toR;
                    double h = 100 * Math.Sin(LAT);
                    double r = 100 * Math.Cos(LAT);

                    for (int i = 0; i <= Slices; i++)
                    {
                        double x = -r * Math.Sin(2 * Math.PI * i / Slices);
                        double y = r * Math.Cos(2 * Math.PI * i / Slices);
                        points[ip++] = x;
                        points[ip++] = y;
                        points[ip++] = h;
                    }



                }
                normals = new EVector3D[QUADS];
                facecenters = new EVector3D[QUADS];
                int iq = 0;
                for (int j = 0; j < Stacks * 2; j++)
                {
                    for (int i = 0; i < Slices; i++)
                    {
                        // Quad corners lie in ring j and ring j + 1. Rings have Slices + 1 points,
                        // so i + 1 never wraps.
                        int i00 = i + (j) * (Slices + 1);
                        int i10 = i + 1 + (j) * (Slices + 1);
                        int i11 = i + 1 + (j + 1) * (Slices + 1);
                        int i01 = i + (j + 1) * (Slices + 1);

                        EVector3D a = new EVector3D(points[i00 * 3], points[i00 * 3 + 1], points[i00 * 3 + 2]);
                        EVector3D b = new EVector3D(points[i10 * 3], points[i10 * 3 + 1], points[i10 * 3 + 2]);
                        EVector3D c = new EVector3D(points[i11 * 3], points[i11 * 3 + 1], points[i11 * 3 + 2]);
                        EVector3D d = new EVector3D(points[i01 * 3], points[i01 * 3 + 1], points[i01 * 3 + 2]);

                        // The face normal is the cross product of the two diagonals; the line from
                        // the face centre to centre plus normal is drawn later.
                        normals[iq] = (c - a).cross(d - b);
                        facecenters[iq] = (a + b + c + d) * 0.25;
                        normals[iq].normalize(5);

                        iq++;
                    }
                }
            }
            int iq2 = 0;
            eGl.BeginQuads();
            for (int j = 0; j < Stacks * 2; j++)
            {
                for (int i = 0; i < Slices; i++)
                {
                    int i00 = i + (j) * (Slices + 1);
                    int i10 = i + 1 + (j) * (Slices + 1);
                    int i11 = i + 1 + (j + 1) * (Slices + 1);
                    int i01 = i + (j + 1) * (Slices + 1);
                    eGl.glNormal(normals[iq2]);

                    eGl.glVertex(points[i00 * 3], points[i00 * 3 + 1], points[i00 * 3 + 2]);
                    eGl.glVertex(points[i10 * 3], points[i10 * 3 + 1], points[i10 * 3 + 2]);
                    eGl.glVertex(points[i11 * 3], points[i11 * 3 + 1], points[i11 * 3 + 2]);
                    eGl.glVertex(points[i01 * 3], points[i01 * 3 + 1], points[i01 * 3 + 2]);
                    iq2++;

                }
            }
            eGl.End();

            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.CurrentBit);
            eGl.DisableLighting();
            eGl.glColor(255, 255, 255);

            // Normals are drawn unlit in white so they stand out from the lit faces.
            eGl.BeginLines();

            for (int q = 0; q < QUADS; q++)
            {
                EVector3D fc = facecenters[q];
                EVector3D fcn = facecenters[q] + normals[q];
                eGl.glVertex(fc.x, fc.y, fc.z);
                eGl.glVertex(fcn.x, fcn.y, fcn.z);
            }
            eGl.End();
            eGl.PopAttributes();


        }

        /// <summary>
        /// With the flag set, z is divided by Camera.ZScale first, so the sphere looks round even
        /// when the camera stretches the vertical axis.
        /// </summary>
        public void DrawSphere(double dSize_cm, bool roundEvenIfCameraIsScaled)
        {
            if (roundEvenIfCameraIsScaled)
            {
                eGl.PushMatrix();
                eGl.Scale(1, 1, 1.0 / Camera.ZScale);
                DrawSphere(dSize_cm);
                eGl.PopMatrix();
                return;
            }

            DrawSphere(dSize_cm);
        }


        /// <summary>
        /// Scales the unit-diameter sphere list recorded by buildStandardPlaylists, so dSize_cm is
        /// the diameter. The list must already be built, which BeginRender does.
        /// </summary>
        public void DrawSphere(double dSize_cm)
        {
            eGl.PushMatrix();
            eGl.Scale(dSize_cm, dSize_cm, dSize_cm);


            m_nListSphere.play();
            eGl.PopMatrix();
        }

        /// <summary>
        /// The same list scaled per axis, giving an ellipsoid whose three diameters are the
        /// arguments.
        /// </summary>
        public void DrawSphere(double dMajorAxisSize_cm, double dMinorAxisSize_cm, double dHeightAxisSize_cm)
        {
            eGl.PushMatrix();
            eGl.Scale(dMajorAxisSize_cm, dMinorAxisSize_cm, dHeightAxisSize_cm);

            m_nListSphere.play();
            eGl.PopMatrix();

        }
        /// <summary>
        /// By default it uses the circle detail from StaticPar and half as many belts. Halving the
        /// size turns the diameter into the radius that DrawSphereNoGlu takes.
        /// </summary>
        public void DrawSphere_NoList(double dSize_cm, int belts = -1, int circlePoints = -1)
        {
            if (circlePoints == -1)
                circlePoints = StaticPar.get_circle_detail();
            if (belts == -1)
                belts = circlePoints / 2;

            DrawSphereNoGlu(dSize_cm * 0.5, belts, circlePoints);


        }
        double[] points;
        EVector3D[] normals;
        EVector3D[] facecenters;
        int nPointsUsed = 0;
        int nBandsUsed = 0;

        /// <summary>
        /// Draws a sphere of radius r directly as quad strips, one strip per loop step joining two
        /// neighbouring latitude circles. Each vertex gets the unit normal of its direction from
        /// the centre.
        /// </summary>
        public void DrawSphereNoGlu(double r, int belts, int circlePoints)
        {
            double PI = Math.PI;
            for (int i = 0; i <= belts; i++)
            {
                double lat0 = PI * (-0.5 + (double)(i - 1) / belts);
                double z0 = Math.Sin(lat0);
                double zr0 = Math.Cos(lat0);

                double lat1 = PI * (-0.5 + (double)(i) / belts);
                double z1 = Math.Sin(lat1);
                double zr1 = Math.Cos(lat1);


                eGl.BeginQuadStrip();
                for (int j = 0; j <= circlePoints; j++)
                {
                    double lng = 2 * PI * (j - 1) / circlePoints;
                    double x = Math.Cos(lng);
                    double y = Math.Sin(lng);
                    eGl.Normal(x * zr1, y * zr1, z1);
                    eGl.glVertex(r * x * zr1, r * y * zr1, r * z1);
                    eGl.Normal(x * zr0, y * zr0, z0);
                    eGl.glVertex(r * x * zr0, r * y * zr0, r * z0);

                }
                eGl.End();
            }




        }
        /// <summary>
        /// Undoes DrawListBegin and then checks for a pending GL error.
        /// </summary>
        private void DrawListEnd()
        {
            eGl.PopMatrix();
            eGl.PopAttributes();
            eGl.CheckOpenGLError();
        }
        /// <summary>
        /// Draws line strips from a flat list in which a strip ends at a later vertex equal to its
        /// first vertex; the next vertex then starts a new strip. Points are scaled, shifted
        /// relative to the camera target and lifted along the up direction by 0.1% of the camera
        /// distance, 5 cm at 5000 cm.
        /// </summary>
        public void DrawPolyline(List<EVector3D> loops, double scale = 1)
        {
            var t = Camera.TargetENZ_cm;


            double zOffset = Camera.CameraDistance_cm * 1e-3 * Camera.GetUpDirection();
            EVector3D p0 = null;
            foreach(var v in loops)
            {
                bool next = v.equalTo(p0);
                if(p0 == null)
                {
                    p0 = v;
                    eGl.BeginLineStrip();
                   
                }
                // Vertices with z at Int32.MinValue are skipped inside the strip rather than
                // breaking it.
                if (v.z > Int32.MinValue) eGl.glVertex(v.x * scale - t.x, v.y * scale - t.y, v.z * scale- t.z+zOffset);
                if (next)
				{
                    eGl.End();
                    p0 = null;
                }       
            }
            if(p0 != null)
            {
                eGl.End();
            }
        }
        /// <summary>
        /// Draws packed integer XYZ triples at offset, relative to the camera target, as 3 px
        /// points in col.
        /// </summary>
        public void DrawPointList(int[] points_XYZ, EVector3D offset, GLPlayList playlist, Color col)
        {
            if (points_XYZ == null) return;
            if (points_XYZ.Length == 0) return;


            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LightingBit,
                eGl.AttributeMask.CurrentBit, eGl.AttributeMask.PointBit);

            eGl.PushMatrix();

            EVector3D T = offset - Camera.TargetENZ_cm;
            eGl.glTranslate(T.x, T.y, T.z);
            eGl.glColor(col);
            eGl.DisableTexture2D();
            eGl.DisableLighting();
            eGl.PointSize(3);
            // Playlist handling shared by the point-list overloads: with no playlist the points
            // are submitted directly, an unrecorded playlist records them, and a recorded one
            // skips submission and is only played. A recorded playlist therefore keeps showing its
            // old points until the caller clears it.
            bool bPlaylist = true;
            if (playlist != null)
            {
                if (!playlist.isRecorded())
                {
                    playlist.beginRecord();
                }
                else
                {
                    bPlaylist = false;
                }
            }

            if (bPlaylist)
            {
                eGl.DrawVertexArray(points_XYZ);
            }

            if (bPlaylist && playlist != null)
            {
                playlist.endRecord();
            }

            if (playlist != null)
            {
                playlist.play();
            }

            eGl.PopMatrix();
            eGl.PopAttributes();
        }

        /// <summary>
        /// Draws the points as one line strip, with coordinates sent as offsets from the first
        /// point, and closes the DrawListBegin push itself.
        /// </summary>
        public void DrawLineStripList(List<EVector3D> points_cm, Color col, float pointsize = 3)
        {
            if (points_cm== null) return;
            if (points_cm.Count == 0) return;

            DrawListBegin(points_cm[0], pointsize);
            eGl.glColor(col);
            eGl.BeginLineStrip();
            foreach(EVector3D p in points_cm)
                eGl.glVertex(p - points_cm[0]);
            eGl.End();
            eGl.PopMatrix();
            eGl.PopAttributes();
        }

        /// <summary>
        /// Follows the same playlist rules as the array overload; vertices are offsets from the
        /// first point, which DrawListBegin translates to.
        /// </summary>
        public void DrawPointList(List<EVector3D> points_cm, GLPlayList playlist, Color col, float pointsize = 3)
        {
            if (points_cm == null) return;
            if (points_cm.Count == 0) return;

            DrawListBegin(points_cm[0], pointsize);
            eGl.glColor(col);
            bool bPlaylist = true;
            if (playlist != null)
            {
                if (!playlist.isRecorded())
                {
                    playlist.beginRecord();
                }
                else
                {
                    bPlaylist = false;
                }
            }

            if (bPlaylist)
            {
                eGl.BeginPoints();
                foreach (EVector3D p in points_cm)
                    eGl.glVertex(p - points_cm[0]);
                eGl.End();
            }

            if (bPlaylist && playlist != null)
            {
                playlist.endRecord();
            }

            if (playlist != null)
            {
                playlist.play();
            }

            eGl.PopMatrix();
            eGl.PopAttributes();
        }
        /// <summary>
        /// With per-point colors, the points are only submitted when colorList has exactly one
        /// color per point; otherwise a playlist that is recording ends up empty.
        /// </summary>
        public void DrawPointList(List<EVector3D> points_cm, GLPlayList playlist, List<Color> colorList, float pointsize = 3)
        {
            if (points_cm == null) return;
            if (points_cm.Count == 0) return;

            DrawListBegin(points_cm[0], pointsize);
            bool bPlaylist = true;
            if (playlist != null)
            {
                if (!playlist.isRecorded())
                {
                    playlist.beginRecord();
                }
                else
                {
                    bPlaylist = false;
                }
            }
            int j = 0;
            if (bPlaylist && points_cm.Count == colorList.Count)
            {
                eGl.BeginPoints();
                foreach (EVector3D p in points_cm)
                {
                    eGl.glColor(colorList[j]);
                    eGl.glVertex(p - points_cm[0]);
                    j++;
                }
                eGl.End();
            }

            if (bPlaylist && playlist != null)
            {
                playlist.endRecord();
            }

            if (playlist != null)
            {
                playlist.play();
            }

            eGl.PopMatrix();
            eGl.PopAttributes();
        }
        /// <summary>
        /// Draws two point sets in col1 and col2 from one anchor: the first point of points_cm, or
        /// of otherPoints_cm when the first list is empty. otherPoints_cm is only submitted when
        /// points_cm is non-empty, and its offsets are taken from points_cm[0].
        /// </summary>
        public void DrawPointList(List<EVector3D> points_cm, List<EVector3D> otherPoints_cm, GLPlayList playlist, Color col1, Color col2)
        {
            if ((points_cm == null || points_cm.Count == 0) && (otherPoints_cm == null || otherPoints_cm.Count == 0)) return;

            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LightingBit,
                eGl.AttributeMask.CurrentBit, eGl.AttributeMask.PointBit);

            eGl.PushMatrix();
            EVector3D T = null;

            if (points_cm != null && points_cm.Count != 0)
            {
                T = (points_cm[0] - Camera.TargetENZ_cm);
            }
            else if (otherPoints_cm != null && otherPoints_cm.Count != 0)
            {
                T = (otherPoints_cm[0] - Camera.TargetENZ_cm);
            }

            if (T == null) return;

            eGl.glTranslate(T.x, T.y, T.z);
            eGl.DisableTexture2D();
            eGl.DisableLighting();
            eGl.PointSize(3);
            bool bPlaylist = true;
            if (playlist != null)
            {
                if (!playlist.isRecorded())
                {
                    playlist.beginRecord();
                }
                else
                {
                    bPlaylist = false;
                }
            }

            if (bPlaylist)
            {
                eGl.BeginPoints();
                eGl.glColor(col1);

                if (points_cm != null && points_cm.Count != 0)
                {
                    foreach (EVector3D p in points_cm)
                        eGl.glVertex(p - points_cm[0]);
                }

                eGl.glColor(col2);

                if (otherPoints_cm != null && points_cm != null && points_cm.Count != 0)
                {
                    foreach (EVector3D p in otherPoints_cm)
                        eGl.glVertex(p - points_cm[0]);
                }

                eGl.End();
            }

            if (bPlaylist && playlist != null)
            {
                playlist.endRecord();
            }

            if (playlist != null)
            {
                playlist.play();
            }

            eGl.PopMatrix();
            eGl.PopAttributes();
        }
        /// <summary>
        /// Passes a zero origin, so from and to are used as they stand instead of being shifted by
        /// the camera target.
        /// </summary>
        public void DrawArrowStatic(EVector3D from, EVector3D to)
        {
            DrawArrow(from, to, new EVector3D(0, 0, 0));
        }
        public void DrawArrow(EVector3D from, EVector3D to, byte rrr, byte ggg, byte bbb)
        {
            eGl.glColor(rrr, ggg, bbb);
            DrawArrow(from, to);
        }
        public void DrawArrow(EVector3D from, EVector3D to)
        {
            DrawArrow(from, to, Camera.TargetENZ_cm);
            
        }
        /// <summary>
        /// Builds a solid arrow at to. It translates to the tip, rotates by the heading of the
        /// horizontal direction and the elevation asin(dz / length), then steps along local -z
        /// drawing the head cones and the shaft. The head is 20 px long measured at the tip; the
        /// shaft radius is 3 px at whichever end gives the larger size.
        /// </summary>
        private void DrawArrow(EVector3D from, EVector3D to, EVector3D t)
        {
            double scaleFrom = Camera.LogicSizeFast_cm(1, from);
            double scaleTo = Camera.LogicSizeFast_cm(1, to);
            double multiplyer = 3;
            double scale = 20;
            EVector3D osa = to - from;
            double l = osa.len();
            double arrowSize = scaleTo * scale;
            double cilinderSize = Math.Max(scaleFrom, scaleTo) * multiplyer;
            int SEGMENTS = 20;
            double arrowLenght = arrowSize / 3;
            double headLenght = arrowSize * 0.2;

            eGl.PushMatrix();
            eGl.glTranslate(to - t);

            eGl.Rotate(-90, 1, 0, 0);
            eGl.Rotate(new EVector2D(to - from).hat().anglexDEG() + 180 , 0, -1, 0);

            eGl.Rotate((180.0 / Math.PI) * Math.Asin(osa.z / l), 1, 0, 0);

            CameraLightBeg();
            eGl.PushMatrix();
            eGl.glTranslate(0, 0, -arrowSize);
            eGl.DrawCylinder(arrowLenght, 0, arrowSize, SEGMENTS, false);
            eGl.glTranslate(0, 0, -headLenght);
            eGl.DrawCylinder(0, arrowLenght, headLenght, SEGMENTS, false);
            eGl.glTranslate(0, 0, -(l - arrowSize - headLenght));
            eGl.DrawCylinder(cilinderSize, cilinderSize, l - arrowSize, SEGMENTS, false);
            eGl.DrawCylinder(0, cilinderSize, 0, SEGMENTS, false);
            eGl.PopMatrix();
            CameraLightEnd();

            eGl.PopMatrix();
        }
        /// <summary>
        /// Draws a line arrow with its tip at the origin and its tail dSize along z; the barbs
        /// reach 10% of the length along z and sideways. z is multiplied by the camera's up
        /// direction, so the arrow flips with it.
        /// </summary>
        public void DrawArrow(double dSize)
        {
            eGl.PushMatrix();
            double dSizeInMeters = dSize / 100;
            eGl.Scale(dSizeInMeters, dSizeInMeters, dSizeInMeters * Camera.GetUpDirection());


            // Recorded once in unscaled units; the scale set above applies each time it plays.
            if (!arrowPlaylist.isRecorded())
            {
                arrowPlaylist.beginRecord();
                eGl.BeginLines();
                eGl.glVertex(0.0f, 0.0f, 0.0f);
                eGl.glVertex(0.0f, 0.0f, 100.0f);

                eGl.glVertex(0.0f, 0.0f, 0.0f);
                eGl.glVertex(-10.0f, 0.0f, 10.0f);

                eGl.glVertex(0.0f, 0.0f, 0.0f);
                eGl.glVertex(10.0f, 0.0f, 10.0f);

                eGl.glVertex(0.0f, 0.0f, 0.0f);
                eGl.glVertex(0.0f, -10.0f, 10.0f);

                eGl.glVertex(0.0f, 0.0f, 0.0f);
                eGl.glVertex(0.0f, 10.0f, 10.0f);				
                eGl.End();

                arrowPlaylist.endRecord();
            }
            arrowPlaylist.play();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Records the cube once per size: a new dSize_cm clears and rerecords the list, and the
        /// same size replays it. RELIST is fixed at 1, so the direct-drawing branch is not taken.
        /// </summary>
        public void DrawLightenedCube(double dSize_cm)
        {

            int RELIST = 1;
            float r = (float)(dSize_cm / 2);
            if (RELIST != 0)
            {
                if (m_dListCubeSize_cm != dSize_cm)
                {
                    m_dListCubeSize_cm = dSize_cm;
                    m_nCubeList.clear();
                }

                if (!m_nCubeList.isRecorded())
                {
                    m_nCubeList.beginRecord();
                    DrawCubeNow(-1, r);
                    m_nCubeList.endRecord();
                }

                m_nCubeList.play();
            }
            else
            {
                DrawCubeNow(-1, r);
            }

        }

        /// <summary>
        /// Emits the six faces of a cube with half-size r, multiplying each face normal by d. With
        /// d = -1, as passed here, each normal points out of its face: the z = -r face gets (0, 0,
        /// -1).
        /// </summary>
        private static void DrawCubeNow(int d, float r)
        {
            eGl.BeginQuads();
            eGl.Normal(0f, 0f, d);
            eGl.glVertex(-r, r, -r);
            eGl.glVertex(r, r, -r);
            eGl.glVertex(r, -r, -r);
            eGl.glVertex(-r, -r, -r);

            eGl.Normal(0f, 0f, -d);
            eGl.glVertex(-r, -r, r);
            eGl.glVertex(r, -r, r);
            eGl.glVertex(r, r, r);
            eGl.glVertex(-r, r, r);


            eGl.Normal(0f, d, 0f);
            eGl.glVertex(-r, -r, -r);
            eGl.glVertex(r, -r, -r);
            eGl.glVertex(r, -r, r);
            eGl.glVertex(-r, -r, r);

            eGl.Normal(0f, -d, 0f);
            eGl.glVertex(-r, r, r);
            eGl.glVertex(r, r, r);
            eGl.glVertex(r, r, -r);
            eGl.glVertex(-r, r, -r);

            eGl.Normal(d, 0f, 0f);
            eGl.glVertex(-r, -r, r);
            eGl.glVertex(-r, r, r);
            eGl.glVertex(-r, r, -r);
            eGl.glVertex(-r, -r, -r);

            eGl.Normal(-d, 0f, 0f);
            eGl.glVertex(r, -r, -r);
            eGl.glVertex(r, r, -r);
            eGl.glVertex(r, r, r);
            eGl.glVertex(r, -r, r);
            eGl.End();

        }

        /// <summary>
        /// Draws an unlit solid cube at (x, y, z) relative to the camera target, shading faces by
        /// darkening nColor (0xRRGGBB). The two z faces get full color, the two y faces 200/256 of
        /// it and the two x faces 150/256. For 0xFF8000, the y faces get (199, 100, 0).
        /// </summary>
        public void DrawCube(double dSize, double x, double y, double z, int nColor)
        {
            eGl.PushMatrix();

            eGl.DisableTexture2D();

            eGl.glTranslate(x - Camera.TargetENZ_cm.x, y - Camera.TargetENZ_cm.y, z - Camera.TargetENZ_cm.z);

            int nR = ((nColor >> 16) & 0xff);
            int nG = ((nColor >> 8) & 0xff);
            int nB = ((nColor) & 0xff);

            double dSizeHalf = dSize / 2;

            eGl.BeginQuads();
            byte r1 = (byte)((nR));
            byte g1 = (byte)((nG));
            byte b1 = (byte)((nB));
            eGl.glColor(r1, g1, b1);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.glVertex(dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.glVertex(-dSizeHalf, dSizeHalf, -dSizeHalf);

            eGl.glVertex(-dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, -dSizeHalf, dSizeHalf);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, dSizeHalf);

            byte r2 = (byte)(((nR) * 200 / 256));
            byte g2 = (byte)(((nG) * 200 / 256));
            byte b2 = (byte)(((nB) * 200 / 256));
            eGl.glColor(r2, g2, b2);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, -dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, -dSizeHalf);

            eGl.glVertex(-dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.glVertex(-dSizeHalf, dSizeHalf, dSizeHalf);

            byte r3 = (byte)(((nR) * 150 / 256));
            byte g3 = (byte)(((nG) * 150 / 256));
            byte b3 = (byte)(((nB) * 150 / 256));
            eGl.glColor(r3, g3, b3);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.glVertex(-dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.glVertex(-dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, dSizeHalf);

            eGl.glVertex(dSizeHalf, -dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.glVertex(dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.End();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Draws a cube of edge dSize centred on the current origin with outward normals; unlike
        /// the colored overload, it neither translates nor sets a color.
        /// </summary>
        public void DrawCube(double dSize)
        {
            eGl.DisableTexture2D();

            double dSizeHalf = dSize / 2;

            eGl.BeginQuads();
            eGl.Normal(0f, 0f, -1f);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.glVertex(dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.glVertex(-dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.Normal(0f, 0f, 1f);
            eGl.glVertex(-dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, -dSizeHalf, dSizeHalf);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, dSizeHalf);
            eGl.Normal(0f, -1f, 0f);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, -dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.Normal(0f, 1f, 0f);
            eGl.glVertex(-dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.glVertex(-dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.Normal(-1f, 0f, 0f);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.glVertex(-dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.glVertex(-dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.glVertex(-dSizeHalf, -dSizeHalf, dSizeHalf);
            eGl.Normal(1f, 0f, 0f);
            eGl.glVertex(dSizeHalf, -dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, dSizeHalf);
            eGl.glVertex(dSizeHalf, dSizeHalf, -dSizeHalf);
            eGl.glVertex(dSizeHalf, -dSizeHalf, -dSizeHalf);
            eGl.End();
        }

        /// <summary>
        /// Gives a line width that falls off linearly, clamped at both ends: wclose up to zclose,
        /// wfar from zfar on. zclose 100, zfar 1100, wclose 3 and wfar 1 at distance 600 give (1 -
        /// 3) * 500 / 1000 + 3 = 2.
        /// </summary>
        public double CalculateLineWidth(double zclose, double zfar, double wclose, double wfar, double zDistance)
        {
            double lw = wclose;

            if (zDistance > zclose)
            {
                if (zDistance >= zfar)
                {
                    lw = wfar;
                }
                else
                {
                    lw = (wfar - wclose) * (zDistance - zclose) / (zfar - zclose) + wclose;
                }
            }

            return lw;
        }

        /// <summary>
        /// Sets linear texture coordinate generation so that world point (dE, dN) maps to texture
        /// centre (0.5, 0.5). One texture width spans dSizex and one height spans dSizey, rotated
        /// by the heading, with t running opposite to north. With heading 0, s = (E - dE) / dSizex
        /// + 0.5, so E = dE + dSizex / 2 gives s = 1.
        /// </summary>
        public void SetupTextureGeneration(double dE, double dN, double dSizex, double dSizey, double dHeading_deg)
        {
            EVector2D wvx = new EVector2D(1 / dSizex, 0);
            EVector2D wvy = new EVector2D(0, -1 / dSizey);

            wvx.rotateDEG(-dHeading_deg);
            wvy.rotateDEG(-dHeading_deg);

            double a = wvx.x, b = wvx.y, c = wvy.x, d = wvy.y;

            // The offsets are chosen so that a*dE + b*dN + e and c*dE + d*dN + f both equal 0.5.
            double e = .5 - a * dE - b * dN;
            double f = .5 - c * dE - d * dN;

            double[] s = new double[] { a, b, 0.0d, e };
            double[] t = new double[] { c, d, 0.0d, f };
            eGl.TextureGenSModeLinear();
            eGl.TextureGenTModeLinear();
            eGl.TextureGenS(s);
            eGl.TextureGenT(t);
        }

        /// <summary>
        /// Builds a 256 x 256 alpha-only soft disc once and uploads it into the static shadow
        /// texture shared by all instances. Alpha is 100 inside radius 100, falls linearly to 0 at
        /// radius 127, and is 0 outside; at distance 113.5 it is (13.5 / 27) * -100 + 100 = 50.
        /// </summary>
        public void PrepareShadowTexture()
        {
            if (!m_nShadowTextureName.isValid())
            {
                m_aShadowTexture = new int[256 * 256];

                int nCounter = 0;

                for (int y = 0; y < 256; y++)
                {
                    for (int x = 0; x < 256; x++)
                    {
                        // Distances are measured from pixel centres to the texture centre at 128.
                        double fDeltaX = x - 256 / 2 + 0.5;
                        double fDeltaY = y - 256 / 2 + 0.5;
                        double fDistanceSquared = fDeltaX * fDeltaX + fDeltaY * fDeltaY;
                        double fRadiusInner = 100;
                        double fRadiusOuter = 127;
                        double fAlphaAtRadiusInner = 100;
                        double fAlphaAtRadiusOuter = 0;
                        if (fDistanceSquared >= fRadiusOuter * fRadiusOuter)
                        {
                            m_aShadowTexture[nCounter++] = 0;
                        }
                        else
                        {
                            if (fDistanceSquared <= fRadiusInner * fRadiusInner)
                            {
                                int nAlpha = (int)fAlphaAtRadiusInner;
                                // Only the top byte carries the alpha; the color bytes stay zero.
                                m_aShadowTexture[nCounter++] = (nAlpha) << 24;
                            }
                            else
                            {
                                int nAlpha = (int)(((Math.Sqrt(fDistanceSquared) - fRadiusInner) / (fRadiusOuter - fRadiusInner)) * (fAlphaAtRadiusOuter - fAlphaAtRadiusInner) + fAlphaAtRadiusInner);

                                m_aShadowTexture[nCounter++] = (nAlpha) << 24;
                            }
                        }
                    }
                }

                m_nShadowTextureName.genTexture();

                eGl.BindTexture2D(m_nShadowTextureName.ID);

                eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear, eGl.eTextureMagFilter.Linear);
                eGl.Texture2DWrap(eGl.eTextureWrapMode.Repeat);
                eGl.TexImage2DAlpha(256, 256, m_aShadowTexture);

            }

        }

        GLPlayList flagList = new GLPlayList();


        public int m_nMouseX = -1;
        public int m_nMouseY = -1;

        /// <summary>
        /// Marked Conditional("DEBUG"), so calls compile away in other builds; a failed condition
        /// only writes a line to the console.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Assert(bool bCondition)
        {
            if (!bCondition)
            {
                Console.WriteLine("Assert");
            }
        }

        /// <summary>
        /// Calls the flag list by id, so the list must already have been recorded by
        /// buildStandardPlaylists.
        /// </summary>
        public void DrawFlag()
        {
            GL.CallList(flagList.id);
        }

        /// <summary>
        /// Rerecords the flag and unit sphere lists only when the dirty check keyed by this
        /// instance and "defaultlists" reports the tracked StaticPar.Detail value as dirty;
        /// otherwise it returns at once. The sphere has diameter 1, so DrawSphere can scale it to
        /// any size.
        /// </summary>
        public void buildStandardPlaylists()
        {
            if (!Alvetro.Common.Utils.DirtyCheck.begin(this, "defaultlists").add(StaticPar.Detail).isDirty())
            {
                return;
            }

            flagList.beginRecord();
            DrawFlagNow();
            flagList.endRecord();


            m_nListSphere.beginRecord();
            DrawSphere_NoList(1);
            m_nListSphere.endRecord();
            
        }

        /// <summary>
        /// Builds the flag from four stacked cylinder sections, each translated further along -z.
        /// The section heights 4, 1, 10 and 1 sum to 16, and the scale 80 / 16 = 5 makes the whole
        /// flag 80 units long.
        /// </summary>
        private void DrawFlagNow()
        {
            double h0 = 4;
            double h1 = 1;
            double h2 = 10;
            double h3 = 1;
            double r1 = 1;
            double r2 = 2;

            int circleDetail = StaticPar.get_circle_detail();

            eGl.PushMatrix();

            double zScale = 80.0 / (h0 + h1 + h2 + h3);
            eGl.Scale(zScale, zScale, zScale);
            eGl.glTranslate(0, 0, -h0);

            eGl.DrawCylinder(r2, 0, h0, circleDetail, false);

            eGl.glTranslate(0, 0, -h1);
            eGl.DrawCylinder(r1, r2, h1, circleDetail, false);

            eGl.glTranslate(0, 0, -h2);
            eGl.DrawCylinder(r1, r1, h2, circleDetail, false);

            eGl.glTranslate(0, 0, -h3);
            eGl.DrawCylinder(0, r1, h3, circleDetail, false);
            eGl.PopMatrix();
        }

        /// <summary>
        /// Sets a window-pixel projection covering 0..width and 0..height with depth -1..1; it must
        /// be closed with OrthoEnd.
        /// </summary>
        public void OrthoBeg()
        {
            eGl.BeginOrthogonal(0, Camera.m_nWindowSizeX_px, 0, Camera.m_nWindowSizeY_px, -1, 1);
        }

        public void OrthoEnd()
        {
            eGl.EndOrthogonal();
        }

        /// <summary>
        /// dSize_cm is the half-length: each axis line runs from -dSize_cm to +dSize_cm around p.
        /// </summary>
        public void drawCross(EVector3D p, double dSize_cm)
        {
            if (p != null)
            {
                eGl.PushMatrix();
                var o = Camera.TargetENZ_cm;
                eGl.glTranslate(p.x - o.x, p.y - o.y, p.z - o.z);
                eGl.BeginLines();
                eGl.glVertex(-dSize_cm, 0, 0);
                eGl.glVertex(dSize_cm, 0, 0);
                eGl.glVertex(0, -dSize_cm, 0);
                eGl.glVertex(0, dSize_cm, 0);
                eGl.glVertex(0, 0, -dSize_cm);
                eGl.glVertex(0, 0, dSize_cm);
                eGl.End();
                eGl.PopMatrix();
            }
        }

        public void glColor(Color color, byte alpha = 255)
        {
            eGl.glColor(color.R, color.G, color.B, alpha);
        }

        /// <summary>
        /// Counts as a hit when the mouse ray passes within half the manipulator sphere size of p,
        /// compared as squared distances; null never hits.
        /// </summary>
        public bool sphereHit(EVector3D p)
        {
            if (p == null) return false;
            double r = getSphereSize_cm(p) * 0.5;        
            return p.SquaredDistanceToLine(Camera.MouseRaySource, Camera.MouseRayDirection) < r * r;
        }

        public double getSphereSize_cm(EVector3D p)
        {
            return Camera.LogicSizeFast_cm(manipSphereSize_px, p);
        }
        /// <summary>
        /// Draws the mouse-ray cone twice, first 4 px wide in black and then 2 px wide in the given
        /// color on top, so the colored line gets a dark outline. Stippling applies only to the
        /// second pass.
        /// </summary>
        public static void drawCone(GLParameters Glp, Color color, bool stipple, double m_dEditOpening)
        {
            eGl.PushAttributes(eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit);
            eGl.LineWidth(4);
            eGl.glColor(0, 0, 0);
            Glp.Camera.DrawMouseRayCone(m_dEditOpening);
            eGl.LineWidth(2);
            eGl.glColor(color);
            if (stipple)
            {
                eGl.LineStrippleAAAA();
            }
            Glp.Camera.DrawMouseRayCone(m_dEditOpening);
            eGl.PopAttributes();
        }

        /// <summary>
        /// Draws the color legend in 2D along the left edge: the source name and title beside a
        /// column of color boxes, with labels to the right. When the column would exceed half the
        /// window height minus 60 px, boxes shrink by 2 px down to 3 px. After that, every second
        /// color is dropped until the column fits or fewer than 5 colors remain.
        /// </summary>
        public static void DrawPalette(GLParameters glp, PaletteLegend colorinfo)
        {
            if (colorinfo == null) return;
            if (!glp.StaticPar.DrawPalette) return;

            List<int> colors = colorinfo.getColors().ToList();
            List<string> labels = colorinfo.labels;
            string sourceName = colorinfo.sourceName;
            string title = colorinfo.title;
            if (colors == null) return;
            if (labels == null) return;

            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.DisableDepthTest();
            ECamera cam = glp.Camera;
            cam.begin2D();

            int marginX = 6;
            int lineHeight = 17;
            int marginY = 12;
            int boxWidth = 18;
            int boxHeight = lineHeight;
            // More labels than colors means labels mark box boundaries across the full column;
            // otherwise each label sits at a box centre.
            bool labelsOnEdges = labels.Count > colors.Count;
            int reservedHeight = 60;
            int maxHeight = cam.m_nWindowSizeY_px / 2 - reservedHeight;

            // A 600 px window gives maxHeight 240. With 20 colors, 12 + 20 * 17 + 34 = 386 is too
            // tall, so boxHeight goes 17, 15, 13, 11, 9, where 12 + 180 + 34 = 226 fits.
            while (marginY + boxHeight * colors.Count + 2 * lineHeight > maxHeight)
            {
                if (boxHeight > 3)
                {
                    boxHeight -= 2;
                }
                else
                {
                    if (colors.Count < 5)
                        break;

                    List<int> reduced = new List<int>();
                    for (int i = 0; i < colors.Count; i += 2)
                    {
                        reduced.Add(colors[i]);
                    }
                    colors = reduced;
                }
            }

            double y0 = cam.m_nWindowSizeY_px - marginY - colors.Count * boxHeight;
            double y1 = cam.m_nWindowSizeY_px - marginY;
            // upwards swaps the ends, which reverses the end the first color occupies.
            if (colorinfo.upwards)
            {
                Geometry.swap(ref y0, ref y1);
            }

            glp.DrawString2D(marginX, cam.m_nWindowSizeY_px - marginY - colors.Count * boxHeight - lineHeight * 2, sourceName, 0, 1);
            glp.DrawString2D(marginX, cam.m_nWindowSizeY_px - marginY - colors.Count * boxHeight - lineHeight, title, 0, 1);

            for (int i = 0; i < colors.Count; i++)
            {
                double ya = i * (y1 - y0) / colors.Count + y0;
                double yb = (i + 1) * (y1 - y0) / colors.Count + y0;
                int iya = (int)Math.Round(ya);
                int iyb = (int)Math.Round(yb);
                eGl.glColor(colors[i]);
                eGl.BeginQuads();
                eGl.glVertex((double)marginX, (double)iya);
                eGl.glVertex((double)(marginX + boxWidth), (double)iya);
                eGl.glVertex((double)(marginX + boxWidth), (double)iyb);
                eGl.glVertex((double)marginX, (double)iyb);
                eGl.End();
            }

            if (labels != null)
            {
                if (!labelsOnEdges)
                {
                    double center = (y0 + y1) * 0.5;
                    double height = (y1 - y0) * (colors.Count - 1) / colors.Count;
                    y0 = center - height * 0.5;
                    y1 = center + height * 0.5;
                }

                eGl.glColor(255, 255, 255);
                // Labels are spread evenly over y0..y1; a label landing less than a line height
                // from the last drawn label is skipped.
                int lastY = -100;
                for (int i = 0; i < labels.Count; i++)
                {
                    string label = labels[i];
                    int y = (int)(i * (y1 - y0) / (labels.Count - 1) + y0);
                    if (Math.Abs(y - lastY) >= lineHeight)
                    {
                        glp.DrawString2D(marginX + boxWidth + 3, y, "[%NUMERICSFIXED%]" + label, 0, 1);
                        lastY = y;
                    }
                }
            }

            cam.end2D();
            eGl.EnableDepthTest();
            eGl.PopAttributes();
        }

        SliderForm depthRangeForm;
        /// <summary>
        /// Shows a borderless depth-range slider while raw points are drawn in depth color mode. It
        /// creates the slider once, repositions it on each call, and closes it when that mode is
        /// left.
        /// </summary>
        public void updateDepthRangeForm()
        {
            if (StaticPar.m_bDrawRawPoints && StaticPar.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Depth)
            {
                if (depthRangeForm == null)
                {
                    int depth_cm = depthColorModeRange_cm;
                    depthRangeForm = new SliderForm("Depth range +/-", "dr", 1, 1000, depth_cm, false);
                    depthRangeForm.SliderChanged += new SliderForm.OnSliderChanged(depthRangeForm_SliderChanged);

                    depthRangeForm.StartPosition = FormStartPosition.Manual;
                    depthRangeForm.FormBorderStyle = FormBorderStyle.None;

                    depthRangeForm.Height = 190;
                    depthRangeForm.Show(m_MapView3D);

                }
                positionRangeForm(depthRangeForm);
            }
            else
            {
                if (depthRangeForm != null)
                {
                    depthRangeForm.Close();
                    depthRangeForm = null;
                }
            }
        }

        /// <summary>
        /// Pins the slider to the bottom centre of the map view in screen coordinates, a third of
        /// the view width (at least 100 px) and 43 px high.
        /// </summary>
        private void positionRangeForm(SliderForm depthRangeForm)
        {
            Rectangle mapViewRect = m_MapView3D.ClientRectangle;
            mapViewRect = m_MapView3D.RectangleToScreen(mapViewRect);
            int WIDTH = mapViewRect.Width / 3;
            if (WIDTH < 100)
            {
                WIDTH = 100;
            }
            int centerx = (mapViewRect.Left + mapViewRect.Right) / 2;
            int HEIGHT = 43;

            depthRangeForm.MinimumSize = new Size(WIDTH, HEIGHT);
            depthRangeForm.MaximumSize = new Size(WIDTH, HEIGHT);
            depthRangeForm.Width = WIDTH;
            depthRangeForm.Height = HEIGHT;
            //The MapView can be odd height, therefore use bottom.
            depthRangeForm.Location = new Point(centerx - WIDTH / 2, mapViewRect.Bottom - depthRangeForm.Height);
        }

        /// <summary>
        /// Slider values are truncated and clamped to 1..1000 cm before being stored, and a redraw
        /// is requested.
        /// </summary>
        void depthRangeForm_SliderChanged(string id, double fraction)
        {
            int depth = (int)fraction;
            if (depth < 1) depth = 1;
            if (depth > 1000) depth = 1000;

            depthColorModeRange_cm = depth;
            m_bNeedsUpdate = true;
        }

        /// <summary>
        /// Enables linear fog from the eye out to CameraDistance_cm * 0.001, which is 5 for a
        /// camera distance of 5000 cm, in the fog color from StaticPar.
        /// </summary>
        public void EnableFog()
        {
            GL.Fog(FogParameter.FogMode, (int)All.Linear);
            GL.Fog(FogParameter.FogStart, 0);
            GL.Fog(FogParameter.FogEnd, (float)(Camera.CameraDistance_cm * 0.001));
            GL.Fog(FogParameter.FogColor, StaticPar.m_aFogColor);
            GL.Enable(EnableCap.Fog);
        }

        /// <summary>
        /// Clips to a slab around the current model-view origin using two opposite GL clip planes.
        /// Let T = ClippingPlaneThichness_m * 100. The first translation moves by +n * T / 2, so
        /// plane 0 (equation -n) keeps n·p &lt;= T / 2. The second moves by -n * T, so plane 1
        /// (equation +n) keeps n·p &gt;= -T / 2. For a unit normal and 2 m, this keeps ±100 cm.
        /// </summary>
        public void SetupClippingPlanes()
        {
            EVector3D clippingPlaneNormal = getClippingPlaneNormal();

            if (clippingPlaneNormal == null)
            {
                return;
            }

            double fThicknessHalf = StaticPar.ClippingPlaneThichness_m *100;

            // The active normal is also stored in StaticPar. GL stores each plane using the matrix
            // current at its ClipPlane call, which is why the translations come first.
            StaticPar.ClippingPlaneNormal = clippingPlaneNormal;

            double[] ClipEqn1 = new double[] { clippingPlaneNormal.x, clippingPlaneNormal.y, clippingPlaneNormal.z, 0 };
            double[] ClipEqn2 = new double[] { -clippingPlaneNormal.x, -clippingPlaneNormal.y, -clippingPlaneNormal.z, 0 };

            eGl.PushMatrix();
            
            eGl.glTranslate(clippingPlaneNormal * fThicknessHalf * 0.5);
            GL.ClipPlane(ClipPlaneName.ClipPlane0, ClipEqn2);

            eGl.glTranslate(clippingPlaneNormal * -fThicknessHalf);
            GL.ClipPlane(ClipPlaneName.ClipPlane1, ClipEqn1);

            GL.Enable(EnableCap.ClipPlane0);
            GL.Enable(EnableCap.ClipPlane1);
             
            eGl.PopMatrix();
        }

        /// <summary>
        /// Horizontal clips along world z, Camera along the camera's z axis and Vertical along the
        /// 3D heading. None, or any other mode, returns null, which makes SetupClippingPlanes do
        /// nothing.
        /// </summary>
        public EVector3D getClippingPlaneNormal()
        {
            if (StaticPar.ClippingMode == EStaticParameters.ClippingModes.None)
            {
                return null;
            }
            else if (StaticPar.ClippingMode == EStaticParameters.ClippingModes.Horizontal)
            {
                return new EVector3D(0, 0, 1);
            }
            else if (StaticPar.ClippingMode == EStaticParameters.ClippingModes.Camera)
            {
                return Camera.m_CamZ;
            }
            else if (StaticPar.ClippingMode == EStaticParameters.ClippingModes.Vertical)
            {
                return Camera.heading3D;
            }
            return null;

            
        }

        /// <summary>
        /// Sizes the target marker to a nice step near a 25th of the screen width. The width in
        /// metres / 25 is converted to the display unit, rounded by FindNiceStep, converted back to
        /// metres and then to cm, which is returned.
        /// </summary>
        public double DrawCameraTarget()
        {
            double markerScale_m = GlobalUnitScheme.GetXYValueInMeter(Geometry.FindNiceStep(GlobalUnitScheme.GetXYValue(Camera.screenWidth_m * 100.0 / 25.0 * 0.01), 1));
            double markerScale_cm = markerScale_m * 100;
            m_Camera.DrawCoordinateSystemAtTarget(markerScale_cm);
            return markerScale_cm;

        }

        private EStaticParameters m_StaticParameters;
        private EDynamicParaters m_DynamicParameters;
        public object StencilMouseOverObject;
        public EVector3D StencilMouseOverPosition;

        /// <summary>
        /// Ends a frame. It frees queued display lists for this context, reports any GL error and
        /// pops the attributes BeginRender pushed, then reads the stencil index under the mouse to
        /// find the hovered object. A negative mouse coordinate clears the hovered object;
        /// CheatCodeMoreFPS skips the read and keeps the last result.
        /// </summary>
        public void EndRender()
        {
            playlistCleanup();
            CheckGraphicsError(77685349,null);
            eGl.PopAttributes();
            
            if (m_nMouseX < 0 || m_nMouseY < 0)
            {
                StencilMouseOverObject = null;
                return;
            }

            if (!CheatCodeMoreFPS)
            {
                uint[] ui = new uint[1];
                // GL rows count from the bottom, so the row read is height - y - 1; in a 600 px
                // window, mouse y 0 reads row 599.
                GL.ReadPixels(m_nMouseX, Camera.m_nWindowSizeY_px - m_nMouseY - 1, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.StencilIndex, PixelType.UnsignedInt, ui);
                StencilMouseOverObject = eGl.GetMouseSelectionObject((int)ui[0]);
                // The world position is only unprojected when something was hit.
                StencilMouseOverPosition = (StencilMouseOverObject == null ? null : Camera.unProject_m(m_nMouseX, m_nMouseY));
            }
        }
        public static bool CheatCodeMoreFPS = false;

        public EVector3D m_TerrainIntersectionPoint;

        public void drawStartAndEndPoints(EPolyline3D polyline)
        {
            if (polyline == null) return;
            // The spheres are made 1% larger than the polyline's point size.
            drawStartAndEndPoints(polyline.m_vPoints, polyline.m_dPointsResolution_m, polyline.m_dPointSize_m * 1.01);
        }

        /// <summary>
        /// Points are stored in resolution units, so v * 100 * resolution_m gives cm. The first
        /// point gets a green sphere and the last a red one.
        /// </summary>
        public void drawStartAndEndPoints(List<EVector3D> v, double resolution_m, double minSize_m)
        {
            if (v == null) return;
            if (v.Count == 0) return;
            if (resolution_m <= 0) return;
            CameraLightBeg();
            drawSphere(Color.FromArgb(0, 255, 0), v[0] * 100 * resolution_m, minSize_m);
            drawSphere(Color.FromArgb(255, 0, 0), v[v.Count - 1] * 100 * resolution_m, minSize_m);
            CameraLightEnd();
        }

        /// <summary>
        /// The diameter is the larger of 8 px converted at the position and the minimum size; the
        /// sphere is kept round under vertical exaggeration.
        /// </summary>
        private void drawSphere(Color color, EVector3D pos_cm, double minSize_m)
        {
            double size_cm = Math.Max(Camera.LogicSize_cm(8, pos_cm), minSize_m * 100);
            eGl.glColor(color);
            eGl.PushMatrix();
            eGl.glTranslate(pos_cm - Camera.TargetENZ_cm);
            DrawSphere(size_cm, true);
            eGl.PopMatrix();
        }

        public MapView3D m_MapView3D;

        /// <summary>The GL control the parameters draw into.</summary>
        public Controls.OpenGLWinFormsControl OpenTKControl => m_MapView3D;

        /// <summary>
        /// Draws one segment between absolute cm positions and restores color and line width
        /// afterwards.
        /// </summary>
        public void DrawLine(EVector3D p0_cm, EVector3D p1_cm, Color color, double width_px)
        {	      	
            var o = this.Camera.TargetENZ_cm;
	        eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.LineBit);

		    eGl.LineWidth((float)width_px);
	        eGl.glColor(color);
			eGl.BeginLines();        	
	        eGl.glVertex(p0_cm - o);
	        eGl.glVertex(p1_cm - o);
	        eGl.End();
	        eGl.PopAttributes();
        }
        
        /// <summary>
        /// Draws an axis-aligned cube outline of edge size, centred on an absolute position.
        /// </summary>
        public void DrawLineBoxAbs(EVector3D pos, double size)
        {
            double size2 = size * 0.5;
            var t = Camera.TargetENZ_cm;
            DrawLineBox(pos.x - size2 - t.x, pos.y - size2 - t.y, pos.z - size2 - t.z, pos.x + size2 - t.x, pos.y + size2 - t.y, pos.z + size2 - t.z);
        }

        /// <summary>
        /// dSize_cm is the edge length of a cube centred on the current origin; the next overload
        /// takes three edge lengths.
        /// </summary>
        public void DrawLineBox(double dSize_cm)
        {
            double dSize = dSize_cm * 0.5;
            DrawLineBox(-dSize, -dSize, -dSize, dSize, dSize, dSize);
        }


        public void DrawLineBox(double dx, double dy, double dz)
        {
            DrawLineBox(-dx * 0.5, -dy * 0.5, -dz * 0.5, dx * 0.5, dy * 0.5, dz * 0.5);
        }

        public void DrawLineBox(EBoundingBox bb)
        {
            DrawLineBox(bb.xmin, bb.ymin, bb.zmin, bb.xmax, bb.ymax, bb.zmax);
        }

        /// <summary>
        /// Both global-box overloads shift by the camera target. DrawLineBoxAbs(EBoundingBox) works
        /// on a copy, so the caller's box is not moved, and it returns on null.
        /// </summary>
        public void DrawBoundingBoxGlobal(EBoundingBox bb)
        {
            EVector3D t = Camera.TargetENZ_cm;
            DrawLineBox(bb.xmin - t.x, bb.ymin - t.y, bb.zmin - t.z, bb.xmax - t.x, bb.ymax - t.y, bb.zmax - t.z);
        }
        public void DrawLineBoxAbs(EBoundingBox AbsoluteBox)
        {
            if (AbsoluteBox == null) return;
            var blb = new EBoundingBox(AbsoluteBox);
            var t = Camera.TargetENZ_cm;
            blb.Move(-t.x, -t.y, -t.z);
            DrawLineBox(blb);          
        }

        /// <summary>
        /// Outlines the box between two corners as two rectangles at z0 and z1 plus four vertical
        /// edges, without texture or lighting.
        /// </summary>
        public void DrawLineBox(double e0, double n0, double z0, double e1, double n1, double z1)
        {
            eGl.PushAttributes(eGl.AttributeMask.EnableBit);
            eGl.DisableTexture2D();
            eGl.DisableLighting();
            eGl.EnableColorMaterial();
            eGl.BeginLineLoop();
            eGl.glVertex(e0, n0, z0);
            eGl.glVertex(e1, n0, z0);
            eGl.glVertex(e1, n1, z0);
            eGl.glVertex(e0, n1, z0);
            eGl.End();

            eGl.BeginLineLoop();
            eGl.glVertex(e0, n0, z1);
            eGl.glVertex(e1, n0, z1);
            eGl.glVertex(e1, n1, z1);
            eGl.glVertex(e0, n1, z1);
            eGl.End();

            eGl.BeginLines();
            eGl.glVertex(e0, n0, z0);
            eGl.glVertex(e0, n0, z1);
            eGl.glVertex(e1, n0, z0);
            eGl.glVertex(e1, n0, z1);
            eGl.glVertex(e1, n1, z0);
            eGl.glVertex(e1, n1, z1);
            eGl.glVertex(e0, n1, z0);
            eGl.glVertex(e0, n1, z1);
            eGl.End();
            eGl.PopAttributes();
        }

        /// <summary>
        /// Takes eight corners packed as 24 doubles: corners 0-3 form one loop, 4-7 the other, and
        /// corner k is joined to corner k + 4.
        /// </summary>
        public void DrawLineBox(double[] aBoundingBoxCorners)
        {
            double[] V = aBoundingBoxCorners;
            eGl.BeginLineLoop();
            eGl.glVertex(V[0], V[1], V[2]);
            eGl.glVertex(V[3], V[4], V[5]);
            eGl.glVertex(V[6], V[7], V[8]);
            eGl.glVertex(V[9], V[10], V[11]);

            eGl.End();

            eGl.BeginLineLoop();
            eGl.glVertex(V[12], V[13], V[14]);
            eGl.glVertex(V[15], V[16], V[17]);
            eGl.glVertex(V[18], V[19], V[20]);
            eGl.glVertex(V[21], V[22], V[23]);
            eGl.End();


            eGl.BeginLines();
            eGl.glVertex(V[0], V[1], V[2]);
            eGl.glVertex(V[12], V[13], V[14]);
            eGl.glVertex(V[3], V[4], V[5]);
            eGl.glVertex(V[15], V[16], V[17]);
            eGl.glVertex(V[6], V[7], V[8]);
            eGl.glVertex(V[18], V[19], V[20]);
            eGl.glVertex(V[9], V[10], V[11]);
            eGl.glVertex(V[21], V[22], V[23]);

            eGl.End();
        }

        /// <summary>
        /// Draws text at an absolute cm position with the given height, rotations and alignment,
        /// and restores line and color state afterwards.
        /// </summary>
        public void DrawText(EVector3D position_cm, String text, Color color,
            double height_px = 50, double yAngle = 0, double zAngle = 0, eGl.xAlign xAlign = eGl.xAlign.Left,
            eGl.yAlign yAlign = eGl.yAlign.Bottom, double margin_cm = 0)
        {
            EVector3D o = Camera.TargetENZ_cm;
            eGl.PushAttributes(eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit);
            eGl.PushMatrix();
            eGl.glTranslate(position_cm.x - o.x, position_cm.y - o.y, position_cm.z - o.z);
            eGl.DrawString(0, 0, 0, text, yAngle, zAngle, height_px, margin_cm, xAlign, yAlign, color);
            eGl.PopMatrix();
            eGl.PopAttributes();
        }

        public void DrawString(String sLines, Int32 nAlignmentX, Int32 nAlignmentY)
        {
            DrawStringPost(sLines, nAlignmentX, nAlignmentY);
        }

       



        /// <summary>
        /// Queues text at the camera's current screen position, to be drawn after the scene.
        /// </summary>
        public void DrawStringPost(String sLines, int nAlignmentX = -1, int nAlignmentY = -1, bool blackBackground = false, bool addpin = false, Color? textColor = null, Color? backgroundColor = null)
        {
            //used for debug outputs etc.
            DrawStringPost(Camera.getCurrentScreenPosition(),sLines, nAlignmentX, nAlignmentY, blackBackground, addpin, textColor, backgroundColor);
        }

        /// <summary>
        /// Used with markers etc. the string is drawn using form render tools AFTER current screen positions are cleared
        /// </summary>
        /// <param name="abs_pos_cm"></param>
        /// <param name="nAlignmentX"></param>
        /// <param name="nAlignmentY"></param>
        public void DrawString(EVector3D abs_pos_cm, String sLines, int nAlignmentX = -1, int nAlignmentY = -1, bool blackBackground = false, bool addpin = false, Color? textColor = null, Color? backgroundColor = null)
        {
            // Projects the absolute position to screen pixels now and queues the text; if the
            // projection is null, DrawStringPost drops the text.
            var v = Camera.getScreenProjecter().projectToScreen(abs_pos_cm);
            DrawStringPost(v, sLines, nAlignmentX, nAlignmentY, blackBackground, addpin, textColor, backgroundColor);
        }
        /// <summary>
        /// Only queues the string with its pixel position and styling. Nothing is drawn until
        /// DrawPostStrings, and BeginRender discards anything still queued.
        /// </summary>
        public void DrawStringPost(EVector2D p_px, string sLines, int nAlignmentX = -1, int nAlignmentY = -1, bool hasBackground = false, bool addpin = false, Color? textColor = null, Color? backgroundColor = null)
        {
            if (p_px == null)
                return;

            m_vPostStrings.Add(new PostString(p_px, sLines, nAlignmentX, nAlignmentY, hasBackground, addpin) { textColor = textColor, backgroundColor = backgroundColor});
        }

        /// <summary>
        /// Draws every queued string in the small font with depth testing off, so the scene never
        /// hides the text; the queue is not cleared here.
        /// </summary>
        public void DrawPostStrings()
        {
            eGl.PushMatrix();
            eGl.PushAttributes(eGl.AttributeMask.EnableBit);
            eGl.DisableDepthTest();
            foreach (PostString v in m_vPostStrings)
            {
                DrawString(v.pixelCoord, v.m_sLines, v.m_nAlignmentX, v.m_nAlignmentY, v.hasBackground, MGLFont.size.SMALL, v.addpin,v.textColor,v.backgroundColor);
            }
            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        /// <summary>
        /// A queued screen-space label: pixel position, text, alignment and styling, plus a screen
        /// rectangle (x0, y0, x1, y1) and the pending shift (dx, dy) used by organizeLabels.
        /// </summary>
        class PostString
        {
            public EVector2D pixelCoord;
            public string m_sLines;
            public int m_nAlignmentX, m_nAlignmentY;
            public bool hasBackground;
            public Color? textColor = null;
            public Color? backgroundColor = null;
            public bool addpin;
            public PostString(EVector2D p_px, string sLines, int nAlignmentX, int nAlignmentY, bool hasBackground, bool addpin)
            {
                pixelCoord = p_px;
                m_sLines = sLines;
                m_nAlignmentX = nAlignmentX;
                m_nAlignmentY = nAlignmentY;
                this.hasBackground = hasBackground;
                this.addpin = addpin;
            }

            public float dy = 0.0f;
            public float dx = 0.0f;

            public float x0, y0;
            public float x1, y1;

            public float h
            {
                get
                {
                    return y1 - y0;
                }
            }

            public float w
            {
                get
                {
                    return x1 - x0;
                }
            }

            public float cx
            {
                get
                {
                    return (x0 + x1) / 2;
                }
            }

            public float cy
            {
                get
                {
                    return (y0 + y1) / 2;
                }
            }

            /// <summary>
            /// Fills the rectangle from the font's measurement of the text at its position and
            /// alignment.
            /// </summary>
            internal bool calculateScreenRect(MGLFont f)
            {
                return f.calculateScreenRect(m_sLines, pixelCoord, m_nAlignmentX, m_nAlignmentY, ref x0, ref y0, ref x1, ref y1);
            }

            /// <summary>
            /// Moves the position and the rectangle together by the pending shift, then resets the
            /// shift to zero; a null position leaves everything unchanged.
            /// </summary>
            public void applyDelta()
            {
                if (pixelCoord == null)
                    return;
                pixelCoord.x += dx;
                pixelCoord.y += dy;

                x0 += dx;
                y0 += dy;
                x1 += dx;
                y1 += dy;

                dx = 0;
                dy = 0;
            }


        }

        /// <summary>
        /// Orders labels by the left edge of their screen rectangle.
        /// </summary>
        class LabelSorter : IComparer<PostString>
        {

            public int Compare(PostString a, PostString b)
            {
                return a.x0.CompareTo(b.x0);
            }
        }

        /// <summary>
        /// Draws immediately at screen coordinates, defaulting to white text on dark grey (20, 20,
        /// 20); with textEnabled false, nothing is drawn.
        /// </summary>
        public void DrawString( EVector2D screenCoord, String sLines, int nAlignmentX, int nAlignmentY, bool hasBackground = false, MGLFont.size eSize = MGLFont.size.SMALL, bool addpin = false, Color? textColor = null, Color? backgroundColor = null)
        {
            if (!textEnabled) return;
            if(textColor == null)
            {
                textColor = Color.White;
            }
            if(backgroundColor == null)
            {
                backgroundColor = Color.FromArgb(20, 20, 20);
            }
            m_glf.DrawString(
                Camera, screenCoord, sLines, eSize, nAlignmentX, nAlignmentY
                , hasBackground
                ,textColor.Value 
                ,backgroundColor.Value
                ,addpin
                );

        }


        /// <summary>
        /// Draws small white text at window-pixel coordinates, passing the camera's window size to
        /// the font.
        /// </summary>
        public void DrawString2D(double x_px, double y_px, string s, int alignx, int aligny)
        {
            int _SCRW = Camera.m_nWindowSizeX_px;
            int _SCRH = Camera.m_nWindowSizeY_px;
            EVector2D pos_px = new EVector2D(x_px,y_px);
            m_glf.DrawString(_SCRW, _SCRH, pos_px, s, MGLFont.size.SMALL, alignx, aligny, false, Color.White, Color.Black, false, 0);
        }

        /// <summary>
        /// Draws in the frame given by H_x_world. The inverse is taken, the entry at [0, 3] of
        /// M.block(3, 1) is multiplied by 100, and the result is multiplied onto the current matrix
        /// around drawThis. A matrix containing NaN skips the drawing entirely.
        /// </summary>
        public void drawInHFrame(EMatrix H_x_world, Action drawThis)
        {
            if (!H_x_world.hasNaN())
            {
                GL.PushMatrix();
                EMatrix M = SE3.invH(H_x_world);
                M.block(3, 1)[0, 3] *= 100;
                GL.MultMatrix(M.ToGl4DMatrix());
                drawThis();
                GL.PopMatrix();
            }
        }

        /// <summary>
        /// A fixed 100 px square at the client origin, used to detect the mouse over the north
        /// arrow.
        /// </summary>
        public ERectangle getNorthArrowRect()
        {
            var r_px = 100;
            return new ERectangle(0,0,r_px,r_px);
        }

        public void DrawNorthArrow()
        {
            if (!StaticPar.DrawNorthArrow)
            {
                return;
            }

            // Takes the cursor position in client pixels; while it is inside the square, the arrow
            // is drawn with highlight 0.3.
            Point mouse = ((Control)m_MapView3D).PointToClient(Cursor.Position);
            double highlight = 0;
            if (getNorthArrowRect().Contains(mouse.X, mouse.Y))
            {
                highlight = 0.3;
            }

            int screenWidth = Camera.m_nWindowSizeX_px;
            int screenHeight = Camera.m_nWindowSizeY_px;
            double screenXAngle = Camera.XAngle_deg;
            double screenYAngle = Camera.YAngle_deg;
            double screenHeading = Camera.ZAngle_deg;
            northArrowRenderer.DrawNorthArrow(screenWidth, screenHeight, 100, screenXAngle, screenYAngle, screenHeading, highlight);
        }

        NorthArrowRenderer northArrowRenderer = new NorthArrowRenderer();

        /// <summary>
        /// Draws a camera-frustum glyph at the current origin: lines from the apex to a square of
        /// half-size dSize_px at z = -dSize_px, and a small triangle just beyond the square's -y
        /// edge.
        /// </summary>
        public void DrawFrustum(double dSize_px = 100)
        {
            eGl.PushMatrix();
            double dSize = dSize_px;

            EVector3D A = new EVector3D(-dSize, -dSize, -dSize);
            EVector3D B = new EVector3D(-dSize, dSize, -dSize);
            EVector3D C = new EVector3D(dSize, dSize, -dSize);
            EVector3D D = new EVector3D(dSize, -dSize, -dSize);
            EVector3D E = new EVector3D(0, -dSize * 1.3, -dSize);
            EVector3D Ex = new EVector3D(-dSize * 0.95, -dSize * 1.1, -dSize);
            EVector3D Ey = new EVector3D(+dSize * 0.95, -dSize * 1.1, -dSize);

            eGl.BeginLineLoop();
            eGl.glVertex(A);
            eGl.glVertex(B);
            eGl.glVertex(C);
            eGl.glVertex(D);
            eGl.End();

            eGl.BeginLines();
            eGl.glVertex(0, 0, 0);
            eGl.glVertex(A);
            eGl.glVertex(0, 0, 0);
            eGl.glVertex(B);
            eGl.glVertex(0, 0, 0);
            eGl.glVertex(C);
            eGl.glVertex(0, 0, 0);
            eGl.glVertex(D);
            eGl.End();

            eGl.BeginTriangles();
            eGl.glVertex(E);
            eGl.glVertex(Ex);
            eGl.glVertex(Ey);
            eGl.End();


            eGl.PopMatrix();
        }

        /// <summary>
        /// Draws an XYZ axis cross at the current origin: red X, green Y and blue Z, each with a
        /// stroked letter at its tip and a sphere at the centre. The scaling below makes the cross
        /// dSize_px long at any zoom. bFat draws lit solid arrows from a cached list; otherwise it
        /// draws thin lines without depth testing.
        /// </summary>
        public void DrawCoordinateSystem(bool bFat, double dSize_px = 100)
        {
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit, eGl.AttributeMask.PolygonBit);
            eGl.LineWidth(1);
            if (bFat)
            {
                CameraLightBeg();
            }
            eGl.EnableColorMaterial();
            eGl.PushMatrix();

            
            var m = Camera.GLGetCurrentMatrix();
            // Takes the length of each matrix axis times the camera distance and inverts it (zero
            // becomes 1), so the scale cancels the current scaling per axis; the pixel size
            // converted to cm is applied next.
            double k_cam_x = m.X.len() * Camera.CameraDistance_cm;
            double k_cam_y = m.Y.len() * Camera.CameraDistance_cm;
            double k_cam_z = m.Z.len() * Camera.CameraDistance_cm;

            k_cam_x = k_cam_x == 0 ? 1 : 1 / k_cam_x;
            k_cam_y = k_cam_y == 0 ? 1 : 1 / k_cam_y;
            k_cam_z = k_cam_z == 0 ? 1 : 1 / k_cam_z;
            eGl.Scale(k_cam_x, k_cam_y, k_cam_z);

            var pos0 = Camera.GLCalculatePosition();

            double axisarrowSize = Camera.LogicSize_cm(dSize_px,pos0);
            eGl.Scale(axisarrowSize, axisarrowSize, axisarrowSize);


            // Arrow proportions relative to length 1: a shaft of radius 0.025 and length 0.8, a
            // 0.03 collar widening to radius 0.075, and a 0.2 cone reaching the tip; letters are
            // 0.06 units.
            double totalLength, topWidth, lowWidth, topLength, lowLength, shaftLength, letterSize;
            totalLength = 1.0;
            lowWidth = totalLength * 0.05;
            topWidth = totalLength * 0.15;
            topLength = totalLength * 0.2;
            lowLength = topLength * 0.15;
            shaftLength = totalLength - topLength;
            letterSize = topLength * 0.3;

            // The arrow geometry is recorded once in unit proportions; the scales set above apply
            // each time it plays.
            if (!m_nCSArrow.isRecorded())
            {
                m_nCSArrow.beginRecord();

                eGl.PushMatrix();

                eGl.DrawCylinder(lowWidth / 2, lowWidth / 2, shaftLength, 12, false);
                eGl.glTranslate(0, 0, shaftLength - lowLength);
                eGl.DrawCylinder(lowWidth / 2, topWidth / 2, lowLength, 12, false);
                eGl.glTranslate(0, 0, lowLength);
                eGl.DrawCylinder(topWidth / 2, 0, topLength, 12, false);

                eGl.PopMatrix();

                m_nCSArrow.endRecord();
            }
            // Thin mode turns depth testing off so the axis lines are drawn over the scene; the
            // pushed enable bits restore it at the end.
            if (!bFat) eGl.DisableDepthTest();

            eGl.PushMatrix();

            // X arrow: the +90 degree turn about Y points local z along X.
            eGl.Rotate(90.0, 0.0, 1.0, 0.0);

            eGl.glColor(255, 0, 0);

            if (bFat) m_nCSArrow.play();



            eGl.glTranslate(0, 0, totalLength);
            eGl.Rotate(90.0, 0, 0, 1);
            eGl.DisableLighting();

            eGl.BeginLines();
            if (!bFat)
            {
                eGl.glVertex(0, 0, 0);
                eGl.glVertex(0, 0, -totalLength);
            }

            // The letter X is two crossing strokes beyond the tip.
            eGl.glVertex(-letterSize, 0, letterSize * 4);
            eGl.glVertex(letterSize, 0, letterSize);

            eGl.glVertex(letterSize, 0, letterSize * 4);
            eGl.glVertex(-letterSize, 0, letterSize);
            eGl.End();
            eGl.EnableLighting();
            eGl.PopMatrix();




            eGl.PushMatrix();

            eGl.Rotate(-90.0, 1.0, 0.0, 0.0);

            eGl.glColor(0, 255, 0);

            if (bFat) m_nCSArrow.play();

            eGl.glTranslate(0, 0, totalLength);

			eGl.DisableLighting();
			eGl.BeginLines();

            if (!bFat)
            {
                eGl.glVertex(0, 0, 0);
                eGl.glVertex(0, 0, -totalLength);
            }
            // The letter Y is two arms meeting at 2.5 letter sizes, then a stem down.
            eGl.glVertex(-letterSize, 0, letterSize * 4);
            eGl.glVertex(0, 0, letterSize * 2.5);

            eGl.glVertex(0, 0, letterSize * 2.5);
            eGl.glVertex(0, 0, letterSize);

            eGl.glVertex(letterSize, 0, letterSize * 4);
            eGl.glVertex(0, 0, letterSize * 2.5);
            eGl.End();
            eGl.EnableLighting();

            eGl.PopMatrix();

            eGl.PushMatrix();


            eGl.glColor(0, 0, 255);

            if (bFat) m_nCSArrow.play();

            eGl.glTranslate(0, 0, totalLength);
            eGl.Rotate(180.0, 0, 0, 1);
            eGl.DisableLighting();
            if (!bFat)
            {
                eGl.BeginLines();
                eGl.glVertex(0, 0, 0);
                eGl.glVertex(0, 0, -totalLength);
                eGl.End();
            }
            // The letter Z is a top bar, a diagonal and a bottom bar, drawn as one line strip.
            eGl.BeginLineStrip();
            eGl.glColor(0, 0, 255);
            eGl.glVertex(-letterSize, 0, letterSize * 4);
            eGl.glVertex(letterSize, 0, letterSize * 4);

            eGl.glVertex(-letterSize, 0, letterSize);
            eGl.glVertex(letterSize, 0, letterSize);
            eGl.End();
            eGl.EnableLighting();

            eGl.PopMatrix();

            eGl.glColor(255, 255, 255);
            // Picks the front-face winding from the handedness of the current matrix before
            // drawing the lit centre sphere.
            GL.FrontFace(Camera.GLGetCurrentMatrix().IsRightHanded()?FrontFaceDirection.Ccw:FrontFaceDirection.Cw);
            if (!bFat)
            {
                CameraLightBeg();
            }
            DrawSphere(1.5 * lowWidth);
            if (!bFat)
            {
                CameraLightEnd();
            }
            eGl.PopMatrix();
            if (bFat) CameraLightEnd();
            
            eGl.PopAttributes();
        }

        /// <summary>
        /// A unit circle of 64 segments in the xy plane, recorded once; dScale is its radius.
        /// </summary>
        public void DrawCircle(double dScale)
        {
            eGl.PushMatrix();
            if (!m_nCircleList.isRecorded())
            {
                m_nCircleList.beginRecord();
                eGl.BeginLineLoop();

                int SEG = 64;
                for (int i = 0; i < SEG; i++)
                {
                    double ang = i * 2 * Math.PI / SEG;

                    double cos = Math.Cos(ang);
                    double sin = Math.Sin(ang);


                    eGl.glVertex(cos, sin);
                }

                eGl.End();
                m_nCircleList.endRecord();
            }
            eGl.Scale(dScale, dScale, dScale);
            m_nCircleList.play();
            eGl.PopMatrix();

        }
    }
}
