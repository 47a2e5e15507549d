/*
 * Dialog that shows rows of strings in an embedded ListSelectControl and returns the user's choice
 * through selectedIndex, selectedIndices and selectedItems. The full constructor passes the
 * columns, rows and options to the control, sizes the form from the content and the screen, and
 * then adds a column of filter check boxes on the right. Each check box adds or removes its word
 * in the control's search box, and a Clear button empties that box. OK checks the selection when
 * m_bSelectionRequired is set. A row double-click closes with OK unless the optional callback
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils.Properties;

namespace Alvetro.Utils
{
    public partial class ListSelectWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Receives the double-clicked row index; returning false keeps the dialog open, and a null
        /// callback lets every double-click close it.
        /// </summary>
        private Func<int, bool> _dblAction;
        /// <summary>
        /// When true, OK refuses an empty single selection and asks for confirmation of an empty
        /// multi-selection; when false, OK closes without checks.
        /// </summary>
        public System.Boolean m_bSelectionRequired = true;

        public ListSelectWindow()
        {
            this.InitializeComponent();
        }
        public ListSelectWindow(List<string> columnNames,
                                List<List<string>> rows,
                                bool multiSelect,
                                string caption,
                                int initialSortColumn = 0,
                                ColumnHeaderAutoResizeStyle resizeStyle = ColumnHeaderAutoResizeStyle.ColumnContent,
                                List<Color> rowColors = null,
                                List<int> selectedRows = null,
                                Func<int, bool> onDblClick = null,
                                List<string> filters = null,
                                string defaultFilter = "",
                                int[] rightAlighColumns = null)
        {

            this.InitializeComponent();
            // Layout stays suspended while the control is filled and the form resized, and resumes
            // before the filter buttons are added.
            this.SuspendLayout();

            this.buttonSelectAll.Visible = multiSelect;
            this.buttonDeselectAll.Visible = multiSelect;

            listSelectControl1.init(columnNames, rows, multiSelect, initialSortColumn, resizeStyle, rowColors, selectedRows, rightAlighColumns);
            // Double-clicks are routed through OnDoubleClick, which decides whether to close.
            listSelectControl1.onDoubleClick += new ListSelectControl.onDoubleClick_del(OnDoubleClick);
            listSelectControl1.SearchTextBox.Text = defaultFilter;

            Size contentSize = listSelectControl1.getOptimalSize();
            int width = contentSize.Width + 40;
            // Height allows 17 pixels per row plus 150 for chrome; for example 10 rows give 90 +
            // 170 + 60 = 320.
            int height = 90 + rows.Count * 17 + 60;
            var rectangle = SystemInformation.PrimaryMonitorSize;
            int maxWidth = rectangle.Width / 2;
            int maxHeight = rectangle.Height * 2 / 3;
            // Width and height go through Geometry.limit with bounds of 500 by half the primary
            // screen width and 300 by two thirds of its height, and the result is multiplied by
            // the DPI scaling factor.
            Width = (int)(Geometry.limit(width, 500, maxWidth) * EUtil.GetDPIScalingFactor());
            Height = (int)(Geometry.limit(height, 300, maxHeight) * EUtil.GetDPIScalingFactor());
            this.Icon = Properties.Resources.bulletListIcon;

            ShowIcon = false;
            Text = caption;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            MinimizeBox = false;
            _dblAction = onDblClick;

            this.ResumeLayout(true);
            // Called after ResumeLayout because it reads the final Width and the list control's
            // position, then widens the form further.
            insertFilterButtons(filters);
        }
        /// <summary>
        /// Empty or whitespace-only filters are dropped after trimming. The form grows by the left
        /// margin plus the button width, the list control shrinks to leave room, and the Clear
        /// button and check boxes stack downward from the list's top, anchored to the right edge.
        /// </summary>
        private void insertFilterButtons(List<string> filters)
        {
            if (filters == null) return;

            filters = filters.Select(k => k.Trim()).ToList();
            filters = filters.Where(k => k != "").ToList();
            int w = getButtonsWidth(filters);
            int x = listSelectControl1.Location.X;

            Width = Width + x + w;
            // For example with x = 12 and w = 96 the form gains 108 pixels and the list becomes
            // Width - 36 - 96 wide, leaving margins on both sides of the button column.
            listSelectControl1.Width = Width - x * 3 - w;

            int xx = Width - x - w;
            int y = listSelectControl1.Location.Y;

            {
                var clear = Gui.newButton();
                clear.Text = "Clear";
                clear.Location = new Point(xx, y);
                clear.Width = w;
                clear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                // Unchecking each box fires its own handler, which edits the search text; clearing
                // the text afterwards makes the final result empty whatever those handlers did.
                clear.Click += (s, e) =>
                {
                    foreach (var cc in Controls)
                    {
                        var cb = cc as CheckBox;
                        if (cb != null)
                        {
                            cb.Checked = false;
                        }
                    }
                    listSelectControl1.SearchTextBox.Text = "";
                };
                Controls.Add(clear);
                y += clear.Height + 5;
            }

            foreach (var filter in filters)
            {
                var cb = new CheckBox();
                cb.Text = filter;
                // A box starts checked when the default filter text already contains its label.
                cb.Checked = listSelectControl1.SearchTextBox.Text.Contains(cb.Text);
                cb.Location = new Point(xx, y);
                cb.Width = w;
                cb.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                // The handler toggles by what the search text contains, not by the box's Checked
                // state. Replace removes every occurrence, including ones inside longer words:
                // with filter "ab" the text "abc x" becomes "c x".
                cb.CheckStateChanged += (s, e) =>
                {
                    if(listSelectControl1.SearchTextBox.Text.Contains(filter) && filter.Length > 0)
                    {
                        listSelectControl1.SearchTextBox.Text = listSelectControl1.SearchTextBox.Text.Replace(filter, "");
                    }
                    else
                    {
                        listSelectControl1.SearchTextBox.Text = string.IsNullOrEmpty(filter) ? "" : listSelectControl1.SearchTextBox.Text + " " + filter;
                    }

                    // Removing a word or appending with a leading space can leave doubled spaces,
                    // which are collapsed here.
                    listSelectControl1.SearchTextBox.Text = cleanupDoubleSpaces(listSelectControl1.SearchTextBox.Text);
                };
                Controls.Add(cb);
                y += cb.Height + 5;
            }
        }
        /// <summary>
        /// Repeats the replacement until the length stops changing, since one pass only halves a
        /// run: four spaces become two, then one. A single leading or trailing space is kept.
        /// </summary>
        private string cleanupDoubleSpaces(string s)
        {
            int lengthBefore;
            do
            {
                lengthBefore = s.Length;
                s = s.Replace("  ", " ");
            } while (s.Length != lengthBefore);
            return s;
        }
        /// <summary>
        /// Estimates a pixel width of half the font height per character for the longest label plus
        /// 4, with a minimum of 8 characters. For example a font height of 13 and a longest label
        /// of 7 characters give 11 * 6 = 66. A null or empty list gives 0.
        /// </summary>
        private int getButtonsWidth(List<string> filters)
        {
            int width = 0;
            if (filters != null)
            {
                filters = filters.Where(k => k != null).ToList();
                if (filters.Any())
                {
                    int charWidth = this.Font.Height / 2;
                    int chars = filters.Max(k => k.Length);
                    chars += 4;
                    if (chars < 8) chars = 8;
                    width = chars * charWidth;
                }
            }
            return width;
        }
        private void OnDoubleClick(int i)
        {
            // Without a callback the null-coalescing default of true closes the dialog with OK.
            if (_dblAction?.Invoke(i) ?? true)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
        }

        public ListSelectControl getListSelectControl()
        {
            return this.listSelectControl1;
        }

        ListSelectControl listSelectControl1;

        /// <summary>
        /// In single-select mode a negative selectedIndex blocks OK with a warning; in multi-select
        /// mode an empty selection needs explicit confirmation before closing with OK.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (m_bSelectionRequired)
            {
                if (listSelectControl1.m_bMultiSelect == false)
                {
                    if (selectedIndex < 0)
                    {
                        EMessageBox.Show("Please select an item", "Nothing Selected", "OK", MessageIcon.warning);
                        return;
                    }
                }
                else
                {
                    if (selectedIndices.Count == 0)
                    {
                        if (EMessageBox.Show("Nothing selected, are you sure?", "Nothing Selected", "Apply empty selection|Select again", MessageIcon.warning) == 1)
                        {
                            // user selected "Select again choice; don't continue"
                            return;
                        }
                    }
                }
            }
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }
        
        private void button2_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        public List<List<System.String>> selectedItems
        {
            get
            {
                return listSelectControl1.selectedItems;
            }
        }
        public List<int> selectedIndices
        {
            get
            {
                return listSelectControl1.selectedIndices;
            }
        }
        public int selectedIndex
        {
            get
            {
                return listSelectControl1.selectedIndex;
            }
        }

        /// <summary>
        /// Each character beyond two widens the button by 5 pixels to the left, keeping its right
        /// edge fixed. For example "Apply" moves it 15 pixels left and makes it 90 wide from 75.
        /// Labels shorter than two characters shrink it. The change is relative to the current
        /// size, so repeated sets add up.
        /// </summary>
        public string OkButtonText
        {
            set
            {
                this.okButton.Text = value;

                int chars = value.Length - 2;
                int diffWidth = (chars * 5);
                int x = this.okButton.Location.X;
                int y = this.okButton.Location.Y;
                int wx = this.okButton.Width;

                this.okButton.Location = new Point(x - diffWidth, y);
                this.okButton.Width = wx + diffWidth;
            }
        }

        public void selectCheckBox(int i)
        {
            listSelectControl1.SelectItemPictureDrape(i);
        }
        public void deselectCheckBox(int i)
        {
            listSelectControl1.DeselectItemPictureDrape(i);
        }

        public void selectAllCheckBoxes()
        {
            listSelectControl1.SelectAll();
        }

        public void deselectAllCheckBoxes()
        {
            listSelectControl1.DeselectAll();
        }

        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            listSelectControl1.SelectAll();
        }

        private void buttonDeselectAll_Click(object sender, EventArgs e)
        {
            listSelectControl1.DeselectAll();
        }

        private void buttonSaveAsCsv_Click(object sender, EventArgs e)
        {
            listSelectControl1.onSaveAsCsv();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button buttonDeselectAll;
        private System.Windows.Forms.Button buttonSelectAll;
        private System.Windows.Forms.Button buttonSaveAsCsv;

        /// <summary>
        /// OK is the AcceptButton, so Enter runs the same selection checks as a click. Cancel is
        /// the CancelButton and carries DialogResult Cancel, so Escape closes the form without
        /// validation.
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = Gui.newButton();
            this.cancelButton = Gui.newButton();
            this.buttonDeselectAll = Gui.newButton();
            this.buttonSelectAll = Gui.newButton();
            this.listSelectControl1 = new ListSelectControl();
            this.buttonSaveAsCsv = Gui.newButton();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.okButton.Location = new System.Drawing.Point(321, 289);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(402, 289);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.button2_Click);
            // 
            // buttonDeselectAll
            // 
            this.buttonDeselectAll.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.buttonDeselectAll.Location = new System.Drawing.Point(93, 289);
            this.buttonDeselectAll.Name = "buttonDeselectAll";
            this.buttonDeselectAll.Size = new System.Drawing.Size(75, 23);
            this.buttonDeselectAll.TabIndex = 4;
            this.buttonDeselectAll.Text = "Select none";
            this.buttonDeselectAll.UseVisualStyleBackColor = true;
            this.buttonDeselectAll.Click += new System.EventHandler(this.buttonDeselectAll_Click);
            // 
            // buttonSelectAll
            // 
            this.buttonSelectAll.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.buttonSelectAll.Location = new System.Drawing.Point(12, 289);
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.Size = new System.Drawing.Size(75, 23);
            this.buttonSelectAll.TabIndex = 5;
            this.buttonSelectAll.Text = "Select all";
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new System.EventHandler(this.buttonSelectAll_Click);
            // 
            // listSelectControl1
            // 
            this.listSelectControl1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                                    | System.Windows.Forms.AnchorStyles.Left)
                                    | System.Windows.Forms.AnchorStyles.Right);
            this.listSelectControl1.Location = new System.Drawing.Point(12, 12);
            this.listSelectControl1.Name = "listSelectControl1";
            this.listSelectControl1.Size = new System.Drawing.Size(465, 268);
            this.listSelectControl1.TabIndex = 3;
            // 
            // buttonSaveAsCsv
            // 
            this.buttonSaveAsCsv.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.buttonSaveAsCsv.Location = new System.Drawing.Point(209, 289);
            this.buttonSaveAsCsv.Name = "buttonSaveAsCsv";
            this.buttonSaveAsCsv.Size = new System.Drawing.Size(106, 23);
            this.buttonSaveAsCsv.TabIndex = 6;
            this.buttonSaveAsCsv.Text = "Save as CSV...";
            this.buttonSaveAsCsv.UseVisualStyleBackColor = true;
            this.buttonSaveAsCsv.Click += new System.EventHandler(this.buttonSaveAsCsv_Click);
            // 
            // ListSelectWindow
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(489, 325);
            this.Controls.Add(this.buttonSaveAsCsv);
            this.Controls.Add(this.buttonSelectAll);
            this.Controls.Add(this.buttonDeselectAll);
            this.Controls.Add(this.listSelectControl1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.MinimumSize = new System.Drawing.Size(371, 363);
            this.Name = "ListSelectWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Item";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
