using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using NaviModel.AutoEDockForm;
using NaviModel.NaviScan.Instruments;
using NaviModel.OnlineConnection;
using NaviSuiteCommunication;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static NaviScanCommunication.NaviScanPackages;

namespace Tests.JobsP
{
    // H45: NaviScan. The log command "localnaviscan" connects to NaviScan on this machine (data exchange 127.0.0.1:2305,
    // centre depth :2200): a peer here answers its requests (instrument setup, project info) as NaviScan does, and
    // the control window and logging buttons send their changes back. "playback" replays a recording (.mlog).
    public class NaviScanTests
    {
        /// <summary>
        /// Frames a payload as a 4-byte type, a 4-byte length, then the data, each int in
        /// BitConverter's machine byte order. A 5-byte payload gives a 13-byte packet.
        /// </summary>
        static byte[] Packet(PayloadType type, byte[] data) =>
            BitConverter.GetBytes((int)type).Concat(BitConverter.GetBytes(data.Length)).Concat(data).ToArray();

        /// <summary>
        /// Builds one serialized instrument reading of the given sensor type and sequence number;
        /// the values callback fills the sensor fields and must return the filled record.
        /// </summary>
        static byte[] Sample(NSSensorType type, byte seq, int ms, Func<CommonInstrumentData, CommonInstrumentData> values)
        {
            // The timestamp is ms after a point one second ago, so ms 0 is 1000 ms before now and
            // ms 200 is 800 ms before now; readings in a batch stay in their order.
            var now = DateTimeOffset.UtcNow.AddMilliseconds(ms - 1000);
            return values(new CommonInstrumentData
            {
                sensorType = (byte)type, sensorSeq = seq,
                abs_time = new TIMEVAL { tv_sec = (int)now.ToUnixTimeSeconds(), tv_usec = now.Millisecond * 1000 }
            }).Serialize();
        }

        // What NaviScan's data exchange answers: the instrument control setup (a logging switch and a button) and its
        // state, the project's instruments and their data; a change of a value is taken and its new state reported.
        static void DataExchange(System.Net.Sockets.NetworkStream s, Steps.Peer peer)
        {
            // Instrument control setup for section 255: item 0 is a BOL named Logging and item 1
            // is a BTN named New line. The program later names item 1 "Logging\New line".
            const string setup = "SECTION255|Logging|2\n0|BOL|0|Logging\n1|BTN|0|New line\n";
            // Handles one request per pass: an 8-byte header, then its payload. The loop ends when
            // Steps.Read returns null.
            for (byte[] head; (head = Steps.Read(s, 8)) != null;)
            {
                var type = (PayloadType)BitConverter.ToInt32(head, 0);
                // Bytes 4 to 7 of the header give the payload length, which is read in full before
                // the request is handled.
                string text = Encoding.ASCII.GetString(Steps.Read(s, BitConverter.ToInt32(head, 4)));
                // Each request is kept as "TypeName:payload"; the test matches the
                // InstrumentControlChangeValue entries by that prefix.
                peer.Received.Enqueue(type + ":" + text);
                var reply = new List<byte[]>();
                // The setup is followed by a state block that gives item 0 the value 0, so the
                // logging switch starts out unchecked.
                if (type == PayloadType.InstrumentControlSetup)
                    reply.Add(Packet(PayloadType.NAVISCAN_REMOTE_INSTRUMENT_CONTROL_SETUP, Encoding.ASCII.GetBytes(setup + ">INSTRUMENTCONTROLSTATE\nSECTION255\n0|0\n")));
                else if (type == PayloadType.RequestProjectInfo)
                {
                    // The project reply comes before the readings, so both instrument nodes can
                    // exist when data arrives. The two gyro readings are 100 ms apart (12.5, then
                    // 14.25), followed by one bathymetry reading with depth 31.5 and altitude
                    // 4.75.
                    reply.Add(Packet(PayloadType.PROJECT_INFO_REPLY, Encoding.ASCII.GetBytes("1025Gyro A,1794Bathy B")));
                    reply.Add(Packet(PayloadType.NAVISCAN_GYRO, Sample(NSSensorType.NSGyroSensor, 1, 0, d => { d.crp_gyro = 12.5f; return d; })));
                    reply.Add(Packet(PayloadType.NAVISCAN_GYRO, Sample(NSSensorType.NSGyroSensor, 1, 100, d => { d.crp_gyro = 14.25f; return d; })));
                    reply.Add(Packet(PayloadType.NAVISCAN_BATHYMETRY, Sample(NSSensorType.NSBathySensor, 2, 200, d => { d.crp_depth = 31.5f; d.sensor_altitude = 4.75f; return d; })));
                }
                else if (type == PayloadType.InstrumentControlChangeValue)
                {
                    // "SECTION255|0|1" is echoed as the state "SECTION255\n0|1\n". Only after this
                    // reply does the program report the switch as checked.
                    var v = text.Split('|'); // SECTION255|<item>|<value>
                    reply.Add(Packet(PayloadType.NAVISCAN_REMOTE_INSTRUMENT_CONTROL_STATE, Encoding.ASCII.GetBytes(v[0] + "\n" + v[1] + "|" + v[2] + "\n")));
                }
                // Replies are written only after the request has been recorded. Request types not
                // handled above get no reply.
                foreach (var r in reply)
                    s.Write(r, 0, r.Length);
            }
        }

