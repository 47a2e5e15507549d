/*
 * Gets the NMSVProfileManager from the global data model and calls its Select method, passing the
 * manager itself as the ESelectable.
 */
using SelroNor;

namespace NaviModel.SVProfiles
{
    public class SVProfileManager
    {
        public static void s_onSVProfileManager()
        {
            NMSVProfileManager manager = GlobalSingleton.DataModel.GetManager<NMSVProfileManager>(true);
            manager.Select((ESelectable)manager);
        }
    }
}
