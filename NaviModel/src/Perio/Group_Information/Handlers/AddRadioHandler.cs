/*
 * Creates a radio from an AddRadioAction, stores it in the group's radio map, registers the group
 * and radio as cluster changes and then opens the radio. Once the radio exists, the finally block
 * hands it to the UI callback on every path.
 */
using System;
using System.Xml;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information.Actions;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.Group_Information.Handlers
{
    /// <summary>
    /// Handler for adding <see cref="IRadio"/>s to a <see cref="Group"/>.
    /// </summary>
    internal class AddRadioHandler : IActionHandler
    {
        public Type GetSupportedActionType()
        {
            return typeof(AddRadioAction);
        }

        /// <inheritdoc />
        public bool Handle(GroupAction groupAction, GroupUtility utility)
        {
            // Any other action type is rejected before a radio is produced, so nothing reaches the
            // UI.
            if (!(groupAction is AddRadioAction action))
            {
                return false;
            }

            PerioLogger.Log(nameof(AddRadioHandler) + "-" + nameof(Handle), 
                $"Starting to handle {action.GetType().Name} with id: {action.Id} and settings:" +
                $" {action.RadioSettings.Name} & {action.RadioSettings.ProtocolType} on group: {action.GroupName}");

            // Created outside the try so the finally block can still pass it to the UI.
            IRadio radio = PerioFactory.RadioFactory.Produce(action.GroupId, action.PerioManager, action.RadioSettings, action.AISManager);
            try
            {
                // A duplicate id leaves the map unchanged. Only the log is skipped; registration
                // and opening still run.
                if (utility.Radios.TryAdd(radio.Id, radio))
                    PerioLogger.Log(nameof(AddRadioHandler) + "-" + nameof(Handle), $"Created device: {radio.Settings.Name} with" +
                        $" protocol: {radio.Settings.ProtocolType}" + " and added it to device list");

                bool success = utility.RegisterChanges(new System.Collections.Generic.List<ClusterChangeObject>()
                {
                    ClusterChangeObject.Produce_AddOrUpdate(utility.Owner),
                    ClusterChangeObject.Produce_AddOrUpdate(radio)
                });

                PerioLogger.Log(nameof(AddRadioHandler) + "-" + nameof(Handle), "Group: " + utility.Owner.Settings.Name +
                    " and device: " + radio.Settings.Name + " " + (success ? "was registered successfully" : "failed to register properly"));

                // Opened only after registration. An XmlException from here returns false, while
                // any other exception propagates after finally has run.
                radio.Open();
            }
            catch (XmlException)
            {
                return false;
            }
            finally
            {
                // always add to UI even though it may have failed
                PerioLogger.Log(nameof(AddRadioHandler) + "-" + nameof(Handle), "Adding device: " + radio.Settings.Name + " to UI");
                action.AddRadioUI(action.GroupId, radio);
            }

            return true;
        }
    }
}
