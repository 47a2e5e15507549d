using static SelroNor.AutoForm;
using Alvetro.Utils;
using System;

namespace NaviModel
{
    /// <summary>
    /// Folder field backed by an alias library; the field may hold an alias that getFolder maps to
    /// a real path.
    /// </summary>
    public class FolderUI : Host
    {
        string folder;//get from outside

        AliasLibrary alib = new AliasLibrary();
        /// <summary>
        /// The library passed in replaces the default one created at the field, and its first alias
        /// becomes the starting folder.
        /// </summary>
        public FolderUI(AliasLibrary a)//needs an alibrary to get default folder path. Expects to get is from outside - e.g. saved with export properties - some save/load mechnism that serializes values

        {
            alib = a;
            folder = a.firstAlias();

        }
        public void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            v.String("Folder", ref folder).button("...", onClickFolder);
        }

        private void onClickFolder(string obj)
        {
            //Show folder popups:
            var folderMenu = new System.Windows.Forms.ContextMenuStrip();
            var presets = alib.iterateAliases();
            foreach (var pre in presets)
            {
                // Every alias becomes a menu entry; clicking one stores the alias text, not the
                // resolved path.
                folderMenu.Items.Add(pre).Click += folderclick;
            }
            folderMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            folderMenu.Items.Add("Browse...").Click += browseclick;
            folderMenu.Items.Add("Explore...").Click += exploreclick;

            folderMenu.Show(System.Windows.Forms.Cursor.Position);
        }


        private void folderclick(object sender, System.EventArgs e)
        {
            var menu = (System.Windows.Forms.ToolStripMenuItem)sender;
            folder = menu.Text;
        }

        private void browseclick(object sender, System.EventArgs e)
        {
            var dir = Alvetro.Utils.EUtil.getFolderFromUser(getFolder());
            if (dir == null)
            {
                // Null means the dialog was cancelled, so the folder is left unchanged.
                return;
            }
            folder = dir;

        }

        private void exploreclick(object sender, System.EventArgs e)
        {
            Alvetro.Utils.EUtil.OpenFolder(getFolder());
        }


        //get
        public string getFolder()
        {
            // Browse and Explore both start from this resolved path rather than from the raw field
            // text.
            return alib.getReal(folder);//translate alias to real using alibrary, which has list of all alias

        }
    }
}
