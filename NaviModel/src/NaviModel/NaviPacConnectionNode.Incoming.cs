using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Alvetro.Common.AlertCenter;
using NaviModel.Vehicles;
using NaviSuiteCommunication;

namespace NaviModel
{
    /// <summary>
    /// What this program does with the NaviSuite messages it receives, whichever link brings them
    /// (the NaviPac link, or a VehicleManager passing on the NaviSuite packets of its NaviScan
    /// link): alerts, line data, runline and waypoint notices, and the supervisor / supervised
    /// master messages (the other end of SyncRoot's and DataModel's Transmit... methods).
    /// </summary>
    public partial class NaviPacConnectionNode
    {
        /// <summary>The nodes that pass NaviSuite messages on to these handlers (VehicleManagers).</summary>
        public static readonly List<NaviSuiteConnectionNode> DistributeNodes = new List<NaviSuiteConnectionNode>();

        public static void OnNewDistributeNode(NaviSuiteConnectionNode node)
        {
            lock (DistributeNodes)
            {
                if (!DistributeNodes.Contains(node))
                    DistributeNodes.Add(node);
            }
        }

        /// <summary>
        /// A "$RAW" packet is an alert (ivalue its type, data its text); a packet with id 4 and no
        /// sid is a remote asking the master for its details (SyncRoot.GetDetailsFromMaster).
        /// </summary>
        public static void OnRawTypedIncomingMessage(NaviSuiteConnectionNode node, TypedMessageEventArgs<HK2_RAW_DATA> e, Dictionary<string, ZoneSnoozedAlert> snoozedAlerts)
        {
            var raw = e.value;
            if (raw.sid.TrimEnd('\0') == "$RAW")
            {
                string text = Encoding.ASCII.GetString(raw.data).TrimEnd('\0');
                GlobalSingleton.MF_BeginInvoke(() => AlertAlarmWindow(snoozedAlerts, raw.id, text, raw.ivalue));
            }
            else if (raw.id == 4)
            {
                GlobalSingleton.MF_BeginInvoke(() => node.OnUpdateRemotes());
            }
        }

        /// <summary>Line data (KP, distances along and across the line) of one object goes to live data under "Runline".</summary>
        public static void OnLineDataTypedIncomingMessage(NaviSuiteConnectionNode node, object sender, TypedMessageEventArgs<HK2_LINE_DATA> e)
        {
            var line = e.value;
            Vessel vessel = node.getSelectables<Vessel>().FirstOrDefault(o => o.ObjectNo == line.no);
            if (vessel == null)
                return;
            var ld = GlobalSingleton.LiveDataHandler;
            const string group = "Runline";
            ld.AddData(vessel, line.name.TrimEnd('\0'), "Runline name", group);
            ld.AddData(vessel, line.kp, "KP", group, "");
            ld.AddDoubleWithXYUnit(vessel, line.dal, "DAL", group);
            ld.AddDoubleWithXYUnit(vessel, line.dcc, "DCC", group);
            ld.AddDoubleWithXYUnit(vessel, line.dol, "DOL", group);
            ld.AddDoubleWithXYUnit(vessel, line.dsol, "DSOL", group);
            ld.AddDoubleWithXYUnit(vessel, line.deol, "DEOL", group);
            ld.AddDoubleWithXYUnit(vessel, line.deos, "DEOS", group);
        }

        /// <summary>053's HK2_WAYPOINT_DATA holds no fields, so only the notice itself is shown.</summary>
        public static void OnIncomingWaypointMessage(NaviSuiteConnectionNode node, TypedMessageEventArgs<HK2_WAYPOINT_DATA> e)
        {
            GlobalSingleton.LogMessage($"{node.EModel.Name}: waypoint message {e.header.cmd}");
        }

        /// <summary>053's HK2_RUNLINE holds no fields, so only the notice itself is shown.</summary>
        public static void OnIncomingRunlineMessage(NaviSuiteConnectionNode node, TypedMessageEventArgs<HK2_RUNLINE> e)
        {
            GlobalSingleton.LogMessage($"{node.EModel.Name}: runline message {e.header.cmd}");
        }

        private static bool IsMyAddress(byte[] ipAddress)
        {
            return SyncRoot.isLocalIP(new IPAddress(ipAddress).ToString());
        }

