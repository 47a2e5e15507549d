/*
 * Defines the exact byte layouts of the packets exchanged over the link. Every struct is
 * sequential and packed to one byte, so marshalling writes fields in declaration order with no
 * padding. HK2_PACKET pairs the header with an explicit union in which all payloads overlay offset
 * 0, and head.cmd tells a reader which view to use. Text and byte fields are fixed buffers behind
 * properties that convert through MarshalUtils. Reordering, retyping or resizing any field changes
 * the wire format that both ends must agree on.
 */
using System;
using System.Runtime.InteropServices;

namespace NaviSuiteCommunication
{
    #region Packet
    /// <summary>
    /// One packet of the navigation suite link: the header, then the payload view that head.cmd
    /// selects. The marshalled packet must fit the 640 bytes of UNION_packet_marshal_helper.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_PACKET
    {
        /// <summary>
        /// The header comes first, so the payload begins right after the header's fixed size.
        /// </summary>
        public HK2_HEADER head;
        /// <summary>
        /// An explicit union is as large as its largest member, so the packet's marshalled size
        /// includes the biggest payload whatever cmd says.
        /// </summary>
        public UNION_data data;

        /// <summary>
        /// Every payload starts at offset 0, so only the view that matches head.cmd is meaningful.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct UNION_data
        {
            /// <summary>
            /// All members share the same bytes, so writing one view overwrites part of every
            /// other.
            /// </summary>
            [FieldOffset(0)] public EMPTY empty;
            [FieldOffset(0)] public HK2_INIT init;
            [FieldOffset(0)] public HK2_FILE file;
            [FieldOffset(0)] public HK2_RUNLINE rlnTug;
            [FieldOffset(0)] public HK2_RIGMOVE_DATA rm;
            [FieldOffset(0)] public HK2_MLB_DATA mlb;
            [FieldOffset(0)] public HK2_EVENT_DATA _event;
            [FieldOffset(0)] public HK2_RAW_DATA raw;
            [FieldOffset(0)] public HK2_RUNLINE_TCPIP runline_tcpip;
            [FieldOffset(0)] public HK2_POS_DATA pos_data;
            [FieldOffset(0)] public HK2_AIS_DATA ais_data;
            [FieldOffset(0)] public HK2_LINE_DATA line_data;
            [FieldOffset(0)] public HK2_DLL_DATA raw_data;
            [FieldOffset(0)] public HK2_WAYPOINT_DATA waypoint;
            [FieldOffset(0)] public HK2_StartStopSupervisor StartStopSupervisorMessage;
            [FieldOffset(0)] public HK2_Acknowledge SupervisorAcknowledge;
            [FieldOffset(0)] public HK2_SupervisorRequestIPToLocation Hk2RequestIpToLocationToLocation;
            [FieldOffset(0)] public HK2_SupervisorSendStaticObjectFileToMaster Hk2SupervisorSendStaticObjectFileToMaster;
            [FieldOffset(0)] public HK2_SupervisorSendBoundaryLineToMaster Hk2SendBoundaryLineToMaster;
            [FieldOffset(0)] public HK2_SupervisorVehicleControlMessage SupervisorVehicleControlMessage;
            [FieldOffset(0)] public HK2_SupervisorCoverageAssist SupervisorCoverageAssist;
            [FieldOffset(0)] public HK2_SupervisorCoverageAssistRequestSettings SupervisorCoverageAssistRequestSettings;
            [FieldOffset(0)] public HK2_SupervisorCoverageAssistSettings SupervisorCoverageAssistSettings;
            [FieldOffset(0)] public HK2_SupervisorCoverageAssistRunline SupervisorCoverageAssistRunline;
            [FieldOffset(0)] public HK2_Supervisor_BUILD_ONLINE_DTM SupervisorBuildOnlineDTM;
            [FieldOffset(0)] public HK2_Supervisor_DeleteObject Supervisor_DeleteObject;
            [FieldOffset(0)] public HK2_Master_DeleteObject Master_DeleteObject;
            [FieldOffset(0)] public HK2_LOG_DATA log_data;
            [FieldOffset(0)] public HK2_SUB_PACKET sub;
            [FieldOffset(0)] public HK2_TAILBUOY_DATA tailbuoy_data;
            [FieldOffset(0)] public HK2_DAQ daq_data;
            [FieldOffset(0)] public HK2_OBJINF obj_inf;
            [FieldOffset(0)] public HK2_GEODESY np_geodesy;
            [FieldOffset(0)] public HK2_ADCP adcp;
        }
    }

