using System;
using System.Text;
using Alvetro.Common.MGeometry;
using NaviScanCommunication;
using NaviScanCommunication.Instruments;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.NaviScan.Instruments
{
    /// <summary>
    /// A magnetometer package from NaviScan: the common header, then numpoints channels, each a
    /// float value, a 16-byte name and an 8-byte unit (ASCII, zero padded). No file shows this
    /// layout; it is this program's own. As a scan it is one point at the instrument's mounted
    /// position whose intensity is the first channel's deviation from the running average.
    /// </summary>
    public class MagnetometerInstrumentData : IScanProvider
    {
        private const int NameSize = 16;
        private const int UnitSize = 8;
        private const int ChannelSize = sizeof(float) + NameSize + UnitSize;

        public CommonInstrumentData commonInstrumentData;
        public float[] channel;
        private readonly string[] names;
        private readonly string[] units;

        public float RunningAverage;
        public EVector3D MountedPosition;

        public MagnetometerInstrumentData(byte[] data)
        {
            commonInstrumentData = data.ReadDataPackage<CommonInstrumentData>();
            int offset = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CommonInstrumentData));
            int count = (int)Math.Min(commonInstrumentData.numpoints, (uint)Math.Max(0, (data.Length - offset) / ChannelSize));
            channel = new float[count];
            names = new string[count];
            units = new string[count];
            for (int i = 0; i < count; i++, offset += ChannelSize)
            {
                channel[i] = BitConverter.ToSingle(data, offset);
                names[i] = Encoding.ASCII.GetString(data, offset + sizeof(float), NameSize).TrimEnd('\0');
                units[i] = Encoding.ASCII.GetString(data, offset + sizeof(float) + NameSize, UnitSize).TrimEnd('\0');
            }
        }

        public string GetChannelName(int i) => names[i];

        public string GetUnit(int i) => units[i];

        public int getNumberOfPoints() => (object)MountedPosition == null || channel.Length == 0 ? 0 : 1;

        public void getPoint(int index, PointInfo xyz_m)
        {
            xyz_m.x = MountedPosition.x;
            xyz_m.y = MountedPosition.y;
            xyz_m.z = MountedPosition.z;
            xyz_m.beamIdx = 0;
            xyz_m.intensity = channel[0] - RunningAverage;
        }

        public bool IsLogging() => (commonInstrumentData.flags & 1) != 0;

        public bool getScanInfo(ScanInfo si)
        {
            si.PingNbr = commonInstrumentData.pingno;
            si.SensorSeqNbr = commonInstrumentData.sensorSeq;
            si.AbsTime_tv_sec = commonInstrumentData.abs_time.tv_sec;
            si.AbsTime_tv_usec = commonInstrumentData.abs_time.tv_usec;
            si.NbrOfBeams = getNumberOfPoints();
            return true;
        }
    }
}
