using System;
using System.Linq;
using NaviSuiteCommunication;

namespace NaviModel
{
    public partial class NaviPacConnectionNode
    {
        /// <summary>The supervisor asks this (master) instance to build the online DTM of a NaviScan instrument.</summary>
        public static void OnSupervisorBuildOnlineDTMMessage(TypedMessageEventArgs<HK2_Supervisor_BUILD_ONLINE_DTM> e)
        {
            var request = e.value;
            GlobalSingleton.MF_BeginInvoke(() => SyncRoot.onBuildOnlineDTMForAll_NS_Items(request.CellSize_cm, request.ObjectGuid, request.OnlyWhileLogging));
        }

        /// <summary>The supervisor deleted an object: the master deletes its copy.</summary>
        public static void OnSupervisor_DeleteObjectMessage(TypedMessageEventArgs<HK2_Supervisor_DeleteObject> e)
        {
            var guid = e.value.ObjectGuid;
            GlobalSingleton.MF_BeginInvoke(() => RemoveObject(guid));
        }

        /// <summary>The master deleted an object: this remote deletes its copy.</summary>
        public static void OnMaster_DeletedObject(TypedMessageEventArgs<HK2_Master_DeleteObject> e)
        {
            var guid = e.value.ObjectGuid;
            GlobalSingleton.MF_BeginInvoke(() => RemoveObject(guid));
        }

        private static void RemoveObject(Guid guid)
        {
            var selectable = GlobalSingleton.DataModel.getSelectables<ENMSelectable>().FirstOrDefault(o => o.GUID.Equals(guid));
            selectable?.m_Parent?.RemoveChild(selectable, SelroNor.ESelectable.RemoveEvents.Code);
            GlobalSingleton.updateAllViews();
        }
    }
}
