/*
 * Measures the distance and bearing between two live 3D position streams and publishes Range 3D,
 * Range 2D, Bearing and dX, dY, dZ with a time-aligned timestamp. NewData registers each sender
 * and passes the sample to CalculateDistance. CalculateDistance files the sample into one of two
 * PositionSeries buffers and aligns the two newest samples to a common time when they are close,
 * then publishes. OnTimer initialises the node with the two provider keys once both have been
 * seen. PositionSeries holds a short, time-ordered window of positions and interpolates within it.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils.LiveData;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Alvetro.Common.Utils;
using Alvetro.Common.ESerializer;
using CaltaTec;
using SelroNor;
using EOpenCL;
using EJoystick;
using Alvetro.MGeodesy;
using Alvetro.Utils;

namespace NaviModel
{
    public class LiveDistanceProvider_depreciated : LiveDataProviderNode<EVector3D>
    {
        #region vars
        /// <summary>
        /// Records each sender key in order of first arrival; OnTimer waits for exactly two entries
        /// before initialising.
        /// </summary>
        private readonly Dictionary<TimeSeriesKey, int> vDataProviders = new Dictionary<TimeSeriesKey, int>();
        private readonly PositionSeries _fromSeries = new PositionSeries();
        private readonly PositionSeries _toSeries = new PositionSeries();
        /// <summary>
        /// Latest buffered position of each side, or null while that series is empty.
        /// </summary>
        private EVector3D _fromPos => _fromSeries.p;
        private EVector3D _toPos => _toSeries.p;
        #endregion

        public double Range3D_m;
        public double Range2D_m;
        public double Bearing_deg;

        private System.Drawing.Color _color = System.Drawing.Color.AliceBlue;
        protected int m_DisplayLineWidth = 1;
        /// <summary>
        /// A 16-bit on/off dash pattern; 0xFFFF is all ones, a solid line.
        /// </summary>
        protected int m_DisplayLineStyle = 0xFFFF;
        private bool showAnnotation = true;

        public static LiveDistanceProvider_depreciated GetLiveDataNode()
        {
            var ldp = new LiveDistanceProvider_depreciated();
            ldp.Init(2, false);
            return ldp;
        }

        #region GUI
        public string TrackStyle
        {
            // Each 1 bit becomes '-' and each 0 bit a space, so 0xFF00 reads as eight dashes then
            // eight spaces. Convert.ToString drops leading zero bits, so a pattern whose top bit
            // is 0 yields fewer than 16 characters.
            get { return Convert.ToString(m_DisplayLineStyle, 2).Replace("1", "-").Replace("0", " "); }
            set
            {
                // Inverse of the getter. Characters other than '-' and space are left as
                // non-binary digits, and Convert.ToInt32 then throws a FormatException.
                string s = value.Replace("-", "1").Replace(" ", "0");
                m_DisplayLineStyle = Convert.ToInt32(s, 2);
            }
        }
        #endregion

        /// <summary>
        /// Gets the type name. Used to control visibility of types in C# Sandbox.
        /// </summary>
        /// <returns>The type name</returns>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Gets the type name. Used to control visibility of types in C# Sandbox.
        /// </summary>
        /// <returns>The type name</returns>
        public static string s_GetTypeName()
        {
            return "LiveDistanceProvider";
        }

        /// <summary>
        /// Returns the name of the data node
        /// </summary>
        /// <param name="dataProviders"></param>
        /// <returns></returns>
        public override string GetName(List<TimeSeriesKey> dataProviders)
        {
            return $"Distance from {dataProviders[0].DataProvider} to {dataProviders[1].DataProvider}";
        }

        internal override void NewData(EVector3D data, DateTime time, TimeSeriesKey dataProvider)
        {
            if (!vDataProviders.ContainsKey(dataProvider))
            {
                vDataProviders.Add(dataProvider, vDataProviders.Count);
            }

            var pos3D = new Record<EVector3D>(time, data);
            CalculateDistance(pos3D, dataProvider);
        }

        public override bool OnTimer(int ticks)
        {
            // Initialises the base with both sender keys once it is not yet initialised,
            // _RecreateObjects is empty and both senders are known.
            if (!Initialized && _RecreateObjects.Count == 0 && vDataProviders.Count == 2)
            {
                // set the names of the two providers
                Init(vDataProviders.Keys.ToList()); 
            }
            return base.OnTimer(ticks);
        }

        /// <summary>Called when the properties to show in the Properties Grid are to be decided</summary>
        /// <param name="dgc">The Properties Grid to show the data in</param>
        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Display");
            dgc.addList("Track Style", nameof(TrackStyle), GetTrackStyles(), "Style to draw the track with");
            dgc.addInt("Track Width", nameof(m_DisplayLineWidth), string.Empty, 1, "Width of track line");
            dgc.addColor("Color", "_color", "Color of the distance line");
            dgc.addBool("Show Annotation", nameof(showAnnotation), "Toggle Annotation on and off");
        }

        // Styles to show in drop-down box for Trackstyle
        private IEnumerable<string> GetTrackStyles()
        {
            // Every entry is 16 characters, so a choice made in the grid round-trips through the
            // TrackStyle setter into a full 16-bit pattern.
            return new List<string>()
            {
                "----------------",
                "--------        ",
                "----    ----    ",
                "--  --  --  --  ",
                "- - - - - - - - ",
                "---     ---     ",
                "------  ------  "
            };
        }

        private void CalculateDistance(Record<EVector3D> pos, TimeSeriesKey dataProvider)
        {
            // Samples that arrive before the base holds exactly two live data entries are dropped,
            // not buffered.
            if (_LiveData == null || _LiveData.Count != 2)
                return;
            // Samples from the first live data entry feed the from side; any other sender feeds
            // the to side.
            if (_LiveData[0].LiveDataType == dataProvider)
                _fromSeries.add(pos);
            else
                _toSeries.add(pos);

            var t = pos.TimeStamp;
            var (tf, pf) = _fromSeries.GetLast();
            var (tt, pt) = _toSeries.GetLast();
            // When the two newest samples are less than 2 s apart, both sides are evaluated at the
            // earlier of the two times. One side then uses its newest sample and the other is
            // interpolated back. Example: from at 100.0 s and to at 100.4 s gives time 100.0,
            // which also becomes the published timestamp. With a larger gap, the raw newest
            // positions and the incoming sample's time are used.
            if (Math.Abs(tt - tf) < 2.0)
            {
                t = tf<tt?_fromSeries.getTime(tf):_toSeries.getTime(tt);
                var time = tf<tt?tf:tt;
                pf = _fromSeries.getat(time);
                pt = _toSeries.getat(time);
            }
            // getat also returns null for a time at or before a series' first sample. Each side
            // therefore needs at least two samples spanning the aligned time before anything is
            // published.
            if (pf == null || pt == null)                       // if not initialized with two positions
                return;
            
            Range2D_m = pf.horizontalDistance(pt);
            Range3D_m = pf.Distance(pt);
            Bearing_deg = pf.bearingTo(pt);

            GlobalSingleton.LiveDataHandler.AddData(this, Range3D_m, "Range 3D", "Distance", "m", t);
            GlobalSingleton.LiveDataHandler.AddData(this, Range2D_m, "Range 2D", "Distance", "m", t);
            GlobalSingleton.LiveDataHandler.AddDataWithDegreeUnit(this, Bearing_deg, "Bearing", "Bearing", t);
            // Components are to minus from, in the positions' own units.
            GlobalSingleton.LiveDataHandler.AddData(this, pt.x - pf.x, "dX", "Distance", "m", t);
            GlobalSingleton.LiveDataHandler.AddData(this, pt.y - pf.y, "dY", "Distance", "m", t);
            GlobalSingleton.LiveDataHandler.AddData(this, pt.z - pf.z, "dZ", "Distance", "m", t);
        }

        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = true;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeInt(ref m_DisplayLineStyle, "m_DisplayLineStyle", m_DisplayLineStyle);
            ser.SerializeColor(ref _color, "_color", _color);
            ser.SerializeInt(ref m_DisplayLineWidth, "m_DisplayLineWidth", m_DisplayLineWidth);
            ser.SerializeBool(ref showAnnotation, "ShowAnnotation", true);
        }
    }
    /// <summary>
    /// Keeps parallel lists of times and positions in strictly increasing time order. Every member
    /// that touches the lists takes _lockObj, so both lists change together and stay the same
    /// length.
    /// </summary>
    class PositionSeries
    {
        /// <summary>
        /// Static, so every series measures seconds from the same origin and times from the from
        /// and to buffers can be compared directly.
        /// </summary>
        private static DateTime t0 = DateTime.Now;
        object _lockObj = new object();
        private List<double> vt = new List<double>();
        private List<EVector3D> vp = new List<EVector3D>();

        public EVector3D p { get {
                lock (_lockObj)
                {
                    if (vp.Count == 0) return null;
                    return vp.Last();
                }
        } }
        public DateTime t {
            get
            {
                lock (_lockObj)
                {
                    if (vt.Count == 0) return DateTime.MinValue;
                    return t0.AddSeconds(vt.Last());
                }
            }
        }

        public (double,EVector3D) GetLast()
        {
            lock (_lockObj)
            {
                if (vt.Count == 0) return (0.0, null);
                return (vt.Last(), vp.Last());
            }
        }
        public void add(Record<EVector3D> p)
        {
            lock (_lockObj)
            {
                //t is in seconds!!!
                var t = (p.TimeStamp - t0).TotalSeconds;
                // Only strictly newer samples are appended. An equal or older sample is ignored,
                // unless it is more than 5 s older than the newest; that clears the buffer and
                // restarts it from that sample.
                if (vt.Count==0 || t > vt.Last())
                {
                    vt.Add(t);
                    vp.Add(p.Data);
                }
                else
                {
                    if (t<vt.Last()-5.0)               // keep history for 5 seconds
                    {
                        vt.Clear();                         // clear history if timestamp goes from old .kdf to real time data
                        vp.Clear();
                        vt.Add(t);
                        vp.Add(p.Data);
                    }
                    return;
                }
                // Trimming starts above 10 samples and removes from the front while the window
                // spans more than 5 s, keeping at least 3. Example: 12 samples at 0 to 11 s lose
                // the first six, leaving 6 to 11 s.
                if (vt.Count>10)
                {
                    var tlast = vt.Last();
                    while (tlast-vt[0]>5.0 && vt.Count>3)       // keep history for 5 seconds
                    {
                        vt.RemoveAt(0);
                        vp.RemoveAt(0);
                    }
                }
            }
        }
        internal EVector3D getat(double t)
        {
            lock (_lockObj)
            {
                if (vt.Count == 0) return null;
                var tt = t;
                // Only times after the first sample and up to and including the last are
                // interpolated; anything outside returns null, with no extrapolation.
                if (tt <= vt.First()) return null;
                if (tt > vt.Last()) return null;
                return Geometry.PointAlongLine(vp, vt, tt, false);
            }
        }

        public DateTime getTime(double t_sec)
        {
            // Turns a stored seconds offset back into a DateTime using the shared static origin.
            return t0.AddSeconds(t_sec);
        }
    }
}
