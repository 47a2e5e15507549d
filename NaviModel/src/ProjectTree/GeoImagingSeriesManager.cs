/*
 * Project tree manager for geo image series, stored under "Images Series (Geo)" with the type name
 * "GeoImaging".
 */
using Alvetro.Utils;

namespace NaviModel.ProjectTree
{
    public class GeoImagingSeriesManager : ProjectTreeManager
    {
        public static string savefolder = "Images Series (Geo)";

        /// <summary>
        /// Declared with new, so it hides a static member of the same name in the base class.
        /// </summary>
        public static new string s_GetTypeName()
        {
            return "GeoImaging";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public GeoImagingSeriesManager() : base(savefolder) { }
    }
}
