/*
 * Supplies ListWindow with a one-column list of folder paths, accepts a typed entry only when
 * Directory.Exists finds it, and keeps the edited list handed back on OK.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Alvetro.Utils
{
    public class FolderList : ListWindow.ListsItems
    {
        public List<string> folders = new List<string>();
        public override void SetElements(List<string> vData)
        {
            folders = vData;
        }
        public override void GetHeaders(ref List<string> v)
        {
            v.Add("Folders");
        }
        public override void GetElements(ref List<string> v)
        {
            // Hands out the stored list itself rather than a copy, so the caller's variable ends
            // up referring to folders.
            v = folders;
        }
        public override Boolean ParseEntry(String sEntry, out String sError)
        {
            sError = "";
            Boolean bValid = Directory.Exists(sEntry);
            if (!bValid) sError = "Directory do not exist.";
            return bValid;
        }
    }
}
