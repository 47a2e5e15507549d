/*
 * Project-tree manager for waterfall items, saved under the project's "Waterfalls" folder;
 * GetFolderPath resolves that folder through the global data model, passing the create flag on.
 */
using NaviModel.ProjectTree;

namespace NaviModel.ProjectTree
{
    public class WaterfallManager : ProjectTreeManager
    {
        public static string savefolder = "Waterfalls";
        public static string fileExtension = ".waterfall";
        public static string s_GetTypeName()
        {
            return "Waterfalls";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public WaterfallManager()
            :base(savefolder)
        {

        }

        public static string GetFolderPath(bool create=true)
        {
            return GlobalSingleton.DataModel.GetProjectFolder(savefolder, create);
        }
    }
}
