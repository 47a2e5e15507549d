/*
 * Selectable that waits for a new-project notification, then runs the Perio entry handler and
 * removes itself from its parent. Removing itself keeps it from handling any later notification.
 */
using SelroNor;

namespace NaviModel.Perio
{
	class PerioInitializer : ENMSelectable
    {
        public static string s_GetTypeName() { return "PerioInitializer"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public override void Notify(NotificationType nEvent, object o)
        {
            // Only initialize perio if there is a new project loaded.
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                PerioEntry.s_onPerio(null);
                m_Parent.RemoveChild(this, ESelectable.RemoveEvents.OnDisconnect);
            }
        }
    }
}
