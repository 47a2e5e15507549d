/*
 * Lists the visible docked forms in a switcher window, with the last picked form first. The
 * EDockForms setter updates a dictionary keyed by each form's type name: it adds new forms,
 * removes forms that are no longer visible and closes the gaps in their order numbers, then fills
 * the list box in order. OnKeyUp moves the selection while Control is held and records the
 * selected entry. A key-up without Control moves that entry to order 0, focuses its form and hides
 * this window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class ActiveViewsWindow : EDockForm
    {
        private TableLayoutPanel _tableLayoutPanel;
        private Panel _panelTop;
        private Panel _panelItems;

        private Label _label;
        private ListBox _listBox;

        /// <summary>
        /// Entry selected during Control navigation, copied from the dictionary together with its
        /// key. It keeps the order the entry had when it was selected, and nothing shown resets it
        /// after the window hides.
        /// </summary>
        private (string key, EDockForm val, int order, string listBoxName)? _chosenEDockForm;
        
        public List<EDockForm> EDockForms
        {
            set
            {
                // A null list leaves the dictionary and the list box unchanged.
                if (value != null)
                {
                    // Despite its name, this list is only filtered to visible forms and keeps the
                    // caller's order.
                    List<EDockForm> sortedOpenDockForms = value.Where(x => x.Visible).ToList();

                    for (int i = 0; i < sortedOpenDockForms.Count; i++)
                    {
                        string currentEDockFormName = sortedOpenDockForms[i].GetType().FullName;

                        // The list text falls back from TabText to Text and then to the type's
                        // full name.
                        string currentTabText = sortedOpenDockForms[i].TabText;
                        if (String.IsNullOrEmpty(currentTabText))
                        {
                            currentTabText = sortedOpenDockForms[i].Text;
                        }

                        if (String.IsNullOrEmpty(currentTabText))
                        {
                            currentTabText = currentEDockFormName;
                        }
                        
                        // Forms are keyed by type name, so a second visible form of the same type
                        // is skipped, and forms already listed keep their current order.
                        if (currentEDockFormName != null && !_eDockFormsDictionary.ContainsKey(currentEDockFormName))
                        {
                            // A new form takes its input position i if no entry holds that order
                            // yet; otherwise it goes to the end. With orders 0 and 1 taken, a new
                            // form at i=2 gets 2, but a new form at i=0 gets 2, the count.
                            int addOrder = _eDockFormsDictionary.Count;
                            if (!_eDockFormsDictionary.Any(x => x.Value?.order == i))
                            {
                                addOrder = i;
                            }
                            _eDockFormsDictionary.Add(currentEDockFormName, (sortedOpenDockForms[i], addOrder, currentTabText));
                        }
                    }
                    
                    

                    // Compaction: with orders A0, B1 and C2, removing B leaves a count of 2, and
                    // the inner loop moves C from 2 down to 1.
                    for (int i = 0; i < _eDockFormsDictionary.Count; i++)
                    {
                        var tempKeySorted = _eDockFormsDictionary.FirstOrDefault(x => x.Value?.order == i).Key;
                        if (tempKeySorted != null)
                        {
                            if (sortedOpenDockForms.All(x => x.GetType().FullName != tempKeySorted))
                            {
                                _eDockFormsDictionary.Remove(tempKeySorted);
                                
                                for (int j = i; j < _eDockFormsDictionary.Count; j++)
                                {
                                    var nextItem = _eDockFormsDictionary
                                        .FirstOrDefault(x => x.Value?.order == j + 1);
                                    if (nextItem.Key != null)
                                    {
                                        _eDockFormsDictionary[nextItem.Key] = (nextItem.Value.Value.val, nextItem.Value.Value.order - 1, nextItem.Value.Value.listBoxName);
                                    }
                                }
                                // Stepping back rechecks the same order, which now belongs to the
                                // entry that was shifted down.
                                i--;
                            }
                        }
                    }
                    
                    _listBox.Items.Clear();
                    _listBox.BeginUpdate();
                    // Rows are added by walking the orders 0..Count-1, so an order with no entry
                    // adds no row.
                    for (int i = 0; i < _eDockFormsDictionary.Count; i++)
                    {
                        var tempElement = _eDockFormsDictionary.FirstOrDefault(x => x.Value?.order == i);
                        var tempElementValue = tempElement.Value;
                        if (tempElementValue != null)
                        {
                            _listBox.Items.Add(tempElementValue.Value.listBoxName);
                        }
                    }
                    
                    // Index 0 is selected only when at least one view is listed.
                    if (_listBox.Items.Count > 0)
                    {
                        _listBox.SelectedIndex = 0;
                    }
                    _listBox.EndUpdate();
                }
            }
        }
        
        
        /// <summary>
        /// Maps a type full name to its form, its row order (0 is the top row) and the text shown
        /// in the list box.
        /// </summary>
        private Dictionary<string, (EDockForm val, int order, string listBoxName)?> _eDockFormsDictionary = 
            new Dictionary<string, (EDockForm val, int order, string listBoxName)?>();

        public ActiveViewsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The label gets 20% of the height and the list 80%. KeyPreview lets the form see key-ups
        /// before the list box does.
        /// </summary>
        private void InitializeComponent()
        {
            _panelTop = new Panel();
            _panelItems = new Panel();
            
            _label = new Label()
            {
                AutoSize = false,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Text = "Open Views",
                Dock = DockStyle.Fill
            };

            _listBox = new ListBox()
            {
                MultiColumn = false,
                SelectionMode = SelectionMode.One,
                Location = new System.Drawing.Point(10, 70),
                Dock = DockStyle.Fill
            };

            _panelTop.Controls.Add(_label);
            _panelItems.Controls.Add(_listBox);

            _panelTop.Dock = DockStyle.Fill;
            _panelItems.Dock = DockStyle.Fill;
            
            _tableLayoutPanel = new TableLayoutPanel()
            {
                ColumnCount = 1,
                RowCount = 2,
            };

            _tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 80));
            
            _tableLayoutPanel.Controls.Add(_panelTop, 0, 0);
            _tableLayoutPanel.Controls.Add(_panelItems, 0, 1);
            
            _tableLayoutPanel.Dock = DockStyle.Fill;
            
            this.Controls.Add(_tableLayoutPanel);
            this.Dock      = DockStyle.Fill;
            this.ShowInTaskbar = false;
            this.KeyPreview = true;
            this.KeyUp += this.OnKeyUp;
            
            CenterToScreen();
            ControlBox = false;
            this.BringToFront();
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // While Control is held, the window only navigates. Tab moves down and Shift+Tab moves
            // up, both wrapping: from row 0, Shift+Tab jumps to the last row.
            if (e.Control)
            {
                if (e.KeyCode == Keys.Tab)
                {
                    if (e.Shift)
                    {
                        if (_listBox.SelectedIndex > 0)
                        {
                            _listBox.SelectedIndex--;
                        }
                        else
                        {
                            _listBox.SelectedIndex = _listBox.Items.Count - 1;
                        }
                    }
                    else if (!e.Shift)
                    {
                        if (_listBox.SelectedIndex < _listBox.Items.Count - 1)
                        {
                            _listBox.SelectedIndex++;
                        }
                        else
                        {
                            _listBox.SelectedIndex = 0;
                        }
                    }
                }
                
                var selectedItem = _listBox.SelectedItem;
                if (selectedItem is string displayString)
                {
                    // The entry is found by its display text, so if two entries show the same
                    // text, the first match wins.
                    string key = _eDockFormsDictionary.FirstOrDefault(x => x.Value != null && x.Value.Value.listBoxName == displayString).Key;
                    {
                        if (!String.IsNullOrEmpty(key))
                        {
                            _eDockFormsDictionary.TryGetValue(key, out var tempValue);
                            if (tempValue != null)
                            {
                                _chosenEDockForm = (key, tempValue.Value.val, tempValue.Value.order,  tempValue.Value.listBoxName);
                            }
                        }
                    }
                }
                
                _listBox.Refresh();
            }
            else
            {
                // A key-up without Control commits the choice. Example: with A0, B1 and C2 and C
                // chosen (order 2), C becomes 0, A becomes 1 and B becomes 2. Entries after C keep
                // their order.
                if (_chosenEDockForm != null)
                { 
                    var currentOrder = _chosenEDockForm.Value.order;
                    // Iterating a snapshot lets the loop write entries back into the dictionary.
                    foreach (var item in _eDockFormsDictionary.ToList())
                    {
                        if (_chosenEDockForm != null && item.Key == _chosenEDockForm.Value.key)
                        {
                            _eDockFormsDictionary[item.Key] = (_chosenEDockForm.Value.val, 0, _chosenEDockForm.Value.listBoxName);
                        }
                        else if (item.Value != null)
                        {
                            var order = item.Value.Value.order;
                            if (item.Value != null && order < currentOrder)
                            {
                                _eDockFormsDictionary[item.Key] = (item.Value.Value.val, item.Value.Value.order + 1,  item.Value.Value.listBoxName);
                            }
                        }
                    }                    
                    
                    _chosenEDockForm?.val.Focus();
                }
                // The window hides on every key-up without Control, whether or not an entry was
                // chosen.
                this.Visible = false;
            }
        }
    }
}
