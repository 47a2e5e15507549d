/*
 * Project tree manager for five-point items: supplies the "FivePoints" save folder to the base
 * class, the ".5pt" extension and its type name.
 */
using Alvetro.Utils;

namespace NaviModel.ProjectTree
{
    public class FivePointsManager : ProjectTreeManager
    {
        public static string savefolder = "FivePoints";
        public static string fileExtension = ".5pt";

        public static string s_GetTypeName() => "FivePoints";
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public FivePointsManager() : base(savefolder) { }
    }
}
