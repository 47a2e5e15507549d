namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Project-tree folder of the level adjusters (LevelAdjusterNode), saved under "LevelAdjusters" with the extension ".lad".
    /// </summary>
    public class LevelAdjustersManager : ProjectTreeManager
    {
        public static string savefolder = "LevelAdjusters";
        public static string fileExtension = ".lad";

        public LevelAdjustersManager() : base(savefolder) { }

        public static string s_GetTypeName()
        {
            return "LevelAdjusters";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
