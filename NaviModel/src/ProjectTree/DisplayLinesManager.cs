/*
 * Groups display-line nodes in the project tree, saved under the "DisplayLines" project folder
 * with the .dis extension.
 */
namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Display lines belong to this manager
    /// </summary>
    public class DisplayLinesManager : ProjectTreeManager
    {
        public static string savefolder = "DisplayLines";
        public static string fileExtension = ".dis";
        public static string s_GetTypeName()
        {
            return "DisplayLines";
        }
        public override string GetTypeName()
        {
            return DisplayLinesManager.s_GetTypeName();
        }
        public DisplayLinesManager() : base(savefolder) { }
    }
}
