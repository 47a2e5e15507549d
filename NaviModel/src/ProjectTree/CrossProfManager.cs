/*
 * Groups cross-profile nodes in the project tree, saved under the "CrossProfiles" project folder
 * passed to the base constructor.
 */
namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Cross profiles belong to this manager
    /// </summary>
    public class CrossProfManager : ProjectTreeManager
    {
        public static string s_GetTypeName()
        {
            return "CrossProfiles";
        }
        public override string GetTypeName()
        {
            return CrossProfManager.s_GetTypeName();
        }
        public static string savefolder = "CrossProfiles";
        public CrossProfManager() : base(savefolder) { }
    }
}
