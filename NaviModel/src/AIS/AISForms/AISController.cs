/*
 * Static menu handlers for AIS features: one makes sure a BuoyManager exists in the data model,
 * one starts creating a virtual buoy, and two flip static BuoyManager switches, but only when a
 * BuoyManager is already present.
 */
using SelroNor;
using NaviModel.AIS;
using Alvetro.Utils;
namespace NaviModel.AIS.AISForms
{
    class AISController : ENMSelectable
    {
        public static void s_onAIS(logWindowParams parameters)
        {
            GlobalSingleton.DataModel.GetManager<BuoyManager>(true);
        }
        public static void s_onAISTest(logWindowParams parameters)
        {
            if (GlobalSingleton.DataModel.getSelectable<BuoyManager>() != null)
            {
                // The flag is static, so flipping it affects every BuoyManager, not only the
                // instance found by the lookup.
                BuoyManager.TEST_FLAG = !BuoyManager.TEST_FLAG;
            }
        }
        public static void s_onVBTool(logWindowParams parameters)
        {
            GlobalSingleton.DataModel.onCreateNewVirtualBuoy();
        }
        public static void s_onAISFakeBuoy(logWindowParams parameters)
        {
            if (GlobalSingleton.DataModel.getSelectable<BuoyManager>() != null)
            {
                BuoyManager.CAN_CREATE_FAKE_BUOY = !BuoyManager.CAN_CREATE_FAKE_BUOY;
            }
        }
    }
}
