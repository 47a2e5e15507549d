/*
 * Shows the events of the active event collection that pass a caller-supplied predicate in a data
 * grid, and turns grid input into edits, deletions, clipboard transfers, relocations and camera or
 * video moves on those events. Reset filters the events and Init rebuilds the columns and the
 * bound list through GetEventItems, which also records the geometry types and property keys
 * present; OnNewEvent checks later events against those records and calls Reset when columns are
 * missing. ColorRow gives base row colors and ApplyRowStyle adds expression highlights. Several
 * static fields are shared by every instance of the control.
 */
using SelroNor;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System;
using System.Threading;
using System.Text;
using System.ComponentModel;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Model;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using ToolStripSeparator = System.Windows.Forms.ToolStripSeparator;

namespace NaviModel.Event
{
   
    public partial class EventGridControl : UserControl
    {
        /// <summary>
        /// Set by GetEventItems from the last event list it was given; they choose the geometry
        /// columns and let OnNewEvent detect an event type that has no columns yet.
        /// </summary>
        private bool bAnyLine, bAnyCircle, bAnyRectangle, bAnyImage;
        /// <summary>
        /// Passed with each event to m_IncludeEventFunction whenever events are filtered, in Reset,
        /// OnNewEvent and the column filter.
        /// </summary>
        public string m_Expression;
        public string m_Title;
        /// <summary>
        /// Decides, for an event and m_Expression, whether the event belongs in this grid.
        /// </summary>
        public readonly Func<Event, string, bool> m_IncludeEventFunction;
        /// <summary>
        /// Distinct dynamic, static and link keys of all events in the last built table; null until
        /// GetEventItems first runs, which recalcStatic and recalcDynamic check for.
        /// </summary>
        private List<string> vDynamic, vStatic, vLink;
        /// <summary>
        /// Snapshot of the grid's sort state taken by getSortedColumn, so SetSortColumnAfterRefresh
        /// can sort again after the columns are rebuilt.
        /// </summary>
        private SortOrder oldSortedDirection;
        private DataGridViewColumn oldSortedColumn = new DataGridViewColumn();
        public Event _selected;
        /// <summary>
        /// Events whose rows were selected at the last mouse down; OnCurrentCellChanged and
        /// DataGridView1_Sorted reselect their rows, because a current-cell change or a sort can
        /// drop a multi-row selection.
        /// </summary>
        private List<Event> _selectedRows=new List<Event>(); 
        /// <summary>
        /// Event chosen through the grid; setSelectedEvent writes it, and DataGridView1_Sorted
        /// moves the current cell back to its row after a sort.
        /// </summary>
        public Event selected
        {
            set
            {
                _selected = value;
                
            }
            get
            {
                
                  return  _selected;
                  
            }
        }
        /// <summary>
        /// Static, so the row index recorded by one grid is seen by every EventGridControl; set on
        /// item changes and edit ends, and read by SelectionChanged and DataBindingComplete.
        /// </summary>
        public static int _currentvItemsIndex=0;
        /// <summary>
        /// Column last edited or right-clicked; also static, and used as the target column for
        /// find, paste and column commands.
        /// </summary>
        public static int _currentColumn = 0;
        /// <summary>
        /// Set when an item changes or an edit ends; the next SelectionChanged consumes it once to
        /// restore a current cell.
        /// </summary>
        private bool _resetRow = false;
        private Event selectedEventPriorToReinitialization = null;
        /// <summary>
        /// With newEvent, carries the index of an added item from the list's ItemAdded notification
        /// to the next current-cell change, which then moves the current cell to that row.
        /// </summary>
        public static int curRow;
        public static bool newEvent = false;
        public static int totalRows;
        /// <summary>
        /// Last event that SetSelected found in the grid; a repeated call with the same event
        /// returns at once, and Init clears it so selection is applied again after a rebuild.
        /// </summary>
        private Event lastSelected = null;
        private ContextMenuStrip contextMenuStrip1;
        public Func<Event, string, bool> IncludeEventFunction
        {
            get { return m_IncludeEventFunction; }
        }
        /// <summary>
        /// New for each instance, so two grids with the same title still differ.
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// Column order and setup passed to EventItem when columns and items are built; replaced by
        /// NewTableSetup, by column reordering and by Clear.
        /// </summary>
        public TableSetup m_TabelSetup = new TableSetup();

        /// <summary>
        /// Bound to the grid through a BindingSource; Init and SetFilter replace it with a new
        /// list, so a reference taken earlier through GetItems no longer matches the grid.
        /// </summary>
        private SortableBindingList<EventItem> m_vItems = new SortableBindingList<EventItem>(ListSortDirection.Ascending,null);
        /// <summary>
        /// Pairs of highlight expression and row color; ApplyRowStyle goes through them in order,
        /// so when a row matches several, the color of the last one wins.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, Color>> _qcExpressions = new ObservableCollection<KeyValuePair<string, Color>>();

        /// <summary>
        /// Sets the filter inputs before InitializeComponent and Reset, because Reset already
        /// filters with m_IncludeEventFunction and m_Expression to fill the grid.
        /// </summary>
        public EventGridControl(string Title,Func<Event,string,bool> includeEventFunction, string expression)
        {
            ID = Guid.NewGuid();
            m_Title = Title;
            m_IncludeEventFunction = includeEventFunction;
            m_Expression = expression;
            InitializeComponent();
                // Fills the grid at once when an event collection is active; with none, the grid
                // stays empty until a later Reset.
                Reset();
            // Cells enter edit mode only through BeginEdit calls in this class, so clicks and key
            // presses go through EditEventProperties first.
            dataGridView1.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridView1.Sorted += DataGridView1_Sorted;
            dataGridView1.SelectionChanged += DataGridView1_SelectionChanged;
            dataGridView1.CellEndEdit+= DataGridView1OnCellEndEdit;
            dataGridView1.CellClick += DataGridView1_CellClick;
            dataGridView1.CellDoubleClick += DataGridView1OnCellDoubleClick;

            dataGridView1.DataBindingComplete += dataGridView1_DataBindingComplete;
            m_vItems.ListChanged += MVItemsOnListChanged;
            dataGridView1.RowHeaderMouseClick += DataGridView1OnRowHeaderMouseClick;
            dataGridView1.ColumnHeaderMouseClick += DataGridView1OnColumnHeaderMouseClick;
            dataGridView1.KeyDown += DataGridView1_KeyDown;
            dataGridView1.CellValueChanged += OnCellValueChanged;
            dataGridView1.CellContextMenuStripNeeded += DataGridView1OnCellContextMenuStripNeeded; //only this one adds the context menu 
            dataGridView1.EditingControlShowing += DataGridView1OnEditingControlShowing;
            // Cells of a link column hold a path; clicking one opens it in the system's default
            // editor, and header clicks and empty cells are ignored.
            dataGridView1.CellContentClick += (sender, args) =>
            {
                var view = sender as DataGridView;

                if (view !=null && view.Columns[args.ColumnIndex] is DataGridViewLinkColumn)
                {
                    if (args.RowIndex < 0){ return;}
                    if (args.ColumnIndex < 0) { return; }

                    var value = view.Rows[args.RowIndex].Cells[args.ColumnIndex].Value;
                    if (value != null)
                    {
                        EUtil.OpenFileInDefaultEditor(value.ToString());
                    }
                }
        };
             dataGridView1.CurrentCellChanged += OnCurrentCellChanged;
            // Records the starting sort state so a first SetSortColumnAfterRefresh has something
            // to compare against.
            getSortedColumn();
        }

        private void DataGridView1OnColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }

