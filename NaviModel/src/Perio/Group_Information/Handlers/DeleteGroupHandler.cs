using System;
using System.Linq;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information.Actions;

namespace NaviModel.Perio.Group_Information.Handlers
{
    /// <summary>
    /// Handler for deleting a <see cref="Group"/>.
    /// </summary>
    internal class DeleteGroupHandler : IActionHandler
    {
        public Type GetSupportedActionType()
        {
            return typeof(DeleteGroupAction);
        }

        /// <inheritdoc />
        public bool Handle(GroupAction groupAction, GroupUtility utility)
        {
            if (!(groupAction is DeleteGroupAction action))
            {
                return false;
            }

            // Keys are copied to an array, so the deletes below can remove entries while the loop
            // runs.
            Guid[] buoys = utility.Buoys.Keys.ToArray();
            DeleteBuoyHandler deleteBuoyHandler = new DeleteBuoyHandler();

            // Make sure to remove every buoy in the group properly before the
            // group is deleted.
            foreach (Guid id in buoys)
            {
                DeleteBuoyAction deleteBuoyAction = new DeleteBuoyAction(
                    action.GroupId,
                    id,
                    action.GroupName,
                    action.DeleteBuoyUI);

                // Results are ignored; a buoy that fails to delete does not stop the group
                // deletion.
                deleteBuoyHandler.Handle(deleteBuoyAction, utility);
            }

            // Make sure to perform the required disposal steps on each
            // device in the group before it is deleted.
            Guid[] radios = utility.Radios.Keys.ToArray();
            DeleteRadioHandler deleteRadioHandler = new DeleteRadioHandler();

            foreach (Guid id in radios)
            {
                DeleteRadioAction deleteRadioAction = new DeleteRadioAction(
                    action.GroupId,
                    id,
                    action.GroupName,
                    action.DeleteRadioUI);

                // A device that refuses deletion still leaves the group deletion to finish.
                deleteRadioHandler.Handle(deleteRadioAction, utility);
            }

            action.GroupDeleted(action.GroupId);
            utility.RegisterChange(ClusterChangeObject.Produce_Remove(
                                                action.GroupId,
                                                ClusterConfigDataType.Group));
            return true;
        }
    }
}
