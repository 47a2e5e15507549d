/*
 * Keeps the dropped folder and file paths and, when the option labelled "Video" is executed, hands
 * each path in list order to the streaming manager's OnAddVideosFromFileOrFolder. An empty list
 * adds nothing.
 */
using System;
using static NaviModel.DropGeneration2_jek;
using System.Collections.Generic;

namespace NaviModel.VideoDisplay
{
    public class AddVideoOptionFromDragAndDrop : DropOption
    {
        List<String> folderList;
        public AddVideoOptionFromDragAndDrop(List<String> folderList)
        {
            this.folderList = folderList;
        }

        public override string getDescription()
        {
            return "Video";
        }

        public override void executeOption()
        {
            var camerasManager = GlobalSingleton.DataModel.GetGStreamingManager(true);
            foreach(var folder in folderList)
            {
                camerasManager.OnAddVideosFromFileOrFolder(folder);
            }
        }
    }
}