        [Fact]
        public void LocalNaviScanGivesItsInstrumentsDataControlWindowAndLoggingButtons()
        {
            // Centre-depth samples. The 2200 peer writes each one as 16 marshalled bytes, then
            // blocks on a one-byte read so that the stream stays open.
            var depth = new[] { new Tag_DepthPac { depth = 23.5f }, new Tag_DepthPac { depth = 24.25f } };
            // Port 2305 is fixed because "localnaviscan" connects there; the exchange's Received
            // log is the failure message for the waits below.
            using (var exchange = new Steps.Peer(2305, DataExchange))
            using (new Steps.Peer(2200, (s, p) =>
            {
                foreach (var d in depth)
                {
                    var raw = new byte[16];
                    var copy = d;
                    MarshalUtils.StructToBytes(ref copy, raw);
                    s.Write(raw, 0, raw.Length);
                }
                Steps.Read(s, 1); // until the program closes
            }))
            {
                W.Command("localnaviscan");
                var con = W.Until(() => DM.getSelectable<NMOnlineConnection>());
                // Two instrument nodes can only appear once the project info reply has been
                // handled, so this also checks the RequestProjectInfo round trip.
                Assert.True(W.Wait(() => con.getSelectables<InstrumentNode>().Count() == 2, 30), string.Join("; ", exchange.Received));
                var gyro = W.Do(() => con.getSelectables<Gyro>().Single());
                var bathy = W.Do(() => con.getSelectables<Bathy>().Single());
                Assert.Equal(new[] { "Gyro A", "Bathy B" }, new[] { gyro.EModel.Name, bathy.EModel.Name });
                var live = GlobalSingleton.LiveDataHandler;
                // Waits for at least two gyro readings and at least two centre-depth readings
                // before comparing values; the message shows the counts so far.
                Assert.True(W.Wait(() => live.GetHistory<double>(gyro, "Gyro").Count >= 2 && live.GetHistory<double>(con, "Center Depth").Count >= 2),
                    live.GetHistory<double>(gyro, "Gyro").Count + " gyro, " + live.GetHistory<double>(con, "Center Depth").Count + " centre depth; " + string.Join("; ", exchange.Received));
                Assert.Equal(new[] { 12.5, 14.25 }, live.GetHistory<double>(gyro, "Gyro").Take(2).Select(r => r.Data));
                Assert.Equal(31.5, live.GetHistory<double>(bathy, "Depth").First().Data, 3);
                Assert.Equal(4.75, live.GetHistory<double>(bathy, "Altitude").First().Data, 3);
                Assert.Equal(new[] { 23.5, 24.25 }, live.GetHistory<double>(con, "Center Depth").Take(2).Select(r => r.Data));

                // The node's "Control Window" asks NaviScan for its setup and shows it in a view of its own.
                W.Context(con, "Control Window");
                var view = W.Until(() => DM.getSelectable<AutoFormViewNode>());
                // The view shows the connection's own dialog object rather than a copy built from
                // the setup.
                Assert.Same(W.Do(() => con.dialog), view.GetDialog());
                Assert.Equal(@"Logging\New line", W.Do(() => con.dialog.getProperty("SECTION255|1").getName()));

                // The logging buttons of the NaviScan toolbar (key naviscancommand): the switch sends its new value,
                // checked once NaviScan reports it; the button sends a press.
                var command = NaviModel.Workspace.Functions.GetFunction("naviscancommand");
                // The "group" value addresses section 255, item 0, the logging switch of the setup
                // above.
                var logging = new Dictionary<string, string> { { "group", "SECTION255|0" } };
                Assert.True(W.Do(() => command.IsEnabled(logging)));
                // Unchecked because the state block sent with the setup gives item 0 the value 0.
                Assert.False(W.Do(() => command.IsChecked(logging)));
                // Pressing the switch sends value 1 for item 0; pressing the button sends value 1
                // for item 1; both arrive in this order.
                W.Do(() => command.Functionality(logging));
                W.Do(() => command.Functionality(new Dictionary<string, string> { { "group", "SECTION255|1" } }));
                Assert.True(W.Wait(() => exchange.Received.Count(m => m.StartsWith("InstrumentControlChangeValue")) == 2));
                Assert.Equal(new[] { "InstrumentControlChangeValue:SECTION255|0|1", "InstrumentControlChangeValue:SECTION255|1|1" },
                    exchange.Received.Where(m => m.StartsWith("InstrumentControlChangeValue")));
                // Becomes true only after the echoed state for item 0 has been handled, which is
                // why this is a wait.
                Assert.True(W.Wait(() => command.IsChecked(logging)));
            }
        }

