/*
 * Declares a public class whose one static check simply returns true.
 */
namespace NaviModel
{
    public class NavipacRemoteQuickTest
    {

        public static bool FilterManagersThatNoNeedToSyncFromMasterProjectFile()
        {
            return true;
        }

    }
}
