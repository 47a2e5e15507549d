using System.Runtime.InteropServices;
using System.Text;

namespace NaviScanCommunication
{
    /// <summary>
    /// The broadcast the program instances of one vessel exchange over NaviScan (master and
    /// remotes): a packet type and one payload, sent as a 640-byte block.
    /// That size and the layout below are this program's own: the first commit gives none.
    /// </summary>
    public static partial class NaviScanPackages
    {
        /// <summary>What a BroadCast2Packet carries; its value is the packet's <c>type</c>.</summary>
        public enum BroadCast2PayloadType
        {
            Speed,
            Thruster,
            AutoEmergencyStopTime,
            Mode,
            TakeControl,
            ManualHeading,
            ManualSpeed,
            AutoPilotOutput,
            RemoteSeen,
            RemoteNotification
        }

        /// <summary>Values of NotifyRemotes_Packet.Notification.</summary>
        public enum RemoteNotifications
        {
            RemotesNotSeen,
            RemotesNotSeenNow
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BroadCast2Packet
        {
            /// <summary>A BroadCast2PayloadType value.</summary>
            public int type;
            public BroadCast2PacketData data;
        }

        /// <summary>The payloads share one place; <c>type</c> says which one is filled.</summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct BroadCast2PacketData
        {
            [FieldOffset(0)] public Speed_Packet speedPacket;
            [FieldOffset(0)] public Thruster_Packet thrusterPacket;
            [FieldOffset(0)] public AutoEmergencyStopTimePacket AutoEmergencyStopTimePacket;
            [FieldOffset(0)] public Mode_Packet ModePacket;
            [FieldOffset(0)] public TakeControl_Packet TakeControlPacket;
            [FieldOffset(0)] public ManualHeadingControl_Packet ManualHeadingControlPacket;
            [FieldOffset(0)] public ManualSpeedControl_Packet ManualSpeedControlPacket;
            [FieldOffset(0)] public AutoPilotOutput_Packet AutoPilotOutputPacket;
            [FieldOffset(0)] public Alive_Packet AlivePacket;
            [FieldOffset(0)] public NotifyRemotes_Packet NotifyRemotes;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Speed_Packet
        {
            public double speed;
            /// <summary>The speed is the vessel's default survey speed, not a one-off setting.</summary>
            [MarshalAs(UnmanagedType.U1)] public bool default_survey_speed;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Thruster_Packet
        {
            [MarshalAs(UnmanagedType.U1)] public bool ThrustersOn;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AutoEmergencyStopTimePacket
        {
            public int time;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Mode_Packet
        {
            public int Mode;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TakeControl_Packet
        {
            public int TakeControl;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ManualHeadingControl_Packet
        {
            public double Heading;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ManualSpeedControl_Packet
        {
            public int speed;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AutoPilotOutput_Packet
        {
            public AutoPilotOutput values;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Alive_Packet
        {
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct NotifyRemotes_Packet
        {
            /// <summary>A RemoteNotifications value.</summary>
            public int Notification;
        }

        /// <summary>
        /// The autopilot's status line as the master forwards it to the remotes: its ';'-separated
        /// fields as ASCII, zero-terminated.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct AutoPilotOutput
        {
            public const int Size = 600;
            public fixed byte text[Size];

            public string AsString()
            {
                fixed (byte* p = text)
                {
                    int n = 0;
                    while (n < Size && p[n] != 0) n++;
                    return Encoding.ASCII.GetString(p, n);
                }
            }
        }
    }
}
