using System;
using System.Collections.Generic;
using System.Xml;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information.Actions;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.Group_Information.Handlers
{
    /// <summary>
    /// Handler for deactivate a buoy. If the buoy is activate, it is deactivated
    /// and also deleted from the broadcasting tx-radio. If deactivated, it will not
    /// be removed from the list of buoys.
    /// Should be used independently of manual buoys in the PERIO.
    /// </summary>
    internal class DeactivateBuoyHandler : IActionHandler
    {
        public Type GetSupportedActionType()
        {
            return typeof(DeactivateBuoyAction);
        }

        /// <inheritdoc />
        /// <exception cref="NullReferenceException">
        /// Thrown if the buoy to be deleted could not be found.
        /// </exception>
        public bool Handle(GroupAction groupAction, GroupUtility utility)
        {
            try
            {
                if (!(groupAction is DeactivateBuoyAction action))
                {
                    return false;
                }

                IBuoy buoy = utility.Buoys[action.BuoyId];

                if (buoy == null)
                {
                    throw new NullReferenceException(action.GroupName +
                        ": Attempted to deactivate a buoy that did not exist.");
                }

                var previousGroupId = buoy.ActiveGroupId;
                var previousConsistencyState = buoy.ConsistencyState;
                var previousLastSeen = buoy.LastSeen;

                // An empty group id marks the buoy inactive.
                buoy.ActiveGroupId = Guid.Empty;
                // Maybe the whole point with the not checked, is that we never 
                // want to check the buoy that is inactive.
                buoy.ConsistencyState = BuoyConsistencyState.NotChecked;
                // LastSeen is reset so a later activation starts with no stale sighting time.
                buoy.LastSeen = DateTime.MinValue;

                // Locate the single radio it is attached to, if any
                ITx radio = utility.GetTxWithBuoyId(buoy.Id);

                // If the buoy is deactivated, but was not to begin with,
                // we are done.
                if (radio == null)
                {
                    // The buoy was on no transmitter, so there is no channel to free. The state
                    // change is still registered.
                    utility.RegisterChanges(new System.Collections.Generic.List<ClusterChangeObject>()
                    {
                        ClusterChangeObject.Produce_AddOrUpdate(utility.Owner),
                        ClusterChangeObject.Produce_AddOrUpdate(buoy)
                    });
                    return true;
                }

                // Channels are freed and the change is registered only when the transmitter
                // confirms the delete. Any other result leaves the buoy attached, restores its
                // previous state and returns false.
                if (radio.DeleteBuoy(buoy.Id) == ActionResult.Success)
                {
                    utility.FreeChannelSettings(buoy.Id);
                    utility.RegisterChanges(new System.Collections.Generic.List<ClusterChangeObject>()
                    {
                        ClusterChangeObject.Produce_AddOrUpdate(utility.Owner),
                        ClusterChangeObject.Produce_AddOrUpdate((IRadio)radio), //contains both Radio and Buoy
                        ClusterChangeObject.Produce_AddOrUpdate(buoy)
                    });
                }
                else
                {
                    buoy.ActiveGroupId = previousGroupId;
                    buoy.ConsistencyState = previousConsistencyState;
                    buoy.LastSeen = previousLastSeen;
                    return false;
                }
            }
            catch (XmlException)
            {
                return false;
            }

            return true;
        }
    }
}
