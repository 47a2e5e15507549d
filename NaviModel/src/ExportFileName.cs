/*
 * Turns a file-name template into full export paths. Tag keys such as <NAME> and <PROJECT> are
 * replaced with values, the extension is ensured, the name is made legal, and the result is
 * combined with the folder from an embedded ExportFolderUI. When unique names are requested, each
 * returned path is remembered so that a later request cannot return the same path. ExposeGui shows
 * the template with a menu that appends tags or swaps in a preset, followed by the folder
 * controls.
 */
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace NaviModel
{
    public class ExportFileName : Host
    {
        //make instance of object here
        ExportFolderUI fff = new ExportFolderUI();

        //what you want exported to file name
        string filename = "<NAME>";


        //tags - that you can substitute into the filename
        List<string> tags = new List<string>();

        //like favorites
        List<string> presets = new List<string>();
        /// <summary>
        /// Paths this instance has already returned; only unique-name requests add to it.
        /// </summary>
        FileList filesGiven = new FileList();

        /// <summary>
        /// Supplies the error text shown beside the name field; the default reports no error.
        /// </summary>
        public Func<string> getError = () => null;
        public ExportFileName()
        {

            //give default tags (located in start/top/middle/end of populated list)
            tags = new List<string>() {
                "<PROJECT>",
                "<NAME>"};
        }

        /// <summary>
        /// Splits a full path: the file part becomes the template and the directory becomes the
        /// folder.
        /// </summary>
        public ExportFileName(string exportFileName)
        {

            //give default tags (located in start/top/middle/end of populated list)
            tags = new List<string>() {
                "<PROJECT>",
                "<NAME>"};
            filename = Path.GetFileName(exportFileName);
            fff.setFolder(Path.GetDirectoryName(exportFileName));

        }

        /// <summary>
        /// Keeps the caller's list references, so later changes to those lists show in the next
        /// menu.
        /// </summary>
        public void setOptions(List<string> tags, List<string> presets, string defaultfilename)
        {
            this.tags = tags;
            this.presets = presets;
            this.filename = defaultfilename;
        }

        //function to expose gui for auto control to the form
        public void ExposeGui(Handler v)
        {

            v.Separator("fvg");
            v.String("Name", ref filename, getError())
                    .button("...", onClickName);

            fff.ExposeGui(v);
        }


        public string getFn(ESelectable host, string extension, bool useUniqueFileName)
        {

            return getFn(host.GetLabel(), extension, useUniqueFileName);

        }

        public string getFn(ESelectable host, string extension)
        {
            return getFn(host, extension, true);
        }

        /// <summary>
        /// The project tag falls back to "?" when there is no data model or no project name.
        /// </summary>
        public string getFn(string label, string extension, bool useUniqueFileName)
        {
            var tags = new Dictionary<string, string>();

            tags["<NAME>"] = label;
            tags["<PROJECT>"] = GlobalSingleton.DataModel?.GetProjectName() ?? "?";
            return getFn(tags, extension, useUniqueFileName);
        }


        //create filename
        public string getFn(Dictionary<string, string> tags, string extension, bool useUniqueFileName)
        {
            // Every key is replaced wherever it occurs. For example, template "<PROJECT>_<NAME>"
            // with project P1 and label L1 gives P1_L1 before the extension is ensured.
            string fn = filename;
            foreach (var t in tags)
            {
                var tag = t.Key;
                var value = t.Value;
                fn = fn.Replace(tag, value);
            }

            fn = fn.ensureExtension(extension);
            fn = EUtil.GetLegalFileName(fn);

            string fp = Path.Combine(getFolder(), fn);
            if (useUniqueFileName)
            {
                fp = fp.getUniqueFilename(filesGiven.FileExists);//use delegate to check files already given to exporter
                // Recording the path makes a second call with the same label return a different
                // name.
                filesGiven.v.Add(fp);
            }
            return fp;

        }



        //Name click
        private void onClickName(string obj)
        {
            var menu = new System.Windows.Forms.ContextMenuStrip();
            // Tags get a leading "+" so that nameitemclick can tell them apart from presets.
            for (int i = 0; i < tags.Count; i++)
            {
                menu.Items.Add("+" + (tags[i])).Click += nameitemclick;
            }
            if (presets.Count > 0)
            {

                menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                for (int i = 0; i < presets.Count; i++)
                {
                    menu.Items.Add(presets[i]).Click += nameitemclick;
                }
            }

            //open the right-click menu
            menu.Show(System.Windows.Forms.Cursor.Position);


        }

        private void nameitemclick(object sender, EventArgs e)
        {
            var item = (System.Windows.Forms.ToolStripMenuItem)sender;
            var t = item.Text;

            // A tag is appended at the end, so "<PROJECT>" plus "+<NAME>" gives "<PROJECT><NAME>".
            // Any other entry replaces the whole name. A preset that starts with "+" would be
            // treated as a tag.
            if (t.StartsWith("+"))
            {
                filename = filename + t.Substring(1);
                //it is a tag, so append it to the existing name
            }
            else
            {
                filename = item.Text;
            }

            return;

        }



        //get
        public string getFolder()
        {
            return fff.getFolder();
        }


        /// <summary>
        /// Wraps the list so its lookup can be passed as the existence check; matching uses exact,
        /// case-sensitive strings.
        /// </summary>
        private class FileList
        {
            public List<string> v = new List<string>();
            public bool FileExists(string fn) => v.Contains(fn);
        }

    }
}
