// Stand-in for the MAVLink message library's message structs, which no registry serves: the messages the
// callers send or read, each laid out as its MAVLink payload (public message set: fields ordered by type size,
// largest first; MAVLink 2 extension fields last, marked [Extension]). Only RC_CHANNELS_OVERRIDE carries its
// extensions here (the callers set chan9..chan18); the others stop at their base fields.
using System;
using System.Runtime.InteropServices;

public partial class MAVLink
{
    /// <summary>
    /// Unlike the MAVLink library, which keeps each message's CRC extra as a fixed number, this
    /// stub computes it at run time from the struct declarations below (field order, C# type, field
    /// name, array SizeConst) and stops at the first field carrying this attribute. Renaming,
    /// retyping or reordering a field here therefore changes that message's checksum, and received
    /// frames of that message then fail with a checksum mismatch.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class ExtensionAttribute : Attribute { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_heartbeat_t
    {
        public uint custom_mode;
        public byte type;
        public byte autopilot;
        public byte base_mode;
        public byte system_status;
        public byte mavlink_version;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_sys_status_t
    {
        public uint onboard_control_sensors_present;
        public uint onboard_control_sensors_enabled;
        public uint onboard_control_sensors_health;
        public ushort load;
        public ushort voltage_battery;
        public short current_battery;
        public ushort drop_rate_comm;
        public ushort errors_comm;
        public ushort errors_count1;
        public ushort errors_count2;
        public ushort errors_count3;
        public ushort errors_count4;
        public sbyte battery_remaining;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_param_request_read_t
    {
        public short param_index;
        public byte target_system;
        public byte target_component;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] param_id;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_param_request_list_t
    {
        public byte target_system;
        public byte target_component;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_param_value_t
    {
        public float param_value;
        public ushort param_count;
        public ushort param_index;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] param_id;
        public byte param_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_param_set_t
    {
        public float param_value;
        public byte target_system;
        public byte target_component;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] param_id;
        public byte param_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_raw_imu_t
    {
        public ulong time_usec;
        public short xacc;
        public short yacc;
        public short zacc;
        public short xgyro;
        public short ygyro;
        public short zgyro;
        public short xmag;
        public short ymag;
        public short zmag;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_scaled_pressure_t
    {
        public uint time_boot_ms;
        public float press_abs;
        public float press_diff;
        public short temperature;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_attitude_t
    {
        public uint time_boot_ms;
        public float roll;
        public float pitch;
        public float yaw;
        public float rollspeed;
        public float pitchspeed;
        public float yawspeed;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_global_position_int_t
    {
        public uint time_boot_ms;
        public int lat;
        public int lon;
        public int alt;
        public int relative_alt;
        public short vx;
        public short vy;
        public short vz;
        public ushort hdg;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_rc_channels_t
    {
        public uint time_boot_ms;
        public ushort chan1_raw;
        public ushort chan2_raw;
        public ushort chan3_raw;
        public ushort chan4_raw;
        public ushort chan5_raw;
        public ushort chan6_raw;
        public ushort chan7_raw;
        public ushort chan8_raw;
        public ushort chan9_raw;
        public ushort chan10_raw;
        public ushort chan11_raw;
        public ushort chan12_raw;
        public ushort chan13_raw;
        public ushort chan14_raw;
        public ushort chan15_raw;
        public ushort chan16_raw;
        public ushort chan17_raw;
        public ushort chan18_raw;
        public byte chancount;
        public byte rssi;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_request_data_stream_t
    {
        public ushort req_message_rate;
        public byte target_system;
        public byte target_component;
        public byte req_stream_id;
        public byte start_stop;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_rc_channels_override_t
    {
        public ushort chan1_raw;
        public ushort chan2_raw;
        public ushort chan3_raw;
        public ushort chan4_raw;
        public ushort chan5_raw;
        public ushort chan6_raw;
        public ushort chan7_raw;
        public ushort chan8_raw;
        public byte target_system;
        public byte target_component;
        [Extension] public ushort chan9_raw;
        [Extension] public ushort chan10_raw;
        [Extension] public ushort chan11_raw;
        [Extension] public ushort chan12_raw;
        [Extension] public ushort chan13_raw;
        [Extension] public ushort chan14_raw;
        [Extension] public ushort chan15_raw;
        [Extension] public ushort chan16_raw;
        [Extension] public ushort chan17_raw;
        [Extension] public ushort chan18_raw;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_command_long_t
    {
        public float param1;
        public float param2;
        public float param3;
        public float param4;
        public float param5;
        public float param6;
        public float param7;
        public ushort command;
        public byte target_system;
        public byte target_component;
        public byte confirmation;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_scaled_imu2_t
    {
        public uint time_boot_ms;
        public short xacc;
        public short yacc;
        public short zacc;
        public short xgyro;
        public short ygyro;
        public short zgyro;
        public short xmag;
        public short ymag;
        public short zmag;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_scaled_pressure2_t
    {
        public uint time_boot_ms;
        public float press_abs;
        public float press_diff;
        public short temperature;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_battery_status_t
    {
        public int current_consumed;
        public int energy_consumed;
        public short temperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public ushort[] voltages;
        public short current_battery;
        public byte id;
        public byte battery_function;
        public byte type;
        public sbyte battery_remaining;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_ahrs_t
    {
        public float omegaIx;
        public float omegaIy;
        public float omegaIz;
        public float accel_weight;
        public float renorm_val;
        public float error_rp;
        public float error_yaw;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_rangefinder_t
    {
        public float distance;
        public float voltage;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_ahrs2_t
    {
        public float roll;
        public float pitch;
        public float yaw;
        public float altitude;
        public int lat;
        public int lng;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_named_value_float_t
    {
        public uint time_boot_ms;
        public float value;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] name;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_statustext_t
    {
        public byte severity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        public byte[] text;
    }
}
