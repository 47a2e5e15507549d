/*
 * Lets a user pick a folder and file name for a new terrain model through a UserStringForm dialog
 * that this class hosts. GetPath fills the dialog with the first path and first name joined by a
 * backslash, and returns the edited text on OK or null otherwise. Two extra buttons open context
 * menus of the stored paths or names. Choosing an entry updates the selected index and rewrites
 * the dialog's text box from both current selections. GetPath must run first, because the menu
 * handlers write into the form it creates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;


namespace NaviModel
{
    class PathGetter : UserStringForm.Host
    {
        public List<string> paths = new List<string>();
        public List<string> names = new List<string>();
        /// <summary>
        /// Selected indices start at 0, the same entries GetPath uses for its initial text.
        /// </summary>
        int currentPath = 0;
        int currentName = 0;
        UserStringForm usf;

        public string GetPath()
        {
            // Both lists need at least one entry, or indexing with [0] throws.
            string fullpath = this.paths[0] + "\\" + this.names[0];
            this.usf = new UserStringForm("Model Location", "Choose target folder and name for the new terrain model", fullpath, this);
            string str = null;
            if (this.usf.ShowDialog() == DialogResult.OK)
            {
                str = this.usf.GetString();
            }
            return str;
        }


        public void getButtons(List<string> v)
        {
            v.Add("Location...");
            v.Add("Name...");
        }

        public void onUserButtonClick(int i)
        {
            ContextMenuStrip cms = new ContextMenuStrip();
            // Index 0 lists paths and index 1 lists names, the same order in which getButtons adds
            // the labels; any other index leaves the menu empty.
            if (i == 0)
            {
                cms.ItemClicked += onPathClick;
                foreach(string m in this.paths)
                {
                    cms.Items.Add(m);
                }
            }
            if (i == 1)
            {
                cms.ItemClicked += onNameClick;
                foreach(string m in this.names)
                {
                    cms.Items.Add(m);
                }
            }
            // An empty list, or an unknown index, shows no menu at all.
            if(cms.Items.Count > 0)
            {
                Point pt = Cursor.Position;
                cms.Show(pt);
            }
        }

        private void onPathClick(object sender, ToolStripItemClickedEventArgs e)
        {
            if (sender is ContextMenuStrip)
            {
                // The clicked item's position is also its index in paths, because the menu was
                // filled in list order.
                int i = ((ContextMenuStrip)sender).Items.IndexOf(e.ClickedItem);
                if (i>=0)
                {
                    this.currentPath = i;
                    setPath(paths[this.currentPath]+"\\"+names[this.currentName]);
                }
            }
        }

        private void onNameClick(object sender, ToolStripItemClickedEventArgs e)
        {
            if (sender is ContextMenuStrip)
            {
                int i = ((ContextMenuStrip)sender).Items.IndexOf(e.ClickedItem);
                if (i >= 0)
                {
                    this.currentName = i;
                    // Combines the new name with the path chosen earlier, so the two selections
                    // can be made in either order.
                    setPath(paths[this.currentPath] + "\\" + names[this.currentName]);
                }
            }
        }

        private void setPath(string sPath)
        {
            this.usf.textBox1.Text = sPath;
        }
    }
}
