// Stand-in for the ROS 2 message types the callers use (builtin_interfaces, std_msgs, geometry_msgs, nav_msgs,
// sensor_msgs, uuv_gazebo_ros_plugins_msgs), generated C# classes that no registry serves: plain data, the
// fields the callers set or read; message-typed fields start as empty messages.
using ROS2;

namespace builtin_interfaces.msg
{
    public class Time : Message
    {
        public int Sec { get; set; }
        public uint Nanosec { get; set; }
    }
}

namespace std_msgs.msg
{
    public class Header : Message
    {
        public builtin_interfaces.msg.Time Stamp { get; set; } = new builtin_interfaces.msg.Time();
        public string Frame_id { get; set; } = "";
    }

    public class Bool : Message
    {
        public bool Data { get; set; }
    }
}

namespace geometry_msgs.msg
{
    public class Vector3 : Message
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class Point : Message
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class Quaternion : Message
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double W { get; set; }
    }

    public class Pose : Message
    {
        public Point Position { get; set; } = new Point();
        public Quaternion Orientation { get; set; } = new Quaternion();
    }

    /// <summary>
    /// ROS's PoseWithCovariance message also carries a 36-value covariance array, which this stub
    /// leaves out.
    /// </summary>
    public class PoseWithCovariance : Message
    {
        public Pose Pose { get; set; } = new Pose();
    }

    public class Twist : Message
    {
        public Vector3 Linear { get; set; } = new Vector3();
        public Vector3 Angular { get; set; } = new Vector3();
    }

    /// <summary>
    /// ROS's TwistWithCovariance message also carries a 36-value covariance array, which this stub
    /// leaves out.
    /// </summary>
    public class TwistWithCovariance : Message
    {
        public Twist Twist { get; set; } = new Twist();
    }

    public class Vector3Stamped : Message
    {
        public std_msgs.msg.Header Header { get; set; } = new std_msgs.msg.Header();
        public Vector3 Vector { get; set; } = new Vector3();
    }

    public class Wrench : Message
    {
        public Vector3 Force { get; set; } = new Vector3();
        public Vector3 Torque { get; set; } = new Vector3();
    }
}

namespace nav_msgs.msg
{
    /// <summary>
    /// ROS's nav_msgs Odometry message also has a child_frame_id string, which this stub does not
    /// define.
    /// </summary>
    public class Odometry : Message
    {
        public std_msgs.msg.Header Header { get; set; } = new std_msgs.msg.Header();
        public geometry_msgs.msg.PoseWithCovariance Pose { get; set; } = new geometry_msgs.msg.PoseWithCovariance();
        public geometry_msgs.msg.TwistWithCovariance Twist { get; set; } = new geometry_msgs.msg.TwistWithCovariance();
    }
}

namespace sensor_msgs.msg
{
    public class Joy : Message
    {
        public std_msgs.msg.Header Header { get; set; } = new std_msgs.msg.Header();
        public float[] Axes { get; set; } = new float[0];
        public int[] Buttons { get; set; } = new int[0];
    }
}

namespace uuv_gazebo_ros_plugins_msgs.msg
{
    public class FloatStamped : Message
    {
        public std_msgs.msg.Header Header { get; set; } = new std_msgs.msg.Header();
        public double Data { get; set; }
    }
}
