/*
 * Control that keeps a list of arbitrary objects in a ListBox and edits the selected one in a
 * PropertyGrid. Selecting a row pushes that object into the grid. A grid edit writes the same
 * object back into its slot so the row text is redrawn. Items come in through SetItems or the Add
 * menu and are read back as a snapshot with GetItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// An editable list of objects: Add makes a new object of one of the possible types (by its parameterless
    /// constructor), Remove drops the selected one, Up/Down reorder (when CanOrderItems); the selected object's
    /// properties are edited in a property grid beside the list.
    /// </summary>
    public class ListEditorWithProperties : UserControl
    {
        /// <summary>
        /// IntegralHeight off lets the list fill the docked space exactly instead of snapping to
        /// whole rows.
        /// </summary>
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };
        private readonly ContextMenuStrip addMenu = new ContextMenuStrip();
        /// <summary>
        /// Up and Down are fields because CanOrderItems shows or hides them after construction.
        /// </summary>
        private readonly Button up = new Button { Text = "Up", AutoSize = true }, down = new Button { Text = "Down", AutoSize = true };

        public ListEditorWithProperties()
        {
            var add = new Button { Text = "Add", AutoSize = true };
            var remove = new Button { Text = "Remove", AutoSize = true };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { add, remove, up, down });
            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(list);
            // The button bar, docked to the bottom and added after the list, docks first, so the
            // list fills what remains.
            split.Panel1.Controls.Add(buttons);
            split.Panel2.Controls.Add(grid);
            Controls.Add(split);

            // The menu of possible types opens just below the Add button.
            add.Click += (s, e) => addMenu.Show(add, 0, add.Height);
            remove.Click += (s, e) =>
            {
                if (list.SelectedIndex >= 0)
                    list.Items.RemoveAt(list.SelectedIndex);
            };
            up.Click += (s, e) => Move(-1);
            down.Click += (s, e) => Move(1);
            list.SelectedIndexChanged += (s, e) => grid.SelectedObject = list.SelectedItem;
            // Assigning the object to its own slot makes the ListBox repaint that row, so text
            // drawn from the object reflects the edited property.
            grid.PropertyValueChanged += (s, e) => list.Items[list.SelectedIndex] = list.SelectedItem;
        }

        /// <summary>Whether Up and Down are offered.</summary>
        public bool CanOrderItems
        {
            get { return up.Visible; }
            set { up.Visible = down.Visible = value; }
        }

        /// <summary>Offers these types (by name) under Add.</summary>
        public void AddPossibleItems(Type[] types)
        {
            foreach (Type t in types)
                addMenu.Items.Add(t.Name).Click += (s, e) => list.SelectedIndex = list.Items.Add(Activator.CreateInstance(t));
        }

        public void SetItems(IEnumerable<object> items)
        {
            list.Items.Clear();
            // The previous items are replaced, not merged.
            list.Items.AddRange(items.ToArray());
        }

        public IEnumerable<object> GetItems()
        {
            // ToList returns a copy, so later edits to the list do not change what the caller
            // holds.
            return list.Items.Cast<object>().ToList();
        }

        public void ClearItems()
        {
            list.Items.Clear();
            // The grid is emptied too, so it does not keep editing an object that is no longer
            // listed.
            grid.SelectedObject = null;
        }

        private void Move(int step)
        {
            // For example, with three items and index 2 selected, Down gives j = 3 and nothing
            // happens. With index 1 selected, Up moves the item to 0 and keeps it selected.
            int i = list.SelectedIndex, j = i + step;
            if (i < 0 || j < 0 || j >= list.Items.Count)
                return;
            object o = list.Items[i];
            list.Items.RemoveAt(i);
            list.Items.Insert(j, o);
            list.SelectedIndex = j;
        }
    }
}
