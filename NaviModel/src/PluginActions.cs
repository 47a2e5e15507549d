/*
 * Static hooks that a plugin assigns to supply outline creation and measuring.
 * `everything_wired_up` returns true only when every public field is static and has been assigned
 * a non-null value.
 */
using System;

namespace NaviModel
{
    public class PluginActions
    {
        public static Action<Alvetro.Common.DTM.NaviModelBaseDB, Alvetro.MGeodesy.SimpleGeodesy> onCreateOutlineOfFiles;
        public static Action<NaviModel.DBSurvey> onCreateOutline;
        public static Action<NaviModel.DBSurveyFile, Alvetro.MGeodesy.SimpleGeodesy> onCreateOutlineOfFile;
        public static Action onRbMeasure;
        public static Func<bool> isRbMeasureRunning;


        internal static bool everything_wired_up()
        {
            Type self = typeof(PluginActions);

            bool v = true;
            foreach (var field in self.GetFields())
            {
                v &= field.IsStatic;
                v &= field.GetValue(null) != null;
            }
            return v;
        }
    }
}
