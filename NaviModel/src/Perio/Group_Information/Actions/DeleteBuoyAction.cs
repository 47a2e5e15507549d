/*
 * Carries the group and buoy Guids for a deletion, plus a DeleteBuoyUI callback that takes two
 * Guids and the BuoyType.
 */
using System;
using NaviModel.Perio.Buoy_Information;

namespace NaviModel.Perio.Group_Information.Actions;

internal class DeleteBuoyAction : GroupAction
{
    public DeleteBuoyAction(Guid groupId, Guid buoyId, string? groupName,
        Action<Guid, Guid, BuoyType> DeleteBuoyUI) : base(groupName)
    {
        GroupId = groupId;
        BuoyId = buoyId;
        this.DeleteBuoyUI = DeleteBuoyUI;
    }

    public Action<Guid, Guid, BuoyType> DeleteBuoyUI { get; }
    public Guid GroupId { get; }
    public Guid BuoyId { get; }
}
