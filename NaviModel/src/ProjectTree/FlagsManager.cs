/*
 * Project tree manager for flag profiles: passes the "FlagProfiles" folder to the base constructor
 * and reports the same text as type name, with ".c5p" files.
 */
using Alvetro.Utils;

namespace NaviModel.ProjectTree
{
    public class FlagsManager : ProjectTreeManager
    {
        public static string savefolder = "FlagProfiles";
        public static string fileExtension = ".c5p";

        public static string s_GetTypeName() => "FlagProfiles";
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public FlagsManager() : base(savefolder) { }
    }
}
