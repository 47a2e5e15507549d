namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Project-tree folder of the child memory point clouds (MemoryPointCloud), saved under "MemPointClouds" with the extension ".mpc".
    /// </summary>
    public class MemPontcloudsManager : ProjectTreeManager
    {
        public static string savefolder = "MemPointClouds";
        public static string fileExtension = ".mpc";

        public MemPontcloudsManager() : base(savefolder) { }

        public static string s_GetTypeName()
        {
            return "MemPointClouds";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
