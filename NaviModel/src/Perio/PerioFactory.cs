/*
 * Nested static factories build the Perio objects: groups, AIS radios, buoys, channel managers,
 * communication ports and group actions. Each XML overload first deserializes the element's
 * "Settings" child into a fresh settings object and passes it to the settings overload, which
 * picks the concrete class from a type field. It then calls Deserialize on the new object with the
 * full element, so settings always come before the object's own state. Unhandled type values give
 * null, except for ports, which get an error port. The group action factories only pass their
 * arguments to the action constructors, some after logging the request.
 */
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Channel_Information;
using NaviModel.Perio.Group_Information;
using NaviModel.Perio.Network_communication;
using NaviModel.Perio.Network_communication.Network_Settings;
using NaviModel.Perio.Radio_Information;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace NaviModel.Perio
{
    internal static class PerioFactory
    {
        /// <summary>
        /// Factory class for creating group related objects
        /// </summary>
        public class GroupFactory
        {
            /// <summary>
            /// Groups have a single concrete class, so this overload only wraps the constructor.
            /// </summary>
            public static Group Produce(GroupSettings settings, PerioManager perioManager, AISManager aisManager)
            {
                return new Group(settings, perioManager, aisManager);
            }

            /// <summary>
            /// Constructs an instance of group from xml
            /// </summary>
            public static Group Produce(PerioManager perioManager, AISManager aisManager, XElement groupRoot, Dictionary<Guid, XElement> buoys, Dictionary<Guid, XElement> radios)
            {
                // Settings are read first because the constructor needs them; the buoy and radio
                // dictionaries keyed by id go to Group.Deserialize together with the whole group
                // element.
                GroupSettings settings = new GroupSettings();
                settings.Deserialize(groupRoot.Element("Settings"));

                Group group = Produce(settings, perioManager, aisManager);
                group.Deserialize(groupRoot, buoys, radios);

                return group;
            }
        }

        /// <summary>
        /// Factory class for creating radio type objects
        /// </summary>
        public class RadioFactory
        {
            /// <summary>
            /// Simulator network settings take priority: whatever the radio type, they lead to the
            /// simulator transceiver or receiver. Only otherwise are the NavSim transceiver and the
            /// generic receiver built. Unknown radio types are logged and give null.
            /// </summary>
            public static IRadio Produce(Guid groupId, PerioManager perioManager, RadioSettings settings, AISManager aisManager)
            {
                if (settings.NetworkSettings is Network_communication.Network_Settings.Simulator.SimulatorNetworkSettings)
                {
                    switch (settings.RadioType)
                    {
                        case RadioType.Transceiver:
                            return new Radio_Information.Simulator.SimulatorAISTransceiver(groupId, perioManager, settings, aisManager);
                        case RadioType.Receiver:
                            // The simulator receiver gets the group id, while the generic receiver
                            // below is built without it.
                            return new Radio_Information.Simulator.SimulatorAISReceiver(groupId, settings, aisManager);
                        default:
                            GlobalSingleton.LogError($"[RadioFactory-Produce] Radio type: {settings.RadioType} is unhandlded.");
                            return null;
                    }
                }

                switch (settings.RadioType)
                {
                    case RadioType.Transceiver:
                        return new NavSimAISTransceiver(groupId, perioManager, settings, aisManager);
                    case RadioType.Receiver:
                        return new GenericAISReceiver(settings, aisManager);
                    default:
                        GlobalSingleton.LogError($"[RadioFactory-Produce] Radio type: {settings.RadioType} is unhandlded.");
                        return null;
                }
            }

            public static IRadio Produce(Guid radioId, Guid groupId, PerioManager perioManager, AISManager aisManager, XElement radioRoot)
            {
                // Unlike group and buoy settings, RadioSettings is constructed with the manager.
                RadioSettings settings = new RadioSettings(perioManager);
                settings.Deserialize(radioRoot.Element("Settings"));

                IRadio radio = Produce(groupId, perioManager, settings, aisManager);
                radio.Deserialize(radioId, radioRoot);

                return radio;
            }
        }

        /// <summary>
        /// Factory class for creating buoy type objects
        /// </summary>
        public class BuoyFactory
        {
            /// <summary>
            /// Only Virtual and Synthetic buoys are built; any other BuoyType falls through to null
            /// without logging.
            /// </summary>
            public static IBuoy Produce(Guid groupId, BuoySettings settings, PerioManager manager)
            {
                switch (settings.BuoyType)
                {
                    case BuoyType.Virtual:
                        return new Buoy_Information.Virtual_Buoy_Information.VirtualBuoy(groupId, settings, manager);
                    case BuoyType.Synthetic:
                        return new Buoy_Information.Synthetic_Buoy_Information.SyntheticBuoy(groupId, settings, manager);
                }
                return null;
            }

            public static IBuoy Produce(Guid buoyId, Guid groupId, PerioManager manager, XElement buoyRoot)
            {
                BuoySettings settings = new BuoySettings();
                settings.Deserialize(buoyRoot.Element("Settings"));

                IBuoy buoy = Produce(groupId, settings, manager);
                buoy.Deserialize(buoyId, buoyRoot);

                return buoy;
            }
        }


        /// <summary>
        /// Factory class for creating channel manager objects.
        /// </summary>
        public class ChannelManagerFactory
        {
            /// <summary>
            /// Automatic mode gets a channel manager built from the slot settings and manual mode
            /// one without them; any other mode gives null.
            /// </summary>
            public static IChannelManager Produce(GroupMode groupMode, SlotSettings slotSettings)
            {
                switch (groupMode)
                {
                    case GroupMode.Automatic:
                        return new AutomaticChannelManager(slotSettings);
                    case GroupMode.Manual:
                        return new ManualChannelManager();
                }
                return null;
            }
        }

        public class CommunicationFactory
        {
            /// <summary>
            /// The settings are cast with as, so settings of a class other than the one the
            /// protocol expects reach the port constructor as null instead of throwing here.
            /// Unknown protocols get a PerioErrorPort, so this method never returns null.
            /// </summary>
            public static BasePerioPort ProducePerioPort(RadioProtocolType protocolType, INetworkSettings networkSettings)
            {
                switch (protocolType)
                {
                    case RadioProtocolType.TCP:
                        return new PerioTCPPort(networkSettings as TCPNetworkSettings);
                    case RadioProtocolType.Serial:
                        return new PerioSerialPort(networkSettings as SerialNetworkSettings);
                    case RadioProtocolType.Simulator:
                        return new Network_communication.Simulator.PerioSimulatorPort(networkSettings 
                            as Network_communication.Network_Settings.Simulator.SimulatorNetworkSettings);
                    default:
                        return new PerioErrorPort();
                }
            }
        }

        /// <summary>
        /// Each group action method only constructs the action; when it runs is left to the caller.
        /// </summary>
        public class ActionFactory
        {
            public class GroupActionFactory
            {
                /// <summary>
                /// The three callbacks go unchanged to the delete action, which uses them to remove
                /// buoys and radios from the UI and to report the deleted group.
                /// </summary>
                public static Group_Information.Actions.GroupAction ProduceDeleteGroup(Guid groupId, string groupName, Action<Guid, Guid, BuoyType> DeleteBuoyUI, Action<Guid, System.Guid> DeleteRadioUI, Action<Guid> GroupDeleted)
                {
                    return new Group_Information.Actions.DeleteGroupAction(groupId, groupName, DeleteBuoyUI, DeleteRadioUI, GroupDeleted);
                }
                public static Group_Information.Actions.GroupAction ProduceUpdateSlotSettings(string groupName, SlotSettings slotSettings)
                {
                    return new Group_Information.Actions.UpdateSlotSettingsAction(groupName, slotSettings);
                }

                public static Group_Information.Actions.GroupAction ProduceAddRadio(Guid groupId, string groupName, PerioManager perioManager, RadioSettings radioSettings, AISManager aisManager, Action<Guid, IRadio> AddRadioUI)
                {
                    // The log message reads radioSettings.Name and ProtocolType, so radioSettings
                    // must not be null here.
                    Logging.PerioLogger.Log("GroupActionFactory-ProduceAddRadio", $"Creating add device action with settings: {radioSettings.Name} & {radioSettings.ProtocolType} for group: {groupName}");
                    return new Group_Information.Actions.AddRadioAction(groupId, groupName, perioManager, radioSettings, aisManager, AddRadioUI);
                }

                public static Group_Information.Actions.GroupAction ProduceDeleteRadio(Guid groupId, Guid radioId, string groupName, Action<Guid, Guid> DeleteRadioUI)
                {
                    Logging.PerioLogger.Log("GroupActionFactory-ProduceDeleteRadio", $"Creating delete device action with settings: {radioId} for group: {groupName}");
                    return new Group_Information.Actions.DeleteRadioAction(groupId, radioId, groupName, DeleteRadioUI);
                }

                public static Group_Information.Actions.GroupAction ProduceAddBuoy(Guid groupId, string groupName, BuoySettings buoySettings, Action<Guid, IBuoy> AddBuoyUI)
                {
                    // BuoyName and MMSI are read for the log message before the action is created,
                    // so buoySettings must not be null.
                    Logging.PerioLogger.Log("GroupActionFactory-ProduceAddBuoy", "Creating add buoy action with settings: " + buoySettings.BuoyName + " & " + buoySettings.MMSI + " for group: " + groupName);
                    return new Group_Information.Actions.AddBuoyAction(groupId, groupName, buoySettings, AddBuoyUI);
                }

                public static Group_Information.Actions.GroupAction ProduceDeleteBuoy(Guid groupId, Guid buoyId, string groupName, Action<Guid, Guid, BuoyType> DeleteBuoyUI)
                {
                    Logging.PerioLogger.Log("GroupActionFactory-ProduceDeleteBuoy", $"Creating delete buoy action with settings: {buoyId} for group: {groupName}");
                    return new Group_Information.Actions.DeleteBuoyAction(groupId, buoyId, groupName, DeleteBuoyUI);
                }

                /// <summary>
                /// Edit, activate and deactivate actions are created without a log entry, unlike
                /// the add and delete actions.
                /// </summary>
                public static Group_Information.Actions.GroupAction ProduceEditBuoy(Guid buoyId, string groupName, bool shouldSerialize, BuoySettings buoySettings)
                {
                    return new Group_Information.Actions.EditBuoyAction(buoyId, groupName, shouldSerialize, buoySettings);
                }

                public static Group_Information.Actions.GroupAction ProduceActivateBuoy(Guid groupId, Guid buoyId, string groupName)
                {
                    return new Group_Information.Actions.ActivateBuoyAction(groupId, buoyId, groupName);
                }

                /// <summary>
                /// Deactivation takes only the buoy id and group name, while activation also takes
                /// the group id.
                /// </summary>
                public static Group_Information.Actions.GroupAction ProduceDeactivateBuoy(Guid buoyId, string groupName)
                {
                    return new Group_Information.Actions.DeactivateBuoyAction(buoyId, groupName);
                }
            }
        }
    }
}
