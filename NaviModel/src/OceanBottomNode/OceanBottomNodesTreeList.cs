namespace NaviModel.OceanBottomNode
{
    /// <summary>
    /// The project's folder of ocean bottom node database clients (created with the first client).
    /// </summary>
    public class OceanBottomNodesTreeList : ENMSelectable
    {
        public OceanBottomNodesTreeList()
        {
            EModel.Name = "Ocean Bottom Nodes";
        }

        public static string s_GetTypeName()
        {
            return "OceanBottomNodesTreeList";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
