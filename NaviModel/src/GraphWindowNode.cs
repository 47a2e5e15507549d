/*
 * Plots live numeric data in a docked graph form, against time, sample count or KP. Each child
 * GraphSeries owns a GraphLine, and the node's timer keeps the painter's lines in step with the
 * visible children, in both directions. A LiveGraphSeries is built from a TimeSeriesKey the user
 * picks, filled from stored history, then fed by a listener that converts each sample to its
 * display unit and adds it in the current axis domain. Loaded series keep their serialized key as
 * RecreateObject and are rebuilt once a matching producer exists. Axis settings are serialized and
 * are pushed to the painter through property setters.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using static Alvetro.Utils.GraphPainter;
using Alvetro.Utils.LiveData;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static NaviModel.GraphWindowNode;

namespace NaviModel
{
    public class GraphWindowNode : ENMSelectable
    {
        /// <summary>
        /// Time plots seconds since timeOffset, Count plots a running sample index, and KP plots
        /// the KP of the series' interpolated position at each sample time.
        /// </summary>
        public enum XAxisDomain
        {
            Time,Count,KP
        }
        private XAxisDomain _axisDomain;
        enum YAxisDirectionEnum { Up, Down }
        private YAxisDirectionEnum _axisDirection;
        private double _maxY;
        private double _minY;
        private GraphForm _form;
        /// <summary>
        /// The MaxSeriesSize setter copies this to the maxSize of each child line; 400 matches the
        /// serializer default.
        /// </summary>
        private int _maxSeriesSize = 400;
        /// <summary>
        /// While false, each new live sample forces the painter's Y range to _minY.._maxY.
        /// </summary>
        private bool _AutomaticYAxis = true;
        /// <summary>
        /// A series bound to one TimeSeriesKey; LiveData is get-only, so it stays null when built
        /// with the parameterless constructor.
        /// </summary>
        public class LiveGraphSeries : GraphSeries
        {
            /// <summary>
            /// Set by the full constructor, and reassigned to form.Refresh when the owning node
            /// loads, so loaded series can still repaint the form.
            /// </summary>
            public Action RefreshForm;
            private LiveDataPicker _PositionPicker;

            /// <summary>
            /// Set only while loading; a non-null value marks this series to be replaced by
            /// CheckForChildrenToRecreate.
            /// </summary>
            public LiveDataSerializeObject RecreateObject { get; private set; }
            public TimeSeriesKey LiveData { get; }
            /// <summary>
            /// Passes the picked EVector3D history and its timestamps, as seconds since 1970-01-01,
            /// to Geometry.PointAlongLine with the query time in the same seconds. Returns null
            /// when there is no picker or no history.
            /// </summary>
            public EVector3D GetPosition(DateTime time)
            {
                if (_PositionPicker == null) { return null; }
                var history = GlobalSingleton.LiveDataHandler.GetHistory<EVector3D>(_PositionPicker.DataProvider, _PositionPicker.DataName);
                // The offset only needs to be shared by the timestamps and the query time, so that
                // all three values are on the same scale.
                var offset = new DateTime(1970, 1, 1);
                if (!history.Any()) { return null; }
                return Geometry.PointAlongLine(history.Select(x => x.Data).ToList(),
                    history.Select(x => (x.TimeStamp - offset).TotalSeconds).ToList(),
                    (time - offset).TotalSeconds);
            }
            public Color SeriesColor
            {
                get { return line.color; }
                // Repaints the form right away so the new color shows.
                set
                {
                    line.color = value;
                    if (RefreshForm != null) { RefreshForm(); }
                }
            }

            public LiveGraphSeries() { }

            public LiveGraphSeries(TimeSeriesKey timeSeriesKey, Color lineColor, Action refreshForm)
            {
                RefreshForm = refreshForm;
                this.line.color = lineColor;
                this.EModel.Name = $"{timeSeriesKey.DataProvider.GetLabel()}: {timeSeriesKey.DataName}";
                LiveData = timeSeriesKey;
                // The first EVector3D data type of the same provider becomes the position source
                // for KP; when there is none, GetPosition returns null and KP mode adds no points.
                var dataType = GlobalSingleton.LiveDataHandler.GetDataType<EVector3D>(LiveData.DataProvider).FirstOrDefault();
                if (dataType != null)
                {
                    _PositionPicker = new LiveDataPicker(dataType);
                }
                line.Name = timeSeriesKey.DataName;
            }
            /// <summary>
            /// `new` hides the base class's static of the same name.
            /// </summary>
            public static new string s_GetTypeName() { return "LiveGraphSeries"; }
            public override string GetTypeName()
            {
                return s_GetTypeName();
            }
            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeColor(ref line.color, "Color", AlvetroWebColors.getNextProfileColor());
                // Wraps LiveData for the serializer; when loading, the filled object is kept as
                // RecreateObject, because this series cannot rebind itself.
                LiveDataSerializeObject pickerValues = new LiveDataSerializeObject(LiveData);
                pickerValues.Serialize(ser, "GraphForm");
                if (ser.IsLoading())
                {
                    RecreateObject = pickerValues;
                }
            }
            public override bool OnTimer(int ticks)
            {
                // This check uses its own key, separate from the base class's "nameCheck", so a
                // rename both refreshes the form here and triggers Renamed in the base.
                if (DirtyCheck.begin(this, "nameChecker").add(EModel.Name).isDirty()){
                    if (RefreshForm != null) { RefreshForm(); }
                }
                return base.OnTimer(ticks);
            }
            /// <summary>
            /// Rebuilds all points from stored history in the node's current axis domain. EVector3D
            /// data plots only its x component with no unit conversion, while double data goes
            /// through ToDisplayUnit.
            /// </summary>
            public override void reformat(GraphWindowNode node)
            {
                if(LiveData == null) { return; }

                line.clear();
                if(LiveData.DataType == typeof(EVector3D))
                {
                    var history = GlobalSingleton.LiveDataHandler.GetHistory<EVector3D>(LiveData.DataProvider, LiveData.DataName);
                    foreach (var s in history)
                    {
                        AddData(line, s.Data.x, s.TimeStamp, node.timeOffset, node.AxisDomain);
                    }
                }
                if(LiveData.DataType == typeof(double))
                {

                    var history = GlobalSingleton.LiveDataHandler.GetHistory<double>(LiveData.DataProvider, LiveData.DataName);
                    foreach(var s in history)
                    {
                        AddData(line, ToDisplayUnit(LiveData, s.Data), s.TimeStamp, node.timeOffset, node.AxisDomain);
                    }
                }
                node.invalidate();
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                base.GetDynamicGrid(dgc);
                dgc.addColor("Color", "SeriesColor", "Color of this series");
                dgc.addForm("Position data", _PositionPicker, "Position data for this Live Data, used to calculate KP position");
            }
            /// <summary>
            /// Keeps the line's display name matching the label after a rename.
            /// </summary>
            public override void Renamed()
            {
                this.line.Name = GetLabel();
            }
            /// <summary>
            /// Appends one sample. The X value depends on the domain, and in KP mode samples with
            /// no known position are dropped.
            /// </summary>
            public void AddData(GraphLine line, double value, DateTime time, DateTime timeOffset, XAxisDomain axisDomain)
            {
				// Example: a sample one minute after timeOffset gets X = 60.
				if (axisDomain == XAxisDomain.Time) line.add(new EVector2D((time - timeOffset).TotalSeconds, value));
                if (axisDomain == XAxisDomain.KP)
                {
                    var position = GetPosition(time);
                    if (position != null)
                    {
                        double kp = GlobalSingleton.DataModel.GetKp(position);
                        // A KP equal to 1e300 is not plotted.
                        if (kp != 1e300)
                        {
                            line.add(new EVector2D(kp, value));
                        }
                    }
                }
                // In Count mode the X value is one more than the last point's X, so samples keep
                // advancing after old points are dropped.
                if (axisDomain == XAxisDomain.Count) line.add(new EVector2D(line.pts.Count > 0 ? line.pts.Last().x + 1 : 0, value));
            }
        }
        /// <summary>
        /// Creates the form on first use and again whenever it has been disposed. A new form starts
        /// with no lines, and OnTimer re-adds the lines of visible children.
        /// </summary>
        private GraphForm form { get
            {
                if (_form == null || _form.IsDisposed)
                {
                    _form = new GraphForm(this, EModel.Name);
                }
                return _form;
            }
        }
        DateTime timeOffset = new DateTime(1970, 1, 1);
        /// <summary>
        /// Setting AxisDomain reads form, so the form exists and its X formatter is set from
        /// construction on.
        /// </summary>
        public GraphWindowNode() : base()
        {
            EModel.Name = "Graph";
            AxisDomain = XAxisDomain.Time;
        }
        /// <summary>
        /// Opens the live-data chooser at once and returns null when no series ended up in the
        /// painter, for example when the user cancelled.
        /// </summary>
        public static GraphWindowNode GetLiveGraphWindowNode()
        {
            var gn = new GraphWindowNode();
            gn.onAddLiveData();
            if(!gn.form.painter.lines.Any()) { return null; }
            return gn;
        }
        public static string s_GetTypeName()
        {
            return "GraphWindow";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public override EDockForm getForm()
        {
            return form;
        }

        internal void onGraphFormClick()
        {
            Select(this);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Add Live Data");
        }
        /// <summary>
        /// The base consumes its own item indices and returns the rest; after that, index 0 is "Add
        /// Live Data". The post-decrement passes on the reduced index to any further handler.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                onAddLiveData();
            }
            return nIndex;
        }
        /// <summary>
        /// Switching the domain changes the X formatter and label, then makes every child rebuild
        /// its points, because points stored in one domain are meaningless in another.
        /// </summary>
        private XAxisDomain AxisDomain
        {
            get { return _axisDomain; }
            set
            {
                _axisDomain = value;
                if(_axisDomain == XAxisDomain.Time)
                {
                    form.painter.xNumberFormat = new dateTimeNumberFormatter(timeOffset);
                    form.painter.XLabel = "Time";
                }
                if (_axisDomain == XAxisDomain.KP)
                {
                    form.painter.xNumberFormat = new defaultNumberFormatter();
                    form.painter.XLabel = "KP";
                }
                if(_axisDomain == XAxisDomain.Count)
                {
                    form.painter.xNumberFormat = new defaultNumberFormatter();
                    form.painter.XLabel = "Count";
                }
                form.painter.XAxisSettings.ShowLabel = true;
                foreach (GraphSeries series in m_Children)
                {
                    series.reformat(this);
                }
            }
        }
        private YAxisDirectionEnum AxisDirection
        {
            get { return _axisDirection; }
            set
            {
                _axisDirection = value;
                // Down is drawn by inverting the painter's Y axis.
                form.painter.invertedY = _axisDirection == YAxisDirectionEnum.Down;
                invalidate();
            }
        }
        private bool AutomaticYAxis
        {
            get { return _AutomaticYAxis; }
            // Turning manual mode on seeds _maxY and _minY from the currently fitted view. Turning
            // it back to automatic clears the forced view so the painter fits the data again.
            set
            {
                _AutomaticYAxis = value;
                if (_AutomaticYAxis) { form.painter.forcedViewSize = null; }
                else
                {
                    var fittedView = form.painter.getFittedView();
                    _maxY = fittedView.ymax;
                    _minY = fittedView.ymin;
                }
            }
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Graph Settings");
            dgc.addInt("Max Series Size", "MaxSeriesSize",
                "records", 1, "Max number of values to hold in the series. Oldest data is thrown away.");
            dgc.addEnum("Axis Domain", "AxisDomain","");
            dgc.addEnum("Y-Axis", "AxisDirection", "");
            dgc.addBool("Automatic Y axis", "AutomaticYAxis", "Set to false if you want to specify the min and max for the Y axis manually.");
            // The Max Y and Min Y rows appear only in manual mode.
            if (!_AutomaticYAxis){
                dgc.addDouble("\tMax Y", "_maxY", "", 1, "Max value in Y.");
                dgc.addDouble("\tMin Y", "_minY", "", 1, "Min value in Y.");
            }
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeInt(ref _maxSeriesSize, "MaxSeriesSize", 400);
            ser.SerializeEnum<XAxisDomain>(ref _axisDomain, "AxisDomain", XAxisDomain.Time);
            ser.SerializeEnum<YAxisDirectionEnum>(ref _axisDirection, "AxisDirection",YAxisDirectionEnum.Up);
            ser.SerializeBool(ref _AutomaticYAxis, "_AutomaticYAxis", true);
            ser.SerializeDouble(ref _maxY, "_maxY", Double.MaxValue);
            ser.SerializeDouble(ref _minY, "_minY", Double.MinValue);
            // Loaded values are sent through the setters so that the painter, the line sizes and
            // the series points match them; RefreshForm is rebound because loaded series are not
            // built with a callback.
            if (ser.IsLoading())
            {
                MaxSeriesSize = _maxSeriesSize;
                AxisDomain = _axisDomain;               
                AxisDirection = _axisDirection;
                foreach (var series in m_Children.OfType<LiveGraphSeries>())
                {
                    series.RefreshForm = form.Refresh;
                }
            }
        }
        private int MaxSeriesSize
        {
            get { return _maxSeriesSize; }
            set
            {
                _maxSeriesSize = value;
                for (int i = 0; i < m_Children.Count; i++)
                {
                    if (m_Children[i] is GraphSeries gSeries)
                    {
                        gSeries.line.maxSize = _maxSeriesSize;
                    }
                }
            }
        }
        
        /// <summary>
        /// Lets the user pick numeric series, starting from the keys already shown. A null result
        /// cancels with no change. Newly chosen keys get new series, and series whose keys were
        /// deselected are removed.
        /// </summary>
        private void onAddLiveData()
        {
            var currentGraphSeries = getSelectables<LiveGraphSeries>();
            var allTimeSeriesKeys = currentGraphSeries.Select(x => x.LiveData).Where(x => x != null).ToList();
            var availableTimeSeriesKeys = GlobalSingleton.LiveDataHandler.SelectNumericDataTypes(allTimeSeriesKeys);
            if(availableTimeSeriesKeys == null) { return; }

            // Kind of exclusive disjunction
            // Currently a graphSerie has to correspond to a TimeSeriesKey
            var missing = allTimeSeriesKeys.Except(availableTimeSeriesKeys).ToList();
            // Keys chosen now but not shown before; missing is the reverse, keys shown before but
            // not chosen now.
            var toCreate = availableTimeSeriesKeys.Except(allTimeSeriesKeys).ToList();
            
            if (toCreate.Any())
            {
                // The form title takes the first new key's text.
                form.Text = toCreate.First().ToString();
                foreach (TimeSeriesKey o in toCreate)
                {
                    AddLiveGraphSerie(o);
                }
                Refresh();
            }

            if (missing.Any())
            {
                foreach(LiveGraphSeries key in currentGraphSeries.Where(x => missing.Contains(x.LiveData)))
                {
                    // Removal is silent, with NoEvents; the removed line leaves the painter on the
                    // next OnTimer pass.
                    key.m_Parent.RemoveChild(key, ESelectable.RemoveEvents.NoEvents);
                }
            }
        }
        /// <summary>
        /// Picks the next palette color by the painter's line count unless a color is given, adds
        /// the line to the painter and the series as a child, replays history, then subscribes for
        /// new samples.
        /// </summary>
        private void AddLiveGraphSerie(TimeSeriesKey timeSeriesKey, Color? color=null)
        {
            DateTime timeOffset = new DateTime(1970, 1, 1);
            if(!color.HasValue)
            {
                color = AlvetroWebColors.getColor(form.painter.lines.Count);
            }
            LiveGraphSeries ss = new LiveGraphSeries(timeSeriesKey, color.Value, () => { form.Refresh(); });
            form.painter.addLine(ss.line);
            AddChild(ss);
            var history = GlobalSingleton.LiveDataHandler.GetHistory<double>(timeSeriesKey.DataProvider, timeSeriesKey.DataName);
            // History is laid out in the current axis domain and display unit, and it is read as
            // double only.
            foreach (var x in history) ss.AddData(ss.line, ToDisplayUnit(timeSeriesKey, x.Data), x.TimeStamp, timeOffset, AxisDomain);
            // AxisDomain is read on each callback, so new samples follow the domain in force when
            // they arrive. In manual mode the fitted view is forced to the stored Y range after
            // each sample.
            GlobalSingleton.LiveDataHandler.StartListening<double>(timeSeriesKey.DataProvider, timeSeriesKey.DataName, (value, time) =>
            {
                double parsedValue = ToDisplayUnit(timeSeriesKey, value);
                ss.AddData(ss.line, parsedValue, time, timeOffset, AxisDomain);
                if (!AutomaticYAxis)
                {
                    var fittedView = form.painter.getFittedView();
                    fittedView.ymax = _maxY;
                    fittedView.ymin = _minY;
                    form.painter.forcedViewSize = fittedView;
                }
                Update();
            });
        }

        /// <summary>
        /// Formats the value with the series' unit through UnitFormatter, then strips the text back
        /// to a number, so plotted values are in the unit the formatter displays.
        /// </summary>
        private static double ToDisplayUnit(TimeSeriesKey key, double value)
        {
            return ParseDouble(new UnitFormatter(GlobalSingleton.LiveDataHandler.getUnit(key.DataProvider, key.DataName)).asString(value));
        }
        /// <summary>
        /// Drops every character except digits, '.', ',', '+' and '-', then parses what is left;
        /// for example "-3.2 °C" becomes "-3.2". result starts at 0 and is passed by reference to
        /// EUtil.Parse.
        /// </summary>
        public static double ParseDouble(string input)
        {
            string str =  Regex.Replace(input, @"[^0-9.,+-]", "");
            double result = 0;
            global::Alvetro.Utils.EUtil.Parse(str, ref result, 1.0);
            return result;
        }
        public void Update()
        {
            invalidate();
        }
        /// <summary>
        /// Asks the user for waypoints and adds one DOBSeries per pick, each with the next palette
        /// color; a null pick does nothing.
        /// </summary>
        private void onAddDobSeries()
        {
            List<E3DLink> entlist = GetDataModel().getSelectablesFromUser<E3DLink>("Select a Waypoint");
            if (entlist == null) { return; }
            for (int i = 0; i < entlist.Count; i++)
            {
                DOBSeries ss = new DOBSeries(entlist[i]);
                ss.line.color = AlvetroWebColors.getColor(form.painter.lines.Count);
                form.painter.addLine(ss.line);
                AddChild(ss);
            }
            Refresh();
        }
		
        /// <summary>
        /// In KP mode the point is scaled by 0.01 before PositionToKp, and the result is 0 when
        /// there is no KP provider. Time gives seconds since timeOffset, and Count gives the index
        /// passed in.
        /// </summary>
        internal double toX(DateTime dt, int index, EVector3D p)
        {
            if(AxisDomain == XAxisDomain.KP)
            {
                var runline = GetDataModel().GetKpProvider();
                if (runline == null) { return 0; }
                return runline.GetKpForGui(runline.PositionToKp(p * 0.01));
            }
            if(_axisDomain == XAxisDomain.Time)
            {
                return (dt - timeOffset).TotalSeconds;
            }
            if (AxisDomain == XAxisDomain.Count) return index;
            return 0;
        }
        internal void invalidate()
        {
            // Goes through the form property, so it can create a new form if the old one was
            // disposed.
            form.control.Invalidate();
        }
        override protected void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
            base.getPropertyFlags(pf);
        }
        /// <summary>
        /// Runs two passes. First, visible children get their lines added to the painter and hidden
        /// ones get them removed. Second, any painter line that no child owns is removed. Then
        /// series waiting for recreation are checked.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            base.OnTimer(ticks);

            // Sync CHILDREN and PainterLines

            // SYNC CHILD SELECTABLES from Painter Lines
            // *** any gui visibility flags we set should override the painter's lines collection here.
            foreach (var child in m_Children)
            {
                // The cast expects every child to be a GraphSeries.
                GraphSeries graphSeries = (GraphSeries)child;
                bool painterHasLine = form.painter.lines.Contains(graphSeries.line);
                if (graphSeries.IsVisible())
                {
                    if (!painterHasLine)
                    {
                        form.painter.addLine(graphSeries.line);
                        invalidate();
                    }
                }
                else
                {
                    if (painterHasLine)
                    {
                        form.painter.removeLine(graphSeries.line);
                        invalidate();
                    }
                }
            }
            // SYNC PAINTER LINES from Child Selectables
            for (int i = 0; i < form.painter.lines.Count; i++)
            {
                var line = form.painter.lines[i];

                // find this line in child	graph series
                bool isChild = false;
                for (int j = 0; j < m_Children.Count; j++)
                {
                    GraphSeries childSeries = (GraphSeries)m_Children[j];
                    if (line == childSeries.line)
                    {
                        isChild = true;
                    }
                }
                if (!isChild)
                {
                    form.painter.removeLine(line);
                    invalidate();
                    // Steps back after a removal because the list shifts: when lines[2] is
                    // removed, the old lines[3] becomes lines[2] and must still be checked.
                    i--;
                }

            }
            CheckForChildrenToRecreate();
            return false;
        }
        /// <summary>
        /// Runs only when the handler's series count has changed since the last check. A waiting
        /// series is rebuilt when a producer with the same type name and label exists, and only for
        /// double data. The old child is taken out of m_Children and a new series is added with the
        /// old color; its stale line is then removed by OnTimer's second pass.
        /// </summary>
        private void CheckForChildrenToRecreate()
        {            
            var childrenToRecreate = m_Children.OfType<LiveGraphSeries>().Where(x => x.RecreateObject != null).ToList();
            if (childrenToRecreate.Any() && DirtyCheck.begin(this, "LiveDataChecker").add(GlobalSingleton.LiveDataHandler.numTimeSeries()).isDirty())
            {
                var producers = GlobalSingleton.LiveDataHandler.GetDataProducers();
                for (int i = childrenToRecreate.Count - 1; i >= 0; i--)
                {
                    var recreateChild = childrenToRecreate[i];
                    if (producers.Any(x => x.GetTypeName().Equals(recreateChild.RecreateObject.typename) &&
                        x.GetLabel().Equals(recreateChild.RecreateObject.label)))
                    {
                        TimeSeriesKey ts = null;
                        if (recreateChild.RecreateObject.DataType == typeof(double))
                        {
                            ts = GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(recreateChild.RecreateObject.typename,
                            recreateChild.RecreateObject.label, recreateChild.RecreateObject.DataName);
                        }
                        if (ts != null)
                        {
                            m_Children.Remove(recreateChild);
                            AddLiveGraphSerie(ts, recreateChild.SeriesColor);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps skin palette entries c1, c3 and c5 to the graph's background, grid and text colors.
    /// </summary>
    public class NaviModelGraphColorHost : IColorHost
    {
        public virtual void getGraphColors(skin s)
        {
            SkinPalette p = GlobalSingleton.getSkinColors();
            s.bgcolor = p.c1;
            s.gridcolor = p.c3;
            s.textcolor = p.c5;
        }
    }
    /// <summary>
    /// Base for plotted series. It owns one GraphLine, calls Renamed when the model name changes,
    /// and sets the draw type to AllPoints on every tick.
    /// </summary>
    public class GraphSeries : ENMSelectable
    {
        public GraphLine line = new GraphLine();
        public virtual void reformat(GraphWindowNode node)
        {

        }
        public virtual void Renamed()
        {
        }
        public override bool OnTimer(int ticks)
        {
            if (DirtyCheck.begin(this, "nameCheck").add(EModel.Name).isDirty())
            {
                Renamed();
            }
            line.drawType = GraphLine.DrawType.AllPoints;
            return base.OnTimer(ticks);
        }

    }

    /// <summary>
    /// A plain record of a timed position with a validity flag, a DOB value in centimetres and an
    /// index.
    /// </summary>
    class TimedPosition
    {
        public bool validz;
        public DateTime time;
        public EVector3D position;
        public double dob_cm;
        public int index;
    }

}
