using System.Collections.Generic;
using Alvetro.Utils;
using NaviModel.ProjectStyles;

namespace NaviModel
{
    class NMPaletteDragDrop
    {
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            List<EFileInfo> fns = new List<EFileInfo>(); 
            foreach (var fn in di.Files)
            {
                // Only ASCII files with a .pal extension are accepted, compared case-sensitively.
                if (fn.FileExtension == ".pal" && fn.IsAscii)
                    fns.Add(fn);
            }
            da.Add(fns, "Palette", onDropFiles);
        }
        private static void onDropFiles(IEnumerable<EFileInfo> v)
        {
            foreach (var s in v)
            {
                ProjectStyle ps = GlobalSingleton.DataModel.ProjectStyle;
                //The file should always be copied on thread, because everyone should be able to load them. However, there are currently no options on how to add a palette on threads so we also copy on the project style.
                EUtil.copy(s.fn, EUtil.GetProgramDataFolder() + "\\Palettes");
                // Copied both to the shared program-data palette folder and to the project style's
                // palette folder.
                EUtil.copy(s.fn, ps.getPalettesDir());
            }
        }
    }
}
