/*
 * Carries what adding a radio needs: the group Guid, the radio settings, the PerioManager and
 * AISManager instances, and an AddRadioUI callback that takes a Guid and an IRadio. All of these
 * are set once in the constructor and exposed read-only.
 */
using System;
using NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.Group_Information.Actions;

internal class AddRadioAction : GroupAction
{
    public AddRadioAction(Guid groupId, string groupName, PerioManager perioManager, RadioSettings radioSettings,
        AISManager aisManager, Action<Guid, IRadio> AddRadioUI) : base(groupName)
    {
        GroupId = groupId;
        PerioManager = perioManager;
        RadioSettings = radioSettings;
        AISManager = aisManager;
        this.AddRadioUI = AddRadioUI;
    }

    public Action<Guid, IRadio> AddRadioUI { get; }
    public RadioSettings RadioSettings { get; }
    public PerioManager PerioManager { get; }
    public AISManager AISManager { get; }
    public Guid GroupId { get; }
}