        /// <summary>A NaviScan instrument topic (common instrument data) as the DDS controller subscribes it; Attached: a handler listens.</summary>
        sealed class InstrumentTopic : NaviModel.DDS.Subscribers.IThreadHandledSubscriber<IDL.ALVETRO.NaviScanOutput.CommonInstrumentData_t>
        {
            public string TopicName { get; set; }
            public string TopicType => "CommonInstrumentData_t";
            public event NaviModel.DDS.Subscribers.ThreadSubscriberDataAvailableHandler<IDL.ALVETRO.NaviScanOutput.CommonInstrumentData_t> DataAvailable;
            /// <summary>
            /// True while any handler is subscribed to DataAvailable, since the event's backing
            /// field is null when no handler is attached.
            /// </summary>
            public bool Attached => DataAvailable != null;
            public void Start() { }
            public void Stop() { }
            public bool IsReceivingData() => false;
            public bool IsRunning() => false;
            public bool IsMatched() => false;
            public void Dispose() { }
        }

        /// <summary>
        /// A DDS controller that records each subscription as an InstrumentTopic, in call order;
        /// every query method returns null.
        /// </summary>
        sealed class Controller : NaviModel.DDS.IDDSConnectionController
        {
            public readonly List<InstrumentTopic> Topics = new List<InstrumentTopic>();
            public NaviModel.DDS.Subscribers.IRenriNixDDSSubscriber SubscribeTo(string topicName, string typeName)
            {
                // The list index follows the order of subscription, which lets the test find a
                // topic by its position.
                Topics.Add(new InstrumentTopic { TopicName = topicName });
                return Topics.Last();
            }
            public List<EMWCore.Models.EDataWriterInfo> GetPublishersForTopic(string topic) => null;
            public List<EMWCore.Models.EDataReaderInfo> GetAllSubscribers() => null;
            public List<EMWCore.Models.EDataReaderInfo> GetSubscribersForTopic(string topic) => null;
            public List<EMWCore.Models.EParticipantInfo> GetParticipants() => null;
            public void Dispose() { }
        }

