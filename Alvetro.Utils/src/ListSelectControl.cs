/*
 * A reusable control that shows a table of string rows in a details ListView. It adds a word
 * filter, a "shown/total" count label, checkboxes in multi-select mode, and a right-click menu to
 * check all, uncheck all or export to a semicolon-separated file. init stores the caller's
 * columns, rows, optional colors and preselections, fills the list once and sorts it. A 100 ms
 * timer then keeps calling updateList and updateLabels. fillIndex drives refills: setting it to 0
 * makes the next updateList rebuild every item, and the end of a fill sets it to -1. Each item's
 * Tag is its row index into rows, and checks are remembered by that index so they survive
 * refiltering.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Alvetro.Utils
{
	public class ListSelectControl : UserControl
	{
		#region Events

		// define a delegate
		public delegate void onDoubleClick_del(int clickedItem);

		// define event type that uses the delegate
		[Category("_ALVETRO")]
		public event onDoubleClick_del onDoubleClick;

		// define a delegate
		public delegate void onSelectionChanged_del();

		// define event type that uses the delegate
		[Category("_ALVETRO")]
		public event onSelectionChanged_del onSelectionChanged;

		// define a delegate
		public delegate void onItemChecked_del(int tag, bool check);

		// define event type that uses the delegate
		[Category("_ALVETRO")]
		public event onItemChecked_del onItemChecked;

		// define event type that uses the delegate
		[Category("_ALVETRO")]
		public event Action<ListViewItem> onItemSelectionChanged;
		#endregion
		/// <summary>
		/// When true, init turns on checkboxes, selectedIndices reads checked items, and
		/// selectedIndex always returns -1.
		/// </summary>
		public bool m_bMultiSelect;
		/// <summary>
		/// Items remembered as checked, compared only by Tag. A new ListViewItem built for the same
		/// row during a refill is therefore re-checked in updateList.
		/// </summary>
		public List<ListViewItem> m_vCheckedItems = new List<ListViewItem>();
		private System.Windows.Forms.Timer timer;
		private List<string> columnNames;
		/// <summary>
		/// The caller's list, held by reference. updateList rewrites its cells in place and
		/// setRowValue edits it directly. It is null until init runs.
		/// </summary>
		private List<List<string>> rows;
		/// <summary>
		/// When non-null, this is indexed by the same row index as rows, so it needs an entry for
		/// every row.
		/// </summary>
		private List<Color> rowColors;
		private Color defaultListColor;
		/// <summary>
		/// Reset to 0 by init and by a search text change; updateList sets it to -1 once it reaches
		/// rows.Count.
		/// </summary>
		private int fillIndex; // -1 no fill going on, else the amount of rows filled

		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Label itemCountLabel;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSelectAll;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDeselectAll;
		private SearchTextBox textBox1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSaveAsCsv;

		public SearchTextBox SearchTextBox { get { return textBox1; } }
		/// <summary>
		/// updateLabels runs before init, while rows is null, so the label starts as "0/0" in red.
		/// </summary>
		public ListSelectControl()
		{
			InitializeComponent();
			updateLabels();

			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ResumeLayout(true);

			listView1.ItemChecked += listView1_ItemChecked;
			listView1.ItemSelectionChanged += listView1_ItemSelectionChanged;

			// Created inside components so Dispose also disposes it. Ticks before init do nothing
			// because updateList returns while rows is null.
			timer = new System.Windows.Forms.Timer(components);
			timer.Tick += timer_Tick;
			timer.Interval = 100;
			timer.Start();
		}

		/// <summary>
		/// Changes only the backing data. The displayed text follows after updateListE or a refill.
		/// </summary>
		public void setRowValue(int row, int column, string value)
		{
			rows[row][column] = value;
		}
		public void setRow(int row, string value)
		{
			for (int column = 0; column < rows[row].Count; column++) // loop cols
				rows[row][column] = value;
		}
		public string getRow(int row, int column)
		{
			return rows[row][column];
		}

		/// <summary>
		/// Copies the backing data into the existing items, using each Tag as the row index and
		/// each subitem position as the column. It relies on every row having at least as many
		/// cells as its item has subitems.
		/// </summary>
		public void updateListE()
		{
			foreach (ListViewItem item in listView1.Items)
			{
				int i = (int)item.Tag;
				for (int j = 0; j < item.SubItems.Count; j++)
				{
					item.SubItems[j].Text = rows[i][j];
					if (rowColors != null)
						item.ForeColor = rowColors[i];
				}
			}
		}
		/// <summary>
		/// Needs a colors list from init; with none, rowColors is null and indexing it throws.
		/// </summary>
		public void setRowColor(int itemindex, Color col)
		{
			rowColors[itemindex] = col;
		}

		public ContextMenuStrip getContextMenuStrip()
		{
			return contextMenuStrip1;
		}
		/// <summary>
		/// Must be called before the row accessors. It runs the first fill synchronously so the
		/// preselection and sorting below see the items.
		/// </summary>
		public void init(List<string> columnNames, List<List<string>> rows, bool multiSelect,				   // 
			int initialSortColumn,																				// the index of the column to sort by.  + or - defines ascending/descending
			ColumnHeaderAutoResizeStyle resizeStyle = ColumnHeaderAutoResizeStyle.ColumnContent,				// content or header
			List<Color> rowColors = null,																		// The color of the row
			List<int> selectedRows = null,																		// indices into rows
			int[] rightAlighColumns = null)																		// indices of columns to right align, null to detect numeric columns
		{
			this.SuspendLayout();
			this.m_bMultiSelect = multiSelect;
			this.columnNames = columnNames;
			this.rows = rows;
			this.rowColors = rowColors;

			this.listView1.CheckBoxes = multiSelect;
			this.listView1.MultiSelect = multiSelect;

			// Group 0 holds filter matches and group 1 holds checked rows that do not match.
			// updateList assigns groups by these positions.
			listView1.Groups.Add(new ListViewGroup("Search results"));
			listView1.Groups.Add(new ListViewGroup("other checked"));


			listView1.Columns.Clear();
			for (int i = 0; i < columnNames.Count; i++)
				listView1.Columns.Add(columnNames[i]);

			// Explicit column indices at or beyond the column count are ignored.
			if (rightAlighColumns != null)
			{
				int ncols = listView1.Columns.Count;
				foreach (int col in rightAlighColumns)
				{
					if (col < ncols)
						listView1.Columns[col].TextAlign = HorizontalAlignment.Right;
				}
			}
			else
				rightAlignColumnsWithNumbers(listView1, rows);

			// Scales the size and location of the three child controls above a factor of 1. For
			// example, 1.5 turns the list's 400x205 at (0,25) into 600x307 at (0,37), truncating
			// the fractions.
			var scalefact = EUtil.GetDPIScalingFactor();
			if (scalefact > 1)
			{
				listView1.Size = new Size((int)(listView1.Size.Width * scalefact),
					(int)(listView1.Size.Height * scalefact));
				listView1.Location = new Point((int)(listView1.Location.X * scalefact),
					(int)(listView1.Location.Y * scalefact));

				textBox1.Location = new Point((int)(textBox1.Location.X * scalefact),
					(int)(textBox1.Location.Y * scalefact));
				textBox1.Size = new Size((int)(textBox1.Size.Width * scalefact),
					(int)(textBox1.Size.Height * scalefact));

				itemCountLabel.Size = new Size((int)(itemCountLabel.Size.Width * scalefact),
					(int)(itemCountLabel.Size.Height * scalefact));
				itemCountLabel.Location = new Point((int)(itemCountLabel.Location.X * scalefact),
					(int)(itemCountLabel.Location.Y * scalefact));
			}

			// populate list view, create items
			fillIndex = 0;
			updateList();

			// preselected rows
			if (selectedRows != null)
			{
				// These are positions in listView1.Items. They equal row indices when every row
				// matched the filter, since items are added in row order.
				foreach (int s in selectedRows)
				{
					if (s >= 0 && s < listView1.Items.Count)
					{
						var l = listView1.Items[s];
						m_vCheckedItems.Add(l);

						// Setting Checked raises listView1_ItemChecked. It finds the Tag already
						// in m_vCheckedItems, skips the duplicate add and raises onItemChecked.
						if (multiSelect)
							l.Checked = true; // will also add to selected since added listener onChecked
						else
							l.Selected = true;
					}
				}
			}

			// The sign selects direction. For example, -2 gives column 2 with bInitiallyDescending
			// true, so column 2 is sorted once with true and again with false at the end. Column 0
			// cannot be requested descending, since -0 is 0.
			int absColNum = Math.Abs(initialSortColumn);
			bool bInitiallyDescending = initialSortColumn < 0;
			ColumnClickEventArgs e;
			e = new ColumnClickEventArgs(absColNum);
			EUtil.sortListView(listView1, e, true);
			defaultListColor = listView1.BackColor;

			listView1.AutoResizeColumns(resizeStyle);

			AlternateRowColors();
			listView1.ColumnClick += (s, args) => AlternateRowColors();

			this.ResumeLayout(true);

			// initial sort
			if (bInitiallyDescending)
				EUtil.sortListView(listView1, e, false);
		}

		/// <summary>
		/// A column is right-aligned when every non-empty cell parses via EUtil.Parse. Null, empty
		/// and missing cells are skipped, so an entirely empty column is right-aligned too.
		/// </summary>
		static void rightAlignColumnsWithNumbers(ListView lv, List<List<string>> rows)
		{
			if (lv == null || lv.Columns == null || rows == null)
				return;

			int ncols = lv.Columns.Count;

			for (int col = 0; col < ncols; col++)
			{
				// check if all column entries are numbers, if so, right align
				bool bAllNumbers = true;
				foreach (List<string> row in rows)
				{
					if (row != null && col < row.Count && !string.IsNullOrEmpty(row[col]))
					{
						double v = 0;
						if (!EUtil.Parse(row[col], ref v, 1))
						{
							bAllNumbers = false;
							break;
						}
					}
				}
				if (bAllNumbers)
					lv.Columns[col].TextAlign = HorizontalAlignment.Right;
			}
		}

		private void AlternateRowColors()
		{
		}
		void timer_Tick(object sender, EventArgs e)
		{
			updateList();
			updateLabels();
		}
		/// <summary>
		/// Shows the number of items in the list over the number of rows, e.g. "12/40" when 12 of
		/// 40 rows are shown. Red marks an empty list.
		/// </summary>
		void updateLabels()
		{
			int ntotal = (rows == null) ? 0 : rows.Count;
			itemCountLabel.Text = listView1.Items.Count.ToString() + "/" + ntotal.ToString();
			if (listView1.Items.Count == 0)
				itemCountLabel.ForeColor = Color.Red;
			else
				itemCountLabel.ForeColor = SystemColors.ControlText;
		}
		/// <summary>
		/// Width is the summed column widths times the DPI factor, plus the scrollbar width and 10.
		/// Height is 15 per item, so 20 items give 300. The 400x500 start values are both
		/// overwritten.
		/// </summary>
		public Size getOptimalSize()
		{
			int width = 0;

			foreach (ColumnHeader c in listView1.Columns)
				width += (int)(c.Width * EUtil.GetDPIScalingFactor());
			Size size = new Size(400, 500);
			size.Width = width + System.Windows.Forms.SystemInformation.VerticalScrollBarWidth + 10;  // 10 dummy to avoid horizontal scrollbars
			size.Height = listView1.Items.Count * 15;

			size.Width = size.Width;
			size.Height = size.Height;
			return size;
		}
		/// <summary>
		/// Rebuilds the list from rows starting at fillIndex. It clears the items when starting
		/// from 0. Each row becomes an item whose Tag is its row index. Items are split into filter
		/// matches and non-matches, and check state is restored from m_vCheckedItems.
		/// </summary>
		private void updateList()
		{
			if (fillIndex == -1)
				return;
			if (rows == null)
				return;

			listView1.BeginUpdate();
			if (fillIndex == 0)
				listView1.Items.Clear();

			DateTime tstart = DateTime.Now;

			int numItems = listView1.Items.Count;
			var matching = new List<ListViewItem>(1_000);
			var nonmatching = new List<ListViewItem>(1_000);
			ListViewItem lvi = null;
			// A single call processes every remaining row, so a fill started at 0 finishes within
			// this call.
			while (fillIndex < rows.Count)
			{
				var row = rows[fillIndex];

				Color? rowColor = null;
				if (rowColors != null)
					rowColor = rowColors[fillIndex]; // assume only first column is colored
				// Incremented before the cells are read, so the Tag below, fillIndex - 1, is the
				// index of the current row.
				fillIndex++;

				bool isAccepted = accepted(row);
				for (int i = 0; i < row.Count; i++)
				{
					// The result is written back into the caller's row, so later fills and getRow
					// see the replaced text.
					row[i] = EUtil.replaceTagsInString(row[i]);

					if (i == 0)
					{
						lvi = new ListViewItem(row[i]);
						if (rowColor != null)
							lvi.ForeColor = (Color)rowColor;
						lvi.Tag = fillIndex - 1;

						if (isAccepted)
							matching.Add(lvi);
						else
							nonmatching.Add(lvi);
					}
					else
						lvi.SubItems.Add(row[i]);
				}

				var msecs = (DateTime.Now - tstart).TotalMilliseconds;

				if (lvi != null)
				{
					// The items are new objects on every fill, so their check state is looked up
					// by row index.
					lvi.Checked = m_vCheckedItems.Any(x => Identical(x, lvi));
				}
			}

			// A checked item which is not part of the accepted list must be added so that it can be unchecked manually
			var otherCheckedItems = nonmatching.Where(x => x.Checked).ToList();
			// Matches go into group 0 and the extra checked items into group 1. Groups are hidden
			// when no such extra items exist.
			if (otherCheckedItems.Any())
			{
				listView1.ShowGroups = true;
				listView1.Items.AddRange(matching.ToArray());
				listView1.Items.AddRange(otherCheckedItems.ToArray());

				matching.ForEach(x => x.Group = listView1.Groups[0]);
				otherCheckedItems.ForEach(x => x.Group = listView1.Groups[1]);
			}
			else
			{
				listView1.ShowGroups = false;
				listView1.Items.AddRange(matching.ToArray());
			}

			// Marks the fill as finished so later timer ticks return without rebuilding.
			if (fillIndex == rows.Count)
				fillIndex = -1;

			listView1.EndUpdate();
			AlternateRowColors();
		}

		/// <summary>
		/// Keeps m_vCheckedItems in step with the checkboxes, with at most one entry per Tag, and
		/// reports the row index and new state through onItemChecked.
		/// </summary>
		private void listView1_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (handleErroneousItemCheckedMessageCausedByWindowsFormsBug(e))
				return;

			if (e.Item.Checked)
			{
				if (!m_vCheckedItems.Any(x => Identical(x, e.Item)))
					m_vCheckedItems.Add(e.Item);

				if (onItemChecked != null)
					onItemChecked((int)(e.Item.Tag), true);
			}
			else
			{
				if (m_vCheckedItems.Any(x => Identical(x, e.Item)))
				{
					var item = m_vCheckedItems.Where(x => Identical(x, e.Item)).First();
					m_vCheckedItems.Remove(item);
				}

				if (onItemChecked != null)
					onItemChecked((int)(e.Item.Tag), false);
			}
		}

		static bool handleErroneousItemCheckedMessageCausedByWindowsFormsBug(ItemCheckedEventArgs e)
		{
			return false;
		}

		/// <summary>
		/// Both Tags must hold boxed ints, or the casts throw.
		/// </summary>
		static bool Identical(ListViewItem listViewItem, ListViewItem lvi)
		{
			int a = (int)(listViewItem.Tag);
			int b = (int)(lvi.Tag);
			return a == b;
		}
		/// <summary>
		/// The filter is split on spaces, and a row passes only if every word occurs somewhere in
		/// one of its cells, ignoring case. For example, "ab 12" accepts ["xAB","312"] but rejects
		/// ["ab","x"]. A null row never passes.
		/// </summary>
		private bool accepted(List<string> row)
		{
			if (row == null)
				return false;

			var filter = textBox1.Text;
			if (String.IsNullOrEmpty(filter))
				return true;

			var split = EUtil.SplitString(filter, " ");
			foreach (var w in split)
				if (!rowContainsWord(row, w))
					return false;

			return true;
		}

		private bool rowContainsWord(List<string> row, string w)
		{
			foreach (var r in row)
				if (r != null && r.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) >= 0)
					return true;
			return false;
		}

		/// <summary>
		/// The next timer tick, within about 100 ms, rebuilds the list with the new filter.
		/// </summary>
		private void textBox1_onTextChanged(string text)
		{
			fillIndex = 0;
        }
        /// <summary>
        /// Returns the caller's own row lists for the selected or checked row indices, in the order
        /// selectedIndices gives.
        /// </summary>
        public List<List<string>> selectedItems
        {
            get
            {
                List<List<string>> indices = new List<List<string>>();
                foreach (int i in selectedIndices)
                {
                    indices.Add(rows[i]);
                }
                return indices;
            }
        }
		[Category("_ALVETRO")]
		public List<int> selectedIndices
		{
			get
			{
				List<int> indices = new List<int>();

				// Reads the checked items and sorts their row indices ascending. Checked rows that
				// fail the filter are still included, since updateList keeps them in group 1.
				if (m_bMultiSelect)
				{
					// this is called very often during playback. Use a faster implementation
					foreach (ListViewItem item in listView1.Items)
						if (item.Checked)
							indices.Add((int)item.Tag);
					indices.Sort();
					return indices;
				}
				else
				{
					// Single-select mode yields either no index or exactly one.
					int i = selectedIndex;
					if (i >= 0)
						indices.Add(i);
					return indices;
				}
			}
		}

		[Category("_ALVETRO")]
		public int selectedIndex
		{
			get
			{
				if (m_bMultiSelect)
					return -1;

				if (listView1.SelectedItems.Count != 1)
					return -1;
				return (int)listView1.SelectedItems[0].Tag;
			}
		}
		/// <summary>
		/// Compares two rows by one column using EUtil.ListViewItemSorter.sortTokens. A negative
		/// index or a row too short for it compares as an empty string.
		/// </summary>
		public class sorter : IComparer<List<string>>
        {
            private int index;
            public sorter(int index)
			{
                this.index = index;
            }

            public int Compare(List<string> a, List<string> b)
            {
                string s1 = (0 <= index && index < a.Count) ? a[index] : "";
                string s2 = (0 <= index && index < b.Count) ? b[index] : "";
                var c = EUtil.ListViewItemSorter.sortTokens(s1, s2, 1);
                return c;
            }
        }

        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            EUtil.sortListView(listView1, e, false);
        }

        /// <summary>
        /// Reports the row index of the double-clicked item only when exactly one item is selected.
        /// </summary>
        private void listView1_DoubleClick(object sender, EventArgs e)
		{
			if (onDoubleClick == null)
				return;
			if (listView1.SelectedItems.Count != 1)
				return;
			onDoubleClick((int)listView1.SelectedItems[0].Tag);
		}
		/// <summary>
		/// Reports only the first selected item. Nothing is raised when the selection becomes
		/// empty.
		/// </summary>
		private void listView1_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (onItemSelectionChanged == null)
				return;
			var lv = (sender as ListView);
			if (lv.SelectedItems.Count > 0)
				onItemSelectionChanged(lv.SelectedItems[0]);
		}

		public static List<string> createTestColumns(int numColumns)
		{
			List<string> columnNames = new List<string>();
			for (int i = 0; i < numColumns; i++)
				columnNames.Add("Column " + i.ToString());
			return columnNames;
		}
		/// <summary>
		/// Column 0 holds the row number. Each other cell has 1 to 20 letters, since Next(1, 21)
		/// yields 1..20. Next(0, 25) yields 0..24, which gives 'a' through 'y'.
		/// </summary>
		public static List<List<string>> createTestRows(int numColumns, int numRows)
		{
			List<List<string>> rows = new List<List<string>>();
			Random r = new Random();

			StringBuilder sb = new StringBuilder();
			List<string> columnNames = new List<string>();
			for (int i = 0; i < numColumns; i++)
				columnNames.Add("Column " + i.ToString());
			for (int i = 0; i < numRows; i++)
			{
				List<string> newRow = new List<string>();
				for (int column = 0; column < columnNames.Count; column++)
				{
					if (column == 0)
						sb.Append(i.ToString());
					else
					{
						int n = (int)(r.Next(1, 21));
						for (int j = 0; j < n; j++)
						{
							int k = r.Next(0, 25);
							char rc = (char)('a' + k);
							sb.Append(rc);
						}
					}
					// One StringBuilder is reused, so it is cleared after every cell.
					newRow.Add(sb.ToString());
					sb.Clear();
				}
				rows.Add(newRow);
			}

			return rows;
		}

		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (onSelectionChanged == null)
				return;
			onSelectionChanged();
		}

		/// <summary>
		/// Each change goes through listView1_ItemChecked, so m_vCheckedItems and onItemChecked
		/// follow.
		/// </summary>
		public void SelectAll()
		{
			foreach (ListViewItem item in listView1.Items)
				item.Checked = true;
		}

		/// <summary>
		/// Uses the position in the list, not the Tag, so after filtering or sorting it may hit a
		/// different row.
		/// </summary>
		public void SelectItemPictureDrape(int t2)
		{
			listView1.Items[t2].Checked = true;
		}
		public void DeselectItemPictureDrape(int t1)
		{
			listView1.Items[t1].Checked = false;
		}

		public void DeselectAll()
		{
			foreach (ListViewItem item in listView1.Items)
				item.Checked = false;
		}

		/// <summary>
		/// The menu opens at the cursor on a right click anywhere in the list.
		/// </summary>
		private void listView1_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// Show the context menu.
				contextMenuStrip1.Show(Cursor.Position);
			}
		}

		private void toolStripMenuItemSelectAll_Click(object sender, EventArgs e)
		{
			SelectAll();
		}

		private void toolStripMenuItemDeselectAll_Click(object sender, EventArgs e)
		{
			DeselectAll();
		}

		private void toolStripMenuItemSaveAsCsv_Click(object sender, EventArgs e)
		{
			onSaveAsCsv();
		}

		/// <summary>
		/// Selects every item whose Tag equals tag, deselects all others, and scrolls the match
		/// into view.
		/// </summary>
		public void gotoTag(int tag)
		{
			try {
				foreach (var a in this.listView1.Items)
				{
					var item = a as ListViewItem;
					if (item != null)
					{
						if ((int)item.Tag == tag)
						{
							item.Selected = true;
							int index = listView1.Items.IndexOf(item);
							this.listView1.EnsureVisible(index);
						}
						else
                        {
							item.Selected = false;
                        }
					}
				}
			}
			catch (Exception)
			{

			}
		}
        /// <summary>
        /// Sets Checked to select for every item whose Tag is listed, so passing true checks those
        /// rows instead.
        /// </summary>
        public void deselectByTag(List<int> ListOfTags, bool select = false)
        {
            for (int i =0; i< this.listView1.Items.Count; i++)
            {
                if (ListOfTags.Contains((int)this.listView1.Items[i].Tag))
                {
                    this.listView1.Items[i].Checked = select;
                }
            }
        }
        /// <summary>
        /// Writes a header line of test column names and then the test rows, with cells joined by
        /// ';' and one line per row.
        /// </summary>
        public static void createRandomInputFile(string fn, int numCols, int numRows)
        {
            List<List<string>> rows = new List<List<string>>();
            rows.Add(createTestColumns(numCols));
            rows.AddRange(createTestRows(numCols, numRows));
            StreamWriter sw = new StreamWriter(fn);
            StringBuilder sb = new StringBuilder(1000);
            foreach (List<string> row in rows)
            {
                sb.Clear();
                for (int i = 0; i < row.Count; i++)
                {
                    if (i > 0)
                        sb.Append(';');
                    sb.Append(row[i]);
                }
                sw.WriteLine(sb.ToString());
            }
            sw.Close();
        }

		/// <summary>
		/// A null path from the dialog means it was cancelled. Only the items currently in the list
		/// are exported, in their displayed order, and a failure is shown in a message box.
		/// </summary>
		public void onSaveAsCsv()
		{
			var ok = EFile.saveFileDialog("CSV Files (*.csv)|*.csv|All Files|*.*");
			if (ok == null)
				return;

			try
			{
				List<string> lines = EUtil.formatTable<List<string>>(getTable(), null, ";");

				File.WriteAllLines(ok, lines);

				EUtil.showFileReadyMessage(ok, "Save as CSV", true, true);
			}
			catch (Exception ex)
			{
				EMessageBox.ShowError("QTGEK: " + ex.Message, "Save as CSV");
			}
		}

		/// <summary>
		/// The first row holds the column headers, followed by one row per displayed item.
		/// Semicolons in cell text become commas so they cannot split a cell in the ';'-separated
		/// output.
		/// </summary>
		private List<List<string>> getTable()
		{
			var table = new List<List<string>>();
			var cols = new List<string>();
			foreach (var c in this.listView1.Columns)
			{
				ColumnHeader ch = c as ColumnHeader;
				if (ch != null)
					cols.Add(ch.Text);
			}
			table.Add(cols);

			foreach (var i in this.listView1.Items)
			{
				var row = new List<string>();
				foreach (var subI in (i as ListViewItem).SubItems)
                {
					var val = subI as ListViewItem.ListViewSubItem;
					row.Add(val.Text.Replace(';', ','));
                }
				table.Add(row);
			}

			return table;
		}

        public ListView GetListView()
        {
			return listView1;
        }

		public SearchTextBox GetSearchTextBox()
        {
			return textBox1;
        }

		/// <summary>
		/// Disposing components also disposes the timer and the context menu created with it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Lays out the search box on top, the count label at top right and the list from y 25. It
		/// wires the list and menu handlers; the constructor adds ItemChecked and
		/// ItemSelectionChanged separately.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.listView1 = new System.Windows.Forms.ListView();
			this.itemCountLabel = new System.Windows.Forms.Label();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemSelectAll = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemDeselectAll = new System.Windows.Forms.ToolStripMenuItem();
			this.textBox1 = new SearchTextBox();
			this.toolStripMenuItemSaveAsCsv = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(0, 25);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(400, 205);
			this.listView1.TabIndex = 1;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			this.listView1.DoubleClick += new System.EventHandler(this.listView1_DoubleClick);
			this.listView1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseClick);
			// 
			// itemCountLabel
			// 
			this.itemCountLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.itemCountLabel.Location = new System.Drawing.Point(328, 0);
			this.itemCountLabel.Name = "itemCountLabel";
			this.itemCountLabel.Size = new System.Drawing.Size(72, 19);
			this.itemCountLabel.TabIndex = 3;
			this.itemCountLabel.Text = "23002/26132";
			this.itemCountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripMenuItemSelectAll,
			this.toolStripMenuItemDeselectAll,
			this.toolStripMenuItemSaveAsCsv});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(153, 92);
			// 
			// toolStripMenuItemSelectAll
			// 
			this.toolStripMenuItemSelectAll.Name = "toolStripMenuItemSelectAll";
			this.toolStripMenuItemSelectAll.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItemSelectAll.Text = "Select all";
			this.toolStripMenuItemSelectAll.Click += new System.EventHandler(this.toolStripMenuItemSelectAll_Click);
			// 
			// toolStripMenuItemDeselectAll
			// 
			this.toolStripMenuItemDeselectAll.Name = "toolStripMenuItemDeselectAll";
			this.toolStripMenuItemDeselectAll.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItemDeselectAll.Text = "Select none";
			this.toolStripMenuItemDeselectAll.Click += new System.EventHandler(this.toolStripMenuItemDeselectAll_Click);
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(322, 22);
			this.textBox1.TabIndex = 4;
			this.textBox1.onTextChanged += new SearchTextBox.onTextChanged_del(this.textBox1_onTextChanged);
			// 
			// toolStripMenuItemSaveAsCsv
			// 
			this.toolStripMenuItemSaveAsCsv.Name = "toolStripMenuItemSaveAsCsv";
			this.toolStripMenuItemSaveAsCsv.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItemSaveAsCsv.Text = "Save as CSV...";
			this.toolStripMenuItemSaveAsCsv.Click += new System.EventHandler(this.toolStripMenuItemSaveAsCsv_Click);
			// 
			// ListSelectControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.itemCountLabel);
			this.Controls.Add(this.listView1);
			this.Name = "ListSelectControl";
			this.Size = new System.Drawing.Size(400, 230);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
    }
}
