/*
 * Shows a create-group dialog whose default name is "Group N", where N is the smallest positive
 * number not yet taken by an existing group named in that pattern. GetOccupiedIds gathers the
 * taken numbers, and GetNextId finds the first gap in them. ShowDialog returns the settings on
 * confirm or null on cancel.
 */
using System.Collections.Generic;
using System.Linq;
using NaviModel.Perio.Group_Information;
using static SelroNor.AutoControl;
using Ctrls = SelroNor;

namespace NaviModel.Perio.Forms;

internal class AddGroupForm : Ctrls.AutoForm.Host
{
    private const string GroupNamePrefix = "Group";

    private readonly GroupSettings groupSettings;

    public AddGroupForm(List<Group> groups)
    {
        var settings = GroupSettings.GetDefaultSettings();
        SetGroupSettingsName(settings, groups);
        groupSettings = settings;
    }

    private void SetGroupSettingsName(GroupSettings groupSettings, List<Group> groups)
    {
        var nextAvailableId = GetNextId(GetOccupiedIds(groups));
        groupSettings.Name = $"{GroupNamePrefix} {nextAvailableId}";
    }

    private SortedSet<int> GetOccupiedIds(List<Group> groups)
    {
        var occupiedIds = new SortedSet<int>();
        foreach (var x in groups)
        {
            // The name is split on spaces and only the first two parts are checked. "Group 3 old"
            // still counts as 3, but "group 3" does not, because the prefix comparison is
            // case-sensitive.
            var groupName = x.Settings.Name.Split(' ');
            if (groupName.Length < 2)
                continue;
            if (!groupName[0].Equals(GroupNamePrefix))
                continue;
            if (!int.TryParse(groupName[1], out var id))
                continue;

            occupiedIds.Add(id);
        }

        return occupiedIds;
    }

    private int GetNextId(SortedSet<int> occupiedIds)
    {
        // Walks the sorted ids until one differs from its 1-based position. For {1, 2, 4}, the ids
        // 1 and 2 match, then 4 ≠ 3 breaks the loop, giving 3. For {1, 2, 3} the loop runs out and
        // gives 4. An empty set gives 1.
        var index = 0;
        for (; index < occupiedIds.Count; index++)
            if (index + 1 != occupiedIds.ElementAt(index))
                break;

        return index + 1;
    }

    public void ExposeGui(Handler handler)
    {
        groupSettings.ExposeGui(handler);
    }

    public GroupSettings? ShowDialog()
    {
        // A new AutoForm is built on each call.
        var autoForm = new Ctrls.AutoForm(this, "Create Group", 350, false);
        return autoForm.ShowDialog(GlobalSingleton.MF) ? groupSettings : null;
    }
}
