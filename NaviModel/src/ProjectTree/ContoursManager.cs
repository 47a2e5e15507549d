/*
 * Groups contour nodes in the project tree; the base receives the "Contours" save folder, and
 * contour files use the .nmc extension.
 */
using System.Linq.Expressions;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Contours belong to this manager
    /// </summary>
    public class ContoursManager : ProjectTreeManager
    {
        public static string savefolder = "Contours";
        public static string fileExtension = ".nmc";
        public static string s_GetTypeName()
        {
            return "Contours";
        }
        public override string GetTypeName()
        {
            return ContoursManager.s_GetTypeName();
        }
        public ContoursManager() : base(savefolder) { }
    }
}
