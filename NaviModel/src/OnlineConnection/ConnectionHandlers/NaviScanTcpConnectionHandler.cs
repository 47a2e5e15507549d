
/*
 * Moves incoming data from two producers to a connection node through two queues, each drained by
 * its own background polling thread. con_onRead queues online packets, and one thread drains that
 * queue every 10 ms and dispatches each packet by type to the node. After a drain it requests a
 * view update if any handler reported a change, or if the once-a-second packet rate was
 * recalculated. AddMessage queues payload-typed byte messages, decoding wedge V2 data right away
 * on the caller's thread. A second thread drains those messages, decodes them by payload id and
 * calls the node's worker-thread entry points, routing some work through the wrapper's
 * BeginInvoke. Both threads start in the constructor and loop until Disconnect clears their flags.
 */
using NaviModel.Vehicles;

using NaviScanCommunication;
using NaviScanCommunication.Instruments;
using static NaviScanCommunication.NaviScanPackages;

using NaviSuiteCommunication;

using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;

namespace NaviModel.OnlineConnection.ConnectionHandlers
{
    public class NaviScanTcpConnectionHandler : INaviScanTcpConnectionHandler
    {
        private readonly NMOnlineConnection _naviScanConnectionNode;
        private readonly IGlobalSingletonWrapper _globalSingletonWrapper;

        /// <summary>
        /// Counts packets queued since t0 and is reset whenever the rate is recalculated.
        /// </summary>
        private int packetCount;
        private bool isDisposed;
        private double packetsPerSecond;
        /// <summary>
        /// Start of the current packet-rate window.
        /// </summary>
        private DateTime t0;

        /// <summary>
        /// Filled by con_onRead and emptied only by the packet polling thread.
        /// </summary>
        private ConcurrentQueue<OnlinePacketQueue> packets;
        private Thread messageProcessingThread;
        /// <summary>
        /// Loop condition for the packet polling thread, cleared by Disconnect.
        /// </summary>
        private bool isProcessingMessages;

        /// <summary>
        /// Filled by AddMessage and emptied only by the GUI message polling thread.
        /// </summary>
        private ConcurrentQueue<Message> naviScanMessages;
        private Thread naviScanGuiMessagesThread;
        /// <summary>
        /// Loop condition for the GUI message thread, also checked between messages inside a drain.
        /// </summary>
        private bool isHandlingNaviScanGuiMessages;

        /// <summary>
        /// Both polling threads start before the constructor returns, so the queues are being
        /// drained as soon as the object exists.
        /// </summary>
        public NaviScanTcpConnectionHandler(NMOnlineConnection naviScanConnectionNode, IGlobalSingletonWrapper globalSingletonWrapper)
        {
            _naviScanConnectionNode = naviScanConnectionNode;
            _globalSingletonWrapper = globalSingletonWrapper;
            isDisposed = false;
            packetCount = 0;
            isProcessingMessages = true;
            isHandlingNaviScanGuiMessages = true;
            packetsPerSecond = 0;
            t0 = DateTime.Now;

            packets = new ConcurrentQueue<OnlinePacketQueue>();
            messageProcessingThread = new Thread(ProcessMessages);
            messageProcessingThread.Start();

            naviScanMessages = new ConcurrentQueue<Message>();
            naviScanGuiMessagesThread = new Thread(HandleNaviScanGuiMessages);
            naviScanGuiMessagesThread.Start();
        }

        private void ProcessMessages()
        {
            // The flag is tested only at the top of each pass, so a drain already in progress runs
            // to completion before the thread exits.
            while (isProcessingMessages)
            {
                processNewPackages();
                Thread.Sleep(10); // to let the cpu breathe ......
            }
        }

