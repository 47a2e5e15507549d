/*
 * Tree node for shape files, stored in the Shapes project folder with a .shp extension; its type
 * name is the constant Shapes, and GetFolderPath resolves that folder inside the open project.
 */
namespace NaviModel.ProjectTree
{
    public class ShapeManager : ProjectTreeManager
    {
        public new static string savefolder = "Shapes";

        public new static string fileExtension = ".shp";

        public static new string s_GetTypeName()
        {
            return "Shapes";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public ShapeManager() : base(savefolder)
        {
        }

        public static string GetFolderPath(bool create = true)
        {
            return GlobalSingleton.DataModel.GetProjectFolder(savefolder, create);
        }
    }
}
