/*
 * Tree node for profile files, kept in the Profiles project folder with an .xml extension, with
 * GetFolderPath resolving that folder inside the open project.
 */
namespace NaviModel.ProjectTree
{
    public class ProfilesManager : ProjectTreeManager
    {
        public new static string savefolder = "Profiles";
        public static new string fileExtension = ".xml";

        public ProfilesManager() : base(savefolder)
        {
        }

        public static string GetFolderPath(bool create = true)
        {
            return GlobalSingleton.DataModel.GetProjectFolder(savefolder, create);
        }
    }
}
