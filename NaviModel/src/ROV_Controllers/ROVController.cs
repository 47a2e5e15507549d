using NaviModel;
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.BLUEROVPROTOCOL;
using NaviModel.ROV_Protocols.ROV_Simulator;
using NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender;

namespace NaviModel.ROV_Controllers
{
    /// <summary>
    /// Menu action handlers for starting an ROV connection; each start handler allows only one
    /// vehicle of its kind and returns early when one already exists.
    /// </summary>
    class ROVController : ENMSelectable
    {
        /// <summary>
        /// Only looks up the current ROV and discards the result, so this action starts nothing.
        /// </summary>
        public static void s_onValor(logWindowParams parameters)
        {
            GlobalSingleton.DataModel.getSelectable<ROV>();

        }
        public static void s_onB0l0u0e0RfOfV(logWindowParams parameters)
        {
            // Retrieve the ROV instance
            var selectable = GlobalSingleton.DataModel.getSelectable<ROV>();
            // Any existing ROV of any kind blocks creating another one, not just another BlueROV.
            if (selectable != null) // Already created
                return;

            // Create since it is not existing
            var rov = GlobalSingleton.DataModel.GetManager<BlueROV>(true);
            // Setup runs in this order on each new manager: pin windows, then setup, then
            // components.
            rov.OpenToolWindows();
            rov.InitializeSetup();
            rov.InitializeComponents(false);
        }

        public static void s_onSimulator(logWindowParams parameters)
        {
            // Retrieve the ROV instance
            var selectable = GlobalSingleton.DataModel.getSelectable<ROV>();
            if (selectable != null) // Already created
                return;

            // Create since it is not existing
            var rov = GlobalSingleton.DataModel.GetManager<Simulator>(true);
            rov.OpenToolWindows();
            rov.InitializeSetup();
            rov.InitializeComponents(false);
        }

        /// <summary>
        /// Like the other lookup-only handlers, this changes no state.
        /// </summary>
        public static void s_onPffrffo014(logWindowParams paramters)
        {
            GlobalSingleton.DataModel.getSelectable<ROV>();
        }

        public static void s_onPro5(logWindowParams parameters)
        {
            GlobalSingleton.DataModel.getSelectable<ROV>();
        }
        public static void s_onVRDefender(logWindowParams parameters)
        {
            // Create new manager instance if non is exisiting
            if (GlobalSingleton.DataModel.getSelectable<VideoRayDefender>() != null) return; // Does not support mutilple at the moment

            var videoRayManager = GlobalSingleton.DataModel.GetManager<VideoRayDefender>(true);
            videoRayManager.OpenToolWindows();
            videoRayManager.InitializeSetup();
            videoRayManager.InitializeComponents(false);
        }

        public static void s_onROVSim(logWindowParams parameters)
        {
            // Create new manager instance if non is exisiting
            if (GlobalSingleton.DataModel.getSelectable<Simulator>() != null) return; // Does not support mutilple at the moment
            // Unlike the simulator menu action above, this path skips pin windows and setup and
            // only initializes components.
            GlobalSingleton.DataModel.GetManager<Simulator>(true).InitializeComponents(false);
        }
    }
}