        private void processNewPackages()
        {
            DateTime t1 = DateTime.Now;
            TimeSpan dt = t1 - t0;
            bool redraw = false;
            // The rate is averaged over the actual elapsed time, not a fixed second; for example,
            // 150 packets counted over 1.5 s gives 100 packets per second, and then the window
            // restarts at t1.
            if (dt.TotalSeconds > 1)
            {
                packetsPerSecond = packetCount / dt.TotalSeconds;
                t0 = t1;
                packetCount = 0;
                // A recalculated rate forces a view update even when no packet reported a change,
                // so displays of the rate stay current.
                redraw = true;
            }

            OnlinePacketQueue op;
            // Drains until the queue is empty, including packets enqueued while the drain is
            // running.
            while (packets.TryDequeue(out op))
            {
                // The OR keeps redraw true once any handler returns true, while every remaining
                // packet is still handled.
                redraw |= handlePacket(op.pkt, op.remote);
            }

            if (redraw)
            {
                // At most one view update is requested per drain, however many packets reported
                // changes.
                _globalSingletonWrapper.InvokeUpdateAllViews();
            }
        }

        public double GetPacketsPerSecond()
        {
            return packetsPerSecond;
        }

        /// <summary>
        /// Returns whether the node reports a change that needs a redraw. Unhandled packet types
        /// and any exception thrown by a node handler both give false, and catching here keeps the
        /// polling loop alive.
        /// </summary>
        protected virtual bool handlePacket(Alvetro.Utils.AlvetroIO.AlvetroOnline.onlinePacket pkt, IPEndPoint remote)
        {
            try
            {
                switch (pkt.type)
                {
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Continuous_Position:
                        return _naviScanConnectionNode.wOnMessagePos(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Continuous_Vessel:
                        return _naviScanConnectionNode.wOnMessageVessel(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Answer_ProjectLocation:
                        return _naviScanConnectionNode.wOnMessageSceneLocation(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Answer_ObjectName:
                        return _naviScanConnectionNode.wOnMessageObjectName(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Request_ObjectNameRefresh:
                        return _naviScanConnectionNode.wOnMessageRefreshObjectNames(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Answer_ENV:
                        return _naviScanConnectionNode.wOnMessageEnvironment(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Continuous_Event:
                        return _naviScanConnectionNode.wOnMessageEvent(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.POLY_PLine:
                        return _naviScanConnectionNode.wOnMessagePLine(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.POLY_Vertex:
                        return _naviScanConnectionNode.wOnMessageVertex(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.DataSource:
                        // The whole packet is stored on the node before its key-values and sender
                        // endpoint are dispatched.
                        _naviScanConnectionNode.SetDataSourcePackage(pkt);
                        return _naviScanConnectionNode.wOnDataSource(pkt.keyVal, remote);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Poly_Polygon:
                        return _naviScanConnectionNode.onPoly_Polygon(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Continuous_EXCAV:
                        return _naviScanConnectionNode.onContinuous_EXCAV(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Continuous_ADCP:
                        return _naviScanConnectionNode.onContinuous_ADCP(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Continuous_StreamerContainer:
                        return _naviScanConnectionNode.wOnMessageStreamerContainer(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Continuous_StreamerBird:
                        return _naviScanConnectionNode.wOnMessageStreamerBird(pkt.keyVal);
                    case Alvetro.Utils.AlvetroIO.AlvetroOnline.packetType.Continuous_NamedValue:
                        return _naviScanConnectionNode.wOnContinuousNamedVal(pkt.keyVal);
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }

            return false;
        }

        /// <summary>
        /// Only enqueues, so all packet handling happens later on the polling thread. Once
        /// isDisposed is set, incoming packets are dropped.
        /// </summary>
        public void con_onRead(Alvetro.Utils.AlvetroIO.ITcpConnection con, IPEndPoint remote, Alvetro.Utils.AlvetroIO.AlvetroOnline.onlinePacket pkt)
        {
            if (isDisposed)
            {
                return;
            }

            var b = new OnlinePacketQueue();
            b.pkt = pkt;
            // The sender endpoint travels with the packet because DataSource handling needs it.
            b.remote = remote;
            packetCount++;
            packets.Enqueue(b);
        }

        private void HandleNaviScanGuiMessages()
        {
            // Same loop structure as ProcessMessages, polling the message queue every 10 ms until
            // Disconnect.
            while (isHandlingNaviScanGuiMessages)
            {
                handleNaviScanGuiMessages();
                Thread.Sleep(10); // to let the cpu breathe ......
            }
        }

        private void handleNaviScanGuiMessages()
        {
            Message msg = null;

            // Checking the flag in the loop condition lets Disconnect stop a drain between
            // messages; anything still queued is left behind.
            while (isHandlingNaviScanGuiMessages && naviScanMessages.TryDequeue(out msg))
            {
                // Null entries are skipped without an alert or a view update.
                if (msg != null)
                {
                    // Every non-null message raises an info alert keyed by its payload id before
                    // it is dispatched.
                    Alvetro.Common.AlertCenter.AlertAbout.Info("74870_" + msg.id.ToString(),
                                                            "NaviScan Message");

                    if (msg.id == PayloadType.NAVISCAN_REMOTE_INSTRUMENT_CONTROL_SETUP)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnInstrumentControlSetupFromWorkerThread(m.data);
                    }


                    else if (msg.id == PayloadType.NAVISCAN_REMOTE_INSTRUMENT_CONTROL_STATE)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnInstrumentControlStateFromWorkerThread(m.data);
                    }


                    else if (msg.id == PayloadType.NAVISCAN_POSPAC_REAL_TIME)
                    {
                        // These instrument payloads are decoded here from bytes into typed
                        // structures; most other ids pass the raw bytes to the node.
                        var d = (CommonInstrumentData)NSOnlineReader.ReadDataPackage(msg.data, typeof(CommonInstrumentData));
                        _naviScanConnectionNode.OnInstrumentDataPositionFromWorkerThread(d);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_BATHYMETRY)
                    {
                        var d = (CommonInstrumentData)NSOnlineReader.ReadDataPackage(msg.data, typeof(CommonInstrumentData));
                        _naviScanConnectionNode.OnBathyFromWorkerThread(d);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_MOTION)
                    {
                        var d = (CommonInstrumentData)NSOnlineReader.ReadDataPackage(msg.data, typeof(CommonInstrumentData));
                        _naviScanConnectionNode.OnMotionFromWorkerThread(d);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_GYRO)
                    {
                        var d = (CommonInstrumentData)NSOnlineReader.ReadDataPackage(msg.data, typeof(CommonInstrumentData));
                        _naviScanConnectionNode.OnGyroFromWorkerThread(d);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_PIPETRACKER)
                    {
                        // Pipe tracker data uses its own structure type instead of
                        // CommonInstrumentData.
                        var d = (PipeInstrumentData)NSOnlineReader.ReadDataPackage(msg.data, typeof(PipeInstrumentData));
                        _naviScanConnectionNode.OnPipetrackerFromWorkerThread(d);
                    }



                    else if (msg.id == PayloadType.NAVISCAN_ECHO_SOUNDER_4_PORT)
                    {
                        // Echo sounder payloads are wrapped in scan objects built directly from
                        // the message bytes.
                        InstrumentDataScanV4 data = new TcpInstrumentDataScanV4(msg.data);
                        _naviScanConnectionNode.OnScan4FromWorkerThread(data);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_ECHO_SOUNDER_3_STBD_AND_PORT)
                    {
                        InstrumentDataScanV3 data = new TcpInstrumentDataScanV3(msg.data);
                        _naviScanConnectionNode.OnScan3FromWorkerThread(data);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_MAGNETOMETER)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnMagnetometerFromWorkerThread(m.data);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_ECHO_FAKE)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnSimulatedScan3FromWorkerThread(m.data);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_SIMULATED_REAL_TIME)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnSimulatedInstrumentDataPositionFromWorkerThread(m.data);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_WEDGE_V2)
                    {
                        var m = msg;
                        // Wedge V2 messages carry their data already decoded in obj, which
                        // AddMessage filled in; the as cast gives null if obj holds any other
                        // type.
                        _naviScanConnectionNode.OnWedgeInstrumentDataV2FromWorkerThread(m.obj as WedgeInstrumentDataV2Full);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_SIDE_SCAN_WATERFALL)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnSideScanWaterFallFromWorkerThread(m.data);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_SIDE_SCAN_COMBINED_PLAN)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnSideScanDTMFromWorkerThread(m.data);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_SIDE_SCAN_120_TOWFISH)
                    {
                        // do not use !!!!!!!!
                    }

                    else if (msg.id == PayloadType.NAVISCAN_LAS_POLAR)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnLasPolarScanFromWorkerThread(m.data);
                    }

                    else if (msg.id == PayloadType.NAVISCAN_PROFILE_EXCAVAT_ECHO_SOUNDER_4_PORT)
                    {
                        // do not use !!!!!!!!
                    }

                    else if (msg.id == PayloadType.PROJECT_INFO_REPLY)
                    {
                        var m = msg;
                        // The whole message is passed here, not just its data bytes.
                        _naviScanConnectionNode.OnProjectInfoReplyFromWorkerThread(m);
                    }

                    else if (msg.id == PayloadType.VEHICLEMANAGER)
                    {
                        var m = msg;
                        // The vehicle manager call runs later through BeginInvoke, and the
                        // null-conditional call skips it when the data model returns no manager.
                        _globalSingletonWrapper.BeginInvoke(() =>
                        {
                            _globalSingletonWrapper.GetDataModel()
                                 .GetManager<VehicleManager>(false)
                                 ?.OnReceiveMessage(m.data);
                        });
                    }

                    else if (msg.id == PayloadType.INSTRUMENT_DATA_MONITOR)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnInstrumentDataMonitorFromWorkerThread(m.data);
                    }

                    else if (msg.id == PayloadType.INSTRUMENT_STATISTICS)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnInstrumentStatisticsFromWorkerThread(m.data);
                    }

                    else if (msg.id == PayloadType.PROJECT_GEODESY)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnProjectGeodesyFromWorkerThread(m.data);
                    }

                    else if (msg.id == PayloadType.ONLINE_BACKEND_EXTERNAL_CONNECTIONS_CHANGED)
                    {
                        var m = msg;
                        _naviScanConnectionNode.OnExternalClientCountChangedMessageFromWorkerThread(m.data);
                    }
                    else if (msg.id == PayloadType.NAVISCAN_BROADCAST_2)
                    {
                        var m = msg;
                        _globalSingletonWrapper.BeginInvoke(() =>
                        {
                            BroadCast2Packet pack = default(BroadCast2Packet);
                            // The bytes are copied into the struct, and its type field then
                            // selects which member of pack.data is read.
                            MarshalUtils.BytesToStruct<BroadCast2Packet>(m.data, ref pack);
                            switch ((BroadCast2PayloadType)pack.type)
                            {
                                case BroadCast2PayloadType.Speed:
                                    _naviScanConnectionNode.SetVehicleSpeed(pack.data.speedPacket);
                                    break;
                                case BroadCast2PayloadType.Thruster:
                                    _naviScanConnectionNode.SetThrusterState(pack.data.thrusterPacket);
                                    break;
                                case BroadCast2PayloadType.AutoEmergencyStopTime:
                                    _naviScanConnectionNode.SetAutoEmergencyStopTime(pack.data.AutoEmergencyStopTimePacket);
                                    break;
                                case BroadCast2PayloadType.Mode:
                                    _naviScanConnectionNode.SetMode(pack.data.ModePacket);
                                    break;
                                case BroadCast2PayloadType.TakeControl:
                                    _naviScanConnectionNode.TakeControl(pack.data.TakeControlPacket);
                                    break;
                                case BroadCast2PayloadType.ManualSpeed:
                                    _naviScanConnectionNode.ManualSpeed(pack.data.ManualSpeedControlPacket);
                                    break;
                                case BroadCast2PayloadType.ManualHeading:
                                    _naviScanConnectionNode.ManualHeading(pack.data.ManualHeadingControlPacket);
                                    break;
                                case BroadCast2PayloadType.AutoPilotOutput:
                                    _naviScanConnectionNode.SetAutoPilotOutputLiveData(pack.data.AutoPilotOutputPacket);
                                    break;
                                case BroadCast2PayloadType.RemoteSeen:
                                    _naviScanConnectionNode.ActOnRemoteSeen();
                                    break;
                                case BroadCast2PayloadType.RemoteNotification:
                                    _naviScanConnectionNode.ActOnRemoteNotification(pack.data.NotifyRemotes);
                                    break;
                                default:
                                    // Broadcast types with no case here are logged and otherwise
                                    // ignored.
                                    _globalSingletonWrapper.LogError($"Broadcast2PaylodType Type not found {pack.type}");
                                    break;
                            }
                        });
                    }
                    else
                    {
                        // Unknown ids are reported in hex, for example 31 is shown as 0x1F.
                        var iStr = String.Format("0x{0:X}", msg.id);
                        Alvetro.Common.AlertCenter.AlertAbout.Warning("GH67",
                                                                   "Unknown message id=" + iStr);
                    }

                    // One view update is requested per message, after dispatch, even for ignored
                    // or unknown ids.
                    _globalSingletonWrapper.InvokeUpdateAllViews(_naviScanConnectionNode);
                }
            }
        }

        /// <summary>
        /// Called by the message producer, and decoding takes place on the caller's thread before
        /// the message is queued. Plain wedge packages are not queued and only raise a warning.
        /// </summary>
        public void AddMessage(byte[] data, PayloadType type)
        {
            if (type == PayloadType.NAVISCAN_WEDGE)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Warning("68345235",
                                                           $"Wedge package (0x{type:X}) is no longer supported.");
            }
            else if (type == PayloadType.NAVISCAN_WEDGE_V2)
            {
                Message msg = new Message();
                msg.id = type;
                // Wedge V2 bytes are decoded here rather than on the worker, so a package that is
                // too short throws to the caller of AddMessage and nothing is queued.
                msg.obj = interpretWedgeInstrumentDataV2(data);
                naviScanMessages.Enqueue(msg);
            }
            else
            {
                Message msg = new Message();
                msg.id = type;
                msg.data = data;
                naviScanMessages.Enqueue(msg);
            }
        }

        /// <summary>
        /// Expected layout is the header struct, then number_of_beams 4-byte floats, then
        /// number_of_lines × number_of_beams water column bytes. For example, a 64-byte header with
        /// 10 beams and 5 lines needs at least 64 + 40 + 50 = 154 bytes.
        /// </summary>
        private WedgeInstrumentDataV2Full interpretWedgeInstrumentDataV2(byte[] data)
        {
            var pdata = NSOnlineReader.ReadDataPackage<WedgeInstrumentData>(data);
            int offset = System.Runtime.InteropServices.Marshal.SizeOf(typeof(WedgeInstrumentData));
            // Sizes are computed in long so the products cannot wrap before they are compared with
            // the buffer length.
            long beamBytes = (long)pdata.number_of_beams * 4;
            long wcBytes = (long)pdata.number_of_lines * (long)pdata.number_of_beams;
            // Rejects negative sizes and any buffer shorter than the header plus the beam floats
            // plus the water column bytes.
            if (beamBytes < 0 || wcBytes < 0 || offset + beamBytes + wcBytes > data.Length)
            {
                throw new ArgumentException("Wedge package is shorter than its beam and line counts require.", nameof(data));
            }

            float[] beampattern = new float[pdata.number_of_beams];
            for (int ib = 0; ib < pdata.number_of_beams; ib++)
            {
                // Each float is read at the running offset, which advances 4 bytes per beam and
                // ends where the water column begins.
                beampattern[ib] = BitConverter.ToSingle(data, offset);
                offset += 4;
            }

            uint n_byte_wc = pdata.number_of_lines * pdata.number_of_beams;
            byte[] watercolumn = new byte[n_byte_wc];
            // The length check above guarantees this copy stays inside data.
            Array.Copy(data, offset, watercolumn, 0, n_byte_wc);

            return new WedgeInstrumentDataV2Full(pdata, beampattern, watercolumn);
        }

        /// <summary>
        /// Only clears the loop flags and returns without waiting; each thread stops after its
        /// current pass or message, and items still in the queues stay there.
        /// </summary>
        public void Disconnect()
        {
            isProcessingMessages = false;
            isHandlingNaviScanGuiMessages = false;
        }
    }
}
