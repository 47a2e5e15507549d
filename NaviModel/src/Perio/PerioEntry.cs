/*
 * Static handler that requests the UIPerio manager from the global data model, skipping the
 * request when a UIPerio selectable already exists.
 */
using SelroNor;

namespace NaviModel.Perio
{
    class PerioEntry : ENMSelectable
    {
        public static void s_onPerio(logWindowParams parameters)
        {
            if (GlobalSingleton.DataModel.getSelectable<UI_Objects.UIPerio>() != null)
                return;

            GlobalSingleton.DataModel.GetManager<UI_Objects.UIPerio>();
        }
    }
}
