/*
 * Carries what adding a buoy needs: the group Guid, the new buoy's settings, and an AddBuoyUI
 * callback that takes a Guid and an IBuoy.
 */
using System;
using NaviModel.Perio.Buoy_Information;

namespace NaviModel.Perio.Group_Information.Actions;

internal class AddBuoyAction : GroupAction
{
    public AddBuoyAction(Guid groupId, string groupName, BuoySettings buoySettings,
        Action<Guid, IBuoy> AddBuoyUI) : base(groupName)
    {
        GroupId = groupId;
        BuoySettings = buoySettings;
        this.AddBuoyUI = AddBuoyUI;
    }

    public Action<Guid, IBuoy> AddBuoyUI { get; }
    public BuoySettings BuoySettings { get; }
    public Guid GroupId { get; }
}
