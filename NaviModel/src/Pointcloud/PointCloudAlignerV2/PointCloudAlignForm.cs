/*
 * Builds the aligner's dockable window in code and exposes its state through the IAlignView
 * members. The controls are stacked top to bottom in a one-column table, and each row is a
 * non-wrapping flow panel. Button clicks, the scaling checkbox and form closing are re-raised as
 * the view's own events with the form as sender, so listeners never deal with the inner controls.
 * Every value the presenter reads or writes is a thin property over one of these controls.
 */
using System;
using System.Windows.Forms;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    /// <summary>
    /// The aligner's control window (the view AlignPresenter drives): the names of the source and target clouds, how
    /// points are picked (select mode, edit style), the two point grids, scaling, load and export, and the
    /// preview/apply and cancel/revert buttons. Each grid has the columns name, point button, remove button and fit
    /// error, and ends with the blank template row that AlignPresenter clones for each new point.
    /// </summary>
    public class PointCloudAlignForm : EDockForm, IAlignView
    {
        /// <summary>
        /// CancelText and PreviewText read and write these two captions, so the presenter can
        /// relabel the buttons without holding the controls.
        /// </summary>
        private readonly Button cancelButton = new Button { Text = "Cancel", AutoSize = true };
        private readonly Button previewButton = new Button { Text = "Preview", AutoSize = true };
        private readonly Button loadButton = new Button { Text = "Load...", AutoSize = true };
        private readonly Button exportButton = new Button { Text = "Export...", AutoSize = true };
        private readonly CheckBox scalingBox = new CheckBox { Text = "Scaling", AutoSize = true };
        private readonly ComboBox selectModeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox editStyleBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Label srcLabel = new Label { AutoSize = true };
        private readonly Label tgtLabel = new Label { AutoSize = true };
        private readonly TextBox helpBox = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Height = 60 };

        /// <summary>
        /// Each event is raised from a lambda wired in the constructor, and each raise is
        /// null-checked, so a click with no subscriber does nothing.
        /// </summary>
        public event EventHandler Cancel_click;
        public event EventHandler Preview_click;
        public event EventHandler OnCloseForm;
        public event EventHandler OnLoadClick;
        public event EventHandler OnExportClick;
        public event EventHandler Scaling_checkBox;

        /// <summary>
        /// Property initializers run before the constructor body, so both grids exist when the
        /// layout adds them. The layout keeps these instances, so assigning a different grid later
        /// does not place it on the form.
        /// </summary>
        public DataGridView source_grid { get; set; } = createGrid();
        public DataGridView target_grid { get; set; } = createGrid();

        public PointCloudAlignForm()
        {
            Text = "Point Cloud Aligner";
            DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight;
            ShowHint = DockState.DockRight;
            // Enum.GetValues returns the members sorted by value, and the combo boxes list them in
            // that order.
            foreach (var m in Enum.GetValues(typeof(SelectMode)))
                selectModeBox.Items.Add(m);
            foreach (var m in Enum.GetValues(typeof(EditStyle)))
                editStyleBox.Items.Add(m);
            // This assumes both enums have at least one member. It also makes SelectMode and
            // EditStyle always find a selected item to unbox.
            selectModeBox.SelectedIndex = 0;
            editStyleBox.SelectedIndex = 0;

            // AutoScroll lets the stacked rows scroll when the docked pane is shorter than the
            // grids, help box and buttons together.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, AutoScroll = true };
            layout.Controls.Add(row(new Label { Text = "Select mode", AutoSize = true }, selectModeBox, new Label { Text = "Edit style", AutoSize = true }, editStyleBox));
            layout.Controls.Add(row(new Label { Text = "Source:", AutoSize = true }, srcLabel));
            layout.Controls.Add(source_grid);
            layout.Controls.Add(row(new Label { Text = "Target:", AutoSize = true }, tgtLabel));
            layout.Controls.Add(target_grid);
            layout.Controls.Add(helpBox);
            layout.Controls.Add(row(scalingBox, loadButton, exportButton, previewButton, cancelButton));
            Controls.Add(layout);

            // The form, not the button, is passed as sender, so handlers cannot tell which inner
            // control fired the event.
            cancelButton.Click += (s, e) => Cancel_click?.Invoke(this, e);
            previewButton.Click += (s, e) => Preview_click?.Invoke(this, e);
            loadButton.Click += (s, e) => OnLoadClick?.Invoke(this, e);
            exportButton.Click += (s, e) => OnExportClick?.Invoke(this, e);
            scalingBox.CheckedChanged += (s, e) => Scaling_checkBox?.Invoke(this, e);
            // OnCloseForm receives the FormClosingEventArgs passed on as plain EventArgs.
            FormClosing += (s, e) => OnCloseForm?.Invoke(this, e);
        }

        private static FlowLayoutPanel row(params Control[] controls)
        {
            // AutoSize with WrapContents off keeps each row on one line, sized to its controls.
            var p = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            p.Controls.AddRange(controls);
            return p;
        }

        private static DataGridView createGrid()
        {
            // Users cannot add or delete rows directly, so the grid's rows change only through
            // code.
            var grid = new DataGridView
            {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                Width = 320,
                Height = 150,
            };
            // Column order fixes the indices: 0 Name, 1 Point, 2 Remove, 3 Error. Only the Point
            // column starts visible.
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Name", ReadOnly = true, Visible = false });
            grid.Columns.Add(new DataGridViewButtonColumn { HeaderText = "Point" });
            grid.Columns.Add(new DataGridViewButtonColumn { HeaderText = "Remove", Visible = false });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Error", ReadOnly = true, Visible = false });
            // Adds the single template row at index 0, which is the only row when the grid is
            // created.
            grid.Rows.Add();
            // Column 1, row 0 is the template's Point button. A button column shows the cell value
            // as its caption.
            grid[1, 0].Value = "Click to add point";
            return grid;
        }

        public string CancelText { get => cancelButton.Text; set => cancelButton.Text = value; }
        public string PreviewText { get => previewButton.Text; set => previewButton.Text = value; }
        public bool Scaling_bool => scalingBox.Checked;
        /// <summary>
        /// SelectedItem holds the boxed enum value added in the constructor, so this cast unboxes
        /// it directly.
        /// </summary>
        public SelectMode SelectMode => (SelectMode)selectModeBox.SelectedItem;
        public EditStyle EditStyle => (EditStyle)editStyleBox.SelectedItem;
        public string srcName { get => srcLabel.Text; set => srcLabel.Text = value; }
        public string tgtName { get => tgtLabel.Text; set => tgtLabel.Text = value; }
        public string HelpBox { get => helpBox.Text; set => helpBox.Text = value; }
    }
}
