/*
 * Carries the group Guid and three callbacks. DeleteBuoyUI takes two Guids and a BuoyType,
 * DeleteRadioUI takes two Guids, and GroupDeleted takes the group Guid. All are fixed at
 * construction.
 */
using System;
using NaviModel.Perio.Buoy_Information;

namespace NaviModel.Perio.Group_Information.Actions;

internal class DeleteGroupAction : GroupAction
{
    public DeleteGroupAction(Guid groupId, string? groupName, Action<Guid, Guid, BuoyType> DeleteBuoyUI,
        Action<Guid, Guid> DeleteRadioUI, Action<Guid> GroupDeleted) :
        base(groupName)
    {
        GroupId = groupId;
        this.DeleteBuoyUI = DeleteBuoyUI;
        this.DeleteRadioUI = DeleteRadioUI;
        this.GroupDeleted = GroupDeleted;
    }

    public Action<Guid, Guid> DeleteRadioUI { get; }
    public Action<Guid, Guid, BuoyType> DeleteBuoyUI { get; }
    public Action<Guid> GroupDeleted { get; }
    public Guid GroupId { get; }
}