    /// <summary>
    /// length is the marshalled size of the payload member that follows the header; checksum
    /// covers the header and those length bytes (see HKInterf).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_HEADER
    {
        public HK_CMD cmd;
        public uint length;
        public uint checksum;
        public HK2_SENDER sender;
    }

    /// <summary>
    /// The sending program: IPv4 address as IPAddress packs it into a number, process id and
    /// user name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_SENDER
    {
        public uint ipAddress;
        public int pid;
        /// <summary>
        /// Thirty-two bytes of ANSI text. The setter turns null into an empty string and pads with
        /// NULs to the full 32 bytes.
        /// </summary>
        private fixed byte _user[32];
        public string user
        {
            get { fixed (byte* p = _user) return MarshalUtils.AnsiBufferToString(p, 32); }
            set { fixed (byte* p = _user) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(32, '\0'), p, 32); }
        }
    }
    #endregion

    #region Common parts
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_TIMEVAL32
    {
        /// <summary>
        /// Two 32-bit ints make an 8-byte time value.
        /// </summary>
        public int tv_sec;
        public int tv_usec;
    }

    /// <summary>
    /// Unix time as seconds and microseconds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_TIMEVAL
    {
        /// <summary>
        /// Wrapping tv32 keeps HK2_TIMEVAL byte-identical to HK2_TIMEVAL32.
        /// </summary>
        public HK2_TIMEVAL32 tv32;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_POSITION
    {
        /// <summary>
        /// Two doubles make 16 bytes, used for the anchor and proposed positions.
        /// </summary>
        public double easting;
        public double northing;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK_GUID
    {
        /// <summary>
        /// These are the four parts of a GUID: 4 + 2 + 2 + 8 = 16 bytes, the same size as
        /// System.Guid.
        /// </summary>
        public uint Data1;
        public ushort Data2;
        public ushort Data3;
        private fixed byte _Data4[8];
        public byte[] Data4
        {
            get { fixed (byte* p = _Data4) return MarshalUtils.BufferToArray(p, 8); }
            set { fixed (byte* p = _Data4) MarshalUtils.ArrayToBuffer(value, p, 8); }
        }
    }

    /// <summary>
    /// One channel of a data acquisition record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_DAQ_PARM
    {
        /// <summary>
        /// A channel is 32 name bytes + 16 unit bytes + a 4-byte float = 52 bytes, the stride
        /// HK2_DAQ's buffer relies on.
        /// </summary>
        private fixed byte _name[32];
        private fixed byte _unit[16];
        public float val;
        public string name
        {
            get { fixed (byte* p = _name) return MarshalUtils.AnsiBufferToString(p, 32); }
            set { fixed (byte* p = _name) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(32, '\0'), p, 32); }
        }
        public string unit
        {
            get { fixed (byte* p = _unit) return MarshalUtils.AnsiBufferToString(p, 16); }
            set { fixed (byte* p = _unit) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(16, '\0'), p, 16); }
        }
    }
    #endregion

    #region Payloads
    /// <summary>
    /// Each empty payload still marshals as one byte, because a struct cannot have zero size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EMPTY { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_INIT { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_FILE { }

    /// <summary>
    /// A runline segment: the guids of the runline and of its file (container) and the segment's id.
    /// No file shows this layout; it is this program's own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_RUNLINE
    {
        /// <summary>
        /// uuid holds two 16-byte Guids, so segmentData.id sits at offset 32 and the record totals
        /// 36 bytes.
        /// </summary>
        public HK2_RUNLINE_UUID uuid;
        public HK2_RUNLINE_SEGMENT segmentData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_RUNLINE_UUID
    {
        public HK2_RUNLINE_GUIDS guid;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_RUNLINE_GUIDS
    {
        /// <summary>
        /// Field order decides the wire order: the file Guid comes before the runline Guid.
        /// </summary>
        public System.Guid file;
        public System.Guid rln;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_RUNLINE_SEGMENT
    {
        public int id;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_MLB_DATA { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_EVENT_DATA { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_RUNLINE_TCPIP { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_DLL_DATA { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_WAYPOINT_DATA { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_LOG_DATA
    {
        /// <summary>NaviPac's logging status: 1 while logging.</summary>
        public int status;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_SUB_PACKET { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_TAILBUOY_DATA { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_GEODESY { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_ADCP { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_SupervisorCoverageAssistRequestSettings { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_SupervisorCoverageAssistRunline { }

    /// <summary>
    /// A rig move anchor (or barge) with its position and proposed position; state holds
    /// HK_WAYPOINT_STATE flags.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_RIGMOVE_DATA
    {
        // sid tags the record ("$RMV"); dummyshort pads objectNo to four bytes. This layout is
        // this program's own.
        private fixed byte _sid[8];
        /// <summary>
        /// Properties take no space in the layout, so declaring sid here still leaves objectNo
        /// directly after the 8 sid bytes.
        /// </summary>
        public string sid
        {
            get { fixed (byte* p = _sid) return MarshalUtils.AnsiBufferToString(p, 8); }
            set { fixed (byte* p = _sid) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(8, '\0'), p, 8); }
        }
        public short objectNo;
        public short dummyshort;
        public int anchorId;
        public int state;
        public double heading;
        public double distMLM;
        /// <summary>
        /// Each position is 16 bytes, at offsets 36 and 52.
        /// </summary>
        public HK2_POSITION anchor;
        public HK2_POSITION proposed;
        /// <summary>
        /// anchorName starts at byte 68 (8 + 2 + 2 + 4 + 4 + 8 + 8 + 16 + 16) and ends the 100-byte
        /// record.
        /// </summary>
        private fixed byte _anchorName[32];
        public string anchorName
        {
            get { fixed (byte* p = _anchorName) return MarshalUtils.AnsiBufferToString(p, 32); }
            set { fixed (byte* p = _anchorName) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(32, '\0'), p, 32); }
        }
    }

    /// <summary>
    /// sid names the kind of raw data, and data carries its bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_RAW_DATA
    {
        public int id;
        public int ivalue;
        /// <summary>
        /// sid starts at offset 8 and data at 16, so the record is 4 + 4 + 8 + 256 = 272 bytes.
        /// </summary>
        private fixed byte _sid[8];
        private fixed byte _data[256];
        public string sid
        {
            get { fixed (byte* p = _sid) return MarshalUtils.AnsiBufferToString(p, 8); }
            set { fixed (byte* p = _sid) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(8, '\0'), p, 8); }
        }
        /// <summary>
        /// The property reads and writes the full 256 bytes; the layout itself gives data no
        /// separate length.
        /// </summary>
        public byte[] data
        {
            get { fixed (byte* p = _data) return MarshalUtils.BufferToArray(p, 256); }
            set { fixed (byte* p = _data) MarshalUtils.ArrayToBuffer(value, p, 256); }
        }
    }

    /// <summary>
    /// A position fix of object no. Distances are in the suite's units, angles in degrees,
    /// latitude and longitude in radians; tpNo above 0 adds the transponder offsets dx, dy, dz.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_POS_DATA
    {
        public int no;
        public HK2_TIMEVAL tv;
        /// <summary>
        /// valid's width comes from HK_POS_VALID's underlying type, and every later offset shifts
        /// with it.
        /// </summary>
        public HK_POS_VALID valid;
        public int tComp; // time compensation, whole milliseconds
        public double easting;
        public double northing;
        public double height;
        public double latitude;
        public double longitude;
        public double heading;
        public double meridConv;
        public double cmg;
        public double smg;
        public double roll;
        public double pitch;
        public double heave;
        public double stdDev;
        public int tpNo;
        public double dx;
        public double dy;
        public double dz;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_AIS_DATA
    {
        public int AISId;
        /// <summary>
        /// With Pack = 1, dx sits at offset 4, straight after the int and not 8-byte aligned.
        /// </summary>
        public double dx;
        public double dy;
        public double dz;
        /// <summary>
        /// The text buffers start at 28, 36 and 68 (4 + 3 * 8 = 28, then + 8, then + 32), for 100
        /// bytes in all.
        /// </summary>
        private fixed byte _call_sign[8];
        private fixed byte _country[32];
        private fixed byte _destination[32];
        public string call_sign
        {
            get { fixed (byte* p = _call_sign) return MarshalUtils.AnsiBufferToString(p, 8); }
            set { fixed (byte* p = _call_sign) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(8, '\0'), p, 8); }
        }
        public string country
        {
            get { fixed (byte* p = _country) return MarshalUtils.AnsiBufferToString(p, 32); }
            set { fixed (byte* p = _country) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(32, '\0'), p, 32); }
        }
        public string destination
        {
            get { fixed (byte* p = _destination) return MarshalUtils.AnsiBufferToString(p, 32); }
            set { fixed (byte* p = _destination) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(32, '\0'), p, 32); }
        }
    }

    /// <summary>
    /// Line data of line id for object no: kp and the distances along, across and to the ends of
    /// the line.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_LINE_DATA
    {
        public int no;
        public int id;
        public double kp;
        public double dal;
        public double dcc;
        public double dol;
        public double dsol;
        public double deol;
        public double deos;
        /// <summary>
        /// Seven doubles follow the two ints, so name starts at 8 + 56 = 64 and the record is 96
        /// bytes.
        /// </summary>
        private fixed byte _name[32];
        public string name
        {
            get { fixed (byte* p = _name) return MarshalUtils.AnsiBufferToString(p, 32); }
            set { fixed (byte* p = _name) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(32, '\0'), p, 32); }
        }
    }

    /// <summary>
    /// noparms channels of data acquisition device id, read through data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_DAQ
    {
        public const int MAX_PARMS = 8;
        public int id;
        public HK2_TIMEVAL tv;
        /// <summary>
        /// noparms says how many of the MAX_PARMS slots hold channels; room for all eight is always
        /// reserved.
        /// </summary>
        public int noparms;
        /// <summary>
        /// 8 channels × 52 bytes = 416 bytes. The 52 must equal HK2_DAQ_PARM's marshalled size, or
        /// every channel after the first is read from the wrong offset.
        /// </summary>
        private fixed byte _data[MAX_PARMS * 52];
        public HK2_DAQ_PARM[] data
        {
            // This reads all MAX_PARMS entries, including unused ones past noparms. There is no
            // setter.
            get { fixed (byte* p = _data) return MarshalUtils.BufferToArray<HK2_DAQ_PARM>(p, MAX_PARMS); }
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_OBJINF
    {
        /// <summary>
        /// A 2-byte short followed by 32 name bytes gives a 34-byte record.
        /// </summary>
        public short objectNo;
        private fixed byte _objName[32];
        public string objName
        {
            get { fixed (byte* p = _objName) return MarshalUtils.AnsiBufferToString(p, 32); }
            set { fixed (byte* p = _objName) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(32, '\0'), p, 32); }
        }
    }
    #endregion

    #region Supervisor
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_StartStopSupervisor
    {
        /// <summary>
        /// A bool field marshals by default as a 4-byte Win32 BOOL, so password is at offset 4 and
        /// ipAddress at 8.
        /// </summary>
        public bool start;
        public int password;
        private fixed byte _ipAddress[4];
        public byte[] ipAddress
        {
            get { fixed (byte* p = _ipAddress) return MarshalUtils.BufferToArray(p, 4); }
            set { fixed (byte* p = _ipAddress) MarshalUtils.ArrayToBuffer(value, p, 4); }
        }
    }

    /// <summary>
    /// acknowledge_type holds a SupervisedMasterAcknowledgeTypes value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_Acknowledge
    {
        /// <summary>
        /// int, Guid and 4 address bytes give a 24-byte record.
        /// </summary>
        public int acknowledge_type;
        public Guid objectGuid;
        private fixed byte _ipAddress[4];
        public byte[] ipAddress
        {
            get { fixed (byte* p = _ipAddress) return MarshalUtils.BufferToArray(p, 4); }
            set { fixed (byte* p = _ipAddress) MarshalUtils.ArrayToBuffer(value, p, 4); }
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_SupervisorRequestIPToLocation
    {
        /// <summary>
        /// Seven doubles (56 bytes) come before the 4 address bytes, for 60 bytes.
        /// </summary>
        public double Easting_cm;
        public double Northing_cm;
        public double Depth_cm;
        public double CameraDistance_cm;
        public double CameraOrientationX;
        public double CameraOrientationY;
        public double CameraOrientationZ;
        private fixed byte _ipAddress[4];
        public byte[] ipAddress
        {
            get { fixed (byte* p = _ipAddress) return MarshalUtils.BufferToArray(p, 4); }
            set { fixed (byte* p = _ipAddress) MarshalUtils.ArrayToBuffer(value, p, 4); }
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_SupervisorSendStaticObjectFileToMaster
    {
        public Guid ToppingContainerGuid;
        /// <summary>
        /// A path must fit the 256 ANSI bytes; shorter ones are NUL-padded to fill them.
        /// </summary>
        private fixed byte _relpath[256];
        public string relpath
        {
            get { fixed (byte* p = _relpath) return MarshalUtils.AnsiBufferToString(p, 256); }
            set { fixed (byte* p = _relpath) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(256, '\0'), p, 256); }
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct HK2_SupervisorSendBoundaryLineToMaster
    {
        public Guid LineGuid;
        private fixed byte _relpath[256];
        public string relpath
        {
            get { fixed (byte* p = _relpath) return MarshalUtils.AnsiBufferToString(p, 256); }
            set { fixed (byte* p = _relpath) MarshalUtils.StringToAnsiBuffer((value ?? "").PadRight(256, '\0'), p, 256); }
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_SupervisorVehicleControlMessage
    {
        /// <summary>
        /// Three ints, two Guids and three doubles: 12 + 32 + 24 = 68 bytes.
        /// </summary>
        public int obNum;
        public int vcMessage;
        public int optionalMessage;
        public Guid staticNPobjGuid;
        public Guid FileGuid;
        public double x;
        public double y;
        public double z;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_SupervisorCoverageAssist
    {
        public Guid BoundaryLineGuid;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_SupervisorCoverageAssistSettings
    {
        /// <summary>
        /// Mixed ints and doubles lie back to back with no alignment gaps: 16 + 4 + 8 + 8 + 4 + 12
        /// + 24 + 4 = 80 bytes.
        /// </summary>
        public Guid BoundaryLineGuid;
        public int UpdateInterval;
        public double ExtendRunline_m;
        public double TurnRadius_m;
        public int SamplingDetail;
        // The smoothing strengths and the opening angle are whole numbers, as the coverage
        // assist settings hold them.
        public int K1_smooth;
        public int K2_Smooth;
        public int K3_OpeningAngle;
        public double K4_Overlap;
        public double ZOffset_m;
        public double ExclusionZoneOffset;
        public int ExclusionZoneStrategy;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_Supervisor_BUILD_ONLINE_DTM
    {
        public Guid ObjectGuid;
        public int CellSize_cm;
        /// <summary>
        /// As a 4-byte BOOL this ends the record at 16 + 4 + 4 = 24 bytes.
        /// </summary>
        public bool OnlyWhileLogging;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_Supervisor_DeleteObject
    {
        public Guid ObjectGuid;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK2_Master_DeleteObject
    {
        /// <summary>
        /// This is the same 16-byte layout as HK2_Supervisor_DeleteObject; only head.cmd tells the
        /// two apart.
        /// </summary>
        public Guid ObjectGuid;
    }
    #endregion
}
