/*
 * Carries a buoy Guid, its replacement settings and a ShouldSerialize flag;
 * UpdateSlotSettingsHandler passes false for the flag.
 */
using System;
using NaviModel.Perio.Buoy_Information;

namespace NaviModel.Perio.Group_Information.Actions;

internal class EditBuoyAction : GroupAction
{
    public EditBuoyAction(Guid buoyId, string? groupName, bool shouldSerialize, BuoySettings buoySettings) :
        base(groupName)
    {
        BuoyId = buoyId;
        ShouldSerialize = shouldSerialize;
        BuoySettings = buoySettings;
    }

    public BuoySettings BuoySettings { get; }
    public bool ShouldSerialize { get; }
    public Guid BuoyId { get; }
}
