/*
 * Offers an "Import" drop action for dropped .csv or .txt files that report a CSV-style layout.
 * Choosing the action hands their file names to the data model's ASCII import form.
 */
using System.Collections.Generic;
using System.Linq;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel.BehindTheScene
{
    class ImportDropOptions
    {
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            List<EFileInfo> vOpenForces = new List<EFileInfo>();
            foreach (EFileInfo efi in di.Files)
            {
                // Both conditions must hold: the extension alone is not enough, and a CSV-style
                // file with another extension is ignored.
                if (efi.FileExtension == ".csv" || efi.FileExtension == ".txt")
                {
                    if (efi.IsCsvStyle)
                        vOpenForces.Add(efi);
                }
            }
            da.Add(vOpenForces, "Import", onImport);
        }

        static void onImport(IEnumerable<EFileInfo> v)
        {
            var v1 = v.Select(k => k.fn).ToList();
            GlobalSingleton.DataModel.OpenAsciiImportForm(v1);
        }
    }
}
