namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Kept so the profiles folder of older project files (type name "Profiles") still loads; when such a
    /// project is opened its profiles move to the views (DataModel.update6) and the folder is dropped.
    /// </summary>
    public class obsolete_EProfiles : ENMSelectable
    {
        public static string s_GetTypeName()
        {
            return "Profiles";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