        [Fact] // An instrument topic of a kind without a node gets none; disconnecting still takes the handlers off the others.
        public void DisconnectReleasesTheInstrumentTopicsAfterOneOfAnUnknownKind()
        {
            var controller = new Controller();
            // Only the controller is supplied; the other constructor arguments are null.
            var handler = new NaviModel.OnlineConnection.ConnectionHandlers.NaviScanDdsConnectionHandler(null, controller, null, null);
            W.Do(() =>
            {
                // The Altimeter has no node kind, so no node is returned. Its topic still takes
                // index 0 of Topics, which makes the Gyro's topic index 1.
                Assert.Null(handler.SubscribeToPublisher(new EMWCore.Models.EDataWriterInfo { TopicName = "NaviScan/Altimeter", TopicType = "CommonInstrumentData_t" }));
                Assert.NotNull(handler.SubscribeToPublisher(new EMWCore.Models.EDataWriterInfo { TopicName = "NaviScan/Gyro", TopicType = "CommonInstrumentData_t" }));
            });
            // Subscribing to the Gyro publisher attaches a handler to that topic's DataAvailable.
            Assert.True(controller.Topics[1].Attached);
            // Disconnect has to detach the Gyro's handler even though an earlier topic produced no
            // node.
            handler.Disconnect();
            Assert.False(controller.Topics[1].Attached);
        }

        // A NaviScan vehicle going to a waypoint steers its autopilot (here a peer on 127.0.0.1) with NMEA: HDT gives its
        // heading, RMB the destination's latitude with N or S and its longitude with E or W; numbers take '.' whatever the
        // machine's decimal separator.
        [Fact]
        public void TheAutopilotGetsTheHeadingAndTheWaypointsHemispheres()
        {
            // Splits the stream at CR or LF and drops empty lines, so a "\r\n" ending yields a
            // single sentence.
            using (var pilot = new Steps.Peer(0, (s, p) =>
            {
                string line = "";
                for (byte[] b; (b = Steps.Read(s, 1)) != null;)
                    if ((char)b[0] != '\r' && (char)b[0] != '\n') line += (char)b[0];
                    else if (line.Length > 0) { p.Received.Enqueue(line); line = ""; }
            }))
            using (var port = Alvetro.Utils.AlvetroIO.AlvetroIO.CreatePort(new Alvetro.Utils.AlvetroIO.EUri("tcp://127.0.0.1:" + pilot.Port)))
            {
                var vehicle = W.Do(() =>
                {
                    var wp = new Waypoint(new Alvetro.Common.MGeometry.EVector3D(0, 0, 0));
                    DM.GetWaypointManager(true).AddContainer("Autopilot").AddWayPoint(wp);
                    // With both the HDT and RMB flags set, one update sends two sentences, which
                    // is what the wait below counts.
                    var v = new NaviModel.Vehicles.NaviScanVehicle(77) { NmeaPatters = NaviModel.Vehicles.NaviScanVehicle.NmeaPatternTypes.HDT | NaviModel.Vehicles.NaviScanVehicle.NmeaPatternTypes.RMB };
                    // The heading 12.5 given here is what the HDT sentence must carry.
                    v.UpdatePosition(new Alvetro.Common.MGeometry.EVector3D(0, 0, 0), 12.5, 0, 0, 0, DateTime.Now);
                    v.OnNewWaypoint(wp);
                    // Destination latitude and longitude go in as live data on the vehicle; the
                    // RMB sentence takes them from there.
                    GlobalSingleton.LiveDataHandler.AddData(v, 60.5, "Destination Latitude", "Waypoint", "°");
                    GlobalSingleton.LiveDataHandler.AddData(v, 5.25, "Destination Longitude", "Waypoint", "°");
                    return v;
                });
                var type = typeof(NaviModel.Vehicles.NaviScanVehicle);
                // Puts the port to the pilot peer into the vehicle's private output field, so
                // SendAutopilotCommand writes there.
                type.GetField("_autoPilotOutputToAutoPilot", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vehicle, port);
                // One update as the vehicle's autopilot thread sends it, on a machine whose decimal separator is ','.
                var culture = Thread.CurrentThread.CurrentCulture;
                // nb-NO formats 12.5 as "12,5". Culture-dependent formatting would therefore add a
                // comma inside a field and shift the NMEA fields.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("nb-NO");
                // Invoked on this thread so the culture set above applies; the finally restores
                // the thread's culture even if the call throws.
                try { type.GetMethod("SendAutopilotCommand", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vehicle, null); }
                finally { Thread.CurrentThread.CurrentCulture = culture; }
                Assert.True(W.Wait(() => pilot.Received.Count == 2), string.Join("; ", pilot.Received));
                // HDT carries the heading with '.' as the decimal separator; the checksum after
                // '*' is not checked.
                Assert.StartsWith("$EIHDT,12.5,T*", pilot.Received.First());
                // RMB fields 6 to 9 are the latitude with N or S and the longitude with E or W,
                // each with five decimals.
                Assert.Equal(new[] { "60.50000", "N", "5.25000", "E" }, pilot.Received.Last().Split(',').Skip(6).Take(4));
            }
        }

