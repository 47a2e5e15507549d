/*
 * Carries the group and radio Guids for a deletion, plus a DeleteRadioUI callback that takes two
 * Guids.
 */
using System;

namespace NaviModel.Perio.Group_Information.Actions;

internal class DeleteRadioAction : GroupAction
{
    public DeleteRadioAction(Guid groupId, Guid radioId, string? groupName,
        Action<Guid, Guid> DeleteRadioUI) : base(groupName)
    {
        GroupId = groupId;
        RadioId = radioId;
        this.DeleteRadioUI = DeleteRadioUI;
    }

    public Action<Guid, Guid> DeleteRadioUI { get; }
    public Guid GroupId { get; }
    public Guid RadioId { get; }
}
