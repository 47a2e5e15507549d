/*
 * Concrete attribute types for int, float, double and byte values. Each maps typed reads and
 * writes onto the DatabaseRecord accessor of the same type at the attribute's BufferIndex.
 * SerializeAttributeValueToByteArray appends one value at a byte offset, returns the next offset
 * and widens the attribute's running min and max. DeserializeByteArrayToDoubleArray reads one
 * value per point from a byte array with a fixed stride and widens each to double.
 */
using System;
using System.Data;

namespace Alvetro.Common.BasicStructure
{
    public class EAttributeInt : EAttribute<int>
    {
        /// <summary>
        /// Size 4 equals the length of BitConverter.GetBytes for an int, which the serializer
        /// relies on to advance the offset.
        /// </summary>
        public EAttributeInt(string name) : base(name, 4, DbType.Int32)
        {
        }

        public override EAttribute Copy()
        {
            var ret = new EAttributeInt(name);
            ret.CopyMembers(this);
            return ret;
        }

        public override double GetValueAsDouble(DatabaseRecord record)
        {
            return GetValue(record);
        }

        public override int GetValue(DatabaseRecord record)
        {
            return record.GetIntValue(this.BufferIndex);
        }

        public override void SetValueAsDouble(DatabaseRecord record, double value)
        {
            // The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
            SetValue(record, (int)value);
        }

        public override void SetValue(DatabaseRecord record, int value)
        {
            record.SetIntValue(this.BufferIndex, value);
        }

        /// <summary>
        /// Bytes are written in the machine's byte order. The returned offset is the input plus 4,
        /// ready for the next attribute.
        /// </summary>
        public override int SerializeAttributeValueToByteArray(DatabaseRecord record, byte[] byteArray, int offset)
        {
            int value = GetValue(record);
            var rawValue = BitConverter.GetBytes(value);
            int n_nbytes = rawValue.Length;
            // Save value in the bytes
            Buffer.BlockCopy(rawValue, 0, byteArray, offset, n_nbytes);
            offset += n_nbytes;

            // min starts at double.MaxValue and max at double.MinValue, so the first serialized
            // value sets both. Later values only widen the range.
            if (value < min)
                min = value;
            if (value > max)
                max = value;

            return offset;
        }

        /// <summary>
        /// bytes is the stride between consecutive points and offset the position of this attribute
        /// inside a point. Example: stride 38 and offset 26 read point 2 at 26 + 2 * 38 = 102. A
        /// read past the array end throws.
        /// </summary>
        public override double[] DeserializeByteArrayToDoubleArray(byte[] byteArray, int numPoints, int offset, int bytes)
        {
            double[] rData = new double[numPoints];


            for (int i = 0; i < numPoints; i++)
            {
                int start = i * bytes;

                int val = BitConverter.ToInt32(byteArray, start + offset);

                rData[i] = val;
            }

            return rData;
        }
    }

    public class EAttributeFloat : EAttribute<float>
    {
        public EAttributeFloat(string name) : base(name, 4, DbType.Single)
        {
        }

        public override EAttribute Copy()
        {
            var ret = new EAttributeFloat(name);
            ret.CopyMembers(this);
            return ret;
        }

        public override double GetValueAsDouble(DatabaseRecord record)
        {
            return GetValue(record);
        }

        public override float GetValue(DatabaseRecord record)
        {
            return record.GetFloatValue(this.BufferIndex);
        }

        public override void SetValueAsDouble(DatabaseRecord record, double value)
        {
            // Narrowing to float rounds to the nearest float, so large or finely fractional
            // doubles lose precision.
            SetValue(record, (float)value);
        }

        public override void SetValue(DatabaseRecord record, float value)
        {
            record.SetFloatValue(this.BufferIndex, value);
        }

        public override int SerializeAttributeValueToByteArray(DatabaseRecord record, byte[] byteArray, int offset)
        {
            float value = GetValue(record);
            var rawValue = BitConverter.GetBytes(value);
            int n_nbytes = rawValue.Length;
            // Save value in the bytes
            Buffer.BlockCopy(rawValue, 0, byteArray, offset, n_nbytes);
            offset += n_nbytes;

            if (value < min)
                min = value;
            if (value > max)
                max = value;

            return offset;
        }

