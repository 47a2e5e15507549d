using System;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviScanCommunication.Instruments
{
    /// <summary>
    /// A scan read as the point cloud instruments take it (IScanProvider): the header gives the
    /// scan info; the link's own class gives the points. Bit 0 of instrument.flags marks a scan
    /// taken while logging (this program's own reading of the flags byte).
    /// </summary>
    public abstract partial class InstrumentDataScanV4 : IScanProvider
    {
        public abstract int getNumberOfPoints();

        public abstract void getPoint(int index, PointInfo xyz_m);

        public bool IsLogging() => (instrument.flags & 1) != 0;

        public bool getScanInfo(ScanInfo si) => ScanPoints.FillScanInfo(instrument, si);
    }

    public abstract partial class InstrumentDataScanV3 : IScanProvider
    {
        public abstract int getNumberOfPoints();

        public abstract void getPoint(int index, PointInfo xyz_m);

        public bool IsLogging() => (instrument.flags & 1) != 0;

        public bool getScanInfo(ScanInfo si) => ScanPoints.FillScanInfo(instrument, si);
    }

    /// <summary>
    /// The DDS samples' point sequences have no element accessors in the binding, so a DDS scan
    /// gives its header and no points.
    /// </summary>
    public partial class DdsInstrumentDataScanV4
    {
        public override int getNumberOfPoints() => 0;

        public override void getPoint(int index, PointInfo xyz_m) => throw new ArgumentOutOfRangeException(nameof(index));
    }

    public partial class DdsInstrumentDataScanV3
    {
        public override int getNumberOfPoints() => 0;

        public override void getPoint(int index, PointInfo xyz_m) => throw new ArgumentOutOfRangeException(nameof(index));
    }

    /// <summary>
    /// A ScanV3 package from the TCP link: the common header, then numpoints records of three
    /// Int32 coordinates (units of 0.00001 m, relative to the CRP position of the header) and a
    /// UInt16 beam index, as the vessel simulator writes them. data keeps the package's bytes, so
    /// the object goes through JSON/BSON and back.
    /// </summary>
    public class TcpInstrumentDataScanV3 : InstrumentDataScanV3
    {
        public const int RecordSize = 14;
        public readonly byte[] data;

        public TcpInstrumentDataScanV3(byte[] data)
        {
            this.data = data;
            instrument = data.ReadDataPackage<CommonInstrumentData>();
        }

        public override int getNumberOfPoints() => ScanPoints.Count(instrument, data, RecordSize);

        public override void getPoint(int index, PointInfo xyz_m) => ScanPoints.Read(instrument, data, RecordSize, index, xyz_m, false);
    }

    /// <summary>
    /// A ScanV4 package from the TCP link: as ScanV3, each record followed by a UInt16 intensity
    /// (16-byte records; this layout is this program's own, no file shows it).
    /// </summary>
    public class TcpInstrumentDataScanV4 : InstrumentDataScanV4
    {
        public const int RecordSize = 16;
        public readonly byte[] data;

        public TcpInstrumentDataScanV4(byte[] data)
        {
            this.data = data;
            instrument = data.ReadDataPackage<CommonInstrumentData>();
        }

        public override int getNumberOfPoints() => ScanPoints.Count(instrument, data, RecordSize);

        public override void getPoint(int index, PointInfo xyz_m) => ScanPoints.Read(instrument, data, RecordSize, index, xyz_m, true);
    }

    internal static class ScanPoints
    {
        private static readonly int HeaderSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CommonInstrumentData));

        public static bool FillScanInfo(CommonInstrumentData instrument, ScanInfo si)
        {
            si.PingNbr = instrument.pingno;
            si.SensorSeqNbr = instrument.sensorSeq;
            si.AbsTime_tv_sec = instrument.abs_time.tv_sec;
            si.AbsTime_tv_usec = instrument.abs_time.tv_usec;
            si.NbrOfBeams = (int)instrument.numpoints;
            return true;
        }

        /// <summary>numpoints, or as many whole records as the bytes hold when fewer.</summary>
        public static int Count(CommonInstrumentData instrument, byte[] data, int recordSize)
        {
            return (int)Math.Min(instrument.numpoints, (uint)Math.Max(0, (data.Length - HeaderSize) / recordSize));
        }

        public static void Read(CommonInstrumentData instrument, byte[] data, int recordSize, int index, PointInfo xyz_m, bool hasIntensity)
        {
            int offset = HeaderSize + index * recordSize;
            xyz_m.x = BitConverter.ToInt32(data, offset) * 0.00001 + instrument.crp_easting;
            xyz_m.y = BitConverter.ToInt32(data, offset + 4) * 0.00001 + instrument.crp_northing;
            xyz_m.z = BitConverter.ToInt32(data, offset + 8) * 0.00001 + instrument.crp_depth;
            xyz_m.beamIdx = BitConverter.ToUInt16(data, offset + 12);
            xyz_m.intensity = hasIntensity ? BitConverter.ToUInt16(data, offset + 14) : 0;
        }
    }
}
