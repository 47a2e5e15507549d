namespace NaviModel
{
    /// <summary>
    /// Project-tree folder of the planned routes (NMRoute); DataModel.getRoutesFolder adds it to
    /// the project on first use.
    /// </summary>
    public class RoutesFolder : ProjectTree.ProjectTreeManager
    {
        public static string savefolder = "Routes";

        public RoutesFolder() : base(savefolder) { }

        public static string s_GetTypeName()
        {
            return "Routes";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
