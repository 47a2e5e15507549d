/*
 * Lets the user build a list of point-cleaning methods in two grids, one for absolute methods (its
 * toggle is labelled "Sequential") and one for relative methods, preview which points each method
 * accepts or rejects, and commit or cut out the result. Grid edits, menu picks and button clicks
 * go to EC3DPresenter, which owns the method lists and runs preview calculations, reporting back
 * through OnPreCalcDone. PreparePointsForGL turns each method's neighbour scores and thresholds
 * into one RGBA byte array that DrawGL draws in the 3D view, and its counts feed the histogram
 * text, the statistics labels and the pie chart. Init registers the form with the global data
 * model as draw object and timer target, and EC3DForm_FormClosed removes it again. Both grids
 * share one set of handlers, and GetGridType chooses which grid and method list they act on from
 * the state of the Sequential toggle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Common.MGeometry;

using NaviModel.GUI;
using Alvetro.Utils;
using System.ComponentModel.Design.Serialization;
using NaviModel.GUI.ContextMenu;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils;

namespace NaviModel.EC3D
{
    public partial class EC3DForm : SelroNor.EDockForm, DataModel.DrawListener, EventSender.Listener, DataModel.TimerTarget, IEC3DView
    {
        #region Fields and Constants
        /// <summary>
        /// Created in Init with this form as its view; every query or change to the method lists
        /// goes through it.
        /// </summary>
        public EC3DPresenter Presenter { get; set; }
        /// <summary>
        /// DrawGL translates by this centre, so the coordinates in _glPoints are relative to it.
        /// </summary>
        private EVector3D _glPointsCenter = new EVector3D();
        /// <summary>
        /// How many relative methods must reject a point before it counts as rejected overall; -1
        /// until a track bar, a loaded file or a single-method case sets it, and PreparePointsForGL
        /// and saveBtn_Click treat any value below 1 as 1.
        /// </summary>
        private int _votes = -1;
        /// <summary>
        /// Methods used by the last PreparePointsForGL or PreviewAll call: either only the selected
        /// one or the full list from the presenter.
        /// </summary>
        private List<CleaningMethod> _cleaningMethods = new List<CleaningMethod>();

        /// <summary>
        /// Method whose histogram is shown; null while the overall result is shown.
        /// UpdateSelectedMethodGui moves the OnHistogramChanged subscription when this changes.
        /// </summary>
        private CleaningMethod _selectedMethod;
        /// <summary>
        /// Flat x, y, z triples, so the point count is Length / 3.
        /// </summary>
        private double[] _glPoints;
        /// <summary>
        /// Set by PreparePointsForGL; the accepted count is always derived as this minus
        /// _rejectedCount.
        /// </summary>
        private int _totalCount;
        private int _rejectedCount;

        private Color _rejectedColor = Color.Red;
        private Color _acceptedColor = Color.LawnGreen;
        /// <summary>
        /// Used while one method is selected for points already removed by an earlier method in the
        /// sequential list.
        /// </summary>
        private Color _tempRejectedColor = Alvetro.Utils.AlvetroGraphColors.DarkBlue;
        
        /// <summary>
        /// Added to the form width each time the advanced view is opened; the constructor sets it
        /// to 0.
        /// </summary>
        private int _confWidth;

        /// <summary>
        /// Four bytes (R, G, B, A) per point, in the same order as the triples in _glPoints; points
        /// whose box is unchecked get all four bytes set to zero.
        /// </summary>
        private byte[] _colorBytesGl;

        /// <summary>
        /// Set by the track bar handler so the next onTick runs its timed block even when no
        /// threshold changed.
        /// </summary>
        private bool _guiNeedsUpdate;
        /// <summary>
        /// Fed with the selected method's two thresholds on every tick to detect slider movement.
        /// </summary>
        private readonly DirtyCheck _sliderValueChange = new DirtyCheck();

        /// <summary>
        /// Both grids sit in datagridViewPanel and only one is shown at a time; the absolute one
        /// matches the "Sequential" toggle.
        /// </summary>
        private DataGridView _dgvRelative = new DataGridView();
        private DataGridView _dgvAbs = new DataGridView();

        /// <summary>
        /// Holds only the "Delete" item; "Move Up" and "Move Down" are added to each converted copy
        /// on right-click.
        /// </summary>
        private EContextMenuStrip _rightClickContextMenu = new EContextMenuStrip();

        private const string _fileExtension = ".ec3d";
        private const string _filter = "EC-3D conf file (*.ec3d)|*.ec3d";

        private NMPalette _nmPal = null;
        private ToolTip _toolTipLoad = new ToolTip();

        /// <summary>
        /// Overlay shown across the methods table while a preview is being calculated.
        /// </summary>
        private Label _previewsCalculatingLabel = new Label()
        {
            Text = "Calculating preview(s)...",
            AutoSize = false,
            TextAlign = ContentAlignment.MiddleCenter,
        };

        /// <summary>
        /// Overlay across the whole result table while no methods exist.
        /// </summary>
        private Label _noMethodsPieLabel = new Label()
        {
            Text = "Start adding new methods or load configuration file",
            AutoSize = false,
            TextAlign = ContentAlignment.MiddleCenter,
        };

        /// <summary>
        /// The presenter's placeholder text for cells that do not apply to a method; DgvOnCellEnter
        /// and DgvOnKeyDown never start editing a cell showing it.
        /// </summary>
        private string _readOnlyCell;
        /// <summary>
        /// Set by DgvOnPreviewKeyDown just before it moves the current cell, so the CellEnter that
        /// follows does not open the editor; DgvOnKeyDown clears it.
        /// </summary>
        private bool _iveCalledYou;
        /// <summary>
        /// These two flags let each toggle's CheckedChanged handler skip exactly one change that
        /// the other code made on purpose.
        /// </summary>
        private bool _absCheckedProgramatically;
        private bool _relCheckedProgramatically;
    #endregion

    #region Init
    /// <summary>
    /// Sets the width step before Init, which builds the whole form.
    /// </summary>
    public EC3DForm(EC3DSource source)
        {
            
            this._confWidth = 0;
            Init(source);
        }

        /// <summary>
        /// Order matters: designer controls exist only after InitializeComponent, and Presenter
        /// must exist before _readOnlyCell, the method counts and the point data are read from it.
        /// </summary>
        private void Init(EC3DSource source)
        {
            InitializeComponent();
            
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float
                | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft
                | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight
                | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop
                | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom;
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockRight;
            this.HideOnClose = false;
            // The repository is told whether the source supports cutting out, and CutOutPossible
            // later decides whether the Cut out button is shown.
            var repository = new EC3DRepository(source.CutOutImplemented());
            this.Presenter = new EC3DPresenter(this, repository, source);

            this.topConfBtn.Text = "Result";
            this._toolTipLoad.InitialDelay = 100;
            this._toolTipLoad.SetToolTip(this.loadLinkedBtn, "Or just drag and drop configuration file");

            this._readOnlyCell = this.Presenter.GetEmptyCellValue();

            #region DGV properties
            // Header, background and grid line colours are all set to the cell back colour so the
            // grid shows no borders or separate header look.
            _dgvRelative.EnableHeadersVisualStyles = false;
            _dgvRelative.AllowUserToAddRows = false;
            _dgvRelative.AllowUserToOrderColumns = false;
            _dgvRelative.AllowUserToResizeColumns = false;
            _dgvRelative.AllowUserToResizeRows = false;
            _dgvRelative.MultiSelect = false;
            _dgvRelative.BorderStyle = BorderStyle.None;
            _dgvRelative.CellBorderStyle = DataGridViewCellBorderStyle.None;
            _dgvRelative.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            _dgvRelative.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            // Halves the default row header width to leave more room for the method columns.
            _dgvRelative.RowHeadersWidth = _dgvRelative.RowHeadersWidth / 2;
            
            _dgvRelative.AutoGenerateColumns = true;
            
            _dgvRelative.RowHeadersDefaultCellStyle.BackColor = _dgvRelative.DefaultCellStyle.BackColor;
            _dgvRelative.ColumnHeadersDefaultCellStyle.BackColor = _dgvRelative.DefaultCellStyle.BackColor;
            _dgvRelative.BackgroundColor = _dgvRelative.DefaultCellStyle.BackColor;
            _dgvRelative.GridColor = _dgvRelative.DefaultCellStyle.BackColor;

            // Removes the margin between the grid panel and the button strip below it so they read
            // as one block.
            datagridViewPanel.Margin = new Padding(datagridViewPanel.Margin.Left, datagridViewPanel.Margin.Top, datagridViewPanel.Margin.Right, 0);
            flowLayoutPanelDgvBtns.Margin = new Padding(flowLayoutPanelDgvBtns.Margin.Left, 0, flowLayoutPanelDgvBtns.Margin.Right, flowLayoutPanelDgvBtns.Margin.Bottom);

            // The button strip takes the grid's cell colour so it looks like part of the grid.
            flowLayoutPanelDgvBtns.BackColor = _dgvRelative.DefaultCellStyle.BackColor;


            _dgvAbs.EnableHeadersVisualStyles = false;
            _dgvAbs.AllowUserToAddRows = false;
            _dgvAbs.AllowUserToOrderColumns = false;
            _dgvAbs.AllowUserToResizeColumns = false;
            _dgvAbs.AllowUserToResizeRows = false;
            _dgvAbs.MultiSelect = false;
            _dgvAbs.BorderStyle = BorderStyle.None;
            _dgvAbs.CellBorderStyle = DataGridViewCellBorderStyle.None;
            _dgvAbs.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            _dgvAbs.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            _dgvAbs.RowHeadersWidth = _dgvAbs.RowHeadersWidth / 2;

            _dgvAbs.AutoGenerateColumns = true;

            _dgvAbs.RowHeadersDefaultCellStyle.BackColor = _dgvAbs.DefaultCellStyle.BackColor;
            _dgvAbs.ColumnHeadersDefaultCellStyle.BackColor = _dgvAbs.DefaultCellStyle.BackColor;
            _dgvAbs.BackgroundColor = _dgvAbs.DefaultCellStyle.BackColor;
            _dgvAbs.GridColor = _dgvAbs.DefaultCellStyle.BackColor;


            _previewsCalculatingLabel.Font = new Font(_previewsCalculatingLabel.Font.FontFamily, 14f);
            _noMethodsPieLabel.Font = new Font(_noMethodsPieLabel.Font.FontFamily, 14f);
            // Overlays are placed in the same table cells as the existing panels; the row spans
            // let each cover every row of its table, and Show/Hide decides which one is visible.
            this.tableLayoutMethods.Controls.Add(this._previewsCalculatingLabel, 0, 2);
            this.tableLayoutPanelResult.Controls.Add(this._noMethodsPieLabel, 0, 0);
            this.tableLayoutPanelResult.SetRowSpan(_noMethodsPieLabel, 3);
            this.tableLayoutMethods.SetRowSpan(this._previewsCalculatingLabel, 4);

            this._previewsCalculatingLabel.Dock = DockStyle.Fill;
            this._noMethodsPieLabel.Dock = DockStyle.Fill;
            this._noMethodsPieLabel.Show();
            this._previewsCalculatingLabel.Hide();

            // Replaces the margin set a few lines above, copying the overlay label's margins and
            // doubling the bottom one.
            this.flowLayoutPanelDgvBtns.Margin = new Padding(
                this._previewsCalculatingLabel.Margin.Left, 
                this._previewsCalculatingLabel.Margin.Top, 
                this._previewsCalculatingLabel.Margin.Right, 
                this._previewsCalculatingLabel.Margin.Bottom *2);

            // The same handlers serve both grids; they find their grid from the sender or through
            // GetGridType.
            this._dgvRelative.DataBindingComplete += DgvOnDataBindingComplete;
            this._dgvRelative.SelectionChanged += DgvOnSelectionChanged;
            this._dgvRelative.RowsRemoved += DgvOnRowsRemoved;
            this._dgvRelative.CellValueChanged += DgvOnCellValueChanged;
            this._dgvRelative.MouseUp += DgvMouseUp;
            this._dgvRelative.CellEnter += DgvOnCellEnter;
            this._dgvRelative.DataError += DgvOnDataError;
            this._dgvRelative.KeyDown += DgvOnKeyDown;
            this._dgvRelative.PreviewKeyDown += DgvOnPreviewKeyDown;
            this._dgvRelative.EditingControlShowing += DgvOnEditingControlShowing;
            this._dgvRelative.AllowUserToDeleteRows = true;
            
            datagridViewPanel.Controls.Add(this._dgvRelative);
            this._dgvRelative.Dock = DockStyle.Fill;

            // Both grids are added to one panel and the relative one is hidden, so the sequential
            // grid is shown first.
            datagridViewPanel.Controls.Add(this._dgvAbs);
            datagridViewPanel.Dock = DockStyle.Fill;
            this._dgvRelative.Hide();

            this._dgvAbs.DataBindingComplete += DgvOnDataBindingComplete;
            this._dgvAbs.SelectionChanged += DgvOnSelectionChanged;
            this._dgvAbs.RowsRemoved += DgvOnRowsRemoved;
            this._dgvAbs.CellValueChanged += DgvOnCellValueChanged;
            this._dgvAbs.MouseUp += DgvMouseUp;
            this._dgvAbs.CellEnter += DgvOnCellEnter;
            this._dgvAbs.DataError += DgvOnDataError;
            this._dgvAbs.KeyDown += DgvOnKeyDown;
            this._dgvAbs.PreviewKeyDown += DgvOnPreviewKeyDown;
            this._dgvAbs.EditingControlShowing += DgvOnEditingControlShowing;
            this._dgvAbs.AllowUserToDeleteRows = true;

            // The flag makes absoluteCheckBox_CheckedChanged return at once for this programmatic
            // check, so grid visibility stays as set here.
            this._absCheckedProgramatically = true;
            this.absoluteCheckBox.Checked = true;

            this._dgvAbs.Dock = DockStyle.Fill;
            this._dgvRelative.Dock = DockStyle.Fill;
            #endregion

            // The form opens in the advanced (methods) view, matching the "Result" button text set
            // above.
            this.tableLayoutPanelResult.Hide();
            this.tableLayoutMethods.Show();

            trackBar.Minimum = 1;
            // The relative grid has no rows yet on a new form, and UpdateTrackBarText hides the
            // track bar while that is so.
            trackBar.Maximum = _dgvRelative.RowCount;
            this.DoubleBuffered = true;

            UpdateTrackBarText();

            _rightClickContextMenu.Items.Add(new EContextMenuItem("Delete"));
            
            this.cutoutBtn.Visible = this.Presenter.CutOutPossible();

            // Saving, deleting, committing and cutting out stay disabled until there is at least
            // one method.
            if (this.Presenter.GetCleaningMethods(EC3DPresenter.Type.All).Count < 1)
            {
                this.saveLinkedBtn.Enabled = false;
                this.DeleteDgv.Enabled = false;
                this.okBtn.Enabled = false;
                this.cutoutBtn.Enabled = false;
            }

            // These registrations make the data model call DrawGL and onTick; EC3DForm_FormClosed
            // removes both.
            var m = GlobalSingleton.DataModel;

            m.addTimerTarget(this);
            CreatePalette();

            // Range events from the histogram control arrive in OnEvent.
            this.userControlHistogramViewSingle.sender.addListener(this);

            this.userControlHistogramViewSingle.paletteBorder = Color.Red;
            this.userControlHistogramViewSingle.NoDataFontSize = 12;
            this.histogramViewPanel.Hide();
            this.pieChart.Hide();
            this.statisticsPanelAll.Hide();

            m.addDrawObject(this);

            // Points start out all in the accepted colour because no method has rejected anything
            // yet.
            _glPoints = Presenter.GetGlPts();
            _glPointsCenter = Presenter.GetGlPtsCenter();
            ColorPreviewPoints(_acceptedColor);
            GlobalSingleton.updateAllViews();
            this.TabIndex = 0;
        }
        #endregion

        #region UI Events
        /// <summary>
        /// Re-reads the current row of the visible grid after a grid switch or a preview; an empty
        /// grid clears the selection, and a grid without a current row leaves everything unchanged.
        /// </summary>
        private void TabControlOnSelectedIndexChanged(object sender, EventArgs e)
        {
            var type = GetGridType();
            var dgv = type == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;
            if (dgv.RowCount < 1)
            {
                UpdateSelectedMethodGui(null);
                return;
            }

            if (dgv.CurrentRow == null) return;

            var selectedRow = dgv.CurrentRow.Index;
            var selectedMethod = this.Presenter.GetCleaningMethod(selectedRow, type);
            UpdateSelectedMethodGui(selectedMethod);
        }

        /// <summary>
        /// Draws the preview points (relative to their centre) in their accepted and rejected
        /// colours in the 3D view.
        /// </summary>
        public void DrawGL(CaltaTec.GLParameters glp)
        {
            if (_glPoints == null || _colorBytesGl == null || _glPointsCenter == null)
                return;
            CaltaTec.eGl.PushMatrix();
            CaltaTec.eGl.glTranslate(_glPointsCenter.x, _glPointsCenter.y, _glPointsCenter.z);
            // The count is the smaller of the points and the colours held, e.g. 300 doubles and
            // 400 bytes give min(100, 100) = 100 points, so neither array is read past its end.
            CaltaTec.eGl.DrawVertexArray(_glPoints, _colorBytesGl, Math.Min(_glPoints.Length / 3, _colorBytesGl.Length / 4));
            CaltaTec.eGl.PopMatrix();
        }

        /// <summary>
        /// Rebuilds the pie from scratch on each call; a slice is added only for a count above
        /// zero, so with no rejected points the pie shows only the accepted slice.
        /// </summary>
        private void DrawPieChart(int acceptedCount, int rejectedCount)
        {
            if (this.pieChart.IsDisposed) return;

            this.pieChart.Series.Clear();
            this.pieChart.Legends.Clear();
            string seriesName = "filtering";

            // Add a series to the Chart control.
            pieChart.Series.Add(seriesName);

            // Set the chart type to Pie.
            this.pieChart.Series[seriesName].ChartType =
               System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Pie;

            // The series default colour matches the background; each added point then gets its own
            // accepted or rejected colour.
            this.pieChart.Series[seriesName].Color = SystemColors.Control;
            this.pieChart.ChartAreas[0].BackColor = SystemColors.Control;
            // Index of the next point added, so the rejected slice is coloured at index 0 or 1
            // depending on whether an accepted slice came first.
            int i = 0;
            // Adding the points of the series.
            if (acceptedCount > 0)
            {
                this.pieChart.Series[seriesName].Points.AddXY("Accepted", acceptedCount);
                this.pieChart.Series[seriesName].Points[i++].Color = _acceptedColor;
            }
            
            if (rejectedCount > 0)
            {
                this.pieChart.Series[seriesName].Points.AddXY("Rejected", rejectedCount);
                this.pieChart.Series[seriesName].Points[i].Color = _rejectedColor;
            }

            // Show the chart.
            this.pieChart.Show();
        }

        /// <summary>
        /// Redraws the histogram only when the event comes from the currently selected method, so
        /// changes in other methods do not replace the shown histogram.
        /// </summary>
        private void HistogramChanged(object sender, EventArgs e)
        {
            CleaningMethod method = sender as CleaningMethod;
            if(method == _selectedMethod && _selectedMethod != null){
                _selectedMethod.UpdateHistogram(this.userControlHistogramViewSingle);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds a 1000-entry palette in which every entry is the same solid green.
        /// </summary>
        private void CreatePalette()
        {
            var pal = new EPalette();

            int[] vals = new int[1000];
            for (int i = 0; i < vals.Length; i++)
            {
                vals[i] = Color.LawnGreen.ToArgb(); //green solid
            }

            pal.SetColors(vals);

            _nmPal = new NMPalette();
            _nmPal.m_Palette = pal;
        }

        /// <summary>
        /// With only one method the vote threshold is forced to 1 so that this method alone
        /// decides; the presenter commits with cut out off and the form closes.
        /// </summary>
        private void okBtn_Click(object sender, EventArgs e)
        {
            var methods = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.All);
            if (methods == null || methods.Count < 1)
            {
                EMessageBox.ShowError("No cleaning methods defined.", "Error");
                return;
            }

            if (methods.Count == 1)
            {
                this._votes = 1;
            }
            this.Presenter.CommitClick(this._votes, false);
            this.Close();
        }

        /// <summary>
        /// Same as okBtn_Click except that the commit asks the presenter to cut out.
        /// </summary>
        private void cutoutBtn_Click(object sender, EventArgs e)
        {
            ECrashLog.sLogMessage("EC3D-cutoutBtn_Click");

            var methods = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.All);
            if (methods == null || methods.Count < 1)
            {
                EMessageBox.ShowError("No cleaning methods defined.", "Error");
                return;
            }

            if (methods.Count == 1)
            {
                this._votes = 1;
            }

            this.Presenter.CommitClick(this._votes, true);
            this.Close();
        }

        /// <summary>
        /// Asks for confirmation only while methods exist. ShowWarning returns the index of the
        /// pressed button, as in LoadConfFileGui, so 0 ("Yes") closes, and with no methods ans
        /// stays 0 and the form closes without asking.
        /// </summary>
        private void CancelBtn_Click(object sender, EventArgs e)
        {
            var count = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.All).Count;
            var ans = 0;
            if (count > 0)
            {
                ans = EMessageBox.ShowWarning("You are about to close your EC-3D setup. Any unsaved methods will be lost.\nAre you sure you want to close?", 
                    "Methods in setup", "Yes|No");
            }

            
            if (ans < 1)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Undoes the registrations made in Init, lets the presenter clean up, and redraws so the
        /// preview points disappear from the views.
        /// </summary>
        private void EC3DForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            var dataModel = GlobalSingleton.DataModel;
            if (dataModel == null) return;

            dataModel.removeDrawObject(this);
            dataModel.removeTimerTarget(this);
            this.Presenter.CleanUp();
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Handles the two events sent by the histogram control: "RangeChanged" while a cursor is
        /// dragged and "RangeChangedCommit" when it is released.
        /// </summary>
        public void OnEvent(string name, object args)
        {
            if (name == "RangeChanged")
            {
                if (_selectedMethod == null)
                    return;

                // args[0] and args[1] are the cursor values; the half-unit adjustment maps them to
                // thresholds, e.g. cursors at 10 and 20 give MinThresshold 10.5 and MaxThresshold
                // 19.5. A NaN leaves that threshold unchanged.
                var range = (double[])args;

                var minTemp = range[0];
                var maxTemp = range[1];

                if (!double.IsNaN(minTemp)) _selectedMethod.MinThresshold = minTemp + 0.5;
                if (!double.IsNaN(maxTemp)) _selectedMethod.MaxThresshold = maxTemp - 0.5;
                
                PreparePointsForGL();
                this.userControlHistogramViewSingle.customText = "Accepted: " + GetAcceptedString() + "|Rejected: " + GetRejectedString();

                GlobalSingleton.updateAllViews();
            }

            // args[2] and args[3] carry the cursor positions as percentages, which are written
            // back into the selected grid row.
            if (name == "RangeChangedCommit")
            {
                var range = (double[])args;
                var minPercent = range[2];
                var maxPercent = range[3];

                var type = GetGridType();
                var dgv = type == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;
                var selectedRow = dgv.CurrentRow;
                
                if (selectedRow == null)
                    return;

                // Unhooked while the cells are written so that DgvOnCellValueChanged does not
                // treat these writes as user edits and start another preview; every path after
                // this point must reach the re-hook below.
                dgv.CellValueChanged -= this.DgvOnCellValueChanged;

                var selectedIndex = dgv.CurrentRow.Index;
                var method = this.Presenter.GetCleaningMethod(selectedIndex, type);

                // Only a difference above 0.01 counts as a change; a changed side is written as
                // text with one decimal, e.g. 12.34 becomes "12.3%", and its intersection cell is
                // set to 0.
                bool minChanged = method.LeftPercent.HasValue && (Math.Abs(method.LeftPercent.Value - minPercent) > 0.01);
                bool maxChanged = method.RightPercent.HasValue && (Math.Abs(method.RightPercent.Value - maxPercent) > 0.01);
                
                if (method.LeftPercent.HasValue & minChanged)
                {
                    method.LeftPercent = (float)minPercent;
                    dgv["LeftPercent", selectedIndex].Value = string.Format("{0:F1}%", method.LeftPercent);
                    dgv["LeftIntersection", selectedIndex].Value = 0;
                }

                if (method.RightPercent.HasValue & maxChanged)
                {
                    method.RightPercent = (float)maxPercent;
                    dgv["RightPercent", selectedIndex].Value = string.Format("{0:F1}%", method.RightPercent);
                    dgv["RightIntersection", selectedIndex].Value = 0;
                }

                // In the sequential list each method works on what the earlier ones left, so
                // moving a threshold affects later methods. Because && binds tighter than ||, this
                // runs when the selected method is not the last of several, or whenever relative
                // methods exist.
                if (type == EC3DPresenter.Type.Abs) //may change isFiltered for other abs or rel methods
                {
                    var count = this.Presenter.GetCleaningMethods(type).Count;
                  
                    if (selectedIndex != count - 1 && count > 1 || this.Presenter.GetCleaningMethods(EC3DPresenter.Type.Rel).Count > 0)
                    {
                        // prevMethod is the selected method itself; its filtered flags become the
                        // input of the next one, and the preview restarts from the next index.
                        var prevMethod = this.Presenter.GetCleaningMethod(selectedIndex, type);
                        var nextMethod = this.Presenter.GetCleaningMethod(selectedIndex + 1, type);
                        if(nextMethod != null && prevMethod!=null) nextMethod.IsFilteredPrevMethod = prevMethod.ComputeFiltered();
                        
                        this.Presenter.PreviewClick(1, this.OnPreCalcDone, selectedIndex + 1, false);
                    }
                }

                dgv.Refresh();
                dgv.CellValueChanged += this.DgvOnCellValueChanged;
                GlobalSingleton.updateAllViews();
            }
        }

        /// <summary>
        /// Runs on the main thread through MF_BeginInvoke after a preview: restores the toggle
        /// text, refreshes the result view if it is shown, and re-enables buttons once methods
        /// exist. OK and Cut out are enabled only in the result view.
        /// </summary>
        private void PreviewBtnCalculating()
        {
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                this.topConfBtn.Text = !this.tableLayoutMethods.Visible ? "Advanced" : "Result";

                if (!this.tableLayoutMethods.Visible)
                {
                    this.PreviewAll();
                }

                if (this.Presenter.GetCleaningMethods(EC3DPresenter.Type.All).Count > 0)
                {
                    if (this.tableLayoutMethods.Visible) this.TabControlOnSelectedIndexChanged(null, EventArgs.Empty);
                    this.saveLinkedBtn.Enabled = true;
                    this.DeleteDgv.Enabled = true;
                    this.okBtn.Enabled = !this.tableLayoutMethods.Visible;
                    if (this.cutoutBtn.Visible) cutoutBtn.Enabled = !this.tableLayoutMethods.Visible;
                }
            });
        }

        /// <summary>
        /// Completion callback passed to every PreviewClick. It drops unused data in the presenter
        /// and reloads the preview points; the finally block restores the UI even when the points
        /// did not fit in memory.
        /// </summary>
        private void OnPreCalcDone()
        {
            try
            {
                this.Presenter.DeleteUnused();
                
                this._glPointsCenter = this.Presenter.GetGlPtsCenter();
                this._glPoints = this.Presenter.GetGlPts();
            }
            catch(System.OutOfMemoryException)
            {
                EMessageBox.ShowError("Too many points selected. Please select a smaller area to work on", "Area too big");
            }
            finally
            {
                // UI changes go through MF_Invoke so the controls are touched on the main thread.
                GlobalSingleton.MF_Invoke(() =>
                {
                    this._previewsCalculatingLabel.Hide();
                    this.histogramViewPanel.Show();

                    this.tableLayoutPanelMain.Enabled = true;
                    this.OnPreview(true);
                    this.histogramViewPanel.Show();

                    var dgv = GetGridType() == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;
                    // Re-running the selection handler shows the newly calculated histogram of the
                    // current row.
                    this.DgvOnSelectionChanged(dgv, EventArgs.Empty);
                });

                PreviewBtnCalculating();

            }
        }

        private void EC3DForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            GlobalSingleton.DataModel.ShowHelp("Cleaning-with-EC-3D.htm");
        }

        /// <summary>
        /// Called by the data model timer. The selected method's two thresholds (null when none is
        /// selected) go into the DirtyCheck; when it reports them dirty, or _guiNeedsUpdate was
        /// set, the points are recoloured and the time taken is logged.
        /// </summary>
        public void onTick()
        {
            this._sliderValueChange.begin();
            this._sliderValueChange.add(this._selectedMethod?.MinThresshold);
            this._sliderValueChange.add(this._selectedMethod?.MaxThresshold);

            var sliderValueChanged = this._sliderValueChange.isDirty();
            
            if (sliderValueChanged || this._guiNeedsUpdate)
            {
                this._guiNeedsUpdate = false;
                double t1 = HiPerfTimer.GetTime_ms();
                
                if (sliderValueChanged && _selectedMethod != null)
                {
                    // A single method is being tuned, so one rejection is enough to mark a point
                    // rejected.
                    this._votes = 1;
                    this.PreparePointsForGL();
                }

                double t2 = HiPerfTimer.GetTime_ms();
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, t2 - t1, "setlabeltime", "performance", "ms");
            }
        }

        #region Methods for GUI
        /// <summary>
        /// A zero total returns "0" instead of dividing by zero. With 200 points and 50 rejected
        /// this gives "150 (75.0%)", or "75.0" when only the percentage is asked for.
        /// </summary>
        private string GetAcceptedString(bool percentageOnly = false)
        {
            if(this._totalCount == 0) return "0";
            var accepted = this._totalCount - _rejectedCount;
            if (!percentageOnly)
                return $"{accepted} ({((accepted * 100.0) / this._totalCount):F1}%)";
            return string.Format("{0:F1}", (accepted * 100.0) / this._totalCount);
        }

        /// <summary>
        /// With 200 points and 50 rejected this gives "50 (25.0%)", or "25.0" with percentageOnly.
        /// </summary>
        private string GetRejectedString(bool percentageOnly = false)
        {
            if (this._totalCount == 0) return "0";
            if(!percentageOnly)
                return $"{_rejectedCount} ({((_rejectedCount * 100.0) / _totalCount):F1}%)";
            return string.Format("{0:F1}", (_rejectedCount * 100.0) / this._totalCount);
        }

        /// <summary>
        /// A null selection hides the histogram and recolours; otherwise the histogram handler is
        /// moved from the old method to the new one so that only one method's events are handled.
        /// </summary>
        private void UpdateSelectedMethodGui(CleaningMethod newSelection)
        {
            if (newSelection == null)
            {
                this._selectedMethod = null;
                this.histogramViewPanel.Hide();

                PreparePointsForGL();
                return;
            }
            
            if (this._selectedMethod != null)
            {
                this._selectedMethod.OnHistogramChanged -= this.HistogramChanged;
            }
            

            var selectionChanged = this._selectedMethod != newSelection;
            this._selectedMethod = newSelection;
            
            PreparePointsForGL();

            this.selectedMethodNullLabel.Hide();
            this._selectedMethod.OnHistogramChanged += this.HistogramChanged;
            // Re-selecting the same method only moves the histogram cursors to its thresholds; a
            // different method rebuilds the whole histogram.
            if (!selectionChanged)
            {
                var (low, high) = this._selectedMethod.GetThresholdsForHist();
                this.userControlHistogramViewSingle.setCursorRange(low, high);

            }
            else
            {
                this._selectedMethod.UpdateHistogram(this.userControlHistogramViewSingle);
            }

            this.histogramViewPanel.Show();
            this.userControlHistogramViewSingle.customText = "Accepted: " + GetAcceptedString() + "|Rejected: " + GetRejectedString();
        }

        /// <summary>
        /// In selected mode the result is the single method of the first selected row, or of the
        /// current row, or of row 0 when neither exists; otherwise it is every method from the
        /// presenter.
        /// </summary>
        private List<CleaningMethod> GetMethodsToRun(bool useSelected)
        {
            List<CleaningMethod> res;
            if (useSelected)
            {
                var type = GetGridType();
                var dgv = type == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;
                int selectedIndex = 0;
                if (dgv.SelectedRows.Count < 1 || dgv.SelectedRows[0] == null)
                {
                    if (dgv.CurrentRow != null)
                    {
                        selectedIndex = dgv.CurrentRow.Index;
                    }
                }
                else
                {
                    selectedIndex = dgv.SelectedRows[0].Index;
                }

                res = new List<CleaningMethod>{this.Presenter.GetCleaningMethod(selectedIndex, type)};
            }
            else
            {
                res = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.All);
            }
            return res;
        }

        /// <summary>
        /// Computes the colour of every preview point and the rejected count. scores[i] counts how
        /// many methods reject point i; a point is rejected when its score reaches the vote
        /// threshold. Example with all methods, 3 methods and _votes 2: a point rejected by two
        /// methods scores 2 and is rejected, a point rejected by one scores 1 and stays accepted.
        /// </summary>
        private void PreparePointsForGL(bool useSelected = true)
        {
            this._cleaningMethods = this.GetMethodsToRun(useSelected);

            if (_cleaningMethods == null)
                return;

            // No methods, or a single method without a preview histogram yet: every point is shown
            // accepted and the rejected count is reset.
            if (_cleaningMethods.Count < 1 || _cleaningMethods.Count == 1 && _cleaningMethods.First()?.PreviewHistogram == null)
            {
                ColorPreviewPoints(_acceptedColor);
                this._rejectedCount = 0;
                GlobalSingleton.updateAllViews();
                return;
            }

            if(_glPoints == null)
                return;

            var pointsCount = _glPoints.Length / 3;
            this._colorBytesGl = new byte[pointsCount * 4];
            this._rejectedCount = 0;
            _totalCount = pointsCount;
            // The vote threshold; values below 1 are treated as 1.
            var totalCount = this._votes > 0 ? _votes : 1;

            uint[] scores = new uint[pointsCount];

            var cleaningMethodCount = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.All);
            if (cleaningMethodCount == null) return;
            // The number of all methods; in selected mode a rejection sets the score straight to
            // this value instead of counting up.
            var tempVotes = (uint)cleaningMethodCount.Count;

            var type = GetGridType();
            var dgv = type == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;
            if (dgv == null) return;

            var isAbsAndOnly = type == EC3DPresenter.Type.Abs;

            bool isSelectedFirstAbs = false;
            if (dgv.CurrentRow != null)
            {
                var selectedIndex = dgv.CurrentRow.Index;
                // The first sequential method has no earlier method, so its rejections never get
                // the temporary colour.
                isSelectedFirstAbs = useSelected &&  isAbsAndOnly && selectedIndex == 0;
            }

            foreach (var method in this._cleaningMethods)
            {
                // Stops when a method has no scores or fewer scores than there are points.
                if (method.NeighborScores == null || pointsCount > method.NeighborScores.Length)
                    return;
                if (method.NeighborScores != null)
                {
                    if (method.IsFilteredPrevMethod == null)
                    {
                        // Created on demand with every entry false, meaning no earlier method
                        // removed the point.
                        method.IsFilteredPrevMethod = new bool[method.NeighborScores.Length];
                    }

                    for (int i = 0; i < pointsCount; i++)
                    {
                        float value = method.NeighborScores[i];
                        // A point is accepted only when its score lies inside [MinThresshold,
                        // MaxThresshold] and no earlier method removed it.
                        var accepted = value >= method.MinThresshold && value <= method.MaxThresshold &&  !method.IsFilteredPrevMethod[i];
                        if (useSelected && !accepted)
                        {
                            if (method.IsFilteredPrevMethod[i])
                            {
                                // uint.MaxValue marks a point removed by an earlier method, which
                                // later gets the temporary rejected colour.
                                scores[i] = uint.MaxValue;
                            }
                            else
                            {
                                scores[i] = tempVotes;
                            }
                        }
                        else if(!accepted)
                        {
                            // With all methods, each rejecting method adds one vote, including a
                            // method whose earlier method already removed the point.
                            scores[i]++;
                        }
                        
                    }
                }
            }

            for (int i = 0; i < pointsCount; i++)
            {
                if (scores[i] < totalCount)
                {
                    // Unchecking "Accepted" hides accepted points by writing zero colour and zero
                    // alpha.
                    if (!this.checkBoxAccepted.Checked)
                    {
                        this._colorBytesGl[4 * i] = 0;
                        this._colorBytesGl[4 * i + 1] = 0;
                        this._colorBytesGl[4 * i + 2] = 0;
                        this._colorBytesGl[4 * i + 3] = 0;
                    }
                    else if (useSelected && _cleaningMethods[0].GlColorBytes != null)
                    {
                        // With one selected method that has its own colour bytes, accepted points
                        // take that method's colours instead of plain green.
                        this._colorBytesGl[4 * i] = _cleaningMethods[0].GlColorBytes[4*i] ;
                        this._colorBytesGl[4 * i + 1] = _cleaningMethods[0].GlColorBytes[4 * i + 1];
                        this._colorBytesGl[4 * i + 2] = _cleaningMethods[0].GlColorBytes[4 * i + 2];
                        this._colorBytesGl[4 * i + 3] = _cleaningMethods[0].GlColorBytes[4 * i + 3];
                    }
                    else
                    {
                        this._colorBytesGl[4 * i] = _acceptedColor.R;
                        this._colorBytesGl[4 * i + 1] = _acceptedColor.G;
                        this._colorBytesGl[4 * i + 2] = _acceptedColor.B;
                        this._colorBytesGl[4 * i + 3] = _acceptedColor.A;
                    }
                }
                else
                {
                    // Counted before the checkbox test, so hiding rejected points does not change
                    // the statistics.
                    this._rejectedCount++;
                    if (!this.checkBoxRejected.Checked)
                    {
                        this._colorBytesGl[4 * i] = 0;
                        this._colorBytesGl[4 * i + 1] = 0;
                        this._colorBytesGl[4 * i + 2] = 0;
                        this._colorBytesGl[4 * i + 3] = 0;
                    }
                    else if (useSelected && !isSelectedFirstAbs && scores[i] == uint.MaxValue)
                    {
                        this._colorBytesGl[4 * i] = _tempRejectedColor.R;
                        this._colorBytesGl[4 * i + 1] = _tempRejectedColor.G;
                        this._colorBytesGl[4 * i + 2] = _tempRejectedColor.B;
                        this._colorBytesGl[4 * i + 3] = _tempRejectedColor.A;
                    }
                    else
                    {
                        this._colorBytesGl[4 * i] = _rejectedColor.R;
                        this._colorBytesGl[4 * i + 1] = _rejectedColor.G;
                        this._colorBytesGl[4 * i + 2] = _rejectedColor.B;
                        this._colorBytesGl[4 * i + 3] = _rejectedColor.A;
                    }
                }
            }
        }

        /// <summary>
        /// Paints every point one colour; an existing byte array is kept and only a missing one is
        /// created.
        /// </summary>
        private void ColorPreviewPoints(Color color)
        {
            if (_glPoints == null)
                return;

            var pointsCount = _glPoints.Length / 3;
            if (_colorBytesGl == null)
            {
                this._colorBytesGl = new byte[pointsCount * 4];
            }

            for(int i = 0; i < pointsCount; i++)
            {
                this._colorBytesGl[4 * i] = color.R;
                this._colorBytesGl[4 * i + 1] = color.G;
                this._colorBytesGl[4 * i + 2] = color.B;
                this._colorBytesGl[4 * i + 3] = color.A;
            }
        }
        #endregion

        #region Methods for DatagridView
        /// <summary>
        /// Left-click on the second displayed column opens a surface menu for DistanceToSurface or
        /// a parameter dialog for DBSCAN; right-click on a row opens the Delete/Move menu. Clicks
        /// outside a row or cell hide any open menu.
        /// </summary>
        private void DgvMouseUp(object sender, MouseEventArgs e)
        {
            var dgv = sender as DataGridView;
            if (dgv == null) return;
            
            var hitTest = dgv.HitTest(e.X, e.Y);
            if (hitTest == null) return;

            var index = hitTest.RowIndex;
            var columnIndex = hitTest.ColumnIndex;
            
            var location = new Point(e.X, e.Y);

            switch (e.Button)
            {
               case MouseButtons.Left:
                   if (index > -1 && columnIndex > -1)
                   {
                       var type = this.GetGridType();
                       var method = this.Presenter.GetViewModelCleaningMethod(index, type).GetCleaningMethod();

                       if (method is DistanceToSurface distanceToSurface && dgv.Columns[columnIndex].DisplayIndex == 1)
                       {
                           var eContextMenuStrip = new EContextMenuStrip();
                           foreach (var s in distanceToSurface.AvailableSurfaces())
                           {
                               eContextMenuStrip.Items.Add(new EContextMenuItem(s));
                           }

                           // The click position is kept in Tag so ContextMenuStrip_ItemClicked can
                           // find the clicked row again by hit-testing.
                           dgv.ContextMenuStrip = NaviModel.GUI.GUIConverters.Converter.GetContextMenu(eContextMenuStrip);
                           dgv.ContextMenuStrip.ItemClicked += ContextMenuStrip_ItemClicked;
                           dgv.ContextMenuStrip.Tag = location;
                           dgv.ContextMenuStrip.Show(dgv, location);
                       }
                       if (method is DBSCAN dbScan && dgv.Columns[columnIndex].DisplayIndex == 1)
                       {
                           if (index < 0) return;

                           var settings = new DBScanSettings.Settings(dbScan.Eps, dbScan.MinPts);
                           var autoForm = new AutoForm(settings, "Input Parameters", 300)
                           {
                               StartPosition = FormStartPosition.CenterScreen
                           };

                           if (!autoForm.ShowDialog(GlobalSingleton.MF))
                               return;
                           dbScan.Eps = settings.Epsilon;

                           // The epsilon is written with the invariant culture so the cell always
                           // uses a dot, e.g. Epsilon 0.25 and MinPts 5 give "0.25 eps,5 pts".
                           var eps = settings.Epsilon.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.');
                           dbScan.MinPts = settings.MinPts;
                           dgv.Rows[index].Cells[columnIndex].Value = $"{eps} eps,{settings.MinPts} pts";
                           dgv.RefreshEdit();
                       }
                   }
                   else
                   {
                       dgv.ContextMenuStrip?.Hide();
                   }
                   break;
               case MouseButtons.Right:
                   if (index > -1)
                   {
                       dgv.ContextMenuStrip = NaviModel.GUI.GUIConverters.Converter.GetContextMenu(_rightClickContextMenu);

                       // Only the sequential grid can be reordered: row 0 gets no "Move Up" and
                       // the last row no "Move Down".
                       if (GetGridType() == EC3DPresenter.Type.Abs &&  dgv.RowCount > 1)
                       {
                           if (index > 0)
                           {
                               dgv.ContextMenuStrip.Items.Add("Move Up");
                           }
                           if (index < dgv.RowCount - 1)
                           {
                               dgv.ContextMenuStrip.Items.Add("Move Down");
                           }
                       }

                       dgv.ContextMenuStrip.ItemClicked += ContextMenuStrip_ItemClicked;
                       dgv.ContextMenuStrip.Tag = location;
                       dgv.ContextMenuStrip.Show(dgv, location);

                       //force select
                       var columnIndex2 = hitTest.ColumnIndex;
                       if (hitTest.ColumnIndex < 0)
                           columnIndex2 = 0;
                       dgv.CurrentCell = dgv[columnIndex2, hitTest.RowIndex];
                       dgv.Rows[index].Selected = true;
                   }
                   else
                   {
                       dgv.ContextMenuStrip?.Hide();
                   }
                   break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Finds the clicked row again from the location saved in the menu's Tag and acts on the
        /// item by its lower-case text. Counts are taken before the change, so they describe the
        /// list as it was when the menu opened.
        /// </summary>
        private void ContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var type = GetGridType();
            var dgv = type == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;

            if (!(dgv.ContextMenuStrip.Tag is Point location))
                return;

            var hitTest = dgv.HitTest(location.X, location.Y);
            if (hitTest == null) return;

            var index = hitTest.RowIndex;
            var columnIndex = hitTest.ColumnIndex;

            if (index < 0)
                return;

            var absCount = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.Abs).Count;
            var isAbsAndLast = absCount - 1 == index;
            var hasRel = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.Rel).Count > 0;

            var swapUp = e.ClickedItem.ToString().ToLower() == "move up";
            var swapDown = e.ClickedItem.ToString().ToLower() == "move down";
            var delete = e.ClickedItem.ToString().ToLower() == "delete";


            if (delete)
            {
                this.Presenter.DeleteCleaningMethod(index, type);
            }
            else if (swapUp)
            {
                this.Presenter.SwapCleaningMethod(index, index - 1, type);
            }
            else if (swapDown)
            {
                this.Presenter.SwapCleaningMethod(index, index + 1, type);
            }
            else if (this.Presenter.GetCleaningMethod(index, type) is DistanceToSurface)
            {
                // A surface name is written into the cell, which fires DgvOnCellValueChanged and
                // thus the usual re-preview.
                dgv.Rows[index].Cells[columnIndex].Value = e.ClickedItem.ToString();
                dgv.RefreshEdit();
            }

            // In the sequential grid, later methods depend on earlier ones, so a preview is run
            // unless the changed row was the last one and no relative methods exist.
            if(type == EC3DPresenter.Type.Abs && dgv.CurrentRow != null)
            {
                
                bool swaped = swapUp || swapDown;
                if (swaped || !isAbsAndLast || hasRel)
                {
                    var selectedIndex = dgv.CurrentRow.Index;
                    if (absCount == 0)
                    {
                        this.Presenter.ResetIsFilteredAbs();
                    }
                    // -1 is passed for swaps with fewer than three methods, swaps touching rows 0
                    // or 1, or a selection at row 0; LoadConfFileGui passes the same -1 when
                    // previewing the whole list.
                    if(swaped && absCount < 3 || (swaped && selectedIndex < 2) || selectedIndex == 0 || (delete && selectedIndex == 0))
                    {
                        selectedIndex = -1;
                    }
                    this.Presenter.PreviewClick(1, this.OnPreCalcDone, selectedIndex, false);
                }
            }

            // With the last row gone the grid is unbound and save and delete are disabled.
            if (dgv.RowCount < 1)
            {
                dgv.DataSource = null;
                this.saveLinkedBtn.Enabled = false;
                this.DeleteDgv.Enabled = false;
            }
        }
        #endregion

        #region Button Click
        /// <summary>
        /// Stores all methods of both kinds together with the vote threshold, written as 1 when not
        /// yet set.
        /// </summary>
        private void saveBtn_Click(object sender, EventArgs e)
        {
            var filename = EFile.saveFileDialog(_filter);
            if (string.IsNullOrEmpty(filename))
                return;

	        var votes = this._votes > 0 ? _votes : 1;

            var serializeObj = new CleaningMethodSerializeObject
            {
                CleaningMethods =  this.Presenter.GetCleaningMethods(EC3DPresenter.Type.All),
                Votes = votes
            };
            
            CleaningMethodIO.Serialize(filename, serializeObj);
        }

        private void loadBtn_Click(object sender, EventArgs e)
        {
            ECrashLog.sLogMessage("EC3D-loadBtn_Click");

            var filename = EFile.openFileDialog(_filter, caption: "Open EC-3D methods");
            ECrashLog.sLogMessage("EC3D-loadBtn_Click fn="+ filename);
            if (string.IsNullOrEmpty(filename))
                return;

            LoadConfFileGui(filename);
        }

        /// <summary>
        /// Reads a configuration file and adds its methods to the grids or replaces the existing
        /// ones, then starts a full preview. Any exception while reading shows an error and leaves
        /// the current methods untouched.
        /// </summary>
        private void LoadConfFileGui(string filePath)
        {
            ECrashLog.sLogMessage("EC3D-LoadConfFileGui");
            List<CleaningMethod> loadedCleaningMethods;
            CleaningMethodSerializeObject serializeObj;
            try
            {
                serializeObj = CleaningMethodIO.Deserialize(filePath);
                loadedCleaningMethods = serializeObj.CleaningMethods;

                GlobalSingleton.MF_Invoke(() =>
                {
                    trackBar.Minimum = 1;
                    // The track bar range covers only the file's relative methods; with none, the
                    // return leaves only the lambda and the stored vote count is not applied.
                    trackBar.Maximum = loadedCleaningMethods.Where(x => !x.IsAbsoluteMethod).ToList().Count;
                    if (trackBar.Maximum <= 0) return;
                    trackBar.Value = serializeObj.Votes;
                    _votes = serializeObj.Votes;
                });
               
            }
            catch (Exception)
            {
                EMessageBox.ShowError("Error loading EC-3D configuration file.", "Load file error");
                return;
            }

            bool addRange = true;

            // The user is asked only when the file contains a kind of method whose grid already
            // has rows. Answers are button indices: 0 Add Range, 1 Replace, 2 Cancel.
            if (loadedCleaningMethods.Any(x => x.IsAbsoluteMethod) && _dgvAbs.RowCount > 0 || loadedCleaningMethods.Any(x=> !x.IsAbsoluteMethod) && _dgvRelative.RowCount > 0)
            {
                var ans = EMessageBox.Show($"Loaded {loadedCleaningMethods.Count} methods from configuration file. Do you wish to add them to the existing methods or replace them?", "Configuration loaded", "Add Range|Replace|Cancel");
                if(ans == 1)
                {
                    addRange = false;
                }else if(ans == 2)
                {
                    return;
                }
            }

            if (!addRange)
            {
                // Replace clears both kinds of method, not only the kinds found in the file.
                this.Presenter.ClearMethods(EC3DPresenter.Type.All);
            }

            foreach (var cleaningMethod in loadedCleaningMethods)
            {
                // A distance-to-surface method needs a survey and an already calculated surface;
                // without either it is skipped with a warning and the rest still load.
                if (cleaningMethod is DistanceToSurface distanceToSurface)
                {
                    var dbSurvey = this.Presenter.GetDbSurvey();
                    if (dbSurvey == null)
                    {
                        EMessageBox.ShowWarning("Method not supported for Point Clouds. Skipping: " + distanceToSurface.Surface + ".", "Not supported");
                        continue;
                    }
                    distanceToSurface.Survey = dbSurvey;
                    var availableSurfaces = distanceToSurface.AvailableSurfaces();
                    if (availableSurfaces != null && !availableSurfaces.Contains(distanceToSurface.Surface))
                    {
                        EMessageBox.ShowWarning("\"" + distanceToSurface.Surface + "\" surface not calculated. Skipping this method. \nCalculate DTM surfaces and retry to add this method", "Surface not calculated");
                        continue;
                    }
                }

                var t = cleaningMethod.IsAbsoluteMethod
                    ? EC3DPresenter.Type.Abs
                    : EC3DPresenter.Type.Rel;
                
               this.AddCleaningMethod(cleaningMethod, t);
            }
            
            // The check uses the file's count, so these buttons are enabled even if every method
            // in it was skipped.
            if (loadedCleaningMethods.Count > 0)
            {
                this.saveLinkedBtn.Enabled = true;
                this.DeleteDgv.Enabled = true;
                this._noMethodsPieLabel.Hide();
            }
            else
            {
                EMessageBox.Show("Something has gone wrong. No events loaded. Check the configuration file.", "Error");
                return;
            }

            // When the file brought only relative methods and no sequential ones exist, the
            // relative grid is shown; setting Checked runs relativeCheckBox_CheckedChanged.
            if (_dgvAbs.RowCount == 0 && _dgvRelative.RowCount > 0)
            {
                this.relativeCheckBox.Checked = true;
            }

            UpdateTrackBarText();
            this.OnPreview(false);
            this.Presenter.PreviewClick(1, this.OnPreCalcDone, -1, false);
        }

        /// <summary>
        /// True re-enables the toggle and Load buttons after a calculation; false locks the main
        /// table, shows the calculating overlay and sets the toggle text to "Calculating...".
        /// </summary>
        private void OnPreview(bool enableBtns)
        {
            this.topConfBtn.Enabled = enableBtns;
            this.loadLinkedBtn.Enabled = enableBtns;
            if (enableBtns) return;
            this.topConfBtn.Text = "Calculating...";
            this.histogramViewPanel.Hide();
            this._previewsCalculatingLabel.Show();
            this.tableLayoutPanelMain.Enabled = false;
            this.CancelBtn.Enabled = true;
        }


        /// <summary>
        /// Each dropped file with the exact extension ".ec3d" is loaded in turn, so several files
        /// can each raise their own Add/Replace question.
        /// </summary>
        private void Ec3dForm_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                foreach (string filePath in files)
                {
                    if (System.IO.Path.GetExtension(filePath) == _fileExtension)
                    {
                        this.LoadConfFileGui(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first dropped file is checked; otherwise Effect is left as it was and the drop
        /// is not offered.
        /// </summary>
        private void Ec3dForm_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                if (System.IO.Path.GetExtension(files[0]) == _fileExtension)
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Returns to the overall view of all methods and shows the hint to select a method.
        /// </summary>
        private void SelectedMethodNull()
        {
            this._selectedMethod = null;
            this.selectedMethodNullLabel.Show();
            this.selectedMethodNullLabel.BringToFront();
        }

        /// <summary>
        /// Switches between the methods view and the result view. Opening the methods view disables
        /// committing and reselects the current row; opening the result view recomputes the
        /// combined preview.
        /// </summary>
        private void topConfBtn_Click(object sender, EventArgs e)
        {
            ECrashLog.sLogMessage("EC3D-topConfBtn_Click");
            this.tableLayoutMethods.Visible = !this.tableLayoutMethods.Visible;
            this.absoluteCheckBox.Visible = this.tableLayoutMethods.Visible;
            this.relativeCheckBox.Visible  = this.tableLayoutMethods.Visible;

            if (this.tableLayoutMethods.Visible)
            {
                this.topConfBtn.Text = "Result";
                this.Width += _confWidth;
                this.tableLayoutPanelResult.Hide();
                this.tableLayoutMethods.Show();
                this.okBtn.Enabled = false;
                if (this.cutoutBtn.Visible) cutoutBtn.Enabled = false;
                this.DgvOnSelectionChanged(GetGridType() == EC3DPresenter.Type.Abs ? this._dgvAbs : this._dgvRelative, EventArgs.Empty);
            }
            else
            {
                this.topConfBtn.Text = "Advanced";

                if (this.Presenter.GetCleaningMethods(EC3DPresenter.Type.All).Count > 0)
                {
                    
                    this.saveLinkedBtn.Enabled = true;
                    this.okBtn.Enabled = true;
                    this._noMethodsPieLabel.Hide();
                    if (this.cutoutBtn.Visible) cutoutBtn.Enabled = true;

                }
                else
                {
                    this._noMethodsPieLabel.Show();
                }

                PreviewBtnCalculating();

                this.tableLayoutMethods.Hide();
                this.tableLayoutPanelResult.Show();
                this.PreviewAll();
            }
        }

        /// <summary>
        /// Also handles the designer's second track bar. A new vote count clears the selection,
        /// recolours with all methods, refreshes labels and pie, and forces onTick to run its timed
        /// block.
        /// </summary>
        private void trackBarVoting_ValueChanged(object sender, EventArgs e)
        {
            _votes = this.trackBar.Value;
            SelectedMethodNull();
            this.PreparePointsForGL(false);
            UpdateTrackBarText();
            UpdateAllStatsPanel();
            _guiNeedsUpdate = true;
            onTick();
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Track bar range follows the relative grid, e.g. 3 relative rows with _votes 2 show
        /// "Relative methods:\n2/3"; with no relative rows bar and label are hidden.
        /// </summary>
        private void UpdateTrackBarText()
        {
            GlobalSingleton.MF_Invoke(() =>
            {
                if (this._dgvRelative.RowCount < 1)
                {
                    this.trackBarLabelCount.Hide();
                    this.trackBar.Hide();
                    return;
                }
                this.trackBar.Minimum = 1;
                this.trackBar.Maximum = this._dgvRelative.RowCount;
                trackBarLabelCount.Text = $"Relative methods:\n{_votes}/{this.trackBar.Maximum}";
                this.trackBar.Show();
                this.trackBarLabelCount.Show();
            });
        }

        /// <summary>
        /// Only the result view shows these statistics; the labels and pie come from the counts of
        /// the last PreparePointsForGL.
        /// </summary>
        private void UpdateAllStatsPanel()
        {
            if (this.tableLayoutMethods.Visible) return;

            totalAcceptedLabel.Text = GetAcceptedString();
            totalRejectedLabel.Text = GetRejectedString();
            labelPoints.Text = _totalCount.ToString();

            DrawPieChart(_totalCount - _rejectedCount, _rejectedCount);
            this.statisticsPanelAll.Show();
            this.statisticsPanelAll.Refresh();
        }

        /// <summary>
        /// Does nothing until at least one method has preview values; it then takes the vote count
        /// from the track bar and recolours using all methods.
        /// </summary>
        private void PreviewAll(bool setSelectedNull = true)
        {
            _cleaningMethods = this.GetMethodsToRun(false);

            if (_cleaningMethods.Any(x => x.PreviewValues != null))
            {
                _votes = trackBar.Value;
                if(setSelectedNull)this.SelectedMethodNull();
                this.PreparePointsForGL(false);
                GlobalSingleton.updateAllViews();

                if (this.tableLayoutMethods.Visible) return;
                this.previewAllPanel.Show();
                this.statisticsPanelAll.Show();
                this.UpdateTrackBarText();
                this.trackBarPanel.Show();

                UpdateAllStatsPanel();
            }
        }

        /// <summary>
        /// Offers every method type the presenter knows; each selected one is added as a new
        /// instance of the same type, which needs a public parameterless constructor.
        /// </summary>
        private void newMethodBtn_Click(object sender, System.EventArgs e)
        {
            var choices = new List<List<string>>();

            foreach (var choice in this.Presenter.MethodChoices)
            {
                choices.Add(new List<string>(){choice.ToString()});
            }

            // -1 means the grid had no methods; otherwise it holds the sequential count before the
            // new methods, which is the index of the first new sequential method.
            int absCount = -1;
            var alreadyMethods = this.Presenter.GetCleaningMethods(this.GetGridType()).Count > 0;
            if (alreadyMethods)
            {
                absCount = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.Abs).Count;
            }

            var form = new ListSelectWindow(new List<string>() { "Method" }, choices, true, "EC-3D Methods", 0, ColumnHeaderAutoResizeStyle.ColumnContent);

            if (form.ShowDialog() != DialogResult.OK || !(form.selectedIndices.Count >= 1))
                return;

            foreach (var index in form.selectedIndices)
            {
                var newMethod = (CleaningMethod)Activator.CreateInstance(this.Presenter.MethodChoices[index].GetType());
                this.AddCleaningMethod(newMethod, this.GetGridType());
            }

            this.OnPreview(false);

            var type = this.GetGridType();
            if (type == EC3DPresenter.Type.Rel)
            {
                this.Presenter.SetIsFilteredPrevOnRel();
              
                absCount = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.Abs).Count - 1;
            }else if (alreadyMethods)
            {
                this.Presenter.SetIsFilteredPrevOnAbs(absCount-1);
            }

            // Relative methods come after the sequential ones in the combined index, e.g. 2
            // sequential methods and current relative row 1 give preview index 3.
            if (type == EC3DPresenter.Type.Abs)
            {
                this.Presenter.PreviewClick(1, this.OnPreCalcDone, absCount, false);
            }
            else
            {
                var dgv = type == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;
                if (dgv.CurrentRow != null)
                {
                    var selectedIndex = dgv.CurrentRow.Index;
                    this.Presenter.PreviewClick(1, this.OnPreCalcDone, absCount + 1 + selectedIndex, true);
                }
            }
        }

        /// <summary>
        /// The toggle is read through MF_Invoke, whose lambda sets t before the method returns it;
        /// Abs is the default.
        /// </summary>
        private EC3DPresenter.Type GetGridType()
        {
            var t = EC3DPresenter.Type.Abs;
            GlobalSingleton.MF_Invoke(() =>
            {
                t = this.absoluteCheckBox.Checked ? EC3DPresenter.Type.Abs : EC3DPresenter.Type.Rel;
            });

            return t;
        }

        /// <summary>
        /// Adds a method through the presenter and rebinds the grid to the new list; CellEnter is
        /// unhooked during rebinding so the new current cell does not open an editor.
        /// </summary>
        private void AddCleaningMethod(CleaningMethod m, EC3DPresenter.Type t)
        {
            var dgv = t == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;

            //Prevents the cell enter event to trigger - self-made method named DgvOnCellEnter cleaner
            dgv.CellEnter-= DgvOnCellEnter;
            var vm = this.Presenter.AddNewCleaningMethod(m, t);

            dgv.DataSource = null; // some columns don't work otherwise
            dgv.DataSource = this.Presenter.GetCleaningMethodsForGrid(t);
            
            ReadOnlyCells(dgv, vm);
            dgv.CellEnter += DgvOnCellEnter;
        }

        /// <summary>
        /// Picks the grid from the method's own kind.
        /// </summary>
        private void AddCleaningMethodFromLoad(CleaningMethod m)
        {
            EC3DPresenter.Type t = m.IsAbsoluteMethod ? EC3DPresenter.Type.Abs : EC3DPresenter.Type.Rel;
            AddCleaningMethod(m, t);
        }

        /// <summary>
        /// Every rebind restores the column order and sizes; a bound grid with rows enables Save.
        /// </summary>
        private void DgvOnDataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            var dgv = sender as DataGridView;
            if (dgv == null) return;

            HandleColumns(dgv);
            if (dgv.RowCount <= 0) return;

            this.saveLinkedBtn.Enabled = true;
        }

        private void DgvOnSelectionChanged(object sender, EventArgs e)
        {
            var dgv = sender as DataGridView;
            if (dgv == null) return;

            if (dgv.CurrentRow == null) return;

            // Clicking a cell in the first displayed column selects the whole row.
            if (dgv.Columns[dgv.CurrentCell.ColumnIndex].DisplayIndex == 0)
                dgv.CurrentRow.Selected = true;
            
            var selectedRow = dgv.CurrentRow.Index;

            var type = GetGridType();
            var selectedMethod = this.Presenter.GetCleaningMethod(selectedRow, type);
            
            if (selectedMethod == null) return;
            
            UpdateSelectedMethodGui(selectedMethod);
        }

        /// <summary>
        /// An emptied grid hides the histogram, pie, statistics and track bar panels.
        /// </summary>
        private void DgvOnRowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            var dgv = sender as DataGridView;
            if (dgv == null) return;
            
            if (dgv.RowCount < 1)
            {
                this.histogramViewPanel.Hide();
                this.previewAllPanel.Hide();
                this.statisticsPanelAll.Hide();
                this.trackBarPanel.Hide();
            }
        }

        /// <summary>
        /// Copies an edited cell into the method's view model, chosen by displayed column: 1 is the
        /// parameter value, 2 and 3 the left percent and intersection, 4 and 5 the right
        /// intersection and percent.
        /// </summary>
        private void DgvOnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            var dgv = sender as DataGridView;
            if (dgv == null) return;

            var type = GetGridType();
            var viewModel = this.Presenter.GetViewModelCleaningMethod(e.RowIndex, type);
            var method = viewModel.GetCleaningMethod();

            var value = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();

            var isLeftSlide = false;
            var isRightSlide = false;
            
            switch (dgv.Columns[e.ColumnIndex].DisplayIndex)
            {
                case 1:
                    viewModel.Value = value;
                    // A new parameter discards the old preview, so a new calculation starts for
                    // the current row.
                    method.PreviewValues = null;
                    this.histogramViewPanel.Hide();
                    OnPreview(false);
                    if (dgv.CurrentRow != null)
                    {
                        var gridType = this.GetGridType();
                        if (gridType == EC3DPresenter.Type.Abs)
                        {
                            this.Presenter.PreviewClick(1, this.OnPreCalcDone, dgv.CurrentRow.Index, false);
                        }
                        else
                        {
                            var gridType2 = this.GetGridType();
                            var dgv2 = gridType2 == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;
                            if (dgv2.CurrentRow != null)
                            {
                                var selectedIndex2 = dgv2.CurrentRow.Index;
                                var absCount = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.Abs).Count;
                                // Relative methods follow the sequential ones in the presenter's
                                // combined index, so the row index is offset by the sequential
                                // count.
                                this.Presenter.PreviewClick(1, this.OnPreCalcDone, absCount + selectedIndex2, true);
                            }
                        }

                    }

                    break;
                case 2:
                    viewModel.LeftPercent = value;
                    isLeftSlide = true;
                    break;
                case 3:
                    viewModel.LeftInterSection = value;
                    isLeftSlide = true;
                    break;
                case 4:
                    isRightSlide = true;
                    viewModel.RightInterSection = value;
                    break;
                case 5:
                    viewModel.RightPercent = value;
                    isRightSlide = true;
                    break;
            }

            // The threshold on the edited side is recomputed from the new value and copied to the
            // selected method, so onTick sees the change and recolours.
            if (isLeftSlide)
            {
                method.MinThresshold = method.GetThreshold(true);
                if (this._selectedMethod != null)
                    this._selectedMethod.MinThresshold = method.MinThresshold;
            }

            if (isRightSlide)
            {
                method.MaxThresshold = method.GetThreshold(false);
                if (this._selectedMethod != null)
                    this._selectedMethod.MaxThresshold = method.MaxThresshold;
            }
        }

        /// <summary>
        /// Applies the presenter's column order, fills the width with all columns, and sizes the
        /// Method column to its content.
        /// </summary>
        private void HandleColumns(DataGridView dgv)
        {
            SortColumns(dgv);

            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            dgv.Columns["Method"].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            
            dgv.Refresh();
        }

        /// <summary>
        /// Only the last row is checked because it holds the method just added; its cells showing
        /// the view model's placeholder become read-only.
        /// </summary>
        private void ReadOnlyCells(DataGridView dgv, CleaningMethodViewModel vm)
        {
            int i = 0;
            foreach (DataGridViewCell cell in dgv.Rows[dgv.RowCount - 1].Cells)
            {
                if (dgv[i, dgv.RowCount - 1].Value.ToString() == vm.EmptyCell)
                {
                    dgv[i, dgv.RowCount - 1].ReadOnly = true;
                }

                i++;
            }
        }

        /// <summary>
        /// The presenter's column names give the display order; when their count does not match the
        /// grid's columns the order is left as it is.
        /// </summary>
        private void SortColumns(DataGridView dgv)
        {
            if(this.Presenter.ColumnNames.Count != dgv.ColumnCount)
                return;
            
            int i = 0;
            foreach (var c in this.Presenter.ColumnNames)
            {
                dgv.Columns[c].DisplayIndex = i++;
            }
        }

        /// <summary>
        /// Recolours for the selected method when one is selected, otherwise for all methods
        /// together.
        /// </summary>
        private void checkBoxRejected_CheckedChanged(object sender, EventArgs e)
        {
            this.PreparePointsForGL(this._selectedMethod != null);
            GlobalSingleton.updateAllViews();
        }

        private void checkBoxAccepted_CheckedChanged(object sender, EventArgs e)
        {
            this.PreparePointsForGL(this._selectedMethod != null);
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Deletes the current row's method. deleteLast is taken before deletion and compares
        /// against the sequential count whichever grid is shown.
        /// </summary>
        private void DeleteDgv_Click(object sender, EventArgs e)
        {
            var type = GetGridType();
            var dgv = type == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;
            if (dgv.RowCount < 1)return;

            if (dgv.CurrentRow != null)
            {
                var deleteLast = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.Abs).Count - 1 == dgv.CurrentRow.Index;
                var hasRel = this.Presenter.GetCleaningMethods(EC3DPresenter.Type.Rel).Count > 0;

                this.Presenter.DeleteCleaningMethod(dgv.CurrentRow.Index, type);

                if (type == EC3DPresenter.Type.Abs && dgv.CurrentRow != null)
                {
                    var selectedIndex = dgv.CurrentRow.Index;
                    // A current row at index 0 after deletion is passed to the preview as -1.
                    if (selectedIndex < 1) selectedIndex = -1;
                    if (!deleteLast || hasRel)
                    {
                        this.Presenter.PreviewClick(1, this.OnPreCalcDone, selectedIndex, false);
                    }
                }
            }

            if (dgv.RowCount < 1)
            {
                this.saveLinkedBtn.Enabled = false;
                this.DeleteDgv.Enabled = false;
                this.ColorPreviewPoints(_acceptedColor);
                GlobalSingleton.updateAllViews();
            }
        }

        /// <summary>
        /// Opens the editor as soon as a cell is entered, except for placeholder cells, a cell
        /// already being edited, or an entry caused by Enter navigation.
        /// </summary>
        private void DgvOnCellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (sender == null) return;
            var dgv = sender as DataGridView;
            if (dgv == null) return;
            var currentCellValue = dgv?.CurrentCell?.Value?.ToString();
            if (currentCellValue == this._readOnlyCell) return;
            if (dgv.IsCurrentCellInEditMode || this._iveCalledYou) return; 
            dgv.BeginEdit(true);
        }

        private void DgvOnDataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Binding and format errors are swallowed so the grid shows no error dialogs.
            e.ThrowException = false;
        }

        /// <summary>
        /// Also attached to the text editor in DgvOnEditingControlShowing: Delete removes the
        /// current row, Enter opens the editor on non-placeholder cells, and the navigation flag is
        /// cleared.
        /// </summary>
        private void DgvOnKeyDown(object sender, KeyEventArgs e)
        {
            if (sender == null || e == null) return;

            DataGridView dgv = sender as DataGridView;
            if (dgv == null) return;

            if (e.KeyData == Keys.Delete)
            {
                this.DeleteDgv_Click(null, EventArgs.Empty);
                e.SuppressKeyPress = true;
                return;
            }

            if (e.KeyData != Keys.Return) return;
            
            //prevent sound
            e.SuppressKeyPress = true;

            if (dgv.CurrentCell?.Value?.ToString() != this._readOnlyCell)
            {
                dgv.BeginEdit(true);
            }
            
            this._iveCalledYou = false;
        }

        private void DgvOnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            var editingControl = e.Control as DataGridViewTextBoxEditingControl;
            if (editingControl == null) return;
            
            // The grid reuses its editing control, so handlers are removed before being added to
            // avoid running twice.
            editingControl.KeyDown -= this.DgvOnKeyDown;
            editingControl.PreviewKeyDown -= this.DgvOnPreviewKeyDown;
            
            editingControl.KeyDown += this.DgvOnKeyDown;
            editingControl.PreviewKeyDown += this.DgvOnPreviewKeyDown;
        }

        /// <summary>
        /// Enter in a text editor moves to the next displayed column, or wraps to the first column
        /// of the next row, and past the last row back to row 0; e.g. with 6 columns, display
        /// column 5 on the last row leads to column 0 of row 0.
        /// </summary>
        private void DgvOnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyData != Keys.Return) return;

            if (!(sender is DataGridViewTextBoxEditingControl)) return;
            var type = GetGridType();

            DataGridView dgv = type == EC3DPresenter.Type.Abs ? _dgvAbs : _dgvRelative;
            if (dgv == null) return;

            var columnIndex = dgv.Columns[dgv.CurrentCell.ColumnIndex].DisplayIndex;
            var rowIndex = dgv.CurrentCell.RowIndex;

            if (columnIndex < dgv.ColumnCount - 1)
            {
                columnIndex++;
            }
            else
            {
                columnIndex = 0;
                rowIndex++;
            }

            var newIndex = columnIndex;
            // Turns the wanted display position into the column's actual index, since the two
            // differ after SortColumns.
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                if (col.DisplayIndex != newIndex) continue;
                newIndex = col.Index;
                break;
            }

            if (rowIndex > dgv.RowCount - 1)
                rowIndex = 0;
            this._iveCalledYou = true;
            dgv.CurrentCell = dgv[newIndex, rowIndex];
        }

        /// <summary>
        /// The two toggles act as a pair of option buttons: unchecking this one directly is undone,
        /// and checking it unchecks the other behind its flag and shows the relative grid.
        /// </summary>
        private void relativeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            //if its programatically changed dont do anything
            if (this._relCheckedProgramatically)
            {
                this._relCheckedProgramatically = false;
                return;
            }

            //if its deselecting without telling other one something is wrong
            if (!relativeCheckBox.Checked)
            {
                //programmatically change the checked prop
                this._relCheckedProgramatically = true;
                relativeCheckBox.Checked = true;
                return;
            }


            this._absCheckedProgramatically = true;
            this.absoluteCheckBox.Checked = false;
            this._dgvAbs.Hide();
            this._dgvRelative.Show();
            
            this.TabControlOnSelectedIndexChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Mirror of relativeCheckBox_CheckedChanged for the sequential grid, using the same flag
        /// pattern so each programmatic change is skipped once.
        /// </summary>
        private void absoluteCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            //if its programatically changed dont do anything
            if (this._absCheckedProgramatically)
            {
                this._absCheckedProgramatically = false;
                return;
            }

            //if its deselecting without telling other one something is wrong
            if (!this.absoluteCheckBox.Checked)
            {
                //programmatically change the checked prop
                this._absCheckedProgramatically = true;
                this.absoluteCheckBox.Checked = true;
                return;
            }


            this._relCheckedProgramatically = true;
            this.relativeCheckBox.Checked = false;
            this._dgvRelative.Hide();
            this._dgvAbs.Show();
            
            this.TabControlOnSelectedIndexChanged(null, EventArgs.Empty);
        }
        #endregion
        #endregion
    }
}
