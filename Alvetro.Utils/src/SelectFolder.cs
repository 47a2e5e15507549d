/*
 * Lets the user pick a folder either from a remembered list or through a browse dialog, and keeps
 * up to ten recent folders under a key in Recent as one '|'-joined string. The constructor starts
 * from the newest remembered folder or else the given default. onClick shows a menu of remembered
 * folders with a Browse entry, or goes straight to browsing when there is nothing remembered. Each
 * successful choice updates the current folder and fires the callback, but the stored list is
 * rewritten only when saveRecent is called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.IO;

namespace Alvetro.Utils
{
    public class SelectFolder
    {
        /// <summary>
        /// When null, no recent list is read or saved, and onClick always goes straight to
        /// browsing.
        /// </summary>
        string recentkey;

        string currentFolder;
        Action onFolderSelected;

        public SelectFolder(string recentkey, string defaultValue, Action onFolderSelected)
        {
            this.recentkey = recentkey;
            this.onFolderSelected = onFolderSelected;

            // The first entry is the newest saved folder, because saveRecent puts the current
            // folder at the front.
            List<string> folders = getRecentFolders();

            if (folders.Count > 0)
                this.currentFolder = folders[0];
            else
                this.currentFolder = defaultValue;
        }

        public string Folder
        {
            // Setting the folder neither fires the callback nor adds it to the recent list.
            set
            {
                currentFolder = value;
            }
            get
            {
                return currentFolder;
            }
        }

        public void onClick(Control c)
        {
            if (recentkey == null)
            {
                openFolderSelect();
                return;
            }

            List<string> lst = getRecentFolders();
            if (lst.Count == 0)
            {
                openFolderSelect();
                return;
            }

            ContextMenuStrip menu = new ContextMenuStrip();

            for (int i = 0; i < lst.Count; i++)
            {
                menu.Items.Add(lst[i]).Click += dirItemClick;
            }
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Browse...").Click += browseItemClicked;
            // The menu opens at the control's right edge, level with its top.
            menu.Show(c, new Point(c.Width, 0));
        }

        private void browseItemClicked(object sender, EventArgs e)
        {
            openFolderSelect();
        }

        private void dirItemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;

            // The menu item's text is the stored path itself, so it becomes the current folder
            // unchanged.
            currentFolder = item.Text;

            onFolderSelected.Invoke();
        }

        private void openFolderSelect()
        {
            string res = EUtil.getFolderFromUser(this.Folder);
            // A null result keeps the current folder and fires no callback.
            if (res == null)
                return;

            currentFolder = res;
            onFolderSelected.Invoke();
        }

        List<string> getRecentFolders()
        {
            List<string> lst = new List<string>();
            if (recentkey == null)
                return lst;

            string res = Recent.getString(recentkey, "");
            if (res == null || res == "")
                return lst;

            lst = new List<string>(res.Split('|'));
            return lst;
        }

        public void saveRecent()
        {
            // A folder that no longer exists is not saved, and the stored list is left as it was.
            if (!Directory.Exists(currentFolder))
                return;

            if (recentkey == null)
                return;
            //save the folder
            List<string> lst = new List<string>();

            lst.Add(currentFolder);

            // List.Remove drops the first match, so the current folder appears once at the front;
            // for example, stored A|B|C with current B saves B|A|C.
            List<string> folds = getRecentFolders();

            //remove this one if it exists
            folds.Remove(currentFolder);
            // add the rest
            lst.AddRange(folds);

            //remove items above 10
            while (lst.Count > 10)
                lst.RemoveAt(10);

            // Entries are joined with '|' to match the split in getRecentFolders.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < lst.Count; i++)
            {
                if (sb.Length > 0)
                    sb.Append('|');

                sb.Append(lst[i]);
            }

            Recent.setString(recentkey, sb.ToString());
        }
    }
    
}
