using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>An item of a CheckBoxWindow: its label, the object it stands for and whether it is checked.</summary>
    public class CheckObject
    {
        public string name;
        public object obj;
        public bool check;

        public CheckObject(string name, object obj, bool check)
        {
            this.name = name;
            this.obj = obj;
            this.check = check;
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// The live form of the window (018's cleaning tools): check boxes for CheckObjects, each shown in its colour.
    /// Every check change is reported at once (CheckChange), OK reports the checked objects (OnOkClicked), a double
    /// click reports the item (doubleClicked) and closing is reported (onClose).
    /// </summary>
    public partial class CheckBoxWindow
    {
        public delegate void checkChanged(object obj, bool checkState);
        public delegate void OkClick(List<object> selectedObjects);
        public delegate void OnClose();

        public event checkChanged CheckChange;
        public event OkClick OnOkClicked;
        public event OnClose onClose;
        public event System.Action<CheckObject> doubleClicked;

        private readonly ListView items;
        private bool settingCheck;

        public CheckBoxWindow(List<CheckObject> objects, string caption, List<Color> colors)
        {
            Text = caption;
            ClientSize = new Size(360, 400);
            items = new ListView() { Dock = DockStyle.Fill, View = View.List, CheckBoxes = true };
            for (int i = 0; i < objects.Count; i++)
                items.Items.Add(new ListViewItem(objects[i].name)
                {
                    Checked = objects[i].check,
                    Tag = objects[i],
                    ForeColor = colors != null && i < colors.Count ? colors[i] : SystemColors.WindowText
                });
            items.ItemChecked += (s, e) =>
            {
                var co = (CheckObject)e.Item.Tag;
                co.check = e.Item.Checked;
                if (!settingCheck)
                    CheckChange?.Invoke(co, co.check);
            };
            items.DoubleClick += (s, e) =>
            {
                if (items.SelectedItems.Count > 0)
                    doubleClicked?.Invoke((CheckObject)items.SelectedItems[0].Tag);
            };
            Controls.Add(items);
            Controls.Add(DialogButtons.Create(this));
            FormClosing += (s, e) =>
            {
                if (DialogResult == DialogResult.OK)
                    OnOkClicked?.Invoke(items.Items.Cast<ListViewItem>().Where(i => i.Checked).Select(i => i.Tag).ToList());
            };
            FormClosed += (s, e) => onClose?.Invoke();
        }

        /// <summary>Sets an item's check without reporting it as a change.</summary>
        public void setCheck(int index, bool check)
        {
            if (items == null || index < 0 || index >= items.Items.Count)
                return;
            settingCheck = true;
            try { items.Items[index].Checked = check; }
            finally { settingCheck = false; }
        }
    }
}
