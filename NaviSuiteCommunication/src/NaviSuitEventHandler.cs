/*
 * Checks, decodes and fans out incoming network packets as typed .NET events. A raw message
 * reaching OnIncomingMessage is checksum-verified and raised as IncomingMessage.
 * HandleIncomingPacket then marshals it into an HK2_PACKET and drops it if it echoes this very
 * process on this host. Otherwise it raises the packet-wide event and switches on the header
 * command to pick which member of packet.data to wrap and which typed event to raise. In
 * recognized cases AnyTypedIncomingMessage follows the typed event. All raising goes through
 * RaiseEvent, which hands subscriber exceptions to usercode_exception_callback, and the virtual
 * IsTug lets subclasses admit tug-only commands.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace NaviSuiteCommunication
{
    /// <summary>
    /// Base class meant to be subclassed: the protected On... methods, IsTug and
    /// usercode_exception_callback are the hooks a derived socket class uses to feed messages in
    /// and to configure behaviour.
    /// </summary>
    public class NaviSuitEventHandler
    {

        /// <summary>
        /// Socket-level events carrying NaviSuiteComSocketEventArgs. ConnectionStateChange and
        /// OutgoingMessage are raised only when a subclass calls OnConnectionStateChange or
        /// OnOutgoingMessage. IncomingMessage is raised only for packets that pass the checksum.
        /// </summary>
        public event EventHandler<NaviSuiteComSocketEventArgs> ConnectionStateChange;
        public event EventHandler<NaviSuiteComSocketEventArgs> IncomingMessage;
        public event EventHandler<NaviSuiteComSocketEventArgs> OutgoingMessage;

        /// <summary>
        /// Raised for every packet that survives the same-process filter, before command dispatch,
        /// so it also fires for commands that later hit the default case or are dropped by IsTug.
        /// </summary>
        public event EventHandler<TypedMessageEventArgs<HK2_PACKET>> PacketTypedIncomingMessage;
        /// <summary>
        /// Raised right after the specific typed event in every recognized case, with that same
        /// TypedMessageEventArgs&lt;T&gt; instance, which must therefore derive from
        /// AllTypedMessageEventArgs; subscribers can downcast by checking the command in the
        /// header. It is not raised in the default case.
        /// </summary>
        public event EventHandler<AllTypedMessageEventArgs> AnyTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<EMPTY>> EmptyTypedIncomingMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_INIT>> InitTypedIncomingMessage;

        /// <summary>
        /// Several supervisor events are shared by more than one command (coverage assist start and
        /// stop, supervisor and master settings), so a handler tells them apart by the header
        /// command in the event args.
        /// </summary>
        public event EventHandler<TypedMessageEventArgs<HK2_StartStopSupervisor>> SupervisorStartStopMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_Acknowledge>> SupervisorAcknowledgeMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_SupervisorRequestIPToLocation>> SupervisorRequestIPToLocationMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_SupervisorSendStaticObjectFileToMaster>> SupervisorSendStaticObjectMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_SupervisorSendBoundaryLineToMaster>> SupervisorBoundaryMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_SupervisorVehicleControlMessage>> SupervisorVehicleControlMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_SupervisorCoverageAssist>> SupervisorCoverageAssistMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_SupervisorCoverageAssistRequestSettings>> SupervisorCoverageAssistSettingsRequestMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_SupervisorCoverageAssistSettings>> SupervisorCoverageAssistSettingsMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_SupervisorCoverageAssistRunline>> SupervisorCoverageAssistRunlineMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_Supervisor_BUILD_ONLINE_DTM>> SupervisorBuildOnlineDTMMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_Supervisor_DeleteObject>> Supervisor_DeleteObjectMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_Master_DeleteObject>> Master_DeleteObjectMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_FILE>> FileTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_RUNLINE>> RunlineTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_RIGMOVE_DATA>> RigmoveTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_MLB_DATA>> MlbTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_EVENT_DATA>> EventTypedIncomingMessage;

        /// <summary>
        /// Carries the raw payload for advisory messages, both alarm commands, tug information and
        /// user broadcasts.
        /// </summary>
        public event EventHandler<TypedMessageEventArgs<HK2_RAW_DATA>> RawTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_RUNLINE_TCPIP>> RunlineTcpipTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_POS_DATA>> PositionTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_AIS_DATA>> AisTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_LINE_DATA>> LineDataTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_DLL_DATA>> DllTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_WAYPOINT_DATA>> WaypointTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_LOG_DATA>> LogDataTypedIncomingMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_SUB_PACKET>> SubcmdTypedIncomingMessage;
        public event EventHandler<TypedMessageEventArgs<HK2_TAILBUOY_DATA>> TailbuoyTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_DAQ>> DaqTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_OBJINF>> ObjInfoTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_GEODESY>> GeodesyTypedIncomingMessage;

        public event EventHandler<TypedMessageEventArgs<HK2_ADCP>> AdcpTypedIncomingMessage;
        /// <summary>
        /// Raised only from the default case with the whole packet rather than a payload member,
        /// because no member of packet.data is known to match the command.
        /// </summary>
        public event EventHandler<TypedMessageEventArgs<HK2_PACKET>> UnrecognizedIncomingMessage;

        /// <summary>
        /// Receives exceptions thrown by event subscribers; it is not assigned in this class. If it
        /// is left null, invoking it throws, and OnUserException swallows that too, so subscriber
        /// exceptions vanish without a trace.
        /// </summary>
        protected Action<Exception> usercode_exception_callback;
        protected virtual void OnIncomingMessage(NaviSuiteComSocketEventArgs ea)
        {
            // A packet whose checksum fails is dropped silently: no event of any kind is raised,
            // not even IncomingMessage or UnrecognizedIncomingMessage.
            if (!HKInterf.VerifyPacketChecksum(ea.raw_msg))
            {
                return;
            }

            // The raw event goes out before decoding, so raw subscribers always see a message
            // before its typed subscribers do. Because RaiseEvent catches handler exceptions, a
            // throwing raw handler does not stop the typed dispatch below.
            RaiseEvent(IncomingMessage, ea);
            HandleIncomingPacket(ea.raw_msg);
        }

        /// <summary>
        /// Public entry that skips the checksum check done in OnIncomingMessage, so a caller
        /// entering here directly gets no verification of raw_msg.
        /// </summary>
        public void HandleIncomingPacket(byte[] raw_msg)
        {
            HK2_PACKET packet = new HK2_PACKET();
            // The raw bytes are laid over the HK2_PACKET struct through the ref argument; the
            // header and the data member chosen below are read from this one decoded value.
            MarshalUtils.BytesToStruct(raw_msg, ref packet);

            // Echoes of packets this same process sent are discarded before any event, including
            // PacketTypedIncomingMessage.
            if(DoesMessageOriginateFromSameHelmsman(packet))
            {
                return;
            }

            RaiseEvent(PacketTypedIncomingMessage, new TypedMessageEventArgs<HK2_PACKET>(packet.head, packet));

            // Each case wraps packet.head together with the packet.data member that matches the
            // command. Several commands share one member and event, so subscribers that care which
            // command arrived must read head.cmd.
            HK_CMD msgtype = packet.head.cmd;
            switch (msgtype)
            {
                // Update commands carry no payload of interest, so the EMPTY member is wrapped.
                case HK_CMD.CMD_KH_UPDATE:
                    {

                        var ea = new TypedMessageEventArgs<EMPTY>(packet.head, packet.data.empty);
                        RaiseEvent(EmptyTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // A new-id command carries the HK2_INIT member.
                case HK_CMD.CMD_KK_NEW_ID:
                    {

                        var ea = new TypedMessageEventArgs<HK2_INIT>(packet.head, packet.data.init);
                        RaiseEvent(InitTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // Six object, screen-dump and model-data commands all share the file payload and
                // FileTypedIncomingMessage.
                case HK_CMD.CMD_HH_REQUEST_SCREENDUMP:
                case HK_CMD.CMD_HH_REQUEST_REFRESH_OBJECT:
                case HK_CMD.CMD_HH_LOAD_OBJECT:
                case HK_CMD.CMD_HH_UPDATE_OBJECT:
                case HK_CMD.CMD_HH_REMOVE_OBJECT:
                case HK_CMD.CMD_HH_LOAD_MODELDATA:
                    {

                        var ea = new TypedMessageEventArgs<HK2_FILE>(packet.head, packet.data.file);
                        RaiseEvent(FileTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // Start, stop, priority, segment and update runline commands all deliver the
                // rlnTug member through RunlineTypedIncomingMessage.
                case HK_CMD.CMD_HK_START_RUNLINE:
                case HK_CMD.CMD_HK_STOP_RUNLINE:
                case HK_CMD.CMD_HK_RUNLINE_PRIORITY:
                case HK_CMD.CMD_HK_START_SEGMENT:
                case HK_CMD.CMD_HK_STOP_SEGMENT:
                case HK_CMD.CMD_HK_UPDATE_RUNLINE:
                    {
                        var ea = new TypedMessageEventArgs<HK2_RUNLINE>(packet.head, packet.data.rlnTug);
                        RaiseEvent(RunlineTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_HK_LOAD_RUNLINE_EXTERNALLY:
                case HK_CMD.CMD_HK_REMOVE_RUNLINE_EXTERNALLY:
                    {
                        // With the base IsTug returning false, these external load and remove
                        // commands raise nothing at all, not even UnrecognizedIncomingMessage,
                        // unless a subclass overrides IsTug to return true.
                        if (IsTug())
                        {
                            var ea = new TypedMessageEventArgs<HK2_RUNLINE>(packet.head, packet.data.rlnTug);
                            RaiseEvent(RunlineTypedIncomingMessage, ea);
                            RaiseEvent(AnyTypedIncomingMessage, ea);
                        }
                    }
                    break;

                // Seven rig-move commands, from anchor and barge updates to tug refresh, share the
                // rm payload and RigmoveTypedIncomingMessage.
                case HK_CMD.CMD_RM_UPDATE_ANCHOR:
                case HK_CMD.CMD_RM_UPDATE_BARGE:
                case HK_CMD.CMD_RM_ASSIGN:
                case HK_CMD.CMD_RM_PICKUP:
                case HK_CMD.CMD_RM_DROP:
                case HK_CMD.CMD_RM_RACK:
                case HK_CMD.CMD_RM_REFRESH_TUG:
                    {

                        var ea = new TypedMessageEventArgs<HK2_RIGMOVE_DATA>(packet.head, packet.data.rm);
                        RaiseEvent(RigmoveTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // The remove and move commands share the mlb payload even though they come from
                // different command groups.
                case HK_CMD.CMD_KH_REMOVE_MLB:
                case HK_CMD.CMD_RM_MOVE_MLB:
                    {

                        var ea = new TypedMessageEventArgs<HK2_MLB_DATA>(packet.head, packet.data.mlb);
                        RaiseEvent(MlbTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_KH_EVENT:
                    {

                        var ea = new TypedMessageEventArgs<HK2_EVENT_DATA>(packet.head, packet.data._event);
                        RaiseEvent(EventTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // Advisory, both alarm kinds and tug information all arrive as the raw member
                // through RawTypedIncomingMessage.
                case HK_CMD.CMD_KH_ADVIS_MSG:
                case HK_CMD.CMD_HH_ALARM:
                case HK_CMD.CMD_KK_ALARM:
                case HK_CMD.CMD_RM_TUG_INFORMATION:
                    {

                        var ea = new TypedMessageEventArgs<HK2_RAW_DATA>(packet.head, packet.data.raw);
                        RaiseEvent(RawTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_HK_SIDEBOAT_RUNLINE:
                    {

                        var ea = new TypedMessageEventArgs<HK2_RUNLINE_TCPIP>(packet.head, packet.data.runline_tcpip);
                        RaiseEvent(RunlineTcpipTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // New data, reinit, remove and correction commands are all decoded as position
                // data.
                case HK_CMD.CMD_KH_NEW_ORD_DATA:
                case HK_CMD.CMD_KH_REINIT_OBJECT:
                case HK_CMD.CMD_KH_REMOVE_OBJECT:
                case HK_CMD.CMD_KK_DUSBL_CORRECTION:
                    {

                        var ea = new TypedMessageEventArgs<HK2_POS_DATA>(packet.head, packet.data.pos_data);
                        RaiseEvent(PositionTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_KH_AIS_DATA:
                    {

                        var ea = new TypedMessageEventArgs<HK2_AIS_DATA>(packet.head, packet.data.ais_data);
                        RaiseEvent(AisTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_HK_NEW_LINE_DATA:
                    {

                        var ea = new TypedMessageEventArgs<HK2_LINE_DATA>(packet.head, packet.data.line_data);
                        RaiseEvent(LineDataTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                        // After both events are raised, the line data fields are also written to
                        // the console for every such packet.
                        rac_LineTypedIncomingMessage(ea);
                    }
                    break;

                // This raw-data command maps to the raw_data member and DllTypedIncomingMessage,
                // not to RawTypedIncomingMessage.
                case HK_CMD.CMD_KH_RAW_DATA:
                    {

                        var ea = new TypedMessageEventArgs<HK2_DLL_DATA>(packet.head, packet.data.raw_data);
                        RaiseEvent(DllTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // Load and update waypoint commands are always delivered, unlike the bearing
                // commands below.
                case HK_CMD.CMD_KH_LOAD_WAYPOINT:
                case HK_CMD.CMD_KH_UPDATE_WAYPOINT:
                    {

                        var ea = new TypedMessageEventArgs<HK2_WAYPOINT_DATA>(packet.head, packet.data.waypoint);
                        RaiseEvent(WaypointTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_HK_NEW_WAYPOINT_BEARING:
                case HK_CMD.CMD_HK_REMOVE_WAYPOINT_BEARING:
                    {
                        // Same gate as the external runline commands: new and remove waypoint
                        // bearing raise nothing while IsTug returns false.
                        if (IsTug())
                        {
                            var ea = new TypedMessageEventArgs<HK2_WAYPOINT_DATA>(packet.head, packet.data.waypoint);
                            RaiseEvent(WaypointTypedIncomingMessage, ea);
                            RaiseEvent(AnyTypedIncomingMessage, ea);
                        }
                    }
                    break;

                case HK_CMD.CMD_HK_STARTSTOP_SUPERVISOR:
                    {
                        TypedMessageEventArgs<HK2_StartStopSupervisor> ea = new TypedMessageEventArgs<HK2_StartStopSupervisor>(packet.head, packet.data.StartStopSupervisorMessage);
                        RaiseEvent(SupervisorStartStopMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_HK_SUPERVISOR_ACKNOWLEDGE:
                    {
                        TypedMessageEventArgs<HK2_Acknowledge> ea = new TypedMessageEventArgs<HK2_Acknowledge>(packet.head, packet.data.SupervisorAcknowledge);
                        RaiseEvent(SupervisorAcknowledgeMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // The supervisor send-runline command is decoded as the request-IP-to-location
                // payload and raised on SupervisorRequestIPToLocationMessage.
                case HK_CMD.CMD_HK_SUPERVISOR_SEND_RUNLINE:
                    {
                        TypedMessageEventArgs<HK2_SupervisorRequestIPToLocation> ea = new TypedMessageEventArgs<HK2_SupervisorRequestIPToLocation>(packet.head, packet.data.Hk2RequestIpToLocationToLocation);
                        RaiseEvent(SupervisorRequestIPToLocationMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);

                    }
                    break;

                case HK_CMD.CMD_HK_SUPERVISOR_SEND_STATICOBJECT_FILE_TOMASTER:
                    {
                        TypedMessageEventArgs<HK2_SupervisorSendStaticObjectFileToMaster> ea = new TypedMessageEventArgs<HK2_SupervisorSendStaticObjectFileToMaster>(packet.head, packet.data.Hk2SupervisorSendStaticObjectFileToMaster);
                        RaiseEvent(SupervisorSendStaticObjectMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_HK_SUPERVISOR_SEND_BOUNDARY:
                    {
                        TypedMessageEventArgs<HK2_SupervisorSendBoundaryLineToMaster> ea = new TypedMessageEventArgs<HK2_SupervisorSendBoundaryLineToMaster>(packet.head, packet.data.Hk2SendBoundaryLineToMaster);
                        RaiseEvent(SupervisorBoundaryMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_HK_SUPERVISOR_VEHICLE_CONTROL_MESSAGE:
                    {
                        TypedMessageEventArgs<HK2_SupervisorVehicleControlMessage> ea = new TypedMessageEventArgs<HK2_SupervisorVehicleControlMessage>(packet.head, packet.data.SupervisorVehicleControlMessage);
                        RaiseEvent(SupervisorVehicleControlMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // Start and stop coverage assist both use the SupervisorCoverageAssist member and
                // the same event; only head.cmd tells them apart.
                case HK_CMD.CMD_HK_SUPERVISOR_START_COVERAGE_ASSIST:
                    {
                        TypedMessageEventArgs<HK2_SupervisorCoverageAssist> ea = new TypedMessageEventArgs<HK2_SupervisorCoverageAssist>(packet.head, packet.data.SupervisorCoverageAssist);
                        RaiseEvent(SupervisorCoverageAssistMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_HK_SUPERVISOR_STOP_COVERAGE_ASSIST:
                    {
                        TypedMessageEventArgs<HK2_SupervisorCoverageAssist> ea = new TypedMessageEventArgs<HK2_SupervisorCoverageAssist>(packet.head, packet.data.SupervisorCoverageAssist);
                        RaiseEvent(SupervisorCoverageAssistMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_HK_SUPERVISOR_COVERAGE_ASSIST_REQUEST_SETTINGS:
                    {
                        TypedMessageEventArgs<HK2_SupervisorCoverageAssistRequestSettings> ea = new TypedMessageEventArgs<HK2_SupervisorCoverageAssistRequestSettings>(packet.head, packet.data.SupervisorCoverageAssistRequestSettings);
                        RaiseEvent(SupervisorCoverageAssistSettingsRequestMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);

                    }
                    break;

                case HK_CMD.CMD_HK_SUPERVISOR_COVERAGE_ASSIST_SEND_SETTINGS:
                    {
                        TypedMessageEventArgs<HK2_SupervisorCoverageAssistSettings> ea = new TypedMessageEventArgs<HK2_SupervisorCoverageAssistSettings>(packet.head, packet.data.SupervisorCoverageAssistSettings);
                        RaiseEvent(SupervisorCoverageAssistSettingsMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);

                    }
                    break;


                // The master's settings message reuses the supervisor settings payload and event,
                // so one handler receives settings from both sides.
                case HK_CMD.CMD_HK_MASTER_COVERAGE_ASSIST_SEND_SETTINGS:
                    {
                        TypedMessageEventArgs<HK2_SupervisorCoverageAssistSettings> ea = new TypedMessageEventArgs<HK2_SupervisorCoverageAssistSettings>(packet.head, packet.data.SupervisorCoverageAssistSettings);
                        RaiseEvent(SupervisorCoverageAssistSettingsMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    
                    }
                    break;

                case HK_CMD.CMD_HK_SUPERVISOR_COVERAGE_ASSIST_RUNLINE:
                    {
                        TypedMessageEventArgs<HK2_SupervisorCoverageAssistRunline> ea = new TypedMessageEventArgs<HK2_SupervisorCoverageAssistRunline>(packet.head, packet.data.SupervisorCoverageAssistRunline);
                        RaiseEvent(SupervisorCoverageAssistRunlineMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    } break;

                case HK_CMD.CMD_HK_SUPERVISOR_BUILD_ONLINE_DTM:
                    {
                        TypedMessageEventArgs<HK2_Supervisor_BUILD_ONLINE_DTM> ea = new TypedMessageEventArgs<HK2_Supervisor_BUILD_ONLINE_DTM>(packet.head, packet.data.SupervisorBuildOnlineDTM);
                        RaiseEvent(SupervisorBuildOnlineDTMMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    } break;

                case HK_CMD.CMD_HK_SUPERVISOR_DELETEOBJECT:
                    {
                        TypedMessageEventArgs<HK2_Supervisor_DeleteObject> ea = new TypedMessageEventArgs<HK2_Supervisor_DeleteObject>(packet.head, packet.data.Supervisor_DeleteObject);
                        RaiseEvent(Supervisor_DeleteObjectMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_HK_MASTER_DELETEOBJECT:
                    {
                        TypedMessageEventArgs<HK2_Master_DeleteObject> ea = new TypedMessageEventArgs<HK2_Master_DeleteObject>(packet.head, packet.data.Master_DeleteObject);
                        RaiseEvent(Master_DeleteObjectMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_KH_LOG_STATUS:
                    {

                        var ea = new TypedMessageEventArgs<HK2_LOG_DATA>(packet.head, packet.data.log_data);
                        RaiseEvent(LogDataTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // Sub-commands are passed on as the sub member for subscribers to decode further.
                case HK_CMD.CMD_SUB:
                    {

                        var ea = new TypedMessageEventArgs<HK2_SUB_PACKET>(packet.head, packet.data.sub);
                        RaiseEvent(SubcmdTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // Bird data shares the tailbuoy payload and event with tailbuoy data.
                case HK_CMD.CMD_KH_TAILBUOY_DATA:
                case HK_CMD.CMD_KH_BIRD_DATA:
                    {

                        var ea = new TypedMessageEventArgs<HK2_TAILBUOY_DATA>(packet.head, packet.data.tailbuoy_data);
                        RaiseEvent(TailbuoyTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_KH_ID_ADD_DATA:
                    {

                        var ea = new TypedMessageEventArgs<HK2_DAQ>(packet.head, packet.data.daq_data);
                        RaiseEvent(DaqTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_KH_OBJECT_DETAILS:
                    {

                        var ea = new TypedMessageEventArgs<HK2_OBJINF>(packet.head, packet.data.obj_inf);
                        RaiseEvent(ObjInfoTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_KH_GEODESY:
                    {

                        var ea = new TypedMessageEventArgs<HK2_GEODESY>(packet.head, packet.data.np_geodesy);
                        RaiseEvent(GeodesyTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                case HK_CMD.CMD_ADCP_DATA:
                    {

                        var ea = new TypedMessageEventArgs<HK2_ADCP>(packet.head, packet.data.adcp);
                        RaiseEvent(AdcpTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // User broadcasts reuse the raw member and RawTypedIncomingMessage, alongside
                // alarms and advisories.
                case HK_CMD.CMD_HH_USER_BROADCAST:
                    {

                        var ea = new TypedMessageEventArgs<HK2_RAW_DATA>(packet.head, packet.data.raw);
                        RaiseEvent(RawTypedIncomingMessage, ea);
                        RaiseEvent(AnyTypedIncomingMessage, ea);
                    }
                    break;

                // Unknown commands raise only UnrecognizedIncomingMessage; AnyTypedIncomingMessage
                // is skipped here.
                default:
                    {
                        var ea = new TypedMessageEventArgs<HK2_PACKET>(packet.head, packet);
                        RaiseEvent(UnrecognizedIncomingMessage, ea);
                    }
                    break;
            }
        }


        /// <summary>
        /// Returns true only when the sender's IPv4 address equals this host's first IPv4 address
        /// and the sender's process id equals this process's id. For example, a packet from this
        /// host with pid 0 returns false and is delivered.
        /// </summary>
        private bool DoesMessageOriginateFromSameHelmsman(HK2_PACKET packet)
        {
            // The host name is resolved again on every call. If the host has no IPv4 address,
            // FirstOrDefault yields null, the Equals check below is false, and the packet counts
            // as foreign.
            var localhost = Dns.GetHostEntry(Dns.GetHostName())
                .AddressList
                .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);

            // The sender address is rebuilt from the header field so it can be compared with the
            // local IPAddress by value.
            var senderIp = new IPAddress(packet.head.sender.ipAddress);
            if (!senderIp.Equals(localhost))
            {
                return false;
            }

            var localuser = Environment.UserName;
            var sendersuser = packet.head.sender.user;
            if (!String.IsNullOrEmpty(sendersuser))
            {
                localuser.StartsWith(sendersuser);
            }

            var localpid = Process.GetCurrentProcess().Id;
            var senderpid = packet.head.sender.pid;
            // A non-positive pid is treated as unknown and never matches, so only a positive pid
            // equal to the local one marks the packet as an echo.
            if (senderpid <= 0 || localpid != senderpid)
            {
                return false;
            }

            return true;
        }


        private bool MessageIsNotLocalAlarmOrOriginatesFromLocalHelmsman(HK2_PACKET packet)
        {
            var localhost = Dns.GetHostEntry(Dns.GetHostName())
                .AddressList
                .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);

            var senderIp = new IPAddress(packet.head.sender.ipAddress);

            var cmdString = packet.head.cmd.ToString();
            if (IsTug() && cmdString.StartsWith("CMD_HK"))
            {
                if (cmdString.Contains("EXTERNALLY") || cmdString == HK_CMD.CMD_HK_NEW_WAYPOINT_BEARING.ToString()
                    || cmdString == HK_CMD.CMD_HK_REMOVE_WAYPOINT_BEARING.ToString()
                    || cmdString == HK_CMD.CMD_HK_STOP_SEGMENT.ToString())
                {
                    return false;
                }
            }

            return senderIp.Equals(localhost) && packet.head.cmd != HK_CMD.CMD_KK_ALARM
                    && (cmdString.StartsWith("CMD_HK") || cmdString.StartsWith("CMD_HH"));
        }

        /// <summary>
        /// Virtual switch for tug-only commands; the base returns false, so the external runline
        /// and waypoint bearing cases in HandleIncomingPacket stay closed until a subclass
        /// overrides it.
        /// </summary>
        protected virtual bool IsTug()
        {
            return false;
        }

        /// <summary>
        /// Hook for a derived class to report connection changes; it only forwards to RaiseEvent.
        /// </summary>
        protected virtual void OnConnectionStateChange(NaviSuiteComSocketEventArgs ea)
        {
            RaiseEvent(ConnectionStateChange, ea);
        }

        /// <summary>
        /// Hook for a derived class to report sent messages; it performs no checksum or decoding.
        /// </summary>
        protected virtual void OnOutgoingMessage(NaviSuiteComSocketEventArgs ea)
        {
            RaiseEvent(OutgoingMessage, ea);
        }

        /// <summary>
        /// Static console dump of the line data fields, called from the CMD_HK_NEW_LINE_DATA case
        /// after both events are raised.
        /// </summary>
        protected static void rac_LineTypedIncomingMessage(TypedMessageEventArgs<HK2_LINE_DATA> e)
        {
            System.Console.WriteLine("rac_LineTypedIncomingMessage:");
            System.Console.WriteLine(".no   {0}", e.value.no);
            System.Console.WriteLine(".dal   {0}", e.value.dal);
            System.Console.WriteLine(".dcc   {0}", e.value.dcc);
            System.Console.WriteLine(".deol   {0}", e.value.deol);
            System.Console.WriteLine(".deos   {0}", e.value.deos);
            System.Console.WriteLine(".dol   {0}", e.value.dol);
            System.Console.WriteLine(".dsol   {0}", e.value.dsol);
            System.Console.WriteLine(".id   {0}", e.value.id);
            System.Console.WriteLine(".kp   {0}", e.value.kp);
            System.Console.WriteLine(".name   {0}", e.value.name);
        }

        /// <summary>
        /// Central raiser for every event here. Because the event's delegate is passed in as a
        /// value, the null check and the call use the same snapshot, so an unsubscribe between them
        /// cannot cause a null call.
        /// </summary>
        protected void RaiseEvent<T>(EventHandler<T> ehandler, T ea) where T : EventArgs
        {
            if (ehandler == null)
            {
                return;
            }

            try
            {
                // A multicast delegate stops at the first subscriber that throws, so later
                // subscribers of this event are skipped; the caller's next RaiseEvent, such as
                // AnyTypedIncomingMessage, still runs.
                ehandler(this, ea);
            }
            catch (Exception x)
            {
                OnUserException(x);
            }
        }

        /// <summary>
        /// The empty catch swallows anything the callback throws, including the
        /// NullReferenceException raised when no callback is set, so user exceptions can never
        /// escape back into the receive path.
        /// </summary>
        private void OnUserException(Exception user_exception)
        {
            try
            {
                usercode_exception_callback(user_exception);
            }
            catch
            {

            }
        }
    }
}
