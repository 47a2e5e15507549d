/*
 * Groups drawing nodes saved under the "Drawings" project folder and blocks deletion while any of
 * its drawings refuses it.
 */
namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Drawings belong to this manager
    /// </summary>
    public class DrawingManager : ProjectTreeManager
    {
        public static string savefolder = "Drawings";
        public static string s_GetTypeName()
        {
            return "Drawings";
        }
        public override string GetTypeName()
        {
            return DrawingManager.s_GetTypeName();
        }
        public DrawingManager() : base(savefolder) { }

        /// <summary>
        /// Every child is cast to DrawingStructure.Drawing; the first one that cannot be deleted
        /// vetoes. With no children the result is true.
        /// </summary>
        public override bool canBeDeleted()
        {
            foreach (var o in m_Children)
            {
                if (!((DrawingStructure.Drawing)o).canBeDeleted())
                    return false;
            }
            return true;
        }
    }
}
