/*
 * Project tree manager for graphs stored as ".txt" files in the "Graphs" folder, with a static
 * helper to find that folder in the current project.
 */
using Alvetro.Utils;

namespace NaviModel.ProjectTree
{
    public class GraphsManager : ProjectTreeManager
    {
        public static string savefolder = "Graphs";
        public static string fileExtension = ".txt";

        public static string s_GetTypeName()
        {
            return "Graphs";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public GraphsManager() : base(savefolder) { }

        public static string GetFolderPath(bool create = true)
        {
            // The create flag is passed to GetProjectFolder, which by default is asked to create
            // the folder.
            return GlobalSingleton.DataModel.GetProjectFolder(savefolder,create);
        }
    }
}
