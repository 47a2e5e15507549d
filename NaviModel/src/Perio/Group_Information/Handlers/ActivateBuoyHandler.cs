using System;
using System.Xml;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information.Actions;

namespace NaviModel.Perio.Group_Information.Handlers
{
    /// <summary>
    /// Handler for activating a buoy. Should be used independently of
    /// manual buoys in the PERIO.
    /// </summary>
    internal class ActivateBuoyHandler : IActionHandler
    {
        public Type GetSupportedActionType()
        {
            return typeof(ActivateBuoyAction);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">
        /// Thrown if the buoy to be activated could not be found.
        /// </exception>
        public bool Handle(GroupAction groupAction, GroupUtility utility)
        {
            try
            {
                // Any other action type is refused with false rather than handled.
                if (!(groupAction is ActivateBuoyAction action))
                {
                    return false;
                }

                // The dictionary indexer throws KeyNotFoundException for an unknown id, so the
                // null check only catches a stored null.
                IBuoy buoy = utility.Buoys[action.BuoyId];

                if (buoy == null)
                {
                    throw new ArgumentNullException(
                        nameof(buoy),
                        "[Group] Attempted to activate a buoy that did not exist.");
                }

                // Marks the buoy active in this group; the change is then shared with the cluster.
                buoy.ActiveGroupId = action.GroupId;
                utility.RegisterChange(ClusterChangeObject.Produce_AddOrUpdate(buoy));
            }
            catch (XmlException)
            {
                return false;
            }

            return true;
        }
    }
}
