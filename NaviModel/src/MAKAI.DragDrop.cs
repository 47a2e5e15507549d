/*
 * Offers dropped files to the Makai cable loader: each existing ASCII file whose first line starts
 * with "$MOECS," is collected under one "Load Makai lines" action, and running that action loads
 * every such file into its own new cable added to the project.
 */
using System;
using System.Collections.Generic;

namespace NaviModel
{
    class MakaiDragDrop
    {
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            List<EFileInfo> fns = new List<EFileInfo>(); 
            foreach (var fn in di.Files)
            {
                if (!fn.Exists)
                    continue;
                if (fn.IsAscii && fn.FirstLine.StartsWith("$MOECS,"))
                    fns.Add(fn);
            }
            da.Add(fns, "Load Makai lines", onDropFiles);
        }

        private static void onDropFiles(IEnumerable<EFileInfo> v)
        {
            foreach (var s in v)
            {
                var nm = new NMMakaiCable();
                nm.load(s.fn);
                nm.addToProject();
            }
        }
    }
}
