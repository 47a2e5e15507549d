/*
 * Project tree manager for images in the "Images" folder, with type name "ImagesManager" and
 * sub-node grouping turned on.
 */
using Alvetro.Utils;

namespace NaviModel.ProjectTree
{
    public class ImagesManager : ProjectTreeManager
    {
        public static string savefolder = "Images";

        public static string s_GetTypeName()
        {
            return "ImagesManager";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public ImagesManager() : base(savefolder) { }

        /// <summary>
        /// Returning true enables grouping of this manager's sub-nodes in the base class.
        /// </summary>
        protected override bool canGroupSubNodes()
        {
            return true;
        }
    }
}
