/*
 * Adapts a DDS PointCloud to IScanProvider by copying its byte buffer, point step and field
 * descriptors at construction. Points are found by stepping point_step bytes per index. For each
 * field, the value is read at its offset with BitConverter, in the machine's byte order, and
 * stored into x, y or z. Fields with other formats are ignored. Logging and scan info are not
 * supported and return false.
 */
using System;
using IDL.ALVETRO.Sensor;
using NaviScanCommunication.Instruments;

namespace NaviModel.DDS.Utils
{
    public class DDSPointcloud : IScanProvider
    {
        /// <summary>
        /// Copy of the cloud's data bytes, so this object does not depend on the DDS sample after
        /// construction.
        /// </summary>
        private readonly byte[] m_LaserData;
        private readonly int m_PointStep;

        /// <summary>
        /// Field descriptors, each giving an offset within a point, a data type and which axis it
        /// holds.
        /// </summary>
        private readonly PointField_t[] m_Fields;

        public DDSPointcloud(PointCloud pointcloud)
        {
            m_PointStep = (int)pointcloud.point_step();
            m_LaserData = pointcloud.data().ToArrayCopy();
            m_Fields = pointcloud.fields().ToArray();
        }

        /// <summary>
        /// Integer division drops any trailing partial point. For example, 50 bytes with a 16-byte
        /// step gives 3 points. A step of zero or less gives 0 and avoids division by zero.
        /// </summary>
        public int getNumberOfPoints()
        {
            if (m_PointStep <= 0)
            {
                return 0;
            }
            return m_LaserData.Length / m_PointStep;
        }

        /// <summary>
        /// Only fields whose format is X, Y or Z are written, so fields missing from the cloud
        /// leave those members of xyz_m unchanged.
        /// </summary>
        public void getPoint(int index, PointInfo xyz_m)
        {
            // The offset is computed in long, so index times step cannot overflow before the range
            // check.
            long stepOffset = (long)index * m_PointStep;
            foreach (var field in m_Fields)
            {
                long fieldOffset = stepOffset + field.offset();
                // Fields whose bytes would start before the buffer or run past its end are
                // skipped. For example, with a 40-byte buffer, a field at offset 36 of size 8 is
                // skipped. Types that GetSize maps to 0 always pass this check.
                if (fieldOffset < 0 || fieldOffset + GetSize(field.datatype()) > m_LaserData.Length)
                {
                    continue;
                }
                var offset = (int)fieldOffset;
                switch (field.format())
                {
                    case PointFieldContent_e.X:
                        xyz_m.x = GetValue(field.datatype(), offset);
                        break;
                    case PointFieldContent_e.Y:
                        xyz_m.y = GetValue(field.datatype(), offset);
                        break;
                    case PointFieldContent_e.Z:
                        xyz_m.z = GetValue(field.datatype(), offset);
                        break;
                }
            }
        }

        public bool IsLogging()
        {
            return false;
        }

        public bool getScanInfo(ScanInfo si)
        {
            return false;
        }

        /// <summary>
        /// Byte widths for the bounds check in getPoint. INT8, UINT8 and any type not listed return
        /// 0.
        /// </summary>
        private static int GetSize(PointFieldDataType_e type)
        {
            switch (type)
            {
                case PointFieldDataType_e.INT16:
                case PointFieldDataType_e.UINT16:
                    return 2;
                case PointFieldDataType_e.INT32:
                case PointFieldDataType_e.UINT32:
                case PointFieldDataType_e.FLOAT32:
                    return 4;
                case PointFieldDataType_e.FLOAT64:
                    return 8;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads one value as double at the given byte offset. INT8 and UINT8 yield 0, and types
        /// not listed here throw ArgumentOutOfRangeException.
        /// </summary>
        private double GetValue(PointFieldDataType_e type, int offset)
        {
            switch (type)
            {
                case PointFieldDataType_e.INT16:
                    return BitConverter.ToInt16(m_LaserData, offset);
                case PointFieldDataType_e.UINT16:
                    return BitConverter.ToUInt16(m_LaserData, offset);
                case PointFieldDataType_e.INT32:
                    return BitConverter.ToInt32(m_LaserData, offset);
                case PointFieldDataType_e.UINT32:
                    return BitConverter.ToUInt32(m_LaserData, offset);
                case PointFieldDataType_e.FLOAT32:
                    return BitConverter.ToSingle(m_LaserData, offset);
                case PointFieldDataType_e.FLOAT64:
                    return BitConverter.ToDouble(m_LaserData, offset);
                case PointFieldDataType_e.INT8:
                case PointFieldDataType_e.UINT8:
                    return 0.0f;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