        private void DataGridView1OnRowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }

        /// <summary>
        /// The grid reuses its editing control between edits, so the handler is removed before it
        /// is added, keeping one F2 handler per control instead of one more per edit.
        /// </summary>
        private void DataGridView1OnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            DataGridViewTextBoxEditingControl box = (DataGridViewTextBoxEditingControl)e.Control;
            // detach an existing key down event handler
            box.PreviewKeyDown -= TextboxOnPreviewKeyDown;
            // attach the key down event handler
            box.PreviewKeyDown += TextboxOnPreviewKeyDown;
        }

        /// <summary>
        /// F2 while a cell is being typed in opens the same extended edit as F2 on a selected cell.
        /// </summary>
        private void TextboxOnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.F2)
            {
                var cell = dataGridView1.CurrentCell;
                EditEventPropertiesExtra(cell.OwningColumn.DataPropertyName,cell.ColumnIndex, cell.RowIndex);
            }
        }

        /// <summary>
        /// After a cell value is stored, a data property name that, with "Static" removed, matches
        /// an information-library static name adds a comment for that name on the event; for
        /// example "StaticDepth" matches a library name "depth" case-insensitively. The row style
        /// is then reapplied, since the change may alter which highlight expressions match.
        /// </summary>
        private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            string field = dataGridView1.Columns[e.ColumnIndex].DataPropertyName;
            // While Shift or Control alone is held, value changes neither add comments nor restyle
            // the row.
            if (ModifierKeys == Keys.Shift || ModifierKeys == Keys.Control)
            {
                return;
            }
            if (e.ColumnIndex <0 || e.RowIndex < 0)
            {
                return;
            }

            // The event comes from the changed row, e.RowIndex.
            EventItem item = (dataGridView1.Rows[e.RowIndex].DataBoundItem as EventItem);

            if (item !=null)
                {
                    Event ev = item.m_Ev;
                    List<string> _InformationLibrariesStaticNames = ev.getParent<EventCollection>()?.InformationLibrary
                        ?._InformationLibrariesStaticNames;
                    string _static = field.Replace("Static", "");

                    if (_InformationLibrariesStaticNames != null &&
                        _InformationLibrariesStaticNames.ConvertAll(o => o.ToLower()).Contains(_static.ToLower()))
                    {
                        ev.AddComment(_static);
                    }
                }

            ApplyRowStyle(e.RowIndex);
            dataGridView1.InvalidateRow(e.RowIndex);
        }

        /// <summary>
        /// Runs its work on the main form's thread and only once the control has a window handle.
        /// It moves to a newly added row once, flies the camera to the current event when the
        /// eventing settings ask for it, and optionally moves and pauses the video at that event's
        /// time.
        /// </summary>
        void OnCurrentCellChanged(object sender, EventArgs e)
        {
                               
            if (this.IsHandleCreated)
            {
                GlobalSingleton.MF.Invoke(new System.Action(() =>
              {
                  try
                  {
                        if (dataGridView1.CurrentRow == null)
                        { return; }

                      

                        if (m_vItems != null)
                    totalRows = m_vItems.Count;
                    // newEvent and curRow are set when an item is added to the bound list; the
                    // flag is cleared after one use so later cell changes are left alone.
                    if (EventGridControl.newEvent == true)
                    {
                        if (dataGridView1.RowCount > curRow)
                        {
                            dataGridView1.CurrentCell = dataGridView1[0, curRow];
                        }
                        EventGridControl.newEvent = false;
                    }


                    EventItem dItem =
                        dataGridView1.CurrentRow.DataBoundItem as EventItem;

                    if (dItem != null && dataGridView1.CurrentRow.Index != -1)
                    {
                        var gen = GlobalSingleton.NaviModelOptions.GetGeneralSettings();
                        // The video jump sits inside this check, so the video only follows the
                        // selection when the camera move is enabled as well.
                        if (GlobalSingleton.NaviModelOptions.GetEventingSettings()
                            .m_bMoveToSelectedEventEditorEvent == true)
                        {
                            // The event location is scaled by 100 before it is passed with 50 to
                            // FlyTo.
                            GlobalSingleton.glp?.Camera.FlyTo(
                                dItem.m_Ev.Location_m * 100,
                                50);

                            if (gen.m_bMoveVideo == true)
                            {
                                var time = GlobalSingleton.DataModel.getTimeForPosition(((dataGridView1.CurrentRow.DataBoundItem as EventItem).m_Ev));
                                VideoWindow.Instance.JumpToTimePosition(time);
                                VideoWindow.Instance.Pause();
                            }
                        }
                    }
            
                    var rowIndex = dataGridView1.CurrentRow.Index;
                    ApplyRowStyle(rowIndex);
                    dataGridView1.InvalidateRow(rowIndex);
                    // Moving the current cell can drop the other selected rows; rows captured at
                    // the last mouse down are marked selected again here.
                    if (dItem != null && _selectedRows.Contains(dItem.m_Ev))
                    {
                            dataGridView1.CurrentRow.Selected = true;
                    }
                      
                  }
                  catch (Exception ex)
                  {

                  }

                  }));
          
            }
        }
        /// <summary>
        /// Reacts to changes in the bound list. A changed item records its index for
        /// SelectionChanged and DataBindingComplete and restyles the current row, even when
        /// event-window updates are off. An added item rebinds the grid and arms newEvent so the
        /// next current-cell change moves to the new row.
        /// </summary>
        private void MVItemsOnListChanged(object sender, ListChangedEventArgs listChangedEventArgs)
        {
            if (listChangedEventArgs.ListChangedType == ListChangedType.ItemChanged)
            {
                _resetRow = true;
                _currentvItemsIndex = listChangedEventArgs.NewIndex;

                if (dataGridView1.CurrentRow != null)
                {
                    var rowIndex = dataGridView1.CurrentRow.Index;
                    ApplyRowStyle(rowIndex);
                    dataGridView1.InvalidateRow(rowIndex);
                }
            }
            if (NaviModel.ProjectTree.EventManager.UpdateEventWindow == false) return;

            if (listChangedEventArgs.ListChangedType == ListChangedType.ItemAdded)
                {
               GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                {
                    // A new BindingSource over the same list makes the grid pick up the added item
                    // and rebuild its rows.
                    var bs = new BindingSource(m_vItems, null);
                    dataGridView1.DataSource = bs;
                   
                }));
                curRow = listChangedEventArgs.NewIndex;
                newEvent = true;
            }
        }
        /// <summary>
        /// After a binding pass caused by a changed item, restyles the first selected row, but only
        /// when the item at the recorded list index is the event the data model reports as
        /// selected; every other case returns without change.
        /// </summary>
        private void dataGridView1_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            try
            {

                if (e.ListChangedType != ListChangedType.ItemChanged)
                {
                    return;
                }

                var dgv = sender as DataGridView;
                if (dgv == null)
                {
                    return;
                }
                if (dgv.SelectedRows?.Count == 0)
                {
                    return;
                }
                int rowIndex = dgv.SelectedRows[0].Index;
                if (rowIndex >= dataGridView1.RowCount)
                {
                    return;
                }
                if (_currentvItemsIndex >= m_vItems.Count)
                {
                    return;
                }
                EventItem item = m_vItems[_currentvItemsIndex];
                if (item == null)
                {
                    return;
                }
                Event selectedEvent = GlobalSingleton.DataModel.GetSelectedItem() as Event;
                if (selectedEvent == null)
                {
                    return;
                }
                if (item.m_Ev != selectedEvent)
                {
                    return;
                }


                ApplyRowStyle(rowIndex, dgv);
                dgv.InvalidateRow(rowIndex);
            }

            catch (Exception err)
            {
                ECrashLog.writeLogLine(err.ToString());
            }
        }
        /// <summary>
        /// Records the edited row and column, then puts the current cell back on the edited column
        /// of the current row so the caret stays in that column.
        /// </summary>
        private void DataGridView1OnCellEndEdit(object sender1, DataGridViewCellEventArgs e)
        {
            _resetRow = true;
            _currentvItemsIndex = e.RowIndex;
            _currentColumn = e.ColumnIndex;
            if (dataGridView1.CurrentRow!=null)
            dataGridView1.CurrentCell = dataGridView1.Rows[dataGridView1.CurrentRow.Index].Cells[_currentColumn];
        }
        /// <summary>
        /// Runs its work only once after an item change or edit end. When the grid then has no
        /// current cell and the recorded row exists, the first cell of that row becomes current.
        /// </summary>
        private void DataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            if (_resetRow)
            {
                _resetRow = false;
                if (_currentvItemsIndex >= 0 &&
                    _currentvItemsIndex < dataGridView1.Rows.Count && dataGridView1.Rows.Count > 0)
                {
                    var cells = dataGridView1.Rows[_currentvItemsIndex]?.Cells;
                    if (cells != null && dataGridView1.CurrentCell == null)
                    {
                        dataGridView1.CurrentCell = cells[0];
                    }
                }
            }
        }
        /// <summary>
        /// Reapplies the highlight expressions to every row and repaints, as needed after the
        /// expressions or the table setup change.
        /// </summary>
        public void ApplyRowStyleToAllRows()
        {
            for (int i = 0; i < dataGridView1.RowCount; i++)
            {
                ApplyRowStyle(i);
            }
            this.Refresh();
        }
        
        /// <summary>
        /// For each highlight expression the row's base colors are recomputed with ColorRow and the
        /// expression is evaluated for the row's item. A match sets the expression color. A
        /// non-match resets the row to its base color when the row shows this expression's color or
        /// no expression color at all, and otherwise keeps another expression's color. With red
        /// then blue expressions: a row matching both ends blue, a row matching only red stays red
        /// through the blue pass, and a red row matching neither returns to base. With no
        /// expressions nothing changes. The computed fore color is not applied here.
        /// </summary>
        public void ApplyRowStyle(int RowIndex, DataGridView dataGridView = null)
        {
                try
                {
                    DataGridView dgv = dataGridView ?? this.dataGridView1;
                    int rowIndex = RowIndex;
                    List<Color> backcolors = _qcExpressions.Select(v => v.Value).ToList();

                    foreach (KeyValuePair<string, Color> expressionEntry in _qcExpressions)
                    {
                        // A row index of -1, as reported when no row is current, leaves every
                        // color as it is.
                        if (rowIndex == -1)
                        {
                            continue;
                        }

                        EventItem item = dgv.Rows[rowIndex].DataBoundItem as EventItem;

                        if (item == null)
                        {
                            continue;
                        }

                        EventCollection vEC = item.m_Ev.getParent<EventCollection>();

                        Color backColor =
                            (dgv.Rows[rowIndex] as DataGridViewRow).DefaultCellStyle.BackColor;
                        Color foreColor =
                            (dgv.Rows[rowIndex] as DataGridViewRow).DefaultCellStyle.ForeColor;

                        ColorRow(item, vEC != null && vEC.bColorByName, ref backColor, ref foreColor);

                        bool found = EventTableFormularWindow.Evaluate(expressionEntry.Key, item);

                        (dgv.Rows[rowIndex] as DataGridViewRow).DefaultCellStyle.BackColor =
                            found
                                ? expressionEntry.Value
                                : (dgv.Rows[rowIndex] as DataGridViewRow).DefaultCellStyle.BackColor == expressionEntry.Value || !backcolors.Contains((dgv.Rows[rowIndex] as DataGridViewRow).DefaultCellStyle.BackColor) ?
                                   backColor : (dgv.Rows[rowIndex] as DataGridViewRow).DefaultCellStyle.BackColor
                                ;


                        dgv.InvalidateRow(rowIndex);
                    }
                }
                catch (Exception e)
                {
                }
            
        }

        /// <summary>
        /// Stores the grid's present sort column and direction in fields and returns the column;
        /// DataGridView1_Sorted calls it after each sort to keep the snapshot current.
        /// </summary>
        public DataGridViewColumn getSortedColumn()
        {
            oldSortedDirection = dataGridView1.SortOrder;
            oldSortedColumn = dataGridView1.SortedColumn;
            return oldSortedColumn;
        }
        /// <summary>
        /// Sorts the rebuilt grid again by the column at the stored column's index and in the
        /// stored direction, and shows the matching glyph. It does nothing in virtual mode or when
        /// no column was sorted; failures are written to the crash log.
        /// </summary>
        public void SetSortColumnAfterRefresh()
        {
            try
            {
                if (dataGridView1.VirtualMode) { return; }
                if (oldSortedColumn == null) { return; }

                ListSortDirection direction = oldSortedDirection == SortOrder.Ascending
                    ? ListSortDirection.Ascending
                    : ListSortDirection.Descending;

                // The stored column object may belong to the columns cleared during a rebuild, so
                // the column is looked up again by index in the new column set.
                DataGridViewColumn column = dataGridView1.Columns[oldSortedColumn.Index];
                dataGridView1.Sort(column, direction);
                column.HeaderCell.SortGlyphDirection = direction == ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending;
            }
            catch (Exception e)
            {
                ECrashLog.writeLogLine(e.ToString());
            }
        }
        /// <summary>
        /// Handles keys on a cell: Ctrl+V pastes, arrows select the neighbouring row's event, F2
        /// opens the extended edit, Enter is swallowed, Delete removes the selected events, and any
        /// other key starts editing the current column. Every handled unmodified key ends with a
        /// refresh of all views.
        /// </summary>
        private void DataGridView1_KeyDown(object sender, KeyEventArgs e)
        {


            if (dataGridView1.CurrentCell == null)
            {
                return;
            }
          
            var cell = dataGridView1.CurrentCell;
            int rowindex = cell.RowIndex;

            // With Shift or Control held alone, only Ctrl+V does anything, and the views are not
            // refreshed.
            if (ModifierKeys == Keys.Shift || ModifierKeys == Keys.Control)
            {
                if(e.KeyCode ==Keys.V && e.Control == true)
                {
                    PasteClipboardValue();
                }
                return;
            }

            switch (e.KeyCode)
            {

                case Keys.Up:
                    {
                        // Up on the first row keeps the first row's event selected instead of
                        // reading row -1.
                        if ((rowindex - 1) < 0)
                        {
                            setSelectedEvent(0);
                        }
                        else
                        {
                            setSelectedEvent(rowindex - 1);
                        }
                        break;
                    }
                case Keys.Down:
                    {
                        if ((rowindex + 1) >= (dataGridView1.RowCount - 1))
                        {
                            setSelectedEvent(rowindex);
                        }
                        else
                        {
                            setSelectedEvent(rowindex + 1);
                        }
                        break;
                    }
                case Keys.F2:
                    {
                       
                       EditEventPropertiesExtra(cell.OwningColumn.DataPropertyName,cell.ColumnIndex, cell.RowIndex);
                       break;
                    }
                case Keys.Return:
                    {
                        // Suppressing the key keeps the grid from moving the current cell down a
                        // row on Enter.
                        e.SuppressKeyPress = true;
                        break;
                    }
                case Keys.Delete:
                    {
                        DeleteEvents();
                        break;
                    }
                default:
                    {
                        // Any other key, such as a letter, starts typing into the cell or, for a
                        // bracketed static column, opens the static list.
                        EditEventProperties(cell.OwningColumn.DataPropertyName);
                        break;
                    }
            }
            GlobalSingleton.updateAllViews();
        }
        /// <summary>
        /// Collects the events of all selected rows before removing any, because each removal can
        /// change the grid's rows and selection. Sorting of events is turned off while they are
        /// removed from their parents, then the active collection refreshes its events.
        /// </summary>
        private void DeleteEvents()
        {
            

            if (dataGridView1 != null)
            {
                var vSelectedRows = dataGridView1.SelectedRows;

                var eventsToDelete = new List<Event>();

                foreach (DataGridViewRow row in vSelectedRows.OfType<DataGridViewRow>())
                {
                    if (row.DataBoundItem is EventItem item)
                    {

                        Event ev = item.m_Ev;
                        eventsToDelete.Add(ev);
                    }
                }


                Event.AllowSorting = false;
                foreach (Event d in eventsToDelete)
                {
                    d.m_Parent?.RemoveChild(d);

                }
            }

            Event.AllowSorting = true;
            EventManager.ActiveChild?.RefreshAllEvents();
            

        }
        /// <summary>
        /// Selects the row's event first, so the properties panel follows the cell even when the
        /// rest is skipped for held modifiers or header cells. The Type column opens the event type
        /// change, and then every column goes through GetCommentFromUser, which only acts on
        /// library static names.
        /// </summary>
        private void EditEventPropertiesExtra(string columnName,int columnIndex, int rowIndex)
                               
        {
            setSelectedEvent(rowIndex);
            if (ModifierKeys == Keys.Shift || ModifierKeys == Keys.Control)
            {
                return;
            }
            if (columnIndex < 0 || rowIndex < 0)
            {
                return;
            }
            if (columnName == "Type")
            {
                EventItem item = (dataGridView1.CurrentRow?.DataBoundItem as EventItem);
                if (item != null)
                {
                    item.m_Ev?.EventTypeChange();
                }
            }
            GetCommentFromUser(columnIndex, rowIndex, columnName);
        }
        /// <summary>
        /// Starts editing the current cell with its text selected. Type cells are left alone, and a
        /// name with both "[" and "]" opens the event's static list instead: "Static" is removed,
        /// the text before "[" is the key prefix, and the first static key starting with it is
        /// passed with its value to OnStaticListClicked. For "StaticAbc[x]" the prefix is "Abc".
        /// </summary>
        private void EditEventProperties(string columnName)
        {
            if (columnName == "Type")
            {
                return;
            }
            if (columnName.Contains("[")&& columnName.Contains("]"))
            {
                EventItem item = (dataGridView1.CurrentRow.DataBoundItem as EventItem);

                if (item != null)
                {
                    string s = columnName.Replace("Static", "");
                    string keyWithoutList = s.Substring(0, s.IndexOf("[", StringComparison.Ordinal));
                    
                    s = item.m_Ev.GetStaticKeys().FirstOrDefault(o => o.StartsWith(keyWithoutList));
                    item.m_Ev.OnStaticListClicked(null, s, item.m_Ev.GetStaticValue(s));
                }
            }
            else
            { 
                dataGridView1.BeginEdit(true);
            }
        }

        /// <summary>
        /// Makes the event in the given row the control's selected event and shows it in the main
        /// form's event properties panel; -1 and rows without an EventItem are ignored.
        /// </summary>
        private void setSelectedEvent(int rowindex)
        {
            if (rowindex != -1)
            {
                EventItem item = dataGridView1.Rows[rowindex].DataBoundItem as EventItem;


                if (item != null)
                {
                    Event ev = item.m_Ev;
                    selected = ev;
                    GlobalSingleton.MF._EventProperties.Ev = ev;

                }
            }
        }

  

        /// <summary>
        /// A click always updates the selected event; editing starts only without Shift or Control,
        /// so multi-selection clicks do not open an editor, and only on a data cell, not a header.
        /// </summary>
        private void DataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
        

            int rowIndex = e.RowIndex;
            setSelectedEvent(rowIndex);
            if (ModifierKeys != Keys.Shift && ModifierKeys != Keys.Control)
            {
                if (e.ColumnIndex >= 0 && rowIndex >= 0)
                {
                    EditEventProperties(dataGridView1.Columns[e.ColumnIndex].DataPropertyName);
                }

            }


        }

        /// <summary>
        /// Double-clicking a cell opens the extended edit for its column; clicks on row headers or
        /// outside the columns are ignored here.
        /// </summary>
        private void DataGridView1OnCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            
            if(e.ColumnIndex <0 )
                return;
            if (e.ColumnIndex >= dataGridView1.ColumnCount)
                return;

            string columnName = dataGridView1.Columns[e.ColumnIndex].DataPropertyName;
            EditEventPropertiesExtra(columnName, e.ColumnIndex, e.RowIndex);
        }

        /// <summary>
        /// Turns a column's data property name into an information-library static name by removing
        /// "Static" and replacing underscores with spaces, so "StaticWater_Depth" becomes "Water
        /// Depth". When the event's library lists that name, case-insensitively, the event asks the
        /// user for the value, the answer is written back into the cell and an edit starts without
        /// selecting the text.
        /// </summary>
        private void GetCommentFromUser(int column, int row, string columnName)
        {
            string checkStaticName = columnName.Replace("Static", "");
            checkStaticName = checkStaticName.Replace("_", " ");
            EventItem item = dataGridView1.CurrentRow?.DataBoundItem as EventItem;
            if (item != null)
            {
                Event ev = item.m_Ev;
                List<string> _InformationLibrariesStaticNames = ev.getParent<EventCollection>().InformationLibrary
                    ._InformationLibrariesStaticNames;
                if (_InformationLibrariesStaticNames.ConvertAll(o => o.ToLower()).Contains(checkStaticName.ToLower()))
                {
                    ev.GetCommentFromUser(checkStaticName);

                    dataGridView1[column, row].Value = ev.GetStaticValue(checkStaticName);
                    dataGridView1.BeginEdit(false);
                }
            }
        }
        /// <summary>
        /// Opens the find-and-replace form on the column recorded last, by a right-click, edit or
        /// context-menu request.
        /// </summary>
        private void OnClickFindAndReplace(object sender, EventArgs eventArgs)
        {
            FindAndReplaceForm.Show(dataGridView1,_currentColumn);
        }
        /// <summary>
        /// Builds a new context menu for each request. Rows and columns decide which commands
        /// appear: Edit for one selected row, copy, paste and set-value commands for a data column,
        /// Delete for several rows, the event's own commands for one row, and relocation, Reject
        /// and Accept for several rows.
        /// </summary>
        private void DataGridView1OnCellContextMenuStripNeeded(object sender,
DataGridViewCellContextMenuStripNeededEventArgs dataGridViewCellContextMenuStripNeededEventArgs)
        {

            if (dataGridViewCellContextMenuStripNeededEventArgs == null)
                return;
            _currentColumn = dataGridViewCellContextMenuStripNeededEventArgs.ColumnIndex;

            contextMenuStrip1 = new ContextMenuStrip();
            // Counts, as a negative number, the menu items added ahead of the event's own
            // commands, so a click can be turned into the event's command number.
            int index = 0;
            if (dataGridView1.SelectedRows.Count == 1)
            {
                contextMenuStrip1.Items.Add(new ToolStripMenuItem("Edit...(F2)", null, OnClickEdit));
                index--;
            }
            var vRows = dataGridView1.SelectedRows;

            if (_currentColumn >= 0)
            {
                contextMenuStrip1.Items.Add(new ToolStripMenuItem("Find...", null, OnClickFindAndReplace));
                index--;
                contextMenuStrip1.Items.Add(new ToolStripMenuItem("Copy", null, (o, args) => { OnClickCopy(); }));
                index--;
                if (dataGridView1?.CurrentCell?.OwningColumn != null)
                {
                    contextMenuStrip1.Items.Add(new ToolStripMenuItem(
                        "Copy Column : (" + dataGridView1.CurrentCell.OwningColumn.DataPropertyName + ")", null,
                        (o, args) => { OnClickCopyColumn(_currentColumn); }));
                    index--;
                }
                if(dataGridViewCellContextMenuStripNeededEventArgs.RowIndex>=0) {
                    contextMenuStrip1.Items.Add(new ToolStripMenuItem("Paste...", null, pasteToolStripMenuItem_Click));
                    index--;
                }
                if (vRows.Count > 0 && _currentColumn >= 0)
                {
                    var owningColumn = dataGridView1.Columns.OfType<DataGridViewColumn>()
                        .FirstOrDefault(x => x.Index == _currentColumn);


                    if (owningColumn != null)
                    {
                        if(dataGridView1?.CurrentCell?.OwningColumn != null) { 
                        contextMenuStrip1.Items.Add(new ToolStripMenuItem(
                            "Set Value to Column : (" + dataGridView1.CurrentCell.OwningColumn.DataPropertyName + ")",
                            null,
                            (o, args) => { OnSetValueToColumn(_currentColumn); }));
                        index--;
                        }
                    }
                }

                contextMenuStrip1.Items.Add(new ToolStripSeparator());
            }
            
            if (dataGridView1.SelectedRows.Count > 1)
            {

                contextMenuStrip1.Items.Add(new ToolStripMenuItem("Delete...(Del)", null, OnClickDelete));
                index--;
            }

            // With no selected cells there is no start cell, and the method returns without
            // assigning a menu.
            if (GetStartCell(dataGridView1) == null)
                return;

            if (dataGridView1.SelectedCells.Count > 0)
            {
                dataGridView1.ContextMenuStrip = contextMenuStrip1;
            }


            // For a single selected row, the event adds its own commands; they are filtered for
            // this event, separators are cleaned up, icons applied and the menu shown at the mouse
            // pointer.
            if (vRows.Count == 1)
            {
                if (vRows.OfType<DataGridViewRow>().First().DataBoundItem is EventItem firstItem)
                {
                    Event ev = firstItem.m_Ev;

                    ToolStripItemCollection _Items =
                        new ToolStripItemCollection(contextMenuStrip1, new ToolStripMenuItem[] { });
                    ev.GetContextMenuItems(_Items);

                    foreach (ToolStripItem _Item in _Items.OfType<ToolStripItem>())
                    {
                        contextMenuStrip1.Items.Add(_Item);
                    }

                    SelroNor.TreeViewStrategy.Filter(contextMenuStrip1.Items, ev);
                    SelroNor.TreeViewStrategy.cleanupToolstripSeparators(contextMenuStrip1.Items);
                    EUtil.applyIcons(contextMenuStrip1.Items);

                    foreach (var toolStripMenuItem in _Items.OfType<ToolStripItem>())
                    {
                        toolStripMenuItem.Click += (o, args) =>
                        {
                            ToolStripItem toolStripItem = o as ToolStripItem;
                            if (toolStripItem != null)
                            {
                                // The command number is index plus the non-separator items above
                                // the clicked one. With six grid items, index is -6; a separator
                                // follows them, so clicking the first event item gives -6 + 6 = 0.
                                int cmd = index;
                                for (int i = 0; i < contextMenuStrip1.Items.IndexOf(toolStripItem); i++)
                                {
                                    if (!(contextMenuStrip1.Items[i] is ToolStripSeparator))
                                    {
                                        cmd++;
                                    }
                                }
                                ev.OnContextMenuCommand(cmd);
                            }
                        };
                    }

                    contextMenuStrip1.Show(System.Windows.Forms.Cursor.Position);
                }
            }
            
            // Relocation targets appear only when their data exists: a survey for DTM, at least
            // one pipeline, a track with lines, or a KP provider for the runline. Property-based
            // relocation is always offered and uses the key lists from the last table build.
            if (vRows.Count > 1)
            {

                var title = "Relocate Events";
                contextMenuStrip1.Items.Add(title);
                contextMenuStrip1.Items.Add("-");
                if(GlobalSingleton.DataModel.GetSurvey() != null) {

                    contextMenuStrip1.Items.Add(
                        "Based on DTM", null, new EventHandler((s, a) =>
                        {
                            RecalcPosition(EventRelocation.BasedOn.DTM);
                        }));
                }
                if (GlobalSingleton.DataModel.getSelectables<EPipeLine>().Count > 0)
                {

                    contextMenuStrip1.Items.Add(
                        "Based on Pipe", null, new EventHandler((s, a) =>
                        {
                            RecalcPosition(EventRelocation.BasedOn.Pipe);
                        }));
                }
                if (GlobalSingleton.DataModel.getSelectables<ETrack>().Any(x=> x.numLines>0))
                {

                    contextMenuStrip1.Items.Add(
                        "Based on Track", null, new EventHandler((s, a) =>
                        {
                            RecalcPosition(EventRelocation.BasedOn.Track);
                        }));
                }
                if (GlobalSingleton.DataModel.GetKpProvider() != null ) {

                    contextMenuStrip1.Items.Add(
                        "Based on Runline", null, new EventHandler((s, a) =>
                        {
                            RecalcPosition(EventRelocation.BasedOn.Runline);
                        }));
                }

                contextMenuStrip1.Items.Add(
                    "Based on StaticProperty", null, new EventHandler((s, a) =>
                    {
                        var recalcForm = new RecalculateBasedOnPropertyForm(vStatic, "Static");

                        if (recalcForm.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                        {
                            RecalcPosition(EventRelocation.BasedOn.StaticProperty, recalcForm.PropertyType,
                                recalcForm.PropertyName);
                        }
                    }));

                contextMenuStrip1.Items.Add(
                    "Based on DynamicProperty", null, new EventHandler((s, a) =>
                    {
                        var recalcForm = new RecalculateBasedOnPropertyForm(vDynamic, "Dynamic");

                        if (recalcForm.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                        {
                            RecalcPosition(EventRelocation.BasedOn.Dynamicproperty, recalcForm.PropertyType,
                                recalcForm.PropertyName);
                        }
                    }));


                contextMenuStrip1.Items.Add(new ToolStripSeparator());
                // Reject and Accept set or clear the Rejected flag on every event of the rows that
                // were selected when the menu was built.
                contextMenuStrip1.Items.Add("Reject", null, (s, e) =>
                {
                    foreach (DataGridViewRow item in vRows.OfType<DataGridViewRow>())
                    {
                        var eventItem = item.DataBoundItem as EventItem;
                        if (eventItem != null)
                        {
                            eventItem.m_Ev.Rejected = true;
                        }
                    }
                });

                contextMenuStrip1.Items.Add("Accept", null, (s, e) =>
                {
                    foreach (DataGridViewRow item in vRows.OfType<DataGridViewRow>())
                    {
                        var eventItem = item.DataBoundItem as EventItem;
                        if (eventItem != null)
                        {
                            eventItem.m_Ev.Rejected = false;
                        }
                    }
                });
            }

            dataGridViewCellContextMenuStripNeededEventArgs.ContextMenuStrip = contextMenuStrip1;
         

        }

        /// <summary>
        /// Asks for a value and writes it into the given column. With exactly one row selected,
        /// every row of the grid receives the value; otherwise only the selected rows do, and with
        /// none selected nothing is written.
        /// </summary>
        private void OnSetValueToColumn(int currentColumn)
        {
            string answer = EUtil.GetUserString("Value", "Set Value", "",null);
                var rows = GetSelectedRows(dataGridView1).ToList();
            if (rows.Count == 1)
            {
                rows = dataGridView1.Rows.OfType<DataGridViewRow>().ToList();
            }

                if (currentColumn >= 0)
                {
                    foreach (var row in rows)
                    {
                        row.Cells[currentColumn].Value = answer;
                    }
                }
        }

        /// <summary>
        /// Removes each selected row from the grid and then removes its event from its parent,
        /// refreshing that parent after each removal. The rows are listed into a new list first,
        /// since removing rows changes SelectedRows while it is being read.
        /// </summary>
        private void OnClickDelete(object sender, EventArgs e)
        {

            var thingsToDelete = new List<Event>();

            var selectedRows = GetSelectedRows(dataGridView1).ToList();

            foreach (var row in selectedRows)
            {
                var eventItem = row.DataBoundItem as EventItem;
                if (eventItem != null)
                {
                    thingsToDelete.Add(eventItem.m_Ev);
                    // Each selected row is removed by reference, so the rows moving up after a
                    // removal do not change which rows are removed.
                    dataGridView1.Rows.Remove(row);
                }
            }
            foreach (var thingToDelete in thingsToDelete)
            {
                var hasChildren = thingToDelete.m_Parent;
                hasChildren.RemoveChild(thingToDelete);
                hasChildren.Refresh();
            }
          
        }

        /// <summary>
        /// Yields the selected rows from the last index of SelectedRows down to the first. The
        /// sequence is lazy and reads the live selection as it goes, so callers that change rows
        /// turn it into a list first.
        /// </summary>
        public static IEnumerable<DataGridViewRow> GetSelectedRows(DataGridView source)
        {
            for (int i = source.SelectedRows.Count - 1; i >= 0; i--)
                yield return source.SelectedRows[i];
        }
        /// <summary>
        /// Copies the given column of the selected rows, one line per row; an empty cell gives an
        /// empty line.
        /// </summary>
        private void OnClickCopyColumn(int currentColumn)
        {
            string newLine = Environment.NewLine;
            var sb = new StringBuilder();

            IEnumerable<DataGridViewRow> vRows = GetSelectedRows(dataGridView1);
            if (currentColumn >= 0)
            {
                foreach (var row in vRows)
                {
                    sb.Append((row.Cells[currentColumn].Value?.ToString()) + newLine);
                }
            }

            Clipboard.SetText(sb.ToString());
        }
        /// <summary>
        /// Copies every cell of each selected row, with tabs between cells and a newline after the
        /// last cell of a row, the same layout ClipBoardValues reads back. A row holding "a" and
        /// "b" gives "a\tb" followed by a newline.
        /// </summary>
        private void OnClickCopy()
        {
            string newLine = Environment.NewLine;
            string delimiter = "\t";
            var sb = new StringBuilder();

            var rows = GetSelectedRows(dataGridView1);

            foreach (var row in rows)
            {
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    if (i == row.Cells.Count - 1)
                    {
                        sb.Append((row.Cells[i].Value?.ToString()) + newLine);
                    }
                    else
                    {
                        sb.Append((row.Cells[i].Value?.ToString()) + delimiter);
                    }
                }
            }

            Clipboard.SetText(sb.ToString());
        }
        /// <summary>
        /// Runs the extended edit for the current cell through the control's Invoke, as F2 does.
        /// </summary>
        private void OnClickEdit(object sender, EventArgs e)
        {
            Invoke(new Action(() =>
            {
                var cell = dataGridView1.CurrentCell;
                EditEventPropertiesExtra(cell.OwningColumn.DataPropertyName, cell.ColumnIndex, cell.RowIndex);
            }));
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs args)
        {
            PasteClipboardValue();
        }

        /// <summary>
        /// Pastes clipboard text as a block. Rows start at the top row of the selection and columns
        /// at _currentColumn, moving right for each tab-separated value and down for each line;
        /// values that would fall beyond the last row or column are dropped. From row 2 and column
        /// 3, "x\ty" then "z" sets [3,2] to x, [4,2] to y and [3,3] to z. The Type column refuses
        /// pasting.
        /// </summary>
        private void PasteClipboardValue()
        {
            if (dataGridView1.SelectedCells.Count == 0)
            {
                MessageBox.Show("Please select a cell", "Paste", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (dataGridView1.CurrentCell.OwningColumn.DataPropertyName == "Type")
            {
                return;
            }

            // The grid edits only on request, so an edit is started before values are written into
            // cells.
            dataGridView1.BeginEdit(true);

            DataGridViewCell startCell = GetStartCell(dataGridView1);
            //Get the clipboard value in a dictionary
            Dictionary<int, Dictionary<int, string>> cbValue = ClipBoardValues(Clipboard.GetText());

            int iRowIndex = startCell.RowIndex;
            //For each row of the clipboard data
            foreach (int rowKey in cbValue.Keys)
            {
                int iColIndex = _currentColumn;
                //For each column 
                foreach (int colKey in cbValue[rowKey].Keys)
                {
                    //Check if the index is within the range
                    if (iColIndex <= dataGridView1.Columns.Count - 1 && iRowIndex <= dataGridView1.Rows.Count - 1)
                    {
                        dataGridView1[iColIndex, iRowIndex].Value = cbValue[rowKey][colKey];
                    }
                    //Moving to next column
                    iColIndex = iColIndex + 1;
                }
                //Moving to next row
                iRowIndex = iRowIndex + 1;
            }
        }
        /// <summary>
        /// Returns the cell at the smallest row and the smallest column among the selected cells,
        /// taken independently, so selected cells at row 5 column 1 and row 3 column 4 give row 3
        /// column 1, which need not be selected itself; with no selection it returns null.
        /// </summary>
        private DataGridViewCell GetStartCell(DataGridView dgView)
        {
            if (dgView.SelectedCells.Count == 0) { return null; }
            int rowIndex = dgView.Rows.Count - 1;
            int colIndex = dgView.Columns.Count - 1;

            foreach (DataGridViewCell dgvCell in dgView.SelectedCells)
            {
                if (dgvCell.RowIndex < rowIndex)
                    rowIndex = dgvCell.RowIndex;
                if (dgvCell.ColumnIndex < colIndex)
                    colIndex = dgvCell.ColumnIndex;
            }
            return dgView[colIndex, rowIndex];
        }

        private Dictionary<int, Dictionary<int, string>> ClipBoardValues(string clipboardValue)
        {
            var copyValues = new Dictionary<int, Dictionary<int, string>>();
            //Split clip board values by new line character (Environment.Newline does not work here)
            //then remove ASCII 13
            String[] lines = clipboardValue.Replace("\r", "").Split('\n');

            // The empty piece after a trailing newline does not become a row, which matches the
            // text OnClickCopy writes. "a\tb\r\nc\r\n" becomes ["a\tb", "c", ""], giving rows {0: a, 1: b} and {0:
            // c}. Empty text gives no rows.
            for (int i = 0; i < lines.Length; i++)
            {
                if (i == lines.Length - 1 && lines[i].Length == 0)
                    break;
                // Each line becomes one row, keyed by its line number, with its tab-separated
                // pieces keyed by position from 0.
                copyValues[i] = new Dictionary<int, string>();
                //Split value by tab space character ('\t')
                string[] lineContent = lines[i].Split('\t');
                //If clip board value is empty
                if (lineContent.Length == 0)
                    copyValues[i][0] = string.Empty;
                else
                {//Store value in Dictionary if clip board value is not empty
                    for (int j = 0; j <= lineContent.Length - 1; j++)
                        copyValues[i][j] = lineContent[j];
                }
            }
            return copyValues;
        }
        /// <summary>
        /// Selects the row of the given event, found by reference, and scrolls it to the top only
        /// when it is outside the rows on screen. The same event twice in a row does nothing, and
        /// the selection is cleared even when the event is not in the grid.
        /// </summary>
        public void SetSelected(Event ev)
        {
            if (ev == lastSelected)
                return;

            dataGridView1.ClearSelection();
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                EventItem item = dataGridView1.Rows[i].DataBoundItem as EventItem;
                if (item == null) continue;

                if (item.m_Ev == ev)
                {
                    lastSelected = ev;
                    dataGridView1.Rows[i].Selected = true;

                    var tuple = GetDisplayedIndexes();
                    if (i >= tuple.Item1 && i <= tuple.Item2)
                        return;

                    try
                    {
                        // Setting the first displayed row can throw when the grid cannot scroll to
                        // it; the selection stays in place either way.
                        dataGridView1.FirstDisplayedScrollingRowIndex = i;
                    }
                    catch (Exception e)
                    {
                    }
                    
                    break;
                }
            }
        }
        /// <summary>
        /// Sets the base colors of every row from ColorRow, using the active collection's
        /// color-by-name flag. It is called after binding, sorting and filtering, not per cell, and
        /// does nothing without an active collection.
        /// </summary>
        private void dataGridView1_CellFormatting()
        {
            EventCollection vEC = EventManager.ActiveChild;
            if (vEC == null)
                return;

            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                DataGridViewRow row = dataGridView1.Rows[i];
                var item = row.DataBoundItem as EventItem;
                if (item == null)
                    continue;

                Color backColor = row.DefaultCellStyle.BackColor;
                Color foreColor = row.DefaultCellStyle.ForeColor;
                ColorRow(item, vEC.bColorByName, ref backColor, ref foreColor);
                row.DefaultCellStyle.BackColor = backColor;
                row.DefaultCellStyle.ForeColor = foreColor;
            }
        }
        /// <summary>
        /// Starts from the theme's table colors, with fixed fallback colors. When coloring by name
        /// is on and the event's parent is an event type with a GUI object, the back color becomes
        /// the event's symbol color; the fore color stays the theme color.
        /// </summary>
        private void ColorRow(EventItem item, bool colorByName, ref Color BackColor, ref Color ForeColor)
        {
            ForeColor = ThemeManager.current.getColor("Eventing.Table.ForeColor", Color.FromArgb(246,250,251));
            BackColor = ThemeManager.current.getColor("Eventing.Table.BackColor", Color.FromArgb(38, 45, 47));


            if (colorByName)
            {
                EventType eItem = item.m_Ev.m_Parent as EventType;
                if (eItem == null)
                    return;

                if (eItem.m_EventGui == null)
                    return;
               

                BackColor = item.m_Ev.m_EventGui.SymbolColor;
                

            }
        }
        /// <summary>
        /// Chooses black or white text for a back color from its weighted brightness. White gives
        /// brightness 1, so tmp is 0 and the text is black; (38, 45, 47) gives about 43.1 / 255 =
        /// 0.17, so tmp is 0.83 and the text is white.
        /// </summary>
        public Color SetColors(Color backColor)
        {

            int nCounter = 0;
            double tmp = 1 - ((0.299 * backColor.R) + (0.587 * backColor.G) + (0.114 * backColor.B)) / 255;

            if (tmp < 0.5)
                nCounter = 0; // bright colors - black font
            else
                nCounter = 255; // dark colors - white font

            return Color.FromArgb(nCounter, nCounter, nCounter);

        }

        /// <summary>
        /// Finds the first and last rows shown on screen, stopping at the first hidden row after a
        /// shown one. With no row shown it returns (0, 0).
        /// </summary>
        private Tuple<int, int> GetDisplayedIndexes()
        {
            int? firstIndex = null;
            int? lastIndex = null;

            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                var row = dataGridView1.Rows[i];

                if (row.Displayed)
                {
                    if (!firstIndex.HasValue)
                    {
                        firstIndex = i;
                        lastIndex = i;
                    }
                    else
                    {
                        lastIndex = i;
                    }
                }

                if (lastIndex.HasValue && !row.Displayed)
                {
                    break;
                }
            }

            if (!firstIndex.HasValue)
            {
                firstIndex = 0;
                lastIndex = 0;
            }

            return new Tuple<int, int>(firstIndex.Value, lastIndex.Value);
        }

        /// <summary>
        /// Returns the bound list itself, not a copy, so changes through it reach the grid until
        /// the next rebuild replaces the list.
        /// </summary>
        public IList<EventItem> GetItems()
        {
            return m_vItems;
        }

        /// <summary>
        /// Rebuilds the grid from the active collection's events that pass the include function.
        /// The mouse-enter handler is removed first and added again only by Init, so with no active
        /// collection the grid stays as it was and no longer activates the event window on mouse
        /// enter.
        /// </summary>
        public void Reset()
        {
            dataGridView1.MouseEnter -= DataGridView1_MouseEnter;

            EventCollection vEC = EventManager.ActiveChild;
            if (vEC == null)
                return;

            var events = vEC.GetEvents().Where(x => m_IncludeEventFunction.Invoke(x, m_Expression));
            Init(events.ToList(), m_TabelSetup);
        }
        /// <summary>
        /// Rebuilds columns and items on the main form's thread, subscribes to the new list's
        /// changes and binds it. It then turns on automatic sorting for named columns when there
        /// are items, hooks mouse enter once, applies base colors and restores the previous sort.
        /// </summary>
        private void Init(List<Event> vEvents,TableSetup tableSetup)
        {
            GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
            {
                selectedEventPriorToReinitialization = selected;
                dataGridView1.Columns.Clear();
                dataGridView1.DataSource = null;

                m_vItems = GetEventItems(vEvents, tableSetup);
                m_vItems.ListChanged += MVItemsOnListChanged;
                var bs = new BindingSource(m_vItems, null);
                dataGridView1.DataSource = bs;
                if (selectedEventPriorToReinitialization != null)
                {
                    // Clearing lastSelected makes the next SetSelected for the same event select
                    // its row again in the rebuilt grid.
                    lastSelected = null;                    
                    selectedEventPriorToReinitialization = null;     
                }
            }));

            if (m_vItems.Count > 0)
            {
                foreach (var item in dataGridView1.Columns)
                {
                    string columname = ((DataGridViewColumn)item)?.Name;
                    if (string.IsNullOrEmpty(columname))
                        continue;

                    DataGridViewColumn column = dataGridView1?.Columns[columname];
                    if (column != null) column.SortMode = DataGridViewColumnSortMode.Automatic;
                }
            }
            // Removing before adding keeps a single mouse-enter handler however often Init runs.
            dataGridView1.MouseEnter -= DataGridView1_MouseEnter;
            dataGridView1.MouseEnter += DataGridView1_MouseEnter;

            dataGridView1_CellFormatting();
            SetSortColumnAfterRefresh();

        }
        /// <summary>
        /// Pointing at the grid brings the event window forward through the main form.
        /// </summary>
        private void DataGridView1_MouseEnter(object sender, EventArgs e)
        {
            GlobalSingleton.
                MF._EventWindow.Activate();
        }
        /// <summary>
        /// After a sort, moves the current cell and selection to the row of the selected event,
        /// keeping the column, since sorting moves rows away from their old positions. With no
        /// selected event the event of the current row is taken. It then records the new sort,
        /// reapplies base colors and reselects the rows captured at the last mouse down.
        /// </summary>
        private void DataGridView1_Sorted(object sender, EventArgs e)
        {
            // Without a current cell, only the sort column and direction are remembered.
            if (dataGridView1.CurrentCell == null)
            {
                getSortedColumn();
                return;
            }
            int rowIndex = dataGridView1.CurrentCell.RowIndex;
            int columnIndex = dataGridView1.CurrentCell.ColumnIndex;
            // A current cell in the header row reports -1; row 0 is used in its place.
            if (rowIndex < 0)
            { rowIndex = 0; }

            if (selected == null)
            {
                EventItem eItem = dataGridView1.Rows[rowIndex].DataBoundItem as EventItem;
                if (eItem != null)
                {
                    Event ev = eItem.m_Ev;
                    selected = ev;
                }
            }

            dataGridView1.Rows[rowIndex].Selected = false;
            foreach (DataGridViewRow r in dataGridView1.Rows.OfType<DataGridViewRow>())
            {
                EventItem eItem = r.DataBoundItem as EventItem;
                if (eItem != null)
                {
                    Event ev = eItem.m_Ev;
                    if (selected == ev)
                    {
                        dataGridView1.CurrentCell = dataGridView1.Rows[r.Index].Cells[columnIndex];
                        r.Selected = true;
                    }

                }
            }
            getSortedColumn();
            dataGridView1_CellFormatting();
            foreach (DataGridViewRow r in dataGridView1.Rows.OfType<DataGridViewRow>())
            {
                EventItem eItem = r.DataBoundItem as EventItem;
                if (eItem != null)
                {
                    Event ev = eItem.m_Ev;
                    if (_selectedRows.Contains(ev))
                    {
                        r.Selected = true;
                    }
                }
            }
        }
        /// <summary>
        /// Builds a new item list that keeps the current list's sort direction and property. On the
        /// way it records which geometry types are present, matched by exact type so subclasses do
        /// not count, the union of dynamic, static and link keys, and one display name per dynamic
        /// key. With updateTable, the grid's columns are rebuilt from these on the main form's
        /// thread with column generation turned off, so only the columns from EventItem.GetColumns
        /// appear.
        /// </summary>
        public SortableBindingList<EventItem> GetEventItems(List<Event> vEvents, TableSetup tableSetup,
    bool updateTable = true)
        {

         
            SortableBindingList<EventItem> vItems = m_vItems == null? new SortableBindingList<EventItem>(ListSortDirection.Ascending, null): new SortableBindingList<EventItem>(m_vItems.GetListSortDirection, m_vItems.GetSortProperty);

            bAnyLine = vEvents.Any(x => x.GetType() == typeof(LineEvent));
            bAnyCircle = vEvents.Any(x => x.GetType() == typeof(CircleEvent));
            bAnyRectangle = vEvents.Any(x => x.GetType() == typeof(RectangleEvent));
            bAnyImage = vEvents.Any(x => !string.IsNullOrEmpty(x.imageDisplay.m_imagePath));


            vDynamic = vEvents.SelectMany(x => x.GetDynamicKeys()).Distinct().ToList();
            vStatic = vEvents.SelectMany(x => x.GetStaticKeys()).Distinct().ToList();
            vLink = vEvents.SelectMany(x => x.GetLinkKeys()).Distinct().ToList();

            var dynNameKeyPairs = vEvents.SelectMany(x => x.GetDynamicNameKeyPairs());
            var DynamicKVP = new Dictionary<string, string>();
            // The first pair seen for a name key is kept and later pairs with the same key are
            // dropped.
            foreach (KeyValuePair<string, string> kvp in dynNameKeyPairs.Distinct())
            {
                if (!DynamicKVP.ContainsKey(kvp.Key))
                {
                    DynamicKVP.Add(kvp.Key, kvp.Value);
                }
            }


            if (updateTable)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                {
                    dataGridView1.Columns.Clear();
                    dataGridView1.DataSource = null;
                    dataGridView1.AutoGenerateColumns = false;
                    
                    foreach (DataGridViewColumn column in EventItem.GetColumns(bAnyLine, bAnyCircle, bAnyRectangle,
                        bAnyImage, vDynamic, vStatic, vLink, tableSetup, DynamicKVP))
                    {
                        dataGridView1.Columns.Add(column);
                    }
                }));
            }

            foreach (var vEvent in vEvents)
            {
                Event ev = vEvent;
                var doNotTouchEventItem = new EventItem(ref ev, bAnyLine, bAnyCircle, bAnyRectangle, bAnyImage,
                    vDynamic, vStatic, vLink, tableSetup);
                vItems.Add(doNotTouchEventItem);
            }

            return vItems;
            
        }
        /// <summary>
        /// Removes the item holding this very event object, matched by reference; the grid follows
        /// through its binding.
        /// </summary>
        public void OnRemovedEvent(Event ev)
        {

           
                if (m_vItems.Count > 0)
                {

                    var vRemove =
                        m_vItems.FirstOrDefault(x => ReferenceEquals(x.m_Ev, ev));


                    if (vRemove != null)
                    {
                        m_vItems.Remove(vRemove);
                    }
                }

        }
        /// <summary>
        /// Adds one event to the table. An event whose GUID is already present or that fails the
        /// include function is ignored. An event that needs columns the table lacks, a circle or
        /// rectangle when none exist or a dynamic or static key not yet seen, causes a full Reset
        /// instead, which rebuilds the columns from all events.
        /// </summary>
        public void OnNewEvent(Event ev)
        {
            var exists = m_vItems.FirstOrDefault(o => o.m_Ev.GUID.Equals(ev.GUID));
            if (exists != null)
            {
                return;
            }
           if (m_IncludeEventFunction.Invoke(ev, m_Expression) == false)
                return;
            

            var isCircleEvent = (ev is CircleEvent);
            var isRectangleEvent = (ev is RectangleEvent);
            List<string> vDynamic = ev.GetDynamicKeys();
            List<string> vStatic = ev.GetStaticKeys();

            
            if (isCircleEvent && bAnyCircle == false)
            {
                Reset();
                return;
            }

            if (isRectangleEvent && bAnyRectangle == false)
            {
                Reset();
                return;
            }

            // These checks use the event's own keys, declared locally, against the table's key
            // lists in this.vDynamic and this.vStatic.
            if (this.vDynamic != null && vDynamic.Any(dynKey => !this.vDynamic.Contains(dynKey)))
            {
                Reset();
                return;
                // if any new dynamic columns are created by this event, reinit (solves KB-1003)
            }

            if (this.vStatic != null && vStatic.Any(staKey => !this.vStatic.Contains(staKey)))
            {
                Reset();
                return;
                // if any new static columns are created by this event, reinit (solves KB-1003)
            }

            EventItem vItem = new EventItem(ref ev, bAnyLine, bAnyCircle, bAnyRectangle, bAnyImage, this.vDynamic, this.vStatic, vLink, m_TabelSetup);
            // The add is tried up to ten times, waiting 500 ms after each failure: the counter
            // goes 10 to 9 before the first try, and a success sets it to -1 to leave the loop.
            // After ten failures the event is not added, and the waits block the calling thread.
            int counter = 10;
            while (counter > 0)
            {
                counter--;
                try
                {
                    m_vItems.Add(vItem);
                    selected = ev;
                    counter = -1;

                }
                catch (System.Exception e)
                {
                    Thread.Sleep(500);
                }
            }
        }
        
        /// <summary>
        /// Relocates the events of all selected rows in one call, by the chosen reference.
        /// </summary>
        private void RecalcPosition(EventRelocation.BasedOn basedOn, EventRelocation.PropertyType? propertyType = null,string propertyName = null)
        {
            
            var vSelectedRows = dataGridView1.SelectedRows;

            var vThings = new List<Event>();

            foreach (DataGridViewRow item in vSelectedRows.OfType<DataGridViewRow>())
            {
                var eventItem = item.DataBoundItem as EventItem;
                if (eventItem != null)
                {
                    Event ev = eventItem.m_Ev;
                    vThings.Add(ev);
                }
            }

            // Without a property choice, relocation uses Time and an empty property
            // name.
            EventRelocation.RelocateEvent(vThings,basedOn, propertyType ?? EventRelocation.PropertyType.Time, propertyName ?? "");

        }
        /// <summary>
        /// Returns the events of the selected rows in the order of SelectedRows; rows without an
        /// EventItem are skipped.
        /// </summary>
        public List<Event> GetSelectedEvents()
        {
            var vThings = new List<Event>();
            var vSelectedRows = dataGridView1.SelectedRows;

            foreach (DataGridViewRow item in vSelectedRows.OfType<DataGridViewRow>())
            {
                var eventItem = item.DataBoundItem as EventItem;
                if (eventItem != null)
                {
                    Event ev = eventItem.m_Ev;
                    vThings.Add(ev);
                }
            }
            return vThings;
        }
       /// <summary>
       /// Captures the selection at each mouse down into _selectedRows. A right-click on a row that
       /// is not selected selects only that row and its cell; a right-click inside the selection
       /// keeps all selected rows, marks them selected again after the current cell moves, and
       /// records the column for the context menu.
       /// </summary>
       private void dataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            _selectedRows.Clear();

            try
            {


                if (e.Button == MouseButtons.Right)
                {
                    ECrashLog.sLogMessage("Right mouse button down");
                    DataGridView.HitTestInfo hit = this.dataGridView1.HitTest(e.X, e.Y);
                    var currentSelected = dataGridView1.SelectedRows;
                    if (hit.RowIndex != -1)
                    {
                        var rowSelected = currentSelected
                            .OfType<DataGridViewRow>()
                            .Any(x => x.Index == hit.RowIndex);
                        int rowIndex = hit.RowIndex;
                        int colIndex = hit.ColumnIndex;
                        if (rowIndex >= 0)
                        {
                            if (dataGridView1.Rows.Count > rowIndex)
                            {
                                DataGridViewRow row = dataGridView1.Rows[rowIndex];
                                if (colIndex >= 0)
                                {
                                    if (row.Cells.Count > colIndex)
                                    {
                                        DataGridViewCell cell = row.Cells[colIndex];
                                        if (!rowSelected)
                                        {
                                            dataGridView1.ClearSelection();
                                            row.Selected = true;
                                            dataGridView1.CurrentCell = cell;
                                        }
                                        else
                                        {
                                            _currentColumn = colIndex;

                                            dataGridView1.CurrentCell = cell;
                                            foreach (DataGridViewRow r in currentSelected.OfType<DataGridViewRow>())
                                            {
                                                r.Selected = true;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                DataGridView dgv = sender as DataGridView;
                if (dgv == null)
                {
                    return;
                }
                if (dgv.SelectedRows.Count == -1)
                {
                    return;
                }

                foreach (object obj in dgv.SelectedRows)
                {
                    DataGridViewRow row = obj as DataGridViewRow;
                    if (row != null)
                    {
                        EventItem item = row.DataBoundItem as EventItem;
                        if (item != null)
                        {
                            Event ev = item.m_Ev;
                            _selectedRows.Add(ev);

                        }
                    }
                }
            }
            catch (Exception error)
            {
                ECrashLog.writeLogLine(error.ToString());
            }
           
        }

       

        /// <summary>
        /// Clears columns, items and binding on the main form's thread and starts a fresh table
        /// setup.
        /// </summary>
        public void Clear()
        {
            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
            {
                dataGridView1.Columns.Clear();
                m_vItems.Clear();
                dataGridView1.DataSource = null;
            }));
            
            m_TabelSetup = new TableSetup();
        }

        /// <summary>
        /// Uses the new table setup for a full rebuild and then reapplies the highlight
        /// expressions, which the rebuild does not do.
        /// </summary>
        public void NewTableSetup(TableSetup tableSetup)
        {
            m_TabelSetup = tableSetup;
            Reset();

            ApplyRowStyleToAllRows();
        }

        /// <summary>
        /// Stores the user's column order as data property name to display index, so later rebuilds
        /// pass it to EventItem through the table setup. When two columns share a data property
        /// name, the later column's index is kept.
        /// </summary>
        private void dataGridView1_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            var tableSettings = new Dictionary<string, int>();
            for (int i = 0; i < dataGridView1.Columns.Count; i++)
            {
                tableSettings[dataGridView1.Columns[i].DataPropertyName] = dataGridView1.Columns[i].DisplayIndex;
            }

            m_TabelSetup = new TableSetup(tableSettings);
        }
        public void RelocateToCameraTarget()
        {
            RecalcPosition(EventRelocation.BasedOn.CameraTarget); 
        }
        public void RelocateToTrack()
        {
            RecalcPosition(EventRelocation.BasedOn.Track);
        }
        /// <summary>
        /// The selected rows are read before the dialog opens. Only a time-based property is
        /// accepted; any other choice shows a warning naming the KP unit and cancels.
        /// </summary>
        public void RelocateToTrackBasedOnStatic(List<string> staSet)
        {
            

            var vSelectedRows = dataGridView1.SelectedRows;
            var recalcForm = new RecalculateBasedOnPropertyForm(staSet, "Static",1);
            if (recalcForm.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
            {
                if(recalcForm.PropertyType != EventRelocation.PropertyType.Time)
                {
                    EMessageBox.ShowWarning("Only Available for time, not " + GlobalUnitScheme.GetKPUnitShortName() + ", canceling operation",
                        "Relocate to Track based on Static Property");
                    return;
                }

                List<Event> thingsToRelocate = new List<Event>();
                foreach (DataGridViewRow item in vSelectedRows.OfType<DataGridViewRow>())
                {
                    var eventItem = item.DataBoundItem as EventItem;
                    if (eventItem != null)
                    {
                        Event ev = eventItem.m_Ev;
                        thingsToRelocate.Add(ev);
                    }
                }

                EventRelocation.LocationOnTrackBasedOnTime(thingsToRelocate, EventRelocation.BasedOn.StaticProperty,
                    recalcForm.PropertyType, recalcForm.PropertyName);
            }
            
        }
        public void RelocateToPipe()
        {
            RecalcPosition(EventRelocation.BasedOn.Pipe);
        }
        

        /// <summary>
        /// Returns before any table has been built, when there are no static keys to choose from.
        /// </summary>
        public void recalcStatic()
        {
            if (vStatic == null)
                return;
            var recalcForm = new RecalculateBasedOnPropertyForm(vStatic, "Static");

            if (recalcForm.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
            {
                RecalcPosition(EventRelocation.BasedOn.StaticProperty, recalcForm.PropertyType, recalcForm.PropertyName);
            }
        }
        public void recalcDynamic()
        {
            if (vDynamic == null) 
                return;
            var recalcForm = new RecalculateBasedOnPropertyForm(vDynamic, "Dynamic");

            if (recalcForm.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
            {
                RecalcPosition(EventRelocation.BasedOn.Dynamicproperty, recalcForm.PropertyType, recalcForm.PropertyName);
            }
        }

        public void MoveToVideo()
        {
            RecalcPosition(EventRelocation.BasedOn.VideoCursor);
        }
        public void DrapeToDTM()
        {
            RecalcPosition(EventRelocation.BasedOn.DTM);
        }
        /// <summary>
        /// Asks the collection of each selected row's event to link its events, so a collection is
        /// asked once per selected row it holds.
        /// </summary>
        public void LinkEvents()
        {
            var vSelectedRows = dataGridView1.SelectedRows;
            
            foreach (var o in vSelectedRows)
            {
                DataGridViewRow row = o as DataGridViewRow;
                if (row == null)
                    continue;

                var eventItem = row.DataBoundItem as EventItem;
                if (eventItem != null)
                {
                    Event rowEvent = eventItem.m_Ev;
                    rowEvent.getParent<EventCollection>().LinkEvents();
                }
            }
        
        }

        /// <summary>
        /// Opens the popup properties of each selected event whose parent is an event type.
        /// </summary>
        public void PopupProperties()
        {
            var vSelectedRows = dataGridView1.SelectedRows;
            
            foreach (var o in vSelectedRows)
            {
                DataGridViewRow row = o as DataGridViewRow;
                if (row == null)
                    continue;

                var eventItem = row.DataBoundItem as EventItem;
                if (eventItem != null)
                {
                    Event rowEvent = eventItem.m_Ev;

                    EventType evType = rowEvent.m_Parent as EventType;
                    if (evType != null)
                    {
                        evType.ActOnPopupProperties(rowEvent, true);
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields the events of the selected rows, reading the selection anew each time it
        /// is enumerated.
        /// </summary>
        public IEnumerable<Event> GetEvents()
        {
            DataGridViewSelectedRowCollection vSelectedRows = dataGridView1.SelectedRows;
            foreach (var o in vSelectedRows)
            {
                DataGridViewRow row = o as DataGridViewRow;
                if (row == null)
                    continue;

                var eventItem = row.DataBoundItem as EventItem;
                if (eventItem != null)
                    yield return eventItem.m_Ev;
            }
        }

        /// <summary>
        /// Shows exactly the given events, rebuilding columns and items on the main form's thread.
        /// The current-cell handler is detached while rebinding, so the rebind does not fly the
        /// camera or move the video.
        /// </summary>
        public void SetFilter(List<Event> events)
        {

            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
            {
                dataGridView1.CurrentCellChanged -= OnCurrentCellChanged;
                m_vItems = GetEventItems(events, m_TabelSetup);
                var bs = new BindingSource(m_vItems, null);
                dataGridView1.DataSource = bs;
                dataGridView1.CurrentCellChanged += OnCurrentCellChanged;
                dataGridView1_CellFormatting();
                SetSortColumnAfterRefresh();
            }));
        }
        /// <summary>
        /// Keeps the rows whose text in the named column contains the filter, both compared in
        /// lower case, so "ab" matches "xABy". It scans the rows now in the grid, so a second
        /// filter narrows the first; Reset brings back the full set. Null arguments or an unknown
        /// column leave the grid unchanged.
        /// </summary>
        public void SetFilter(string columnName, string filterValue)
        {
            if (columnName == null || filterValue == null)
            {
                return;
            }

            var filter = filterValue;
            var ListToFilter = new List<Event>();

            DataGridViewColumn column = dataGridView1
                ?.Columns
                ?.OfType<DataGridViewColumn>()
                .FirstOrDefault(o =>
                o.DataPropertyName.Equals(columnName, StringComparison.InvariantCultureIgnoreCase));

            int? columnIndex = (column?.Index);
            if (columnIndex == null)
            {
                return;
            }
            for (int i = 0; i < dataGridView1?.Rows?.Count; i++)
            {
                DataGridViewRow row = dataGridView1?.Rows[i];
                if (row?.Cells[columnIndex.Value].Value?.ToString().ToLower().Contains(filter.ToLower()) == true)
                {
                    EventItem item = row.DataBoundItem as EventItem;

                    if (item != null)
                        ListToFilter.Add(item.m_Ev);
                }
            }

            SetFilter(ListToFilter.Where(x => IncludeEventFunction.Invoke(x, m_Expression)).ToList());
        }

        /// <summary>
        /// Returns data property names in column index order, not in the order the user sees.
        /// </summary>
        public List<string> GetColumnNames()
        {
            var retObj = new List<string>();
            foreach (DataGridViewColumn column in dataGridView1.Columns)
            {
                retObj.Add(column.DataPropertyName);
            }

            return retObj;
        }

        /// <summary>
        /// Removes the grid row of the given event, and only while some row is selected. The first
        /// selected row is checked first; otherwise all rows are searched by reference. When no row
        /// holds the event, nothing is removed.
        /// </summary>
        public void RemoveRow(Event ev)
        {
            int rowToRemove = -1;

            if (dataGridView1 != null && dataGridView1.SelectedRows.Count == 0)
            {
                return;
            }


            if (dataGridView1 != null && dataGridView1.SelectedRows.Count > 0)
            {
                DataGridViewRow selectedRow = this.dataGridView1.SelectedRows[0];
                if (selectedRow == null)
                {
                    return;
                }

                int index = selectedRow.Index;
                if (dataGridView1.Rows.Count > index)
                {
                    DataGridViewRow candidateRow = dataGridView1.Rows[index];
                    EventItem selectedItem = candidateRow.DataBoundItem as EventItem;
                    if (selectedItem != null)
                    {
                        if (ev == selectedItem.m_Ev)
                        {
                            rowToRemove = index;
                        }
                        else
                        {
                            for (int i = 0; i < dataGridView1.RowCount; i++)
                            {
                                if (dataGridView1.Rows.Count > i)
                                {
                                    candidateRow = dataGridView1.Rows[i];
                                }
                                EventItem scannedItem = candidateRow.DataBoundItem as EventItem;
                                if ((scannedItem != null) &&
                                    ReferenceEquals(ev, scannedItem.m_Ev))
                                {
                                    rowToRemove = i;
                                    break;
                                }
                            }

                        }
                    }
                }
            }

            if (rowToRemove < 0)
            {
                return;
            }
            if (dataGridView1 != null && dataGridView1.Rows.Count > rowToRemove)
            {
                this.dataGridView1.Rows.RemoveAt(rowToRemove);
            }
        }

        /// <summary>
        /// Returns the grid's column collection cast to columns, read live each time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<DataGridViewColumn> GetHeaders()
        {
            return dataGridView1.Columns.Cast<DataGridViewColumn>();
        }

        /// <summary>
        /// Returns the grid's row collection cast to rows, read live each time it is enumerated.
        /// </summary>
        public IEnumerable<DataGridViewRow> GetRows()
        {
            return dataGridView1.Rows.Cast<DataGridViewRow>();
        }
    }
}