        /// <summary>The supervisor shares its view: the program it is addressed to moves its camera there.</summary>
        public static void OnSupervisorRequestIpToLocationMessage(TypedMessageEventArgs<HK2_SupervisorRequestIPToLocation> e)
        {
            var m = e.value;
            if (!IsMyAddress(m.ipAddress))
                return;
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                var camera = GlobalSingleton.glp.Camera;
                camera.CameraDistance_cm = m.CameraDistance_cm;
                camera.XAngle_deg = m.CameraOrientationX;
                camera.YAngle_deg = m.CameraOrientationY;
                camera.ZAngle_deg = m.CameraOrientationZ;
                camera.SetTarget(new Alvetro.Common.MGeometry.EVector3D(m.Easting_cm, m.Northing_cm, m.Depth_cm));
                GlobalSingleton.updateAllViews();
            });
        }

        /// <summary>
        /// A supervisor asks the master to start or stop supervising it. With the master's password
        /// the master takes the supervisor's address, becomes (un)supervised and acknowledges.
        /// </summary>
        public static void OnSupervisedMasterStartStop(TypedMessageEventArgs<HK2_StartStopSupervisor> e)
        {
            var m = e.value;
            if (!SyncRoot.IsMaster())
                return;
            SyncRoot syncRoot = GlobalSingleton.DataModel.GetSyncRoot();
            if (m.password != syncRoot.password)
            {
                GlobalSingleton.LogError("Supervisor request with a wrong password from " + new IPAddress(m.ipAddress));
                return;
            }
            syncRoot.mySupervisorIP = new IPAddress(m.ipAddress);
            SyncRoot.SetSupervised(m.start);
            GlobalSingleton.LogMessage((m.start ? "Supervised by " : "Supervision stopped by ") + syncRoot.mySupervisorIP);
            GlobalSingleton.DataModel.TransmitAcknowledge(m.start ? SupervisedMasterAcknowledgeTypes.StartSupervisedMasterSuccess : SupervisedMasterAcknowledgeTypes.StopSupervisionSuccessful, m.start, Guid.Empty);
        }

        /// <summary>An acknowledge from the other end (remoteIp: the link's peer): shown, and the supervisor's coverage-assist state follows it.</summary>
        public static void OnSupervisorAcknowledge(NaviSuiteConnectionNode node, string remoteIp, TypedMessageEventArgs<HK2_Acknowledge> e)
        {
            var ack = (SupervisedMasterAcknowledgeTypes)e.value.acknowledge_type;
            string from = new IPAddress(e.value.ipAddress) + (remoteIp == null ? "" : " via " + remoteIp);
            switch (ack)
            {
                case SupervisedMasterAcknowledgeTypes.StartSupervisedMasterSuccess:
                    GlobalSingleton.DataModel.GetSyncRoot().SupervisorRequested = false;
                    break;
                case SupervisedMasterAcknowledgeTypes.CoverageAssistStartSucceeded:
                    SyncRoot.IsSupervisingCoverageAssist = true;
                    break;
                case SupervisedMasterAcknowledgeTypes.CoverageAssistStopSucceeded:
                    SyncRoot.IsSupervisingCoverageAssist = false;
                    break;
            }
            string text = $"{ack} ({from})";
            if (ack.ToString().Contains("Fail"))
                AlertAbout.Warning("SupervisorAcknowledge" + (int)ack, text);
            else
                GlobalSingleton.LogMessage(text);
        }

        /// <summary>The project file uploaded by the supervisor, as the master holds it: a path in the project folder, or where the upload of an absolute (temporary) path lands.</summary>
        private static string UploadedFile(string relpath)
        {
            relpath = relpath.TrimEnd('\0');
            return Path.IsPathRooted(relpath) ? relpath : Path.Combine(GlobalSingleton.DataModel.getProjectFolder(), relpath);
        }

        /// <summary>The supervisor sent a boundary line's file before starting coverage assist: the master checks it arrived and acknowledges.</summary>
        public static void OnSupervisorBoundaryMessage(TypedMessageEventArgs<HK2_SupervisorSendBoundaryLineToMaster> e)
        {
            bool arrived = File.Exists(UploadedFile(e.value.relpath));
            GlobalSingleton.DataModel.TransmitAcknowledge(arrived ? SupervisedMasterAcknowledgeTypes.LineTransferSucceeded : SupervisedMasterAcknowledgeTypes.LineTransferFailed, arrived, e.value.LineGuid);
        }

        /// <summary>
        /// The supervisor uploaded a project item (the XML of its top-level branch): the master reads
        /// it into its project, from the nearest node of the branch that it already has (new
        /// children are added by that node's loading) or as a new top node, and acknowledges.
        /// </summary>
        public static void OnSupervisorSendStaticObjectMessage(TypedMessageEventArgs<HK2_SupervisorSendStaticObjectFileToMaster> e)
        {
            var m = e.value;
            string file = UploadedFile(m.relpath);
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                bool ok = false;
                try
                {
                    XDocument doc = XDocument.Load(file);
                    XElement node = doc.Descendants("GUID").FirstOrDefault(x => x.Value == m.ToppingContainerGuid.ToString())?.Parent;
                    var all = GlobalSingleton.DataModel.getSelectables<ENMSelectable>();
                    for (; node != null; node = node.Parent)
                    {
                        string guid = node.Element("GUID")?.Value;
                        ENMSelectable local = all.FirstOrDefault(o => o.GUID.ToString() == guid);
                        if (local != null)
                        {
                            ENMSelectable.SerializeFromXml(node, local, false);
                            ok = true;
                            break;
                        }
                    }
                    if (!ok)
                    {
                        // None of the branch is here yet: its top node comes in under the project, as the remotes' sync adds a new manager.
                        ENMSelectable sel = GlobalSingleton.DataModel.LoadSelectable(doc.Root, null, ENMSelectable.ch_max_byte_array_length, false);
                        sel.SetGUID(new Guid(doc.Root.Element("GUID").Value));
                        GlobalSingleton.DataModel.getSelectable<EProject>().AddChild(sel);
                        ok = true;
                    }
                    GlobalSingleton.updateAllViews();
                }
                catch (Exception ex)
                {
                    GlobalSingleton.LogError("Item from supervisor: " + ex.Message);
                }
                GlobalSingleton.DataModel.TransmitAcknowledge(ok ? SupervisedMasterAcknowledgeTypes.FileTransferSucceeded : SupervisedMasterAcknowledgeTypes.FileTransferFailed, ok, m.ToppingContainerGuid);
            });
        }

        /// <summary>The supervisor's vehicle-control command (VehicleControlWindow.VehicleControlMessages) done by the master on the vehicle with obNum.</summary>
        public static void OnSupervisorVehicleControlMessage(TypedMessageEventArgs<HK2_SupervisorVehicleControlMessage> e)
        {
            var m = e.value;
            if (!SyncRoot.IsMaster())
                return;
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                Vessel vessel = GlobalSingleton.DataModel.getSelectables<Vessel>().FirstOrDefault(o => o.ObjectNo == m.obNum);
                if (vessel == null)
                    return;
                var message = (VehicleControlWindow.VehicleControlMessages)m.vcMessage;
                switch (message)
                {
                    case VehicleControlWindow.VehicleControlMessages.select:
                        vessel.OnNewStaticObjectSelected(GlobalSingleton.DataModel.getSelectables<ENMSelectable>().FirstOrDefault(o => o.GUID == m.staticNPobjGuid));
                        break;
                    case VehicleControlWindow.VehicleControlMessages.start:
                        vessel.OnStartLoggingCommand();
                        break;
                    case VehicleControlWindow.VehicleControlMessages.emergencyStop:
                        vessel.SendAutoEmergencyStop();
                        vessel.OnNewStaticObjectSelected(null);
                        vessel.OnStopLoggingCommand();
                        break;
                    case VehicleControlWindow.VehicleControlMessages.stop:
                        vessel.OnNewStaticObjectSelected(null);
                        vessel.OnStopLoggingCommand();
                        break;
                    case VehicleControlWindow.VehicleControlMessages.next:
                        vessel.OnNextSegmentCommand();
                        break;
                    case VehicleControlWindow.VehicleControlMessages.nextParallel:
                        vessel.OnNextParallel();
                        break;
                    case VehicleControlWindow.VehicleControlMessages.invert:
                        vessel.OnInvertLineCommand();
                        break;
                    case VehicleControlWindow.VehicleControlMessages.reverseParellel:
                        vessel.OnReverseStepCommand();
                        GlobalSingleton.DataModel.TransmitAcknowledge(vessel.ParallelStepDirection == Vessel.ParallelDirection.Increasing
                            ? SupervisedMasterAcknowledgeTypes.ReverseStepParallelDirectionToIncreasing
                            : SupervisedMasterAcknowledgeTypes.ReverseStepParallelDirectionToDecreasing, true, m.staticNPobjGuid);
                        break;
                    case VehicleControlWindow.VehicleControlMessages.mode:
                        vessel.SetSurveyingMode((SurveyingMode)m.optionalMessage);
                        break;
                    case VehicleControlWindow.VehicleControlMessages.transmitDPWaypoint:
                        vessel.Transmit_DP_Waypoint_Data();
                        break;
                    case VehicleControlWindow.VehicleControlMessages.Goto:
                        // As the supervisor's window does: one "GoToLocation" waypoint, moved to the point (cm).
                        var point_cm = new Alvetro.Common.MGeometry.EVector3D(m.x, m.y, m.z);
                        var wpm = GlobalSingleton.DataModel.GetWaypointManager(true);
                        var container = wpm.getSelectables<WaypointFile>().FirstOrDefault(o => o.GUID == m.FileGuid || o.Name == "GoToLocation") ?? wpm.AddContainer("GoToLocation");
                        var wp = container.getSelectables<Waypoint>().FirstOrDefault(o => o.GUID == m.staticNPobjGuid || o.Name == "GoToLocation");
                        if (wp == null)
                        {
                            wp = new Waypoint(point_cm * 0.01) { Name = "GoToLocation" };
                            container.AddWayPoint(wp);
                        }
                        else
                            wp.SetPositionEND_cm(point_cm);
                        vessel.OnNewWaypoint(wp);
                        break;
                    default:
                        GlobalSingleton.LogMessage($"Vehicle control {message} from the supervisor for {vessel.EModel.Name} is not done on the master.");
                        break;
                }
                GlobalSingleton.updateAllViews();
            });
        }

        /// <summary>Start (a boundary GUID) or stop (Guid.Empty) of coverage assist asked by the supervisor.</summary>
        public static void OnSupervisorCoverageAssistMessage(TypedMessageEventArgs<HK2_SupervisorCoverageAssist> e)
        {
            Guid guid = e.value.BoundaryLineGuid;
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                if (guid == Guid.Empty)
                {
                    CoverageAssist.StopCoverageAssist();
                    GlobalSingleton.DataModel.TransmitAcknowledge(SupervisedMasterAcknowledgeTypes.CoverageAssistStopSucceeded, false, guid);
                    return;
                }
                ENMSelectable boundary = GlobalSingleton.DataModel.getSelectables<ENMSelectable>().FirstOrDefault(o => o.GUID == guid);
                if (boundary == null)
                {
                    GlobalSingleton.DataModel.TransmitAcknowledge(SupervisedMasterAcknowledgeTypes.CoverageAssistToggleFailed, false, guid);
                    return;
                }
                CoverageAssist.StartCoverageAssist(boundary);
                GlobalSingleton.DataModel.TransmitAcknowledge(SupervisedMasterAcknowledgeTypes.CoverageAssistStartSucceeded, true, guid);
            });
        }

        /// <summary>The supervisor asks for the running coverage assist's settings: the master sends them.</summary>
        public static void OnSupervisorCoverageAssistSettingsRequestMessage()
        {
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                CoverageAssist ca = GlobalSingleton.DataModel.getSelectable<CoverageAssist>();
                if (ca?.boundary == null)
                {
                    GlobalSingleton.DataModel.TransmitAcknowledge(SupervisedMasterAcknowledgeTypes.RequestCoverageAssitsSettingsFailed, false, Guid.Empty);
                    return;
                }
                SyncRoot.TransmitSupervisorCoverageAssistSendSettingsMessage(CoverageAssist.SupervisorSupervisedMode.GetSettings(ca), HK_CMD.CMD_HK_SUPERVISOR_COVERAGE_ASSIST_SEND_SETTINGS);
            });
        }

        /// <summary>
        /// Coverage-assist settings: on the supervisor (the master's answer) the user edits them and
        /// they go back; on the master (the supervisor's edit) they are applied.
        /// </summary>
        public static void OnSupervisorCoverageAssistSettingsMessage(TypedMessageEventArgs<HK2_SupervisorCoverageAssistSettings> e)
        {
            var settings = e.value;
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                if (SyncRoot.IsSupervisor())
                    SyncRoot.TransmitSupervisorCoverageAssistSendSettingsMessage(CoverageAssist.SupervisorSupervisedMode.onSupervisorChangeCoverageAssistSettings(settings), HK_CMD.CMD_HK_SUPERVISOR_COVERAGE_ASSIST_SEND_SETTINGS);
                else
                    CoverageAssist.ApplySettings(GlobalSingleton.DataModel.getSelectable<CoverageAssist>(), settings);
            });
        }

        /// <summary>The supervisor asks the master's coverage assist for the next runline.</summary>
        public static void OnSupervisorCoverageAssistRunlineMessage()
        {
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                CoverageAssist ca = GlobalSingleton.DataModel.getSelectable<CoverageAssist>();
                if (ca == null)
                    return;
                ca.onCreateRunline();
                GlobalSingleton.DataModel.TransmitAcknowledge(SupervisedMasterAcknowledgeTypes.CoverageAssistRunlineSucceeded, true, ca.boundary?.GUID ?? Guid.Empty);
            });
        }
    }
}
