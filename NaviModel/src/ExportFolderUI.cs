/*
 * Holds the export folder as text that may contain the <EXPORT_FOLDER> tag, which is resolved to
 * the data model's export path only when getFolder is called. The button next to the Folder field
 * opens a menu that can restore the tag, browse for a folder starting from the resolved path, or
 * open that path.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel
{
    public class ExportFolderUI : Host
    {
        //export folder looks for premade tags/settings
        string folder = "<EXPORT_FOLDER>";
        public void ExposeGui(Handler v)
        {
            v.String("Folder", ref folder).button("...", onClickFolder);
        }

        private void onClickFolder(string obj)
        {

            var presets = new List<string>();//either tags or non-existing presets

            //gather pre-set alternatives
            presets.Add("<EXPORT_FOLDER>");


            //Show folder popups:
            var folderMenu = new ContextMenuStrip();
            for (int i = 0; i < presets.Count; i++)
            {
                folderMenu.Items.Add(presets[i]).Click += folderclick;
            }
            folderMenu.Items.Add(new ToolStripSeparator());
            folderMenu.Items.Add("Browse...").Click += browseclick;
            folderMenu.Items.Add("Explore...").Click += exploreclick;

            folderMenu.Show(System.Windows.Forms.Cursor.Position);
        }

        private void folderclick(object sender, System.EventArgs e)
        {
            var menu = (ToolStripMenuItem)sender;
            folder = menu.Text;
        }

        private void browseclick(object sender, System.EventArgs e)
        {
            // A null result keeps the current folder.
            var dir = Alvetro.Utils.EUtil.getFolderFromUser(getFolder());
            if (dir == null)
            {
                return;
            }
            folder = dir;

        }

        private void exploreclick(object sender, System.EventArgs e)
        {
            Alvetro.Utils.EUtil.OpenFolder(getFolder());
        }


        //get//set
        public string getFolder()
        {
            var f = folder;

            // The export path is read only when the tag is present, so a literal folder set by
            // setFolder never touches the data model.
            f = replace(f, "<EXPORT_FOLDER>", () => GlobalSingleton.DataModel.ExportPath);



            return f;
        }

        /// <summary>
        /// Stored as given, with no tag check or resolution.
        /// </summary>
        public void setFolder(string folder) => this.folder = folder;




        //utils
        private string replace(string s, string tag, System.Func<string> getValue)
        {
            if (!s.Contains(tag))
            {
                return s;
            }
            return s.Replace(tag, getValue());
        }
    }
}
