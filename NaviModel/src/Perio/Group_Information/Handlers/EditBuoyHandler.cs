/*
 * Applies new buoy settings, going through the transmitter first when the buoy is on one. The
 * updated buoy is registered as a cluster change when the action asks for it.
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
    /// Handler for editing a buoy (NOT changing its channels).
    /// </summary>
    internal class EditBuoyHandler : IActionHandler
    {
        public Type GetSupportedActionType()
        {
            return typeof(EditBuoyAction);
        }

        /// <inheritdoc />
        public bool Handle(GroupAction groupAction, GroupUtility utility)
        {
            try
            {
                if (!(groupAction is EditBuoyAction action))
                {
                    return false;
                }

                GlobalSingleton.LogMessage(action.GroupName + ": Editing buoy");
                ITx radio = utility.GetTxWithBuoyId(action.BuoyId);

                // A buoy on no transmitter is updated locally at once. An unknown buoy id throws
                // KeyNotFoundException, which is not caught here.
                if (radio == null)
                {
                    utility.Buoys[action.BuoyId].Update(action.BuoySettings);

                    // With ShouldSerialize off, the local buoy changes but no cluster change is
                    // registered.
                    if (action.ShouldSerialize)
                    {
                        utility.RegisterChange(ClusterChangeObject.Produce_AddOrUpdate(utility.Buoys[action.BuoyId]));
                    }

                    return true;
                }

                // Local settings change only when the transmitter accepts the edit. Other results
                // leave the buoy unchanged and return false.
                var result = radio.EditBuoy(action.BuoySettings);

                switch (result)
                {
                    // Both branches update and register the buoy the same way; they differ only in
                    // needing the transmitter's acceptance first.
                    case ActionResult.Success:
                        utility.Buoys[action.BuoyId].Update(action.BuoySettings);

                        if (action.ShouldSerialize)
                        {
                            utility.RegisterChange(ClusterChangeObject.Produce_AddOrUpdate(utility.Buoys[action.BuoyId]));
                        }
                        break;
                    default:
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
