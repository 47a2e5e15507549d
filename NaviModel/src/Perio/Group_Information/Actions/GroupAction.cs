/*
 * Abstract base for group actions. It adds only an optional group name, set once, to PerioAction.
 */
namespace NaviModel.Perio.Group_Information.Actions;

internal abstract class GroupAction : PerioAction
{
    public GroupAction(string? groupName)
    {
        GroupName = groupName;
    }

    public string? GroupName { get; }
}
