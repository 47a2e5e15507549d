/*
 * Applies new slot settings to a group and fits each of its buoys to them. Handle rejects other
 * action types, and also settings the owning group deems illegal, in which case it shows a
 * warning. It then updates the channel settings and stores the slot settings on the owner. Next,
 * for every buoy on every ITx radio, it recomputes the buoy's channel settings and runs it through
 * EditBuoyHandler. The buoys that succeed, followed by the owner, are registered as cluster
 * changes in one call. An XmlException returns false and leaves any steps already done in place.
 */
using System;
using System.Collections.Generic;
using Alvetro.Utils;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information.Actions;
using NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.Group_Information.Handlers;

internal class UpdateSlotSettingsHandler : IActionHandler
{
    public Type GetSupportedActionType() => typeof(UpdateSlotSettingsAction);

    public bool Handle(GroupAction groupAction, GroupUtility utility)
    {
        try
        {
            if (groupAction is not UpdateSlotSettingsAction action)
                return false;
            // Checked before any change, so a rejected update leaves the group as it was.
            if (!utility.Owner.IsLegalSlotSettingsUpdate(action.SlotSettings))
            {
                ShowMessageBox();
                return false;
            }

            // Has to come before the loop, because GetChannelSettings below reads the updated
            // allocation.
            utility.UpdateChannelSettings(action.SlotSettings);

            utility.Owner.Settings.SlotSettings = action.SlotSettings;

            var xmlActions = new List<ClusterChangeObject>();
            foreach (var radio in utility.Radios.Values)
            {
                // Only radios that implement ITx are asked for buoys.
                if (radio is not ITx tx)
                    continue;
                foreach (var buoy in utility.GetBuoysOnTx(tx))
                {
                    var newSettings = buoy.Settings;
                    newSettings.UpdateChannelSettings(utility.GetChannelSettings(buoy.Id));

                    // Passes false for ShouldSerialize; each successful buoy goes into the batch
                    // registered at the end instead.
                    var editBuoyAction = new EditBuoyAction(buoy.Id, action.GroupName, false, newSettings);
                    var editBuoyHandler = new EditBuoyHandler();
                    var success = editBuoyHandler.Handle(editBuoyAction, utility);
                    if (!success)
                    {
                        // A failed buoy gets its channel allocation freed and is left out of the
                        // batch.
                        utility.FreeChannelSettings(buoy.Id);
                        continue;
                    }

                    xmlActions.Add(ClusterChangeObject.Produce_AddOrUpdate(buoy));
                }
            }

            // The owner is added last, after all of its buoys.
            xmlActions.Add(ClusterChangeObject.Produce_AddOrUpdate(utility.Owner));
            utility.RegisterChanges(xmlActions);
        }
        catch (System.Xml.XmlException)
        {
            return false;
        }

        return true;
    }

    private void ShowMessageBox()
    {
        // When MF_InvokeRequired is true, the method re-invokes itself through MF_Invoke and
        // returns, so the box is shown from that second call.
        if (GlobalSingleton.MF_InvokeRequired)
        {
            GlobalSingleton.MF_Invoke(new ShowMessageBoxDelegate(() => ShowMessageBox()));
            return;
        }

        const string failUpdateSlotSettings = "Unable to update slot settings";
        // Tells the user that the group holds more buoys than the new settings allow.
        const string failMessage =
            $"{failUpdateSlotSettings}, as there exists more buoys on the group, than what the new settings allow. Delete buoys and try again.";
        const string caption = failUpdateSlotSettings;

        EUtil.ShowMessageBox(failMessage, caption, "OK", MessageIcon.Warning);
    }

    private delegate void ShowMessageBoxDelegate();
}
