/*
 * Deletes a radio from its group. The radio first stops accepting buoys. A transmitter then has
 * each of its buoys deleted through DeleteBuoyFromTx. Only when all deletes succeed, or it held
 * none, is the radio closed and removed from the group and UI. A radio that is not a transmitter
 * is closed and removed directly.
 */
using System;
using System.Linq;
using System.Xml;
using Alvetro.Utils;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information.Actions;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.Group_Information.Handlers
{
    /// <summary>
    /// Handler for deleting a <see cref="RTZAdapter"/>, <see cref="NMEAAdapter"/>
    /// or a <see cref="BianaryTx"/>. Should not be used for the <see cref="BinaryRx"/>.
    /// </summary>
    internal class DeleteRadioHandler : IActionHandler
    {
        public Type GetSupportedActionType()
        {
            return typeof(DeleteRadioAction);
        }

        /// <inheritdoc />
        public bool Handle(GroupAction groupAction, GroupUtility utility)
        {
            try
            {
                if (!(groupAction is DeleteRadioAction action))
                {
                    return false;
                }

                PerioLogger.Log(nameof(DeleteRadioHandler) + "-" + nameof(Handle), 
                    $"Starting to handle {action.GetType().Name} with id: {action.Id} on group: {action.GroupName}");

                // An unknown radio id throws KeyNotFoundException, which is not caught here and
                // reaches the caller.
                IRadio radio = utility.Radios[action.RadioId];

                // Set before any buoy is moved and not reset on failure, so a radio whose deletion
                // fails stays unable to take buoys.
                radio.CanTakeBuoys = false;

                // Make sure to move all buoys from the radio first, if it
                // was a Tx radio.
                if (radio is ITx tx)
                {
                    // An empty transmitter needs no buoy moves and is removed right away.
                    if (tx.InternalBuoyCount == 0)
                    {
                        radio.Close();
                        utility.DeleteRadioInternal(radio.Id);
                        action.DeleteRadioUI(action.GroupId, action.RadioId);
                        return true;
                    }

                    // The ids are copied into an array so the loop runs over a fixed set while
                    // buoys are deleted.
                    var tempBuoyIds = tx.GetBuoyIds().ToArray();
                    bool deletedAllBuoys = true;
                    // The loop keeps going after a failure, so as many buoys as possible leave the
                    // transmitter.
                    foreach (Guid id in tempBuoyIds)
                    {
                        var result = utility.DeleteBuoyFromTx(id, tx);
                        if (result != ActionResult.Success)
                        {
                            deletedAllBuoys = false;
                        }
                    }

                    // On any failure the radio stays open and in the group. The user is told, and
                    // the group and radio are registered with whatever buoys remain.
                    if (!deletedAllBuoys)
                    {
                        PerioLogger.Log(nameof(DeleteRadioHandler) + "-" + nameof(Handle), action.GroupName + ": Failed to delete AIS device, " +
                            "as we were unable to delete all the buoys from the device. Attent to the errors, and try to delete the device" +
                            " again. The buoys that were deleted will automatically be distributed " +
                            "to other devices in the group, if any exists");
                        EUtil.ShowMessageBox(action.GroupName + ": Failed to delete AIS device, " +
                        "as we were unable to delete all the buoys from the device. Attend to the errors, and try to delete the device" +
                        " again. The buoys that were deleted will automatically be distributed " +
                        "to other devices in the group, if any exists", action.GroupName + ": Failed delete radio", icon: MessageIcon.Warning);
                        utility.RegisterChanges(new System.Collections.Generic.List<ClusterChangeObject>()
                        {
                            ClusterChangeObject.Produce_AddOrUpdate(utility.Owner),
                            ClusterChangeObject.Produce_AddOrUpdate(radio), //contains both Radio and Buoy
                        });
                        return false;
                    }
                }

                // Reached by radios that are not transmitters and by transmitters whose buoys were
                // all deleted.
                radio.Close();
                utility.DeleteRadioInternal(radio.Id);
                action.DeleteRadioUI(action.GroupId, action.RadioId);
            }
            catch (XmlException)
            {
                return false;
            }

            return true;
        }
    }
}
