namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Project-tree folder of the background maps (NMBackgroundMap), saved under "Maps" with the extension ".bgmap".
    /// </summary>
    public class MapsManager : ProjectTreeManager
    {
        public static string savefolder = "Maps";
        public static string fileExtension = ".bgmap";

        public MapsManager() : base(savefolder) { }

        public static string s_GetTypeName()
        {
            return "Maps";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
