/*
 * Carries only the buoy Guid and the optional group name, with no group Guid.
 */
using System;

namespace NaviModel.Perio.Group_Information.Actions;

internal class DeactivateBuoyAction : GroupAction
{
    public DeactivateBuoyAction(Guid buoyId, string? groupName) : base(groupName)
    {
        BuoyId = buoyId;
    }

    public Guid BuoyId { get; }
}
