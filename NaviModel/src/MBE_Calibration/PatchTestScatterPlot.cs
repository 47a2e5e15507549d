/*
 * Draws a scatter plot for a calibration object, with one point series per scan of the object
 * passed to the constructor. Each axis reads a source series as (time, value) pairs and can
 * high-pass filter it. mbeLine matches each X sample with the latest Y sample at or before its
 * time, then plots the two values against each other. All lines share one options object. SetAxis
 * and the context menu replace options.X or options.Y, then rerun the data-changed handler, which
 * rebuilds every line and refreshes the labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Alvetro.Utils.GraphPainter;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry.Filters;

namespace NaviModel.MBE_Calibration
{
    public class PatchTestScatterPlot : SelroNor.GraphPainterControl
    {
        /// <summary>
        /// Shared by reference with every mbeLine built in the constructor. Axis changes replace X
        /// or Y on this instance rather than the instance itself, which is how the lines see them.
        /// </summary>
        public mbeLineOptions options = new mbeLineOptions();

        /// <summary>
        /// Held weakly so the plot does not keep the calibration alive; the data-changed handler
        /// checks that the target is still alive.
        /// </summary>
        System.WeakReference m_mbecalib;

        public class mbeLineOptions
        {
            /// <summary>
            /// One axis: the source series to read, the beam index used when the source is Beam,
            /// and whether the values are high-pass filtered.
            /// </summary>
            public class Axis
            {
                public enum sourceTypes { Roll, Pitch, Gyro, Bathy, Heave, Easting, Northing, Tide, Time, Beam }

                public sourceTypes selectedType;
                int beamNumber;

                bool highPass;

                public Axis()
            	{
                   
            	}

                /// <summary>
                /// Turns an evenly sampled list into (time, value) pairs with time = dt * index, so
                /// with dt 0.1 the sample at index 5 lands at 0.5. A null list or null values give
                /// an empty array rather than null, and updateData treats the two differently.
                /// </summary>
                public EVector2D[] fastToList(SelroNor.NaviEditBlock.fastInterpolatedList l)
                {
                    if (l == null || l.vals == null) return new EVector2D[0];

                    EVector2D[] ret = new EVector2D[l.vals.Length];
                    for (int i = 0; i < ret.Length; i++)
                    {
                        ret[i] = new EVector2D(l.dt * i, l.vals[i]);
                    }

                    return ret;
                }

                /// <summary>
                /// Axis label: Beam shows its index, e.g. "Beam 3", and other sources show their
                /// enum name.
                /// </summary>
                public string Name()
                {
                    if (selectedType == sourceTypes.Beam)
                        return "Beam " + beamNumber.ToString();

                    return selectedType.ToString();
                }

                /// <summary>
                /// When highPass is set, each y is replaced with a value from the filtered series
                /// and each x is kept. A null series, which is what Time gives, is returned as is.
                /// </summary>
                public EVector2D[] getData(SelroNor.NaviEditBlock.BeamCollection collection)
                {
                    EVector2D[] r = doGetData(collection);
                    if (r == null) return r;

                    if (highPass)
                    {
                        // The kernel is built as a sinc, normalized and converted to high-pass.
                        // The y values are then copied into a plain double array, because the
                        // filter takes one.
                        double[] impulseResponseHP = ImpulseResponse.sinc(10, 0.5);
                        ImpulseResponse.normalizeDC(impulseResponseHP);
                        ImpulseResponse.LowPassToHighPass(impulseResponseHP);

                        double[] data = new double[r.Length];
                        for (int i = 0; i < data.Length; i++)
                            data[i] = r[i].y;

                        data = ImpulseResponse.filter(impulseResponseHP, null, data);

                        for (int i = 0; i < data.Length; i++)
                        {
                            if (i >= r.Length) break;
                            r[i].y = data[i + 5];
                        }
                    }

                    return r;
                }

                /// <summary>
                /// Time yields null, which updateData reads as "use sample time for this axis".
                /// </summary>
                public EVector2D[] doGetData(SelroNor.NaviEditBlock.BeamCollection collection)
                {
                    switch (selectedType)
                    {
                        case (sourceTypes.Roll):
                            return fastToList(collection.vesselInfo.list_roll);
                        case (sourceTypes.Pitch):
                            return fastToList(collection.vesselInfo.list_pitch);
                        case (sourceTypes.Gyro):
                            return fastToList(collection.vesselInfo.list_gyro);
                        case (sourceTypes.Bathy):
                            return fastToList(collection.vesselInfo.list_bathy);
                        case (sourceTypes.Heave):
                            return fastToList(collection.vesselInfo.list_heave);
                        case (sourceTypes.Easting):
                            return fastToList(collection.vesselInfo.list_posE);
                        case (sourceTypes.Northing):
                            return fastToList(collection.vesselInfo.list_posN);
                        case sourceTypes.Tide:
                            return fastToList(collection.vesselInfo.list_tide);
                        case (sourceTypes.Time):
                            return null;
                        case (sourceTypes.Beam):
                            return beamList(collection);
                    }

                    return null;
                }

                /// <summary>
                /// Adds one point per scan that has at least beamNumber + 1 results, with x the
                /// scan's txTime_s and y the z of that beam. Shorter scans are skipped, and a
                /// negative beam number gives null.
                /// </summary>
                private EVector2D[] beamList(SelroNor.NaviEditBlock.BeamCollection collection)
                {
                    List<EVector2D> res = new List<EVector2D>();
                    if (beamNumber < 0) return null;

                    foreach (SelroNor.NaviEditBlock.BeamCollection.DBScan dbscan in collection.scanData)
                    {
                        if (dbscan.result.Length > beamNumber)
                            res.Add(new EVector2D(dbscan.txTime_s, dbscan.result[beamNumber].z));
                    }

                    return res.ToArray();
                }


                /// <summary>
                /// The beam number editor is offered only while Beam is the selected source.
                /// </summary>
                internal void exposeGui(string akse, Handler v)
                {
                    v.Combo<Axis.sourceTypes>(akse+" data", ref selectedType, true, false, null, true);
                    if (selectedType == mbeLineOptions.Axis.sourceTypes.Beam)
                        v.Int(akse+" Beam Number", ref beamNumber, "", 1);
                    v.Check(akse+" Highpass Filter", ref highPass, false, true, true);
                }
            }
            public bool graphShowError;
            

            public Axis X = new Axis();
            public Axis Y = new Axis();

            public mbeLineOptions()
            {
                X.selectedType = Axis.sourceTypes.Roll;
                Y.selectedType = Axis.sourceTypes.Pitch;
            }
            

        }

        public class mbeLine : GraphLine
        {
            mbeLineOptions options;

            public SelroNor.NaviEditBlock.BeamCollection collection;
            public mbeLine(mbeLineOptions options, SelroNor.NaviEditBlock.BeamCollection collection)
            {
                this.options = options;
                this.collection = collection;
                drawType = DrawType.points;

            }

            /// <summary>
            /// Rebuilds pts from the current axes, turning two time-keyed series into (X value, Y
            /// value) pairs.
            /// </summary>
            public void updateData()
            {
                EVector2D[] data_x = options.X.getData(collection);
                EVector2D[] data_y = options.Y.getData(collection);

                var res = new Alvetro.Common.MGeometry.eList<EVector2D>();

                // Matching is skipped when either series is null or empty. If Y is null (Time),
                // X's pairs are swapped to (value, time). If X is null, Y's (time, value) pairs
                // already put time on X. Every non-null series is added unchanged.
                if (data_x == null || data_x.Length == 0 || data_y == null || data_y.Length == 0)
                {
                    if (data_x != null)
                    {
                        if (data_y == null)
                        {
                            for (int i = 0; i < data_x.Length; i++)
                            {
                                double tmp = data_x[i].x; data_x[i].x = data_x[i].y; data_x[i].y = tmp;
                            }
                        }

                        res.AddRange(data_x);
                    }

                    if (data_y != null)
                    {
                        res.AddRange(data_y);
                    }

                    pts = res;
                    return;
                }

                // Skips X samples earlier than the first Y sample, since no Y value is known
                // before it.
                int id_x = 0, id_y = 0;

                id_x = 0;
                for (; id_x < data_x.Length; id_x++)
                {
                    if (data_x[id_x].x >= data_y[0].x)
                        break;
                }

                // Moves the Y cursor forward to just before the first X time; from here the main
                // loop only moves it forward.
                id_y = 0;
                for (; id_y < data_y.Length - 1; id_y++)
                {
                    if (data_y[id_y + 1].x >= data_x[0].x)
                        break;
                }

                // Pairing starts at the first X sample at or after the start of the Y series.
                for (; id_x < data_x.Length; id_x++)
                {
                    // Moves Y to the latest sample at or before the current X time, so the held
                    // value is used and nothing is interpolated. Example: X times 0,1,2,3 and Y
                    // times 0.5,1.5,2.5. X at 0 is skipped above, X at 1 pairs with Y at 0.5, and
                    // X at 2 pairs with Y at 1.5. X at 3 is dropped by the check below, since it
                    // lies past the last Y sample.
                    for (; id_y + 1 < data_y.Length && data_y[id_y + 1].x <= data_x[id_x].x; id_y++)
                    {
                    }
                    // Stop once X runs past the last Y sample, so no X point is paired with a Y
                    // value taken from past its end.
                    if (id_y + 1 >= data_y.Length && data_y[id_y].x < data_x[id_x].x)
                        break;

                    res.Add(new EVector2D(data_x[id_x].y, data_y[id_y].y));
                }

                pts = res;
            }
        }

        /// <summary>
        /// Keeps only a weak reference to the calibration and subscribes to its data changes. It
        /// adds one line per scan, colored like that scan, while holding the same lock the
        /// data-changed handler takes.
        /// </summary>
        public PatchTestScatterPlot(NaviModel.MBE.MBECalibration MBEc)
        {
            m_mbecalib = new System.WeakReference(MBEc);
            MBEc.onDataChanged.add(MBEc_onDataChanged);

            lock (painter.lines)
            {
                foreach (NaviModel.MBE.MBECalibration.beamCalcClass s in MBEc.scans)
                {
                    mbeLine l = new mbeLine(this.options, s.collection);
                    painter.lines.Add(l);
                    l.color = s.col;
                }
            }

            customContextMenu += PatchTestGraph_customContextMenu;
            updateContextMenu();
        }

        /// <summary>
        /// Picks both axes by position in the sourceTypes declaration order (0 Roll, 1 Pitch, ...),
        /// so each index must lie within the value count. The choice is stored as "x;y" in Tag. New
        /// Axis objects start at beam 0 with no filter.
        /// </summary>
        public void SetAxis(int xAxis, int yAxis)
        {
            Array values = Enum.GetValues(typeof(mbeLineOptions.Axis.sourceTypes));
            List<mbeLineOptions.Axis.sourceTypes> eList = new List<mbeLineOptions.Axis.sourceTypes>();
            eList.AddRange((mbeLineOptions.Axis.sourceTypes[])values);
            options.X = new mbeLineOptions.Axis() { selectedType = eList[xAxis] };
            options.Y = new mbeLineOptions.Axis() { selectedType = eList[yAxis] };
            this.Tag = String.Format("{0};{1}", xAxis, yAxis);
            MBEc_onDataChanged();
        }

        void PatchTestGraph_customContextMenu(ToolStripItemCollection c)
        {
            c.Add("Change X Axis...", null, (sender, e) =>
            {

                Array values = Enum.GetValues(typeof(mbeLineOptions.Axis.sourceTypes));
                List<mbeLineOptions.Axis.sourceTypes> eList = new List<mbeLineOptions.Axis.sourceTypes>();
                eList.AddRange((mbeLineOptions.Axis.sourceTypes[])values);

                int value = Alvetro.Utils.EUtil.GetUserValue<mbeLineOptions.Axis.sourceTypes>("X Axis Value:", "X Axis", eList);

                // A negative result from the prompt leaves the axis and Tag unchanged.
                if (value >= 0)
                {
                    options.X = new mbeLineOptions.Axis() { selectedType = eList[value] };
                    // A null Tag becomes ";" so that the split always yields two parts. Only this
                    // axis's half is rewritten: Tag "0;1" with Y chosen as 3 becomes "0;3".
                    if (Tag == null) Tag = ";";
                    var oldTag = ((string)Tag).Split(';');
                    Tag = String.Join(";", value.ToString(), oldTag[1]);
                    MBEc_onDataChanged();
                }

            });

            c.Add("Change Y Axis...", null, (sender, e) =>
            {

                Array values = Enum.GetValues(typeof(mbeLineOptions.Axis.sourceTypes));
                List<mbeLineOptions.Axis.sourceTypes> eList = new List<mbeLineOptions.Axis.sourceTypes>();
                eList.AddRange((mbeLineOptions.Axis.sourceTypes[])values);

                int value = Alvetro.Utils.EUtil.GetUserValue<mbeLineOptions.Axis.sourceTypes>("Y Axis Value:", "Y Axis", eList);

                if (value >= 0)
                {
                    options.Y = new mbeLineOptions.Axis() { selectedType = eList[value] };
                    if (Tag == null) Tag = ";";
                    var oldTag = ((string)Tag).Split(';');
                    Tag = String.Join(";", oldTag[0], value.ToString());
                    MBEc_onDataChanged();
                }

            });
        }

        /// <summary>
        /// Rebuilds every mbeLine and copies each scan's visibility to the line at the same
        /// position in painter.lines. The position counter also counts lines of other types. If the
        /// calibration has been collected, visibility stays as it was, but data is still rebuilt.
        /// </summary>
        void MBEc_onDataChanged()
        {
            // A killed plot has no painter left to update.
            if (painter == null)
                return;
            NaviModel.MBE.MBECalibration m_mbeCalib = m_mbecalib.Target as NaviModel.MBE.MBECalibration;

            int line = 0;
            lock (painter.lines)
            {
                foreach (GraphLine l in painter.lines)
                {
                    if (l is mbeLine)
                    {
                        mbeLine ml = l as mbeLine;
                        if(m_mbeCalib != null && line < m_mbeCalib.scans.Length)
                            ml.visible = m_mbeCalib.scans[line].blockVisible;
                        ml.updateData();
                    }
                    line++;
                }
            }

            Refresh();
        }

        /// <summary>
        /// Both the axis labels and the redraw run inside the delegate handed to MF_Invoke.
        /// </summary>
        public override void Refresh()
        {
            GlobalSingleton.MF_Invoke(() =>
            {
                painter.XLabel = options.X.Name();
                painter.YLabel = options.Y.Name();

                base.Refresh();
            });
        }

        /// <summary>
        /// With the painter dropped, later data-changed notifications return early.
        /// </summary>
        internal void kill()
        {
            painter = null;
        }
    }
}
