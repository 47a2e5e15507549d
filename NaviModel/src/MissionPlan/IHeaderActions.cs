/*
 * Adds header actions and foot actions to a supplied action collection.
 */
using NaviModel.DrawingStructure;
using Alvetro.Utils;
using NaviModel.ActionItems;

namespace NaviModel.MissionPlan
{
    public interface IHeaderActions
    {
        void GetHeaderActions(ActionCollection ac);
        void GetFootActions(ActionCollection actionCollection);
    }
}
