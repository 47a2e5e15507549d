/*
 * Form host that lets the user pick a download folder and a set of rows from a supplied file
 * table, then hands both back through the getters. ExposeGui binds the folder field by reference
 * and shows a read-only summary whose button opens a multi-select list. The click handler stores
 * the chosen row indices and rewrites the summary text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static SelroNor.AutoControl;
using Alvetro.Utils;



namespace NaviModel.AbsoluteOcean
{
    public class DownloadFilesUI : SelroNor.AutoForm.Host
    {
        private String destinationDirectory;
        private String fileSelectionMessage = "No files selected";
        private List<String> header = new List<string>();
        private List<List<string>> data = new List<List<string>>();
        private List<Int32> selection = new List<int>();

        public DownloadFilesUI(string destinationDirectory, List<string> header, List<List<string>> data)
        {
            // An empty directory becomes placeholder text, which GetSelectedDirectory returns as
            // is unless the user picks a folder.
            this.destinationDirectory = destinationDirectory == "" ? "No directory selected" : destinationDirectory;
            this.header = header;
            this.data = data;
        }

        public void ExposeGui(Handler v)
        {
            v.Folder("Download Directory", ref destinationDirectory);
            v.StringButtonsReadOnly("Files selection", new String[] { "..." }, () => fileSelectionMessage, (i) => onFileSelectClick(i), null, null, () => error);
        }

        private void onFileSelectClick(int i)
        {
            // The current selection is passed in again, and whatever list comes back replaces it,
            // even null.
            selection = EUtil.listSelectMultiple(header, data, "Select files for download", 2, ColumnHeaderAutoResizeStyle.None, null, selection, null, "");

            // A double check
            if (selection is null || selection.Count == 0)
            {
                fileSelectionMessage = "No files selected";
                return;
            }
            fileSelectionMessage = selection.Count.ToString() + " file(s) selected for download";
        }

        public List<int> GetSelectedFiles()
        {
            // Returns the same list instance the dialog produced, which may be null.
            return selection;
        }

        public String GetSelectedDirectory()
        {
            return destinationDirectory;
        }

        private static string error = String.Empty;
    }
}
