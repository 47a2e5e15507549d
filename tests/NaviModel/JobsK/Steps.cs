using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using NaviModel;
using SelroNor;
using Tests.NaviModelProgram;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsK
{
    /// <summary>Shared steps of the I/K job tests beside the window's own: nodes by class name, members by name, vehicles.</summary>
    static class Steps
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static ENMSelectable[] Nodes(string type) =>
            W.Do(() => DM.getSelectables<ENMSelectable>().Where(s => s.GetType().Name == type).ToArray());

        /// <summary>A field or property by name, of o or of its base classes (of the type, when o is a Type).</summary>
        public static object Get(object o, string name)
        {
            for (var t = o as Type ?? o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(o is Type ? null : o);
                var p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (p != null) return p.GetValue(o is Type ? null : o);
            }
            throw new MissingMemberException(o.GetType().Name, name);
        }

        public static void Set(object o, string name, object value)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(o, value); return; }
            }
            throw new MissingMemberException(o.GetType().Name, name);
        }

        /// <summary>
        /// A vehicle made as its wizard makes it (ROVController: the project's manager of that class, its setup, then its
        /// components), but without the wizard's docked tool panels: under Mono/Xvfb the auto-hide panels now and then
        /// stall the window. The setup stops at the live-data loggers, which the feature table refuses (RealtimeData,
        /// GetLiveDataManager gives none): that exception is returned; behind it the components start.
        /// </summary>
        public static (ENMSelectable rov, Exception refused) Vehicle(string type)
        {
            var t = Program(type);
            var rov = W.Do(() => (ENMSelectable)typeof(DataModel).GetMethod("GetManager").MakeGenericMethod(t).Invoke(MainWindow.DM, new object[] { true }));
            Exception refused = null;
            try { W.Do(() => Call(rov, "InitializeSetup")); } catch (Exception e) { refused = e.GetBaseException(); }
            return (rov, refused);
        }

        /// <summary>
        /// The ROV Simulator as the log command `rovsim` makes it, once its loop has run (its depth a number). The simulator
        /// first ends its visualiser processes, reading every process's name: one that ends meanwhile (this machine runs
        /// many) throws there, and the command is typed again.
        /// </summary>
        public static object Simulator()
        {
            for (int i = 0; Nodes("Simulator").Length == 0; i++)
                try { W.Command("rovsim"); } catch (Exception e) when (i < 3 && e.GetBaseException() is InvalidOperationException) { }
            var sim = Nodes("Simulator").Single();
            var status = Get(sim, "status");
            W.Wait(() => !double.IsNaN(Convert.ToDouble(Get(status, "PressureDepth"))), 10);
            return sim;
        }

        /// <summary>Deletes the vehicles of this class left in the project (a failed test's), as the tree's delete does.</summary>
        public static void Remove(string type)
        {
            foreach (var n in Nodes(type))
                W.Do(() => n.m_Parent.RemoveChild(n, ESelectable.RemoveEvents.Gui_Delete));
        }

        public static Type Program(string name) => typeof(DataModel).Assembly.GetTypes().First(t => t.FullName == name || t.Name == name);
    }

    /// <summary>
    /// A vehicle autopilot on 127.0.0.1 as MAVLink says one answers, framed and read with the program's own MAVLink
    /// code: it beats its heartbeat (armed flag in base_mode), stores PARAM_SET values and answers them and
    /// PARAM_REQUEST_READ with PARAM_VALUE, arms/disarms on COMMAND_LONG 400, keeps the RC overrides, and sends the
    /// requested data streams (ATTITUDE on EXTRA1, SYS_STATUS on EXTENDED_STATUS) from its own state.
    /// </summary>
    sealed class MavPeer : IDisposable
    {
        public readonly ConcurrentDictionary<string, float> Params = new ConcurrentDictionary<string, float>();
        public readonly ConcurrentDictionary<byte, ushort> Streams = new ConcurrentDictionary<byte, ushort>();
        public volatile bool Armed;
        public MAVLink.mavlink_rc_channels_override_t Override;
        public int HeartbeatsHeard;
        public float[] SetMode;   // param1, param2 of the last DO_SET_MODE
        public float Yaw = 1.2f, VoltageV = 15.6f;

        readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        readonly IPEndPoint program;
        volatile bool running = true;
        byte seq;

        public MavPeer(int programPort)
        {
            program = new IPEndPoint(IPAddress.Loopback, programPort);
            Params["BRD_PWM_COUNT"] = 8;
            udp.Client.ReceiveTimeout = 200;
            new Thread(Receive) { IsBackground = true }.Start();
            new Thread(Beat) { IsBackground = true }.Start();
        }

        void Receive()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (running)
            {
                byte[] b;
                try { b = udp.Receive(ref from); } catch (SocketException) { continue; } catch (ObjectDisposedException) { return; }
                var m = new MAVLink.MAVLinkMessage(b);
                switch ((MAVLink.MAVLINK_MSG_ID)m.msgid)
                {
                    case MAVLink.MAVLINK_MSG_ID.HEARTBEAT: Interlocked.Increment(ref HeartbeatsHeard); break;
                    case MAVLink.MAVLINK_MSG_ID.PARAM_SET:
                        var set = (MAVLink.mavlink_param_set_t)m.data;
                        Params[Name(set.param_id)] = set.param_value;
                        SendParam(Name(set.param_id), set.param_type);
                        break;
                    case MAVLink.MAVLINK_MSG_ID.PARAM_REQUEST_READ:
                        var read = (MAVLink.mavlink_param_request_read_t)m.data;
                        if (Params.ContainsKey(Name(read.param_id))) SendParam(Name(read.param_id), (byte)MAVLink.MAV_PARAM_TYPE.REAL32);
                        break;
                    case MAVLink.MAVLINK_MSG_ID.REQUEST_DATA_STREAM:
                        var rq = (MAVLink.mavlink_request_data_stream_t)m.data;
                        Streams[rq.req_stream_id] = rq.start_stop == 1 ? rq.req_message_rate : (ushort)0;
                        break;
                    case MAVLink.MAVLINK_MSG_ID.COMMAND_LONG:
                        var c = (MAVLink.mavlink_command_long_t)m.data;
                        if (c.command == (ushort)MAVLink.MAV_CMD.COMPONENT_ARM_DISARM) Armed = c.param1 == 1;
                        if (c.command == (ushort)MAVLink.MAV_CMD.DO_SET_MODE) SetMode = new[] { c.param1, c.param2 };
                        break;
                    case MAVLink.MAVLINK_MSG_ID.RC_CHANNELS_OVERRIDE:
                        Override = (MAVLink.mavlink_rc_channels_override_t)m.data;
                        break;
                }
            }
        }

        void Beat()
        {
            for (int tick = 0; running; tick++, Thread.Sleep(100))
            {
                if (tick % 10 == 0)
                    Send(MAVLink.MAVLINK_MSG_ID.HEARTBEAT, new MAVLink.mavlink_heartbeat_t { type = 12, autopilot = 3, base_mode = (byte)(Armed ? 128 | 1 : 1), custom_mode = 19, system_status = 4, mavlink_version = 3 });
                if (Streams.TryGetValue(10, out var r) && r > 0)
                    Send(MAVLink.MAVLINK_MSG_ID.ATTITUDE, new MAVLink.mavlink_attitude_t { time_boot_ms = (uint)tick * 100, yaw = Yaw });
                if (Streams.TryGetValue(2, out r) && r > 0 && tick % 5 == 0)
                    Send(MAVLink.MAVLINK_MSG_ID.SYS_STATUS, new MAVLink.mavlink_sys_status_t { voltage_battery = (ushort)(VoltageV * 1000), battery_remaining = 80 });
            }
        }

        static string Name(byte[] id) => Encoding.ASCII.GetString(id).TrimEnd('\0');

        void SendParam(string name, byte type)
        {
            var id = new byte[16];
            Encoding.ASCII.GetBytes(name, 0, name.Length, id, 0);
            Send(MAVLink.MAVLINK_MSG_ID.PARAM_VALUE, new MAVLink.mavlink_param_value_t { param_id = id, param_value = Params[name], param_type = type, param_count = (ushort)Params.Count, param_index = 0xFFFF });
        }

        /// <summary>A MAVLink 2 frame from system 1, component 1.</summary>
        void Send(MAVLink.MAVLINK_MSG_ID id, object payload)
        {
            var data = MavlinkUtil.StructureToByteArray(payload);
            MavlinkUtil.trim_payload(ref data);
            var f = new byte[data.Length + 12];
            f[0] = 0xFD; f[1] = (byte)data.Length; f[4] = seq++; f[5] = 1; f[6] = 1;
            f[7] = (byte)id; f[8] = (byte)((uint)id >> 8); f[9] = (byte)((uint)id >> 16);
            data.CopyTo(f, 10);
            var crc = MAVLink.MavlinkCRC.crc_calculate(f, data.Length + 10);
            crc = MAVLink.MavlinkCRC.crc_accumulate(MAVLink.MAVLinkMessage.GetCrcExtra((uint)id), crc);
            f[data.Length + 10] = (byte)crc; f[data.Length + 11] = (byte)(crc >> 8);
            lock (udp) try { udp.Send(f, f.Length, program); } catch (ObjectDisposedException) { }
        }

        public void Dispose() { running = false; udp.Close(); }
    }
}
