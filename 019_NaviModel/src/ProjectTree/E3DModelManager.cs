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
        /// Static, so callers can find the models folder without an instance. It uses the current
        /// project on GlobalSingleton.
        /// </summary>
        public static string GetFolderPath( bool create = true)
        {
            return GlobalSingleton.DataModel.GetProjectFolder(savefolder, create);
        }
        public override string GetTypeName()
        {
            return E3DModelManager.s_GetTypeName();
        }
        /// <summary>
        /// Compares GUID strings, so the argument must use the same format as Guid.ToString(). A
        /// blank argument returns null without searching.
        /// </summary>
        public NM3DObject GetObjectByGUID(string guid)
        {
            if (string.IsNullOrWhiteSpace(guid))
                return null;
            NM3DObject target = null;
            for (int i = 0; i < this.m_Children.Count; i++)
            {
                // The cast assumes that every child is an NM3DObject.
                NM3DObject m3ds = (NM3DObject)m_Children[i];
                if (m3ds.GUID.ToString() == guid)
                {
                    target = m3ds;
                    break;
                }
            }
            return target;
        }
        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            pf.hasVisible = false;
            pf.hasName = false;
        }
    }
}
