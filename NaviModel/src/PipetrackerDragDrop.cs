/*
 * Decides which dropped files go to pipetracker loading: existing text files ending in .pip or
 * .nep and existing binary files ending in .pt. The accepted files are offered as one
 * "Pipetracker" drop action whose handler passes their names to PipetrackerManager.LoadFiles.
 */
using CaltaTec;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    internal class PipetrackerDragDrop
    {
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            var plstEfiInfo = new List<EFileInfo>();

            foreach (var k in di.Files)
            {
                if (k.Exists)
                {
                    if (k.IsAscii)
                    {
                        if (k.FileExtension == ".pip")
                            plstEfiInfo.Add(k);
                        if (k.FileExtension == ".nep")
                            plstEfiInfo.Add(k);
                    }
                    else
                    {
                        if (k.FileExtension == ".pt")
                            plstEfiInfo.Add(k);
                    }
                }

            }


            // The action is added even when no file qualified, with an empty list.
            da.Add(plstEfiInfo, "Pipetracker", onDropFiles, null);

        }

        private static void onDropFiles(IEnumerable<EFileInfo> v)
        {
            PipetrackerManager.LoadFiles(v.Select(k => k.fn).ToList());
        }
    }
}
