/*
 * Project tree manager for general polylines: uses the "GeneralPolylines" save folder and type
 * name, and declares ".pol" as the file extension.
 */
using Alvetro.Utils;

namespace NaviModel.ProjectTree
{
    public class GeneralPolylineManager : ProjectTreeManager
    {
        public static string savefolder = "GeneralPolylines";
        public static string fileExtension = ".pol";

        public static string s_GetTypeName()
        {
            return "GeneralPolylines";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public GeneralPolylineManager() : base(savefolder) { }
    }
}
