/*
 * Removes a buoy from its group. A buoy on no transmitter is dropped from the group and UI at
 * once. Otherwise the buoy is first deleted from the transmitter holding it, and only on success
 * from the group and UI. Each completed removal registers a group update and a buoy removal as
 * cluster changes. Any exception is logged and returns false.
 */
using System;
using System.Xml;
using Alvetro.Common.AlertCenter;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information.Actions;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.Group_Information.Handlers
{
    /// <summary>
    /// Handler for deleting a buoy from the group.
    /// </summary>
    internal class DeleteBuoyHandler : IActionHandler
    {
        public Type GetSupportedActionType()
        {
            return typeof(DeleteBuoyAction);
        }

        /// <inheritdoc />
        public bool Handle(GroupAction groupAction, GroupUtility utility)
        {
            try
            {
                if (!(groupAction is DeleteBuoyAction action))
                {
                    return false;
                }

                PerioLogger.Log(nameof(DeleteBuoyHandler) + "-" + nameof(Handle), 
                    $"Starting to handle {action.GetType().Name} with id: {action.Id} on group: {action.GroupName}");

                // If buoy is not on the radio because of channel errors (or if it is not on any radio) - 
                // we can just delete it from the group and UI. #72462
                if (!(utility.BuoyOnAnyTx(action.BuoyId)))
                {
                    // The type is read before the internal delete so the UI callback still gets
                    // it. An unknown buoy id throws here, ends in the general catch and returns
                    // false.
                    var buoyType = utility.Buoys[action.BuoyId].BuoyType;
                    utility.DeleteBuoyFromGroupInternal(action.BuoyId);
                    action.DeleteBuoyUI(action.BuoyId, action.GroupId, buoyType);

                    // Only the group and the buoy removal are registered, since no transmitter was
                    // involved.
                    utility.RegisterChanges(new System.Collections.Generic.List<ClusterChangeObject>()
                    {
                        ClusterChangeObject.Produce_AddOrUpdate(utility.Owner),
                        ClusterChangeObject.Produce_Remove(action.BuoyId, ClusterConfigDataType.Buoy)
                    });
                    PerioLogger.Log(nameof(DeleteBuoyHandler) + "-" + nameof(Handle), "Buoy not on any radio, deleting only from UI");
                    return true;
                }

                ITx tx = utility.GetTxWithBuoyId(action.BuoyId);

                // BuoyOnAnyTx reported the buoy as attached, but no transmitter was found for it.
                // Nothing is deleted, and a critical alert is raised.
                if (tx == null)
                {
                    PerioLogger.Log(nameof(DeleteBuoyHandler) + "-" + nameof(Handle),
                        action.GroupName + ": Unable to find AIS Device containing the buoy to be manipulated. " +
                        "The delete buoy command could therefore not be executed");

                    AlertAbout.Alert(AlertAbout.AlertType.Critical,
                                     action.GroupName + ": Unable to find AIS Device",
                                     action.GroupName + ": Unable to find AIS Device containing the buoy to be manipulated. " +
                                     "The delete buoy command could therefore not be executed");
                    return false;
                }

                // Any result other than Success leaves the buoy in place, yet execution still
                // reaches the final log and returns true.
                var result = utility.DeleteBuoyFromTx(action.BuoyId, tx);
                if (result == ActionResult.Success)
                {
                    var buoyType = utility.Buoys[action.BuoyId].BuoyType;
                    utility.DeleteBuoyFromGroupWithRadioInternal(action.BuoyId, tx.Id);
                    action.DeleteBuoyUI(action.BuoyId, action.GroupId, buoyType);

                    // The transmitter is registered as well because the buoy was just removed from
                    // it.
                    utility.RegisterChanges(new System.Collections.Generic.List<ClusterChangeObject>()
                    {
                        ClusterChangeObject.Produce_AddOrUpdate(utility.Owner),
                        ClusterChangeObject.Produce_AddOrUpdate((IRadio)tx), //contains both Radio and Buoy
                        ClusterChangeObject.Produce_Remove(action.BuoyId, ClusterConfigDataType.Buoy)
                    });
                }
            }
            catch (XmlException ex)
            {
                PerioLogger.Log(nameof(DeleteBuoyHandler) + "-" + nameof(Handle), $"Error happened while deleting buoy: {ex}");
                return false;
            }
            catch (Exception ex)
            {
                // Other exceptions, such as KeyNotFoundException from the dictionary lookups, are
                // logged the same way and return false.
                PerioLogger.Log(nameof(DeleteBuoyHandler) + "-" + nameof(Handle), $"Error happened while deleting buoy: {ex}");
                return false;
            }

            PerioLogger.Log(nameof(DeleteBuoyHandler) + "-" + nameof(Handle), $"Finished delete buoy action");
            return true;
        }
    }
}
