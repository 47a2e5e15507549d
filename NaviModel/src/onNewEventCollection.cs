/*
 * Lets the user start a new event collection, either blank or from an XML template found under the
 * program data folder. execute builds the command around the global DataModel and runs it. run
 * gathers the templates, asks the user to pick one, and then either has ProjectTree.EventManager
 * create an empty collection or hands the chosen template path to DataModel.OnDragDrop. When no
 * templates are found, including when the folder is missing, a blank collection is made without
 * asking.
 */
using SelroNor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Windows.Forms;
using ColumnHeaderAutoResizeStyle = System.Windows.Forms.ColumnHeaderAutoResizeStyle;

namespace NaviModel
{
    /// <summary>
    /// Create a new event collection
    /// </summary>
    public class onNewEventCollection
    {
        private DataModel dm = null;

        public static void execute()
        {
            onNewEventCollection cmd = new onNewEventCollection(GlobalSingleton.DataModel);
            cmd.run();
        }

        /// <summary>
        /// Create a new event collection
        /// </summary>
        private onNewEventCollection(DataModel dm)
        {
            this.dm = dm;
        }
        /// <summary>
        /// Execute
        /// </summary>
        private void run()
        {
            string[] templates = getTemplates();
            if (templates.Length == 0)
            {
                // With nothing to choose from, the selection dialog is skipped.
                createEmptyCollection();
                return;
            }
            int index = getTemplateIndexFromUser(templates);
            // A negative index leaves everything unchanged.
            if (index < 0)
                return;

            if (index == 0)
            {
                createEmptyCollection();
                return;
            }
            else
            {
                // Row 0 of the dialog is Blank, so row n maps to templates[n - 1]; with two
                // templates, choosing row 2 opens templates[1].
                string s = templates[index - 1];
                dm.OnDragDrop(s, false);
            }
        }

        /// <summary>
        /// Select template
        /// </summary>
        static private int getTemplateIndexFromUser(string[] files)
        {
            List<string> headers = new List<string>();
            List<List<string>> items = new List<List<string>>();
            headers.Add("Template");
            List<string> l2 = new List<string>();
            l2.Add("Blank");
            items.Add(l2);
            foreach (string file in files)
            {
                // Only the file name is shown, so templates with the same name in different
                // subfolders look alike, though their rows still map to distinct paths.
                string name = Path.GetFileName(file);
                List<string> l1 = new List<string>();
                l1.Add(name);
                items.Add(l1);
            }

            int index = Alvetro.Utils.EUtil.listSelect(
                headers,
                items,
                "Select template",
                -1,
                ColumnHeaderAutoResizeStyle.ColumnContent
                );
            return index;
        }
        /// <summary>
        /// Find templates
        /// </summary>
        private string[] getTemplates()
        {
            try
            {
                string templateDir = Alvetro.Utils.EUtil.GetProgramDataFolder() + @"\Event Collection Templates";
                if (!Directory.Exists(templateDir))
                {
                    // A missing folder is turned into an exception, so it gets the same warning,
                    // logging and empty result as any other failure.
                    throw new Exception("Template directory " + templateDir + " does not exist.");
                }
                // Searches subfolders too and sorts by full path, so the dialog order is stable
                // between runs.
                string[] s = Directory.GetFiles(templateDir, "*.xml", SearchOption.AllDirectories)
                    .OrderBy(x => x).ToArray();
                return s;
            }
            catch (Exception ex)
            {
                string errorMessage = "168452 Error getting templates. " + ex.Message + " Creating a new empty collection.";
                Alvetro.Utils.EMessageBox.ShowWarning(
                    errorMessage,
                    "New Event Collection"
                    );
                GlobalSingleton.LogError(errorMessage);
            }
            // Reached only after a failure; the empty array makes run create a blank collection.
            return new string[0];
        }

        private void createEmptyCollection()
        {
            ProjectTree.EventManager.onNewEventCollection();
        }
    }
}
