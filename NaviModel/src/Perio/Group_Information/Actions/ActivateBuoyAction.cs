/*
 * Carries an activation request: the group and buoy Guids plus the optional group name from
 * GroupAction.
 */
using System;

namespace NaviModel.Perio.Group_Information.Actions;

internal class ActivateBuoyAction : GroupAction
{
    public ActivateBuoyAction(Guid groupId, Guid buoyId, string? groupName) : base(groupName)
    {
        GroupId = groupId;
        BuoyId = buoyId;
    }

    public Guid GroupId { get; }
    public Guid BuoyId { get; }
}
