using System;
using System.Linq;

namespace NaviScanCommunication
{
    public static partial class NaviScanPackages
    {
        /// <summary>
        /// The kind of sensor a package comes from (CommonInstrumentData.sensorType). The short names
        /// are those of the DDS topics (".../Gyro", ".../Position" ...) for the same sensors.
        /// The byte values (1-10) are this program's own: the first commit gives none.
        /// </summary>
        public enum NSSensorType
        {
            NSGpsTimeSensor = 1,
            NSEchoSounderSensor = 2,
            NSLaserSensor = 3,
            NSGyroSensor = 4,
            NSMotionSensor = 5,
            NSPositionSensor = 6,
            NSBathySensor = 7,
            NSPipeTrackerSensor = 8,
            NSMagnetometerSensor = 9,
            NSSideScanSensor = 10,

            Gyro = NSGyroSensor,
            Motion = NSMotionSensor,
            Bathy = NSBathySensor,
            Position = NSPositionSensor,
            ScanV4 = NSEchoSounderSensor,
            ScanLaser = NSLaserSensor,
            PipeTracker = NSPipeTrackerSensor
        }

        /// <summary>Readable name of a sensorType byte from its NS...Sensor name (not an alias), e.g. 4 -> "Gyro"; an unknown value gives its number.</summary>
        public static string getSensorType(int sensorType)
        {
            if (!Enum.IsDefined(typeof(NSSensorType), sensorType))
                return sensorType.ToString();
            string name = Enum.GetNames(typeof(NSSensorType)).First(n => n.StartsWith("NS") && (int)Enum.Parse(typeof(NSSensorType), n) == sensorType);
            return name.Substring(2, name.Length - 8);
        }

        public partial struct CommonInstrumentData
        {
            /// <summary>The instrument's key: sensor type in the high byte, sequence number in the low byte.</summary>
            public int getTypeSeq()
            {
                return sensorType << 8 | sensorSeq;
            }

            /// <summary>abs_time as seconds since 1970-01-01 UTC (microseconds as the fraction).</summary>
            public double SecondsSinceEpoch => abs_time.tv_sec + abs_time.tv_usec * 1e-6;

            /// <summary>The header as sent: its packed bytes (the layout NSOnlineReader reads back).</summary>
            public byte[] Serialize()
            {
                int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CommonInstrumentData));
                var bytes = new byte[size];
                var handle = System.Runtime.InteropServices.GCHandle.Alloc(bytes, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    System.Runtime.InteropServices.Marshal.StructureToPtr(this, handle.AddrOfPinnedObject(), false);
                }
                finally
                {
                    handle.Free();
                }
                return bytes;
            }

            /// <summary>abs_time as a UTC DateTime.</summary>
            public DateTime TimeUTC => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks((long)abs_time.tv_sec * TimeSpan.TicksPerSecond + (long)abs_time.tv_usec * 10);
        }
    }
}
