/*
 * Carries new slot settings for a group that is named by groupName alone, with no group Guid.
 */
using NaviModel.Perio.Channel_Information;

namespace NaviModel.Perio.Group_Information.Actions;

internal class UpdateSlotSettingsAction : GroupAction
{
    public UpdateSlotSettingsAction(string groupName, SlotSettings slotSettings) : base(groupName)
    {
        SlotSettings = slotSettings;
    }

    public SlotSettings SlotSettings { get; }
}