        [Fact]
        public void PlaybackReplaysARecordingIntoANewConnection()
        {
            // A recording as the connection's logger writes it: tick (ms), payload type, length, payload. The last record
            // is due a minute later, so the replay does not wrap round while the test reads.
            string mlog = Path.Combine(Dir(), "Survey.mlog");
            // Each record is three ints (tick, payload type, payload length) followed by the
            // payload bytes.
            using (var bw = new BinaryWriter(File.Create(mlog)))
                foreach (var (tick, type, data) in new[]
                {
                    (1000, PayloadType.PROJECT_INFO_REPLY, Encoding.ASCII.GetBytes("1281Motion C")),
                    (1100, PayloadType.NAVISCAN_MOTION, Sample(NSSensorType.NSMotionSensor, 1, 0, d => { d.crp_roll = 2.5f; d.crp_pitch = -1.25f; d.sensor_heave = 0.5f; return d; })),
                    (1300, PayloadType.NAVISCAN_MOTION, Sample(NSSensorType.NSMotionSensor, 1, 200, d => { d.crp_roll = 3.75f; d.crp_pitch = -0.5f; d.sensor_heave = 0.25f; return d; })),
                    (61300, PayloadType.NAVISCAN_MOTION, Sample(NSSensorType.NSMotionSensor, 1, 400, d => d)),
                })
                {
                    bw.Write(tick);
                    bw.Write((int)type);
                    bw.Write(data.Length);
                    bw.Write(data);
                }

            // BeginInvoke lets the command's file dialog open while this thread goes on to answer
            // it with W.FileDialog.
            W.Form.BeginInvoke(new Action(() => DM.OnLogWindowUserCommand("playback")));
            W.FileDialog(mlog);
            // The node takes its name from the PROJECT_INFO_REPLY record, the first one in the
            // recording.
            var motion = W.Until(() => DM.getSelectables<Motion>().FirstOrDefault(m => m.EModel.Name == "Motion C"));
            var live = GlobalSingleton.LiveDataHandler;
            // Exactly two roll values are expected: the third reading is due at tick 61300, a
            // minute after the second.
            Assert.True(W.Wait(() => live.GetHistory<double>(motion, "Roll").Count == 2));
            Assert.Equal(new[] { 2.5, 3.75 }, live.GetHistory<double>(motion, "Roll").Select(r => r.Data));
            Assert.Equal(new[] { -1.25, -0.5 }, live.GetHistory<double>(motion, "Pitch").Select(r => r.Data));
            Assert.Equal(new[] { 0.5, 0.25 }, live.GetHistory<double>(motion, "Heave").Select(r => r.Data));

            // Its window "Replayer Survey.mlog" stops the replay when closed; the replayed connection is then removed.
            var player = W.Until(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Replayer Survey.mlog"));
            // Closing the replayer window stops the replay.
            W.Do(() => player.Close());
            // The motion node's parent is the replayed connection; removing it from the online
            // manager clears it before other tests run.
            W.Do(() => DM.GetOnlineManager(false).RemoveChild((SelroNor.ESelectable)motion.m_Parent));
        }
    }
}