        public override double[] DeserializeByteArrayToDoubleArray(byte[] byteArray, int numPoints, int offset, int bytes)
        {
            double[] rData = new double[numPoints];


            for (int i = 0; i < numPoints; i++)
            {
                int start = i * bytes;

                float val = BitConverter.ToSingle(byteArray, start + offset);

                rData[i] = val;
            }

            return rData;
        }
    }

    public class EAttributeDouble : EAttribute<double>
    {
        /// <summary>
        /// Eight bytes, matching BitConverter.GetBytes for a double; the value passes through
        /// SetValueAsDouble unchanged.
        /// </summary>
        public EAttributeDouble(string name) : base(name, 8, DbType.Double)
        {
        }

        public override EAttribute Copy()
        {
            var ret = new EAttributeDouble(name);
            ret.CopyMembers(this);
            return ret;
        }

        public override double GetValueAsDouble(DatabaseRecord record)
        {
            return GetValue(record);
        }

        public override double GetValue(DatabaseRecord record)
        {
            return record.GetDoubleValue(this.BufferIndex);
        }

        public override void SetValueAsDouble(DatabaseRecord record, double value)
        {
            SetValue(record, value);
        }

        public override void SetValue(DatabaseRecord record, double value)
        {
            record.SetDoubleValue(this.BufferIndex, value);
        }

        public override int SerializeAttributeValueToByteArray(DatabaseRecord record, byte[] byteArray, int offset)
        {
            double value = GetValue(record);
            var rawValue = BitConverter.GetBytes(value);
            int n_nbytes = rawValue.Length;
            // Save value in the bytes
            Buffer.BlockCopy(rawValue, 0, byteArray, offset, n_nbytes);
            offset += n_nbytes;

            if (value < min)
                min = value;
            if (value > max)
                max = value;

            return offset;
        }

        public override double[] DeserializeByteArrayToDoubleArray(byte[] byteArray, int numPoints, int offset, int bytes)
        {
            double[] rData = new double[numPoints];


            for (int i = 0; i < numPoints; i++)
            {
                int start = i * bytes;

                double val = BitConverter.ToDouble(byteArray, start + offset);

                rData[i] = val;
            }

            return rData;
        }
    }

    public class EAttributeByte : EAttribute<byte>
    {
        /// <summary>
        /// One byte per value; serialization stores it directly rather than through BitConverter.
        /// </summary>
        public EAttributeByte(string name) : base(name, 1, DbType.Byte)
        {
        }

        public override EAttribute Copy()
        {
            var ret = new EAttributeByte(name);
            ret.CopyMembers(this);
            return ret;
        }

        public override double GetValueAsDouble(DatabaseRecord record)
        {
            return GetValue(record);
        }

        public override byte GetValue(DatabaseRecord record)
        {
            return record.GetByteValue(this.BufferIndex);
        }

        public override void SetValueAsDouble(DatabaseRecord record, double value)
        {
            // The cast drops the fraction, so 7.8 is stored as 7.
            SetValue(record, (byte)value);
        }

        public override void SetValue(DatabaseRecord record, byte value)
        {
            record.SetByteValue(this.BufferIndex, value);
        }

        /// <summary>
        /// The offset advances by exactly one, and min and max are compared as doubles through the
        /// base properties.
        /// </summary>
        public override int SerializeAttributeValueToByteArray(DatabaseRecord record, byte[] byteArray, int offset)
        {
            byte value = GetValue(record);
            byteArray[offset] = value;
            offset++;

            if (value < min)
                min = value;
            if (value > max)
                max = value;

            return offset;
        }

        /// <summary>
        /// Same strided walk as the wider types, reading a single byte at offset + i * bytes.
        /// </summary>
        public override double[] DeserializeByteArrayToDoubleArray(byte[] byteArray, int numPoints, int offset, int bytes)
        {
            double[] rData = new double[numPoints];


            for (int i = 0; i < numPoints; i++)
            {
                int start = i * bytes;

                byte val = byteArray[start + offset];

                rData[i] = val;
            }

            return rData;
        }
    }
}
