/*
 * Groups 3D models saved under the "Models" project folder and finds them by GUID or by a
 * slash-separated path through their node trees. Lookups scan the children in order and return the
 * first match, or null.
 */
using System.Linq;
namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Model3DS belong to this manager
    /// </summary>
    public class E3DModelManager : ProjectTreeManager
    {


        public static string savefolder = "Models";
        public static string s_GetTypeName()
        {
            return "ModelManager";
        }
        public E3DModelManager() : base(savefolder) { }
        /// <summary>
        /// Static, so other code can reach the models folder without a manager instance; create is
        /// passed through to the project folder lookup.
        /// </summary>
        public static string GetFolderPath( bool create = true)
        {
            return GlobalSingleton.DataModel.GetProjectFolder(savefolder, create);
        }
        public override string GetTypeName()
        {
            return E3DModelManager.s_GetTypeName();
        }
        public NM3DObject GetObjectByGUID(string guid)
        {
            // Null, empty or whitespace GUIDs return null without scanning.
            if (string.IsNullOrWhiteSpace(guid))
                return null;
            NM3DObject target = null;
            for (int i = 0; i < this.m_Children.Count; i++)
            {
                NM3DObject m3ds = (NM3DObject)m_Children[i];
                // Compares the GUID's string form, so the argument must use the same format that
                // GUID.ToString produces.
                if (m3ds.GUID.ToString() == guid)
                {
                    target = m3ds;
                    break;
                }
            }
            return target;
        }
        /// <summary>
        /// A model node by its path "model/node/child/...": the model by label, then the node names
        /// down its node tree. Null when a step is not found.
        /// </summary>
        public ENMSelectable GetChild(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string[] parts = path.Split('/');
            ENMSelectable current = m_Children.OfType<NM3DObject>().FirstOrDefault(o => o.GetLabel() == parts[0]);
            // The node names live under the model's first NodeList child, so one step down is
            // taken before the name loop. Example: "Ship/Hull/Deck" finds model "Ship", its node
            // list, node "Hull", then "Deck" below it; "Ship" alone returns the model itself.
            if (current != null && parts.Length > 1)
                current = current.m_Children.OfType<NM3DObject.NodeList>().FirstOrDefault();
            for (int i = 1; i < parts.Length && current != null; i++)
                current = current.m_Children.OfType<NM3DObject.NM3DNode>().FirstOrDefault(n => n.GetLabel() == parts[i]);
            return current;
        }
        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            // Both the visibility and the name properties are hidden for this manager node.
            pf.hasVisible = false;
            pf.hasName = false;
        }
    }
}
