using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel.CrossProfileAnalyzers
{
    /// <summary>
    /// The pipe QC window of the profile analyser: one row per scan (KP, status, confidence, error, point
    /// count, R-squared, distance across, distance along, height change), a check per row for the scans
    /// that make the pipe, quality filters that check and uncheck rows, and a graph of one column over KP.
    /// OK or Cancel set DialogResult and close it. The filter settings are ESerializable, so the analyser
    /// keeps them from run to run. A double click on a row moves the view to that scan's top point.
    /// </summary>
    public class AnalyzerListSelectForm : EDockForm, ESerializable
    {
        public bool usePipeFitScore, usePipeError, useNumberOfPoints, useStraightnessOffPoints, useDistanceToSmoothLine, useDistanceToLastMarker, useMaximumHeightChange;
        public double minimumPipeFitScore = 50, maximumPipeError = 0.1, MinimumStraightness = 0, MaxStraightness = 100;
        public double maximumDistanceSMooth = 0.5, maximumDistanceToLastmarker = 5, minimumHeightChange = -0.5, maximumHeightChange = 0.5;
        public int minimumNumberOfPoints = 10, maximumNumberOfPoints = 10000;

        /// <summary>Distance across (horizontal) and height change of every row to the axis smoothed through the accepted top points, in cm; filled on OK.</summary>
        public List<double> acrossValues = new List<double>(), heightChangeValues = new List<double>();
        /// <summary>True once the window has been shown and its rows can be read.</summary>
        public bool isInitialized;

        readonly List<EVector3D> fitPositions;
        readonly List<List<double>> fitData;
        readonly List<string> columns;
        readonly List<double> totalStats;
        readonly List<List<string>> rows;
        readonly ListSelectControl list = new ListSelectControl { Dock = DockStyle.Fill };
        readonly GraphPainterControl graph = new GraphPainterControl { Dock = DockStyle.Fill };
        readonly FlowLayoutPanel filterPanel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.LeftToRight };
        readonly ComboBox graphColumn = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
        List<int> closedSelection;

        // totalStats holds the means in its own order (see CrossBeamHandler): the slot of each column.
        static readonly int[] totalStatsSlot = { 0, 0, 1, 4, 3, 6, 5, 7, 8 };

        /// <summary>pipe: the pipe made from the scans; fitData: per column (KP, confidence, error, points, R-squared,
        /// across, along, height change) the value of every row; the rest as for ListSelectWindow.</summary>
        public AnalyzerListSelectForm(EPipeLine pipe, List<EVector3D> fitPositions, List<List<double>> fitData, List<string> columns, List<double> totalStats,
            List<List<string>> rows, bool multiSelect, string caption, int initialSortColumn, ColumnHeaderAutoResizeStyle resizeStyle, List<Color> rowColors)
        {
            this.fitPositions = fitPositions;
            this.fitData = fitData;
            this.columns = columns;
            this.totalStats = totalStats;
            this.rows = rows;
            Text = caption;
            Width = 900;
            Height = 500;

            list.init(columns, rows, multiSelect, initialSortColumn, resizeStyle, rowColors);
            list.onDoubleClick += i => GlobalSingleton.glp?.Camera.SetTarget(fitPositions[i]);
            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(list);
            split.Panel2.Controls.Add(graph);
            graph.painter.xNumberFormat = new GraphPainter.KPUnitFormatter();
            graph.painter.XLabel = columns.Count > 0 ? columns[0] : "";
            graph.setMouseHoverMethod(p => GlobalSingleton.DataModel.m_dMouseMoveKp = p.x);
            graph.setMouseLeaveMethod(() => GlobalSingleton.DataModel.m_dMouseMoveKp = 1e300);

            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            var ok = Gui.newButton();
            ok.Text = "OK";
            ok.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
            var cancel = Gui.newButton();
            cancel.Text = "Cancel";
            cancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            graphColumn.Items.AddRange(columns.Skip(2).ToArray());
            graphColumn.SelectedIndexChanged += (s, e) => showGraph();
            bottom.Controls.AddRange(new Control[] { cancel, ok, graphColumn, new Label { Text = meanText(), AutoSize = true, Anchor = AnchorStyles.Left } });

            Controls.Add(split);
            Controls.Add(filterPanel);
            Controls.Add(bottom);
        }

        public int numberOfScans => fitPositions.Count;
        public int numberOfAccpetedScans => selectedIndices.Count;
        public int numberOfRejectedScans => numberOfScans - numberOfAccpetedScans;

        /// <summary>The checked rows (row indices), sorted; after the window closed, those it closed with.</summary>
        public List<int> selectedIndices => closedSelection ?? list.selectedIndices;

        public void selectAllCheckBoxes()
        {
            list.SelectAll();
        }

        /// <summary>
        /// The overlay drawn over the graph with its KP-to-pixel transform.
        /// </summary>
        public void setOverlayPaintMethod(Action<GraphicsWrapper, Transform> m)
        {
            graph.setOverLayPaintMethod(m);
        }

        /// <summary>
        /// Unchecks the rows at the given KPs (rows whose scans are no longer on the pipe line); with cell,
        /// their status cell also turns REJECTED. Callable from any thread.
        /// </summary>
        public void updateKpValue(List<double> kps, bool cell = false)
        {
            GlobalSingleton.MF_Invoke(() =>
            {
                foreach (ListViewItem item in list.listView1.Items)
                {
                    double kp = fitData[0][(int)item.Tag];
                    if (!kps.Any(k => Math.Abs(k - kp) < 1e-9)) continue;
                    item.Checked = false;
                    if (cell) setStatus(item, false);
                }
            });
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Built here, so that the controls show the settings loaded after construction.
            addFilter("Pipe confidence, min %", usePipeFitScore, b => usePipeFitScore = b, new[] { minimumPipeFitScore }, (i, v) => minimumPipeFitScore = v);
            addFilter("Pipe error, max m", usePipeError, b => usePipeError = b, new[] { maximumPipeError }, (i, v) => maximumPipeError = v);
            addFilter("Pipe points, min/max", useNumberOfPoints, b => useNumberOfPoints = b, new double[] { minimumNumberOfPoints, maximumNumberOfPoints },
                (i, v) => { if (i == 0) minimumNumberOfPoints = (int)v; else maximumNumberOfPoints = (int)v; });
            addFilter("R-squared, min/max %", useStraightnessOffPoints, b => useStraightnessOffPoints = b, new[] { MinimumStraightness, MaxStraightness },
                (i, v) => { if (i == 0) MinimumStraightness = v; else MaxStraightness = v; });
            addFilter("Distance across, max m", useDistanceToSmoothLine, b => useDistanceToSmoothLine = b, new[] { maximumDistanceSMooth }, (i, v) => maximumDistanceSMooth = v);
            addFilter("Distance along, max m", useDistanceToLastMarker, b => useDistanceToLastMarker = b, new[] { maximumDistanceToLastmarker }, (i, v) => maximumDistanceToLastmarker = v);
            addFilter("Height change, min/max m", useMaximumHeightChange, b => useMaximumHeightChange = b, new[] { minimumHeightChange, maximumHeightChange },
                (i, v) => { if (i == 0) minimumHeightChange = v; else maximumHeightChange = v; });
            if (graphColumn.Items.Count > 0) graphColumn.SelectedIndex = 0;
            isInitialized = true;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            closedSelection = list.selectedIndices;
            if (DialogResult == DialogResult.OK)
                computeAcrossValues();
        }

        /// <summary>One filter: its switch and its limits; any change applies all filters to the rows.</summary>
        void addFilter(string text, bool use, Action<bool> setUse, double[] values, Action<int, double> setValue)
        {
            var cb = new CheckBox { Text = text, Checked = use, AutoSize = true };
            cb.CheckedChanged += (s, e) => { setUse(cb.Checked); applyFilters(); };
            filterPanel.Controls.Add(cb);
            for (int i = 0; i < values.Length; i++)
            {
                int index = i;
                var n = new NumericUpDown { Minimum = -1000000, Maximum = 1000000, DecimalPlaces = 3, Width = 80, Value = (decimal)values[i] };
                n.ValueChanged += (s, e) => { setValue(index, (double)n.Value); applyFilters(); };
                filterPanel.Controls.Add(n);
            }
        }

        /// <summary>Checks the rows that pass every filter that is on and unchecks the others, and sets their status.</summary>
        void applyFilters()
        {
            foreach (ListViewItem item in list.listView1.Items)
            {
                int i = (int)item.Tag;
                bool ok = (!usePipeFitScore || fitData[1][i] >= minimumPipeFitScore)
                    && (!usePipeError || fitData[2][i] <= maximumPipeError)
                    && (!useNumberOfPoints || (fitData[3][i] >= minimumNumberOfPoints && fitData[3][i] <= maximumNumberOfPoints))
                    && (!useStraightnessOffPoints || (fitData[4][i] >= MinimumStraightness && fitData[4][i] <= MaxStraightness))
                    && (!useDistanceToSmoothLine || fitData[5][i] <= maximumDistanceSMooth)
                    && (!useDistanceToLastMarker || fitData[6][i] <= maximumDistanceToLastmarker)
                    && (!useMaximumHeightChange || (fitData[7][i] >= minimumHeightChange && fitData[7][i] <= maximumHeightChange));
                item.Checked = ok;
                setStatus(item, ok);
            }
        }

        void setStatus(ListViewItem item, bool accepted)
        {
            if (item.SubItems.Count < 2) return;
            item.SubItems[1].Text = rows[(int)item.Tag][1] = accepted ? "ACCEPTED" : "REJECTED";
            item.ForeColor = accepted ? Color.Green : Color.Red;
        }

        string meanText()
        {
            var parts = new List<string>();
            for (int c = 2; c < columns.Count && c < totalStatsSlot.Length && totalStatsSlot[c] < totalStats.Count; c++)
                parts.Add(columns[c] + " " + totalStats[totalStatsSlot[c]].ToString("F3"));
            return parts.Count > 0 ? "Mean: " + string.Join(", ", parts) : "";
        }

        /// <summary>The chosen column over KP, one point per row.</summary>
        void showGraph()
        {
            int c = graphColumn.SelectedIndex + 1;
            graph.painter.lines.Clear();
            if (c < 1 || c >= fitData.Count) return;
            graph.painter.YLabel = graphColumn.Text;
            var line = graph.AddLine();
            line.drawType = GraphPainter.GraphLine.DrawType.POINTS;
            line.color = Color.Green;
            for (int i = 0; i < fitData[c].Count && i < fitData[0].Count; i++)
                line.add(fitData[0][i], fitData[c][i]);
            graph.Invalidate();
        }

        void computeAcrossValues()
        {
            acrossValues.Clear();
            heightChangeValues.Clear();
            var accepted = closedSelection.Select(i => fitPositions[i]).ToList();
            if (accepted.Count < 2) return;
            var axis = new CurvedAxis(Geometry.Smooth(accepted, 7, 100));
            foreach (var p in fitPositions)
            {
                var along = axis.findNearestAlong(p, false).alongPoint;
                acrossValues.Add((along - p).lenXY());
                heightChangeValues.Add(along.z - p.z);
            }
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeBool(ref usePipeFitScore, "usePipeFitScore", false);
            ser.SerializeDouble(ref minimumPipeFitScore, "minimumPipeFitScore", 50);
            ser.SerializeBool(ref usePipeError, "usePipeError", false);
            ser.SerializeDouble(ref maximumPipeError, "maximumPipeError", 0.1);
            ser.SerializeBool(ref useNumberOfPoints, "useNumberOfPoints", false);
            ser.SerializeInt(ref minimumNumberOfPoints, "minimumNumberOfPoints", 10);
            ser.SerializeInt(ref maximumNumberOfPoints, "maximumNumberOfPoints", 10000);
            ser.SerializeBool(ref useStraightnessOffPoints, "useStraightnessOffPoints", false);
            ser.SerializeDouble(ref MinimumStraightness, "MinimumStraightness", 0);
            ser.SerializeDouble(ref MaxStraightness, "MaxStraightness", 100);
            ser.SerializeBool(ref useDistanceToSmoothLine, "useDistanceToSmoothLine", false);
            ser.SerializeDouble(ref maximumDistanceSMooth, "maximumDistanceSMooth", 0.5);
            ser.SerializeBool(ref useDistanceToLastMarker, "useDistanceToLastMarker", false);
            ser.SerializeDouble(ref maximumDistanceToLastmarker, "maximumDistanceToLastmarker", 5);
            ser.SerializeBool(ref useMaximumHeightChange, "useMaximumHeightChange", false);
            ser.SerializeDouble(ref minimumHeightChange, "minimumHeightChange", -0.5);
            ser.SerializeDouble(ref maximumHeightChange, "maximumHeightChange", 0.5);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return "AnalyzerListSelectForm";
        }
    }
}
