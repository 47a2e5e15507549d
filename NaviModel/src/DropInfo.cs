/*
 * Carries the dropped files and the userDrop flag to each drop handler.
 */
using System.Collections.Generic;

namespace NaviModel
{
    public class DropInfo
    {
        public readonly List<EFileInfo> Files;
        public bool userDrop;

        public DropInfo(List<EFileInfo> files, bool userDrop=false)
        {
            Files = files;
            this.userDrop = userDrop;
        }
    }
}
